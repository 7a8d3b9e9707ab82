/*
 * Compares the running program version with the version returned by UpdatesLoader.getLastVersion.
 * When the program is older, it puts an UPDATES warning on the main window. checkForUpdates does
 * this once on a background thread and logs failures. addWarningForRequiredAppVersion can also be
 * called directly, with showDlg set to pop up a message as well.
 */
using System;
using System.Threading;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.updates;
using MelveLin.engine;
using MelveLin.util;

namespace CourierNETLib.updates
{
    /// <summary>
    /// Фоновая проверка обновлений: сравнивает версию программы с последней версией на сервере обновлений
    /// и выводит предупреждение, если программа устарела.
    /// </summary>
    public static class UpdatesCheckThread
    {
        public const string WarningKey = "UPDATES";

        public static Thread checkForUpdates()
        {
            Thread t = new Thread(() =>
            {
                try { addWarningForRequiredAppVersion(UpdatesLoader.getLastVersion(), false); }
                catch (ThreadAbortException) { }
                catch (Exception ex) { RennefenLogger.error("Проверка обновлений не удалась", ex); }
            });
            t.IsBackground = true;
            t.Start();
            return t;
        }

        /// <summary>Предупреждение, если текущая версия ниже требуемой (showDlg - ещё и сообщение)</summary>
        public static void addWarningForRequiredAppVersion(string reqVersion, bool showDlg)
        {
            Version req, cur;
            // Versions compare numerically by component: required 2.5.1 against installed 2.4.10
            // gives 2.4.10 < 2.5.1, so the warning is added. A string that fails to parse, or an
            // installed version that is equal or newer, adds nothing.
            if (!Version.TryParse(reqVersion ?? "", out req) || !Version.TryParse(GenericArmEngine.ProductVersion ?? "", out cur) || cur >= req) return;
            string msg = "Доступна новая версия программы: " + reqVersion + " (установлена " + GenericArmEngine.ProductVersion + "). Обновите программу.";
            CourierGUI gui = CourierGUI.Instance;
            if (gui == null) return;
            gui.addGenericWarning(WarningKey, msg);
            if (showDlg) gui.showWarningMessage(msg);
        }
    }
}
