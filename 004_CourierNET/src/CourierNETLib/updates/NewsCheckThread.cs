/*
 * Fetches an alerts text file from the update server and shows or clears it as the ALERTS warning
 * on the main window. checkForNews runs the check once on a background thread so the caller is not
 * blocked. checkForAlerts can also be called directly, and logErrors decides whether a failure is
 * logged.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using Courier.NET.engine;
using Courier.NET.GUI;
using MelveLin.util;

namespace CourierNETLib.updates
{
    /// <summary>
    /// Новости и оповещения с сервера обновлений (файл alerts.txt рядом с armnpupdates.xml):
    /// непустой текст показывается в панели предупреждений главного окна.
    /// </summary>
    public static class NewsCheckThread
    {
        public const string WarningKey = "ALERTS";

        public static Thread checkForNews()
        {
            Thread t = new Thread(() => checkForAlerts(true));
            t.IsBackground = true;
            t.Start();
            return t;
        }

        public static void checkForAlerts(bool logErrors)
        {
            try
            {
                string text;
                // Trailing slashes are trimmed from the base URL so exactly one '/' separates it
                // from the file name.
                using (WebClient wc = new WebClient()) { wc.Encoding = Encoding.UTF8; text = wc.DownloadString(CourierEngine.Instance.UpdatesURL.TrimEnd('/') + "/alerts.txt"); }
                CourierGUI gui = CourierGUI.Instance;
                if (gui == null) return;
                // An empty or whitespace-only file removes a previously shown alert instead of
                // showing a blank one.
                if (string.IsNullOrWhiteSpace(text)) gui.clearGenericWarning(WarningKey);
                else gui.addGenericWarning(WarningKey, text.Trim());
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { if (logErrors) RennefenLogger.error("Проверка оповещений не удалась", ex); }
        }
    }
}
