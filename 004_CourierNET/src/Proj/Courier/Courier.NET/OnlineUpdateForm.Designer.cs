namespace Courier.NET
{
    partial class OnlineUpdateForm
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
            this.components = new System.ComponentModel.Container();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.speedLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.timeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.totalTimeLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.updatesListView = new Courier.NET.VisualComponents.RennefenListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.statusIconList = new System.Windows.Forms.ImageList(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.totalFilesLabel = new WindowsFormsAero.ThemeText.ThemedLabel();
            this.fileLabel = new WindowsFormsAero.ThemeText.ThemedLabel();
            this.totalDownloadLabel = new WindowsFormsAero.ThemeText.ThemedLabel();
            this.downloadFileLabel = new WindowsFormsAero.ThemeText.ThemedLabel();
            this.downloadBar = new System.Windows.Forms.ProgressBar();
            this.totalDownloadBar = new MelveLin.w7.Windows7ProgressBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.installUpdatesBtn = new System.Windows.Forms.Button();
            this.checkFilesButton = new System.Windows.Forms.Button();
            this.loadUpdatesBtn = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.updateLinkLabel = new System.Windows.Forms.LinkLabel();
            this.checkListView = new Courier.NET.VisualComponents.RennefenListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.panel3 = new System.Windows.Forms.Panel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.statusStrip1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.speedLabel,
            this.timeLabel,
            this.totalTimeLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 309);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(684, 24);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // speedLabel
            // 
            this.speedLabel.BackColor = System.Drawing.Color.Transparent;
            this.speedLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.speedLabel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Size = new System.Drawing.Size(112, 19);
            this.speedLabel.Text = "Скорость закачки:";
            // 
            // timeLabel
            // 
            this.timeLabel.BackColor = System.Drawing.Color.Transparent;
            this.timeLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.timeLabel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new System.Drawing.Size(95, 19);
            this.timeLabel.Text = "Время закачки:";
            // 
            // totalTimeLabel
            // 
            this.totalTimeLabel.BackColor = System.Drawing.Color.Transparent;
            this.totalTimeLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.totalTimeLabel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.totalTimeLabel.Name = "totalTimeLabel";
            this.totalTimeLabel.Size = new System.Drawing.Size(462, 19);
            this.totalTimeLabel.Spring = true;
            this.totalTimeLabel.Text = "Осталось примерно:";
            // 
            // updatesListView
            // 
            this.updatesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8});
            this.updatesListView.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.updatesListView.EvenBackColor = System.Drawing.Color.Gainsboro;
            this.updatesListView.FullRowSelect = true;
            this.updatesListView.Location = new System.Drawing.Point(0, 199);
            this.updatesListView.Name = "updatesListView";
            this.updatesListView.OddBackColor = System.Drawing.Color.White;
            this.updatesListView.OwnerDraw = true;
            this.updatesListView.SelectedItemColor1 = System.Drawing.Color.Gold;
            this.updatesListView.SelectedItemColor2 = System.Drawing.Color.Yellow;
            this.updatesListView.Size = new System.Drawing.Size(684, 110);
            this.updatesListView.SmallImageList = this.statusIconList;
            this.updatesListView.TabIndex = 3;
            this.updatesListView.UseCompatibleStateImageBehavior = false;
            this.updatesListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Версия";
            this.columnHeader4.Width = 72;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Дата";
            this.columnHeader5.Width = 88;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Имя файла";
            this.columnHeader6.Width = 176;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Размер";
            this.columnHeader7.Width = 92;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Описание";
            this.columnHeader8.Width = 229;
            // 
            // statusIconList
            // 
            this.statusIconList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.statusIconList.ImageSize = new System.Drawing.Size(16, 16);
            this.statusIconList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel2
            // 
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel2.Controls.Add(this.totalFilesLabel);
            this.panel2.Controls.Add(this.fileLabel);
            this.panel2.Controls.Add(this.totalDownloadLabel);
            this.panel2.Controls.Add(this.downloadFileLabel);
            this.panel2.Controls.Add(this.downloadBar);
            this.panel2.Controls.Add(this.totalDownloadBar);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 333);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(684, 115);
            this.panel2.TabIndex = 2;
            // 
            // totalFilesLabel
            // 
            this.totalFilesLabel.BackColor = System.Drawing.Color.Transparent;
            this.totalFilesLabel.GlowSize = 5;
            this.totalFilesLabel.Location = new System.Drawing.Point(90, 56);
            this.totalFilesLabel.Name = "totalFilesLabel";
            this.totalFilesLabel.Size = new System.Drawing.Size(582, 21);
            this.totalFilesLabel.TabIndex = 5;
            this.totalFilesLabel.Text = "0";
            this.totalFilesLabel.TextAlignVertical = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
            // 
            // fileLabel
            // 
            this.fileLabel.BackColor = System.Drawing.Color.Transparent;
            this.fileLabel.GlowSize = 5;
            this.fileLabel.Location = new System.Drawing.Point(50, 6);
            this.fileLabel.Name = "fileLabel";
            this.fileLabel.Size = new System.Drawing.Size(622, 21);
            this.fileLabel.TabIndex = 4;
            this.fileLabel.Text = "...";
            this.fileLabel.TextAlignVertical = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
            // 
            // totalDownloadLabel
            // 
            this.totalDownloadLabel.BackColor = System.Drawing.Color.Transparent;
            this.totalDownloadLabel.GlowSize = 5;
            this.totalDownloadLabel.Location = new System.Drawing.Point(3, 56);
            this.totalDownloadLabel.Name = "totalDownloadLabel";
            this.totalDownloadLabel.Size = new System.Drawing.Size(89, 21);
            this.totalDownloadLabel.TabIndex = 3;
            this.totalDownloadLabel.Text = "  Всего файлов:";
            this.totalDownloadLabel.TextAlignVertical = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
            // 
            // downloadFileLabel
            // 
            this.downloadFileLabel.BackColor = System.Drawing.Color.Transparent;
            this.downloadFileLabel.GlowSize = 5;
            this.downloadFileLabel.Location = new System.Drawing.Point(3, 6);
            this.downloadFileLabel.Name = "downloadFileLabel";
            this.downloadFileLabel.Size = new System.Drawing.Size(49, 21);
            this.downloadFileLabel.TabIndex = 2;
            this.downloadFileLabel.Text = "  Файл:";
            this.downloadFileLabel.TextAlignVertical = System.Windows.Forms.VisualStyles.VerticalAlignment.Center;
            // 
            // downloadBar
            // 
            this.downloadBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.downloadBar.Location = new System.Drawing.Point(3, 30);
            this.downloadBar.Name = "downloadBar";
            this.downloadBar.Size = new System.Drawing.Size(678, 23);
            this.downloadBar.TabIndex = 1;
            // 
            // totalDownloadBar
            // 
            this.totalDownloadBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.totalDownloadBar.ContainerControl = this;
            this.totalDownloadBar.Location = new System.Drawing.Point(3, 80);
            this.totalDownloadBar.Name = "totalDownloadBar";
            this.totalDownloadBar.Size = new System.Drawing.Size(678, 23);
            this.totalDownloadBar.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Controls.Add(this.installUpdatesBtn);
            this.panel1.Controls.Add(this.checkFilesButton);
            this.panel1.Controls.Add(this.loadUpdatesBtn);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(684, 80);
            this.panel1.TabIndex = 1;
            // 
            // installUpdatesBtn
            // 
            this.installUpdatesBtn.Location = new System.Drawing.Point(265, 23);
            this.installUpdatesBtn.Name = "installUpdatesBtn";
            this.installUpdatesBtn.Size = new System.Drawing.Size(183, 44);
            this.installUpdatesBtn.TabIndex = 2;
            this.installUpdatesBtn.Text = "Установить обновления";
            this.installUpdatesBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.installUpdatesBtn.UseVisualStyleBackColor = true;
            this.installUpdatesBtn.Click += new System.EventHandler(this.installUpdatesBtn_Click);
            // 
            // checkFilesButton
            // 
            this.checkFilesButton.Location = new System.Drawing.Point(454, 23);
            this.checkFilesButton.Name = "checkFilesButton";
            this.checkFilesButton.Size = new System.Drawing.Size(183, 44);
            this.checkFilesButton.TabIndex = 2;
            this.checkFilesButton.Text = "Сверить версии файлов";
            this.checkFilesButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkFilesButton.UseVisualStyleBackColor = true;
            this.checkFilesButton.Click += new System.EventHandler(this.checkFilesButton_Click);
            // 
            // loadUpdatesBtn
            // 
            this.loadUpdatesBtn.Location = new System.Drawing.Point(80, 23);
            this.loadUpdatesBtn.Name = "loadUpdatesBtn";
            this.loadUpdatesBtn.Size = new System.Drawing.Size(179, 44);
            this.loadUpdatesBtn.TabIndex = 1;
            this.loadUpdatesBtn.Text = "Загрузить обновления";
            this.loadUpdatesBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.loadUpdatesBtn.UseVisualStyleBackColor = true;
            this.loadUpdatesBtn.Click += new System.EventHandler(this.loadUpdates_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Location = new System.Drawing.Point(10, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // updateLinkLabel
            // 
            this.updateLinkLabel.AutoSize = true;
            this.updateLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.updateLinkLabel.Location = new System.Drawing.Point(12, 3);
            this.updateLinkLabel.Name = "updateLinkLabel";
            this.updateLinkLabel.Size = new System.Drawing.Size(121, 13);
            this.updateLinkLabel.TabIndex = 3;
            this.updateLinkLabel.TabStop = true;
            this.updateLinkLabel.Text = "Страница обновления:";
            this.updateLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.updateLinkLabel_LinkClicked);
            // 
            // checkListView
            // 
            this.checkListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.checkListView.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkListView.EvenBackColor = System.Drawing.Color.Gainsboro;
            this.checkListView.Location = new System.Drawing.Point(0, 119);
            this.checkListView.Name = "checkListView";
            this.checkListView.OddBackColor = System.Drawing.Color.White;
            this.checkListView.OwnerDraw = true;
            this.checkListView.SelectedItemColor1 = System.Drawing.Color.Gold;
            this.checkListView.SelectedItemColor2 = System.Drawing.Color.Yellow;
            this.checkListView.Size = new System.Drawing.Size(684, 86);
            this.checkListView.TabIndex = 4;
            this.checkListView.UseCompatibleStateImageBehavior = false;
            this.checkListView.View = System.Windows.Forms.View.Details;
            this.checkListView.Visible = false;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Наименование";
            this.columnHeader1.Width = 191;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Проблема";
            this.columnHeader2.Width = 422;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.updateLinkLabel);
            this.panel3.Controls.Add(this.linkLabel1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 80);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(684, 39);
            this.panel3.TabIndex = 5;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkLabel1.Location = new System.Drawing.Point(12, 23);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(493, 13);
            this.linkLabel1.TabIndex = 23;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Возникли вопросы? Воспользуйтесь Online-справкой!";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // OnlineUpdateForm
            // 
            this.AeroForeColor = System.Drawing.Color.White;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 448);
            this.Controls.Add(this.checkListView);
            this.Controls.Add(this.updatesListView);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.GlassBottomPanel = this.panel2;
            this.GlassTopPanel = this.panel1;
            this.IsGlassEnabled = true;
            this.Name = "OnlineUpdateForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Online-обновление";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnlineUpdateForm_FormClosing);
            this.Load += new System.EventHandler(this.OnlineUpdateForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
