namespace Courier.NET
{
    partial class CertRequestForm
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertRequestForm));
            this.panel2 = new System.Windows.Forms.Panel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.exhangeButton = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.Fio = new System.Windows.Forms.ColumnHeader();
            this.Date = new System.Windows.Forms.ColumnHeader();
            this.State = new System.Windows.Forms.ColumnHeader();
            this.orgname = new System.Windows.Forms.ColumnHeader();
            this.guid = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.generateUCRequestItem = new System.Windows.Forms.ToolStripMenuItem();
            this.InstallCertItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteCertItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetErrorFlagItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.getInvoiceBtn = new System.Windows.Forms.Button();
            this.addCer = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.courierGroupBox1 = new Courier.NET.VisualComponents.CourierGroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chkChangeCertData = new Courier.NET.VisualComponents.CourierCheckBox();
            this.labelAdress = new System.Windows.Forms.Label();
            this.EmailInCertEdit = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelStreet = new System.Windows.Forms.Label();
            this.labelHouse = new System.Windows.Forms.Label();
            this.labelBuilding = new System.Windows.Forms.Label();
            this.labelRoom = new System.Windows.Forms.Label();
            this.StreetEdit = new Courier.NET.VisualComponents.CourierTextBox();
            this.HouseEdit = new Courier.NET.VisualComponents.CourierTextBox();
            this.BuildingEdit = new Courier.NET.VisualComponents.CourierTextBox();
            this.RoomEdit = new Courier.NET.VisualComponents.CourierTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.CdPhone = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.CdFioField = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.CdEmail = new Courier.NET.VisualComponents.CourierLabeledEdit();
            this.AgreementCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.certLabel = new Courier.NET.VisualComponents.CourierLabel();
            this.chooseCert = new System.Windows.Forms.Button();
            this.panel2.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.courierGroupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 691);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1057, 41);
            this.panel2.TabIndex = 10;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(961, 6);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(84, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Закрыть";
            this.cancelButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // exhangeButton
            // 
            this.exhangeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.exhangeButton.Enabled = false;
            this.exhangeButton.Location = new System.Drawing.Point(822, 76);
            this.exhangeButton.Name = "exhangeButton";
            this.exhangeButton.Size = new System.Drawing.Size(223, 47);
            this.exhangeButton.TabIndex = 17;
            this.exhangeButton.Text = "Обмен с сервером УЦ";
            this.exhangeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.exhangeButton.UseVisualStyleBackColor = true;
            this.exhangeButton.Click += new System.EventHandler(this.exhangeButton_Click);
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Fio,
            this.Date,
            this.State,
            this.orgname,
            this.guid});
            this.listView1.ContextMenuStrip = this.contextMenuStrip1;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(3, 16);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.ShowItemToolTips = true;
            this.listView1.Size = new System.Drawing.Size(813, 162);
            this.listView1.TabIndex = 19;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // Fio
            // 
            this.Fio.Text = "ФИО";
            this.Fio.Width = 150;
            // 
            // Date
            // 
            this.Date.Text = "Дата";
            this.Date.Width = 81;
            // 
            // State
            // 
            this.State.Text = "Статус";
            this.State.Width = 67;
            // 
            // orgname
            // 
            this.orgname.Text = "Организация";
            this.orgname.Width = 100;
            // 
            // guid
            // 
            this.guid.Text = "Идент-р запроса";
            this.guid.Width = 100;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.generateUCRequestItem,
            this.InstallCertItem,
            this.deleteCertItem,
            this.resetErrorFlagItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(272, 92);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // generateUCRequestItem
            // 
            this.generateUCRequestItem.Name = "generateUCRequestItem";
            this.generateUCRequestItem.Size = new System.Drawing.Size(271, 22);
            this.generateUCRequestItem.Text = "Сгенерировать запрос в УЦ";
            this.generateUCRequestItem.Click += new System.EventHandler(this.startUtilButton_Click);
            // 
            // InstallCertItem
            // 
            this.InstallCertItem.Name = "InstallCertItem";
            this.InstallCertItem.Size = new System.Drawing.Size(271, 22);
            this.InstallCertItem.Text = "Установить и привязать сертификат";
            this.InstallCertItem.Click += new System.EventHandler(this.cerToConfButton_Click);
            // 
            // deleteCertItem
            // 
            this.deleteCertItem.Name = "deleteCertItem";
            this.deleteCertItem.Size = new System.Drawing.Size(271, 22);
            this.deleteCertItem.Text = "Удалить";
            this.deleteCertItem.Click += new System.EventHandler(this.удалитьToolStripMenuItem_Click);
            // 
            // resetErrorFlagItem
            // 
            this.resetErrorFlagItem.Name = "resetErrorFlagItem";
            this.resetErrorFlagItem.Size = new System.Drawing.Size(271, 22);
            this.resetErrorFlagItem.Text = "Снять флаг ошибки";
            this.resetErrorFlagItem.Click += new System.EventHandler(this.resetErrorFlagItem_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.getInvoiceBtn);
            this.groupBox1.Controls.Add(this.exhangeButton);
            this.groupBox1.Controls.Add(this.addCer);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.listView1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox1.Location = new System.Drawing.Point(0, 487);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(1057, 204);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Отправка запроса и получение ответа от УЦ";
            // 
            // getInvoiceBtn
            // 
            this.getInvoiceBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.getInvoiceBtn.Enabled = false;
            this.getInvoiceBtn.Location = new System.Drawing.Point(822, 133);
            this.getInvoiceBtn.Name = "getInvoiceBtn";
            this.getInvoiceBtn.Size = new System.Drawing.Size(223, 47);
            this.getInvoiceBtn.TabIndex = 22;
            this.getInvoiceBtn.Text = "Запросить счет";
            this.getInvoiceBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.getInvoiceBtn.UseVisualStyleBackColor = true;
            this.getInvoiceBtn.Visible = false;
            this.getInvoiceBtn.Click += new System.EventHandler(this.getInvoiceBtn_Click);
            // 
            // addCer
            // 
            this.addCer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addCer.Enabled = false;
            this.addCer.Location = new System.Drawing.Point(822, 15);
            this.addCer.Name = "addCer";
            this.addCer.Size = new System.Drawing.Size(223, 51);
            this.addCer.TabIndex = 19;
            this.addCer.Text = "Добавить в список запросов";
            this.addCer.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.addCer.UseVisualStyleBackColor = true;
            this.addCer.Click += new System.EventHandler(this.addCer_Click);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.ForeColor = System.Drawing.Color.Blue;
            this.label1.Location = new System.Drawing.Point(3, 188);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(1051, 13);
            this.label1.TabIndex = 21;
            this.label1.Text = "В случае необходимости, используйте опции из контекстного меню (правая кнопка мыши над списком)";
            // 
            // courierGroupBox1
            // 
            this.courierGroupBox1.Controls.Add(this.groupBox4);
            this.courierGroupBox1.Controls.Add(this.groupBox3);
            this.courierGroupBox1.Controls.Add(this.AgreementCheckBox);
            this.courierGroupBox1.Controls.Add(this.groupBox2);
            this.courierGroupBox1.Description = null;
            this.courierGroupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.courierGroupBox1.ExternalXMLField = "generateReissueRequest";
            this.courierGroupBox1.Location = new System.Drawing.Point(0, 0);
            this.courierGroupBox1.Name = "courierGroupBox1";
            this.courierGroupBox1.Size = new System.Drawing.Size(1057, 481);
            this.courierGroupBox1.TabIndex = 16;
            this.courierGroupBox1.TabStop = false;
            this.courierGroupBox1.ToolTipText = null;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.chkChangeCertData);
            this.groupBox4.Controls.Add(this.labelAdress);
            this.groupBox4.Controls.Add(this.EmailInCertEdit);
            this.groupBox4.Controls.Add(this.tableLayoutPanel1);
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox4.Location = new System.Drawing.Point(3, 178);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(1051, 247);
            this.groupBox4.TabIndex = 28;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Изменение данных в сертификате";
            // 
            // chkChangeCertData
            // 
            this.chkChangeCertData.AutoSize = true;
            this.chkChangeCertData.CheckPattern = null;
            this.chkChangeCertData.Description = null;
            this.chkChangeCertData.DontCheckEmpty = false;
            this.chkChangeCertData.ExternalXMLField = null;
            this.chkChangeCertData.ExternalXMLWriteEmpty = false;
            this.chkChangeCertData.form = null;
            this.chkChangeCertData.IsDocHeader = false;
            this.chkChangeCertData.IsExternalXMLAttr = false;
            this.chkChangeCertData.Location = new System.Drawing.Point(9, 21);
            this.chkChangeCertData.Name = "chkChangeCertData";
            this.chkChangeCertData.Required = false;
            this.chkChangeCertData.Size = new System.Drawing.Size(196, 17);
            this.chkChangeCertData.TabIndex = 38;
            this.chkChangeCertData.Text = "Изменить данные в сертификате";
            this.chkChangeCertData.ToolTipText = null;
            this.chkChangeCertData.UseVisualStyleBackColor = true;
            this.chkChangeCertData.XmlTagName = "courierCheckBox1_";
            this.chkChangeCertData.CheckedChanged += new System.EventHandler(this.ChkChangeCertData_CheckedChanged);
            // 
            // labelAdress
            // 
            this.labelAdress.AutoSize = true;
            this.labelAdress.Enabled = false;
            this.labelAdress.Location = new System.Drawing.Point(9, 80);
            this.labelAdress.Name = "labelAdress";
            this.labelAdress.Size = new System.Drawing.Size(41, 13);
            this.labelAdress.TabIndex = 35;
            this.labelAdress.Text = "Адрес:";
            // 
            // EmailInCertEdit
            // 
            this.EmailInCertEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.EmailInCertEdit.CheckPattern = "^[_A-Za-z0-9-]+(\\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\\.[A-Za-z0-9-]+)*(\\.[A-Za-z]{2,5})$";
            this.EmailInCertEdit.Description = null;
            this.EmailInCertEdit.DontCheckEmpty = false;
            this.EmailInCertEdit.ExternalXMLField = null;
            this.EmailInCertEdit.ExternalXMLWriteEmpty = false;
            this.EmailInCertEdit.form = null;
            this.EmailInCertEdit.IsDocHeader = false;
            this.EmailInCertEdit.IsExternalXMLAttr = false;
            this.EmailInCertEdit.LabelColor = System.Drawing.SystemColors.WindowText;
            this.EmailInCertEdit.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.EmailInCertEdit.LabelText = "Email";
            this.EmailInCertEdit.Location = new System.Drawing.Point(9, 40);
            this.EmailInCertEdit.MaxTextLength = 50;
            this.EmailInCertEdit.Name = "EmailInCertEdit";
            this.EmailInCertEdit.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.EmailInCertEdit.ReadOnly = false;
            this.EmailInCertEdit.Required = false;
            this.EmailInCertEdit.Size = new System.Drawing.Size(382, 37);
            this.EmailInCertEdit.TabIndex = 23;
            this.EmailInCertEdit.ToolTipText = null;
            this.EmailInCertEdit.TrimTextValue = false;
            this.EmailInCertEdit.XmlTagName = "CdEmail";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 190F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.labelStreet, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelHouse, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelBuilding, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelRoom, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.StreetEdit, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.HouseEdit, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.BuildingEdit, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.RoomEdit, 1, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(9, 96);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(661, 106);
            this.tableLayoutPanel1.TabIndex = 33;
            // 
            // labelStreet
            // 
            this.labelStreet.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelStreet.AutoSize = true;
            this.labelStreet.Enabled = false;
            this.labelStreet.Location = new System.Drawing.Point(11, 7);
            this.labelStreet.Name = "labelStreet";
            this.labelStreet.Size = new System.Drawing.Size(177, 13);
            this.labelStreet.TabIndex = 28;
            this.labelStreet.Text = "Улица (проспект, переулок и т.д.)";
            // 
            // labelHouse
            // 
            this.labelHouse.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelHouse.AutoSize = true;
            this.labelHouse.Enabled = false;
            this.labelHouse.Location = new System.Drawing.Point(72, 33);
            this.labelHouse.Name = "labelHouse";
            this.labelHouse.Size = new System.Drawing.Size(116, 13);
            this.labelHouse.TabIndex = 28;
            this.labelHouse.Text = "Дом (владение и т.п.)";
            // 
            // labelBuilding
            // 
            this.labelBuilding.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelBuilding.AutoSize = true;
            this.labelBuilding.Enabled = false;
            this.labelBuilding.Location = new System.Drawing.Point(60, 59);
            this.labelBuilding.Name = "labelBuilding";
            this.labelBuilding.Size = new System.Drawing.Size(128, 13);
            this.labelBuilding.TabIndex = 28;
            this.labelBuilding.Text = "Корпус (строение и т.п.)";
            // 
            // labelRoom
            // 
            this.labelRoom.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelRoom.AutoSize = true;
            this.labelRoom.Enabled = false;
            this.labelRoom.Location = new System.Drawing.Point(69, 85);
            this.labelRoom.Name = "labelRoom";
            this.labelRoom.Size = new System.Drawing.Size(119, 13);
            this.labelRoom.TabIndex = 28;
            this.labelRoom.Text = "Квартира (офис и т.п.)";
            // 
            // StreetEdit
            // 
            this.StreetEdit.BackColor = System.Drawing.Color.AntiqueWhite;
            this.StreetEdit.CheckPattern = null;
            this.StreetEdit.DefaultProperty = null;
            this.StreetEdit.Description = null;
            this.StreetEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StreetEdit.DontCheckEmpty = false;
            this.StreetEdit.Enabled = false;
            this.StreetEdit.ExternalXMLField = null;
            this.StreetEdit.ExternalXMLWriteEmpty = false;
            this.StreetEdit.ForeColor = System.Drawing.Color.Black;
            this.StreetEdit.form = null;
            this.StreetEdit.IsDocHeader = false;
            this.StreetEdit.IsExternalXMLAttr = false;
            this.StreetEdit.Location = new System.Drawing.Point(195, 4);
            this.StreetEdit.MaxLength = 128;
            this.StreetEdit.Name = "StreetEdit";
            this.StreetEdit.Required = false;
            this.StreetEdit.Size = new System.Drawing.Size(462, 20);
            this.StreetEdit.TabIndex = 34;
            this.StreetEdit.ToolTipText = null;
            this.StreetEdit.TrimTextValue = false;
            this.StreetEdit.XmlTagName = "courierTextBox1_";
            // 
            // HouseEdit
            // 
            this.HouseEdit.BackColor = System.Drawing.Color.AntiqueWhite;
            this.HouseEdit.CheckPattern = null;
            this.HouseEdit.DefaultProperty = null;
            this.HouseEdit.Description = null;
            this.HouseEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HouseEdit.DontCheckEmpty = false;
            this.HouseEdit.Enabled = false;
            this.HouseEdit.ExternalXMLField = null;
            this.HouseEdit.ExternalXMLWriteEmpty = false;
            this.HouseEdit.ForeColor = System.Drawing.Color.Black;
            this.HouseEdit.form = null;
            this.HouseEdit.IsDocHeader = false;
            this.HouseEdit.IsExternalXMLAttr = false;
            this.HouseEdit.Location = new System.Drawing.Point(195, 30);
            this.HouseEdit.MaxLength = 128;
            this.HouseEdit.Name = "HouseEdit";
            this.HouseEdit.Required = false;
            this.HouseEdit.Size = new System.Drawing.Size(462, 20);
            this.HouseEdit.TabIndex = 34;
            this.HouseEdit.ToolTipText = null;
            this.HouseEdit.TrimTextValue = false;
            this.HouseEdit.XmlTagName = "courierTextBox1_";
            // 
            // BuildingEdit
            // 
            this.BuildingEdit.BackColor = System.Drawing.Color.AntiqueWhite;
            this.BuildingEdit.CheckPattern = null;
            this.BuildingEdit.DefaultProperty = null;
            this.BuildingEdit.Description = null;
            this.BuildingEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BuildingEdit.DontCheckEmpty = false;
            this.BuildingEdit.Enabled = false;
            this.BuildingEdit.ExternalXMLField = null;
            this.BuildingEdit.ExternalXMLWriteEmpty = false;
            this.BuildingEdit.ForeColor = System.Drawing.Color.Black;
            this.BuildingEdit.form = null;
            this.BuildingEdit.IsDocHeader = false;
            this.BuildingEdit.IsExternalXMLAttr = false;
            this.BuildingEdit.Location = new System.Drawing.Point(195, 56);
            this.BuildingEdit.MaxLength = 128;
            this.BuildingEdit.Name = "BuildingEdit";
            this.BuildingEdit.Required = false;
            this.BuildingEdit.Size = new System.Drawing.Size(462, 20);
            this.BuildingEdit.TabIndex = 34;
            this.BuildingEdit.ToolTipText = null;
            this.BuildingEdit.TrimTextValue = false;
            this.BuildingEdit.XmlTagName = "courierTextBox1_";
            // 
            // RoomEdit
            // 
            this.RoomEdit.BackColor = System.Drawing.Color.AntiqueWhite;
            this.RoomEdit.CheckPattern = null;
            this.RoomEdit.DefaultProperty = null;
            this.RoomEdit.Description = null;
            this.RoomEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RoomEdit.DontCheckEmpty = false;
            this.RoomEdit.Enabled = false;
            this.RoomEdit.ExternalXMLField = null;
            this.RoomEdit.ExternalXMLWriteEmpty = false;
            this.RoomEdit.ForeColor = System.Drawing.Color.Black;
            this.RoomEdit.form = null;
            this.RoomEdit.IsDocHeader = false;
            this.RoomEdit.IsExternalXMLAttr = false;
            this.RoomEdit.Location = new System.Drawing.Point(195, 82);
            this.RoomEdit.MaxLength = 128;
            this.RoomEdit.Name = "RoomEdit";
            this.RoomEdit.Required = false;
            this.RoomEdit.Size = new System.Drawing.Size(462, 20);
            this.RoomEdit.TabIndex = 34;
            this.RoomEdit.ToolTipText = null;
            this.RoomEdit.TrimTextValue = false;
            this.RoomEdit.XmlTagName = "courierTextBox1_";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.LightSalmon;
            this.label2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label2.Location = new System.Drawing.Point(3, 205);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(1045, 39);
            this.label2.TabIndex = 26;
            this.label2.Text = resources.GetString("label2.Text");
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.CdPhone);
            this.groupBox3.Controls.Add(this.CdFioField);
            this.groupBox3.Controls.Add(this.CdEmail);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Location = new System.Drawing.Point(3, 108);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(1051, 70);
            this.groupBox3.TabIndex = 27;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Контактные данные";
            // 
            // CdPhone
            // 
            this.CdPhone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CdPhone.CheckPattern = null;
            this.CdPhone.Description = null;
            this.CdPhone.DontCheckEmpty = false;
            this.CdPhone.ExternalXMLField = null;
            this.CdPhone.ExternalXMLWriteEmpty = false;
            this.CdPhone.form = null;
            this.CdPhone.IsDocHeader = false;
            this.CdPhone.IsExternalXMLAttr = false;
            this.CdPhone.LabelColor = System.Drawing.SystemColors.WindowText;
            this.CdPhone.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CdPhone.LabelText = "Тел.";
            this.CdPhone.Location = new System.Drawing.Point(866, 19);
            this.CdPhone.MaxTextLength = 50;
            this.CdPhone.Name = "CdPhone";
            this.CdPhone.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.CdPhone.ReadOnly = false;
            this.CdPhone.Required = true;
            this.CdPhone.Size = new System.Drawing.Size(176, 37);
            this.CdPhone.TabIndex = 24;
            this.CdPhone.ToolTipText = null;
            this.CdPhone.TrimTextValue = false;
            this.CdPhone.XmlTagName = "CdPhone";
            // 
            // CdFioField
            // 
            this.CdFioField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CdFioField.CheckPattern = null;
            this.CdFioField.Description = null;
            this.CdFioField.DontCheckEmpty = false;
            this.CdFioField.ExternalXMLField = null;
            this.CdFioField.ExternalXMLWriteEmpty = false;
            this.CdFioField.form = null;
            this.CdFioField.IsDocHeader = false;
            this.CdFioField.IsExternalXMLAttr = false;
            this.CdFioField.LabelColor = System.Drawing.SystemColors.WindowText;
            this.CdFioField.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CdFioField.LabelText = "ФИО";
            this.CdFioField.Location = new System.Drawing.Point(9, 19);
            this.CdFioField.MaxTextLength = 100;
            this.CdFioField.Name = "CdFioField";
            this.CdFioField.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.CdFioField.ReadOnly = false;
            this.CdFioField.Required = true;
            this.CdFioField.Size = new System.Drawing.Size(694, 37);
            this.CdFioField.TabIndex = 22;
            this.CdFioField.ToolTipText = null;
            this.CdFioField.TrimTextValue = false;
            this.CdFioField.XmlTagName = "fio";
            // 
            // CdEmail
            // 
            this.CdEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CdEmail.CheckPattern = "^[_A-Za-z0-9-]+(\\.[_A-Za-z0-9-]+)*@[A-Za-z0-9-]+(\\.[A-Za-z0-9-]+)*(\\.[A-Za-z]{2,5})$";
            this.CdEmail.Description = null;
            this.CdEmail.DontCheckEmpty = false;
            this.CdEmail.ExternalXMLField = null;
            this.CdEmail.ExternalXMLWriteEmpty = false;
            this.CdEmail.form = null;
            this.CdEmail.IsDocHeader = false;
            this.CdEmail.IsExternalXMLAttr = false;
            this.CdEmail.LabelColor = System.Drawing.SystemColors.WindowText;
            this.CdEmail.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CdEmail.LabelText = "Email";
            this.CdEmail.Location = new System.Drawing.Point(709, 19);
            this.CdEmail.MaxTextLength = 50;
            this.CdEmail.Name = "CdEmail";
            this.CdEmail.Orientation = Courier.NET.VisualComponents.CourierLabeledEdit.ControlsOrientation.Vertical;
            this.CdEmail.ReadOnly = false;
            this.CdEmail.Required = true;
            this.CdEmail.Size = new System.Drawing.Size(151, 37);
            this.CdEmail.TabIndex = 23;
            this.CdEmail.ToolTipText = null;
            this.CdEmail.TrimTextValue = false;
            this.CdEmail.XmlTagName = "CdEmail";
            // 
            // AgreementCheckBox
            // 
            this.AgreementCheckBox.BackColor = System.Drawing.Color.Beige;
            this.AgreementCheckBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.AgreementCheckBox.Location = new System.Drawing.Point(3, 433);
            this.AgreementCheckBox.Margin = new System.Windows.Forms.Padding(5);
            this.AgreementCheckBox.Name = "AgreementCheckBox";
            this.AgreementCheckBox.Padding = new System.Windows.Forms.Padding(5);
            this.AgreementCheckBox.Size = new System.Drawing.Size(1051, 45);
            this.AgreementCheckBox.TabIndex = 26;
            this.AgreementCheckBox.Text = "Прошу изготовить квалифицированный сертификат ключа проверки ЭП. Настоящим подтверждаю, что данные, указанные в запросе, полностью соответствуют подлинным документам и являются достоверными.";
            this.AgreementCheckBox.UseVisualStyleBackColor = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.certLabel);
            this.groupBox2.Controls.Add(this.chooseCert);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(3, 16);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(1051, 92);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Сертификат (текущий, подлежащий перевыпуску)";
            // 
            // certLabel
            // 
            this.certLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.certLabel.CheckPattern = null;
            this.certLabel.DefaultProperty = null;
            this.certLabel.Description = null;
            this.certLabel.DontCheckEmpty = false;
            this.certLabel.ExternalXMLField = null;
            this.certLabel.ExternalXMLWriteEmpty = false;
            this.certLabel.ForeColor = System.Drawing.Color.RoyalBlue;
            this.certLabel.form = null;
            this.certLabel.IsDocHeader = false;
            this.certLabel.IsExternalXMLAttr = false;
            this.certLabel.Location = new System.Drawing.Point(6, 12);
            this.certLabel.Name = "certLabel";
            this.certLabel.Required = false;
            this.certLabel.Size = new System.Drawing.Size(903, 77);
            this.certLabel.TabIndex = 15;
            this.certLabel.Text = "[Сертификат не выбран]";
            this.certLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.certLabel.ToolTipText = null;
            this.certLabel.TrimTextValue = false;
            this.certLabel.Visible = false;
            this.certLabel.XmlTagName = "courierLabel1_";
            // 
            // chooseCert
            // 
            this.chooseCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chooseCert.Location = new System.Drawing.Point(915, 25);
            this.chooseCert.Name = "chooseCert";
            this.chooseCert.Size = new System.Drawing.Size(130, 51);
            this.chooseCert.TabIndex = 14;
            this.chooseCert.Text = "Выбрать";
            this.chooseCert.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.chooseCert.UseVisualStyleBackColor = true;
            this.chooseCert.Click += new System.EventHandler(this.button1_Click);
            // 
            // CertRequestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1057, 732);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.courierGroupBox1);
            this.Controls.Add(this.panel2);
            this.GlassBottomPanel = this.panel2;
            this.IsGlassEnabled = true;
            this.MinimumSize = new System.Drawing.Size(770, 410);
            this.Name = "CertRequestForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Запрос нового сертификата в УЦ";
            this.panel2.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.courierGroupBox1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
