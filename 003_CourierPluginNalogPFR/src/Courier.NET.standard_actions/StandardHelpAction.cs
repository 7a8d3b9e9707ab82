/*
 * Dispatches help-menu commands by the exact parameter text. An empty parameter opens the local
 * help/index.html, or the online help URL from settings when the local file is missing. "ONLINE"
 * opens that URL, and "ONLINE <key>" opens it with the key as a query string. The remaining
 * commands show the FAQ, the About box, a primary-screen screenshot, a remote-assistant tool, the
 * logs folder or the license info. Any other parameter does nothing, and every path returns false.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.Utils;

namespace Courier.NET.standard_actions
{
    [Plugin]
    public class StandardHelpAction : IActionPlugin
    {
		public bool execute(GenericArmEngine engine, string parameter){
			return execute(engine as CourierEngine, parameter);
		}
	
	    public bool execute(CourierEngine engine, string parameter)
        {

            // HelpURL here is used only for the empty-parameter check. The other branches read the
            // setting again.
            string HelpURL = CourierEngine.Instance.getSetting("OnlineService", "HelpURL");

            bool docExists = System.IO.File.Exists(Application.StartupPath + "/help/index.html");
            // Only an empty parameter falls back between the local and online help.
            if (String.IsNullOrEmpty(parameter))
            {
                if (docExists)
                {
                    GenericArmEngine.viewInShell("file://" + Application.StartupPath + "/help/index.html");
                }
                else
                {
                    // With neither a local file nor a configured URL, the user gets a message
                    // instead.
                    if (String.IsNullOrEmpty(HelpURL))
                        engine.getGUI().showMessage("Локальный файл Справки не обнаружен, ссылка на Online-версию тоже!");
                    else
                        GenericArmEngine.viewInShell(CourierEngine.Instance.getSetting("OnlineService", "HelpURL"));
                }
            }
            else if (parameter.Equals("ONLINE"))
            {
                // The exact "ONLINE" match must come before the StartsWith test, or Substring(7)
                // would run on a 6-character string.
                GenericArmEngine.viewInShell(CourierEngine.Instance.getSetting("OnlineService", "HelpURL"));
            }
            else if (parameter.StartsWith("ONLINE"))
            {
                // Skips "ONLINE" plus one separator character and trims the rest. Example: "ONLINE
                // license.htm" gives "license.htm", which also clears the NO_LICENSE warning and
                // opens HelpURL + "?license.htm".
                string htmkey = parameter.Substring(7).Trim();
                if (htmkey.Equals("license.htm")) CourierGUI.Instance.clearGenericWarning("NO_LICENSE");

                GenericArmEngine.viewInShell(CourierEngine.Instance.getSetting("OnlineService", "HelpURL") + "?" + htmkey);
            }
            else if (parameter.Equals("FAQ")) {
                // The FAQ address comes from SupportFAQ when set; otherwise the url of the
                // ONLINESERVICE folder is used.
                if (!String.IsNullOrEmpty(GenericArmEngine.SupportFAQ))
                    GenericArmEngine.viewInShell(GenericArmEngine.SupportFAQ);
                else
                    GenericArmEngine.viewInShell(GenericArmEngine.Folders.getFolder("ONLINESERVICE").url);
            }
            else if (parameter.Equals("ABOUT")) engine.getGUI().showAboutBox();
            else if (parameter.Equals("SCREENSHOT")) makeScreenShot();
            else if (parameter.Equals("TEAMVIEWER")) runTeamViewer();
            else if (parameter.Equals("OPEN_LOGS_DIR")) openLogsDir();
            else if (parameter.Equals("LICENSE")) showLicenseInfo();
			// Every branch falls through to here, so callers always see false.
			return false;
        }

        /// <summary>
        /// Shows the engine's current license through LicenseInfo, or a "no license" message when
        /// there is none.
        /// </summary>
        private void showLicenseInfo() {
            CourierEngine engine = CourierEngine.Instance;
            if (engine.currentLicense != null)
            {
                LicenseInfo licInfo = engine.currentLicense;
                licInfo.showLicenseInfo();
            }
            else {
                CourierGUI.Instance.showMessage("Лицензии не обнаружено!");
            }
        }

        /// <summary>
        /// Saves a screenshot of the primary screen as logs/Error&lt;yyyy-MM-dd_HH-mm-ss&gt;.png
        /// and tells the user where it is. Only the primary screen is captured, into a 24-bit RGB
        /// bitmap of its size.
        /// </summary>
        private void makeScreenShot() {
            string path = Application.StartupPath + "/logs/Error" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
            //http://msdn.microsoft.com/en-us/library/ms172249(v=vs.80).aspx
            System.Drawing.Bitmap bmpScreenshot = new System.Drawing.Bitmap(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width,
                                              System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height,
                                              System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Graphics gfxScreenshot = System.Drawing.Graphics.FromImage(bmpScreenshot);
            // Copies from the screen's own top-left corner, which may be nonzero, to pixel (0,0)
            // of the bitmap.
            gfxScreenshot.CopyFromScreen(System.Windows.Forms.Screen.PrimaryScreen.Bounds.X,
                                        System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y,
                                        0,
                                        0,
                                        System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size,
                                        System.Drawing.CopyPixelOperation.SourceCopy);
            bmpScreenshot.Save(path, System.Drawing.Imaging.ImageFormat.Png);

            CourierGUI.Instance.showWarningMessage("Диагностическая информация сохранена.\r\n" +
                                                    "Теперь Вы можете приложить её к письму для Службы Поддержки.\r\n\r\n" +
                                                    "Внимание! Перед отправкой снимка экрана убедитесь, что он не содержит конфиденциальной информации.\r\n" +
                                                    "При необходимости отредактируйте изображение в любом графическом редакторе (например, в Paint).");
            // Under Mono the logs folder is opened through the shell. On Windows, Explorer opens
            // with the new file selected via /select.
            if (CourierEngine.isMono) GenericArmEngine.viewInShell(Application.StartupPath + "/logs"); else System.Diagnostics.Process.Start("explorer.exe", "/select, \"" + path + "\"");
        }

        /// <summary>
        /// Starts the remote-assistant executable from the application folder. Its display name and
        /// file name come from RemoteAssistant settings, with TeamViewerQS defaults. The Process
        /// object is disposed at once without waiting, and any start failure is shown as an error
        /// with the display name.
        /// </summary>
        void runTeamViewer() {
            string nm = CourierEngine.Instance.getSetting("RemoteAssistant", "displayName", "TeamViewerQS");
            string fn = CourierEngine.Instance.getSetting("RemoteAssistant", "exeName", "TeamViewerQS.exe");

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Application.StartupPath + "\\" + fn;
            startInfo.WorkingDirectory = Application.StartupPath;
            // With UseShellExecute off, FileName must point at an executable: here the startup
            // folder joined with a backslash and the configured file name.
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;


            try
            {
                using (Process exeProcess = Process.Start(startInfo))
                {
                }
            }
            catch (Exception ex) { CourierGUI.getInstance().showErrorMessage("Ошибка запуска утилиты " + nm + ": ", ex); }
            
        }

        /// <summary>
        /// Same platform split as the screenshot. Under Mono the logs folder opens; on Windows
        /// Explorer opens with logs\courier.log selected.
        /// </summary>
        void openLogsDir() {
            //http://stackoverflow.com/questions/4837871/how-to-open-explorer-and-select-a-specific-file
            if (CourierEngine.isMono) GenericArmEngine.viewInShell(Application.StartupPath + "/logs"); else System.Diagnostics.Process.Start("explorer.exe", "/select, \"" + Application.StartupPath + "\\logs\\courier.log\"");
        }

    }
}
