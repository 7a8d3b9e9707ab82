/*
 * Action that asks the engine to check the signatures of the current document; the
 * GenericArmEngine overload casts with as and delegates, and true is returned after the call.
 */
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.util;
using MelveLin.DB;
using Courier.NET.GUI;
using MelveLin.GUI;
using Courier.NET.DB;
using Courier.NET.engine;

namespace CourierPluginNalogPFR.standard_actions
{
	/// <summary>
	/// Summary description for CheckSignaturesPlugin.
	/// </summary>
	[Plugin]
	public class CheckSignaturesPlugin : IActionPlugin
	{
		#region IActionPlugin Members

		public bool execute( GenericArmEngine engine, string parameter )
		{			
			return execute( engine as CourierEngine, parameter );
		}		

		public bool execute( CourierEngine engine, string parameter )
		{
			engine.checkCurrentDocSignatures();

			return true;
		}
		#endregion
	}
}
