/*
 * Event handlers for the main window's menus, buttons and form events. Most of them hand work to
 * the engine, the GUI singleton or static helper classes, and a few do the work themselves. Engine
 * settings, each read with a section, a key and a default, decide which menu items are shown and
 * which values are used. The transfer handler changes document ownership in the database with two
 * UPDATE statements. Two user settings live in the library's Properties.Settings: one drives the
 * multi-user refresh timer, and the other drives the window mode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Courier.NET.Utils;
using System.IO;
using MelveLin.util;
using System.Text;
using MelveLin.GUI;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using CourierPluginMaintaince;
using Microsoft.Win32;
using CourierNETLib.Utils;
using CourierNETLib.GUI;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using MelveLin.util.xml;
using System.Security.Cryptography.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using de.zsi.cryptographie;
using CourierNETLib;
using MelveLin.porzi;
using System.Windows.Forms.VisualStyles;
using MelveLin.engine;
using System.Drawing;
using AxDotRas;
using System.ServiceProcess;

namespace Courier.NET {
	public partial class CourierNETMainForm : Form, IGenericArmMainForm {

		private void transferToGP3MenuItem_Click(object sender, EventArgs e) {

			// The domain is read from settings and lowercased. Below, it becomes the LIKE pattern
			// '%@' plus the domain, which keeps abonents whose e-mail ends with that domain out of
			// the transfer.
			string GP3DomainName = engine.getSetting("GP3", "DomainName", "gpk.nalog.ru").ToLower();

			// Cancelling the confirmation returns before any database change.
			if (!gui.showWarningDlg("Вы действительно хотите перенести все архивные документы организации с ИНН " + engine.LocalOrganization.code +
				" в эту учетную запись?"))
				return;

			GenericArmGUI.showProgressForm("Перенос исходящих документов...");
			
			// Re-points every document sent by an active (not deleted, not blocked) abonent that
			// has the local organization's code to the local organization's Id. Abonents whose
			// e-mail matches param3 are left alone. The local organization's own row also passes
			// the filter if it qualifies, and that just rewrites the same value. The int result is
			// shown to the user as the count of outgoing documents moved.
			int outgoDocsMoved = DBHelper.execute(
			@"update docs set DOC_SENDER_ABN_ID= @param1
            where DOC_SENDER_ABN_ID in (Select abn_id from abonents where abn_code=@param2 and abn_deleted=0 and abn_blocked=0 and not abn_email like @param3)",
			engine.LocalOrganization.Id, engine.LocalOrganization.code, "%@"+GP3DomainName);

			GenericArmGUI.showProgressForm("Перенос входящих документов...");

			// Same abonent filter as above, applied to the recipient column. This second statement
			// runs separately from the first.
			int incomingDocsMoved = DBHelper.execute(
			@"update docs set DOC_RECIPIENT_ABN_ID=@param1
            where DOC_RECIPIENT_ABN_ID in (Select abn_id from abonents where abn_code=@param2 and abn_deleted=0 and abn_blocked=0 and not abn_email like @param3)",
			engine.LocalOrganization.Id, engine.LocalOrganization.code, "%@" + GP3DomainName);

			GenericArmGUI.hideProgressForm();

			gui.showMessage("Перенесены документы:\r\n" + 
			"исходящих: "+outgoDocsMoved.ToString()+", входящих: "+incomingDocsMoved.ToString());

			// Reloads the GUI so the document lists show the new sender and recipient ownership.
			engine.reloadGUI();
		}

		private void CreateISRequestItem_Click(object sender, EventArgs e) {
			ISRequestHelper.createIs(gui.getSelectedDocs());
		}

		private void openCryptoProCPL_Click(object sender, EventArgs e) {
			SystemInfoPlugin.OpenCryptoProCPL();
		}
		private void openVipNetCPL_Click(object sender, EventArgs e) {
			SystemInfoPlugin.OpenVipNetCPL();
		}
		private void CryptoProItem_ButtonClick(object sender, EventArgs e) {
			// The main part of the split button opens the same drop-down as its arrow.
			CryptoProItem.ShowDropDown();
		}

		private void AutoMailCheckBtn_MouseEnter(object sender, EventArgs e) {
			// Hover text in the status label; MouseLeave clears it again.
			StateLabel.Text = "Автоматическая проверка почтового ящика";
		}
		private void AutoMailCheckBtn_MouseLeave(object sender, EventArgs e) {
			StateLabel.Text = "";
		}

		private void службыКритичныеДляETokenSACToolStripMenuItem_Click(object sender, EventArgs e) {
			// The setting holds a comma-separated list of service names with a default.
			// checkServices receives the whole string unchanged.
			string sName = CourierEngine.Instance.getSetting("Cryptography", "CheckServicesETokenRTE", "PlugPlay,SCardSvr,SACSrv");
			checkServices(sName);
		}

		private void checkKontrAgentsInFNS_Click(object sender, EventArgs e) {
			// Both menu items only send a fixed action command to engine.performAction.
			engine.performAction("TEST CHECKNDS");
		}

		private void отправитьКонтейнерНаНовыйСайтФССToolStripMenuItem_Click(object sender, EventArgs e) {
			engine.performAction("TEST SENDFSS");
		}

		//show fields of sender and recipient for doc in separate text file
		private void показатьПоляОтправителяполучателяToolStripMenuItem_Click(object sender, EventArgs e) {
			// The cast gives null when nothing is selected or the selection is not a
			// CourierDocument. In that case the handler does nothing.
			CourierDocument doc = gui.getSelectedDocument() as CourierDocument;
			if (doc == null) return;

			// The file name contains the document Id, so running this again for the same document
			// overwrites the earlier file.
			string fileName = GenericArmEngine.TempPath+"/abninfo"+doc.Id.ToString()+".txt";
			string fileText = "=======Отправитель:=======\r\n";
			// Each dbFields entry becomes a key=value line. A null value concatenates as empty
			// text, giving a line such as key=.
			foreach(KeyValuePair<string, object> item in doc.sender.dbFields) {
				fileText += item.Key + "=" + item.Value + "\r\n";
			}
			fileText += "========Получатель:========\r\n";
			foreach(KeyValuePair<string, object> item in doc.recipient.dbFields) {
				fileText += item.Key + "=" + item.Value + "\r\n";
			}

			// Written in code page 1251, then handed to gui.openUrl as a file path so it opens in
			// the associated viewer.
			File.WriteAllText(fileName, fileText, Encoding.GetEncoding(1251));
			gui.openUrl(fileName);
		}

		private void GenerateRegInfoXmlItem_Click(object sender, EventArgs e) {
			// Writes the registration XML to the startup folder under a name built from the
			// organization Id, replacing any earlier file.
			XmlDocument xmlDoc = engine.LocalOrganization.getXmlRegInfo();
			File.WriteAllBytes(Application.StartupPath + "/reginfo_" + engine.LocalOrganization.Id + ".xml",
				XmlUtil.getXmlByteArray(xmlDoc, null, false, " "));
		}

		private void SwitchAbnBox_Click(object sender, EventArgs e) {
			CourierGUIControls.showSwitchAbnMenu();
		}

		//switch to the selected ABN
		public void AbnFNSMenuItem_Click(object sender, EventArgs e) {
			// The item's Tag decides the action. Null means no exchange is set up, a string is an
			// engine action command, and any other value is appended to a web action id. Example:
			// login user1 and Tag 7 give #cc_switch_user_user1_7.
			ToolStripMenuItem senderItem = sender as ToolStripMenuItem;
			object action = senderItem.Tag;
			if (action == null) {
				// Items that have sub-items are only parents, so clicking them shows no message.
				if (senderItem.DropDownItems != null && senderItem.DropDownItems.Count>0) 
					return;
				gui.showMessage("Для активации обмена по данному документообороту Вам необходимо создать " +
					"соответствующую учетную запись!\r\nОбратитесь в Службу Технической Поддержки за помощью.\r\n"+
					"Чтобы учетные записи текущей организации считались связанными, необходимо совпадение наименований организации в Настройках.");
			} else if (action is string) {
				engine.performAction(action.ToString());
			}
			else {
				engine.performWebAction("#cc_switch_user_" + engine.User.login + "_" + action);
			}
		}

		//show license info
		private void licenseInfoItem_Click(object sender, EventArgs e) {
			// Without a current license, only a message is shown.
			if (engine.currentLicense != null) {
				LicenseInfo license = engine.currentLicense;
				license.showLicenseInfo();
			} else
				CourierGUI.Instance.showMessage("Лицензии не обнаружено!");
		}

		private void AutoScriptMenuItem_Click(object sender, EventArgs e) {
			// The using block disposes the form once the modal dialog closes.
			using (AutoScripterForm frm = new AutoScripterForm()) {
				frm.ShowDialog();
			}
		}

		private void getLicensesMenuItem_Click(object sender, EventArgs e) {
			OnlineLicenseLoader loader = new OnlineLicenseLoader();
			string failureReason = "";
			// On failure, loadLicenseArchive fills failureReason through the out parameter, and
			// that text is shown as a warning.
			if (loader.loadLicenseArchive(this.engine.LocalOrganization, out failureReason)) {
				gui.showMessage("Лицензии загружены!");
			}
			else {
				gui.showWarningMessage(failureReason);
			}
		}

		private void getTrialLicenseMenuItem_Click(object sender, EventArgs e) {
			OnlineLicenseLoader loader = new OnlineLicenseLoader();
			string failureReason = "";
			using (ContactDataForm frm = new ContactDataForm()) {
				if (frm.ShowDialog() != DialogResult.OK) return;
				// The three fields are joined with single spaces and only the ends are trimmed. An
				// empty middle field leaves a double space: name A, empty phone and e-mail b give
				// "A  b".
				string contactData = (frm.FIOEdit.Text + " " + frm.PhoneEdit.Text + " " + frm.EmailEdit.Text).Trim();
				if (loader.getTrialLicense(this.engine.LocalOrganization, contactData, out failureReason)) {
					gui.showMessage("Лицензия получена!");
				} else {
					gui.showWarningMessage(failureReason);
				}
			}
		}

		private void CourierNETMainForm_ClientSizeChanged(object sender, EventArgs e) {
			// The resize is skipped while gui is not yet assigned.
			if (gui != null) gui.resizeWarningsLabel();
		}

		//тест сертификата
		private void тестSignedXmlToolStripMenuItem_Click(object sender, EventArgs e) {
			// Errors from the signature test are caught and shown in a dialog instead of escaping
			// the click handler.
			try {
				TestSignedXml.testSignedXml();
			} catch (Exception ex) {
				CourierGUI.Instance.showErrorMessage("Ошибка проверки", ex);
			}
		}

		private void MultiUserGUIUpdateMenuItem_CheckedChanged(object sender, EventArgs e) {
			// Stores the checkbox state and reapplies the timer at once. Unlike the window-mode
			// setting below, this one is not saved here.
			CourierNETLib.Properties.Settings.Default.MultiUserGUIUpdate = MultiUserGUIUpdateMenuItem.Checked;
			setAutoUpdateGUI();
		}
		private void setAutoUpdateGUI() {
			RennefenLogger.infoDevMode("Меняем состояние таймера автообновления Multiuser GUI...");
			// The timer runs only when the user setting is on, the database adapter is multi-user
			// and corporate mode is active. The interval comes from settings with a default of 5.
			// In every other case the timer is turned off.
			if (CourierNETLib.Properties.Settings.Default.MultiUserGUIUpdate && engine.dbAdapter.isMultiUser 
				&& CourierEngine.CorporateMode) 
				MultiUserGUIUpdater.setTimerOn(engine.getIntSetting("GUI", "MultiUserGUIUpdateInterval", 5));
			else MultiUserGUIUpdater.setTimerOff();

		}

		//получить лист нетрудоспособности
		private void getELNMenuItem_Click(object sender, EventArgs e) {
			this.engine.performAction("FSSELNTest");
		}

		//показать файлы, связанные с выбранным документом в хранилище
		private void показатьСписокФайловВХранилищеToolStripMenuItem_Click(object sender, EventArgs e) {
			CourierDocument doc = gui.getSelectedDocument() as CourierDocument;
			if (doc == null) return;

			// Each associated file name goes on its own line. An empty list leaves only the header
			// line in the message.
			List<string> fileNames = engine.getFileStore().getAssociatedFilenames(doc.Id, "");
			StringBuilder sb = new StringBuilder("Список файлов в хранилище, связанных с этим документом:\r\n");
			foreach (string filename in fileNames) {
				sb.AppendLine(filename);
			}
			gui.showMessage(sb.ToString());
		}

		private void launchTeamViewerQSStripMenuItem_Click(object sender, EventArgs e) {
			this.engine.performAction("HELP TEAMVIEWER");
		}

		private void CourierNETMainForm_Load(object sender, EventArgs e) {
			// Both values have defaults. A relative exe path is checked by File.Exists against the
			// current directory, and the launch item stays hidden when that file is missing.
			string displayName = CourierEngine.Instance.getSetting("RemoteAssistant", "displayName", "TeamViewerQS");
			string exePath = CourierEngine.Instance.getSetting("RemoteAssistant", "exeName", "TeamViewerQS.exe");
			bool bExeExists = File.Exists(exePath);
			launchTeamViewerQSStripMenuItem.Visible = bExeExists;
			if (bExeExists) {
				launchTeamViewerQSStripMenuItem.Text = "Запуск  " + displayName;
			}

			// The corner logo is optional and is shown only when the image file exists.
			var logoPicFilename = Application.StartupPath + "/images/logo_corner.png";
			if (File.Exists(logoPicFilename)) {
				LogoBox.Image = new Bitmap(logoPicFilename);
				LogoBox.Visible = true;
			}

			RobotKranikToolStripMenuItem.Image = GenericArmGUI.iconsCache.getIcon("robot.png");
			// getSetting is called without a default here. IsNullOrEmpty covers both null and
			// empty, and either one hides the menu item.
			var robotKranikUrl = this.engine.getSetting("GUI", "KranikUrl");
			RobotKranikToolStripMenuItem.Visible = !String.IsNullOrEmpty(robotKranikUrl);
			
		}

		private void ShowOrgFilterMenuItem_Click(object sender, EventArgs e) {
			// Only one filter form is created. While gui.multiOrgFilter is set, further clicks do
			// nothing.
			if (gui.multiOrgFilter == null) {
				gui.multiOrgFilter = new MultiOrgFilterForm();
				gui.multiOrgFilter.Owner = this;
				gui.multiOrgFilter.Show(this);
			}
		}

		private void проверитьПрисоединеннуюПодписьToolStripMenuItem_Click(object sender, EventArgs e) {
			// This and the following diagnostic items each call one static
			// ExperimentalAndDiagUtils routine with no arguments. Unlike the signed-XML test
			// above, they catch no exceptions here.
			ExperimentalAndDiagUtils.checkAttachedPKCS7Signature();
		}

		private void проверитьОтсоединеннуюПодписьToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.checkDetachedPKCS7Signature();
		}

		private void проверитьEnvelopedXmlSignatureToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.checkEnvelopedXmlSignature();
		}

		private void расшифроватьКонтейнерКлючамиУчетнойЗаписиToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.decodePFRContainerWithAccountCerts();
		}

		private void извлечьСертификатИзЭЦПToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.extractCertsFromPKCS7Signature();
		}

		private void тестПоточнойКриптографииToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.streamingCryptoTest();
		}

		private void выдачаЦепочкиСертификатаToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.showCertChain();
		}

		private void проверкаПоXSDсхемеToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.checkByXSD();
		}
		private void тестФильтруемогоSAXпарсераToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.testFilteringSAXParser();
		}
		private void отправитьКонтейнерToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.sendFSSContainer();
		}

		private void xsltпреобразованиеToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.transformWithXSLT();
		}
		private void подготовитьКонтейнерToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.prepareFSSContainer();
		}

		private void информацияПоЗашифрованнымPKCS7контейнерамToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.checkAndDecryptPKCS7();
		}

		private void RobotKranikToolStripMenuItem_Click(object sender, EventArgs e) {
			// Sends a fixed help action through the engine, like the remote-assistance item.
			engine.performAction("HELP KRANIK");
		}

		private void расшифроватьXmlконвертФССToolStripMenuItem_Click(object sender, EventArgs e) {
			ExperimentalAndDiagUtils.decryptXmlFSS();
		}

		private void DisableOneWindowModeMenuItem_CheckedChanged(object sender, EventArgs e) {
			// Не реагирует, если вызывается каждый раз при запуске программы
			if (CourierNETLib.Properties.Settings.Default.DisableOneWindowMode != DisableOneWindowModeMenuItem.Checked) {
				CourierNETLib.Properties.Settings.Default.DisableOneWindowMode = DisableOneWindowModeMenuItem.Checked;
				// This local gui hides the form's gui field inside the block.
				var gui = CourierGUI.Instance;
				gui.updateMainFormCaption();
				// Saved immediately, so the choice survives a restart.
				CourierNETLib.Properties.Settings.Default.Save();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The designer's components container is disposed only on an explicit Dispose call
			// (disposing true), and the base class runs in both cases.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	} //end of CourierNETMainForm
}
