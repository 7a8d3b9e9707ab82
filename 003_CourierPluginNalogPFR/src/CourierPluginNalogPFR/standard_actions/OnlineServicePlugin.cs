/*
 * Builds the online-services HTML page. It reads the template chosen for the abonent type, then
 * fills placeholders with the FAQ and forum addresses, the help URL from settings, and a table of
 * bookmark links. The bookmarks come from URL elements in the engine settings, filtered by parent
 * element, abonent type and Type attribute. The finished page is written to tmp/page.htm in code
 * page 1251, and execute always returns true.
 */
#pragma warning disable 1591

using System;
using System.Text;
using MelveLin.engine;
using System.Xml;
using Courier.NET.engine;
using Courier.NET.DB;
using System.IO;
using MelveLin.util;
using Courier.NET.GUI;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using MelveLin.GUI;

namespace CourierPluginNalogPFR.standard_actions
{
    [Plugin()]
    public class OnlineServicePlugin : IActionPlugin
    {
        /** Executes action
         * @param engine - GenericArmEngine
         * @param parameter - plugin's parameter
         * */
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {
            showOnlineServicePage();
            return true;
        }


        private void showOnlineServicePage()
        {
            CourierGUI f = CourierGUI.Instance;

            string templatePath = CourierEngine.Instance.getAbnTypeRelatedFileName(Application.StartupPath + "/html/onlineservices.htm");


            StreamReader sr = new StreamReader(templatePath, Encoding.GetEncoding(1251));
            StringBuilder sb = new StringBuilder(sr.ReadToEnd());

            // Сформируем закладочки
            string sExtraLinks = getBookmarks();

            sb.Replace("###onlinefaq###", GenericArmEngine.SupportFAQ);
            sb.Replace("###forum###", GenericArmEngine.SupportForum);
            // The help link comes from the setting OnlineService/HelpURL.
            sb.Replace("###onlinehelp###", CourierEngine.Instance.getSetting("OnlineService","HelpURL"));

            // An empty bookmark list removes the ###urls### placeholder.
            sb.Replace("###urls###", sExtraLinks);

            String data = sb.ToString();

            sr.Close();

            // Replaces any previous tmp/page.htm content with the 1251-encoded bytes.
            File.WriteAllBytes(Application.StartupPath + "/tmp/page.htm", Encoding.GetEncoding(1251).GetBytes(data));

        }

        /// <summary>
        /// A URL element is kept only if its parent is OnlineService and its Type is Bookmark. Its
        /// AbnType must also be empty or equal to the local organization type. For example,
        /// AbnType="" is shown to everyone, while AbnType="T" is shown only when the local type is
        /// T.
        /// </summary>
        private string getBookmarks()
        {
            string sAbnType = CourierEngine.Instance.LocalOrganization.type;
            StringBuilder sb1 = new StringBuilder();

            // Пройдёмся по закладкам
            XmlNodeList nl1 = CourierEngine.Instance.Settings.GetElementsByTagName("URL");
            foreach (XmlNode node1 in nl1)
            {


                if (node1.ParentNode.Name != "OnlineService") continue;
                string abttype = XmlUtil.getAttrValue(node1, "AbnType");

                // Чей сайт?
                if (abttype != "" && abttype != sAbnType)
                    continue;

                string strType = XmlUtil.getAttrValue(node1, "Type");
                // Bookmark
                if (strType != "Bookmark")
                    continue;
                // Icon

                string strIcon = "../images/32x32/web.png";
                // Desc is optional; when present, it is wrapped in a small paragraph under the
                // name.
                string strDesc = XmlUtil.getAttrValue(node1, "Desc");
                if (strDesc != "")
                    strDesc = "<p class='small'>" + strDesc + "</p>";

                // The same anchor wraps both the icon cell and the name cell, so both open the
                // URL.
                string href = "<a href='" + XmlUtil.getAttrValue(node1, "URL") + "' style='vertical-align:middle'>";
                sb1.AppendLine("<tr><td width='5%'>" + href + "<img src='" + strIcon + "' border=0 width=32 hight=32/></a></td><td>" + href + XmlUtil.getAttrValue(node1, "Name") + "</a>" + strDesc + "</td></tr>");
            }

            return sb1.ToString();
        }
    }
}

#pragma warning restore 1591
