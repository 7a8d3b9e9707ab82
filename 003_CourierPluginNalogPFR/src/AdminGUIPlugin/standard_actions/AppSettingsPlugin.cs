/*
 * Action that switches the main window to the SETTINGS folder; the GenericArmEngine overload casts
 * the engine with as and passes it to the CourierEngine overload, which always returns true.
 */
using System.Windows.Forms;
using MelveLin.engine;
using Courier.NET.GUI;
using MelveLin.GUI;
using Courier.NET.engine;

namespace Courier.NET.standard_actions
{
	/// <summary>
	/// Summary description for AppSettingsPlugin.
	/// </summary>
	[Plugin]
	public class AppSettingsPlugin : IActionPlugin
	{
		#region IActionPlugin Members

		public bool execute( GenericArmEngine engine, string parameter )
		{			
			return execute( engine as CourierEngine, parameter );
		}		

		public bool execute( CourierEngine engine, string parameter )
		{
			((CourierGUI)engine.getGUI()).selectFolder( "SETTINGS" );
			return true;
		}

		#endregion
	}
}
