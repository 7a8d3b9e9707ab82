/*
 * Exports a ListView as an HTML table: the title, one header row from the columns and one row per
 * item. It writes them as UTF-8 text to a timestamped .xls file in the engine's temp folder, opens
 * that file through the shell, and returns its path.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using MelveLin.engine;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Отчет по списку: таблица столбцов и строк списка в файле, который открывается в Excel (HTML-таблица .xls).
    /// </summary>
    public static class ListViewReportUtil
    {
        public static string generateExcelReport(string title, ListView list)
        {
            StringBuilder sb = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body>");
            sb.Append("<h3>").Append(WebUtility.HtmlEncode(title ?? "")).Append("</h3><table border=\"1\"><tr>");
            // The title, headers and cells are HTML-encoded, so characters such as < or & in the
            // list data don't break the markup.
            foreach (ColumnHeader h in list.Columns) sb.Append("<th>").Append(WebUtility.HtmlEncode(h.Text)).Append("</th>");
            sb.Append("</tr>");
            foreach (ListViewItem item in list.Items)
            {
                sb.Append("<tr>");
                // Every subitem becomes a cell. The first subitem carries the item's own text, so
                // rows line up with the headers when each item has one subitem per column.
                foreach (ListViewItem.ListViewSubItem s in item.SubItems) sb.Append("<td>").Append(WebUtility.HtmlEncode(s.Text)).Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</table></body></html>");
            // The name carries the time to the second (report_yyyyMMddHHmmss.xls), so two exports
            // in the same second write the same file.
            string file = Path.Combine(GenericArmEngine.TempPath, "report_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls");
            File.WriteAllText(file, sb.ToString(), Encoding.UTF8);
            GenericArmEngine.viewInShell(file);
            return file;
        }
    }
}
