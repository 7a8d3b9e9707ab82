/*
 * Builds an HTML journal of document history events for the local organization and opens it in the
 * application's browser view. execute parses an optional parameter of one or two dates and loads a
 * windows-1251 template. fillDailyBlog then queries history rows and groups them into month
 * headings, day headings and one box per document. The result replaces the ###doclist### marker,
 * and the page is written to tmp/page.htm and opened. addPeriodLinks and closeFileboxTag append
 * month navigation and box-closing markup to the same builder during that pass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Courier.NET.engine;
using System.Windows.Forms;
using Courier.NET.DB;
using MelveLin.GUI;
using System.IO;
using Courier.NET;
using MelveLin.util;
using MelveLin.engine;
using System.Timers;
using Courier.NET.standard_plugins;
using Courier.NET.standard_actions;
using CourierPluginNalogPFR.standard_plugins;

namespace CourierPluginNalogPFR.standard_actions
{
    [Plugin]
    public class DailyJournalPlugin : IActionPlugin
    {  
        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {
            string[] dates = parameter.Split(new char[] { ' ' });

            // The template is resolved per abonent type. It is read and later written in
            // windows-1251, so the Russian text in both keeps its encoding.
            string htmlOrigFileName = engine.getAbnTypeRelatedFileName(Application.StartupPath + "/html/dailyJournal.htm");
            StreamReader s1 = new StreamReader(htmlOrigFileName, Encoding.GetEncoding(1251));
            StringBuilder sb = new StringBuilder(s1.ReadToEnd());
            

            DateTime? from = null;
            DateTime? to = null;

            
            // A blank parameter leaves both bounds null, which selects the default view. One date
            // sets only from, and two dates set from and to.
            if (!string.IsNullOrEmpty(parameter.Trim()))
            {
                var parms = parameter.Split(" ".ToCharArray());

                from = DateTime.ParseExact(parms[0], "dd.MM.yyyy", GenericArmEngine.providerDMY);
                if (parms.Length > 1)
                {
                    // to is used as an exclusive bound at midnight of that date, so the month
                    // links' "01.MM.yyyy 01.MM+1.yyyy" parameter covers exactly one month.
                    to = DateTime.ParseExact(parms[1], "dd.MM.yyyy", GenericArmEngine.providerDMY);
                    to.Value.AddDays(1.0);
                }
            }

            

            // fillDailyBlog shows any exception to the user and swallows it, so the page is still
            // written and opened, with the marker left unreplaced.
            fillDailyBlog(sb, from, to);

            string html = sb.ToString();

            s1.Close();

            File.WriteAllBytes(Application.StartupPath + "/tmp/page.htm",
                    Encoding.GetEncoding(1251).GetBytes(html));

            GenericArmGUI.getInstance().openUrl(Application.StartupPath + "/tmp/page.htm");            

            return true;

        }

        /// <summary>
        /// Strings shorter than maxLen come back unchanged. Otherwise the result is exactly maxLen
        /// characters long: the head, then "...", then the last tailLen characters. For example, a
        /// 120-character name with (80, 10) gives the first 67 characters + "..." + the last 10 =
        /// 80. maxLen must be at least tailLen + 3.
        /// </summary>
        protected string truncateInMiddle(string s, int maxLen, int tailLen)
        {
            if (s.Length < maxLen) return s;

            return s.Substring(0, maxLen - tailLen - 3) + "..." + s.Substring(s.Length - tailLen);

        }

        protected void fillDailyBlog(StringBuilder sb, DateTime? from, DateTime? to)
        {
            GenericArmGUI gui = GenericArmGUI.getInstance();

            try
            {


                StringBuilder sb1 = new StringBuilder();


                // With neither bound set, the query returns the newest 100 rows from the last 365
                // days. A from date replaces the 365-day filter rather than adding to it, and a to
                // date appends an upper bound.
                string top = !( from.HasValue || to.HasValue )?"TOP(100)":"";
                string dtFilter = (!(from.HasValue || to.HasValue)) ? " AND DH_DATE>(getDate()-365) " : "";
                if (from.HasValue)  dtFilter = " AND DH_DATE>=(CONVERT(DATETIME, '" + from.Value.ToString("yyyy-MM-dd") + " 00:00:00', 102)) ";
                if (to.HasValue) dtFilter += " AND DH_DATE<(CONVERT(DATETIME, '" + to.Value.ToString("yyyy-MM-dd") + " 00:00:00', 102)) ";

                int orgId = CourierEngine.Instance.LocalOrganization.Id;

                string orgFilter = " AND (DOC_SENDER_ABN_ID=" + orgId + " OR DOC_RECIPIENT_ABN_ID=" + orgId + ") ";

                // The ordering (newest day first, then filename and time within the day) is what
                // the loop relies on. All rows of one document on one day arrive consecutively, so
                // each document gets a single box per day.
                List<CourierDocument> hist = CourierDocument.select<CourierDocument>( 
                        "(SELECT "+top+" DOC.*, DT.*, DH.*" +
                    @" FROM DOC_HISTORY AS DH
                    LEFT OUTER JOIN DOCS AS DOC ON DOC_ID=DH_DOC_ID
                    LEFT OUTER JOIN
                    DOC_TYPES AS DT ON DOC.DOC_TYPE_ID = DT.DT_ID
                    WHERE DOC_PURGED=0 AND DOC_SERVICE_MSG=0 " + dtFilter + orgFilter + @") 
                    ORDER BY DATEPART(year, DH_DATE) DESC, 
                    DATEPART(dayofyear, DH_DATE) DESC, 
                    DOC_FILENAME,
                    DH_DATE");

                // Starting 100 days ahead makes the first row differ in month and day, so it opens
                // both headings.
                DateTime lastDate = DateTime.Now.AddDays(100); 
                VerboseDocStatePlugin vp = new VerboseDocStatePlugin();
                vp.init();

                VerboseExtDocStatePlugin vp2 = new VerboseExtDocStatePlugin();
                vp2.init();

                int? lastDocId = null;

                // The period links are written first, so sb1 is never empty when a month heading
                // records link_place.
                addPeriodLinks(sb1, from);

                // docLink collects the day anchors of the current month. link_place is the sb1
                // offset just after that month's heading, where the anchors are inserted once the
                // month is finished.
                string docLink = "";
                int link_place = 0;

                bool firstLink = true;

                string topMarker = "<div class=small style=\"width=100%;text-align:right\"><a href=\"#toc\">(к оглавлению)</a></div>";
                
                foreach (var d in hist)
                {
                    var date = (DateTime)d.dbFields["DH_DATE"];

                    // Only the month number is compared. On a change, the open box is closed, the
                    // new heading is written, the finished month's day links are inserted under
                    // its own heading, and the insert point moves to after the new heading.
                    if (date.Month != lastDate.Month)
                    {
                        closeFileboxTag(sb1, ref lastDocId);
                        sb1.AppendLine("<br/><div class=\"dailyblog_month\">" + date.ToString("MMMM yyyy") + "</div>");
                        if (docLink != "" && link_place > 0) sb1.Insert(link_place, docLink);
                        link_place = sb1.Length;
                        docLink = "";
                        lastDocId = null;
                    }

                    if (date.Date != lastDate.Date)
                    {
                        closeFileboxTag(sb1, ref lastDocId);
                        // A back-to-top link ends every day block except before the first day.
                        if (!firstLink) sb1.AppendLine(topMarker);                        

                        sb1.AppendLine("<br/><a id=\"" + date.ToString("dd_MM") + "\"/>" + "<div class=\"main14green dailyblog_day\">" + date.ToString("dd MMMM") + "</div>");
                        
                        // Prepending while days run newest first yields ascending order. For
                        // example, day 15 and then day 3 give "03 15".
                        docLink = "<a class=small href=\"#" + date.ToString("dd_MM") + "\">" + date.ToString("dd") + "</a>&nbsp;" + docLink;

                        lastDate = date;

                        lastDocId = null;

                        firstLink = false;
                    }

                    
                    // A new box opens when the document changes. Further history rows of the same
                    // document only add lines inside the open box.
                    if (lastDocId!=d.Id)
                    {
                        closeFileboxTag(sb1, ref lastDocId);
                        
                        sb1.AppendLine("<table cellpadding=\"0\" cellspacing=\"0\">");
                        sb1.AppendLine("<tr><td><img src=\"../images/filebox_tl.png\"/></td>");
                        sb1.AppendLine("<td style=\"background-image: url('../images/filebox_top.png'); background-repeat: repeat-x; background-position: bottom; width: 99%\"></td>");
                        sb1.AppendLine("<td><img src=\"../images/filebox_tr.png\" /></td></tr>");
                        sb1.AppendLine("<tr><td style=\"background-image: url('../images/filebox_left.png'); background-repeat: repeat-y\"></td>");
                        sb1.AppendLine("<td style=\"background-color: White; background-image: url('../images/filebox_bg.png'); background-repeat: repeat-x; background-position: top\">");

                        string filename = HTMLHelper.filterHTML(d.filename);
                        string descr = HTMLHelper.filterHTML(d.description);

                        string fnLnk = "<a href=\"#cc_view_attachment_0_" + d.Id + "\" title=\"" + filename + "\">" + truncateInMiddle(filename, 80, 10) + "</a>";

                        // For .zip names, gray text with an explanatory tooltip replaces the
                        // attachment link.
                        if (filename.ToLower().EndsWith(".zip"))
                        {
                            fnLnk = "<span style=\"color:gray\" title=\"Файл " + filename + " нельзя просмотреть, скорее всего по причине ошибки при приеме!\">" + truncateInMiddle(filename, 80, 10) + "</span>";
                        }

                        sb1.AppendLine("<div class=title title=\"" + descr + "\">" + truncateInMiddle(descr,100,30) + "</div><div class=text12>" + fnLnk + "</div>");

                        lastDocId = d.Id;
                    }

                    string styleStr = "";

                    // WARN rows are drawn brown and ERROR rows red; other levels use the default
                    // style.
                    if (d.dbFields["DH_ALERT_LEVEL"].Equals("WARN"))
                    {
                        styleStr = "style=\"color:brown\"";
                    }
                    else if (d.dbFields["DH_ALERT_LEVEL"].Equals("ERROR"))
                    {

                        styleStr = "style=\"color:red\"";

                    }

                    string iconName = "greenled.png";
                    
                    // A missing icon mapping or any lookup failure keeps the green default icon.
                    try {
                        iconName = GenericArmEngine.ActionList.actionIcons[d.dbFields["DH_TYPE"].ToString()];
                    }
                    catch{
                    }

                    // Concatenating an empty string turns a null comment into an empty string
                    // before filtering and truncation.
                    string comment = d.dbFields["DH_COMMENT"] + "";

                    sb1.AppendLine("<p class=small " + styleStr + " title=\"" + HTMLHelper.filterHTML(comment) + "\"><img src=\"../images/16x16/" + iconName + "\"/>" + HTMLHelper.filterHTML(truncateInMiddle(comment, 100, 30)) + "</p>");

                }

                // After the loop, the last box and day block are closed here. The last month's day
                // links are inserted here too, because no later heading will do it.
                closeFileboxTag(sb1, ref lastDocId);
                if (!firstLink) sb1.AppendLine(topMarker);
                
                
                if (docLink!="" && link_place > 0) sb1.Insert(link_place, docLink);                                   

                sb.Replace("###doclist###", sb1.ToString());

            }
            catch (Exception e)
            {
                gui.showErrorMessage("Ошибка генерации страницы", e);
            }
        }

        /// <summary>
        /// The closing rows of the box table are written only while a box is open. The id is
        /// cleared through ref, so a repeated call writes nothing.
        /// </summary>
        private void closeFileboxTag(StringBuilder sb1, ref int? docId)
        {
            if (docId.HasValue)
            {
                docId = null;
                
                sb1.AppendLine("</td><td style=\"background-image: url('../images/filebox_right.png'); background-repeat: repeat-y\"></td></tr>");
                sb1.AppendLine("<tr><td><img src=\"../images/filebox_bl.png\" /></td><td style=\"background-image: url('../images/filebox_bottom.png'); background-repeat: repeat-x;\"></td>");
                sb1.AppendLine("<td><img src=\"../images/filebox_br.png\" /></td></tr></table>");

                sb1.AppendLine("<br/>");
            }
        }

        /// <summary>
        /// Writes a "last 100" entry, which is a link unless the default view is already shown. It
        /// then writes up to 13 month entries centred on from's month, skipping months later than
        /// now. from's own month appears as plain text.
        /// </summary>
        private void addPeriodLinks(StringBuilder sb1, DateTime? from)
        {
            if (!from.HasValue)
                sb1.AppendLine("<span class=small>Последние 100</span>&nbsp;");
            else
                sb1.AppendLine("<a class=small href=\"#cc_action_DAILY_JOURNAL\">Последние 100</a>&nbsp;");


            // dateIsSet is true when no from was given. The current moment then becomes the
            // centre, and every listed month is a link.
            bool dateIsSet = !from.HasValue;                
            if (dateIsSet )
                from = DateTime.Now;

            for (int i = -6; i <= 6; i++)
            {
                DateTime current = from.Value.AddMonths(i);
                
                // With the centre at now, every positive offset is skipped, so the default view
                // lists the current month and the six before it.
                if (current.CompareTo(DateTime.Now) > 0) continue; 

                var noLink = !dateIsSet && current.ToString("MM.yy").Equals(from.Value.ToString("MM.yy"));

                // The parameter is the first day of the month and the first day of the next month.
                // execute parses these as from and the exclusive to.
                string href = "01." + current.ToString("MM.yyyy") + " 01." + current.AddMonths(1).ToString("MM.yyyy");

                if (noLink)
                {
                    sb1.AppendLine("<span class=small>"+current.ToString("MMM yy")+"</span>");                    
                }
                else
                {
                    sb1.AppendLine("<a class=small href=\"#cc_action_DAILY_JOURNAL " + href + "\">" + current.ToString("MMM yy") + "</a>");
                }
            }
            sb1.AppendLine("<br/><br/><br/>");
        }

        #endregion
    }
}
