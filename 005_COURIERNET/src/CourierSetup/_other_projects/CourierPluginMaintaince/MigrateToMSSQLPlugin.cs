/*
 * Asks the user to confirm a warning and, if they agree, opens the SQL migration form as a modal
 * dialog. Declining returns false. Otherwise true is returned once the form closes, whatever
 * happened inside it.
 */
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.GUI;
using Courier.NET.engine;

namespace CourierPluginMaintaince
{
    /// <summary>
    /// Плагин, реализующий миграцию SQL CE базы данных на MS SQL
    /// </summary>
    [Plugin]
    public class MigrateToMSSQLPlugin : IActionPlugin
    {
        protected GenericArmEngine engine;
        protected CourierGUI gui;

        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            this.engine = engine;
            // The engine is cast to CourierEngine to reach its GUI, which shows the confirmation.
            this.gui = (engine as CourierEngine).getGUI();
            if (!gui.showWarningDlg("Миграция БД должна по возможности проводиться квалифицированным пользователем. Продолжить?"))
                return false;
            SQLMigrationForm frm = new SQLMigrationForm();
            frm.ShowDialog();
            return true;
        }

        #endregion
    }
}
