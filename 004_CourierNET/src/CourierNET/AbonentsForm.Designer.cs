namespace Courier.NET
{
    partial class AbonentsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbonentsForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.createAbonentButton = new System.Windows.Forms.ToolStripButton();
            this.editAbonentButton = new System.Windows.Forms.ToolStripButton();
            this.deleteAbonentButton = new System.Windows.Forms.ToolStripButton();
            this.undeleteAbonentButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.cloneBtn = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exclDeletedBtn = new System.Windows.Forms.ToolStripButton();
            this.AllTypesBtn = new System.Windows.Forms.ToolStripButton();
            this.AbnTypeTabs = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.SearchFwdLabel = new System.Windows.Forms.LinkLabel();
            this.SearchBackLabel = new System.Windows.Forms.LinkLabel();
            this.SearchTextBox = new System.Windows.Forms.TextBox();
            this.devModeMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.поляБДToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.полеExtInfoXmlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reportBtn = new System.Windows.Forms.ToolStripButton();
            this.abonentsListView = new Courier.NET.VisualComponents.RennefenListView();
            this.abnName = new System.Windows.Forms.ColumnHeader();
            this.abnCode = new System.Windows.Forms.ColumnHeader();
            this.extraHeader = new System.Windows.Forms.ColumnHeader();
            this.extra2Header = new System.Windows.Forms.ColumnHeader();
            this.subjIdHeader = new System.Windows.Forms.ColumnHeader();
            this.toolStrip1.SuspendLayout();
            this.AbnTypeTabs.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.devModeMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createAbonentButton,
            this.editAbonentButton,
            this.deleteAbonentButton,
            this.undeleteAbonentButton,
            this.toolStripSeparator1,
            this.cloneBtn,
            this.toolStripSeparator2,
            this.exclDeletedBtn,
            this.AllTypesBtn,
            this.reportBtn});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(757, 38);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // createAbonentButton
            // 
            this.createAbonentButton.Image = ((System.Drawing.Image)(resources.GetObject("createAbonentButton.Image")));
            this.createAbonentButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.createAbonentButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.createAbonentButton.Name = "createAbonentButton";
            this.createAbonentButton.Size = new System.Drawing.Size(54, 35);
            this.createAbonentButton.Text = "Создать";
            this.createAbonentButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.createAbonentButton.Click += new System.EventHandler(this.createAbonentButton_Click);
            // 
            // editAbonentButton
            // 
            this.editAbonentButton.Image = ((System.Drawing.Image)(resources.GetObject("editAbonentButton.Image")));
            this.editAbonentButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.editAbonentButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editAbonentButton.Name = "editAbonentButton";
            this.editAbonentButton.Size = new System.Drawing.Size(91, 35);
            this.editAbonentButton.Text = "Редактировать";
            this.editAbonentButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.editAbonentButton.Click += new System.EventHandler(this.editAbonentButton_Click);
            // 
            // deleteAbonentButton
            // 
            this.deleteAbonentButton.Enabled = false;
            this.deleteAbonentButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteAbonentButton.Image")));
            this.deleteAbonentButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.deleteAbonentButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deleteAbonentButton.Name = "deleteAbonentButton";
            this.deleteAbonentButton.Size = new System.Drawing.Size(55, 35);
            this.deleteAbonentButton.Text = "Удалить";
            this.deleteAbonentButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.deleteAbonentButton.Click += new System.EventHandler(this.deleteAbonentButton_Click);
            // 
            // undeleteAbonentButton
            // 
            this.undeleteAbonentButton.Enabled = false;
            this.undeleteAbonentButton.Image = ((System.Drawing.Image)(resources.GetObject("undeleteAbonentButton.Image")));
            this.undeleteAbonentButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.undeleteAbonentButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.undeleteAbonentButton.Name = "undeleteAbonentButton";
            this.undeleteAbonentButton.Size = new System.Drawing.Size(86, 35);
            this.undeleteAbonentButton.Text = "Восстановить";
            this.undeleteAbonentButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.undeleteAbonentButton.Click += new System.EventHandler(this.undeleteAbonentButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 38);
            // 
            // cloneBtn
            // 
            this.cloneBtn.Enabled = false;
            this.cloneBtn.Image = ((System.Drawing.Image)(resources.GetObject("cloneBtn.Image")));
            this.cloneBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cloneBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cloneBtn.Name = "cloneBtn";
            this.cloneBtn.Size = new System.Drawing.Size(83, 35);
            this.cloneBtn.Text = "Клонировать";
            this.cloneBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.cloneBtn.ToolTipText = "Клонировать как Представляемое Лицо";
            this.cloneBtn.Click += new System.EventHandler(this.cloneBtn_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 38);
            // 
            // exclDeletedBtn
            // 
            this.exclDeletedBtn.Image = ((System.Drawing.Image)(resources.GetObject("exclDeletedBtn.Image")));
            this.exclDeletedBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.exclDeletedBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.exclDeletedBtn.Name = "exclDeletedBtn";
            this.exclDeletedBtn.Size = new System.Drawing.Size(128, 35);
            this.exclDeletedBtn.Text = "Включая неактивных";
            this.exclDeletedBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.exclDeletedBtn.CheckedChanged += new System.EventHandler(this.exclDeletedBtn_CheckedChanged);
            this.exclDeletedBtn.Click += new System.EventHandler(this.exclDeletedBtn_Click);
            // 
            // AllTypesBtn
            // 
            this.AllTypesBtn.Image = ((System.Drawing.Image)(resources.GetObject("AllTypesBtn.Image")));
            this.AllTypesBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.AllTypesBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AllTypesBtn.Name = "AllTypesBtn";
            this.AllTypesBtn.Size = new System.Drawing.Size(121, 35);
            this.AllTypesBtn.Text = "Включая другие д/о";
            this.AllTypesBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.AllTypesBtn.ToolTipText = "Вывести абонентов тех типов, которые непосредственно не относятся к текущей учетной записи - например, Росстат для НП";
            this.AllTypesBtn.Click += new System.EventHandler(this.AllTypesBtn_Click);
            // 
            // AbnTypeTabs
            // 
            this.AbnTypeTabs.Controls.Add(this.tabPage1);
            this.AbnTypeTabs.Dock = System.Windows.Forms.DockStyle.Top;
            this.AbnTypeTabs.Location = new System.Drawing.Point(0, 0);
            this.AbnTypeTabs.Name = "AbnTypeTabs";
            this.AbnTypeTabs.SelectedIndex = 0;
            this.AbnTypeTabs.Size = new System.Drawing.Size(757, 27);
            this.AbnTypeTabs.TabIndex = 3;
            this.AbnTypeTabs.SelectedIndexChanged += new System.EventHandler(this.AbnTypeTabs_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(749, 1);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Все";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.AbnTypeTabs);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 87);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(757, 27);
            this.panel1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.Color.Maroon;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(757, 22);
            this.label1.TabIndex = 5;
            this.label1.Text = "Если Вы хотите просмотреть, создать или отредактировать абонента, не относящегося к текущему документообороту, нажмите кнопку \"Включая другие д/о\"";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 506);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(757, 22);
            this.panel2.TabIndex = 6;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.SearchFwdLabel);
            this.groupBox1.Controls.Add(this.SearchBackLabel);
            this.groupBox1.Controls.Add(this.SearchTextBox);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 38);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(757, 49);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Быстрый поиск";
            // 
            // SearchFwdLabel
            // 
            this.SearchFwdLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SearchFwdLabel.AutoSize = true;
            this.SearchFwdLabel.Location = new System.Drawing.Point(726, 21);
            this.SearchFwdLabel.Name = "SearchFwdLabel";
            this.SearchFwdLabel.Size = new System.Drawing.Size(19, 13);
            this.SearchFwdLabel.TabIndex = 2;
            this.SearchFwdLabel.TabStop = true;
            this.SearchFwdLabel.Text = ">>";
            this.SearchFwdLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SearchFwdLabel_LinkClicked);
            // 
            // SearchBackLabel
            // 
            this.SearchBackLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SearchBackLabel.AutoSize = true;
            this.SearchBackLabel.Location = new System.Drawing.Point(701, 21);
            this.SearchBackLabel.Name = "SearchBackLabel";
            this.SearchBackLabel.Size = new System.Drawing.Size(19, 13);
            this.SearchBackLabel.TabIndex = 1;
            this.SearchBackLabel.TabStop = true;
            this.SearchBackLabel.Text = "<<";
            this.SearchBackLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SearchBackLabel_LinkClicked);
            // 
            // SearchTextBox
            // 
            this.SearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SearchTextBox.Location = new System.Drawing.Point(9, 18);
            this.SearchTextBox.Name = "SearchTextBox";
            this.SearchTextBox.Size = new System.Drawing.Size(686, 20);
            this.SearchTextBox.TabIndex = 0;
            // 
            // devModeMenuStrip
            // 
            this.devModeMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.поляБДToolStripMenuItem,
            this.полеExtInfoXmlToolStripMenuItem});
            this.devModeMenuStrip.Name = "devModeMenuStrip";
            this.devModeMenuStrip.Size = new System.Drawing.Size(216, 48);
            // 
            // поляБДToolStripMenuItem
            // 
            this.поляБДToolStripMenuItem.Name = "поляБДToolStripMenuItem";
            this.поляБДToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.поляБДToolStripMenuItem.Text = "Показать поля БД";
            this.поляБДToolStripMenuItem.Click += new System.EventHandler(this.поляБДToolStripMenuItem_Click);
            // 
            // полеExtInfoXmlToolStripMenuItem
            // 
            this.полеExtInfoXmlToolStripMenuItem.Name = "полеExtInfoXmlToolStripMenuItem";
            this.полеExtInfoXmlToolStripMenuItem.Size = new System.Drawing.Size(215, 22);
            this.полеExtInfoXmlToolStripMenuItem.Text = "Показать поле ExtInfoXml";
            this.полеExtInfoXmlToolStripMenuItem.Click += new System.EventHandler(this.полеExtInfoXmlToolStripMenuItem_Click);
            // 
            // reportBtn
            // 
            this.reportBtn.Image = ((System.Drawing.Image)(resources.GetObject("reportBtn.Image")));
            this.reportBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.reportBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.reportBtn.Name = "reportBtn";
            this.reportBtn.Size = new System.Drawing.Size(43, 35);
            this.reportBtn.Text = "Экспорт";
            this.reportBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.reportBtn.Click += new System.EventHandler(this.reportBtn_Click);
            // 
            // abonentsListView
            // 
            this.abonentsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.abnName,
            this.abnCode,
            this.extraHeader,
            this.extra2Header,
            this.subjIdHeader});
            this.abonentsListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.abonentsListView.EvenBackColor = System.Drawing.Color.Gainsboro;
            this.abonentsListView.FullRowSelect = true;
            this.abonentsListView.HideSelection = false;
            this.abonentsListView.Location = new System.Drawing.Point(0, 114);
            this.abonentsListView.MultiSelect = false;
            this.abonentsListView.Name = "abonentsListView";
            this.abonentsListView.OddBackColor = System.Drawing.Color.White;
            this.abonentsListView.OwnerDraw = true;
            this.abonentsListView.SelectedItemColor1 = System.Drawing.Color.Gold;
            this.abonentsListView.SelectedItemColor2 = System.Drawing.Color.Yellow;
            this.abonentsListView.Size = new System.Drawing.Size(757, 392);
            this.abonentsListView.TabIndex = 1;
            this.abonentsListView.UseCompatibleStateImageBehavior = false;
            this.abonentsListView.View = System.Windows.Forms.View.Details;
            this.abonentsListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.abonentsListView_ColumnClick);
            this.abonentsListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.abonentsListView_ItemSelectionChanged);
            this.abonentsListView.SelectedIndexChanged += new System.EventHandler(this.abonentsListView_SelectedIndexChanged);
            this.abonentsListView.DoubleClick += new System.EventHandler(this.abonentsListView_DoubleClick);
            // 
            // abnName
            // 
            this.abnName.Text = "Название";
            this.abnName.Width = 200;
            // 
            // abnCode
            // 
            this.abnCode.Text = "ИНН/Код НО";
            this.abnCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.abnCode.Width = 100;
            // 
            // extraHeader
            // 
            this.extraHeader.Text = "Email";
            this.extraHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.extraHeader.Width = 100;
            // 
            // extra2Header
            // 
            this.extra2Header.Text = "Дополнительно";
            this.extra2Header.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.extra2Header.Width = 100;
            // 
            // subjIdHeader
            // 
            this.subjIdHeader.Text = "Идентификатор субъекта";
            this.subjIdHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.subjIdHeader.Width = 150;
            // 
            // AbonentsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(757, 528);
            this.Controls.Add(this.abonentsListView);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "AbonentsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Список абонентов";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.AbnTypeTabs.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.devModeMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton createAbonentButton;
        private System.Windows.Forms.ToolStripButton editAbonentButton;
        private System.Windows.Forms.ToolStripButton deleteAbonentButton;
        private Courier.NET.VisualComponents.RennefenListView abonentsListView;
        private System.Windows.Forms.ColumnHeader abnName;
        private System.Windows.Forms.ColumnHeader abnCode;
        private System.Windows.Forms.ColumnHeader extra2Header;
        private System.Windows.Forms.TabControl AbnTypeTabs;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ColumnHeader extraHeader;
        private System.Windows.Forms.ColumnHeader subjIdHeader;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton exclDeletedBtn;
        private System.Windows.Forms.ToolStripButton undeleteAbonentButton;
        private System.Windows.Forms.ToolStripButton cloneBtn;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton AllTypesBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.LinkLabel SearchFwdLabel;
        private System.Windows.Forms.LinkLabel SearchBackLabel;
        private System.Windows.Forms.TextBox SearchTextBox;
        private System.Windows.Forms.ContextMenuStrip devModeMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem поляБДToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem полеExtInfoXmlToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton reportBtn;
    }
}
