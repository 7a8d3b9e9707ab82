/*
 * Action that opens the UTILS folder in the main window and, through IActionPluginExt, reports
 * whether it may be offered in the current mode. The GenericArmEngine overload casts the engine
 * with as and delegates to the CourierEngine overload, which always returns true.
 */
using System.Windows.Forms;
using Courier.NET.GUI;
using Courier.NET.engine;
using MelveLin.DB;
using MelveLin.util;
using MelveLin.GUI;
using Courier.NET.DB;
using DotRas;
using Courier.NET.standard_plugins;
using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
	[Plugin]
	public class AppUtilsPlugin : IActionPluginExt, IActionPlugin
	{
		#region IActionPlugin Members

        public bool execute( GenericArmEngine engine, string parameter )
        {
            return execute( engine as CourierEngine, parameter );
        }

        public bool execute( CourierEngine engine, string parameter )
		{
			((CourierGUI)engine.getGUI()).selectFolder( "UTILS" );
			return true;
		}

		#endregion

        /// <summary>
        /// В режиме нотариата отключено
        /// </summary>
        /// <returns></returns>
        public bool isAvailableInCurrentMode()
        {
            // Only an exact match of the local organization type with this string makes the action
            // unavailable; any other type, including an empty one, leaves it available.
            return ( CourierEngine.Instance.LocalOrganization.type != "Нотариат" );
        }
	}
}
