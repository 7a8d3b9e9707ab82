namespace Courier.NET.VisualComponents
{
    partial class CourierMultitabControls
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.CopyBtn = new System.Windows.Forms.Button();
            this.DownBtn = new System.Windows.Forms.Button();
            this.UpBtn = new System.Windows.Forms.Button();
            this.DeleteBtn = new System.Windows.Forms.Button();
            this.AddBtn = new System.Windows.Forms.Button();
            this.GoToPageBox = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.NextErrorBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // CopyBtn
            // 
            this.CopyBtn.Location = new System.Drawing.Point(119, 3);
            this.CopyBtn.Name = "CopyBtn";
            this.CopyBtn.Size = new System.Drawing.Size(23, 23);
            this.CopyBtn.TabIndex = 11;
            this.toolTip1.SetToolTip(this.CopyBtn, "Клонировать страницу (создать копию текущей)");
            this.CopyBtn.UseVisualStyleBackColor = true;
            this.CopyBtn.Click += new System.EventHandler(this.CopyBtn_Click);
            // 
            // DownBtn
            // 
            this.DownBtn.Location = new System.Drawing.Point(90, 3);
            this.DownBtn.Name = "DownBtn";
            this.DownBtn.Size = new System.Drawing.Size(23, 23);
            this.DownBtn.TabIndex = 10;
            this.toolTip1.SetToolTip(this.DownBtn, "Переместить страницу вперед");
            this.DownBtn.UseVisualStyleBackColor = true;
            this.DownBtn.Click += new System.EventHandler(this.DownBtn_Click);
            // 
            // UpBtn
            // 
            this.UpBtn.Location = new System.Drawing.Point(61, 3);
            this.UpBtn.Name = "UpBtn";
            this.UpBtn.Size = new System.Drawing.Size(23, 23);
            this.UpBtn.TabIndex = 9;
            this.toolTip1.SetToolTip(this.UpBtn, "Переместить страницу назад");
            this.UpBtn.UseVisualStyleBackColor = true;
            this.UpBtn.Click += new System.EventHandler(this.UpBtn_Click);
            // 
            // DeleteBtn
            // 
            this.DeleteBtn.Location = new System.Drawing.Point(32, 3);
            this.DeleteBtn.Name = "DeleteBtn";
            this.DeleteBtn.Size = new System.Drawing.Size(23, 23);
            this.DeleteBtn.TabIndex = 8;
            this.DeleteBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.DeleteBtn, "Удалить текущую страницу");
            this.DeleteBtn.UseVisualStyleBackColor = true;
            this.DeleteBtn.Click += new System.EventHandler(this.DeleteBtn_Click);
            // 
            // AddBtn
            // 
            this.AddBtn.Location = new System.Drawing.Point(3, 3);
            this.AddBtn.Name = "AddBtn";
            this.AddBtn.Size = new System.Drawing.Size(23, 23);
            this.AddBtn.TabIndex = 6;
            this.AddBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.toolTip1.SetToolTip(this.AddBtn, "Добавить новую страницу");
            this.AddBtn.UseVisualStyleBackColor = true;
            this.AddBtn.Click += new System.EventHandler(this.AddBtn_Click);
            // 
            // GoToPageBox
            // 
            this.GoToPageBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.GoToPageBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.GoToPageBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.GoToPageBox.FormattingEnabled = true;
            this.GoToPageBox.Location = new System.Drawing.Point(177, 5);
            this.GoToPageBox.Name = "GoToPageBox";
            this.GoToPageBox.Size = new System.Drawing.Size(342, 21);
            this.GoToPageBox.TabIndex = 12;
            this.toolTip1.SetToolTip(this.GoToPageBox, "Быстрый переход к нужной странице");
            this.GoToPageBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.GoToPageBox_DrawItem);
            this.GoToPageBox.DropDown += new System.EventHandler(this.GoToPageBox_DropDown);
            this.GoToPageBox.SelectionChangeCommitted += new System.EventHandler(this.GoToPageBox_SelectionChangeCommitted);
            this.GoToPageBox.FontChanged += new System.EventHandler(this.GoToPageBox_FontChanged);
            // 
            // NextErrorBtn
            // 
            this.NextErrorBtn.Location = new System.Drawing.Point(148, 3);
            this.NextErrorBtn.Name = "NextErrorBtn";
            this.NextErrorBtn.Size = new System.Drawing.Size(23, 23);
            this.NextErrorBtn.TabIndex = 13;
            this.toolTip1.SetToolTip(this.NextErrorBtn, "Следующая страница с ошибкой (работает после проверки!)");
            this.NextErrorBtn.UseVisualStyleBackColor = true;
            this.NextErrorBtn.Click += new System.EventHandler(this.NextErrorBtn_Click);
            // 
            // CourierMultitabControls
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.NextErrorBtn);
            this.Controls.Add(this.GoToPageBox);
            this.Controls.Add(this.CopyBtn);
            this.Controls.Add(this.DownBtn);
            this.Controls.Add(this.UpBtn);
            this.Controls.Add(this.DeleteBtn);
            this.Controls.Add(this.AddBtn);
            this.Name = "CourierMultitabControls";
            this.Size = new System.Drawing.Size(522, 29);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button CopyBtn;
        public System.Windows.Forms.Button DeleteBtn;
        public System.Windows.Forms.Button AddBtn;
        public System.Windows.Forms.ComboBox GoToPageBox;
        private System.Windows.Forms.ToolTip toolTip1;
        public System.Windows.Forms.Button DownBtn;
        public System.Windows.Forms.Button UpBtn;
        private System.Windows.Forms.Button NextErrorBtn;
    }
}
