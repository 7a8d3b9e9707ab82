/*
 * Builds a modal settings dialog that copies application settings from the CourierEngine singleton
 * and user settings into its controls, lets the user edit them, and writes them back when the
 * dialog closes with OK. The constructor creates the controls, the Load handler checks that the
 * settings file exists and calls readSettings, and the OK and Cancel buttons set DialogResult and
 * normalClose before closing. OnClosing is the one place where saving happens: it may turn a
 * window-close into OK, checks the CheckPFR path, then calls writeSettings. writeSettings stores
 * each value in the engine, updates the matching runtime fields and static flags, and saves the
 * XML document.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.GUI.CustomDialogBox;
using MelveLin.util;
using Courier.NET.GUI;
using Courier.NET.engine;
using Courier.NET.updates;
using MelveLin.mns;

using CourierNETLib.Properties;
using System.Text.RegularExpressions;

namespace CourierPluginMaintaince
{
    public class AppSettingsForm : MelveLin.w7.GlassedPanelsForm 
    {
        private GroupBox UpdateServiceBox;
        private GroupBox SecurityBox;
        private TextBox UpdateServiceURL;
        private Label label2;
        private Button chooseCertBtn;
        private TextBox UpdatesCertEdit;
        private Label label1;
        private CheckBox CheckUpdatesOnStart;
        private CheckBox CertCRLCheckBox;
        private CheckBox CertEnhancedCheck;
        private Label label4;
        private NumericUpDown WarnExireCertDays;
        private Label label3;
        /// <summary>
        /// Relative path, so the file is looked up and saved against the process working directory.
        /// </summary>
        private string settingFilePath="config/settings.xml";
        private Panel panel1;
        private Button cancelBtn;
        private Button okBtn;
        /// <summary>
        /// Set by the OK and Cancel button handlers before they close the form, so OnClosing can
        /// tell a button close from any other close.
        /// </summary>
        private bool normalClose = false;
        private GroupBox groupBox1;
        private Button chooseCertBtn2;
        private TextBox UpdatesCertEdit2;
        private Label label5;
        private CheckBox checkCRLOnlineBox;
        private Label label6;
        private CheckBox dontShowCertFormCB;
        private CheckBox useWizardCheckBox;
        private CheckBox MultiUserSQLCEBox;
        private GroupBox proxyBox;
        private TextBox proxyPwdTextBox;
        private Label label9;
        private TextBox proxyLoginTextBox;
        private Label label8;
        private TextBox proxyHostTextBox;
        private Label label7;
        private ComboBox useProxyComboBox;
        private Label label10;
        private LinkLabel linkLabel1;
        private Label label11;
        private ToolTip toolTip1;
        private ToolTip toolTip2;
        private ToolTip toolTip3;
        private CheckBox FixPINBox;
        private CheckBox AutoCryptBox;
        private CheckBox UseSchematronBox;
        protected Regex hostPattern = new Regex("^(http://|)([0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}|[a-z,A-Z,0-9-]{1,10}(\\.[a-z,A-Z,0-9-]{1,10})*):[0-9]{2,5}(|/)$");
        private string oldPort = "";
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private CheckBox OpenNewsOnStart;
        private CheckBox ProxyAuthCheckbox;
        private GroupBox PFRGroupBox;
        private Button button2;
        private TextBox CheckPFRPath;
        private Label label13;
        private CheckBox usePFRCheckXML;
        private ComboBox NOTrebAnswerModeBox;
        private Label label14;
        private CheckBox ShareUserCertsBox;
        private System.ComponentModel.IContainer components = null;

        public AppSettingsForm()
        {
            this.InitializeComponent();
            var gui = CourierEngine.Instance.getGUI();
            okBtn.Image = GenericArmGUI.OKBtnImg;
            cancelBtn.Image = GenericArmGUI.CancelBtnImg;
            panel1.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
            GenericArmGUI.setFormIconAsMainform(this);
            MelveLin.GUI.CustomColorPalette.fixColorPalette(this);
            // The two certificate pickers work only when GenericArmEngine.devMode is set;
            // otherwise the certificate fields show stored values and cannot be changed.
            chooseCertBtn.Enabled = chooseCertBtn2.Enabled = MelveLin.engine.GenericArmEngine.devMode;
        }
        /// <summary>
        /// Fills every control from engine settings, using a default for each missing key; the
        /// settings argument is not read. Several keys use the same text values that writeSettings
        /// writes back, so a load followed by a save keeps them as they were.
        /// </summary>
        public void readSettings(XmlDocument settings)
        {
            var engine = CourierEngine.Instance;
                CheckUpdatesOnStart.Checked = engine.getBoolSetting("OnlineService", "CheckUpdate", true);
                OpenNewsOnStart.Checked = engine.getBoolSetting("OnlineService", "OpenNewsOnStart", false);
                UpdateServiceURL.Text = engine.getSetting("OnlineService", "UpdatesURL", "");
            string certs = engine.getSetting("OnlineService", "SupportCertificate", "");
            // Empty entries are dropped, so "" gives no thumbprints and "A,,B" gives two.
            var certsArr = certs.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var certsList = new List<string>();
            foreach (var thumb in certsArr) {
                // Looks the certificate up first in the current user's AddressBook store, then
                // falls back to certs/<thumbprint>.cer under the application folder.
                var cert = CryptUtils.getCertFromStore(thumb, StoreName.AddressBook, StoreLocation.CurrentUser);
                if (cert == null) {
                     var certFile = Application.StartupPath + "/certs/" + thumb + ".cer";
                     if (File.Exists(certFile)) {
                         cert = CryptUtils.getCertFromBytes(File.ReadAllBytes(certFile));
                     }
                }
                // A certificate that cannot be found is shown as "[thumbprint]", so certsList
                // stays index-aligned with certsArr.
                certsList.Add(cert != null ? this.getCertDescription(cert) : "[" + thumb + "]");
            }
            // Only the first two thumbprints reach the form. Any further ones are not shown, and
            // writeSettings rebuilds the setting from the two boxes alone.
            if (certsArr.Length > 0) loadCertTextBox(UpdatesCertEdit, certsArr[0], certsList[0]);
            if (certsArr.Length > 1) loadCertTextBox(UpdatesCertEdit2, certsArr[1], certsList[1]);

            CertEnhancedCheck.Checked = engine.checkCertChain;
            CertCRLCheckBox.Checked = engine.CheckCRL;
            checkCRLOnlineBox.Checked = engine.CheckCRLOnline;
            // The setting is passed to int.Parse, and the result must also fit the control's range
            // (Minimum 1, default Maximum 100), or the assignment throws.
            WarnExireCertDays.Value = int.Parse(engine.getSetting("Cryptography", "CheckCertExpirationBefore", "14"));
            CheckPFRPath.Text = CourierEngine.Instance.CheckPFRPath;
            usePFRCheckXML.Checked = engine.getBoolSetting("CheckPFR", "enabled", true);
            useWizardCheckBox.Checked = engine.getBoolSetting("GUI", "WizardMode", true);
            dontShowCertFormCB.Checked = engine.getBoolSetting("Cryptography", "AutoChooseCert", true);
            ShareUserCertsBox.Checked = engine.getBoolSetting("Cryptography", "ShareUserCerts", false);

            MultiUserSQLCEBox.Checked = engine.getBoolSetting("DataBase", "MultiUser", false);
            AutoCryptBox.Checked = engine.getBoolSetting("Cryptography", "AutoCryptSigned", false);
            UseSchematronBox.Checked = engine.getBoolSetting("NOFormat", "UseVSAX", MNSFileParser.UseVSAX);

            string useProxy = engine.getSetting("Updater", "UseProxy").ToLower();
            // "true" selects index 1 (Да), "false" selects index 2 (Нет), and any other value
            // selects index 0 (Авто), matching the "auto" that writeSettings writes. Changing
            // SelectedIndex from its initial -1 raises useProxyComboBox_SelectedIndexChanged,
            // which enables or disables the proxy fields.
            useProxyComboBox.SelectedIndex = useProxy=="true" ? 1 : (useProxy=="false" ? 2 : 0);
            proxyHostTextBox.Text = engine.getSetting("Updater", "Proxy");
            proxyLoginTextBox.Text = Settings.Default.WebProxyLogin;
            proxyPwdTextBox.Text = DBLoginForm.revealPassword(Settings.Default.WebProxyPwd);
            // This is set after the proxy combo box, so its CheckedChanged handler sees the final
            // proxy mode when it enables the login and password boxes.
            ProxyAuthCheckbox.Checked = engine.getBoolSetting("Updater", "Authenticate", false);
            FixPINBox.Checked = engine.getBoolSetting("Cryptography", "FixContainerPinPrompt", true);
            string manualMode = engine.getSetting("FZ229", "ManualMode", "true").ToLower();
            // "true" selects 0 (manual only), "false" selects 2 (full auto), and anything else
            // selects 1 (semi-auto); writeSettings writes "confirm" for 1.
            if (manualMode == "true") NOTrebAnswerModeBox.SelectedIndex = 0;
            else if (manualMode == "false") NOTrebAnswerModeBox.SelectedIndex = 2;
            else NOTrebAnswerModeBox.SelectedIndex = 1;
        }
        /// <summary>Loads cert data to GUI textbox.</summary>
        private void loadCertTextBox(TextBox tb, string thumb, string certDesc) {
            // Tag holds the thumbprint that writeSettings saves; Text is only the display string.
            tb.Tag = thumb;
            tb.Text = certDesc;
        }
        /// <summary>Returns cert description (subject name and thumbprint)</summary>
        private string getCertDescription(X509Certificate2 cert) {
            // Parsing the subject is outside the try, so only a failure in getName falls back to
            // the bare thumbprint.
            Dictionary<string, string> certInfo = ASN1Parser.parse(cert.Subject);
            try {
                return ASN1Parser.getName(certInfo) + " (" + cert.Thumbprint + ")";
            }
            catch {
                return cert.Thumbprint;
            }
        }
        /// <summary>Получает из поля тэг (объект) и приводит его к строке (выдает пустую строку, если тэг не задан)</summary>
        private string getThumbFromTextbox(TextBox tb) {
            // Returns "" for a box that never received a certificate, which writeSettings treats
            // as no entry.
            if (tb.Tag == null) return "";
            return tb.Tag.ToString();
        }
        /// <summary>
        /// Each value is written with setSetting, and several are also pushed into live engine
        /// fields or static flags so they take effect without a restart.
        /// </summary>
        public void writeSettings(XmlDocument settings)
        {
            var engine = CourierEngine.Instance;
            engine.setSetting("OnlineService", "CheckUpdate", CheckUpdatesOnStart.Checked.ToString());
            engine.setSetting("OnlineService", "OpenNewsOnStart", OpenNewsOnStart.Checked.ToString());
            engine.setSetting("OnlineService", "UpdatesURL", UpdateServiceURL.Text);
            engine.UpdatesURL = UpdateServiceURL.Text;
            string certs = "";
            certs = getThumbFromTextbox(UpdatesCertEdit);
            var certs2 = getThumbFromTextbox(UpdatesCertEdit2);
            if (!string.IsNullOrEmpty(certs2)) {
                // A comma is added only when both boxes have a thumbprint. With an empty first box
                // and "B" in the second, the result is "B", so on the next load B appears in the
                // first box.
                certs += (certs == "" ? "" : ",") + certs2;
            }
            engine.setSetting("OnlineService", "SupportCertificate", certs);
            engine.setSetting("Cryptography", "CheckCertChain", CertEnhancedCheck.Checked.ToString());
            engine.checkCertChain = CertEnhancedCheck.Checked;
            engine.setSetting("Cryptography", "CheckCRL", CertCRLCheckBox.Checked.ToString());
            engine.CheckCRL = CertCRLCheckBox.Checked;
            engine.setSetting("Cryptography", "CheckCRLOnline", checkCRLOnlineBox.Checked.ToString());
            engine.setSetting("Cryptography", "CheckCertExpirationBefore", WarnExireCertDays.Value.ToString());
            engine.CheckCRLOnline = checkCRLOnlineBox.Checked;
            // Emptying the cache of checked certificates makes later checks run again under the
            // chain and CRL options just saved.
            engine.checkedCertsCache.Clear();
            CourierEngine.Instance.CheckPFRPath = CheckPFRPath.Text;
            engine.setSetting("CheckPFR", "path", CourierEngine.Instance.CheckPFRPath);
            engine.setSetting("CheckPFR", "enabled", (usePFRCheckXML.Checked) ? "true" : "false");
            engine.setSetting("NOFormat", "UseVSAX", (UseSchematronBox.Checked) ? "true" : "false");
            MNSFileParser.UseVSAX = UseSchematronBox.Checked;
            engine.setSetting("GUI", "WizardMode", (useWizardCheckBox.Checked) ? "true" : "false");
            engine.setSetting("Cryptography", "AutoChooseCert", (dontShowCertFormCB.Checked) ? "true" : "false");
            engine.setSetting("Cryptography", "ShareUserCerts", (ShareUserCertsBox.Checked) ? "true" : "false");
            engine.setSetting("DataBase", "MultiUser", (MultiUserSQLCEBox.Checked) ? "true" : "false");
            engine.setSetting("Cryptography", "FixContainerPinPrompt", FixPINBox.Checked ? "true" : "false");
            engine.setSetting("Cryptography", "AutoCryptSigned", AutoCryptBox.Checked ? "true" : "false");
            CryptUtils.FixContainerPinPrompt = FixPINBox.Checked;
            
            engine.setSetting("Updater", "UseProxy", useProxyComboBox.SelectedIndex==0 ? "auto" : (useProxyComboBox.SelectedIndex==1 ? "true" : "false"));
            engine.setSetting("Updater", "Proxy", proxyHostTextBox.Text);
            engine.setSetting("Updater", "Authenticate", (ProxyAuthCheckbox.Checked)?"true":"false");
            // Clearing this flag lets UpdatesLoader pick up the new proxy settings.
            UpdatesLoader.isProxySet = false;
            Settings.Default.WebProxyLogin = proxyLoginTextBox.Text;
            // A non-empty password is kept only after the user confirms the warning; if the user
            // declines, an empty password is stored.
            if (!string.IsNullOrEmpty(proxyPwdTextBox.Text)) {
                if (!CourierGUI.Instance.showWarningDlg("Вы уверены, что хотите запомнить в настройках пароль к Web-proxy?")) {
                    proxyPwdTextBox.Text = "";
                }
            }
            // Stored through DBLoginForm.hidePassword, the counterpart of the revealPassword call
            // in readSettings.
            Settings.Default.WebProxyPwd = DBLoginForm.hidePassword(proxyPwdTextBox.Text);
            // Index 0 maps to "true", index 2 to "false", and index 1 keeps "confirm".
            string typeOfMode = "confirm";
            if (NOTrebAnswerModeBox.SelectedIndex == 0) typeOfMode = "true";
            else if (NOTrebAnswerModeBox.SelectedIndex == 2) typeOfMode = "false";
            engine.setSetting("FZ229", "ManualMode", typeOfMode);

            // Saves the document passed in, which OnClosing takes from
            // CourierEngine.Instance.Settings, to the relative settingFilePath.
            settings.Save(settingFilePath);
            engine.getGUI().refreshCryptoProItemTooltip();
        }

        private bool ValidateHost(string host)
        {
            return this.hostPattern.Match(host).Success;
        }

        private void AppSettingsForm_Load(object sender, EventArgs e)
        {
            // When the file is missing, an error is shown and Close is called.
            if (!File.Exists(settingFilePath))
            {
                CourierGUI.Instance.showErrorMessage("Не обнаружен файл настроек: " + settingFilePath);
                this.Close();
            }
            readSettings(new XmlDocument());

        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancel or Abort without normalClose means the window was closed some other way than
            // the two buttons, so the user is asked whether to save; answering yes sends the close
            // down the OK path.
            if (DialogResult == DialogResult.Cancel || DialogResult == DialogResult.Abort)
            {
                if (!normalClose)
                {
                    if (CourierEngine.Instance.getGUI().showWarningDlgYesNo("Сохранить настройки перед выходом?"))
                        DialogResult = System.Windows.Forms.DialogResult.OK;
                }
            }
            if (DialogResult == DialogResult.OK)
            {
                // Setting e.Cancel keeps the dialog open. The early return skips both saving and
                // base.OnClosing.
                if (this.usePFRCheckXML.Checked && string.IsNullOrWhiteSpace(CheckPFRPath.Text))
                {
                    CourierEngine.Instance.getGUI().showWarningMessage("Вы выбрали чекбокс для проверки документов программой CheckPFR либо ПОПД ПФР, но, при этом, путь к программе не указали!\r\nНеобходимо снять флажок или указать путь к программе!");
                    e.Cancel = true;
                    return;
                }
                if (this.usePFRCheckXML.Checked)
                {
                    // A folder passes if it holds CheckUfa.dll or if isPOPDDir accepts it.
                    if (!string.IsNullOrWhiteSpace(CheckPFRPath.Text) && !File.Exists(CheckPFRPath.Text+"/CheckUfa.dll") && !isPOPDDir(CheckPFRPath.Text))
                    {
                        CourierEngine.Instance.getGUI().showWarningMessage("По указанному Вами пути "+CheckPFRPath.Text+" не найдены файлы, характерные для данного ПО.\r\nCкорее всего, Вы указали неверный каталог!");
                        e.Cancel = true;
                        return;
                    }
                }
                // Removes the "CHECKPFR" generic warning before the new settings are written.
                CourierGUI.Instance.clearGenericWarning("CHECKPFR");
                // This is the only call to writeSettings, so settings are saved only when the
                // close ends with OK.
                this.writeSettings(CourierEngine.Instance.Settings);
            }
            base.OnClosing (e);
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            string host = proxyHostTextBox.Text;
            bool hostFilled = !string.IsNullOrEmpty(host);
            if (useProxyComboBox.SelectedIndex < 2) {
                if (hostFilled && !host.EndsWith("/") && !host.Contains(":"))
                    host += "/";
                if (hostFilled && !host.ToLower().StartsWith("http://"))
                    host =  "http://" + host;
                proxyHostTextBox.Text = host;
                // If the user declines, the method returns and the dialog stays open, with the
                // normalized host already written back into the text box.
                if (hostFilled && !ValidateHost(host)) if (!GenericArmGUI.getInstance().showWarningDlg("Имя хоста прокси заполнено некорректно. Все равно желаете продолжить?")) return;
            }
            DialogResult = DialogResult.OK;
            // Must be set before Close so OnClosing skips the save prompt.
            normalClose = true;
            Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // Abort together with normalClose makes OnClosing close without prompting and without
            // saving.
            DialogResult = DialogResult.Abort;
            normalClose = true;
            this.Close();
        }

        /// <summary>
        /// bool.Parse accepts "True" or "false" in any letter case. Any other value shows an error
        /// box and returns false.
        /// </summary>
        private bool BooleanParser(XmlAttribute attr)
        {
                bool setTo = false;
                try
                {
                    setTo = bool.Parse(attr.Value);
                }
                catch
                {
                    MessageBox.Show("Неверно заполнен атрибут " + attr.Name + " (не верный тип данных)\nПо умолчанию будет присвоен False.", "Ошибка в конфигурационном файле", MessageBoxButtons.OK);

                   
                }
                  return setTo;
        }


        /// <summary>
        /// Same pattern as BooleanParser, but the error text names defValue and returns it when
        /// parsing fails.
        /// </summary>
        private int IntParser(XmlAttribute attr,int defValue)
        {
            int setTo = defValue;
            try
            {
                setTo = int.Parse(attr.Value);
            }
            catch
            {
                MessageBox.Show("Неверно заполнен атрибут " + attr.Name + " (не верный тип данных)\nПо умолчанию будет присвоено "+defValue+".", "Ошибка в конфигурационном файле", MessageBoxButtons.OK);
            }
            return setTo;
        }

        private void chooseCertBtn_Click(object sender, EventArgs e)
        {
            chooseCertificate(UpdatesCertEdit);
        }

        private void chooseCertBtn2_Click(object sender, EventArgs e)
        {
            chooseCertificate(UpdatesCertEdit2);
        }

        /// <summary>
        /// A null result from the picker leaves the text box and its Tag unchanged.
        /// </summary>
        private void chooseCertificate(TextBox tb) {
            SelectCertificateForm cSelect = new SelectCertificateForm();
            X509Certificate2 cert = cSelect.showSelectSingleDialog(StoreName.AddressBook, StoreLocation.CurrentUser , false);
            if (cert != null)
            {
                Dictionary<string, string> certInfo = ASN1Parser.parse(cert.Subject);
                tb.Text = this.getCertDescription(cert);
                tb.Tag = cert.Thumbprint;
            }
        }

        private void useProxyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Host and the auth checkbox are usable in Авто and Да. Login and password also need
            // the auth checkbox; ProxyAuthCheckbox_CheckedChanged applies the same rule from the
            // other side.
            bool useProx = useProxyComboBox.SelectedIndex < 2;
            proxyHostTextBox.Enabled = useProx;
            ProxyAuthCheckbox.Enabled = useProx;
            proxyLoginTextBox.Enabled = proxyPwdTextBox.Enabled = useProx && ProxyAuthCheckbox.Checked;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CourierGUI.Instance.showMessage("Спросите Вашего системного администратора, используется ли выход в Internet через proxy-сервер в Вашей организации.\r\nЕсли Вы используете браузер по умолчанию (Internet Explorer), то достаточно выбрать режим использования прокси (да/нет), все остальные параметры будут настроены автоматически (программа спросит логин и пароль), и заполнять их вручную НЕ НУЖНО.\r\nЕсли Вы пользуетесь другими браузерами, попросите Вашего сисадмина вписать адрес прокси в формате host:port, например: proxy.mycompany.lan:3128.\r\nОпционально, вы можете указать логин и пароль к прокси - делайте это лишь в том случае, если доступ к Вашему компьютеру есть только у Вас!");
        }

        /// <summary>
        /// Treats a folder as the POPD program when its lib subfolder holds at least one file
        /// matching chexqdp*.jar.
        /// </summary>
        private bool isPOPDDir(string dir)
        {
            if (!Directory.Exists(dir+"/lib")) {
                return false;
            }
            else {
                DirectoryInfo di = new DirectoryInfo(dir + "/lib");
                return di.GetFiles("chexqdp*.jar").Length > 0;
            }
        }

        /// <summary>
        /// The dialog starts at the current path, but if the standard PFR_PO-PD folder under
        /// Program Files passes isPOPDDir, it is preselected instead.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            var browserEx = new FolderBrowserDialog();
            browserEx.SelectedPath = this.CheckPFRPath.Text;
            string strStandardPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "/PFR_PO-PD";
            if (Directory.Exists(strStandardPath) && this.isPOPDDir(strStandardPath))
                browserEx.SelectedPath = strStandardPath;
            browserEx.Description = "Укажите каталог, в котором расположена программа CheckPFR либо ПОПД ПФР!";
            if (browserEx.ShowDialog() != DialogResult.OK)
                return;
            string strSelectedPath=browserEx.SelectedPath;
            // A folder that fails both checks only shows a warning; the path box keeps its old
            // value.
            if (!File.Exists(strSelectedPath + "/CheckUfa.dll") && !this.isPOPDDir(strSelectedPath))
            {
                GenericArmGUI.getInstance().showWarningMessage("В указанном каталоге не обнаружены файлы, характерные для данного ПО.\r\nСкорее всего, Вы указали неверный каталог!");
            }
            else
                this.CheckPFRPath.Text = strSelectedPath;
        }

        private void ProxyAuthCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            proxyLoginTextBox.Enabled = proxyPwdTextBox.Enabled = ProxyAuthCheckbox.Checked && useProxyComboBox.SelectedIndex < 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls. The three tooltips are created with the components
        /// container, so Dispose releases them. The proxy login and password boxes start disabled
        /// until the proxy handlers enable them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppSettingsForm));
            this.UpdateServiceBox = new System.Windows.Forms.GroupBox();
            this.OpenNewsOnStart = new System.Windows.Forms.CheckBox();
            this.UpdateServiceURL = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.chooseCertBtn2 = new System.Windows.Forms.Button();
            this.chooseCertBtn = new System.Windows.Forms.Button();
            this.UpdatesCertEdit2 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.UpdatesCertEdit = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.CheckUpdatesOnStart = new System.Windows.Forms.CheckBox();
            this.SecurityBox = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.checkCRLOnlineBox = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.WarnExireCertDays = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.CertCRLCheckBox = new System.Windows.Forms.CheckBox();
            this.CertEnhancedCheck = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.okBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.NOTrebAnswerModeBox = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.UseSchematronBox = new System.Windows.Forms.CheckBox();
            this.AutoCryptBox = new System.Windows.Forms.CheckBox();
            this.FixPINBox = new System.Windows.Forms.CheckBox();
            this.MultiUserSQLCEBox = new System.Windows.Forms.CheckBox();
            this.dontShowCertFormCB = new System.Windows.Forms.CheckBox();
            this.useWizardCheckBox = new System.Windows.Forms.CheckBox();
            this.proxyBox = new System.Windows.Forms.GroupBox();
            this.ProxyAuthCheckbox = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label10 = new System.Windows.Forms.Label();
            this.useProxyComboBox = new System.Windows.Forms.ComboBox();
            this.proxyPwdTextBox = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.proxyLoginTextBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.proxyHostTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
            this.toolTip3 = new System.Windows.Forms.ToolTip(this.components);
            this.CheckPFRPath = new System.Windows.Forms.TextBox();
            this.usePFRCheckXML = new System.Windows.Forms.CheckBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.PFRGroupBox = new System.Windows.Forms.GroupBox();
            this.button2 = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.ShareUserCertsBox = new System.Windows.Forms.CheckBox();
            this.UpdateServiceBox.SuspendLayout();
            this.SecurityBox.SuspendLayout();
            this.WarnExireCertDays.BeginInit();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.proxyBox.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.PFRGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // UpdateServiceBox
            // 
            this.UpdateServiceBox.Controls.Add(this.OpenNewsOnStart);
            this.UpdateServiceBox.Controls.Add(this.UpdateServiceURL);
            this.UpdateServiceBox.Controls.Add(this.label2);
            this.UpdateServiceBox.Controls.Add(this.chooseCertBtn2);
            this.UpdateServiceBox.Controls.Add(this.chooseCertBtn);
            this.UpdateServiceBox.Controls.Add(this.UpdatesCertEdit2);
            this.UpdateServiceBox.Controls.Add(this.label5);
            this.UpdateServiceBox.Controls.Add(this.UpdatesCertEdit);
            this.UpdateServiceBox.Controls.Add(this.label1);
            this.UpdateServiceBox.Controls.Add(this.CheckUpdatesOnStart);
            this.UpdateServiceBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.UpdateServiceBox.Location = new System.Drawing.Point(3, 3);
            this.UpdateServiceBox.Name = "UpdateServiceBox";
            this.UpdateServiceBox.Size = new System.Drawing.Size(588, 150);
            this.UpdateServiceBox.TabIndex = 0;
            this.UpdateServiceBox.TabStop = false;
            this.UpdateServiceBox.Text = "Настройки Службы Обновлений";
            // 
            // OpenNewsOnStart
            // 
            this.OpenNewsOnStart.AutoSize = true;
            this.OpenNewsOnStart.Location = new System.Drawing.Point(6, 125);
            this.OpenNewsOnStart.Name = "OpenNewsOnStart";
            this.OpenNewsOnStart.Size = new System.Drawing.Size(246, 17);
            this.OpenNewsOnStart.TabIndex = 6;
            this.OpenNewsOnStart.Text = "Открывать страницу новостей при запуске";
            this.toolTip1.SetToolTip(this.OpenNewsOnStart, "При каждом старте ПО открывать страницу новостей");
            this.OpenNewsOnStart.UseVisualStyleBackColor = true;
            // 
            // UpdateServiceURL
            // 
            this.UpdateServiceURL.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.UpdateServiceURL.Location = new System.Drawing.Point(191, 42);
            this.UpdateServiceURL.Name = "UpdateServiceURL";
            this.UpdateServiceURL.Size = new System.Drawing.Size(385, 20);
            this.UpdateServiceURL.TabIndex = 5;
            this.toolTip1.SetToolTip(this.UpdateServiceURL, "Адрес сайта Службы Обновлений\n(как правило, настроен уже при установке, Вам не следует менять данную настройку самостоятельно)");
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(47, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(138, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Сайт Службы Поддержки:";
            // 
            // chooseCertBtn2
            // 
            this.chooseCertBtn2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.chooseCertBtn2.Location = new System.Drawing.Point(501, 92);
            this.chooseCertBtn2.Name = "chooseCertBtn2";
            this.chooseCertBtn2.Size = new System.Drawing.Size(75, 23);
            this.chooseCertBtn2.TabIndex = 3;
            this.chooseCertBtn2.Text = "Выбрать";
            this.chooseCertBtn2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.chooseCertBtn2, "Старый сертификат, которым подписаны обновления\n(для случаев, когда Вы не установили старое обновление, а сертификат службы поддержки сменился).\nНе меняйте эту настройку самостоятельно!");
            this.chooseCertBtn2.UseVisualStyleBackColor = true;
            this.chooseCertBtn2.Click += new System.EventHandler(this.chooseCertBtn2_Click);
            // 
            // chooseCertBtn
            // 
            this.chooseCertBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.chooseCertBtn.Location = new System.Drawing.Point(501, 66);
            this.chooseCertBtn.Name = "chooseCertBtn";
            this.chooseCertBtn.Size = new System.Drawing.Size(75, 23);
            this.chooseCertBtn.TabIndex = 3;
            this.chooseCertBtn.Text = "Выбрать";
            this.chooseCertBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.chooseCertBtn, "Сертификат, которым подписаны обновления, для проверки их целостности и аутентичности.\nНе меняйте эту настройку самостоятельно!");
            this.chooseCertBtn.UseVisualStyleBackColor = true;
            this.chooseCertBtn.Click += new System.EventHandler(this.chooseCertBtn_Click);
            // 
            // UpdatesCertEdit2
            // 
            this.UpdatesCertEdit2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.UpdatesCertEdit2.ForeColor = System.Drawing.Color.Blue;
            this.UpdatesCertEdit2.Location = new System.Drawing.Point(191, 94);
            this.UpdatesCertEdit2.Name = "UpdatesCertEdit2";
            this.UpdatesCertEdit2.ReadOnly = true;
            this.UpdatesCertEdit2.Size = new System.Drawing.Size(304, 20);
            this.UpdatesCertEdit2.TabIndex = 2;
            this.toolTip1.SetToolTip(this.UpdatesCertEdit2, "Старый сертификат, которым подписаны обновления\n(для случаев, когда Вы не установили старое обновление, а сертификат службы поддержки сменился).\nНе меняйте эту настройку самостоятельно!");
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(10, 92);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(175, 30);
            this.label5.TabIndex = 1;
            this.label5.Text = "Старый сертификат Службы Поддержки:";
            // 
            // UpdatesCertEdit
            // 
            this.UpdatesCertEdit.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.UpdatesCertEdit.ForeColor = System.Drawing.Color.Blue;
            this.UpdatesCertEdit.Location = new System.Drawing.Point(191, 68);
            this.UpdatesCertEdit.Name = "UpdatesCertEdit";
            this.UpdatesCertEdit.ReadOnly = true;
            this.UpdatesCertEdit.Size = new System.Drawing.Size(304, 20);
            this.UpdatesCertEdit.TabIndex = 2;
            this.toolTip1.SetToolTip(this.UpdatesCertEdit, "Сертификат, которым подписаны обновления, для проверки их целостности и аутентичности.\nНе меняйте эту настройку самостоятельно!");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 71);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(175, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Сертификат Службы Поддержки:";
            // 
            // CheckUpdatesOnStart
            // 
            this.CheckUpdatesOnStart.AutoSize = true;
            this.CheckUpdatesOnStart.Location = new System.Drawing.Point(6, 19);
            this.CheckUpdatesOnStart.Name = "CheckUpdatesOnStart";
            this.CheckUpdatesOnStart.Size = new System.Drawing.Size(425, 17);
            this.CheckUpdatesOnStart.TabIndex = 0;
            this.CheckUpdatesOnStart.Text = "Проверять наличие обновлений и новостей (Online, требуется выход в Internet)";
            this.toolTip1.SetToolTip(this.CheckUpdatesOnStart, "При наличии постоянного доступа в Internet, при каждом старте приложения проверяет, не появились ли новые версии программы.\nРекомендуем включить эту опцию, чтобы иметь актуальную версию ПО");
            this.CheckUpdatesOnStart.UseVisualStyleBackColor = true;
            // 
            // SecurityBox
            // 
            this.SecurityBox.Controls.Add(this.ShareUserCertsBox);
            this.SecurityBox.Controls.Add(this.label6);
            this.SecurityBox.Controls.Add(this.checkCRLOnlineBox);
            this.SecurityBox.Controls.Add(this.label4);
            this.SecurityBox.Controls.Add(this.WarnExireCertDays);
            this.SecurityBox.Controls.Add(this.label3);
            this.SecurityBox.Controls.Add(this.CertCRLCheckBox);
            this.SecurityBox.Controls.Add(this.CertEnhancedCheck);
            this.SecurityBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SecurityBox.Location = new System.Drawing.Point(3, 135);
            this.SecurityBox.Name = "SecurityBox";
            this.SecurityBox.Size = new System.Drawing.Size(588, 456);
            this.SecurityBox.TabIndex = 1;
            this.SecurityBox.TabStop = false;
            this.SecurityBox.Text = "Настройки безопасности";
            // 
            // label6
            // 
            this.label6.BackColor = System.Drawing.Color.AntiqueWhite;
            this.label6.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.label6.ForeColor = System.Drawing.Color.Brown;
            this.label6.Location = new System.Drawing.Point(3, 404);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(582, 49);
            this.label6.TabIndex = 6;
            this.label6.Text = resources.GetString("label6.Text");
            // 
            // checkCRLOnlineBox
            // 
            this.checkCRLOnlineBox.AutoSize = true;
            this.checkCRLOnlineBox.Location = new System.Drawing.Point(12, 65);
            this.checkCRLOnlineBox.Name = "checkCRLOnlineBox";
            this.checkCRLOnlineBox.Size = new System.Drawing.Size(328, 17);
            this.checkCRLOnlineBox.TabIndex = 5;
            this.checkCRLOnlineBox.Text = "Проверка CRL Online (запрос списка отзыва через Internet)";
            this.toolTip2.SetToolTip(this.checkCRLOnlineBox, "Автообновление списка отозванных сертификатов Online\n(проконсультируйтесь в Службе Поддержки, поддерживается ли данная опция Вашим УЦ!)");
            this.checkCRLOnlineBox.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(394, 90);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(31, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "дней";
            // 
            // WarnExireCertDays
            // 
            this.WarnExireCertDays.Location = new System.Drawing.Point(345, 88);
            this.WarnExireCertDays.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.WarnExireCertDays.Name = "WarnExireCertDays";
            this.WarnExireCertDays.ReadOnly = true;
            this.WarnExireCertDays.Size = new System.Drawing.Size(43, 20);
            this.WarnExireCertDays.TabIndex = 3;
            this.WarnExireCertDays.Value = new decimal(new int[] { 14, 0, 0, 0 });
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 90);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(333, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Предупреждать об истечении срока действия сертификатов за:";
            // 
            // CertCRLCheckBox
            // 
            this.CertCRLCheckBox.AutoSize = true;
            this.CertCRLCheckBox.Location = new System.Drawing.Point(12, 42);
            this.CertCRLCheckBox.Name = "CertCRLCheckBox";
            this.CertCRLCheckBox.Size = new System.Drawing.Size(297, 17);
            this.CertCRLCheckBox.TabIndex = 1;
            this.CertCRLCheckBox.Text = "Проверка по CRL (списку отозванных сертификатов)";
            this.toolTip2.SetToolTip(this.CertCRLCheckBox, "Проверка по списку отозванных сертификатов\n(рекомендуется включать лишь при возможности регулярного обновления данного списка)");
            this.CertCRLCheckBox.UseVisualStyleBackColor = true;
            // 
            // CertEnhancedCheck
            // 
            this.CertEnhancedCheck.AutoSize = true;
            this.CertEnhancedCheck.Location = new System.Drawing.Point(12, 19);
            this.CertEnhancedCheck.Name = "CertEnhancedCheck";
            this.CertEnhancedCheck.Size = new System.Drawing.Size(335, 17);
            this.CertEnhancedCheck.TabIndex = 0;
            this.CertEnhancedCheck.Text = "Улучшенная проверка сертификатов (по цепочке издателей)";
            this.toolTip2.SetToolTip(this.CertEnhancedCheck, "Все сертификаты будут проверяться по цепочке издателей\n(УДЦ, корневой УЦ) - рекомендуется держать включенной");
            this.CertEnhancedCheck.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Controls.Add(this.cancelBtn);
            this.panel1.Controls.Add(this.okBtn);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 620);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(602, 37);
            this.panel1.TabIndex = 3;
            // 
            // cancelBtn
            // 
            this.cancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.cancelBtn.Location = new System.Drawing.Point(515, 6);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(75, 23);
            this.cancelBtn.TabIndex = 1;
            this.cancelBtn.Text = "Отмена";
            this.cancelBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // okBtn
            // 
            this.okBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.okBtn.Location = new System.Drawing.Point(434, 6);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.TabIndex = 0;
            this.okBtn.Text = "ОК";
            this.okBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.NOTrebAnswerModeBox);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.UseSchematronBox);
            this.groupBox1.Controls.Add(this.AutoCryptBox);
            this.groupBox1.Controls.Add(this.FixPINBox);
            this.groupBox1.Controls.Add(this.MultiUserSQLCEBox);
            this.groupBox1.Controls.Add(this.dontShowCertFormCB);
            this.groupBox1.Controls.Add(this.useWizardCheckBox);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(3, 232);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(588, 359);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Прочее";
            // 
            // NOTrebAnswerModeBox
            // 
            this.NOTrebAnswerModeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.NOTrebAnswerModeBox.FormattingEnabled = true;
            this.NOTrebAnswerModeBox.Items.AddRange(new object[] {
            "Только вручную",
            "Полуавтомат (предлагать сформировать в момент получения)",
            "Полный автомат (квитанция формируется при отсутствии ошибок приема)"});
            this.NOTrebAnswerModeBox.Location = new System.Drawing.Point(12, 183);
            this.NOTrebAnswerModeBox.Name = "NOTrebAnswerModeBox";
            this.NOTrebAnswerModeBox.Size = new System.Drawing.Size(564, 21);
            this.NOTrebAnswerModeBox.TabIndex = 9;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(10, 167);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(212, 13);
            this.label14.TabIndex = 8;
            this.label14.Text = "Формировать квитанции на требования";
            // 
            // UseSchematronBox
            // 
            this.UseSchematronBox.AutoSize = true;
            this.UseSchematronBox.Enabled = false;
            this.UseSchematronBox.Location = new System.Drawing.Point(12, 134);
            this.UseSchematronBox.Name = "UseSchematronBox";
            this.UseSchematronBox.Size = new System.Drawing.Size(376, 17);
            this.UseSchematronBox.TabIndex = 7;
            this.UseSchematronBox.Text = "Использовать проверку документов формата XML по доп. условиям";
            this.toolTip3.SetToolTip(this.UseSchematronBox, "Отсеивать дубликаты по именам");
            this.UseSchematronBox.UseVisualStyleBackColor = true;
            // 
            // AutoCryptBox
            // 
            this.AutoCryptBox.AutoSize = true;
            this.AutoCryptBox.Location = new System.Drawing.Point(12, 111);
            this.AutoCryptBox.Name = "AutoCryptBox";
            this.AutoCryptBox.Size = new System.Drawing.Size(435, 17);
            this.AutoCryptBox.TabIndex = 6;
            this.AutoCryptBox.Text = "Автоматически подготавливать к отправке полностью подписанные документы";
            this.toolTip3.SetToolTip(this.AutoCryptBox, resources.GetString("AutoCryptBox.ToolTip"));
            this.AutoCryptBox.UseVisualStyleBackColor = true;
            // 
            // FixPINBox
            // 
            this.FixPINBox.AutoSize = true;
            this.FixPINBox.Checked = true;
            this.FixPINBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.FixPINBox.Location = new System.Drawing.Point(12, 88);
            this.FixPINBox.Name = "FixPINBox";
            this.FixPINBox.Size = new System.Drawing.Size(464, 17);
            this.FixPINBox.TabIndex = 5;
            this.FixPINBox.Text = "Выводить окно ввода PIN (установите флажок, если имеются проблемы с подписью!)";
            this.toolTip3.SetToolTip(this.FixPINBox, "Не открывать окно ввода PIN при каждой криптооперации.\r\nЕсли Вы случайно ввели и запомнили ошибочный PIN, то решить проблему поможет временное снятие этого флажка.");
            this.FixPINBox.UseVisualStyleBackColor = true;
            // 
            // MultiUserSQLCEBox
            // 
            this.MultiUserSQLCEBox.AutoSize = true;
            this.MultiUserSQLCEBox.Location = new System.Drawing.Point(12, 65);
            this.MultiUserSQLCEBox.Name = "MultiUserSQLCEBox";
            this.MultiUserSQLCEBox.Size = new System.Drawing.Size(433, 17);
            this.MultiUserSQLCEBox.TabIndex = 4;
            this.MultiUserSQLCEBox.Text = "Выбор пользователя при работе с SQL CE (мультилогин в БД без авторизации)";
            this.toolTip3.SetToolTip(this.MultiUserSQLCEBox, "Используйте только в том случае,\nесли несколько пользователей с разными логинами и областью видимости работают с одной базой SQLCE (не рекомендуется)");
            this.MultiUserSQLCEBox.UseVisualStyleBackColor = true;
            // 
            // dontShowCertFormCB
            // 
            this.dontShowCertFormCB.AutoSize = true;
            this.dontShowCertFormCB.Location = new System.Drawing.Point(12, 42);
            this.dontShowCertFormCB.Name = "dontShowCertFormCB";
            this.dontShowCertFormCB.Size = new System.Drawing.Size(445, 17);
            this.dontShowCertFormCB.TabIndex = 3;
            this.dontShowCertFormCB.Text = "Не показывать окно выбора сертификата, если имеется только один сертификат";
            this.toolTip3.SetToolTip(this.dontShowCertFormCB, "Если у текущего пользователя только один активный сертификат,\nне выдавать окошко выбора сертификатов");
            this.dontShowCertFormCB.UseVisualStyleBackColor = true;
            // 
            // useWizardCheckBox
            // 
            this.useWizardCheckBox.AutoSize = true;
            this.useWizardCheckBox.Location = new System.Drawing.Point(12, 19);
            this.useWizardCheckBox.Name = "useWizardCheckBox";
            this.useWizardCheckBox.Size = new System.Drawing.Size(432, 17);
            this.useWizardCheckBox.TabIndex = 3;
            this.useWizardCheckBox.Text = "Использовать облегченный режим работы с документами (режим Помощника)";
            this.toolTip3.SetToolTip(this.useWizardCheckBox, "При импорте или создании файла, сразу запускать Мастер Упрощенной Отправки");
            this.useWizardCheckBox.UseVisualStyleBackColor = true;
            // 
            // proxyBox
            // 
            this.proxyBox.Controls.Add(this.ProxyAuthCheckbox);
            this.proxyBox.Controls.Add(this.label11);
            this.proxyBox.Controls.Add(this.linkLabel1);
            this.proxyBox.Controls.Add(this.label10);
            this.proxyBox.Controls.Add(this.useProxyComboBox);
            this.proxyBox.Controls.Add(this.proxyPwdTextBox);
            this.proxyBox.Controls.Add(this.label9);
            this.proxyBox.Controls.Add(this.proxyLoginTextBox);
            this.proxyBox.Controls.Add(this.label8);
            this.proxyBox.Controls.Add(this.proxyHostTextBox);
            this.proxyBox.Controls.Add(this.label7);
            this.proxyBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.proxyBox.Location = new System.Drawing.Point(3, 3);
            this.proxyBox.Name = "proxyBox";
            this.proxyBox.Size = new System.Drawing.Size(588, 132);
            this.proxyBox.TabIndex = 5;
            this.proxyBox.TabStop = false;
            this.proxyBox.Text = "Настройки прокси для загрузки обновлений и работы других Online-сервисов";
            // 
            // ProxyAuthCheckbox
            // 
            this.ProxyAuthCheckbox.AutoSize = true;
            this.ProxyAuthCheckbox.Location = new System.Drawing.Point(140, 70);
            this.ProxyAuthCheckbox.Name = "ProxyAuthCheckbox";
            this.ProxyAuthCheckbox.Size = new System.Drawing.Size(92, 17);
            this.ProxyAuthCheckbox.TabIndex = 8;
            this.ProxyAuthCheckbox.Text = "Авторизация";
            this.ProxyAuthCheckbox.UseVisualStyleBackColor = true;
            this.ProxyAuthCheckbox.CheckedChanged += new System.EventHandler(this.ProxyAuthCheckbox_CheckedChanged);
            // 
            // label11
            // 
            this.label11.BackColor = System.Drawing.Color.AntiqueWhite;
            this.label11.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
            this.label11.ForeColor = System.Drawing.Color.Brown;
            this.label11.Location = new System.Drawing.Point(3, 116);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(582, 13);
            this.label11.TabIndex = 7;
            this.label11.Text = "Используется, если выход в Internet в Вашей организации осуществляется через прокси\n(проконсультируйтесь с Вашим сисадмином)";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(6, 103);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(221, 13);
            this.linkLabel1.TabIndex = 5;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Как настроить обновление через прокси?";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(12, 20);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(122, 13);
            this.label10.TabIndex = 4;
            this.label10.Text = "Использовать прокси:";
            // 
            // useProxyComboBox
            // 
            this.useProxyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.useProxyComboBox.Items.AddRange(new object[] {
            "Авто",
            "Да",
            "Нет"});
            this.useProxyComboBox.Location = new System.Drawing.Point(140, 17);
            this.useProxyComboBox.Name = "useProxyComboBox";
            this.useProxyComboBox.Size = new System.Drawing.Size(174, 21);
            this.useProxyComboBox.TabIndex = 3;
            this.toolTip1.SetToolTip(this.useProxyComboBox, "Нужно ли использовать Web-proxy для доступа к сайту обновлений");
            this.useProxyComboBox.SelectedIndexChanged += new System.EventHandler(this.useProxyComboBox_SelectedIndexChanged);
            // 
            // proxyPwdTextBox
            // 
            this.proxyPwdTextBox.Enabled = false;
            this.proxyPwdTextBox.Location = new System.Drawing.Point(376, 44);
            this.proxyPwdTextBox.Name = "proxyPwdTextBox";
            this.proxyPwdTextBox.Size = new System.Drawing.Size(134, 20);
            this.proxyPwdTextBox.TabIndex = 2;
            this.toolTip1.SetToolTip(this.proxyPwdTextBox, "Пароль к Web-proxy.\nЕсли оставить поле незаполненным (при заполненном логине),\nАРМ будет спрашивать его при каждом старте (это безопаснее).");
            this.proxyPwdTextBox.UseSystemPasswordChar = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(320, 47);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(48, 13);
            this.label9.TabIndex = 1;
            this.label9.Text = "Пароль:";
            this.toolTip1.SetToolTip(this.label9, "Пароль к Web-proxy.\nЕсли оставить поле незаполненным (при заполненном логине),\nАРМ будет спрашивать его при каждом старте (это безопаснее).");
            // 
            // proxyLoginTextBox
            // 
            this.proxyLoginTextBox.Enabled = false;
            this.proxyLoginTextBox.Location = new System.Drawing.Point(376, 16);
            this.proxyLoginTextBox.Name = "proxyLoginTextBox";
            this.proxyLoginTextBox.Size = new System.Drawing.Size(134, 20);
            this.proxyLoginTextBox.TabIndex = 2;
            this.toolTip1.SetToolTip(this.proxyLoginTextBox, "Если Web-proxy использует авторизацию, введите Ваш логин\n(тот же, что в настройках веб-браузера)");
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(327, 19);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(41, 13);
            this.label8.TabIndex = 1;
            this.label8.Text = "Логин:";
            this.toolTip1.SetToolTip(this.label8, "Если Web-proxy использует авторизацию, введите Ваш логин\n(тот же, что в настройках веб-браузера)");
            // 
            // proxyHostTextBox
            // 
            this.proxyHostTextBox.Location = new System.Drawing.Point(140, 44);
            this.proxyHostTextBox.Name = "proxyHostTextBox";
            this.proxyHostTextBox.Size = new System.Drawing.Size(174, 20);
            this.proxyHostTextBox.TabIndex = 2;
            this.toolTip1.SetToolTip(this.proxyHostTextBox, resources.GetString("proxyHostTextBox.ToolTip"));
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(54, 47);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 13);
            this.label7.TabIndex = 1;
            this.label7.Text = "Адрес прокси:";
            this.toolTip1.SetToolTip(this.label7, resources.GetString("label7.ToolTip"));
            // 
            // toolTip1
            // 
            this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip1.ToolTipTitle = "Настройка обновлений";
            // 
            // toolTip2
            // 
            this.toolTip2.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
            this.toolTip2.ToolTipTitle = "Настройки криптографии (влияют на безопасность!)";
            // 
            // toolTip3
            // 
            this.toolTip3.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTip3.ToolTipTitle = "Дополнительные настройки";
            // 
            // CheckPFRPath
            // 
            this.CheckPFRPath.Location = new System.Drawing.Point(191, 42);
            this.CheckPFRPath.Name = "CheckPFRPath";
            this.CheckPFRPath.Size = new System.Drawing.Size(304, 20);
            this.CheckPFRPath.TabIndex = 5;
            this.toolTip3.SetToolTip(this.CheckPFRPath, "Укажите путь к программе CheckPFR");
            // 
            // usePFRCheckXML
            // 
            this.usePFRCheckXML.AutoSize = true;
            this.usePFRCheckXML.Location = new System.Drawing.Point(12, 19);
            this.usePFRCheckXML.Name = "usePFRCheckXML";
            this.usePFRCheckXML.Size = new System.Drawing.Size(343, 17);
            this.usePFRCheckXML.TabIndex = 0;
            this.usePFRCheckXML.Text = "Проверять сведения ПФР с помощью внешнего модуля ФЛК";
            this.toolTip3.SetToolTip(this.usePFRCheckXML, "Использовать программное обеспечение проверки документов страхователей");
            this.usePFRCheckXML.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(602, 620);
            this.tabControl1.TabIndex = 8;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.SecurityBox);
            this.tabPage1.Controls.Add(this.proxyBox);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(594, 594);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Настройки соединения";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.groupBox1);
            this.tabPage2.Controls.Add(this.PFRGroupBox);
            this.tabPage2.Controls.Add(this.UpdateServiceBox);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(594, 594);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Дополнительные настройки";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // PFRGroupBox
            // 
            this.PFRGroupBox.Controls.Add(this.button2);
            this.PFRGroupBox.Controls.Add(this.CheckPFRPath);
            this.PFRGroupBox.Controls.Add(this.label13);
            this.PFRGroupBox.Controls.Add(this.usePFRCheckXML);
            this.PFRGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.PFRGroupBox.Location = new System.Drawing.Point(3, 153);
            this.PFRGroupBox.Name = "PFRGroupBox";
            this.PFRGroupBox.Size = new System.Drawing.Size(588, 79);
            this.PFRGroupBox.TabIndex = 7;
            this.PFRGroupBox.TabStop = false;
            this.PFRGroupBox.Text = "ПФР, Росстат, ФСС";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(501, 40);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 6;
            this.button2.Text = "Выбрать";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(10, 45);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(181, 13);
            this.label13.TabIndex = 4;
            this.label13.Text = "Каталог ПО проверки документов";
            // 
            // ShareUserCertsBox
            // 
            this.ShareUserCertsBox.AutoSize = true;
            this.ShareUserCertsBox.Location = new System.Drawing.Point(12, 114);
            this.ShareUserCertsBox.Name = "ShareUserCertsBox";
            this.ShareUserCertsBox.Size = new System.Drawing.Size(259, 17);
            this.ShareUserCertsBox.TabIndex = 7;
            this.ShareUserCertsBox.Text = "Общие сертификаты в пределах организации";
            this.toolTip2.SetToolTip(this.ShareUserCertsBox, "Пользователю АРМ предлагаются для подписи сертификаты, закрепленные за организацией,  а не конкретным пользователем. Это не отменяет необходимости иметь закрытый ключ.");
            this.ShareUserCertsBox.UseVisualStyleBackColor = true;
            // 
            // AppSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(602, 657);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.GlassBottomPanel = this.panel1;
            this.IsGlassEnabled = true;
            this.Name = "AppSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки приложения";
            this.Load += new System.EventHandler(this.AppSettingsForm_Load);
            this.UpdateServiceBox.ResumeLayout(false);
            this.UpdateServiceBox.PerformLayout();
            this.SecurityBox.ResumeLayout(false);
            this.SecurityBox.PerformLayout();
            this.WarnExireCertDays.EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.proxyBox.ResumeLayout(false);
            this.proxyBox.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.PFRGroupBox.ResumeLayout(false);
            this.PFRGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
