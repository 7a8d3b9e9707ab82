/*
 * Tree folder plugin that keeps the default folder behaviour but is visible only while the generic
 * engine's dev mode flag is on.
 */
using MelveLin.engine;
using Courier.NET.engine;

namespace CourierPluginStandard.standard_plugins
{
    [TreeFolderPlugin]
    public class DevModeTreeFolderPlugin : DefaultTreeFolderPlugin
    {
        public DevModeTreeFolderPlugin() : base() { }

        public override bool isVisibleInCurrentMode()
        {
            return GenericArmEngine.devMode;
        }
    }
}
