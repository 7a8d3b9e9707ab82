/*
 * Plugin action that opens SQLUtilForm as a modal dialog for the passed engine, ignores the
 * parameter, disposes the form when it closes and always returns true.
 */
using MelveLin.engine;

using MelveLin;
using System.Windows.Forms;

namespace CourierPluginMaintaince.standart_plugins
{
    [PluginAttribute]
    public class SQLUtilPlugin : IActionPlugin
    {
        #region IActionPlugin Members
        public bool execute(GenericArmEngine engine, string parameter)
        {
            using (SQLUtilForm form = new SQLUtilForm(engine))
                form.ShowDialog();
            return true;
        }
        #endregion
    }
}
