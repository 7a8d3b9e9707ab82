namespace CourierPluginBank.forms
{
    partial class FTSBGForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTSBGForm));
            this.documentPanel = new Courier.NET.VisualComponents.CourierGroupBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.courierCheckBox2 = new Courier.NET.VisualComponents.CourierCheckBox();
            this.tbSrokOplaty = new Courier.NET.VisualComponents.CourierTextBox();
            this.IdDocumLabel = new Courier.NET.VisualComponents.CourierLabel();
            this.label7 = new System.Windows.Forms.Label();
            this.GarantNumEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.Benefiziar = new Courier.NET.VisualComponents.ReferencePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.GaranttypeBox = new Courier.NET.VisualComponents.CourierComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.StartDate = new Courier.NET.VisualComponents.CourierDatePicker();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.GarantSumEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.EndDate = new Courier.NET.VisualComponents.CourierDatePicker();
            this.PrevGarantNumEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.IssueDate = new Courier.NET.VisualComponents.CourierDatePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.ObyazCheckBox = new Courier.NET.VisualComponents.CourierCheckBox();
            this.SoglTipCheck = new Courier.NET.VisualComponents.CourierCheckBox();
            this.PereoformCheck = new Courier.NET.VisualComponents.CourierCheckBox();
            this.SoglFaktCheck = new Courier.NET.VisualComponents.CourierCheckBox();
            this.VidObyazPicker = new Courier.NET.VisualComponents.ReferencePicker();
            this.VidGarantBox = new Courier.NET.VisualComponents.CourierComboBox();
            this.SoglSumCheck = new Courier.NET.VisualComponents.CourierCheckBox();
            this.OtzyvCheck = new Courier.NET.VisualComponents.CourierCheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.courierGroupBox1 = new Courier.NET.VisualComponents.CourierGroupBox();
            this.courierGroupBox2 = new Courier.NET.VisualComponents.CourierGroupBox();
            this.PrincStreetAddrEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.NasPunktEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrinceCountryRefPicker = new Courier.NET.VisualComponents.ReferencePicker();
            this.PrincAddrOblEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrincIndex = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrincDocBox = new Courier.NET.VisualComponents.CourierGroupBox();
            this.DocOrgIssuerEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.DataDocULPicker = new Courier.NET.VisualComponents.CourierDatePicker();
            this.label9 = new System.Windows.Forms.Label();
            this.SerialDocEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.NumDocEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrincDocRefPicker = new Courier.NET.VisualComponents.ReferencePicker();
            this.PrincSvedBox = new Courier.NET.VisualComponents.CourierGroupBox();
            this.RaschSchetEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.CorrSchetNumEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.OGRNPrincEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.OKPOPrincEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrincipalBIKEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrincipalKPPEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrincipalINNEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.courierPanel1 = new Courier.NET.VisualComponents.CourierPanel();
            this.cbPrincipalType = new Courier.NET.VisualComponents.CourierComboBox();
            this.PrinceResidentBox = new Courier.NET.VisualComponents.CourierCheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.LangRefPicker = new Courier.NET.VisualComponents.ReferencePicker();
            this.PrincShortNameEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.PrinceNameEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.TovarGrid = new Courier.NET.VisualComponents.CourierGridView();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TovarGridCtrl = new Courier.NET.VisualComponents.CourierGridControls();
            this.MarkiPanel = new Courier.NET.VisualComponents.CourierPanel();
            this.MarkaMultitab = new Courier.NET.VisualComponents.CourierCloneTabControl();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.ucBankGarantMarka1 = new CourierPluginBank.uc.ucBankGarantMarka();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.MarkaMultiTabCtrl = new Courier.NET.VisualComponents.CourierMultitabControls();
            this.courierGroupBox3 = new Courier.NET.VisualComponents.CourierGroupBox();
            this.courierLabeledEdit4 = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.courierLabeledEdit3 = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.courierLabeledEdit1 = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.courierLabeledEdit2 = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.DolzhRukEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.FIORukEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.panel1.SuspendLayout();
            this.documentPanel.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.courierGroupBox1.SuspendLayout();
            this.courierGroupBox2.SuspendLayout();
            this.PrincDocBox.SuspendLayout();
            this.PrincSvedBox.SuspendLayout();
            this.courierPanel1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TovarGrid)).BeginInit();
            this.MarkiPanel.SuspendLayout();
            this.MarkaMultitab.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.courierGroupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
            this.cancelButton.UseCompatibleTextRendering = true;
            // 
            // okButton
            // 
            this.okButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
            this.okButton.UseCompatibleTextRendering = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.ForeColor = System.Drawing.Color.Black;
            this.panel1.Location = new System.Drawing.Point(0, 572);
            this.panel1.Size = new System.Drawing.Size(799, 47);
            // 
            // F12HintLabel
            // 
            this.F12HintLabel.ForeColor = System.Drawing.Color.FloralWhite;
            // 
            // documentPanel
            // 
            this.documentPanel.Controls.Add(this.tabControl1);
            this.documentPanel.Controls.Add(this.courierGroupBox3);
            this.documentPanel.Description = null;
            this.documentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.documentPanel.ExternalXMLField = null;
            this.documentPanel.Location = new System.Drawing.Point(0, 62);
            this.documentPanel.Name = "documentPanel";
            this.documentPanel.Size = new System.Drawing.Size(799, 510);
            this.documentPanel.TabIndex = 5;
            this.documentPanel.TabStop = false;
            this.documentPanel.Text = "Сведения банковской гарантии";
            this.documentPanel.ToolTipText = null;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(3, 16);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(793, 374);
            this.tabControl1.TabIndex = 1;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.courierCheckBox2);
            this.tabPage3.Controls.Add(this.tbSrokOplaty);
            this.tabPage3.Controls.Add(this.IdDocumLabel);
            this.tabPage3.Controls.Add(this.label7);
            this.tabPage3.Controls.Add(this.GarantNumEdit);
            this.tabPage3.Controls.Add(this.Benefiziar);
            this.tabPage3.Controls.Add(this.label3);
            this.tabPage3.Controls.Add(this.GaranttypeBox);
            this.tabPage3.Controls.Add(this.label2);
            this.tabPage3.Controls.Add(this.StartDate);
            this.tabPage3.Controls.Add(this.label10);
            this.tabPage3.Controls.Add(this.label6);
            this.tabPage3.Controls.Add(this.label1);
            this.tabPage3.Controls.Add(this.GarantSumEdit);
            this.tabPage3.Controls.Add(this.EndDate);
            this.tabPage3.Controls.Add(this.PrevGarantNumEdit);
            this.tabPage3.Controls.Add(this.IssueDate);
            this.tabPage3.Controls.Add(this.label5);
            this.tabPage3.Controls.Add(this.ObyazCheckBox);
            this.tabPage3.Controls.Add(this.SoglTipCheck);
            this.tabPage3.Controls.Add(this.PereoformCheck);
            this.tabPage3.Controls.Add(this.SoglFaktCheck);
            this.tabPage3.Controls.Add(this.VidObyazPicker);
            this.tabPage3.Controls.Add(this.VidGarantBox);
            this.tabPage3.Controls.Add(this.SoglSumCheck);
            this.tabPage3.Controls.Add(this.OtzyvCheck);
            this.tabPage3.Controls.Add(this.label4);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(785, 348);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Основные сведения";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // courierCheckBox2
            // 
            this.courierCheckBox2.AutoSize = true;
            this.courierCheckBox2.CheckPattern = null;
            this.courierCheckBox2.Description = "БКИ";
            this.courierCheckBox2.DontCheckEmpty = false;
            this.courierCheckBox2.ExternalXMLField = "БКИ";
            this.courierCheckBox2.ExternalXMLWriteEmpty = true;
            this.courierCheckBox2.form = null;
            this.courierCheckBox2.IsDocHeader = false;
            this.courierCheckBox2.IsExternalXMLAttr = true;
            this.courierCheckBox2.Location = new System.Drawing.Point(282, 57);
            this.courierCheckBox2.Name = "courierCheckBox2";
            this.courierCheckBox2.Required = false;
            this.courierCheckBox2.Size = new System.Drawing.Size(48, 17);
            this.courierCheckBox2.TabIndex = 25;
            this.courierCheckBox2.Text = "БКИ";
            this.courierCheckBox2.ToolTipText = "Сведения, определенные Федеральным законом от 30.12.2004 № 218-ФЗ \"О кредитных историях\", передаются в бюро кредитных историй";
            this.courierCheckBox2.UseVisualStyleBackColor = true;
            this.courierCheckBox2.XmlTagName = "БКИ";
            // 
            // tbSrokOplaty
            // 
            this.tbSrokOplaty.BackColor = System.Drawing.Color.White;
            this.tbSrokOplaty.CheckPattern = "\\d{1}|\\d{2}";
            this.tbSrokOplaty.DefaultProperty = null;
            this.tbSrokOplaty.Description = "Срок оплаты";
            this.tbSrokOplaty.DontCheckEmpty = false;
            this.tbSrokOplaty.ExternalXMLField = "СрокОплата";
            this.tbSrokOplaty.ExternalXMLWriteEmpty = false;
            this.tbSrokOplaty.ForeColor = System.Drawing.Color.Black;
            this.tbSrokOplaty.form = null;
            this.tbSrokOplaty.IsDocHeader = false;
            this.tbSrokOplaty.IsExternalXMLAttr = true;
            this.tbSrokOplaty.Location = new System.Drawing.Point(162, 55);
            this.tbSrokOplaty.Name = "tbSrokOplaty";
            this.tbSrokOplaty.Required = true;
            this.tbSrokOplaty.Size = new System.Drawing.Size(100, 20);
            this.tbSrokOplaty.TabIndex = 24;
            this.tbSrokOplaty.ToolTipText = resources.GetString("tbSrokOplaty.ToolTipText");
            this.tbSrokOplaty.TrimTextValue = true;
            this.tbSrokOplaty.XmlTagName = "courierTextBox1_СрокОплата";
            this.tbSrokOplaty.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.срокОплаты_CustomCheck);
            // 
            // IdDocumLabel
            // 
            this.IdDocumLabel.AutoSize = true;
            this.IdDocumLabel.CheckPattern = null;
            this.IdDocumLabel.DefaultProperty = null;
            this.IdDocumLabel.Description = null;
            this.IdDocumLabel.DontCheckEmpty = false;
            this.IdDocumLabel.ExternalXMLField = "ИдДокум";
            this.IdDocumLabel.ExternalXMLWriteEmpty = false;
            this.IdDocumLabel.form = null;
            this.IdDocumLabel.IsDocHeader = false;
            this.IdDocumLabel.IsExternalXMLAttr = true;
            this.IdDocumLabel.Location = new System.Drawing.Point(524, 324);
            this.IdDocumLabel.Name = "IdDocumLabel";
            this.IdDocumLabel.Required = false;
            this.IdDocumLabel.Size = new System.Drawing.Size(75, 13);
            this.IdDocumLabel.TabIndex = 23;
            this.IdDocumLabel.Text = "idDocumLabel";
            this.IdDocumLabel.ToolTipText = null;
            this.IdDocumLabel.TrimTextValue = false;
            this.IdDocumLabel.Visible = false;
            this.IdDocumLabel.XmlTagName = "ИдДокум";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(63, 140);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(93, 13);
            this.label7.TabIndex = 22;
            this.label7.Text = "ТО (бенефициар)";
            // 
            // GarantNumEdit
            // 
            this.GarantNumEdit.CheckPattern = null;
            this.GarantNumEdit.Description = "Номер банковской гарантии";
            this.GarantNumEdit.DontCheckEmpty = false;
            this.GarantNumEdit.ExternalXMLField = "НомерГарант";
            this.GarantNumEdit.ExternalXMLWriteEmpty = false;
            this.GarantNumEdit.form = null;
            this.GarantNumEdit.IsDocHeader = true;
            this.GarantNumEdit.IsExternalXMLAttr = true;
            this.GarantNumEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.GarantNumEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.GarantNumEdit.LabelText = "Номер гарантии";
            this.GarantNumEdit.Location = new System.Drawing.Point(6, 6);
            this.GarantNumEdit.MaxTextLength = 50;
            this.GarantNumEdit.Name = "GarantNumEdit";
            this.GarantNumEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.GarantNumEdit.ReadOnly = false;
            this.GarantNumEdit.Required = true;
            this.GarantNumEdit.Size = new System.Drawing.Size(150, 40);
            this.GarantNumEdit.TabIndex = 0;
            this.GarantNumEdit.ToolTipText = null;
            this.GarantNumEdit.TrimTextValue = true;
            this.GarantNumEdit.XmlTagName = "НомерГарант";
            // 
            // Benefiziar
            // 
            this.Benefiziar.AllowCustomValue = false;
            this.Benefiziar.CheckPattern = null;
            this.Benefiziar.Description = "Бенефициар";
            this.Benefiziar.DontCheckEmpty = false;
            this.Benefiziar.ExternalXMLField = "СведенияБенефициар";
            this.Benefiziar.ExternalXMLWriteEmpty = false;
            this.Benefiziar.form = null;
            this.Benefiziar.IsDocHeader = false;
            this.Benefiziar.IsExternalXMLAttr = false;
            this.Benefiziar.Location = new System.Drawing.Point(162, 133);
            this.Benefiziar.Name = "Benefiziar";
            this.Benefiziar.ReferenceCategory = "ТаможенныеОрганы";
            this.Benefiziar.Required = true;
            this.Benefiziar.SelectCriteria = null;
            this.Benefiziar.Size = new System.Drawing.Size(609, 26);
            this.Benefiziar.TabIndex = 9;
            this.Benefiziar.TextTemplate = "${Код} ${Наименование}";
            this.Benefiziar.ToolTipText = "Код и наименование Таможенного органа. ";
            this.Benefiziar.XmlTagName = "СведенияБенефициар";
            this.Benefiziar.GenerateExternalXml += new Courier.NET.VisualComponents.ReferencePicker.GenerateXMLEventHandler(this.Benefiziar_GenerateExternalXml);
            this.Benefiziar.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.Benefiziar_CustomCheck);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(517, 5);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Срок действия";
            // 
            // GaranttypeBox
            // 
            this.GaranttypeBox.BackColor = System.Drawing.Color.White;
            this.GaranttypeBox.CheckPattern = null;
            this.GaranttypeBox.Description = "Тип банковской гарантии ";
            this.GaranttypeBox.DontCheckEmpty = false;
            this.GaranttypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GaranttypeBox.ExternalXMLField = "ТипГарант";
            this.GaranttypeBox.ExternalXMLWriteEmpty = false;
            this.GaranttypeBox.form = null;
            this.GaranttypeBox.FormattingEnabled = true;
            this.GaranttypeBox.IsDocHeader = false;
            this.GaranttypeBox.IsExternalXMLAttr = true;
            this.GaranttypeBox.Items.AddRange(new object[] {
            "Простое обеспечение|0",
            "Генеральное обеспечение|1"});
            this.GaranttypeBox.ItemTextFormat = null;
            this.GaranttypeBox.Location = new System.Drawing.Point(162, 81);
            this.GaranttypeBox.Name = "GaranttypeBox";
            this.GaranttypeBox.Reference = null;
            this.GaranttypeBox.Required = true;
            this.GaranttypeBox.ShowItemsToolTip = false;
            this.GaranttypeBox.Size = new System.Drawing.Size(251, 21);
            this.GaranttypeBox.TabIndex = 6;
            this.GaranttypeBox.ToolTipText = null;
            this.GaranttypeBox.XmlTagName = "ТипГарант";
            this.GaranttypeBox.SelectedIndexChanged += new System.EventHandler(this.GaranttypeBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(416, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Действует с";
            // 
            // StartDate
            // 
            this.StartDate.BackColor = System.Drawing.Color.White;
            this.StartDate.CheckPattern = null;
            this.StartDate.Description = "Дата вступления в силу банковской гарантии";
            this.StartDate.DontCheckEmpty = false;
            this.StartDate.ExternalXMLDateFormat = "yyyy-MM-dd";
            this.StartDate.ExternalXMLField = "ДатаВступ";
            this.StartDate.ExternalXMLWriteEmpty = false;
            this.StartDate.form = null;
            this.StartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.StartDate.IsDocHeader = false;
            this.StartDate.IsExternalXMLAttr = true;
            this.StartDate.Location = new System.Drawing.Point(419, 20);
            this.StartDate.Name = "StartDate";
            this.StartDate.Required = true;
            this.StartDate.Size = new System.Drawing.Size(95, 20);
            this.StartDate.TabIndex = 3;
            this.StartDate.TitleLabel = null;
            this.StartDate.ToolTipText = null;
            this.StartDate.XmlTagName = "ДатаВступ";
            this.StartDate.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.StartDate_CustomCheck);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(81, 58);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(72, 13);
            this.label10.TabIndex = 20;
            this.label10.Text = "Срок оплаты";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(81, 84);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(75, 13);
            this.label6.TabIndex = 20;
            this.label6.Text = "Тип гарантии";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(318, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Выдана";
            // 
            // GarantSumEdit
            // 
            this.GarantSumEdit.CheckPattern = "^\\d{1,20}\\.\\d{2}$";
            this.GarantSumEdit.Description = "Сумма банковской гарантии в рублях";
            this.GarantSumEdit.DontCheckEmpty = false;
            this.GarantSumEdit.ExternalXMLField = "Сумма";
            this.GarantSumEdit.ExternalXMLWriteEmpty = false;
            this.GarantSumEdit.form = null;
            this.GarantSumEdit.IsDocHeader = true;
            this.GarantSumEdit.IsExternalXMLAttr = true;
            this.GarantSumEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.GarantSumEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.GarantSumEdit.LabelText = "Сумма";
            this.GarantSumEdit.Location = new System.Drawing.Point(162, 6);
            this.GarantSumEdit.MaxTextLength = 21;
            this.GarantSumEdit.Name = "GarantSumEdit";
            this.GarantSumEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.GarantSumEdit.ReadOnly = false;
            this.GarantSumEdit.Required = true;
            this.GarantSumEdit.Size = new System.Drawing.Size(150, 40);
            this.GarantSumEdit.TabIndex = 1;
            this.GarantSumEdit.ToolTipText = null;
            this.GarantSumEdit.TrimTextValue = true;
            this.GarantSumEdit.XmlTagName = "Сумма";
            this.GarantSumEdit.Leave += new System.EventHandler(this.GarantSumEdit_Leave);
            // 
            // EndDate
            // 
            this.EndDate.BackColor = System.Drawing.Color.White;
            this.EndDate.CheckPattern = null;
            this.EndDate.Description = "Срок действия банковской гарантии";
            this.EndDate.DontCheckEmpty = false;
            this.EndDate.ExternalXMLDateFormat = "yyyy-MM-dd";
            this.EndDate.ExternalXMLField = "СрокДейст";
            this.EndDate.ExternalXMLWriteEmpty = false;
            this.EndDate.form = null;
            this.EndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.EndDate.IsDocHeader = true;
            this.EndDate.IsExternalXMLAttr = true;
            this.EndDate.Location = new System.Drawing.Point(520, 20);
            this.EndDate.Name = "EndDate";
            this.EndDate.Required = true;
            this.EndDate.Size = new System.Drawing.Size(95, 20);
            this.EndDate.TabIndex = 4;
            this.EndDate.TitleLabel = null;
            this.EndDate.ToolTipText = null;
            this.EndDate.XmlTagName = "СрокДейст";
            this.EndDate.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.EndDate_CustomCheck);
            // 
            // PrevGarantNumEdit
            // 
            this.PrevGarantNumEdit.CheckPattern = null;
            this.PrevGarantNumEdit.Description = "Номер предшествующей банковской гарантии";
            this.PrevGarantNumEdit.DontCheckEmpty = false;
            this.PrevGarantNumEdit.Enabled = false;
            this.PrevGarantNumEdit.ExternalXMLField = "НомПредГарант";
            this.PrevGarantNumEdit.ExternalXMLWriteEmpty = false;
            this.PrevGarantNumEdit.form = null;
            this.PrevGarantNumEdit.IsDocHeader = false;
            this.PrevGarantNumEdit.IsExternalXMLAttr = true;
            this.PrevGarantNumEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrevGarantNumEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrevGarantNumEdit.LabelText = "Номер пред. гарантии";
            this.PrevGarantNumEdit.Location = new System.Drawing.Point(621, 6);
            this.PrevGarantNumEdit.MaxTextLength = 50;
            this.PrevGarantNumEdit.Name = "PrevGarantNumEdit";
            this.PrevGarantNumEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrevGarantNumEdit.ReadOnly = false;
            this.PrevGarantNumEdit.Required = true;
            this.PrevGarantNumEdit.Size = new System.Drawing.Size(150, 40);
            this.PrevGarantNumEdit.TabIndex = 5;
            this.PrevGarantNumEdit.ToolTipText = "Номер предшествующей банковской гарантии (указывается в случае наличия признака о переоформлении (замене) банковской гарантии)";
            this.PrevGarantNumEdit.TrimTextValue = true;
            this.PrevGarantNumEdit.XmlTagName = "НомПредГарант";
            // 
            // IssueDate
            // 
            this.IssueDate.BackColor = System.Drawing.Color.White;
            this.IssueDate.CheckPattern = null;
            this.IssueDate.Description = "Дата выдачи банковской гарантии";
            this.IssueDate.DontCheckEmpty = false;
            this.IssueDate.ExternalXMLDateFormat = "yyyy-MM-dd";
            this.IssueDate.ExternalXMLField = "ДатаВыдачи";
            this.IssueDate.ExternalXMLWriteEmpty = false;
            this.IssueDate.form = null;
            this.IssueDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.IssueDate.IsDocHeader = true;
            this.IssueDate.IsExternalXMLAttr = true;
            this.IssueDate.Location = new System.Drawing.Point(318, 20);
            this.IssueDate.Name = "IssueDate";
            this.IssueDate.Required = true;
            this.IssueDate.Size = new System.Drawing.Size(95, 20);
            this.IssueDate.TabIndex = 2;
            this.IssueDate.TitleLabel = null;
            this.IssueDate.ToolTipText = null;
            this.IssueDate.XmlTagName = "ДатаВыдачи";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(57, 112);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(99, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "Вид обязательств";
            // 
            // ObyazCheckBox
            // 
            this.ObyazCheckBox.BackColor = System.Drawing.Color.Bisque;
            this.ObyazCheckBox.Checked = true;
            this.ObyazCheckBox.CheckPattern = null;
            this.ObyazCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ObyazCheckBox.Description = null;
            this.ObyazCheckBox.DontCheckEmpty = false;
            this.ObyazCheckBox.ExternalXMLField = "ОбязатСумма";
            this.ObyazCheckBox.ExternalXMLWriteEmpty = true;
            this.ObyazCheckBox.form = null;
            this.ObyazCheckBox.IsDocHeader = false;
            this.ObyazCheckBox.IsExternalXMLAttr = true;
            this.ObyazCheckBox.Location = new System.Drawing.Point(9, 308);
            this.ObyazCheckBox.Name = "ObyazCheckBox";
            this.ObyazCheckBox.Required = true;
            this.ObyazCheckBox.Size = new System.Drawing.Size(748, 19);
            this.ObyazCheckBox.TabIndex = 14;
            this.ObyazCheckBox.Text = "Обязательство гаранта перед бенефициаром по банковской гарантии ограничивается суммой, на которую выдана банковская гарантия";
            this.ObyazCheckBox.ToolTipText = null;
            this.ObyazCheckBox.UseVisualStyleBackColor = false;
            this.ObyazCheckBox.XmlTagName = "ОбязатСумма";
            this.ObyazCheckBox.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.SoglTipCheck_CustomCheck);
            // 
            // SoglTipCheck
            // 
            this.SoglTipCheck.BackColor = System.Drawing.Color.Bisque;
            this.SoglTipCheck.Checked = true;
            this.SoglTipCheck.CheckPattern = null;
            this.SoglTipCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SoglTipCheck.Description = null;
            this.SoglTipCheck.DontCheckEmpty = false;
            this.SoglTipCheck.ExternalXMLField = "СогласиеТип";
            this.SoglTipCheck.ExternalXMLWriteEmpty = true;
            this.SoglTipCheck.form = null;
            this.SoglTipCheck.IsDocHeader = false;
            this.SoglTipCheck.IsExternalXMLAttr = true;
            this.SoglTipCheck.Location = new System.Drawing.Point(8, 272);
            this.SoglTipCheck.Name = "SoglTipCheck";
            this.SoglTipCheck.Required = true;
            this.SoglTipCheck.Size = new System.Drawing.Size(748, 33);
            this.SoglTipCheck.TabIndex = 14;
            this.SoglTipCheck.Text = "Согласие гаранта уплатить таможенному органу неустойку в размере 0,1 процента суммы, подлежащей уплате за каждый календарный день просрочки";
            this.SoglTipCheck.ToolTipText = null;
            this.SoglTipCheck.UseVisualStyleBackColor = false;
            this.SoglTipCheck.XmlTagName = "СогласиеТип";
            this.SoglTipCheck.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.SoglTipCheck_CustomCheck);
            // 
            // PereoformCheck
            // 
            this.PereoformCheck.AutoSize = true;
            this.PereoformCheck.CheckPattern = null;
            this.PereoformCheck.Description = "Признак о переоформлении (замене)";
            this.PereoformCheck.DontCheckEmpty = false;
            this.PereoformCheck.ExternalXMLField = "ПризнПереоформ";
            this.PereoformCheck.ExternalXMLWriteEmpty = true;
            this.PereoformCheck.form = null;
            this.PereoformCheck.IsDocHeader = false;
            this.PereoformCheck.IsExternalXMLAttr = true;
            this.PereoformCheck.Location = new System.Drawing.Point(8, 162);
            this.PereoformCheck.Name = "PereoformCheck";
            this.PereoformCheck.Required = false;
            this.PereoformCheck.Size = new System.Drawing.Size(329, 17);
            this.PereoformCheck.TabIndex = 10;
            this.PereoformCheck.Text = "Признак о переоформлении (замене) банковской гарантии";
            this.PereoformCheck.ToolTipText = "Признак о переоформлении (замене) банковской гарантии, ранее принятой в качеcтве генерального обеспечения";
            this.PereoformCheck.UseVisualStyleBackColor = true;
            this.PereoformCheck.XmlTagName = "ПризнПереоформ";
            this.PereoformCheck.CheckedChanged += new System.EventHandler(this.PereoformCheck_CheckedChanged);
            // 
            // SoglFaktCheck
            // 
            this.SoglFaktCheck.BackColor = System.Drawing.Color.Bisque;
            this.SoglFaktCheck.Checked = true;
            this.SoglFaktCheck.CheckPattern = null;
            this.SoglFaktCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SoglFaktCheck.Description = null;
            this.SoglFaktCheck.DontCheckEmpty = false;
            this.SoglFaktCheck.ExternalXMLField = "СоглФакт";
            this.SoglFaktCheck.ExternalXMLWriteEmpty = true;
            this.SoglFaktCheck.form = null;
            this.SoglFaktCheck.IsDocHeader = false;
            this.SoglFaktCheck.IsExternalXMLAttr = true;
            this.SoglFaktCheck.Location = new System.Drawing.Point(8, 218);
            this.SoglFaktCheck.Name = "SoglFaktCheck";
            this.SoglFaktCheck.Required = true;
            this.SoglFaktCheck.Size = new System.Drawing.Size(748, 31);
            this.SoglFaktCheck.TabIndex = 12;
            this.SoglFaktCheck.Text = "Согласие гаранта с тем, что исполнением обязательств по банковской гарантии является фактическое поступление денежных средств на счет, указанный в требовании бенефициара";
            this.SoglFaktCheck.ToolTipText = "";
            this.SoglFaktCheck.UseVisualStyleBackColor = false;
            this.SoglFaktCheck.XmlTagName = "СоглФакт";
            this.SoglFaktCheck.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.SoglTipCheck_CustomCheck);
            // 
            // VidObyazPicker
            // 
            this.VidObyazPicker.AllowCustomValue = false;
            this.VidObyazPicker.CheckPattern = null;
            this.VidObyazPicker.Description = "Код вида обязательства";
            this.VidObyazPicker.DontCheckEmpty = false;
            this.VidObyazPicker.ExternalXMLField = "ВидОбязат";
            this.VidObyazPicker.ExternalXMLWriteEmpty = false;
            this.VidObyazPicker.form = null;
            this.VidObyazPicker.IsDocHeader = false;
            this.VidObyazPicker.IsExternalXMLAttr = true;
            this.VidObyazPicker.Location = new System.Drawing.Point(162, 105);
            this.VidObyazPicker.Name = "VidObyazPicker";
            this.VidObyazPicker.ReferenceCategory = "ВидОбязат";
            this.VidObyazPicker.Required = true;
            this.VidObyazPicker.SelectCriteria = null;
            this.VidObyazPicker.Size = new System.Drawing.Size(609, 26);
            this.VidObyazPicker.TabIndex = 8;
            this.VidObyazPicker.TextTemplate = "${Код} ${Наименование}";
            this.VidObyazPicker.ToolTipText = "Код вида обязательства согласно перечню кодов обязательств, используемых таможенными органами (ТО)";
            this.VidObyazPicker.UseKeyAsValueText = true;
            this.VidObyazPicker.XmlTagName = "ВидОбязат";
            this.VidObyazPicker.TextChanged += new System.EventHandler(this.GarantTypePicker_TextChanged);
            this.VidObyazPicker.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.VidObyazPicker_CustomCheck);
            // 
            // VidGarantBox
            // 
            this.VidGarantBox.BackColor = System.Drawing.Color.White;
            this.VidGarantBox.CheckPattern = null;
            this.VidGarantBox.Description = "Вид выданной банковской гарантии";
            this.VidGarantBox.DontCheckEmpty = false;
            this.VidGarantBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.VidGarantBox.ExternalXMLField = "ВидГарант";
            this.VidGarantBox.ExternalXMLWriteEmpty = false;
            this.VidGarantBox.form = null;
            this.VidGarantBox.FormattingEnabled = true;
            this.VidGarantBox.IsDocHeader = false;
            this.VidGarantBox.IsExternalXMLAttr = true;
            this.VidGarantBox.Items.AddRange(new object[] {
            "В бумажном виде|0",
            "В электронном виде|1"});
            this.VidGarantBox.ItemTextFormat = null;
            this.VidGarantBox.Location = new System.Drawing.Point(520, 81);
            this.VidGarantBox.Name = "VidGarantBox";
            this.VidGarantBox.Reference = null;
            this.VidGarantBox.Required = true;
            this.VidGarantBox.ShowItemsToolTip = false;
            this.VidGarantBox.Size = new System.Drawing.Size(251, 21);
            this.VidGarantBox.TabIndex = 7;
            this.VidGarantBox.ToolTipText = null;
            this.VidGarantBox.XmlTagName = "ВидГарант";
            this.VidGarantBox.SelectedIndexChanged += new System.EventHandler(this.VidGarantBox_SelectedIndexChanged);
            // 
            // SoglSumCheck
            // 
            this.SoglSumCheck.BackColor = System.Drawing.Color.Bisque;
            this.SoglSumCheck.Checked = true;
            this.SoglSumCheck.CheckPattern = null;
            this.SoglSumCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SoglSumCheck.Description = null;
            this.SoglSumCheck.DontCheckEmpty = false;
            this.SoglSumCheck.ExternalXMLField = "СоглСумма";
            this.SoglSumCheck.ExternalXMLWriteEmpty = true;
            this.SoglSumCheck.form = null;
            this.SoglSumCheck.IsDocHeader = false;
            this.SoglSumCheck.IsExternalXMLAttr = true;
            this.SoglSumCheck.Location = new System.Drawing.Point(8, 184);
            this.SoglSumCheck.Name = "SoglSumCheck";
            this.SoglSumCheck.Required = true;
            this.SoglSumCheck.Size = new System.Drawing.Size(748, 31);
            this.SoglSumCheck.TabIndex = 11;
            this.SoglSumCheck.Text = "Согласие гаранта на бесспорное списание таможенным органом причитающейся суммы в случае неисполнения гарантом обязательств по банковской гарантии";
            this.SoglSumCheck.ToolTipText = null;
            this.SoglSumCheck.UseVisualStyleBackColor = false;
            this.SoglSumCheck.XmlTagName = "СоглСумма";
            this.SoglSumCheck.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.SoglTipCheck_CustomCheck);
            // 
            // OtzyvCheck
            // 
            this.OtzyvCheck.BackColor = System.Drawing.Color.Bisque;
            this.OtzyvCheck.Checked = true;
            this.OtzyvCheck.CheckPattern = null;
            this.OtzyvCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.OtzyvCheck.Description = null;
            this.OtzyvCheck.DontCheckEmpty = false;
            this.OtzyvCheck.ExternalXMLField = "ПризнОтзв";
            this.OtzyvCheck.ExternalXMLWriteEmpty = true;
            this.OtzyvCheck.form = null;
            this.OtzyvCheck.IsDocHeader = false;
            this.OtzyvCheck.IsExternalXMLAttr = true;
            this.OtzyvCheck.Location = new System.Drawing.Point(8, 252);
            this.OtzyvCheck.Name = "OtzyvCheck";
            this.OtzyvCheck.Required = true;
            this.OtzyvCheck.Size = new System.Drawing.Size(748, 17);
            this.OtzyvCheck.TabIndex = 13;
            this.OtzyvCheck.Text = "Признак безотзывности банковской гарантии";
            this.OtzyvCheck.ToolTipText = null;
            this.OtzyvCheck.UseVisualStyleBackColor = false;
            this.OtzyvCheck.XmlTagName = "ПризнОтзв";
            this.OtzyvCheck.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.SoglTipCheck_CustomCheck);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(438, 84);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(75, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Вид гарантии";
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.courierGroupBox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(785, 348);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Сведения о принципале";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // courierGroupBox1
            // 
            this.courierGroupBox1.Controls.Add(this.courierGroupBox2);
            this.courierGroupBox1.Controls.Add(this.PrincDocBox);
            this.courierGroupBox1.Controls.Add(this.PrincSvedBox);
            this.courierGroupBox1.Controls.Add(this.courierPanel1);
            this.courierGroupBox1.Description = null;
            this.courierGroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.courierGroupBox1.ExternalXMLField = "СведенияПринципал";
            this.courierGroupBox1.Location = new System.Drawing.Point(3, 3);
            this.courierGroupBox1.Name = "courierGroupBox1";
            this.courierGroupBox1.Size = new System.Drawing.Size(779, 342);
            this.courierGroupBox1.TabIndex = 0;
            this.courierGroupBox1.TabStop = false;
            this.courierGroupBox1.Text = "Сведения о принципале";
            this.courierGroupBox1.ToolTipText = null;
            // 
            // courierGroupBox2
            // 
            this.courierGroupBox2.Controls.Add(this.PrincStreetAddrEdit);
            this.courierGroupBox2.Controls.Add(this.NasPunktEdit);
            this.courierGroupBox2.Controls.Add(this.PrinceCountryRefPicker);
            this.courierGroupBox2.Controls.Add(this.PrincAddrOblEdit);
            this.courierGroupBox2.Controls.Add(this.PrincIndex);
            this.courierGroupBox2.Description = null;
            this.courierGroupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.courierGroupBox2.ExternalXMLField = "АдресПринципал";
            this.courierGroupBox2.Location = new System.Drawing.Point(3, 235);
            this.courierGroupBox2.Name = "courierGroupBox2";
            this.courierGroupBox2.Size = new System.Drawing.Size(773, 108);
            this.courierGroupBox2.TabIndex = 2;
            this.courierGroupBox2.TabStop = false;
            this.courierGroupBox2.Text = "Адрес";
            this.courierGroupBox2.ToolTipText = null;
            // 
            // PrincStreetAddrEdit
            // 
            this.PrincStreetAddrEdit.CheckPattern = null;
            this.PrincStreetAddrEdit.Description = "Улица, дом, офис";
            this.PrincStreetAddrEdit.DontCheckEmpty = false;
            this.PrincStreetAddrEdit.ExternalXMLField = "УлицаДомОфис";
            this.PrincStreetAddrEdit.ExternalXMLWriteEmpty = false;
            this.PrincStreetAddrEdit.form = null;
            this.PrincStreetAddrEdit.IsDocHeader = false;
            this.PrincStreetAddrEdit.IsExternalXMLAttr = true;
            this.PrincStreetAddrEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrincStreetAddrEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrincStreetAddrEdit.LabelText = "Улица, дом, офис";
            this.PrincStreetAddrEdit.Location = new System.Drawing.Point(9, 62);
            this.PrincStreetAddrEdit.MaxTextLength = 50;
            this.PrincStreetAddrEdit.Name = "PrincStreetAddrEdit";
            this.PrincStreetAddrEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrincStreetAddrEdit.ReadOnly = false;
            this.PrincStreetAddrEdit.Required = true;
            this.PrincStreetAddrEdit.Size = new System.Drawing.Size(461, 40);
            this.PrincStreetAddrEdit.TabIndex = 4;
            this.PrincStreetAddrEdit.ToolTipText = "Наименование улицы, номер дома, офиса, квартиры. ";
            this.PrincStreetAddrEdit.TrimTextValue = true;
            this.PrincStreetAddrEdit.XmlTagName = "УлицаДомОфис";
            // 
            // NasPunktEdit
            // 
            this.NasPunktEdit.CheckPattern = null;
            this.NasPunktEdit.Description = "Населенный пункт";
            this.NasPunktEdit.DontCheckEmpty = false;
            this.NasPunktEdit.ExternalXMLField = "НаселПункт";
            this.NasPunktEdit.ExternalXMLWriteEmpty = false;
            this.NasPunktEdit.form = null;
            this.NasPunktEdit.IsDocHeader = false;
            this.NasPunktEdit.IsExternalXMLAttr = true;
            this.NasPunktEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.NasPunktEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.NasPunktEdit.LabelText = "Населенный пункт";
            this.NasPunktEdit.Location = new System.Drawing.Point(476, 19);
            this.NasPunktEdit.MaxTextLength = 50;
            this.NasPunktEdit.Name = "NasPunktEdit";
            this.NasPunktEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.NasPunktEdit.ReadOnly = false;
            this.NasPunktEdit.Required = true;
            this.NasPunktEdit.Size = new System.Drawing.Size(275, 40);
            this.NasPunktEdit.TabIndex = 3;
            this.NasPunktEdit.ToolTipText = resources.GetString("NasPunktEdit.ToolTipText");
            this.NasPunktEdit.TrimTextValue = true;
            this.NasPunktEdit.XmlTagName = "НаселПункт";
            // 
            // PrinceCountryRefPicker
            // 
            this.PrinceCountryRefPicker.AllowCustomValue = false;
            this.PrinceCountryRefPicker.CheckPattern = null;
            this.PrinceCountryRefPicker.Description = "Страна";
            this.PrinceCountryRefPicker.DontCheckEmpty = false;
            this.PrinceCountryRefPicker.ExternalXMLField = "КодСтраны";
            this.PrinceCountryRefPicker.ExternalXMLWriteEmpty = false;
            this.PrinceCountryRefPicker.form = null;
            this.PrinceCountryRefPicker.IsDocHeader = false;
            this.PrinceCountryRefPicker.IsExternalXMLAttr = true;
            this.PrinceCountryRefPicker.Location = new System.Drawing.Point(73, 30);
            this.PrinceCountryRefPicker.Name = "PrinceCountryRefPicker";
            this.PrinceCountryRefPicker.ReferenceCategory = "Гражданство";
            this.PrinceCountryRefPicker.Required = true;
            this.PrinceCountryRefPicker.SelectCriteria = null;
            this.PrinceCountryRefPicker.Size = new System.Drawing.Size(153, 26);
            this.PrinceCountryRefPicker.TabIndex = 1;
            this.PrinceCountryRefPicker.TextTemplate = "${Буквенный код альфа-2}";
            this.PrinceCountryRefPicker.ToolTipText = "Буквенный код страны alpha-2 в соответствии с Общероссийским классификатором стран мира (ОКСМ) и наименование";
            this.PrinceCountryRefPicker.XmlTagName = "КодСтраны";
            this.PrinceCountryRefPicker.GenerateExternalXml += new Courier.NET.VisualComponents.ReferencePicker.GenerateXMLEventHandler(this.PrinceCountryRefPicker_GenerateExternalXml);
            // 
            // PrincAddrOblEdit
            // 
            this.PrincAddrOblEdit.CheckPattern = null;
            this.PrincAddrOblEdit.Description = "Область";
            this.PrincAddrOblEdit.DontCheckEmpty = false;
            this.PrincAddrOblEdit.ExternalXMLField = "Область";
            this.PrincAddrOblEdit.ExternalXMLWriteEmpty = false;
            this.PrincAddrOblEdit.form = null;
            this.PrincAddrOblEdit.IsDocHeader = false;
            this.PrincAddrOblEdit.IsExternalXMLAttr = true;
            this.PrincAddrOblEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrincAddrOblEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrincAddrOblEdit.LabelText = "Область (регион, штат и т.д.)";
            this.PrincAddrOblEdit.Location = new System.Drawing.Point(240, 19);
            this.PrincAddrOblEdit.MaxTextLength = 40;
            this.PrincAddrOblEdit.Name = "PrincAddrOblEdit";
            this.PrincAddrOblEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrincAddrOblEdit.ReadOnly = false;
            this.PrincAddrOblEdit.Required = false;
            this.PrincAddrOblEdit.Size = new System.Drawing.Size(230, 40);
            this.PrincAddrOblEdit.TabIndex = 2;
            this.PrincAddrOblEdit.ToolTipText = "Наименование региона страны (при наличии) (регион, область, штат и т.д.)";
            this.PrincAddrOblEdit.TrimTextValue = true;
            this.PrincAddrOblEdit.XmlTagName = "ОбластьПринц";
            // 
            // PrincIndex
            // 
            this.PrincIndex.CheckPattern = null;
            this.PrincIndex.Description = "Индекс";
            this.PrincIndex.DontCheckEmpty = false;
            this.PrincIndex.ExternalXMLField = "ИндексПринц";
            this.PrincIndex.ExternalXMLWriteEmpty = false;
            this.PrincIndex.form = null;
            this.PrincIndex.IsDocHeader = false;
            this.PrincIndex.IsExternalXMLAttr = true;
            this.PrincIndex.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrincIndex.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrincIndex.LabelText = "Индекс";
            this.PrincIndex.Location = new System.Drawing.Point(9, 19);
            this.PrincIndex.MaxTextLength = 9;
            this.PrincIndex.Name = "PrincIndex";
            this.PrincIndex.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrincIndex.ReadOnly = false;
            this.PrincIndex.Required = false;
            this.PrincIndex.Size = new System.Drawing.Size(62, 40);
            this.PrincIndex.TabIndex = 0;
            this.PrincIndex.ToolTipText = "Почтовый индекс адреса Принципала";
            this.PrincIndex.TrimTextValue = true;
            this.PrincIndex.XmlTagName = "ИндексПринц";
            // 
            // PrincDocBox
            // 
            this.PrincDocBox.Controls.Add(this.DocOrgIssuerEdit);
            this.PrincDocBox.Controls.Add(this.DataDocULPicker);
            this.PrincDocBox.Controls.Add(this.label9);
            this.PrincDocBox.Controls.Add(this.SerialDocEdit);
            this.PrincDocBox.Controls.Add(this.NumDocEdit);
            this.PrincDocBox.Controls.Add(this.PrincDocRefPicker);
            this.PrincDocBox.Description = null;
            this.PrincDocBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.PrincDocBox.ExternalXMLField = "Документ";
            this.PrincDocBox.Location = new System.Drawing.Point(3, 173);
            this.PrincDocBox.Name = "PrincDocBox";
            this.PrincDocBox.Size = new System.Drawing.Size(773, 62);
            this.PrincDocBox.TabIndex = 1;
            this.PrincDocBox.TabStop = false;
            this.PrincDocBox.Text = "Документ";
            this.PrincDocBox.ToolTipText = null;
            // 
            // DocOrgIssuerEdit
            // 
            this.DocOrgIssuerEdit.CheckPattern = null;
            this.DocOrgIssuerEdit.Description = "Наименование организации, выдавшей документ";
            this.DocOrgIssuerEdit.DontCheckEmpty = false;
            this.DocOrgIssuerEdit.ExternalXMLField = "НаимОргДок";
            this.DocOrgIssuerEdit.ExternalXMLWriteEmpty = false;
            this.DocOrgIssuerEdit.form = null;
            this.DocOrgIssuerEdit.IsDocHeader = false;
            this.DocOrgIssuerEdit.IsExternalXMLAttr = true;
            this.DocOrgIssuerEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.DocOrgIssuerEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.DocOrgIssuerEdit.LabelText = "Кем выдан";
            this.DocOrgIssuerEdit.Location = new System.Drawing.Point(476, 16);
            this.DocOrgIssuerEdit.MaxTextLength = 150;
            this.DocOrgIssuerEdit.Name = "DocOrgIssuerEdit";
            this.DocOrgIssuerEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.DocOrgIssuerEdit.ReadOnly = false;
            this.DocOrgIssuerEdit.Required = true;
            this.DocOrgIssuerEdit.Size = new System.Drawing.Size(283, 40);
            this.DocOrgIssuerEdit.TabIndex = 4;
            this.DocOrgIssuerEdit.ToolTipText = "Наименование организации, выдавшей документ";
            this.DocOrgIssuerEdit.TrimTextValue = true;
            this.DocOrgIssuerEdit.XmlTagName = "НаимОргДок";
            // 
            // DataDocULPicker
            // 
            this.DataDocULPicker.BackColor = System.Drawing.Color.White;
            this.DataDocULPicker.CheckPattern = null;
            this.DataDocULPicker.Description = null;
            this.DataDocULPicker.DontCheckEmpty = false;
            this.DataDocULPicker.ExternalXMLDateFormat = "yyyy-MM-dd";
            this.DataDocULPicker.ExternalXMLField = "ДатаДок";
            this.DataDocULPicker.ExternalXMLWriteEmpty = false;
            this.DataDocULPicker.form = null;
            this.DataDocULPicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.DataDocULPicker.IsDocHeader = false;
            this.DataDocULPicker.IsExternalXMLAttr = true;
            this.DataDocULPicker.Location = new System.Drawing.Point(370, 30);
            this.DataDocULPicker.Name = "DataDocULPicker";
            this.DataDocULPicker.Required = true;
            this.DataDocULPicker.Size = new System.Drawing.Size(95, 20);
            this.DataDocULPicker.TabIndex = 3;
            this.DataDocULPicker.TitleLabel = null;
            this.DataDocULPicker.ToolTipText = "Дата выдачи документа, удостоверяющего личность";
            this.DataDocULPicker.XmlTagName = "ДатаДок";
            this.DataDocULPicker.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.DataDocULPicker_CustomCheck);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(367, 16);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(33, 13);
            this.label9.TabIndex = 23;
            this.label9.Text = "Дата";
            // 
            // SerialDocEdit
            // 
            this.SerialDocEdit.CheckPattern = null;
            this.SerialDocEdit.Description = "Серия документа";
            this.SerialDocEdit.DontCheckEmpty = false;
            this.SerialDocEdit.ExternalXMLField = "СерияДок";
            this.SerialDocEdit.ExternalXMLWriteEmpty = false;
            this.SerialDocEdit.form = null;
            this.SerialDocEdit.IsDocHeader = false;
            this.SerialDocEdit.IsExternalXMLAttr = true;
            this.SerialDocEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.SerialDocEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.SerialDocEdit.LabelText = "Серия";
            this.SerialDocEdit.Location = new System.Drawing.Point(172, 16);
            this.SerialDocEdit.MaxTextLength = 11;
            this.SerialDocEdit.Name = "SerialDocEdit";
            this.SerialDocEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.SerialDocEdit.ReadOnly = false;
            this.SerialDocEdit.Required = false;
            this.SerialDocEdit.Size = new System.Drawing.Size(62, 40);
            this.SerialDocEdit.TabIndex = 1;
            this.SerialDocEdit.ToolTipText = resources.GetString("SerialDocEdit.ToolTipText");
            this.SerialDocEdit.TrimTextValue = true;
            this.SerialDocEdit.XmlTagName = "СерияДок";
            this.SerialDocEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.SerialDocEdit_CustomCheck);
            // 
            // NumDocEdit
            // 
            this.NumDocEdit.CheckPattern = null;
            this.NumDocEdit.Description = "Номер документа";
            this.NumDocEdit.DontCheckEmpty = false;
            this.NumDocEdit.ExternalXMLField = "НомерДок";
            this.NumDocEdit.ExternalXMLWriteEmpty = false;
            this.NumDocEdit.form = null;
            this.NumDocEdit.IsDocHeader = false;
            this.NumDocEdit.IsExternalXMLAttr = true;
            this.NumDocEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.NumDocEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.NumDocEdit.LabelText = "Номер";
            this.NumDocEdit.Location = new System.Drawing.Point(240, 16);
            this.NumDocEdit.MaxTextLength = 25;
            this.NumDocEdit.Name = "NumDocEdit";
            this.NumDocEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.NumDocEdit.ReadOnly = false;
            this.NumDocEdit.Required = false;
            this.NumDocEdit.Size = new System.Drawing.Size(124, 40);
            this.NumDocEdit.TabIndex = 2;
            this.NumDocEdit.ToolTipText = resources.GetString("NumDocEdit.ToolTipText");
            this.NumDocEdit.TrimTextValue = true;
            this.NumDocEdit.XmlTagName = "НомерДок";
            this.NumDocEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.NumDocEdit_CustomCheck);
            // 
            // PrincDocRefPicker
            // 
            this.PrincDocRefPicker.AllowCustomValue = false;
            this.PrincDocRefPicker.CheckPattern = null;
            this.PrincDocRefPicker.Description = "Код документа";
            this.PrincDocRefPicker.DontCheckEmpty = false;
            this.PrincDocRefPicker.ExternalXMLField = "КодДок";
            this.PrincDocRefPicker.ExternalXMLWriteEmpty = false;
            this.PrincDocRefPicker.form = null;
            this.PrincDocRefPicker.IsDocHeader = false;
            this.PrincDocRefPicker.IsExternalXMLAttr = true;
            this.PrincDocRefPicker.Location = new System.Drawing.Point(6, 26);
            this.PrincDocRefPicker.Name = "PrincDocRefPicker";
            this.PrincDocRefPicker.ReferenceCategory = "ДокУЛ";
            this.PrincDocRefPicker.Required = true;
            this.PrincDocRefPicker.SelectCriteria = null;
            this.PrincDocRefPicker.Size = new System.Drawing.Size(161, 26);
            this.PrincDocRefPicker.TabIndex = 0;
            this.PrincDocRefPicker.TextTemplate = "${Название}";
            this.PrincDocRefPicker.ToolTipText = "Код вида документа, удостоверяющего личность (для Российской Федерации)";
            this.PrincDocRefPicker.XmlTagName = "КодДок";
            this.PrincDocRefPicker.GenerateExternalXml += new Courier.NET.VisualComponents.ReferencePicker.GenerateXMLEventHandler(this.PrincDocRefPicker_GenerateExternalXml);
            // 
            // PrincSvedBox
            // 
            this.PrincSvedBox.Controls.Add(this.RaschSchetEdit);
            this.PrincSvedBox.Controls.Add(this.CorrSchetNumEdit);
            this.PrincSvedBox.Controls.Add(this.OGRNPrincEdit);
            this.PrincSvedBox.Controls.Add(this.OKPOPrincEdit);
            this.PrincSvedBox.Controls.Add(this.PrincipalBIKEdit);
            this.PrincSvedBox.Controls.Add(this.PrincipalKPPEdit);
            this.PrincSvedBox.Controls.Add(this.PrincipalINNEdit);
            this.PrincSvedBox.Description = null;
            this.PrincSvedBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.PrincSvedBox.ExternalXMLField = "ПринципалНерез";
            this.PrincSvedBox.Location = new System.Drawing.Point(3, 68);
            this.PrincSvedBox.Name = "PrincSvedBox";
            this.PrincSvedBox.Size = new System.Drawing.Size(773, 105);
            this.PrincSvedBox.TabIndex = 0;
            this.PrincSvedBox.TabStop = false;
            this.PrincSvedBox.Text = "Дополнительные сведения";
            this.PrincSvedBox.ToolTipText = null;
            // 
            // RaschSchetEdit
            // 
            this.RaschSchetEdit.CheckPattern = "^\\d{20}$";
            this.RaschSchetEdit.Description = "Номер расчетного счета";
            this.RaschSchetEdit.DontCheckEmpty = false;
            this.RaschSchetEdit.ExternalXMLField = "НомРасчСчет";
            this.RaschSchetEdit.ExternalXMLWriteEmpty = false;
            this.RaschSchetEdit.form = null;
            this.RaschSchetEdit.IsDocHeader = false;
            this.RaschSchetEdit.IsExternalXMLAttr = true;
            this.RaschSchetEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.RaschSchetEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RaschSchetEdit.LabelText = "Номер расчетного счета";
            this.RaschSchetEdit.Location = new System.Drawing.Point(241, 59);
            this.RaschSchetEdit.MaxTextLength = 20;
            this.RaschSchetEdit.Name = "RaschSchetEdit";
            this.RaschSchetEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.RaschSchetEdit.ReadOnly = false;
            this.RaschSchetEdit.Required = false;
            this.RaschSchetEdit.Size = new System.Drawing.Size(229, 40);
            this.RaschSchetEdit.TabIndex = 5;
            this.RaschSchetEdit.ToolTipText = "Номер расчетного счета принципала. Указывается только по юридическим лицам и индивидуальным предпринимателям, резидентам РФ (числовой, 20 символов).";
            this.RaschSchetEdit.TrimTextValue = true;
            this.RaschSchetEdit.XmlTagName = "НомРасчСчет";
            this.RaschSchetEdit.TextChanged += new System.EventHandler(this.PrincipalBIKEdit_TextChanged);
            this.RaschSchetEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.RaschSchetEdit_CustomCheck);
            // 
            // CorrSchetNumEdit
            // 
            this.CorrSchetNumEdit.CheckPattern = "^\\d{20}$";
            this.CorrSchetNumEdit.Description = "Номер корреспондентского счета";
            this.CorrSchetNumEdit.DontCheckEmpty = false;
            this.CorrSchetNumEdit.ExternalXMLField = "НомКорСчет";
            this.CorrSchetNumEdit.ExternalXMLWriteEmpty = false;
            this.CorrSchetNumEdit.form = null;
            this.CorrSchetNumEdit.IsDocHeader = false;
            this.CorrSchetNumEdit.IsExternalXMLAttr = true;
            this.CorrSchetNumEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.CorrSchetNumEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CorrSchetNumEdit.LabelText = "Номер кор. счета";
            this.CorrSchetNumEdit.Location = new System.Drawing.Point(6, 59);
            this.CorrSchetNumEdit.MaxTextLength = 20;
            this.CorrSchetNumEdit.Name = "CorrSchetNumEdit";
            this.CorrSchetNumEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.CorrSchetNumEdit.ReadOnly = false;
            this.CorrSchetNumEdit.Required = false;
            this.CorrSchetNumEdit.Size = new System.Drawing.Size(229, 40);
            this.CorrSchetNumEdit.TabIndex = 4;
            this.CorrSchetNumEdit.ToolTipText = "Номер корреспондентского счета/субсчета КО (корреспондентского субсчета филиала КО), в которой открыт расчетный счет принципала. (числовой, 20 символов)";
            this.CorrSchetNumEdit.TrimTextValue = true;
            this.CorrSchetNumEdit.XmlTagName = "НомКорСчет";
            this.CorrSchetNumEdit.TextChanged += new System.EventHandler(this.PrincipalBIKEdit_TextChanged);
            this.CorrSchetNumEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.CorrSchetNumEdit_CustomCheck);
            // 
            // OGRNPrincEdit
            // 
            this.OGRNPrincEdit.CheckPattern = null;
            this.OGRNPrincEdit.Description = "ОГРН(ИП)";
            this.OGRNPrincEdit.DontCheckEmpty = false;
            this.OGRNPrincEdit.ExternalXMLField = "ОГРНОГРНИП";
            this.OGRNPrincEdit.ExternalXMLWriteEmpty = false;
            this.OGRNPrincEdit.form = null;
            this.OGRNPrincEdit.IsDocHeader = false;
            this.OGRNPrincEdit.IsExternalXMLAttr = true;
            this.OGRNPrincEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.OGRNPrincEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.OGRNPrincEdit.LabelText = "ОГРН(ИП)";
            this.OGRNPrincEdit.Location = new System.Drawing.Point(354, 19);
            this.OGRNPrincEdit.MaxTextLength = 15;
            this.OGRNPrincEdit.Name = "OGRNPrincEdit";
            this.OGRNPrincEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.OGRNPrincEdit.ReadOnly = false;
            this.OGRNPrincEdit.Required = false;
            this.OGRNPrincEdit.Size = new System.Drawing.Size(116, 40);
            this.OGRNPrincEdit.TabIndex = 3;
            this.OGRNPrincEdit.ToolTipText = "Указывается Основной государственный регистрационный номер (ОГРН) юридического лица или Основной государственный регистрационный номер индивидуального предпринимателя (ОГРНИП). 13 или 15 знаков.";
            this.OGRNPrincEdit.TrimTextValue = true;
            this.OGRNPrincEdit.XmlTagName = "ОГРНОГРНИП";
            this.OGRNPrincEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.OGRNPrincEdit_CustomCheck);
            // 
            // OKPOPrincEdit
            // 
            this.OKPOPrincEdit.CheckPattern = "^(\\d{5}|\\d{8}|\\d{10})$";
            this.OKPOPrincEdit.Description = "ОКПО";
            this.OKPOPrincEdit.DontCheckEmpty = false;
            this.OKPOPrincEdit.Enabled = false;
            this.OKPOPrincEdit.ExternalXMLField = "ОКПОПринципал";
            this.OKPOPrincEdit.ExternalXMLWriteEmpty = false;
            this.OKPOPrincEdit.form = null;
            this.OKPOPrincEdit.IsDocHeader = false;
            this.OKPOPrincEdit.IsExternalXMLAttr = true;
            this.OKPOPrincEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.OKPOPrincEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.OKPOPrincEdit.LabelText = "ОКПО";
            this.OKPOPrincEdit.Location = new System.Drawing.Point(240, 19);
            this.OKPOPrincEdit.MaxTextLength = 10;
            this.OKPOPrincEdit.Name = "OKPOPrincEdit";
            this.OKPOPrincEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.OKPOPrincEdit.ReadOnly = false;
            this.OKPOPrincEdit.Required = true;
            this.OKPOPrincEdit.Size = new System.Drawing.Size(108, 40);
            this.OKPOPrincEdit.TabIndex = 2;
            this.OKPOPrincEdit.ToolTipText = "Код организации по Общероссийскому классификатору предприятий и организаций (ОКПО). Указывается для ЮЛ (8 знаков) или ИП (10 знаков)";
            this.OKPOPrincEdit.TrimTextValue = true;
            this.OKPOPrincEdit.XmlTagName = "ОКПО";
            this.OKPOPrincEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.OKPOPrincEdit_CustomCheck);
            // 
            // PrincipalBIKEdit
            // 
            this.PrincipalBIKEdit.CheckPattern = "^\\d{9}$";
            this.PrincipalBIKEdit.Description = "БИК Кредитной организации,";
            this.PrincipalBIKEdit.DontCheckEmpty = false;
            this.PrincipalBIKEdit.ExternalXMLField = "БИК";
            this.PrincipalBIKEdit.ExternalXMLWriteEmpty = false;
            this.PrincipalBIKEdit.form = null;
            this.PrincipalBIKEdit.IsDocHeader = false;
            this.PrincipalBIKEdit.IsExternalXMLAttr = true;
            this.PrincipalBIKEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrincipalBIKEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrincipalBIKEdit.LabelText = "БИК КО";
            this.PrincipalBIKEdit.Location = new System.Drawing.Point(476, 59);
            this.PrincipalBIKEdit.MaxTextLength = 9;
            this.PrincipalBIKEdit.Name = "PrincipalBIKEdit";
            this.PrincipalBIKEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrincipalBIKEdit.ReadOnly = false;
            this.PrincipalBIKEdit.Required = false;
            this.PrincipalBIKEdit.Size = new System.Drawing.Size(113, 40);
            this.PrincipalBIKEdit.TabIndex = 6;
            this.PrincipalBIKEdit.ToolTipText = "БИК кредитной организации (КО)(филиала), в которой открыт расчетный счет принципала (числовой, 9 символов).";
            this.PrincipalBIKEdit.TrimTextValue = true;
            this.PrincipalBIKEdit.XmlTagName = "БИК";
            this.PrincipalBIKEdit.TextChanged += new System.EventHandler(this.PrincipalBIKEdit_TextChanged);
            // 
            // PrincipalKPPEdit
            // 
            this.PrincipalKPPEdit.CheckPattern = "^([0-9]{1}[1-9]{1}|[1-9]{1}[0-9]{1})([0-9]{2})([0-9A-Z]{2})([0-9]{3})$";
            this.PrincipalKPPEdit.Description = "КПП";
            this.PrincipalKPPEdit.DontCheckEmpty = false;
            this.PrincipalKPPEdit.ExternalXMLField = "КПП";
            this.PrincipalKPPEdit.ExternalXMLWriteEmpty = false;
            this.PrincipalKPPEdit.form = null;
            this.PrincipalKPPEdit.IsDocHeader = false;
            this.PrincipalKPPEdit.IsExternalXMLAttr = true;
            this.PrincipalKPPEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrincipalKPPEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrincipalKPPEdit.LabelText = "КПП";
            this.PrincipalKPPEdit.Location = new System.Drawing.Point(120, 19);
            this.PrincipalKPPEdit.MaxTextLength = 9;
            this.PrincipalKPPEdit.Name = "PrincipalKPPEdit";
            this.PrincipalKPPEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrincipalKPPEdit.ReadOnly = false;
            this.PrincipalKPPEdit.Required = true;
            this.PrincipalKPPEdit.Size = new System.Drawing.Size(115, 40);
            this.PrincipalKPPEdit.TabIndex = 1;
            this.PrincipalKPPEdit.ToolTipText = resources.GetString("PrincipalKPPEdit.ToolTipText");
            this.PrincipalKPPEdit.TrimTextValue = true;
            this.PrincipalKPPEdit.XmlTagName = "КПП";
            this.PrincipalKPPEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.PrincipalKPPEdit_CustomCheck);
            // 
            // PrincipalINNEdit
            // 
            this.PrincipalINNEdit.CheckPattern = "^(\\d{12}|\\d{10})$";
            this.PrincipalINNEdit.Description = "ИНН либо идентификационный номер";
            this.PrincipalINNEdit.DontCheckEmpty = false;
            this.PrincipalINNEdit.ExternalXMLField = "ПринципалИНН";
            this.PrincipalINNEdit.ExternalXMLWriteEmpty = false;
            this.PrincipalINNEdit.form = null;
            this.PrincipalINNEdit.IsDocHeader = false;
            this.PrincipalINNEdit.IsExternalXMLAttr = true;
            this.PrincipalINNEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrincipalINNEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrincipalINNEdit.LabelText = "ИНН";
            this.PrincipalINNEdit.Location = new System.Drawing.Point(6, 19);
            this.PrincipalINNEdit.MaxTextLength = 12;
            this.PrincipalINNEdit.Name = "PrincipalINNEdit";
            this.PrincipalINNEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrincipalINNEdit.ReadOnly = false;
            this.PrincipalINNEdit.Required = true;
            this.PrincipalINNEdit.Size = new System.Drawing.Size(108, 40);
            this.PrincipalINNEdit.TabIndex = 0;
            this.PrincipalINNEdit.ToolTipText = resources.GetString("PrincipalINNEdit.ToolTipText");
            this.PrincipalINNEdit.TrimTextValue = true;
            this.PrincipalINNEdit.XmlTagName = "ПринципалИНН";
            this.PrincipalINNEdit.TextChanged += new System.EventHandler(this.PrincipalINNEdit_TextChanged);
            this.PrincipalINNEdit.CustomCheck += new Courier.NET.VisualComponents.CheckFieldEventHandler(this.PrincipalINNEdit_CustomCheck);
            // 
            // courierPanel1
            // 
            this.courierPanel1.Controls.Add(this.cbPrincipalType);
            this.courierPanel1.Controls.Add(this.PrinceResidentBox);
            this.courierPanel1.Controls.Add(this.label11);
            this.courierPanel1.Controls.Add(this.label8);
            this.courierPanel1.Controls.Add(this.LangRefPicker);
            this.courierPanel1.Controls.Add(this.PrincShortNameEdit);
            this.courierPanel1.Controls.Add(this.PrinceNameEdit);
            this.courierPanel1.Description = null;
            this.courierPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.courierPanel1.ExternalXMLField = null;
            this.courierPanel1.Location = new System.Drawing.Point(3, 16);
            this.courierPanel1.Name = "courierPanel1";
            this.courierPanel1.Size = new System.Drawing.Size(773, 52);
            this.courierPanel1.TabIndex = 2;
            this.courierPanel1.ToolTipText = null;
            // 
            // cbPrincipalType
            // 
            this.cbPrincipalType.BackColor = System.Drawing.Color.White;
            this.cbPrincipalType.CheckPattern = null;
            this.cbPrincipalType.Description = "Тип принципала";
            this.cbPrincipalType.DontCheckEmpty = false;
            this.cbPrincipalType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPrincipalType.ExternalXMLField = "ТипПринципал";
            this.cbPrincipalType.ExternalXMLWriteEmpty = false;
            this.cbPrincipalType.form = null;
            this.cbPrincipalType.FormattingEnabled = true;
            this.cbPrincipalType.IsDocHeader = false;
            this.cbPrincipalType.IsExternalXMLAttr = true;
            this.cbPrincipalType.Items.AddRange(new object[] {
            "Российские ЮЛ|1",
            "Российские ИП|2",
            "Российские ФЛ (кроме ИП)|3",
            "Иностранные лица|4"});
            this.cbPrincipalType.ItemTextFormat = null;
            this.cbPrincipalType.Location = new System.Drawing.Point(619, 20);
            this.cbPrincipalType.Name = "cbPrincipalType";
            this.cbPrincipalType.Reference = null;
            this.cbPrincipalType.Required = true;
            this.cbPrincipalType.ShowItemsToolTip = false;
            this.cbPrincipalType.Size = new System.Drawing.Size(151, 21);
            this.cbPrincipalType.TabIndex = 20;
            this.cbPrincipalType.ToolTipText = null;
            this.cbPrincipalType.XmlTagName = "courierComboBox1_ТипПринципал";
            this.cbPrincipalType.SelectedIndexChanged += new System.EventHandler(this.cbPrincipalType_SelectedIndexChanged);
            // 
            // PrinceResidentBox
            // 
            this.PrinceResidentBox.AutoSize = true;
            this.PrinceResidentBox.CheckPattern = null;
            this.PrinceResidentBox.Description = "Признак резидента";
            this.PrinceResidentBox.DontCheckEmpty = false;
            this.PrinceResidentBox.ExternalXMLField = "ПризнакРез";
            this.PrinceResidentBox.ExternalXMLWriteEmpty = true;
            this.PrinceResidentBox.form = null;
            this.PrinceResidentBox.IsDocHeader = false;
            this.PrinceResidentBox.IsExternalXMLAttr = true;
            this.PrinceResidentBox.Location = new System.Drawing.Point(544, 17);
            this.PrinceResidentBox.Name = "PrinceResidentBox";
            this.PrinceResidentBox.Required = true;
            this.PrinceResidentBox.Size = new System.Drawing.Size(74, 17);
            this.PrinceResidentBox.TabIndex = 3;
            this.PrinceResidentBox.Text = "Резидент";
            this.PrinceResidentBox.ToolTipText = "Указывается признак резидента (нерезидента) принципала";
            this.PrinceResidentBox.UseVisualStyleBackColor = true;
            this.PrinceResidentBox.XmlTagName = "ПризнакРез";
            this.PrinceResidentBox.CheckedChanged += new System.EventHandler(this.PrinceResidentBox_CheckedChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(619, 4);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(89, 13);
            this.label11.TabIndex = 19;
            this.label11.Text = "Тип принципала";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(439, 2);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(61, 13);
            this.label8.TabIndex = 19;
            this.label8.Text = "Код языка";
            // 
            // LangRefPicker
            // 
            this.LangRefPicker.AllowCustomValue = false;
            this.LangRefPicker.CheckPattern = null;
            this.LangRefPicker.Description = "Код языка";
            this.LangRefPicker.DontCheckEmpty = false;
            this.LangRefPicker.ExternalXMLField = "КодЯзыка";
            this.LangRefPicker.ExternalXMLWriteEmpty = false;
            this.LangRefPicker.form = null;
            this.LangRefPicker.IsDocHeader = false;
            this.LangRefPicker.IsExternalXMLAttr = true;
            this.LangRefPicker.Location = new System.Drawing.Point(433, 14);
            this.LangRefPicker.Name = "LangRefPicker";
            this.LangRefPicker.ReferenceCategory = "КодЯзыка";
            this.LangRefPicker.Required = true;
            this.LangRefPicker.SelectCriteria = null;
            this.LangRefPicker.Size = new System.Drawing.Size(111, 26);
            this.LangRefPicker.TabIndex = 2;
            this.LangRefPicker.TextTemplate = "${Код} ${Наименование}";
            this.LangRefPicker.ToolTipText = "Код языка для заполнения наименованиям alpha-2 в соответствии со стандартом ISO 639-1";
            this.LangRefPicker.UseKeyAsValueText = true;
            this.LangRefPicker.XmlTagName = "КодЯзыка";
            // 
            // PrincShortNameEdit
            // 
            this.PrincShortNameEdit.CheckPattern = null;
            this.PrincShortNameEdit.Description = "Сокр. наименование принципала";
            this.PrincShortNameEdit.DontCheckEmpty = false;
            this.PrincShortNameEdit.ExternalXMLField = "НаимПринципалСокр";
            this.PrincShortNameEdit.ExternalXMLWriteEmpty = false;
            this.PrincShortNameEdit.form = null;
            this.PrincShortNameEdit.IsDocHeader = false;
            this.PrincShortNameEdit.IsExternalXMLAttr = true;
            this.PrincShortNameEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrincShortNameEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrincShortNameEdit.LabelText = "Сокращенное наименование";
            this.PrincShortNameEdit.Location = new System.Drawing.Point(270, 3);
            this.PrincShortNameEdit.MaxTextLength = 120;
            this.PrincShortNameEdit.Name = "PrincShortNameEdit";
            this.PrincShortNameEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrincShortNameEdit.ReadOnly = false;
            this.PrincShortNameEdit.Required = false;
            this.PrincShortNameEdit.Size = new System.Drawing.Size(165, 40);
            this.PrincShortNameEdit.TabIndex = 1;
            this.PrincShortNameEdit.ToolTipText = resources.GetString("PrincShortNameEdit.ToolTipText");
            this.PrincShortNameEdit.TrimTextValue = true;
            this.PrincShortNameEdit.XmlTagName = "НаимПринципалСокр";
            // 
            // PrinceNameEdit
            // 
            this.PrinceNameEdit.CheckPattern = null;
            this.PrinceNameEdit.Description = "Полное наименование принципала";
            this.PrinceNameEdit.DontCheckEmpty = false;
            this.PrinceNameEdit.ExternalXMLField = "НаимПринципал";
            this.PrinceNameEdit.ExternalXMLWriteEmpty = false;
            this.PrinceNameEdit.form = null;
            this.PrinceNameEdit.IsDocHeader = false;
            this.PrinceNameEdit.IsExternalXMLAttr = true;
            this.PrinceNameEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.PrinceNameEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PrinceNameEdit.LabelText = "Полное наименование";
            this.PrinceNameEdit.Location = new System.Drawing.Point(3, 3);
            this.PrinceNameEdit.MaxTextLength = 150;
            this.PrinceNameEdit.Name = "PrinceNameEdit";
            this.PrinceNameEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.PrinceNameEdit.ReadOnly = false;
            this.PrinceNameEdit.Required = true;
            this.PrinceNameEdit.Size = new System.Drawing.Size(265, 40);
            this.PrinceNameEdit.TabIndex = 0;
            this.PrinceNameEdit.ToolTipText = resources.GetString("PrinceNameEdit.ToolTipText");
            this.PrinceNameEdit.TrimTextValue = true;
            this.PrinceNameEdit.XmlTagName = "НаимПринципал";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.TovarGrid);
            this.tabPage2.Controls.Add(this.MarkiPanel);
            this.tabPage2.Controls.Add(this.TovarGridCtrl);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(785, 348);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Сведения о товаре и марках";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // TovarGrid
            // 
            this.TovarGrid.CheckPattern = "^.+$";
            this.TovarGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column2});
            this.TovarGrid.Description = null;
            this.TovarGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TovarGrid.DontCheckEmpty = false;
            this.TovarGrid.ExternalColumnAttrs = "ИнфоТовар";
            this.TovarGrid.ExternalXMLField = "СведенияТовар";
            this.TovarGrid.ExternalXMLWriteEmpty = false;
            this.TovarGrid.form = null;
            this.TovarGrid.GridControls = this.TovarGridCtrl;
            this.TovarGrid.IsDocHeader = false;
            this.TovarGrid.Location = new System.Drawing.Point(3, 40);
            this.TovarGrid.Name = "TovarGrid";
            this.TovarGrid.RefCategory = null;
            this.TovarGrid.RefColumns = null;
            this.TovarGrid.Required = false;
            this.TovarGrid.Size = new System.Drawing.Size(779, 118);
            this.TovarGrid.TabIndex = 0;
            this.TovarGrid.ToolTipText = "Сведения о товарах. Элемент присутствует, если ТипГарант=0 и ВидОбязат не равно 060100, 060200, 060300, 060400, 060500, 060600, 060700, 070100, 070200, 070300, 080100, 080200";
            this.TovarGrid.TotalNumField = null;
            this.TovarGrid.TrimTextValue = true;
            this.TovarGrid.XmlTagName = "СведенияТовар";
            this.TovarGrid.GenerateExternalXml += new Courier.NET.VisualComponents.CourierGridView.GenerateXMLEventHandler(this.TovarGrid_GenerateExternalXml);
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column2.HeaderText = "Описание";
            this.Column2.MaxInputLength = 150;
            this.Column2.Name = "Column2";
            // 
            // TovarGridCtrl
            // 
            this.TovarGridCtrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TovarGridCtrl.Dock = System.Windows.Forms.DockStyle.Top;
            this.TovarGridCtrl.GridView = this.TovarGrid;
            this.TovarGridCtrl.Location = new System.Drawing.Point(3, 3);
            this.TovarGridCtrl.Name = "TovarGridCtrl";
            this.TovarGridCtrl.Size = new System.Drawing.Size(779, 37);
            this.TovarGridCtrl.SubEditForm = null;
            this.TovarGridCtrl.TabIndex = 1;
            // 
            // MarkiPanel
            // 
            this.MarkiPanel.Controls.Add(this.MarkaMultitab);
            this.MarkiPanel.Controls.Add(this.MarkaMultiTabCtrl);
            this.MarkiPanel.Description = null;
            this.MarkiPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.MarkiPanel.ExternalXMLField = null;
            this.MarkiPanel.Location = new System.Drawing.Point(3, 158);
            this.MarkiPanel.Name = "MarkiPanel";
            this.MarkiPanel.Size = new System.Drawing.Size(779, 187);
            this.MarkiPanel.TabIndex = 3;
            this.MarkiPanel.ToolTipText = null;
            // 
            // MarkaMultitab
            // 
            this.MarkaMultitab.CheckPattern = null;
            this.MarkaMultitab.Controls.Add(this.tabPage4);
            this.MarkaMultitab.Controls.Add(this.tabPage5);
            this.MarkaMultitab.Description = null;
            this.MarkaMultitab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MarkaMultitab.DontCheckEmpty = false;
            this.MarkaMultitab.DynamicTabs = false;
            this.MarkaMultitab.Enabled = false;
            this.MarkaMultitab.ExternalXMLField = "СведенияМарки";
            this.MarkaMultitab.form = null;
            this.MarkaMultitab.IsDocHeader = false;
            this.MarkaMultitab.Location = new System.Drawing.Point(0, 29);
            this.MarkaMultitab.ManuallyNamedTabs = false;
            this.MarkaMultitab.MultiTabControls = this.MarkaMultiTabCtrl;
            this.MarkaMultitab.Name = "MarkaMultitab";
            this.MarkaMultitab.Required = true;
            this.MarkaMultitab.SelectedIndex = 0;
            this.MarkaMultitab.Size = new System.Drawing.Size(779, 158);
            this.MarkaMultitab.TabIndex = 0;
            this.MarkaMultitab.TabNumPrefix = null;
            this.MarkaMultitab.ToolTipText = "Сведения о марках (при кодах вида обязательства 080100 или 080200)";
            this.MarkaMultitab.TotalNumField = null;
            this.MarkaMultitab.XmlTagName = "MarkaMultitab";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.ucBankGarantMarka1);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(771, 132);
            this.tabPage4.TabIndex = 0;
            this.tabPage4.Text = "Сведения марки";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // ucBankGarantMarka1
            // 
            this.ucBankGarantMarka1.Description = null;
            this.ucBankGarantMarka1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucBankGarantMarka1.ExternalXMLField = "";
            this.ucBankGarantMarka1.Location = new System.Drawing.Point(3, 3);
            this.ucBankGarantMarka1.Name = "ucBankGarantMarka1";
            this.ucBankGarantMarka1.Size = new System.Drawing.Size(765, 126);
            this.ucBankGarantMarka1.TabIndex = 0;
            this.ucBankGarantMarka1.ToolTipText = null;
            this.ucBankGarantMarka1.XmlTagName = "СведенияМарки";
            // 
            // tabPage5
            // 
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(771, 132);
            this.tabPage5.TabIndex = 1;
            this.tabPage5.Text = "tabPage5";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // MarkaMultiTabCtrl
            // 
            this.MarkaMultiTabCtrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.MarkaMultiTabCtrl.ClonedTabControl = this.MarkaMultitab;
            this.MarkaMultiTabCtrl.Dock = System.Windows.Forms.DockStyle.Top;
            this.MarkaMultiTabCtrl.EmptyLabel = null;
            this.MarkaMultiTabCtrl.Enabled = false;
            this.MarkaMultiTabCtrl.Location = new System.Drawing.Point(0, 0);
            this.MarkaMultiTabCtrl.Name = "MarkaMultiTabCtrl";
            this.MarkaMultiTabCtrl.Size = new System.Drawing.Size(779, 29);
            this.MarkaMultiTabCtrl.TabIndex = 1;
            this.MarkaMultiTabCtrl.TabTitleCtrlName = null;
            this.MarkaMultiTabCtrl.TabAdded += new System.EventHandler(this.MarkaMultiTabCtrl_TabAdded);
            // 
            // courierGroupBox3
            // 
            this.courierGroupBox3.Controls.Add(this.courierLabeledEdit4);
            this.courierGroupBox3.Controls.Add(this.courierLabeledEdit3);
            this.courierGroupBox3.Controls.Add(this.courierLabeledEdit1);
            this.courierGroupBox3.Controls.Add(this.courierLabeledEdit2);
            this.courierGroupBox3.Controls.Add(this.DolzhRukEdit);
            this.courierGroupBox3.Controls.Add(this.FIORukEdit);
            this.courierGroupBox3.Description = null;
            this.courierGroupBox3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.courierGroupBox3.ExternalXMLField = "СведенияПодписант";
            this.courierGroupBox3.Location = new System.Drawing.Point(3, 390);
            this.courierGroupBox3.Name = "courierGroupBox3";
            this.courierGroupBox3.Size = new System.Drawing.Size(793, 117);
            this.courierGroupBox3.TabIndex = 22;
            this.courierGroupBox3.TabStop = false;
            this.courierGroupBox3.Text = "Сведения о руководителе организации-гаранта, подписавшем банковскую гарантию";
            this.courierGroupBox3.ToolTipText = null;
            // 
            // courierLabeledEdit4
            // 
            this.courierLabeledEdit4.CheckPattern = null;
            this.courierLabeledEdit4.Description = "Наименование и реквизиты документа, подтверждающего полномочия лица на подписание банковской гарантии";
            this.courierLabeledEdit4.DontCheckEmpty = false;
            this.courierLabeledEdit4.ExternalXMLField = "ПолномДок2";
            this.courierLabeledEdit4.ExternalXMLWriteEmpty = false;
            this.courierLabeledEdit4.form = null;
            this.courierLabeledEdit4.IsDocHeader = false;
            this.courierLabeledEdit4.IsExternalXMLAttr = true;
            this.courierLabeledEdit4.LabelColor = System.Drawing.SystemColors.WindowText;
            this.courierLabeledEdit4.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.courierLabeledEdit4.LabelText = "Полномочия2";
            this.courierLabeledEdit4.Location = new System.Drawing.Point(433, 65);
            this.courierLabeledEdit4.MaxTextLength = 120;
            this.courierLabeledEdit4.Name = "courierLabeledEdit4";
            this.courierLabeledEdit4.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.courierLabeledEdit4.ReadOnly = false;
            this.courierLabeledEdit4.Required = false;
            this.courierLabeledEdit4.Size = new System.Drawing.Size(172, 40);
            this.courierLabeledEdit4.TabIndex = 1;
            this.courierLabeledEdit4.ToolTipText = "Наименование и реквизиты документа, подтверждающего полномочия лица на подписание банковской гарантии";
            this.courierLabeledEdit4.TrimTextValue = true;
            this.courierLabeledEdit4.XmlTagName = "ПолномДок2";
            // 
            // courierLabeledEdit3
            // 
            this.courierLabeledEdit3.CheckPattern = null;
            this.courierLabeledEdit3.Description = "Должность лица, подписавшего второй подписью банковскую гарантию от имени гаранта";
            this.courierLabeledEdit3.DontCheckEmpty = false;
            this.courierLabeledEdit3.ExternalXMLField = "Должность2";
            this.courierLabeledEdit3.ExternalXMLWriteEmpty = false;
            this.courierLabeledEdit3.form = null;
            this.courierLabeledEdit3.IsDocHeader = false;
            this.courierLabeledEdit3.IsExternalXMLAttr = true;
            this.courierLabeledEdit3.LabelColor = System.Drawing.SystemColors.WindowText;
            this.courierLabeledEdit3.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.courierLabeledEdit3.LabelText = "Должность2";
            this.courierLabeledEdit3.Location = new System.Drawing.Point(255, 65);
            this.courierLabeledEdit3.MaxTextLength = 150;
            this.courierLabeledEdit3.Name = "courierLabeledEdit3";
            this.courierLabeledEdit3.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.courierLabeledEdit3.ReadOnly = false;
            this.courierLabeledEdit3.Required = false;
            this.courierLabeledEdit3.Size = new System.Drawing.Size(172, 40);
            this.courierLabeledEdit3.TabIndex = 1;
            this.courierLabeledEdit3.ToolTipText = "Должность лица, подписавшего второй подписью банковскую гарантию от имени гаранта";
            this.courierLabeledEdit3.TrimTextValue = true;
            this.courierLabeledEdit3.XmlTagName = "Должность2";
            // 
            // courierLabeledEdit1
            // 
            this.courierLabeledEdit1.CheckPattern = null;
            this.courierLabeledEdit1.Description = "Наименование и реквизиты документа, подтверждающего полномочия лица на подписание банковской гарантии";
            this.courierLabeledEdit1.DontCheckEmpty = false;
            this.courierLabeledEdit1.ExternalXMLField = "ПолномДок1";
            this.courierLabeledEdit1.ExternalXMLWriteEmpty = false;
            this.courierLabeledEdit1.form = null;
            this.courierLabeledEdit1.IsDocHeader = false;
            this.courierLabeledEdit1.IsExternalXMLAttr = true;
            this.courierLabeledEdit1.LabelColor = System.Drawing.SystemColors.WindowText;
            this.courierLabeledEdit1.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.courierLabeledEdit1.LabelText = "Полномочия1";
            this.courierLabeledEdit1.Location = new System.Drawing.Point(436, 19);
            this.courierLabeledEdit1.MaxTextLength = 120;
            this.courierLabeledEdit1.Name = "courierLabeledEdit1";
            this.courierLabeledEdit1.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.courierLabeledEdit1.ReadOnly = false;
            this.courierLabeledEdit1.Required = true;
            this.courierLabeledEdit1.Size = new System.Drawing.Size(172, 40);
            this.courierLabeledEdit1.TabIndex = 1;
            this.courierLabeledEdit1.ToolTipText = "Наименование и реквизиты документа, подтверждающего полномочия лица на подписание банковской гарантии";
            this.courierLabeledEdit1.TrimTextValue = true;
            this.courierLabeledEdit1.XmlTagName = "ПолномДок1";
            // 
            // courierLabeledEdit2
            // 
            this.courierLabeledEdit2.CheckPattern = null;
            this.courierLabeledEdit2.Description = "ФИО лица, подписавшего второй подписью банковскую гарантию от имени гаранта ";
            this.courierLabeledEdit2.DontCheckEmpty = false;
            this.courierLabeledEdit2.ExternalXMLField = "ФИО2";
            this.courierLabeledEdit2.ExternalXMLWriteEmpty = false;
            this.courierLabeledEdit2.form = null;
            this.courierLabeledEdit2.IsDocHeader = false;
            this.courierLabeledEdit2.IsExternalXMLAttr = true;
            this.courierLabeledEdit2.LabelColor = System.Drawing.SystemColors.WindowText;
            this.courierLabeledEdit2.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.courierLabeledEdit2.LabelText = "ФИО2";
            this.courierLabeledEdit2.Location = new System.Drawing.Point(16, 65);
            this.courierLabeledEdit2.MaxTextLength = 120;
            this.courierLabeledEdit2.Name = "courierLabeledEdit2";
            this.courierLabeledEdit2.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.courierLabeledEdit2.ReadOnly = false;
            this.courierLabeledEdit2.Required = false;
            this.courierLabeledEdit2.Size = new System.Drawing.Size(233, 40);
            this.courierLabeledEdit2.TabIndex = 0;
            this.courierLabeledEdit2.ToolTipText = "ФИО лица, подписавшего второй подписью банковскую гарантию от имени гаранта ";
            this.courierLabeledEdit2.TrimTextValue = true;
            this.courierLabeledEdit2.XmlTagName = "ФИО2";
            // 
            // DolzhRukEdit
            // 
            this.DolzhRukEdit.CheckPattern = null;
            this.DolzhRukEdit.Description = "Должность лица, подписавшего первой подписью банковскую гарантию от имени гаранта";
            this.DolzhRukEdit.DontCheckEmpty = false;
            this.DolzhRukEdit.ExternalXMLField = "Должность1";
            this.DolzhRukEdit.ExternalXMLWriteEmpty = false;
            this.DolzhRukEdit.form = null;
            this.DolzhRukEdit.IsDocHeader = false;
            this.DolzhRukEdit.IsExternalXMLAttr = true;
            this.DolzhRukEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.DolzhRukEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.DolzhRukEdit.LabelText = "Должность1";
            this.DolzhRukEdit.Location = new System.Drawing.Point(258, 19);
            this.DolzhRukEdit.MaxTextLength = 150;
            this.DolzhRukEdit.Name = "DolzhRukEdit";
            this.DolzhRukEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.DolzhRukEdit.ReadOnly = false;
            this.DolzhRukEdit.Required = true;
            this.DolzhRukEdit.Size = new System.Drawing.Size(172, 40);
            this.DolzhRukEdit.TabIndex = 1;
            this.DolzhRukEdit.ToolTipText = "Должность лица, подписавшего первой подписью банковскую гарантию от имени гаранта";
            this.DolzhRukEdit.TrimTextValue = true;
            this.DolzhRukEdit.XmlTagName = "Должность1";
            // 
            // FIORukEdit
            // 
            this.FIORukEdit.CheckPattern = null;
            this.FIORukEdit.Description = "ФИО лица, подписавшего первой подписью банковскую гарантию от имени гаранта ";
            this.FIORukEdit.DontCheckEmpty = false;
            this.FIORukEdit.ExternalXMLField = "ФИО1";
            this.FIORukEdit.ExternalXMLWriteEmpty = false;
            this.FIORukEdit.form = null;
            this.FIORukEdit.IsDocHeader = false;
            this.FIORukEdit.IsExternalXMLAttr = true;
            this.FIORukEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.FIORukEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FIORukEdit.LabelText = "ФИО1";
            this.FIORukEdit.Location = new System.Drawing.Point(19, 19);
            this.FIORukEdit.MaxTextLength = 120;
            this.FIORukEdit.Name = "FIORukEdit";
            this.FIORukEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.FIORukEdit.ReadOnly = false;
            this.FIORukEdit.Required = true;
            this.FIORukEdit.Size = new System.Drawing.Size(233, 40);
            this.FIORukEdit.TabIndex = 0;
            this.FIORukEdit.ToolTipText = "Фамилия, имя, отчество (при наличии) руководителя организации-гаранта, подписавшего банковскую гарантию ";
            this.FIORukEdit.TrimTextValue = true;
            this.FIORukEdit.XmlTagName = "ФИО1";
            // 
            // FTSBGForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(799, 619);
            this.Controls.Add(this.documentPanel);
            this.MinimumSize = new System.Drawing.Size(807, 620);
            this.Name = "FTSBGForm";
            this.Text = "Создание уведомления о выдаче банковской гарантии";
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.documentPanel, 0);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.documentPanel.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage1.ResumeLayout(false);
            this.courierGroupBox1.ResumeLayout(false);
            this.courierGroupBox2.ResumeLayout(false);
            this.PrincDocBox.ResumeLayout(false);
            this.PrincDocBox.PerformLayout();
            this.PrincSvedBox.ResumeLayout(false);
            this.courierPanel1.ResumeLayout(false);
            this.courierPanel1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TovarGrid)).EndInit();
            this.MarkiPanel.ResumeLayout(false);
            this.MarkaMultitab.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            this.courierGroupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Courier.NET.VisualComponents.CourierGroupBox documentPanel;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrevGarantNumEdit;
        public Courier.NET.VisualComponents.CourierDatePicker StartDate;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        public Courier.NET.VisualComponents.ReferencePicker VidObyazPicker;
        private System.Windows.Forms.Label label4;
        public Courier.NET.VisualComponents.CourierComboBox VidGarantBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private Courier.NET.VisualComponents.CourierComboBox GaranttypeBox;
        public System.Windows.Forms.TabControl tabControl1;
        public System.Windows.Forms.TabPage tabPage1;
        private Courier.NET.VisualComponents.CourierGroupBox courierGroupBox1;
        private System.Windows.Forms.Label label7;
        private Courier.NET.VisualComponents.ReferencePicker Benefiziar;
        private Courier.NET.VisualComponents.CourierGroupBox PrincDocBox;
        private Courier.NET.VisualComponents.CourierGroupBox PrincSvedBox;
        private Courier.NET.VisualComponents.CourierPanel courierPanel1;
        private Courier.NET.VisualComponents.CourierCheckBox PrinceResidentBox;
        private System.Windows.Forms.Label label8;
        private Courier.NET.VisualComponents.ReferencePicker LangRefPicker;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrincShortNameEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrinceNameEdit;
        private Courier.NET.VisualComponents.CourierGroupBox courierGroupBox2;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrincipalBIKEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrincipalKPPEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrincipalINNEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit OGRNPrincEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit OKPOPrincEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit CorrSchetNumEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit RaschSchetEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit DocOrgIssuerEdit;
        private Courier.NET.VisualComponents.CourierDatePicker DataDocULPicker;
        private System.Windows.Forms.Label label9;
        private Courier.NET.VisualComponents.CourierLabeledEdit SerialDocEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit NumDocEdit;
        private Courier.NET.VisualComponents.ReferencePicker PrincDocRefPicker;
        private Courier.NET.VisualComponents.ReferencePicker PrinceCountryRefPicker;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrincAddrOblEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit PrincIndex;
        private Courier.NET.VisualComponents.CourierLabeledEdit NasPunktEdit;
        public System.Windows.Forms.TabPage tabPage3;
        private Courier.NET.VisualComponents.CourierGroupBox courierGroupBox3;
        private Courier.NET.VisualComponents.CourierLabeledEdit DolzhRukEdit;
        private Courier.NET.VisualComponents.CourierLabeledEdit FIORukEdit;
        private Courier.NET.VisualComponents.CourierCloneTabControl MarkaMultitab;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
        private Courier.NET.VisualComponents.CourierMultitabControls MarkaMultiTabCtrl;
        private CourierPluginBank.uc.ucBankGarantMarka ucBankGarantMarka1;
        public Courier.NET.VisualComponents.CourierLabeledEdit GarantSumEdit;
        public Courier.NET.VisualComponents.CourierLabeledEdit GarantNumEdit;
        public Courier.NET.VisualComponents.CourierDatePicker EndDate;
        public Courier.NET.VisualComponents.CourierDatePicker IssueDate;
        public Courier.NET.VisualComponents.CourierLabel IdDocumLabel;
        public Courier.NET.VisualComponents.CourierTextBox tbSrokOplaty;
        private Courier.NET.VisualComponents.CourierComboBox cbPrincipalType;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private Courier.NET.VisualComponents.CourierLabeledEdit courierLabeledEdit4;
        private Courier.NET.VisualComponents.CourierLabeledEdit courierLabeledEdit3;
        private Courier.NET.VisualComponents.CourierLabeledEdit courierLabeledEdit1;
        private Courier.NET.VisualComponents.CourierLabeledEdit courierLabeledEdit2;
        public Courier.NET.VisualComponents.CourierCheckBox PereoformCheck;
        public Courier.NET.VisualComponents.CourierCheckBox OtzyvCheck;
        public Courier.NET.VisualComponents.CourierCheckBox SoglSumCheck;
        public Courier.NET.VisualComponents.CourierCheckBox SoglFaktCheck;
        public Courier.NET.VisualComponents.CourierCheckBox SoglTipCheck;
        public Courier.NET.VisualComponents.CourierCheckBox ObyazCheckBox;
        public System.Windows.Forms.Label label10;
        public Courier.NET.VisualComponents.CourierCheckBox courierCheckBox2;
        public Courier.NET.VisualComponents.CourierLabeledEdit PrincStreetAddrEdit;
        public Courier.NET.VisualComponents.CourierGridView TovarGrid;
        public Courier.NET.VisualComponents.CourierGridControls TovarGridCtrl;
        public Courier.NET.VisualComponents.CourierPanel MarkiPanel;
        public System.Windows.Forms.TabPage tabPage2;
    }
}
