/*
 * Renders the "daily blog" page, a journal of the documents sent and received by the local
 * organization. execute reads the daily.htm template as Windows-1251 and parses an optional date
 * range from the parameter. fillDailyBlog builds the HTML in nested groups: month, day, direction,
 * counterparty, and then one framed box per document with its status and attachments. The result
 * replaces ###doclist### and is written to tmp/page.htm, which is then opened. Links in the page
 * use #cc_... hrefs that the GUI turns into actions, and the month links from addPeriodLinks call
 * DAILY_BLOG again with a period parameter.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.GUI;
using Courier.NET.standard_plugins;
using MelveLin.GUI;
using Courier.NET.DB;
using System.Collections.Generic;
using Courier.NET.engine;
using CourierPluginNalogPFR.standard_plugins;


namespace CourierPluginNalogPFR.standard_actions
{
	/// <summary>
	/// Summary description for DailyBlogPlugin.
	/// </summary>
	[Plugin]
	public class DailyBlogPlugin : IActionPlugin
	{
		#region IActionPlugin Members

		public bool execute( GenericArmEngine engine, string parameter )
		{			
			return execute( engine as CourierEngine, parameter );
		}		

		public bool execute( CourierEngine engine, string parameter )
		{
			string[] pars = parameter.Split(new char[]{' '} );

			// подгружаем страницу-шаблон
			string path = engine.getAbnTypeRelatedFileName( Application.StartupPath + "/html/daily.htm" );
															
			StreamReader sr = new StreamReader( path, System.Text.Encoding.GetEncoding( 1251 ) );
			StringBuilder sb = new StringBuilder( sr.ReadToEnd() );

			DateTime? from = null, to = null;

			//параметр может быть указанием диапазона дат - и тогда это нужно учесть в подсветке блога
			if ( ! string.IsNullOrEmpty( parameter.Trim() ) ) {
				string[] dates = parameter.Split(" ".ToCharArray());

                // ParseExact throws on any other format; this happens outside the try in
                // fillDailyBlog, so the exception leaves execute.
                from = DateTime.ParseExact( dates[0], "dd.MM.yyyy", GenericArmEngine.providerDMY );
				if ( dates.Length > 1 ) {
                    to = DateTime.ParseExact( dates[1], "dd.MM.yyyy", GenericArmEngine.providerDMY );
					to.Value.AddDays( 1 );
				}
			}

			fillDailyBlog( sb, from, to );

			string res = sb.ToString();
			sr.Close();
			
			File.WriteAllBytes( Application.StartupPath + "/tmp/page.htm", System.Text.Encoding.GetEncoding( 1251 ).GetBytes( res ) );
			CourierGUI.getInstance().openUrl( Application.StartupPath + "/tmp/page.htm" );

			return true;
		}

		/// <summary>
		/// Обрезает строку по центру
		/// </summary>
		/// <param name="s"></param>
		/// <param name="maxLen"></param>
		/// <returns></returns>
		protected string truncateInMiddle( string s, int maxLen, int tailLen )
		{
			// Strings shorter than maxLen are returned unchanged. Otherwise the result keeps the
			// first maxLen - tailLen - 3 characters, then "...", then the last tailLen characters,
			// so it is exactly maxLen long. For example, 120 characters with maxLen 80 and tailLen
			// 30 give 47 + 3 + 30 = 80.
			if ( s.Length < maxLen ) return s;
			return s.Substring( 0, maxLen - tailLen - 3 ) + "..." + s.Substring( s.Length - tailLen );
		}

		/// <summary>
		/// Наполняет блог
		/// </summary>
		/// <param name="sb"></param>
		protected void fillDailyBlog( StringBuilder sb, DateTime? from, DateTime? to )
		{
			CourierGUI gui = (CourierGUI)CourierGUI.getInstance();
			try {
				StringBuilder sb1 = new StringBuilder();

				// берем только последние сто документов
				string topsql = ( from == null && to == null ? "TOP(100)" : "" );
				string periodsql;

				// либо за последний год
				if ( from == null && to == null )
					periodsql = " AND DOC_TRANSFER_DATE>(getDate()-365) ";
				else {
					// либо указанный в параметрах период
					periodsql = "";

					// The start date is inclusive from midnight and the end date exclusive from
					// midnight, both passed as yyyy-MM-dd text converted with style 102.
					if ( from != null ) periodsql += " AND DOC_TRANSFER_DATE>=(CONVERT(DATETIME, '" + from.Value.ToString( "yyyy-MM-dd" ) + " 00:00:00', 102)) ";
					if ( to != null ) periodsql += " AND DOC_TRANSFER_DATE<(CONVERT(DATETIME, '" + to.Value.ToString( "yyyy-MM-dd" ) + " 00:00:00', 102)) ";
				}

				int locOurId = CourierEngine.Instance.LocalOrganization.Id;
				// Only documents where the local organization is the sender or the recipient are
				// included.
				string abnsql = " AND (DOC_SENDER_ABN_ID=" + locOurId + " OR DOC_RECIPIENT_ABN_ID=" + locOurId + ") ";

				// здоровый запрос с полным набором параметров для полного заполнения блога за раз
				List<CourierDocument> docs = AGenericDBRecord.select<CourierDocument>(
					"(SELECT " + topsql + @" DOC.*, DT.*, 
                    ABNR.ABN_NAME AS ABN_NAME_R, ABNR.ABN_CODE AS ABN_CODE_R,
                    ABNS.ABN_NAME AS ABN_NAME_S, ABNS.ABN_CODE AS ABN_CODE_S
                    FROM (DOCS AS DOC LEFT OUTER JOIN
                    DOC_TYPES AS DT ON DOC.DOC_TYPE_ID = DT.DT_ID) LEFT OUTER JOIN
                    ABONENTS AS ABNR ON DOC.DOC_RECIPIENT_ABN_ID = ABNR.ABN_ID
                    LEFT OUTER JOIN
                    ABONENTS AS ABNS ON DOC.DOC_SENDER_ABN_ID = ABNS.ABN_ID
                    WHERE DOC_PURGED=0 AND DOC_SERVICE_MSG=0 " + periodsql + abnsql + @") 
                    ORDER BY DATEPART(year, DOC_TRANSFER_DATE) DESC, 
                    DATEPART(dayofyear, DOC_TRANSFER_DATE) DESC, 
                    DOC_INCOMING, (DOC_RECIPIENT_ABN_ID+DOC_SENDER_ABN_ID)" );

				// Starts 100 days ahead of now, so a document transferred before then differs in
				// date and opens a new day header.
				DateTime last = DateTime.Now.AddDays(100);
				// incoming and receiverAbn hold the current direction group and counterparty; null
				// forces the next header, and both are reset on each new day.
				bool? incoming = null;
				int? receiverAbn = null;
				// The two state formatters are initialised once and reused for every document.
				VerboseDocStatePlugin vstate = new VerboseDocStatePlugin();
				vstate.init();

                VerboseExtDocStatePlugin vextstate = new VerboseExtDocStatePlugin();
                vextstate.init();

				// ссылка возврата к оглавлению
				string tocLinkHtml = "<div class=small style=\"width=100%;text-align:right\"><a href=\"#toc\">(к оглавлению)</a></div>";
				string periodFilter = "";
				string dayLinks = "";
				
				// dayLinksStartPos records the place just after a month header; that month's day
				// links are inserted there once the next month starts or after the loop. Because
				// days arrive newest first and each link is prepended, the days 15, 10 and 3 end
				// up as links 03 10 15.
				int dayLinksStartPos = 0;
				bool isFirstDay = true;

				// The period links come first in sb1, so a month header always ends at a position
				// above zero.
				addPeriodLinks( sb1, from );

				foreach( CourierDocument doc in docs ) {
					DateTime docDate = doc.transferDate.Value;

					// вывод заголовка месяца
					if ( docDate.Month != last.Month ) {
						sb1.AppendLine( "<br/><div class=\"dailyblog_month\">" + docDate.ToString( "MMMM yyyy" ) + "</div>" );
						if ( dayLinks != "" && dayLinksStartPos > 0 ) {
							sb1.Insert( dayLinksStartPos, dayLinks );
						}
						
						// The position is taken after the previous month's links are inserted, so
						// that insert does not shift it.
						dayLinksStartPos = sb1.Length;
						dayLinks = "";
					}

					// вывод заголовка дня
					if ( docDate.Date != last.Date ) {
						if ( ! isFirstDay ) {
							sb1.AppendLine( tocLinkHtml );
						}

						// The anchor id dd_MM is the target of the day links built on the next
						// line.
						sb1.AppendLine( "<br/><a id=\"" + docDate.ToString( "dd_MM" ) + "\"/><div class=\"main14green dailyblog_day\">" + docDate.ToString("dd MMMM") + "</div>" );
						dayLinks = "<a class=small href=\"#" + docDate.ToString("dd_MM") + "\">" + docDate.ToString("dd") + "</a>&nbsp;" + dayLinks;

						last = docDate;
						incoming = null;
						receiverAbn = null;
						isFirstDay = false;
					}

					// вывод иконки папки
					if ( incoming == null || incoming != doc.isIncoming ) {
					
						string filterDateString = docDate.ToString( "dd.MM.yyyy" );

						periodFilter = filterDateString + " " + filterDateString;
						string iconName = ( doc.isIncoming ? "folder_inbox.png" : "folder_outbox.png" );
						string tip = ( doc.isIncoming ? "Входящие" : "Отправленные" );
						string folder = ( doc.isIncoming ? "INCOMING" : "SENT" );

						// The icon links to the INCOMING or SENT folder filtered to this single
						// day, with the same date on both ends of the PERIOD.
						sb1.AppendLine("<div class=small><a style=\"vertical-align:middle;\" href=\"#cc_select_folder_" + folder + " PERIOD " + periodFilter + " INIT\" title=\"Щелкните по иконке для перехода в папку [" + tip + "] с фильтром за " + filterDateString + "\"><img src='../images/24x24/" + iconName + "' border=0/></a></div>" );
						incoming = doc.isIncoming;
						receiverAbn = null;
					}

					// вывод имени абонента
					int curAbn = ( ! doc.isIncoming ? doc.receiverAbnId : doc.senderAbnId );
					if ( receiverAbn == null || receiverAbn != curAbn ) {
						string transf = ( ! doc.isIncoming ? "Отправлено в " : "Получено из " );
						string abnName;
						
						if ( ! doc.isIncoming ) abnName = doc.dbFields[ "ABN_NAME_R" ].ToString();
						else abnName = doc.dbFields[ "ABN_NAME_S" ].ToString();
					
						sb1.AppendLine( "<div class=boldlink12>" + transf + truncateInMiddle( HTMLHelper.filterHTML( abnName ), 80, 30 ) + "</div>" );
						receiverAbn = curAbn;
					}

					// A 3x3 table with image borders frames each document.
					sb1.AppendLine("<table cellpadding=\"0\" cellspacing=\"0\">");
					sb1.AppendLine("<tr><td><img src=\"../images/filebox_tl.png\"/></td>");
					sb1.AppendLine("<td style=\"background-image: url('../images/filebox_top.png'); background-repeat: repeat-x; background-position: bottom; width: 99%\"></td>");
					sb1.AppendLine("<td><img src=\"../images/filebox_tr.png\" /></td></tr>");
					sb1.AppendLine("<tr><td style=\"background-image: url('../images/filebox_left.png'); background-repeat: repeat-y\"></td>");
					sb1.AppendLine("<td style=\"background-color: White; background-image: url('../images/filebox_bg.png'); background-repeat: repeat-x; background-position: top\">");
					
					// вывод собственно данных о документе
					string file = HTMLHelper.filterHTML( doc.filename );
					string dsc = HTMLHelper.filterHTML( doc.description );

					string fileNamePart = "<a href=\"#cc_view_attachment_0_" + doc.Id + "\" title=\"" + file + "\">" + truncateInMiddle( file, 80, 10 ) + "</a>";
					// The check is case-insensitive; .zip files are shown as grey text with a
					// tooltip instead of a link to attachment 0.
					if ( file.ToLower().EndsWith(".zip") )
						fileNamePart = "<span style=\"color:gray\" title=\"Файл " + file + " нельзя просмотреть, скорее всего по причине ошибки при приеме!\">" + truncateInMiddle( file, 80, 10 ) + "</span>";
					
					// Unread documents use the bold class.
					sb1.AppendLine("<div class=title title=\"" + dsc + "\">" + truncateInMiddle( dsc, 100, 30 ) + "</div><div class=" + ( doc.isUnread() ? "boldlink12" : "text12" ) + ">" + fileNamePart + "</div>" );
					
					// вывод состояния
					string st = ( doc.state + doc.extState ).ToUpper();
					bool err = st.Contains("ERROR") || st.Contains( "REJECTED" );

					sb1.AppendLine("<div class=small " + ( ! err ? "" : "style='color:red'" ) + ">Статус: " + vstate.formatLine( null, doc ) + " " + vextstate.formatLine( null, doc ) + "</div>" );
					
					// вывод вложений
					if ( doc.hasAttachments ) addAttachmentsInfo( sb1, doc );

					sb1.AppendLine("</td><td style=\"background-image: url('../images/filebox_right.png'); background-repeat: repeat-y\"></td></tr>");
					sb1.AppendLine("<tr><td><img src=\"../images/filebox_bl.png\" /></td><td style=\"background-image: url('../images/filebox_bottom.png'); background-repeat: repeat-x;\"></td>");
					sb1.AppendLine("<td><img src=\"../images/filebox_br.png\" /></td></tr></table>");
					sb1.AppendLine("<br/>");
				}

				// After the loop, the last day gets its "(к оглавлению)" link and the last month
				// gets its day links.
				if ( ! isFirstDay ) {
					sb1.AppendLine( tocLinkHtml );
				}

				// вывод собственно оглавления
				if ( dayLinks != "" && dayLinksStartPos > 0 ) {
					sb1.Insert( dayLinksStartPos, dayLinks );
				}

				// If anything above throws, the error is shown and the template keeps its
				// ###doclist### placeholder unreplaced.
				sb.Replace( "###doclist###", sb1.ToString() );
			} catch ( Exception e ) {
				gui.showErrorMessage( "Ошибка генерации страницы", e );
			}
		}

		private void addPeriodLinks( StringBuilder sb1, DateTime? from ) {
			// "Последние 100" is plain text when no range is selected, and otherwise a link that
			// runs DAILY_BLOG with no parameter.
			if ( from == null ) sb1.AppendLine( "<span class=small>Последние 100</span>&nbsp;" );
			else sb1.AppendLine( "<a class=small href=\"#cc_action_DAILY_BLOG\">Последние 100</a>&nbsp;" );

			bool noPeriod = from == null;
			if ( noPeriod )
				from = DateTime.Now;

			// Months from -6 to +6 around the anchor are offered, skipping future ones. With no
			// range the anchor is now, so six past months and the current month appear.
			for ( int i=-6; i<=6; i++ ) {
				DateTime cur = from.Value.AddMonths( i );
				if ( cur.CompareTo( DateTime.Now ) > 0 ) continue;

				// The month of the selected range is shown as plain text instead of a link.
				bool notLink = ! noPeriod && cur.ToString( "MM.yy" ).Equals( from.Value.ToString("MM.yy") );
				// The period runs from the 1st of this month to the 1st of the next, which the
				// exclusive end date turns into exactly one month.
				string period = "01." + cur.ToString( "MM.yyyy" ) + " 01." + cur.AddMonths(1).ToString( "MM.yyyy" );

                if ( notLink ) {
					sb1.AppendLine( "<span class=small>" + cur.ToString( "MMM yy" ) + "</span>" );
				} else {
					sb1.AppendLine( "<a class=small href=\"#cc_action_DAILY_BLOG " + period + "\">" + cur.ToString( "MMM yy" ) + "</a>" );
				}
			}

			sb1.AppendLine( "<br/><br/><br/>" );
		}

		/// <summary>
		/// Выводит список вложений документа
		/// </summary>
		/// <param name="sb1"></param>
		/// <param name="doc"></param>
		private void addAttachmentsInfo( StringBuilder sb1, CourierDocument doc ) {
			// startPos lets the heading be inserted before the items only when at least one
			// attachment was listed. Attachments of type "описание" are skipped, so if they are
			// the only ones, nothing is added.
			int startPos = sb1.Length;

			List<CourierAttachment> atts = doc.getAttachments();
			int attCount = 0;
			foreach ( CourierAttachment att in atts ) {
				if ( att.attDocType == "описание" ) continue;

				string file = HTMLHelper.filterHTML( att.FileName );
				sb1.AppendLine( "<div class=small>&nbsp;&nbsp;<img src='../images/16x16/attach.png'/><a href=\"#cc_view_attachment_" + att.Id + "_" + doc.Id + "\" title=\"" + file + "\">" + truncateInMiddle( file, 80, 10 ) + "</a></div>" );
				attCount++;
			}
			if ( attCount > 0 ) {
				sb1.Insert( startPos, "<div class=small><b>У документа имеются вложения:</b></div>\r\n<div class=dailyblog_attbox>" );
				sb1.AppendLine( "</div>" );
			}

			return;
		}

		#endregion
	}
}
