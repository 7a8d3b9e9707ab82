/*
 * Runs one of four SQL CE database maintenance routines, chosen by the parameter, after the user
 * confirms a warning. The database connection is closed before the routine and requested again
 * afterwards. The critical-action flag is set for the whole call.
 */
using System;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.GUI;
using Courier.NET.engine;
using Courier.NET.DB;

namespace CourierPluginMaintaince
{
    /// <summary>
    /// Плагин для обслуживания sql-ce базы
    /// В качестве параметра может выступать одно из:
    ///    - VERIFY - проверить целосность
    ///    - REPAIR - восстановить базу
    ///    - COMPACT - сжатие
    ///    - BACKUP - резервное копирование
    /// </summary>
    [Plugin]
    public class SqlCeDBMaintaincePlugin : IActionPlugin
    {
        protected GenericArmEngine engine;
        protected CourierGUI gui;

        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            try
            {
                // Because the flag is cleared in finally, it is reset on every exit path. That
                // includes the early return when the user declines.
                CourierGUI.isCriticalActionInProgress = true;
                this.engine = engine;
                this.gui = (engine as CourierEngine).getGUI();

                // передупредить командира!
                if (!gui.showWarningDlg("Обслуживание БД (проверка, сжатие, восстановление) должно по возможности проводиться квалифицированным пользователем. Продолжить?"))
                    return false;

                // закрываем подключение на случай восстановления
                engine.getDBConnection().Close();

                // схватить тип метода
                if (parameter.Equals("VERIFY")) SQLCEDBUtils.verifyDB(false);
                else
                    if (parameter.Equals("REPAIR")) SQLCEDBUtils.repairDB();
                    else
                        if (parameter.Equals("COMPACT")) SQLCEDBUtils.compactDB();
                        else if (parameter.Equals("BACKUP")) SQLCEDBUtils.backupDB(gui.showConfirmDlg("Создать резервную копию с уникальным именем?"));

                // открываем заново подключение
                engine.getDBConnection();
            }
            catch (Exception ex)
            {
                // When a routine throws, the error is shown and the reconnect step above is
                // skipped. The method still returns true.
                CourierGUI.Instance.showErrorMessage("Ошибка обслуживания БД", ex);
            }
            finally
            {
                CourierGUI.isCriticalActionInProgress = false;
            }
            // False is returned only when the user declines the warning.
            return true;
        }

        #endregion
    }
}
