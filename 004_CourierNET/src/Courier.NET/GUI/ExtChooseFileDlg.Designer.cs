using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MelveLin.w7;
using Courier.NET.VisualComponents;

namespace Courier.NET.GUI
{
    partial class ExtChooseFileDlg
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            panel1 = new Panel();
            button1 = new Button();
            highlighterBox = new TextBox();
            label3 = new Label();
            progressBar = new Windows7ProgressBar();
            cancelBtn = new Button();
            okBtn = new Button();
            splitContainer1 = new SplitContainer();
            FileList = new RennefenListView();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            panel2 = new Panel();
            CUBtn = new Button();
            label5 = new Label();
            DesktopBtn = new Button();
            MyDocsBtn = new Button();
            homeBtn = new Button();
            backBtn = new Button();
            DirectoryBox = new ComboBox();
            FastNavLinkLabel = new LinkLabel();
            SelectDirBtn = new Button();
            label2 = new Label();
            groupBox1 = new GroupBox();
            linkLabel1 = new LinkLabel();
            showPreviewBox = new CheckBox();
            markAlreadyImported = new CheckBox();
            label4 = new Label();
            FilterByDateBox = new ComboBox();
            PreviewBox = new RichTextBox();
            previewLabel = new Label();
            toolTip1 = new ToolTip(components);
            toolTip2 = new ToolTip(components);
            panel1.SuspendLayout();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            panel2.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackgroundImageLayout = ImageLayout.Stretch;
            panel1.Controls.Add(button1);
            panel1.Controls.Add(highlighterBox);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(progressBar);
            panel1.Controls.Add(cancelBtn);
            panel1.Controls.Add(okBtn);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 362);
            panel1.Name = "panel1";
            panel1.Size = new Size(877, 34);
            panel1.TabIndex = 0;
            // 
            // button1
            // 
            button1.Location = new Point(164, 6);
            button1.Name = "button1";
            button1.Size = new Size(66, 23);
            button1.TabIndex = 5;
            button1.Text = "Выделить";
            toolTip2.SetToolTip(button1, "Выделение цветом элементов списка по фрагменту текста");
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // highlighterBox
            // 
            highlighterBox.Location = new Point(58, 8);
            highlighterBox.Name = "highlighterBox";
            highlighterBox.Size = new Size(100, 20);
            highlighterBox.TabIndex = 4;
            toolTip2.SetToolTip(highlighterBox, "Введите фрагмент текста для поиска по именам файлов и другим данным");
            highlighterBox.KeyUp += new KeyEventHandler(textBox1_KeyUp);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.BackColor = Color.Transparent;
            label3.Location = new Point(3, 11);
            label3.Name = "label3";
            label3.Size = new Size(49, 13);
            label3.TabIndex = 3;
            label3.Text = "Маркер:";
            // 
            // progressBar
            // 
            progressBar.ContainerControl = this;
            progressBar.Location = new Point(236, 6);
            progressBar.Name = "progressBar";
            progressBar.ShowInTaskbar = true;
            progressBar.Size = new Size(368, 23);
            progressBar.TabIndex = 2;
            // 
            // cancelBtn
            // 
            cancelBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancelBtn.Location = new Point(795, 6);
            cancelBtn.Name = "cancelBtn";
            cancelBtn.Size = new Size(75, 23);
            cancelBtn.TabIndex = 1;
            cancelBtn.Text = "Отмена";
            cancelBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            cancelBtn.UseVisualStyleBackColor = true;
            cancelBtn.Click += new EventHandler(cancelBtn_Click);
            // 
            // okBtn
            // 
            okBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            okBtn.Location = new Point(714, 6);
            okBtn.Name = "okBtn";
            okBtn.Size = new Size(75, 23);
            okBtn.TabIndex = 0;
            okBtn.Text = "ОК";
            okBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            okBtn.UseVisualStyleBackColor = true;
            okBtn.Click += new EventHandler(okBtn_Click);
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(FileList);
            splitContainer1.Panel1.Controls.Add(panel2);
            splitContainer1.Panel1.Controls.Add(groupBox1);
            splitContainer1.Panel2.Controls.Add(PreviewBox);
            splitContainer1.Panel2.Controls.Add(previewLabel);
            splitContainer1.Size = new Size(877, 362);
            splitContainer1.SplitterDistance = 604;
            splitContainer1.TabIndex = 1;
            // 
            // FileList
            // 
            FileList.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3 });
            FileList.Dock = DockStyle.Fill;
            FileList.EvenBackColor = Color.Gainsboro;
            FileList.FullRowSelect = true;
            FileList.HideSelection = false;
            FileList.Location = new Point(0, 70);
            FileList.MultiSelect = false;
            FileList.Name = "FileList";
            FileList.OddBackColor = Color.White;
            FileList.OwnerDraw = true;
            FileList.SelectedItemColor1 = Color.CornflowerBlue;
            FileList.SelectedItemColor2 = Color.LightBlue;
            FileList.ShowItemToolTips = true;
            FileList.Size = new Size(604, 228);
            FileList.TabIndex = 0;
            FileList.UseCompatibleStateImageBehavior = false;
            FileList.View = View.Details;
            FileList.ColumnClick += new ColumnClickEventHandler(FileList_ColumnClick);
            FileList.ItemCheck += new ItemCheckEventHandler(FileList_ItemCheck);
            FileList.ItemChecked += new ItemCheckedEventHandler(FileList_ItemChecked);
            FileList.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(FileList_ItemSelectionChanged);
            FileList.DoubleClick += new EventHandler(FileList_DoubleClick);
            FileList.KeyUp += new KeyEventHandler(FileList_KeyUp);
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Имя файла";
            columnHeader1.Width = 200;
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "Изменен";
            columnHeader2.Width = 100;
            // 
            // columnHeader3
            // 
            columnHeader3.Text = "Размер";
            columnHeader3.Width = 100;
            // 
            // panel2
            // 
            panel2.BackgroundImageLayout = ImageLayout.Stretch;
            panel2.Controls.Add(CUBtn);
            panel2.Controls.Add(label5);
            panel2.Controls.Add(DesktopBtn);
            panel2.Controls.Add(MyDocsBtn);
            panel2.Controls.Add(homeBtn);
            panel2.Controls.Add(backBtn);
            panel2.Controls.Add(DirectoryBox);
            panel2.Controls.Add(FastNavLinkLabel);
            panel2.Controls.Add(SelectDirBtn);
            panel2.Controls.Add(label2);
            panel2.Dock = DockStyle.Top;
            panel2.Location = new Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new Size(604, 70);
            panel2.TabIndex = 1;
            // 
            // CUBtn
            // 
            CUBtn.Location = new Point(62, 7);
            CUBtn.Name = "CUBtn";
            CUBtn.Size = new Size(44, 44);
            CUBtn.TabIndex = 10;
            toolTip2.SetToolTip(CUBtn, "Переход в папку \"Альфа-Отчет\"\r\nКаталог выгрузки встроенного ПО подготовки формализованной отчетности");
            CUBtn.UseVisualStyleBackColor = true;
            CUBtn.Click += new EventHandler(CUBtn_Click);
            // 
            // label5
            // 
            label5.BackColor = Color.Moccasin;
            label5.Dock = DockStyle.Bottom;
            label5.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            label5.ForeColor = Color.Blue;
            label5.Location = new Point(0, 57);
            label5.Name = "label5";
            label5.Size = new Size(604, 13);
            label5.TabIndex = 9;
            label5.Text = "Кнопка \"Мой компьютер\" дает быстрый доступ к папкам выгрузки известного ПО подготовки отчетности";
            // 
            // DesktopBtn
            // 
            DesktopBtn.Location = new Point(141, 28);
            DesktopBtn.Name = "DesktopBtn";
            DesktopBtn.Size = new Size(23, 23);
            DesktopBtn.TabIndex = 8;
            toolTip2.SetToolTip(DesktopBtn, "Переход на Рабочий Стол");
            DesktopBtn.UseVisualStyleBackColor = true;
            DesktopBtn.Click += new EventHandler(DesktopBtn_Click);
            // 
            // MyDocsBtn
            // 
            MyDocsBtn.Location = new Point(112, 28);
            MyDocsBtn.Name = "MyDocsBtn";
            MyDocsBtn.Size = new Size(23, 23);
            MyDocsBtn.TabIndex = 7;
            toolTip2.SetToolTip(MyDocsBtn, "Переход в папку \"Мои документы\"");
            MyDocsBtn.UseVisualStyleBackColor = true;
            MyDocsBtn.Click += new EventHandler(MyDocsBtn_Click);
            // 
            // homeBtn
            // 
            homeBtn.Location = new Point(12, 7);
            homeBtn.Name = "homeBtn";
            homeBtn.Size = new Size(44, 44);
            homeBtn.TabIndex = 6;
            toolTip2.SetToolTip(homeBtn, "Переход в папку \"Мой компьютер\"\r\nСсылки на логические диски, системные папки и каталоги выгрузки известных программ подготовки данных");
            homeBtn.UseVisualStyleBackColor = true;
            homeBtn.Click += new EventHandler(homeBtn_Click);
            // 
            // backBtn
            // 
            backBtn.Enabled = false;
            backBtn.Location = new Point(170, 28);
            backBtn.Name = "backBtn";
            backBtn.Size = new Size(23, 23);
            backBtn.TabIndex = 5;
            toolTip1.SetToolTip(backBtn, "Назад");
            backBtn.UseVisualStyleBackColor = true;
            backBtn.Click += new EventHandler(backBtn_Click);
            // 
            // DirectoryBox
            // 
            DirectoryBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            DirectoryBox.FormattingEnabled = true;
            DirectoryBox.Location = new Point(247, 30);
            DirectoryBox.Name = "DirectoryBox";
            DirectoryBox.Size = new Size(273, 21);
            DirectoryBox.TabIndex = 4;
            DirectoryBox.SelectionChangeCommitted += new EventHandler(DirectoryBox_SelectedIndexChanged);
            DirectoryBox.KeyUp += new KeyEventHandler(DirectoryBox_KeyUp);
            // 
            // FastNavLinkLabel
            // 
            FastNavLinkLabel.AutoSize = true;
            FastNavLinkLabel.BackColor = Color.Transparent;
            FastNavLinkLabel.LinkArea = new LinkArea(0, 0);
            FastNavLinkLabel.Location = new Point(112, 7);
            FastNavLinkLabel.Name = "FastNavLinkLabel";
            FastNavLinkLabel.Size = new Size(12, 13);
            FastNavLinkLabel.TabIndex = 3;
            FastNavLinkLabel.Text = "\\";
            toolTip2.SetToolTip(FastNavLinkLabel, "Щелкните по выбранной папке, чтобы вернуться \"вверх\" по дереву каталогов");
            FastNavLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(FastNavLinkLabel_LinkClicked);
            // 
            // SelectDirBtn
            // 
            SelectDirBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            SelectDirBtn.Location = new Point(526, 28);
            SelectDirBtn.Name = "SelectDirBtn";
            SelectDirBtn.Size = new Size(75, 23);
            SelectDirBtn.TabIndex = 2;
            SelectDirBtn.Text = "Выбрать";
            SelectDirBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            toolTip2.SetToolTip(SelectDirBtn, "Перейти в указанную папку. В выпадающем списке - последние папки, из которых импортировались документы.");
            SelectDirBtn.UseVisualStyleBackColor = true;
            SelectDirBtn.Click += new EventHandler(SelectDirBtn_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.BackColor = Color.Transparent;
            label2.Location = new Point(199, 33);
            label2.Name = "label2";
            label2.Size = new Size(42, 13);
            label2.TabIndex = 0;
            label2.Text = "Папка:";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(linkLabel1);
            groupBox1.Controls.Add(showPreviewBox);
            groupBox1.Controls.Add(markAlreadyImported);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(FilterByDateBox);
            groupBox1.Dock = DockStyle.Bottom;
            groupBox1.Location = new Point(0, 298);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(604, 64);
            groupBox1.TabIndex = 2;
            groupBox1.TabStop = false;
            groupBox1.Text = "Дополнительные опции";
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.BackColor = Color.Transparent;
            linkLabel1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            linkLabel1.Location = new Point(9, 43);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(444, 13);
            linkLabel1.TabIndex = 7;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "Не можете найти файлы для импорта? Воспользуйтесь Online-справкой!";
            linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
            // 
            // showPreviewBox
            // 
            showPreviewBox.AutoSize = true;
            showPreviewBox.Checked = true;
            showPreviewBox.CheckState = CheckState.Checked;
            showPreviewBox.Location = new Point(465, 21);
            showPreviewBox.Name = "showPreviewBox";
            showPreviewBox.Size = new Size(101, 17);
            showPreviewBox.TabIndex = 3;
            showPreviewBox.Text = "Предпросмотр";
            toolTip2.SetToolTip(showPreviewBox, "Предпросмотр текстового содержимого выбранного файла в правой панели");
            showPreviewBox.UseVisualStyleBackColor = true;
            showPreviewBox.CheckedChanged += new EventHandler(showPreviewBox_CheckedChanged);
            // 
            // markAlreadyImported
            // 
            markAlreadyImported.AutoSize = true;
            markAlreadyImported.Checked = true;
            markAlreadyImported.CheckState = CheckState.Checked;
            markAlreadyImported.Location = new Point(237, 21);
            markAlreadyImported.Name = "markAlreadyImported";
            markAlreadyImported.Size = new Size(222, 17);
            markAlreadyImported.TabIndex = 2;
            markAlreadyImported.Text = "Перечеркивать уже импортированные";
            toolTip2.SetToolTip(markAlreadyImported, "Данная опция может снизить скорость заполнения списка");
            markAlreadyImported.UseVisualStyleBackColor = true;
            markAlreadyImported.CheckedChanged += new EventHandler(FilterByDateBox_SelectedIndexChanged);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(6, 22);
            label4.Name = "label4";
            label4.Size = new Size(107, 13);
            label4.TabIndex = 1;
            label4.Text = "Пропускать файлы:";
            // 
            // FilterByDateBox
            // 
            FilterByDateBox.DropDownStyle = ComboBoxStyle.DropDownList;
            FilterByDateBox.FormattingEnabled = true;
            FilterByDateBox.Items.AddRange(new object[] { "Старше месяца", "Старше квартала", "Не фильтровать" });
            FilterByDateBox.Location = new Point(119, 19);
            FilterByDateBox.Name = "FilterByDateBox";
            FilterByDateBox.Size = new Size(112, 21);
            FilterByDateBox.TabIndex = 0;
            toolTip2.SetToolTip(FilterByDateBox, "Фильтр по дате последнего изменения файлов");
            FilterByDateBox.SelectedIndexChanged += new EventHandler(FilterByDateBox_SelectedIndexChanged);
            // 
            // PreviewBox
            // 
            PreviewBox.BackColor = Color.AntiqueWhite;
            PreviewBox.DetectUrls = false;
            PreviewBox.Dock = DockStyle.Fill;
            PreviewBox.Location = new Point(0, 13);
            PreviewBox.Name = "PreviewBox";
            PreviewBox.ReadOnly = true;
            PreviewBox.Size = new Size(269, 349);
            PreviewBox.TabIndex = 2;
            PreviewBox.Text = "";
            PreviewBox.WordWrap = false;
            // 
            // previewLabel
            // 
            previewLabel.AutoSize = true;
            previewLabel.Dock = DockStyle.Top;
            previewLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            previewLabel.Location = new Point(0, 0);
            previewLabel.Name = "previewLabel";
            previewLabel.Size = new Size(182, 13);
            previewLabel.TabIndex = 1;
            previewLabel.Text = "Предпросмотр (первые 32кб)";
            // 
            // toolTip1
            // 
            toolTip1.ToolTipTitle = "Предыдущие каталоги";
            // 
            // toolTip2
            // 
            toolTip2.ToolTipIcon = ToolTipIcon.Info;
            toolTip2.ToolTipTitle = "Подсказка";
            // 
            // ExtChooseFileDlg
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(877, 396);
            Controls.Add(splitContainer1);
            Controls.Add(panel1);
            Name = "ExtChooseFileDlg";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Выберите файл:";
            Shown += new EventHandler(ExtChooseFileDlg_Shown);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.Panel2.PerformLayout();
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        private Panel panel1;
        private Button cancelBtn;
        private Button okBtn;
        private SplitContainer splitContainer1;
        public RennefenListView FileList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Label previewLabel;
        private Panel panel2;
        private Button SelectDirBtn;
        private Label label2;
        private LinkLabel FastNavLinkLabel;
        private ComboBox DirectoryBox;
        private Windows7ProgressBar progressBar;
        private Button backBtn;
        private Button homeBtn;
        private TextBox highlighterBox;
        private Label label3;
        private Button button1;
        private GroupBox groupBox1;
        private Label label4;
        private ComboBox FilterByDateBox;
        private CheckBox showPreviewBox;
        private ToolTip toolTip1;
        private LinkLabel linkLabel1;
        private ToolTip toolTip2;
        private Button DesktopBtn;
        private Button MyDocsBtn;
        private Label label5;
        protected RichTextBox PreviewBox;
        public CheckBox markAlreadyImported;
        private Button CUBtn;
    }
}
