/*
 * Fills the main documents page template with the current user's organization and application
 * details and writes it to tmp/page.htm in windows-1251. The page is not opened here.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.util;



namespace Courier.NET.standard_actions
{
    [Plugin]
    public class DocMainPagePlugin : IActionPlugin
    {
        protected static bool whatsNewPageShown = false;

        

        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {

            string[] parms = parameter.Split(new char[] { ' ' });

            
            
            string htmlFileName = "docsmain.htm";

            string htmlOrigFileName = CourierEngine.Instance.getAbnTypeRelatedFileName(Application.StartupPath + "/html/" + htmlFileName);
            // In simple mode, a file named "simple_" plus the resolved template's file name
            // replaces it, but only if that file exists in the html folder.
            if (engine.IsSimpleMode && File.Exists(Application.StartupPath + "/html/simple_" + Path.GetFileName(htmlOrigFileName))) htmlOrigFileName = Application.StartupPath + "/html/simple_" + Path.GetFileName(htmlOrigFileName);
            StreamReader s1 = new StreamReader(htmlOrigFileName, Encoding.GetEncoding(1251));
            StringBuilder sb = new StringBuilder(s1.ReadToEnd());
            // Each placeholder value passes through HTMLHelper.filterHTML before substitution. The
            // user entry is rendered as "[login]name".
            sb.Replace("###orgname###", MelveLin.util.HTMLHelper.filterHTML(engine.User.getAbonent().Name, false, false));
            sb.Replace("###inn###", MelveLin.util.HTMLHelper.filterHTML(engine.User.getAbonent().code, false, false));
            sb.Replace("###togs###", MelveLin.util.HTMLHelper.filterHTML(engine.User.getAbonent().getExtProperty("РосстатКодОГС"), false, false));
            sb.Replace("###username###", MelveLin.util.HTMLHelper.filterHTML("[" + engine.User.login + "]" + engine.User.name, false, false));
            sb.Replace("###appname###", MelveLin.util.HTMLHelper.filterHTML(GenericArmEngine.ProductName, false, false));
            sb.Replace("###appversion###", MelveLin.util.HTMLHelper.filterHTML(GenericArmEngine.ProductVersion, false, false));

            string html = sb.ToString();

            s1.Close();

            // The output path is fixed, so each run overwrites the previous page.
            File.WriteAllBytes(Application.StartupPath + "/tmp/page.htm",
                    Encoding.GetEncoding(1251).GetBytes(html));

            return true;

        }

        #endregion
    }
}
