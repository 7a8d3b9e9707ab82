/*
 * Reloads the document list and recomputes the folder tree's hot counts. The action is offered
 * only when the database adapter is multi-user, and it always returns true.
 */
using System;

using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.engine;
using Courier.NET.GUI;

namespace Courier.NET.standard_actions
{
    [Plugin]
    public class StandardRefreshAction : IActionPluginExt
    {
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, String parameter)
        {
            engine.getGUI().refreshDocList1();
            // The counts are refreshed with an empty key array.
            GenericArmGUI.getInstance().MainFoldersTree.refreshHotCount(new string[0]);
            return true;
        }

        /// <summary>
        /// Availability depends only on the database adapter's multi-user flag.
        /// </summary>
        public bool isAvailableInCurrentMode()
        {
            CourierEngine engine = CourierEngine.Instance;
            return engine.dbAdapter.isMultiUser;
        }
    }
}
