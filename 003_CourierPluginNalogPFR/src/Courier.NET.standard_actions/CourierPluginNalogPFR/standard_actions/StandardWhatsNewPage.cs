/*
 * Shows a "what's new" page. It reads html/whatsnew.htm in Windows-1251 and fills the organization
 * name and code, the user name, and the product name and version, each passed through
 * HTMLHelper.filterHTML. The result is saved to tmp/page.htm and opened in the GUI. A logged-in
 * user with an abonent is needed, because every placeholder except the product ones reads from
 * engine.User.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using MelveLin.engine;
using MelveLin.util;
using Courier.NET.engine;
using Courier.NET.GUI;

namespace CourierPluginNalogPFR.standard_actions
{
    [Plugin]
    public class WhatsNewPagePlugin : IActionPlugin
    {
        

        public bool execute(GenericArmEngine engine, string parameter)
        {
			return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, String parameter)
        {
            String[] pars = parameter.Split(' ');//reserved for ScreenShot mode
            String page = Application.StartupPath + "/html/whatsnew.htm";
            StreamReader sr = new StreamReader(page, System.Text.Encoding.GetEncoding(1251));
            StringBuilder pageBuilder = new StringBuilder(sr.ReadToEnd());
            // engine.User and its abonent are dereferenced without checks, so this action needs a
            // logged-in user.
            pageBuilder.Replace("###orgname###", HTMLHelper.filterHTML(engine.User.getAbonent().Name, false, false));
            pageBuilder.Replace("###inn###", HTMLHelper.filterHTML(engine.User.getAbonent().code, false, false));
            pageBuilder.Replace("###username###", HTMLHelper.filterHTML(engine.User.name, false, false));
            pageBuilder.Replace("###appname###", HTMLHelper.filterHTML(GenericArmEngine.ProductName, false, false));
            pageBuilder.Replace("###appversion###", HTMLHelper.filterHTML(GenericArmEngine.ProductVersion, false, false));
            String htmlHelp = pageBuilder.ToString();
            sr.Close();
            // The text is encoded back to Windows-1251, the same code page used to read the
            // template, before it overwrites the shared tmp/page.htm.
            File.WriteAllBytes(Application.StartupPath + "/tmp/page.htm", System.Text.Encoding.GetEncoding(1251).GetBytes(htmlHelp));
            engine.getGUI().openUrl(Application.StartupPath + "/tmp/page.htm"); 
            return true;
        }



    }
}
