/*
 * Builds a daily HTML report. execute loads a template from the html folder, with the file name
 * resolved by the engine. It then reads an optional date range from the parameter and passes the
 * template buffer to the subclass's fillDailyBlog. The result is written in code page 1251 to
 * tmp/page.htm and opened. The protected helpers let subclasses render file boxes: a nullable
 * document id records whether a box is open, and renderFileboxMainInfo writes a document's
 * description and link.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MelveLin.GUI;
using System.IO;
using MelveLin.engine;
using Courier.NET.engine;
using Courier.NET.DB;
using MelveLin.util;

namespace CourierPluginStandard {
    public abstract class DailyInfoPlugin : IActionPlugin {

        /// <summary>
        /// Name of the template file under html/ that execute loads.
        /// </summary>
        public string templateName;

        /// <summary>
        /// Fills the template text in place. from and to are null when the parameter has no dates,
        /// and to is already one day past the second date given.
        /// </summary>
        protected abstract void fillDailyBlog(StringBuilder sb, DateTime? from, DateTime? to);

        public bool execute(GenericArmEngine engine, string parameter) {
            return this.execute(engine as Courier.NET.engine.CourierEngine, parameter);
        }


        /// <summary>
        /// Strings shorter than maxLen are returned unchanged. Otherwise the result joins the first
        /// maxLen - tailLen - 3 characters, "..." and the last tailLen characters, so 120
        /// characters with 80 and 10 become 67 + 3 + 10 = 80.
        /// </summary>
        protected string truncateInMiddle(string s, int maxLen, int tailLen) {
            if (s.Length < maxLen)
                return s;

            return s.Substring(0, maxLen - tailLen - 3) + "..." + s.Substring(s.Length - tailLen);
        }

        public bool execute(Courier.NET.engine.CourierEngine engine, String parameter) {

            string[] subparams = parameter.Split(' ');


            string p = engine.getAbnTypeRelatedFileName(Application.StartupPath + "/html/" + templateName);
            StreamReader sr = new StreamReader(p, Encoding.GetEncoding(1251));
            StringBuilder sb = new StringBuilder(sr.ReadToEnd());

            DateTime? from = null, to = null;

            if (!String.IsNullOrEmpty(parameter.Trim())) {
                string[] ddmmyy = parameter.Split(" ".ToCharArray());
                from = DateTime.ParseExact(ddmmyy[0], "dd.MM.yyyy", GenericArmEngine.providerDMY);
                if (ddmmyy.Length > 1) {
                    to = DateTime.ParseExact(ddmmyy[1], "dd.MM.yyyy", GenericArmEngine.providerDMY);
                    // Moves to to midnight after the given day, so the whole last day falls before
                    // it.
                    to = to.Value.AddDays(1);
                }
            }

            this.fillDailyBlog(sb, from, to);

            String text = sb.ToString();
            sr.Close();
            File.WriteAllBytes(Application.StartupPath + "/tmp/page.htm", Encoding.GetEncoding(1251).GetBytes(text));
            GenericArmGUI.getInstance().openUrl(Application.StartupPath + "/tmp/page.htm");
            return true;
        }

        protected void openFileboxTag(StringBuilder sb1) {
            sb1.AppendLine("<div class='dailyblog_filebox'>");
        }

        /// <summary>
        /// Closing tags are emitted only while docId marks an open box, and docId is reset to null,
        /// so a second call adds nothing.
        /// </summary>
        protected void closeFileboxTag(StringBuilder sb1, ref int? docId) {
            if (docId != null) {
                docId = null;
                sb1.AppendLine("</div>");
                sb1.AppendLine("<br/>");
            }
        }

        protected void renderFileboxMainInfo(StringBuilder sb1, CourierDocument doc) {
            string filename = HTMLHelper.filterHTML(doc.filename);
            string description = HTMLHelper.filterHTML(doc.description);
            string viewLinkOrError = @"<a href=""#cc_view_attachment_0_" + doc.Id + @""" title=""" + filename + @""">" + this.truncateInMiddle(filename, 80, 10) + "</a>";
            // Zip files get a gray, non-clickable name with a tooltip instead of a view link.
            if (filename.ToLower().EndsWith(".zip"))
                viewLinkOrError = @"<span style=""color:gray"" title=""Файл " + filename + @" нельзя просмотреть, скорее всего по причине ошибки при приеме!"">" + this.truncateInMiddle(filename, 80, 10) + "</span>";

            sb1.AppendLine(@"<div class=""dailyFileboxTitle"" title=""" + description + @""">" + this.truncateInMiddle(description, 100, 30)
                        + @"</div><div class=text12>" + viewLinkOrError + @"</div>");
        }






    }
}
