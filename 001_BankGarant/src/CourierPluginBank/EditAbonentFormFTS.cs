/*
 * Edit form for an abonent of type "ФТСКлиент", built on the shared abonent form. It adds
 * organization fields (full name, OGRN, OKPO, correspondent account, legal address, license,
 * exchange directory and a no-signature flag), each with a pattern and an XML tag name.
 * InitializeComponent wires the custom checks and click handler. Each custom check passes when the
 * helper it calls returns a null or empty message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Courier.NET;
using Courier.NET.VisualComponents;
using MelveLin;
using MelveLin.util;
using MelveLin.GUI;
using System.Text.RegularExpressions;
using MelveLin.engine;

namespace CourierPluginBank
{
    [Courier.NET.engine.CourierAbnForm]
    public class FTSClientForm : EditAbonentForm
    {
        public FTSClientForm()
        {
            // While plugins are loading, the constructor returns before InitializeComponent, so
            // every control field declared here stays null in that instance.
            if (GenericPluginsManager.pluginsLoadingInProgress)
                return;

            InitializeComponent();
        }

        /// <summary>
        /// Four digits exactly: "0123" matches, while "123" or "12a4" does not.
        /// </summary>
        private Regex bankRegNumMask = new Regex("^\\d{4}$", RegexOptions.Compiled);
        CourierLabeledEdit OKPOEdit;
        CourierLabeledEdit OGRNEdit;
        CourierLabeledEdit FullOrgNameEdit;
        CourierLabeledEdit CorrSchetEdit;
        public GroupBox AddressGroupBox;
        public CourierTextBox city2;
        public CourierTextBox street;
        public CourierTextBox index;
        public Label label13;
        public Label label12;
        public Label label8;
        public Label label2;
        CourierDatePicker LicenseDateEdit;
        CourierLabeledEdit LicenseEdit;
        public CourierTextBox okatoBox;
        public Label label3;
        private Button ChooseDirBtn;
        private CourierLabeledEdit ExchangeDirEdit;
        private CourierCheckBox NoUseSignCertBox;
        private Regex licNumMask = new Regex("^\\d{6}$", RegexOptions.Compiled);
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The getter always returns the fixed type string, whatever was passed to the setter; the
        /// setter only forwards the value to the base.
        /// </summary>
        public override string AbnType
        {
            get
            {
                return "ФТСКлиент";
            }
            set
            {
                base.AbnType = value;
            }
        }

        /// <summary>
        /// ExchangeDirEdit is read-only, so the path is entered through this dialog; any result
        /// other than OK keeps the current value.
        /// </summary>
        private void ChooseDirBtn_Click(object sender, EventArgs e)
        {
            using (var fileDialog = new FolderBrowserDialog())
            {
                fileDialog.Description = "Выберите каталог файлового обмена (должен располагаться ВНЕ АРМ)";
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ExchangeDirEdit.setValue(fileDialog.SelectedPath);
                }
            }
        }

        /// <summary>
        /// The code field holds a BIK (MaxLength 9), valid when checkBIK reports no error message.
        /// </summary>
        protected override bool checkAbnCode(string val)
        {
            string errMsg = TaxHelper.checkBIK(val);
            return String.IsNullOrEmpty(errMsg);
        }

        private void identifierTextBox_TextChanged(object sender, EventArgs e)
        {
            // Red text marks an identifier that is not four digits; it does not block input.
            identifierTextBox.ForeColor = this.bankRegNumMask.IsMatch(identifierTextBox.Text) ? CustomColorPalette.MainForeColor : Color.Red;
        }

        private bool LicenseEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = "";

            // The pattern allows one to five digits, so "1234" passes here but "01234" is
            // rejected.
            if (LicenseEdit.Text.StartsWith("0"))
            {
                errorMessage = "Номер лицензии не должен содержать лидирующие нули";
                return false;
            }
            return true;
        }

        private bool OGRNEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = TaxHelper.checkOGRN(OGRNEdit.Text, false, false);
            return String.IsNullOrEmpty(errorMessage);
        }

        private bool OKPOEdit_CustomCheck(object sender, out string errorMessage)
        {
            errorMessage = TaxHelper.checkOKPO(OKPOEdit.Text);
            return String.IsNullOrEmpty(errorMessage);
        }

        private bool CorrSchetEdit_CustomCheck(object sender, out string errorMessage)
        {
            // The account is checked against the current BIK text, so its result depends on
            // codeTextBox too.
            errorMessage = BankHelper.checkBankCorrAccountNum(CorrSchetEdit.Text, codeTextBox.Text);
            return String.IsNullOrEmpty(errorMessage);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout of the inherited containers is suspended, new controls go onto tabPageMain, and
        /// inherited controls are moved or hidden (email). Each SetChildIndex call to 0 brings that
        /// control to the front.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTSClientForm));

            this.FullOrgNameEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.OGRNEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.OKPOEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.CorrSchetEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.AddressGroupBox = new System.Windows.Forms.GroupBox();
            this.okatoBox = new Courier.NET.VisualComponents.CourierTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.city2 = new Courier.NET.VisualComponents.CourierTextBox();
            this.street = new Courier.NET.VisualComponents.CourierTextBox();
            this.index = new Courier.NET.VisualComponents.CourierTextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.LicenseEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.LicenseDateEdit = new Courier.NET.VisualComponents.CourierDatePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.ExchangeDirEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.ChooseDirBtn = new System.Windows.Forms.Button();
            this.NoUseSignCertBox = new Courier.NET.VisualComponents.CourierCheckBox();
            this.tabPageMain.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.certs.SuspendLayout();
            this.tabPageUsers.SuspendLayout();
            this.tabPageSubAbonents.SuspendLayout();
            this.panelSubAbn.SuspendLayout();
            this.tabPageExtra.SuspendLayout();
            this.panelUsers.SuspendLayout();
            this.AdditionalTabControl.SuspendLayout();
            this.panelCerts.SuspendLayout();
            this.AddressGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPageMain
            // 
            this.tabPageMain.Controls.Add(this.NoUseSignCertBox);
            this.tabPageMain.Controls.Add(this.ChooseDirBtn);
            this.tabPageMain.Controls.Add(this.ExchangeDirEdit);
            this.tabPageMain.Controls.Add(this.label2);
            this.tabPageMain.Controls.Add(this.LicenseDateEdit);
            this.tabPageMain.Controls.Add(this.LicenseEdit);
            this.tabPageMain.Controls.Add(this.AddressGroupBox);
            this.tabPageMain.Controls.Add(this.CorrSchetEdit);
            this.tabPageMain.Controls.Add(this.OKPOEdit);
            this.tabPageMain.Controls.Add(this.OGRNEdit);
            this.tabPageMain.Controls.Add(this.FullOrgNameEdit);
            this.tabPageMain.ForeColor = System.Drawing.Color.Black;
            this.tabPageMain.Size = new System.Drawing.Size(726, 416);
            this.tabPageMain.Controls.SetChildIndex(this.AbnNameLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.CodeLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.subjIdLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.nameTextBox, 0);
            this.tabPageMain.Controls.SetChildIndex(this.codeTextBox, 0);
            this.tabPageMain.Controls.SetChildIndex(this.identifierTextBox, 0);
            this.tabPageMain.Controls.SetChildIndex(this.emailTextBox, 0);
            this.tabPageMain.Controls.SetChildIndex(this.EmailLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.typeLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.typeComboBox, 0);
            this.tabPageMain.Controls.SetChildIndex(this.nameErrorLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.codeErrorLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.emailErrorLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.blockedCheckBox, 0);
            this.tabPageMain.Controls.SetChildIndex(this.AbnCardLabel, 0);
            this.tabPageMain.Controls.SetChildIndex(this.AbnCardTextEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.FullOrgNameEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.OGRNEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.OKPOEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.CorrSchetEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.AddressGroupBox, 0);
            this.tabPageMain.Controls.SetChildIndex(this.LicenseEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.LicenseDateEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.label2, 0);
            this.tabPageMain.Controls.SetChildIndex(this.ExchangeDirEdit, 0);
            this.tabPageMain.Controls.SetChildIndex(this.ChooseDirBtn, 0);
            this.tabPageMain.Controls.SetChildIndex(this.NoUseSignCertBox, 0);
            // 
            // tabControl1
            // 
            this.tabControl1.ForeColor = System.Drawing.Color.Black;
            this.tabControl1.Size = new System.Drawing.Size(734, 442);
            // 
            // blockedCheckBox
            // 
            this.blockedCheckBox.ForeColor = System.Drawing.Color.Black;
            this.blockedCheckBox.Location = new System.Drawing.Point(12, 391);
            // 
            // emailErrorLabel
            // 
            this.emailErrorLabel.Location = new System.Drawing.Point(163, 361);
            // 
            // typeComboBox
            // 
            this.typeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.typeComboBox.ForeColor = System.Drawing.Color.Black;
            this.typeComboBox.Location = new System.Drawing.Point(348, 365);
            this.typeComboBox.Size = new System.Drawing.Size(370, 21);
            // 
            // typeLabel
            // 
            this.typeLabel.ForeColor = System.Drawing.Color.Black;
            this.typeLabel.Location = new System.Drawing.Point(316, 368);
            // 
            // EmailLabel
            // 
            this.EmailLabel.ForeColor = System.Drawing.Color.Black;
            this.EmailLabel.Location = new System.Drawing.Point(68, 366);
            this.EmailLabel.Visible = false;
            // 
            // emailTextBox
            // 
            this.emailTextBox.ForeColor = System.Drawing.Color.Black;
            this.emailTextBox.Location = new System.Drawing.Point(184, 361);
            this.emailTextBox.Visible = false;
            // 
            // codeTextBox
            // 
            this.codeTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.codeTextBox.ForeColor = System.Drawing.Color.Black;
            this.codeTextBox.MaxLength = 9;
            this.codeTextBox.Size = new System.Drawing.Size(94, 20);
            // 
            // nameTextBox
            // 
            this.nameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.nameTextBox.ForeColor = System.Drawing.Color.Black;
            this.nameTextBox.Location = new System.Drawing.Point(167, 16);
            this.nameTextBox.Size = new System.Drawing.Size(547, 20);
            // 
            // CodeLabel
            // 
            this.CodeLabel.ForeColor = System.Drawing.Color.Black;
            this.CodeLabel.Location = new System.Drawing.Point(90, 48);
            this.CodeLabel.Size = new System.Drawing.Size(32, 13);
            this.CodeLabel.Text = "БИК:";
            // 
            // AbnNameLabel
            // 
            this.AbnNameLabel.ForeColor = System.Drawing.Color.Black;
            // 
            // okButton
            // 
            this.okButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
            this.okButton.UseCompatibleTextRendering = true;
            // 
            // cancelButton
            // 
            this.cancelButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
            this.cancelButton.UseCompatibleTextRendering = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.ForeColor = System.Drawing.Color.Black;
            this.panel1.Location = new System.Drawing.Point(0, 442);
            this.panel1.Size = new System.Drawing.Size(734, 50);
            // 
            // certs
            // 
            this.certs.ForeColor = System.Drawing.Color.Black;
            // 
            // deleteCertButton
            // 
            this.deleteCertButton.ForeColor = System.Drawing.Color.Black;
            // 
            // addCertButton
            // 
            this.addCertButton.ForeColor = System.Drawing.Color.Black;
            // 
            // certListView
            // 
            this.certListView.ForeColor = System.Drawing.Color.Black;
            // 
            // identifierTextBox
            // 
            this.identifierTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.identifierTextBox.ForeColor = System.Drawing.Color.Black;
            this.identifierTextBox.MaxLength = 4;
            this.identifierTextBox.Size = new System.Drawing.Size(46, 20);
            this.identifierTextBox.TextChanged += new System.EventHandler(this.identifierTextBox_TextChanged);
            // 
            // subjIdLabel
            // 
            this.subjIdLabel.ForeColor = System.Drawing.Color.Black;
            this.subjIdLabel.Location = new System.Drawing.Point(267, 48);
            this.subjIdLabel.Size = new System.Drawing.Size(65, 13);
            this.subjIdLabel.Text = "Рег.Номер:";
            // 
            // addCertOtherBtn
            // 
            this.addCertOtherBtn.ForeColor = System.Drawing.Color.Black;
            // 
            // addCertMyBtn
            // 
            this.addCertMyBtn.ForeColor = System.Drawing.Color.Black;
            // 
            // tabPageUsers
            // 
            this.tabPageUsers.ForeColor = System.Drawing.Color.Black;
            // 
            // usersListView
            // 
            this.usersListView.ForeColor = System.Drawing.Color.Black;
            // 
            // addOldUserButton
            // 
            this.addOldUserButton.ForeColor = System.Drawing.Color.Black;
            // 
            // addUserButton
            // 
            this.addUserButton.ForeColor = System.Drawing.Color.Black;
            // 
            // deleteUserButton
            // 
            this.deleteUserButton.ForeColor = System.Drawing.Color.Black;
            // 
            // editUserButton
            // 
            this.editUserButton.ForeColor = System.Drawing.Color.Black;
            // 
            // tabPageSubAbonents
            // 
            this.tabPageSubAbonents.ForeColor = System.Drawing.Color.Black;
            // 
            // abonentsListView
            // 
            this.abonentsListView.ForeColor = System.Drawing.Color.Black;
            // 
            // panelSubAbn
            // 
            this.panelSubAbn.ForeColor = System.Drawing.Color.Black;
            // 
            // addAbonentButton
            // 
            this.addAbonentButton.ForeColor = System.Drawing.Color.Black;
            // 
            // deleteAbonentButton
            // 
            this.deleteAbonentButton.ForeColor = System.Drawing.Color.Black;
            // 
            // tabPageExtra
            // 
            this.tabPageExtra.ForeColor = System.Drawing.Color.Black;
            // 
            // panelUsers
            // 
            this.panelUsers.ForeColor = System.Drawing.Color.Black;
            // 
            // AdditionalTabControl
            // 
            this.AdditionalTabControl.ForeColor = System.Drawing.Color.Black;
            // 
            // panelCerts
            // 
            this.panelCerts.ForeColor = System.Drawing.Color.Black;
            // 
            // AbnCardTextEdit
            // 
            this.AbnCardTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.AbnCardTextEdit.ForeColor = System.Drawing.Color.Black;
            this.AbnCardTextEdit.Location = new System.Drawing.Point(430, 45);
            this.AbnCardTextEdit.Size = new System.Drawing.Size(101, 20);
            this.AbnCardTextEdit.Visible = true;
            // 
            // AbnCardLabel
            // 
            this.AbnCardLabel.ForeColor = System.Drawing.Color.Black;
            this.AbnCardLabel.Location = new System.Drawing.Point(390, 48);
            this.AbnCardLabel.Visible = true;
            // 
            // editCurrUserBtn
            // 
            this.editCurrUserBtn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
            this.editCurrUserBtn.UseCompatibleTextRendering = true;
            // 
            // FullOrgNameEdit
            // 
            this.FullOrgNameEdit.CheckPattern = null;
            this.FullOrgNameEdit.Description = null;
            this.FullOrgNameEdit.DontCheckEmpty = false;
            this.FullOrgNameEdit.ExternalXMLField = null;
            this.FullOrgNameEdit.ExternalXMLWriteEmpty = false;
            this.FullOrgNameEdit.form = null;
            this.FullOrgNameEdit.IsDocHeader = false;
            this.FullOrgNameEdit.IsExternalXMLAttr = false;
            this.FullOrgNameEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.FullOrgNameEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FullOrgNameEdit.LabelText = "Полное наименование организации";
            this.FullOrgNameEdit.Location = new System.Drawing.Point(84, 72);
            this.FullOrgNameEdit.MaxTextLength = 150;
            this.FullOrgNameEdit.Name = "FullOrgNameEdit";
            this.FullOrgNameEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Horizontal;
            this.FullOrgNameEdit.ReadOnly = false;
            this.FullOrgNameEdit.Required = false;
            this.FullOrgNameEdit.Size = new System.Drawing.Size(630, 40);
            this.FullOrgNameEdit.TabIndex = 46;
            this.FullOrgNameEdit.ToolTipText = "Полное наименование организации (если не указано, совпадает с кратким)";
            this.FullOrgNameEdit.TrimTextValue = true;
            this.FullOrgNameEdit.XmlTagName = "FullName";
            // 
            // OGRNEdit
            // 
            this.OGRNEdit.CheckPattern = @"^\d{13}$";
            this.OGRNEdit.Description = "ОГРН кредитной организации";
            this.OGRNEdit.DontCheckEmpty = false;
            this.OGRNEdit.ExternalXMLField = null;
            this.OGRNEdit.ExternalXMLWriteEmpty = false;
            this.OGRNEdit.form = null;
            this.OGRNEdit.IsDocHeader = false;
            this.OGRNEdit.IsExternalXMLAttr = false;
            this.OGRNEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.OGRNEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.OGRNEdit.LabelText = "ОГРН";
            this.OGRNEdit.Location = new System.Drawing.Point(84, 117);
            this.OGRNEdit.MaxTextLength = 13;
            this.OGRNEdit.Name = "OGRNEdit";
            this.OGRNEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Horizontal;
            this.OGRNEdit.ReadOnly = false;
            this.OGRNEdit.Required = true;
            this.OGRNEdit.Size = new System.Drawing.Size(101, 40);
            this.OGRNEdit.TabIndex = 47;
            this.OGRNEdit.ToolTipText = null;
            this.OGRNEdit.TrimTextValue = false;
            this.OGRNEdit.XmlTagName = "OGRN";
            this.OGRNEdit.CustomCheck += OGRNEdit_CustomCheck;
            // 
            // OKPOEdit
            // 
            this.OKPOEdit.CheckPattern = @"^(\d{5}|\d{8}|\d{10})$";
            this.OKPOEdit.Description = "ОКПО кредитной организации";
            this.OKPOEdit.DontCheckEmpty = false;
            this.OKPOEdit.ExternalXMLField = null;
            this.OKPOEdit.ExternalXMLWriteEmpty = false;
            this.OKPOEdit.form = null;
            this.OKPOEdit.IsDocHeader = false;
            this.OKPOEdit.IsExternalXMLAttr = false;
            this.OKPOEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.OKPOEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.OKPOEdit.LabelText = "ОКПО";
            this.OKPOEdit.Location = new System.Drawing.Point(191, 117);
            this.OKPOEdit.MaxTextLength = 10;
            this.OKPOEdit.Name = "OKPOEdit";
            this.OKPOEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Horizontal;
            this.OKPOEdit.ReadOnly = false;
            this.OKPOEdit.Required = true;
            this.OKPOEdit.Size = new System.Drawing.Size(101, 40);
            this.OKPOEdit.TabIndex = 49;
            this.OKPOEdit.ToolTipText = null;
            this.OKPOEdit.TrimTextValue = false;
            this.OKPOEdit.XmlTagName = "OKPO";
            this.OKPOEdit.CustomCheck += OKPOEdit_CustomCheck;

            // 
            // CorrSchetEdit
            // 
            this.CorrSchetEdit.CheckPattern = @"^\d{20}$";
            this.CorrSchetEdit.Description = "Номер корреспондентского счета/субсчета гаранта";
            this.CorrSchetEdit.DontCheckEmpty = false;
            this.CorrSchetEdit.ExternalXMLField = null;
            this.CorrSchetEdit.ExternalXMLWriteEmpty = false;
            this.CorrSchetEdit.form = null;
            this.CorrSchetEdit.IsDocHeader = false;
            this.CorrSchetEdit.IsExternalXMLAttr = false;
            this.CorrSchetEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.CorrSchetEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CorrSchetEdit.LabelText = "Номер корреспондентского счета";
            this.CorrSchetEdit.Location = new System.Drawing.Point(298, 117);
            this.CorrSchetEdit.MaxTextLength = 20;
            this.CorrSchetEdit.Name = "CorrSchetEdit";
            this.CorrSchetEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Horizontal;
            this.CorrSchetEdit.ReadOnly = false;
            this.CorrSchetEdit.Required = true;
            this.CorrSchetEdit.Size = new System.Drawing.Size(190, 40);
            this.CorrSchetEdit.TabIndex = 51;
            this.CorrSchetEdit.ToolTipText = null;
            this.CorrSchetEdit.TrimTextValue = false;
            this.CorrSchetEdit.XmlTagName = "CorrSchetNum";
            this.CorrSchetEdit.CustomCheck += CorrSchetEdit_CustomCheck;

            // 
            // AddressGroupBox
            // 
            this.AddressGroupBox.Controls.Add(this.okatoBox);
            this.AddressGroupBox.Controls.Add(this.label3);
            this.AddressGroupBox.Controls.Add(this.city2);
            this.AddressGroupBox.Controls.Add(this.street);
            this.AddressGroupBox.Controls.Add(this.index);
            this.AddressGroupBox.Controls.Add(this.label13);
            this.AddressGroupBox.Controls.Add(this.label12);
            this.AddressGroupBox.Controls.Add(this.label8);
            this.AddressGroupBox.Location = new System.Drawing.Point(8, 163);
            this.AddressGroupBox.Name = "AddressGroupBox";
            this.AddressGroupBox.Size = new System.Drawing.Size(706, 85);
            this.AddressGroupBox.TabIndex = 52;
            this.AddressGroupBox.TabStop = false;
            this.AddressGroupBox.Text = "Юридический адрес организации";
            // 
            // okatoBox
            // 
            this.okatoBox.BackColor = System.Drawing.Color.White;
            this.okatoBox.CheckPattern = @"^\d{5}$";
            this.okatoBox.DefaultProperty = null;
            this.okatoBox.Description = "ОКАТО";
            this.okatoBox.DontCheckEmpty = false;
            this.okatoBox.ExternalXMLField = null;
            this.okatoBox.ExternalXMLWriteEmpty = false;
            this.okatoBox.ForeColor = System.Drawing.Color.Black;
            this.okatoBox.form = null;
            this.okatoBox.IsDocHeader = false;
            this.okatoBox.IsExternalXMLAttr = false;
            this.okatoBox.Location = new System.Drawing.Point(194, 24);
            this.okatoBox.MaxLength = 5;
            this.okatoBox.Name = "okatoBox";
            this.okatoBox.Required = true;
            this.okatoBox.Size = new System.Drawing.Size(78, 20);
            this.okatoBox.TabIndex = 12;
            this.okatoBox.ToolTipText = "Код территории по ОКАТО (5 символов)";
            this.okatoBox.TrimTextValue = true;
            this.okatoBox.XmlTagName = "Address/OKATO";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(141, 27);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "ОКАТО:";
            // 
            // city2
            // 
            this.city2.BackColor = System.Drawing.Color.White;
            this.city2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.city2.CheckPattern = "";
            this.city2.DefaultProperty = null;
            this.city2.Description = "Населенный пункт";
            this.city2.DontCheckEmpty = false;
            this.city2.ExternalXMLField = null;
            this.city2.ExternalXMLWriteEmpty = false;
            this.city2.ForeColor = System.Drawing.Color.Black;
            this.city2.form = null;
            this.city2.IsDocHeader = false;
            this.city2.IsExternalXMLAttr = false;
            this.city2.Location = new System.Drawing.Point(79, 50);
            this.city2.MaxLength = 30;
            this.city2.Name = "city2";
            this.city2.Required = true;
            this.city2.Size = new System.Drawing.Size(295, 20);
            this.city2.TabIndex = 5;
            this.city2.ToolTipText = resources.GetString("city2.ToolTipText");
            this.city2.TrimTextValue = true;
            this.city2.XmlTagName = "Address/NasPunkt";
            // 
            // street
            // 
            this.street.BackColor = System.Drawing.Color.White;
            this.street.CheckPattern = "";
            this.street.DefaultProperty = null;
            this.street.Description = "Улица";
            this.street.DontCheckEmpty = false;
            this.street.ExternalXMLField = null;
            this.street.ExternalXMLWriteEmpty = false;
            this.street.ForeColor = System.Drawing.Color.Black;
            this.street.form = null;
            this.street.IsDocHeader = false;
            this.street.IsExternalXMLAttr = false;
            this.street.Location = new System.Drawing.Point(486, 50);
            this.street.MaxLength = 30;
            this.street.Name = "street";
            this.street.Required = true;
            this.street.Size = new System.Drawing.Size(214, 20);
            this.street.TabIndex = 7;
            this.street.ToolTipText = null;
            this.street.TrimTextValue = true;
            this.street.XmlTagName = "Address/StreetAddr";
            // 
            // index
            // 
            this.index.BackColor = System.Drawing.Color.White;
            this.index.CheckPattern = "\\d{6}";
            this.index.DefaultProperty = null;
            this.index.Description = "Индекс";
            this.index.DontCheckEmpty = false;
            this.index.ExternalXMLField = null;
            this.index.ExternalXMLWriteEmpty = false;
            this.index.ForeColor = System.Drawing.Color.Black;
            this.index.form = null;
            this.index.IsDocHeader = false;
            this.index.IsExternalXMLAttr = false;
            this.index.Location = new System.Drawing.Point(79, 24);
            this.index.MaxLength = 6;
            this.index.Name = "index";
            this.index.Required = true;
            this.index.Size = new System.Drawing.Size(56, 20);
            this.index.TabIndex = 0;
            this.index.ToolTipText = "Почтовый индекс";
            this.index.TrimTextValue = true;
            this.index.XmlTagName = "Address/Index";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(380, 54);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(100, 13);
            this.label13.TabIndex = 0;
            this.label13.Text = "Улица, дом, офис:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(12, 54);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(61, 13);
            this.label12.TabIndex = 0;
            this.label12.Text = "Нас пункт:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(25, 27);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(48, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Индекс:";
            // 
            // LicenseEdit
            // 
            this.LicenseEdit.CheckPattern = @"^\d{1,5}$";
            this.LicenseEdit.Description = "Номер лицензии";
            this.LicenseEdit.DontCheckEmpty = false;
            this.LicenseEdit.ExternalXMLField = null;
            this.LicenseEdit.ExternalXMLWriteEmpty = false;
            this.LicenseEdit.form = null;
            this.LicenseEdit.IsDocHeader = false;
            this.LicenseEdit.IsExternalXMLAttr = false;
            this.LicenseEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.LicenseEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.LicenseEdit.LabelText = "Лицензия №";
            this.LicenseEdit.Location = new System.Drawing.Point(494, 117);
            this.LicenseEdit.MaxTextLength = 5;
            this.LicenseEdit.Name = "LicenseEdit";
            this.LicenseEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Horizontal;
            this.LicenseEdit.ReadOnly = false;
            this.LicenseEdit.Required = true;
            this.LicenseEdit.Size = new System.Drawing.Size(101, 40);
            this.LicenseEdit.TabIndex = 53;
            this.LicenseEdit.ToolTipText = null;
            this.LicenseEdit.TrimTextValue = false;
            this.LicenseEdit.XmlTagName = "LicenseNum";
            this.LicenseEdit.CustomCheck += LicenseEdit_CustomCheck;
            // 
            // LicenseDateEdit
            // 
            this.LicenseDateEdit.BackColor = System.Drawing.Color.White;
            this.LicenseDateEdit.CheckPattern = null;
            this.LicenseDateEdit.Description = "Дата выдачи лицензии";
            this.LicenseDateEdit.DontCheckEmpty = false;
            this.LicenseDateEdit.ExternalXMLDateFormat = null;
            this.LicenseDateEdit.ExternalXMLField = null;
            this.LicenseDateEdit.ExternalXMLWriteEmpty = false;
            this.LicenseDateEdit.form = null;
            this.LicenseDateEdit.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.LicenseDateEdit.IsDocHeader = false;
            this.LicenseDateEdit.IsExternalXMLAttr = false;
            this.LicenseDateEdit.Location = new System.Drawing.Point(621, 130);
            this.LicenseDateEdit.Name = "LicenseDateEdit";
            this.LicenseDateEdit.Required = true;
            this.LicenseDateEdit.Size = new System.Drawing.Size(93, 20);
            this.LicenseDateEdit.TabIndex = 54;
            this.LicenseDateEdit.TitleLabel = null;
            this.LicenseDateEdit.ToolTipText = null;
            this.LicenseDateEdit.XmlTagName = "LicenseDate";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(597, 134);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(18, 13);
            this.label2.TabIndex = 55;
            this.label2.Text = "от";
            // 
            // ExchangeDirEdit
            // 
            this.ExchangeDirEdit.CheckPattern = "";
            this.ExchangeDirEdit.Description = "Каталог обмена";
            this.ExchangeDirEdit.DontCheckEmpty = false;
            this.ExchangeDirEdit.ExternalXMLField = null;
            this.ExchangeDirEdit.ExternalXMLWriteEmpty = false;
            this.ExchangeDirEdit.form = null;
            this.ExchangeDirEdit.IsDocHeader = false;
            this.ExchangeDirEdit.IsExternalXMLAttr = false;
            this.ExchangeDirEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.ExchangeDirEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ExchangeDirEdit.LabelText = "Каталог файлового обмена";
            this.ExchangeDirEdit.Location = new System.Drawing.Point(84, 254);
            this.ExchangeDirEdit.MaxTextLength = 13;
            this.ExchangeDirEdit.Name = "ExchangeDirEdit";
            this.ExchangeDirEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Horizontal;
            this.ExchangeDirEdit.ReadOnly = true;
            this.ExchangeDirEdit.Required = true;
            this.ExchangeDirEdit.Size = new System.Drawing.Size(511, 40);
            this.ExchangeDirEdit.TabIndex = 56;
            this.ExchangeDirEdit.ToolTipText = null;
            this.ExchangeDirEdit.TrimTextValue = false;
            this.ExchangeDirEdit.XmlTagName = "FTSExchangeDir";
            // 
            // ChooseDirBtn
            // 
            this.ChooseDirBtn.Location = new System.Drawing.Point(601, 265);
            this.ChooseDirBtn.Name = "ChooseDirBtn";
            this.ChooseDirBtn.Size = new System.Drawing.Size(75, 23);
            this.ChooseDirBtn.TabIndex = 57;
            this.ChooseDirBtn.Text = "Выбрать";
            this.ChooseDirBtn.UseVisualStyleBackColor = true;
            this.ChooseDirBtn.Click += ChooseDirBtn_Click;
            // 
            // NoUseSignCertBox
            // 
            this.NoUseSignCertBox.AutoSize = true;
            this.NoUseSignCertBox.CheckPattern = null;
            this.NoUseSignCertBox.Description = "Выгрузка без использования средств криптографии АРМ";
            this.NoUseSignCertBox.DontCheckEmpty = false;
            this.NoUseSignCertBox.ExternalXMLField = null;
            this.NoUseSignCertBox.ExternalXMLWriteEmpty = false;
            this.NoUseSignCertBox.form = null;
            this.NoUseSignCertBox.IsDocHeader = false;
            this.NoUseSignCertBox.IsExternalXMLAttr = false;
            this.NoUseSignCertBox.Location = new System.Drawing.Point(23, 300);
            this.NoUseSignCertBox.Name = "NoUseSignCertBox";
            this.NoUseSignCertBox.Required = false;
            this.NoUseSignCertBox.Size = new System.Drawing.Size(322, 17);
            this.NoUseSignCertBox.TabIndex = 58;
            this.NoUseSignCertBox.Text = "Выгрузка без использования средств криптографии АРМ";
            this.NoUseSignCertBox.ToolTipText = resources.GetString("NoUseSignCertBox.ToolTipText");
            this.NoUseSignCertBox.UseVisualStyleBackColor = true;
            this.NoUseSignCertBox.XmlTagName = "NoSignCertFTS";
            // 
            // FTSClientForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(734, 492);
            this.Name = "FTSClientForm";
            this.Text = "Банк (отправка в ФТС)";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.tabControl1, 0);
            this.tabPageMain.ResumeLayout(false);
            this.tabPageMain.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.certs.ResumeLayout(false);
            this.certs.PerformLayout();
            this.tabPageUsers.ResumeLayout(false);
            this.tabPageSubAbonents.ResumeLayout(false);
            this.panelSubAbn.ResumeLayout(false);
            this.tabPageExtra.ResumeLayout(false);
            this.panelUsers.ResumeLayout(false);
            this.AdditionalTabControl.ResumeLayout(false);
            this.panelCerts.ResumeLayout(false);
            this.AddressGroupBox.ResumeLayout(false);
            this.AddressGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
