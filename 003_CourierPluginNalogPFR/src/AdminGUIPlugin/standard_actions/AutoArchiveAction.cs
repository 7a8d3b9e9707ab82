/*
 * Marks old documents as archived after the user confirms. The parameter gives the age in days,
 * one UPDATE sets the archive flag, the affected count is reported, and then the document list is
 * refreshed.
 */
using System;
using System.Windows.Forms;
using Courier.NET.GUI;
using MelveLin.engine;
using Courier.NET.engine;
using MelveLin.util;
using MelveLin.GUI;
using Courier.NET.DB;
using DotRas;
using Courier.NET.standard_plugins;
using NALOGRUConverter;

namespace CourierPluginNalogPFR.standard_actions
{
	/// <summary>
	/// Summary description for AutoArchiveAction.
	/// </summary>
	[Plugin]
	public class AutoArchiveAction : IActionPlugin
	{
		#region IActionPlugin Members

		public bool execute(GenericArmEngine engine, string parameter)
		{
			return execute( engine as CourierEngine, parameter );
		}

		public bool execute(CourierEngine engine, string parameter)
		{
			// int.Parse throws on an empty or non-numeric parameter; surrounding spaces are
			// trimmed first, so " 30 " gives 30.
			int dayCount = int.Parse( parameter.Trim() );

			if ( ! ((CourierGUI)engine.getGUI()).showWarningDlg( "Пометить как архивные все документы старше " + dayCount + " дней?\r\nДокумент, помеченный как архивный, не будет виден в основных папках и отчетах!" ) ) return false;
						
			// Only rows not yet archived are updated, so repeating the action with the same day
			// count reports only newly archived documents; dayCount goes in as @param1 instead of
			// being spliced into the SQL text.
			string sql = "UPDATE DOCS SET DOC_ARCHIVED=" + engine.dbAdapter.SQLTRUE + 
				" WHERE DOC_CREATE_DATE<(" + engine.dbAdapter.SQLDATE + " - @param1) AND DOC_ARCHIVED=0";

			int docCount = DBHelper.execute( sql, dayCount );

			CourierGUI.getInstance().showMessage("Перенесено в архив " + TextUtils.verboseDocNum( docCount ) );
			CourierGUI.getInstance().refreshDocList();

			return true;			
		}

		#endregion
	}
}
