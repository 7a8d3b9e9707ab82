using System.Text;
using System.Web;

namespace MelveLin.util
{
    public static class HTMLHelper
    {
        /// <summary>Текст для вставки в HTML: спецсимволы экранируются, переводы строк - в br</summary>
        public static string filterHTML(string s)
        {
            return filterHTML(s, true, false);
        }

        /// <param name="lineBreaks">переводы строк заменяются на br</param>
        /// <param name="spaces">повторяющиеся пробелы сохраняются (nbsp)</param>
        public static string filterHTML(string s, bool lineBreaks, bool spaces)
        {
            if (string.IsNullOrEmpty(s)) return "";
            string r = HttpUtility.HtmlEncode(s);
            if (lineBreaks) r = r.Replace("\r\n", "<br/>").Replace("\n", "<br/>");
            if (spaces) r = r.Replace("  ", "&nbsp; ");
            return r;
        }

        public static string escapeURLString(string url, string encoding)
        {
            return HttpUtility.UrlEncode(url, Encoding.GetEncoding(encoding));
        }
    }
}
