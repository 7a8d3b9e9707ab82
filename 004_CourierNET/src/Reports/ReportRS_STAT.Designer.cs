namespace Courier.NET.Reports
{
  partial class ReportRS_STAT
  {
    /// <summary> 
    /// Требуется переменная конструктора.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Конструктор. Вызов InitializeComponent необходим для корректного отображения дизайнером. 
    /// </summary>
    public ReportRS_STAT()
    {
      InitializeComponent();

      SortingBox.Items.RemoveAt(SortingBox.Items.Count - 1);

      cbPeriodType.Items.Clear();
      cbPeriodType.Items.AddRange(new object[] { "Все типы", "Годовая", "Полугодовая", "Квартальная", "Месячная", "Декадная", "Недельная" });
      cbPeriodType.SelectedIndex = 0;
    }

    /// <summary> 
    /// Используемые ресурсы.
    /// </summary>
    /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Код, автоматически созданный конструктором форм Windows

    /// <summary> 
    /// Требуемый метод для поддержки конструктора — не изменяйте 
    /// содержимое этого метода с помощью редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
      this.lblPeriodType = new System.Windows.Forms.Label();
      this.cbPeriodType = new System.Windows.Forms.ComboBox();
      this.tbOKUD = new System.Windows.Forms.TextBox();
      this.lblOKUD = new System.Windows.Forms.Label();
      this.groupBox4.SuspendLayout();
      this.groupBox5.SuspendLayout();
      this.SuspendLayout();
      // 
      // toDate
      // 
      this.toDate.ForeColor = System.Drawing.Color.Black;
      // 
      // fromDate
      // 
      this.fromDate.ForeColor = System.Drawing.Color.Black;
      // 
      // extraConditions
      // 
      this.extraConditions.ForeColor = System.Drawing.Color.Black;
      this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, используйте" +
              " это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
      // 
      // groupBox4
      // 
      this.groupBox4.ForeColor = System.Drawing.Color.Black;
      this.groupBox4.Location = new System.Drawing.Point(0, 110);
      this.groupBox4.Size = new System.Drawing.Size(374, 67);
      // 
      // SortingBox
      // 
      this.SortingBox.ForeColor = System.Drawing.Color.Black;
      // 
      // groupBox5
      // 
      this.groupBox5.Controls.Add(this.lblPeriodType);
      this.groupBox5.Controls.Add(this.cbPeriodType);
      this.groupBox5.Controls.Add(this.lblOKUD);
      this.groupBox5.Controls.Add(this.tbOKUD);
      this.groupBox5.ForeColor = System.Drawing.Color.Black;
      this.groupBox5.Size = new System.Drawing.Size(374, 62);
      this.groupBox5.Controls.SetChildIndex(this.tbOKUD, 0);
      this.groupBox5.Controls.SetChildIndex(this.lblOKUD, 0);
      this.groupBox5.Controls.SetChildIndex(this.cbPeriodType, 0);
      this.groupBox5.Controls.SetChildIndex(this.onlyForCurrAbnBox, 0);
      this.groupBox5.Controls.SetChildIndex(this.lblPeriodType, 0);
      this.groupBox5.Controls.SetChildIndex(this.label4, 0);
      this.groupBox5.Controls.SetChildIndex(this.INNNPBox, 0);
      // 
      // onlyForCurrAbnBox
      // 
      this.onlyForCurrAbnBox.ForeColor = System.Drawing.Color.Black;
      this.onlyForCurrAbnBox.Location = new System.Drawing.Point(9, 59);
      this.toolTip1.SetToolTip(this.onlyForCurrAbnBox, "Формирует отчет только по текущему абоненту\n(имеет смысл, если в БД зарегистриров" +
              "аны несколько организаций-НП)");
      this.onlyForCurrAbnBox.Visible = false;
      // 
      // label4
      // 
      this.label4.ForeColor = System.Drawing.Color.Black;
      this.label4.Location = new System.Drawing.Point(238, 69);
      this.toolTip1.SetToolTip(this.label4, "Данный фильтр действует лишь там, где имеет смысл\n(например, для НБО и ИОН, отпр" +
              "авленных УП).\nВ остальных случаях может давать пустой отчет.");
      this.label4.Visible = false;
      // 
      // INNNPBox
      // 
      this.INNNPBox.ForeColor = System.Drawing.Color.Black;
      this.INNNPBox.Location = new System.Drawing.Point(248, 66);
      this.INNNPBox.Size = new System.Drawing.Size(14, 20);
      this.toolTip1.SetToolTip(this.INNNPBox, "Данный фильтр действует лишь там, где имеет смысл\n(например, для НБО и ИОН, отпр" +
              "авленных УП).\nВ остальных случаях может давать пустой отчет.");
      this.INNNPBox.Visible = false;
      // 
      // SortAscBox
      // 
      this.SortAscBox.ForeColor = System.Drawing.Color.Black;
      // 
      // cancelBtn
      // 
      this.cancelBtn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
      this.cancelBtn.UseCompatibleTextRendering = true;
      // 
      // okBtn
      // 
      this.okBtn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
      this.okBtn.UseCompatibleTextRendering = true;
      // 
      // lblPeriodType
      // 
      this.lblPeriodType.AutoSize = true;
      this.lblPeriodType.Location = new System.Drawing.Point(9, 16);
      this.lblPeriodType.Name = "lblPeriodType";
      this.lblPeriodType.Size = new System.Drawing.Size(74, 13);
      this.lblPeriodType.TabIndex = 12;
      this.lblPeriodType.Text = "Тип периода:";
      // 
      // cbPeriodType
      // 
      this.cbPeriodType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbPeriodType.FormattingEnabled = true;
      this.cbPeriodType.Location = new System.Drawing.Point(9, 32);
      this.cbPeriodType.Name = "cbPeriodType";
      this.cbPeriodType.Size = new System.Drawing.Size(121, 21);
      this.cbPeriodType.TabIndex = 13;
      // 
      // tbOKUD
      // 
      this.tbOKUD.Location = new System.Drawing.Point(141, 33);
      this.tbOKUD.MaxLength = 7;
      this.tbOKUD.Name = "tbOKUD";
      this.tbOKUD.Size = new System.Drawing.Size(107, 20);
      this.tbOKUD.TabIndex = 14;
      // 
      // lblOKUD
      // 
      this.lblOKUD.AutoSize = true;
      this.lblOKUD.Location = new System.Drawing.Point(141, 16);
      this.lblOKUD.Name = "lblOKUD";
      this.lblOKUD.Size = new System.Drawing.Size(42, 13);
      this.lblOKUD.TabIndex = 12;
      this.lblOKUD.Text = "ОКУД:";
      // 
      // ReportRS_STAT
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(374, 285);
      this.Name = "ReportRS_STAT";
      this.Text = "ReportRS_STAT";
      this.groupBox4.ResumeLayout(false);
      this.groupBox4.PerformLayout();
      this.groupBox5.ResumeLayout(false);
      this.groupBox5.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
