/*
 * Tree folder plugin that keeps the default folder behaviour but is visible only while the
 * engine's corporate mode flag is set.
 */
using MelveLin.engine;
using Courier.NET.engine;

namespace CourierPluginStandard.standard_plugins
{
    [TreeFolderPlugin]
    public class CorporateModeTreeFolderPlugin : DefaultTreeFolderPlugin
    {
        public CorporateModeTreeFolderPlugin() : base() { }

        public override bool isVisibleInCurrentMode()
        {
            return CourierEngine.CorporateMode;
        }
    }
}
