namespace CourierPluginBank.actions {
	using System.Windows.Forms;
	using Courier.NET.DB;
	using Courier.NET.engine;
	using Courier.NET.GUI;

	using MelveLin;
	using MelveLin.db;
	using MelveLin.GUI;
	using MelveLin.util;
	using MelveLin.engine;
	using Courier.NET.standard_actions;

	//---------------------------------------------------------------------------
	public class BankImportDocAction : StandardImportDocAction {
	}

}
