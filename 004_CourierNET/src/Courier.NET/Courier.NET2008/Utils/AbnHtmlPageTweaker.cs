/*
 * Fills an HTML template with one subscriber's data. Name and code are copied in directly, while
 * the type text and its code-field label come from a reference lookup whose failures are silently
 * skipped. Each #DISPLAY_FOR_ABN_TYPE(list) marker then becomes a CSS display value.
 */
using System;
using System.Linq;
using System.Text;
using Courier.NET.DB;
using Courier.NET.engine;

namespace CourierNETLib.Utils
{
    public class AbnHtmlPageTweaker
    {
        public static string tweakPage(string html, CourierAbonent abn)
        {
            CourierEngine Engine = CourierEngine.Instance;
            StringBuilder sb = new StringBuilder(html);
            sb.Replace("#ABN_NAME", abn.Name);
            try
            {
                var abnTypeInfo = Engine.Reference.get(abn.type, "ABN_TYPE");
                if (abnTypeInfo != null)
                {
                    sb.Replace("#ABN_TYPE", abnTypeInfo.Value);
                    sb.Replace("#ABN_CODE_NAME", abnTypeInfo.getColumnValue("Поле Кода"));
                }
            }
            catch { }
            // This must run after #ABN_CODE_NAME is replaced, since #ABN_CODE is a prefix of that
            // placeholder and would otherwise corrupt it.
            sb.Replace("#ABN_CODE", abn.code);
            html = sb.ToString();
            int ip;
            while ((ip = html.IndexOf("#DISPLAY_FOR_ABN_TYPE(")) > 0)
            {
                int start = html.IndexOf("(", ip + 10) + 1;
                int end = html.IndexOf(")", start);
                // The list may be separated by commas or semicolons, so "(A;B,C)" gives A, B and
                // C, and a subscriber of type B gets "display:show".
                string[] abnTypes = html.Substring(start, end - start).Split(",;".ToArray(), StringSplitOptions.RemoveEmptyEntries);

                String newValue = abnTypes.Contains(abn.type) ? "display:show" : "display:none";
                string matchStr = html.Substring(ip, end - ip + 1);
                // Replace swaps every identical copy of the marker in one pass.
                html = html.Replace(matchStr, newValue);
            }
            return html;
        }
    }
}
