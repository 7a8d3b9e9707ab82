/*
 * Shows news. It clears the NEWS warning in the GUI, opens the URL from the setting
 * FolderURLs/NewsUrl and deletes the shared tmp/page.htm. It then sets the LastNewsViewed setting
 * to true and returns true.
 */
#pragma warning disable 1591

using MelveLin.engine;
using Courier.NET.engine;
using Courier.NET.DB;
using System.IO;
using MelveLin.util;
using Courier.NET.GUI;
using System.Windows.Forms;
using MelveLin.GUI;

namespace CourierPluginStandard.standard_actions
{
    [Plugin()]
    public class NewsActionPlugin : IActionPlugin
    {
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {
            engine.getGUI().clearGenericWarning("NEWS");   // очистим предупреждения
            engine.getGUI().openUrl(engine.getSetting("FolderURLs", "NewsUrl"));

            // Удалим tmp/page.htm, если он есть
            string fn = Application.StartupPath + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar + "page.htm";
            // A failed check or deletion is ignored, and the news is still marked as viewed.
            try
            {
                if (File.Exists(fn))
                    File.Delete(fn);
            }
            catch
            {
            }
            // Пометим что они просмотрены
            RennefenLogger.infoDevMode("Новости просмотрены пользователем! Проставляем LastNewsViewed = true");
            CourierNETLib.Properties.Settings.Default.LastNewsViewed = true;

            return true;
        }

    }
}

#pragma warning restore 1591
