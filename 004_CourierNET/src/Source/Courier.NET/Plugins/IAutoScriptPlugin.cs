/*
 * Contract for a plugin that runs actions automatically: it shows, describes, saves and loads its
 * own settings, returns target and selected subscriber lists, and exposes an activity flag.
 */
using System.Collections.Generic;
using MelveLin.engine;
using Courier.NET.DB;

namespace CourierNETLib.engine
{
    /// <summary>
    /// интерфейс плагина автоматического выполнения действий
    /// </summary>
    public interface IAutoScriptPlugin : IActionPluginExt, IActionPlugin
    {
        bool showSettingsForm();

        string verboseSettings();

        void saveSettings();

        void loadSettings();

        List<CourierAbonent> getTargetAccounts();

        List<CourierAbonent> getSelectedAccounts();

        bool IsActive { get; set; }
    }
}
