/*
 * Builds and opens a local subscription page for the current local organization. The base
 * ShowLocalPagePlugin produces the page from the template that getPageName names and calls
 * addExtraInfo to fill placeholders. If the base call succeeds, execute opens tmp/page.htm. The
 * auth placeholder carries a short code derived from the organization's credentials and the
 * current hour, and the expiry placeholder shows the end of that hour.
 */
using System;
using System.Text;
using Courier.NET.engine;
using MelveLin.util;
using MelveLin.engine;
using CourierPluginStandard.standard_actions;
using Courier.NET.DB;
using System.Windows.Forms;

namespace CourierPluginMaintaince.standart_plugins
{
    [PluginAttribute]
    internal class SubscribePagePlugin : ShowLocalPagePlugin
    {
        /// <summary>
        /// The page is opened only when the base call reports success, and that result is passed
        /// back unchanged.
        /// </summary>
        public override bool execute(CourierEngine engine, string parameter)
        {
            bool ret = base.execute(engine, parameter);
            if (ret)
                MelveLin.GUI.GenericArmGUI.getInstance().openUrl(Application.StartupPath + "/tmp/page.htm");
            return ret;
        }
        protected override string getPageName()
        {
            return "subscribe.htm";
        }

        protected override void addExtraInfo(StringBuilder sb)
        {
            var localAbn = CourierEngine.Instance.LocalOrganization;
            string botName = localAbn.getTelegramBot();
            sb.Replace("###botName###", botName);
            sb.Replace("###abn###", localAbn.subjectIdentifier);
            string tillTime;
            // tillTime is an out parameter, so generateSecret must run before the expireTime
            // replacement that uses it.
            sb.Replace("###auth###", localAbn.subjectIdentifier + " " + generateSecret(localAbn, out tillTime));

            sb.Replace("###expireTime###", tillTime);
        }
        /// <summary>
        /// Hashes the UTC hour stamp, for example "2024-05-01 09", followed by the abonent code,
        /// identifier and password. It lowercases the MD5 result and returns the six characters
        /// starting at index 16, so the code changes each hour. tillTime uses local time instead:
        /// at 14:20 local it reads "dd.MM.yyyy 14:59:59".
        /// </summary>
        private string generateSecret(CourierAbonent abn, out string tillTime)
        {
            string hourChar = DateTime.UtcNow.ToString("yyyy-MM-dd HH");
            tillTime = DateTime.Now.ToString("dd.MM.yyyy HH") + ":59:59";
            string str = hourChar + abn.code + abn.subjectIdentifier + abn.getPassword(); ;
            return CryptUtils.calcMD5(Encoding.ASCII.GetBytes(str)).ToLower().Substring(16, 6);
        }

        /// <summary>
        /// Shown only for organizations whose type is exactly one of these three values.
        /// </summary>
        public override bool isAvailableInCurrentMode()
        {
            string atype = CourierEngine.Instance.LocalOrganization.type;
            return atype == "НП" || atype == "Страхователь" || atype == "Респондент";
        }
    }
}
