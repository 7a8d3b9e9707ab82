/*
 * Opens the organization history form through the engine's GUI; the generic overload casts the
 * engine to CourierEngine and forwards, and the action always returns false.
 */
using MelveLin.engine;
using Courier.NET.engine;
using Courier.NET.GUI;
using System.Net.NetworkInformation;

namespace Courier.NET.standard_actions
{

    [Plugin()]
    public class MultiUserHistoryPlugin : IActionPlugin
    {
        public bool execute(GenericArmEngine engine, string parameter)
        {
            return execute(engine as CourierEngine, parameter);
        }

        public bool execute(CourierEngine engine, string parameter)
        {
            engine.getGUI().showOrgHistoryForm();
            return false;
        }
    }

}
