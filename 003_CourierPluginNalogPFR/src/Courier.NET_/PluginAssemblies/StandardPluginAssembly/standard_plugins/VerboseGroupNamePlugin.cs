/*
 * Column plugin that ignores the cell value and shows the name of the document's user group; it is
 * visible only while the engine allows user group mode.
 */
using MelveLin.engine;
using Courier.NET.engine;

using CourierNETLib.Utils;

namespace CourierPluginStandard.standard_plugins
{
    [ColumnPlugin]
    public class VerboseGroupNamePlugin : AbstractColumnPlugin
    {
        public override string formatLine(object val, IGenericArmDocument doc)
        {
            return UserGroupsUtils.getGroupName((doc as Courier.NET.DB.CourierDocument).groupId);
        }

        public override bool isVisibleInCurrentMode()
        {
            return CourierEngine.Instance.isUserGroupModeAllowed();
        }
    }
}
