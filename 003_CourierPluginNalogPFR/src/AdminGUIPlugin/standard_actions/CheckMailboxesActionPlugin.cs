/*
 * Checks the configured mailboxes in turn by looking up exchange action plugins by class name and
 * running each with CHECKMAIL. The order is the FNS HTTP exchange, then the Sverka exchange if
 * that plugin is loaded, then the Rosstat HTTP portal if enabled, then the PFR exchange over HTTP
 * or CSCP. The static StandardExchangeAction.IsExchangeActive flag stops a second run from
 * starting while one is in progress. The checkMailBoxResultMsg of each plugin is gathered into one
 * tray notification, and shutdown is checked between the steps.
 */
using System;
using System.Windows.Forms;
using Courier.NET.GUI;
using Courier.NET.engine;
using MelveLin.DB;
using MelveLin.util;
using MelveLin.GUI;
using Courier.NET.DB;
using DotRas;
using Courier.NET.standard_plugins;
using NALOGRUConverter;
using Courier.NET.standard_actions;
using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
	/// <summary>
	/// Summary description for CheckMailboxesActionPlugin.
	/// </summary>
	[Plugin]
	public class CheckMailboxesActionPlugin : IActionPluginExt, IActionPlugin
	{
		#region IActionPlugin Members
		
		public bool execute(GenericArmEngine engine, string parameter)
		{
			return execute( engine as CourierEngine, parameter );
		}

		public bool execute(CourierEngine engine, string parameter)
		{
			StandardExchangeAction act = null;

			// Returns true without exchanging when another exchange is running or the GUI is
			// closing, so a repeated call simply does nothing.
			if ( StandardExchangeAction.IsExchangeActive || CourierGUI.isShuttingDown ) return true;

            StandardExchangeAction.IsExchangeActive = true;

			string totalResultInfoMsg = "";
			bool dialupWorked = true;

			act = (StandardExchangeAction) engine.PluginsManager.getActionPlugin( "CourierPluginNalogPFR.standard_actions.FNSHttpExchangeAction" );
			// dontHangUpModem is set before the FNS, Sverka and PFR runs, but not before the
			// Rosstat run.
			act.dontHangUpModem = true;
			// dialupWorked is ANDed with the FNS, Rosstat and PFR results, so one false result
			// flags the whole summary as failed; the Sverka result is not counted.
			dialupWorked &= act.execute( engine, "CHECKMAIL" );
			if ( !string.IsNullOrEmpty( act.checkMailBoxResultMsg ) ) totalResultInfoMsg += act.checkMailBoxResultMsg + "\r\n";

            if ( CourierGUI.isShuttingDown ) return false;

			act = (StandardExchangeAction) engine.PluginsManager.getActionPlugin( "CourierPluginSverka.actions.SverkaHttpExchangeAction" );
			// The Sverka plugin may be absent, in which case the lookup yields null and this step
			// is skipped.
			if ( act != null ) {
				act.dontHangUpModem = true;
                act.execute( engine, "CHECKMAIL" );
                if ( !string.IsNullOrEmpty( act.checkMailBoxResultMsg ) ) totalResultInfoMsg += act.checkMailBoxResultMsg + "\r\n";
			}

            if ( CourierGUI.isShuttingDown ) return false;

			bool smevHttp = engine.getBoolSetting( "RSParams", "HttpPortal", false );
			if (  smevHttp ) {
				act = (StandardExchangeAction) engine.PluginsManager.getActionPlugin( "CourierPluginNalogPFR.standard_actions.RosstatHttpPortalExchangeAction" );
				dialupWorked &= act.execute( engine, "CHECKMAIL" );
                if ( !string.IsNullOrEmpty( act.checkMailBoxResultMsg ) ) totalResultInfoMsg += act.checkMailBoxResultMsg + "\r\n";
            }

            if ( CourierGUI.isShuttingDown ) return false;

			// Exactly one PFR exchange runs: HTTP when PFRParams/HttpPortal is true, otherwise
			// CSCP; the setting defaults to false.
			bool httpPortalPfr = engine.getBoolSetting( "PFRParams", "HttpPortal", false );
			if ( httpPortalPfr ) {
				act = (StandardExchangeAction) engine.PluginsManager.getActionPlugin( "CourierPluginNalogPFR.standard_actions.PFRHttpExchangeAction" );
            } else {
				act = (StandardExchangeAction) engine.PluginsManager.getActionPlugin( "CourierPluginNalogPFR.standard_actions.PfrCscpExchangeAction" );
			}

			act.dontHangUpModem = true;
			dialupWorked &= act.execute( engine, "CHECKMAIL" );
            if ( !string.IsNullOrEmpty( act.checkMailBoxResultMsg ) ) totalResultInfoMsg += act.checkMailBoxResultMsg + "\r\n";
            
			// The flag is cleared only after the last exchange, so the whole sequence counts as a
			// single active exchange.
			StandardExchangeAction.IsExchangeActive = false;
			
			if ( CourierGUI.isShuttingDown ) return false;
			// No tray message is shown when no plugin produced text; the second argument is true
			// when any counted exchange returned false.
			if ( !String.IsNullOrEmpty( totalResultInfoMsg ) ) StandardExchangeAction.showTrayIconInfo( totalResultInfoMsg, !dialupWorked );

			return true;
		}

		#endregion

        /// <summary>
        /// Работает в любом режиме
        /// </summary>
        /// <returns></returns>
        public bool isAvailableInCurrentMode()
        {
            return true;
        }
	}
}
