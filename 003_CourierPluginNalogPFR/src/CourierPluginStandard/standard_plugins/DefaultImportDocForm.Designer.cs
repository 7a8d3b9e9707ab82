namespace Courier.NET.standard_plugins {
    partial class DefaultImportDocForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.FileInfoPanel = new System.Windows.Forms.GroupBox();
            this.AutoRcptInfoLabel = new System.Windows.Forms.Label();
            this.EditFileNameBtn = new System.Windows.Forms.Button();
            this.FileNameBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SubjectBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.RcptBox = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.MsgTextBox = new System.Windows.Forms.TextBox();
            this.flkResultLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkWithTesterLink = new System.Windows.Forms.LinkLabel();
            this.previewDocLabel = new System.Windows.Forms.LinkLabel();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.OKBtn = new System.Windows.Forms.Button();
            this.CheckComplectBox = new System.Windows.Forms.CheckBox();
            this.FileInfoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // FileInfoPanel
            // 
            this.FileInfoPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.FileInfoPanel.Controls.Add(this.CheckComplectBox);
            this.FileInfoPanel.Controls.Add(this.AutoRcptInfoLabel);
            this.FileInfoPanel.Controls.Add(this.EditFileNameBtn);
            this.FileInfoPanel.Controls.Add(this.FileNameBox);
            this.FileInfoPanel.Controls.Add(this.label4);
            this.FileInfoPanel.Controls.Add(this.pictureBox1);
            this.FileInfoPanel.Controls.Add(this.label3);
            this.FileInfoPanel.Controls.Add(this.SubjectBox);
            this.FileInfoPanel.Controls.Add(this.label1);
            this.FileInfoPanel.Controls.Add(this.RcptBox);
            this.FileInfoPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.FileInfoPanel.Location = new System.Drawing.Point(0, 0);
            this.FileInfoPanel.Name = "FileInfoPanel";
            this.FileInfoPanel.Size = new System.Drawing.Size(574, 156);
            this.FileInfoPanel.TabIndex = 11;
            this.FileInfoPanel.TabStop = false;
            this.FileInfoPanel.Text = "Файл:";
            // 
            // AutoRcptInfoLabel
            // 
            this.AutoRcptInfoLabel.AutoSize = true;
            this.AutoRcptInfoLabel.BackColor = System.Drawing.Color.Transparent;
            this.AutoRcptInfoLabel.ForeColor = System.Drawing.Color.DeepSkyBlue;
            this.AutoRcptInfoLabel.Location = new System.Drawing.Point(152, 58);
            this.AutoRcptInfoLabel.Name = "AutoRcptInfoLabel";
            this.AutoRcptInfoLabel.Size = new System.Drawing.Size(194, 13);
            this.AutoRcptInfoLabel.TabIndex = 17;
            this.AutoRcptInfoLabel.Text = "* Получатель выбран автоматически";
            this.AutoRcptInfoLabel.Visible = false;
            this.AutoRcptInfoLabel.Click += new System.EventHandler(this.AutoRcptInfoLabel_Click);
            // 
            // EditFileNameBtn
            // 
            this.EditFileNameBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.EditFileNameBtn.Enabled = false;
            this.EditFileNameBtn.Location = new System.Drawing.Point(538, 101);
            this.EditFileNameBtn.Name = "EditFileNameBtn";
            this.EditFileNameBtn.Size = new System.Drawing.Size(24, 23);
            this.EditFileNameBtn.TabIndex = 3;
            this.EditFileNameBtn.UseVisualStyleBackColor = true;
            this.EditFileNameBtn.Click += new System.EventHandler(this.EditFileNameBtn_Click);
            // 
            // FileNameBox
            // 
            this.FileNameBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.FileNameBox.BackColor = System.Drawing.Color.LightGray;
            this.FileNameBox.Location = new System.Drawing.Point(155, 103);
            this.FileNameBox.Name = "FileNameBox";
            this.FileNameBox.ReadOnly = true;
            this.FileNameBox.Size = new System.Drawing.Size(377, 20);
            this.FileNameBox.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Location = new System.Drawing.Point(84, 106);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Внутр. имя:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Location = new System.Drawing.Point(6, 34);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Location = new System.Drawing.Point(80, 37);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(69, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "Получатель:";
            // 
            // SubjectBox
            // 
            this.SubjectBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.SubjectBox.Location = new System.Drawing.Point(155, 77);
            this.SubjectBox.Name = "SubjectBox";
            this.SubjectBox.Size = new System.Drawing.Size(407, 20);
            this.SubjectBox.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(89, 80);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Описание:";
            // 
            // RcptBox
            // 
            this.RcptBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.RcptBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.RcptBox.FormattingEnabled = true;
            this.RcptBox.Location = new System.Drawing.Point(155, 34);
            this.RcptBox.Name = "RcptBox";
            this.RcptBox.Size = new System.Drawing.Size(407, 21);
            this.RcptBox.TabIndex = 0;
            this.RcptBox.SelectedIndexChanged += new System.EventHandler(this.RcptBox_SelectedIndexChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.MsgTextBox);
            this.groupBox2.Controls.Add(this.flkResultLabel);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 156);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(574, 165);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Текстовое содержание (первые 4кб)";
            // 
            // MsgTextBox
            // 
            this.MsgTextBox.BackColor = System.Drawing.Color.WhiteSmoke;
            this.MsgTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MsgTextBox.Location = new System.Drawing.Point(3, 33);
            this.MsgTextBox.Multiline = true;
            this.MsgTextBox.Name = "MsgTextBox";
            this.MsgTextBox.ReadOnly = true;
            this.MsgTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.MsgTextBox.Size = new System.Drawing.Size(568, 129);
            this.MsgTextBox.TabIndex = 0;
            this.MsgTextBox.WordWrap = false;
            // 
            // flkResultLabel
            // 
            this.flkResultLabel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.flkResultLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.flkResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.flkResultLabel.Location = new System.Drawing.Point(3, 16);
            this.flkResultLabel.Name = "flkResultLabel";
            this.flkResultLabel.Size = new System.Drawing.Size(568, 17);
            this.flkResultLabel.TabIndex = 1;
            this.flkResultLabel.Text = "Результаты ФЛК";
            this.flkResultLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.flkResultLabel.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.checkWithTesterLink);
            this.panel1.Controls.Add(this.previewDocLabel);
            this.panel1.Controls.Add(this.CancelBtn);
            this.panel1.Controls.Add(this.OKBtn);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 321);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(574, 33);
            this.panel1.TabIndex = 13;
            // 
            // checkWithTesterLink
            // 
            this.checkWithTesterLink.AutoSize = true;
            this.checkWithTesterLink.BackColor = System.Drawing.Color.Transparent;
            this.checkWithTesterLink.Location = new System.Drawing.Point(173, 11);
            this.checkWithTesterLink.Name = "checkWithTesterLink";
            this.checkWithTesterLink.Size = new System.Drawing.Size(161, 13);
            this.checkWithTesterLink.TabIndex = 3;
            this.checkWithTesterLink.TabStop = true;
            this.checkWithTesterLink.Text = "Проверить программой Tester";
            this.checkWithTesterLink.Visible = false;
            this.checkWithTesterLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.checkWithTesterLink_LinkClicked);
            // 
            // previewDocLabel
            // 
            this.previewDocLabel.AutoSize = true;
            this.previewDocLabel.BackColor = System.Drawing.Color.Transparent;
            this.previewDocLabel.Location = new System.Drawing.Point(12, 11);
            this.previewDocLabel.Name = "previewDocLabel";
            this.previewDocLabel.Size = new System.Drawing.Size(155, 13);
            this.previewDocLabel.TabIndex = 0;
            this.previewDocLabel.TabStop = true;
            this.previewDocLabel.Text = "Посмотреть печатную форму";
            this.previewDocLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.BackColor = System.Drawing.Color.Transparent;
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(487, 6);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 2;
            this.CancelBtn.Text = "Отмена";
            this.CancelBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.CancelBtn.UseVisualStyleBackColor = false;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // OKBtn
            // 
            this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.OKBtn.BackColor = System.Drawing.Color.Transparent;
            this.OKBtn.Location = new System.Drawing.Point(406, 6);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new System.Drawing.Size(75, 23);
            this.OKBtn.TabIndex = 1;
            this.OKBtn.Text = "OK";
            this.OKBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.OKBtn.UseVisualStyleBackColor = false;
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // CheckComplectBox
            // 
            this.CheckComplectBox.AutoSize = true;
            this.CheckComplectBox.Checked = true;
            this.CheckComplectBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CheckComplectBox.Location = new System.Drawing.Point(155, 133);
            this.CheckComplectBox.Name = "CheckComplectBox";
            this.CheckComplectBox.Size = new System.Drawing.Size(243, 17);
            this.CheckComplectBox.TabIndex = 18;
            this.CheckComplectBox.Text = "Проверять комплектность (доп. проверки)";
            this.CheckComplectBox.UseVisualStyleBackColor = true;
            this.CheckComplectBox.Visible = false;
            // 
            // DefaultImportDocForm
            // 
            this.AcceptButton = this.OKBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(574, 354);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.FileInfoPanel);
            this.Controls.Add(this.panel1);
            this.Name = "DefaultImportDocForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Импорт документа";
            this.FileInfoPanel.ResumeLayout(false);
            this.FileInfoPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.TextBox FileNameBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.TextBox SubjectBox;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.ComboBox RcptBox;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.TextBox MsgTextBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Button OKBtn;
        public System.Windows.Forms.GroupBox FileInfoPanel;
        public System.Windows.Forms.Button EditFileNameBtn;
        public System.Windows.Forms.LinkLabel previewDocLabel;
        public System.Windows.Forms.LinkLabel checkWithTesterLink;
        public System.Windows.Forms.Label flkResultLabel;
        public System.Windows.Forms.Label AutoRcptInfoLabel;
        public System.Windows.Forms.CheckBox CheckComplectBox;
    }
}
