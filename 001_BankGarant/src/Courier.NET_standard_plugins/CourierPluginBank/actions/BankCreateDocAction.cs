/*
 * Picks the folder a newly created document opens in from its state: SIGNED and CRYPTED go to
 * folders of the same name.
 */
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
	using Courier.NET;

	//---------------------------------------------------------------------------
	public class BankCreateDocAction : StandardCreateDocAction {
		protected override string getDefaultGoToFolder(string state) {
			CourierAbonent localOrg = CourierEngine.Instance.LocalOrganization;
			if (state == "SIGNED")
				return "SIGNED";
			else if (state == "CRYPTED")
				return "CRYPTED";

			// Every other state, null included, falls through to DRAFT.
			return "DRAFT";
		}
	}

}
