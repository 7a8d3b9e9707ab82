namespace Courier.NET.GUI
{
  partial class ReqQueryGeneratorForm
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
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.sqlInBox = new System.Windows.Forms.TextBox();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.sqlOutBox = new System.Windows.Forms.TextBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.label1 = new System.Windows.Forms.Label();
      this.ExtraFieldsBox = new System.Windows.Forms.TextBox();
      this.StartBtn = new System.Windows.Forms.Button();
      this.groupBox1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.sqlInBox);
      this.groupBox1.Controls.Add(this.panel1);
      this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
      this.groupBox1.Location = new System.Drawing.Point(0, 0);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(477, 199);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Основной запрос";
      // 
      // sqlInBox
      // 
      this.sqlInBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.sqlInBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.sqlInBox.Location = new System.Drawing.Point(3, 16);
      this.sqlInBox.Multiline = true;
      this.sqlInBox.Name = "sqlInBox";
      this.sqlInBox.Size = new System.Drawing.Size(471, 118);
      this.sqlInBox.TabIndex = 0;
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.sqlOutBox);
      this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox2.Location = new System.Drawing.Point(0, 199);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(477, 176);
      this.groupBox2.TabIndex = 1;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Сгенерированный полный запрос";
      // 
      // sqlOutBox
      // 
      this.sqlOutBox.BackColor = System.Drawing.Color.Gainsboro;
      this.sqlOutBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.sqlOutBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.sqlOutBox.Location = new System.Drawing.Point(3, 16);
      this.sqlOutBox.Multiline = true;
      this.sqlOutBox.Name = "sqlOutBox";
      this.sqlOutBox.ReadOnly = true;
      this.sqlOutBox.Size = new System.Drawing.Size(471, 157);
      this.sqlOutBox.TabIndex = 0;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.StartBtn);
      this.panel1.Controls.Add(this.ExtraFieldsBox);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(3, 134);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(471, 62);
      this.panel1.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(3, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(205, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Дополнительные поля (через запятую)";
      // 
      // ExtraFieldsBox
      // 
      this.ExtraFieldsBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.ExtraFieldsBox.Location = new System.Drawing.Point(9, 28);
      this.ExtraFieldsBox.Name = "ExtraFieldsBox";
      this.ExtraFieldsBox.Size = new System.Drawing.Size(351, 20);
      this.ExtraFieldsBox.TabIndex = 1;
      // 
      // StartBtn
      // 
      this.StartBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.StartBtn.Location = new System.Drawing.Point(366, 26);
      this.StartBtn.Name = "StartBtn";
      this.StartBtn.Size = new System.Drawing.Size(96, 23);
      this.StartBtn.TabIndex = 2;
      this.StartBtn.Text = "Генерировать";
      this.StartBtn.UseVisualStyleBackColor = true;
      this.StartBtn.Click += new System.EventHandler(this.button1_Click);
      // 
      // ReqQueryGeneratorForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(477, 375);
      this.Controls.Add(this.groupBox2);
      this.Controls.Add(this.groupBox1);
      this.Name = "ReqQueryGeneratorForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Генерация запросов";
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.TextBox sqlInBox;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button StartBtn;
    private System.Windows.Forms.TextBox ExtraFieldsBox;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.TextBox sqlOutBox;

  }
}
