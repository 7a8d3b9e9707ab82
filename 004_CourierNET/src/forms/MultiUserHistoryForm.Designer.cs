namespace Courier.NET
{
    partial class MultiUserHistoryForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.historyList = new Courier.NET.VisualComponents.RennefenListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 5000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // historyList
            // 
            this.historyList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.historyList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.historyList.EvenBackColor = System.Drawing.Color.Gainsboro;
            this.historyList.FullRowSelect = true;
            this.historyList.HideSelection = false;
            this.historyList.Location = new System.Drawing.Point(0, 0);
            this.historyList.Name = "historyList";
            this.historyList.OddBackColor = System.Drawing.Color.White;
            this.historyList.OwnerDraw = true;
            this.historyList.SelectedItemColor1 = System.Drawing.Color.Gold;
            this.historyList.SelectedItemColor2 = System.Drawing.Color.Yellow;
            this.historyList.Size = new System.Drawing.Size(506, 151);
            this.historyList.TabIndex = 0;
            this.historyList.UseCompatibleStateImageBehavior = false;
            this.historyList.View = System.Windows.Forms.View.Details;
            this.historyList.DoubleClick += new System.EventHandler(this.historyList_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Дата";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Пользователь";
            this.columnHeader2.Width = 90;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Действие";
            this.columnHeader3.Width = 200;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Имя файла";
            this.columnHeader4.Width = 150;
            // 
            // MultiUserHistoryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(506, 151);
            this.Controls.Add(this.historyList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "MultiUserHistoryForm";
            this.ShowInTaskbar = false;
            this.Text = "Все действия пользователей";
            this.Activated += new System.EventHandler(this.MultiUserHistoryForm_Activated);
            this.Deactivate += new System.EventHandler(this.MultiUserHistoryForm_Deactivate);
            this.Load += new System.EventHandler(this.MultiUserHistoryForm_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private Courier.NET.VisualComponents.RennefenListView historyList;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;

    }
}
