namespace Courier.NET.Reports
{
  partial class ReportRS_letter
  {
    /// <summary> 
    /// Требуется переменная конструктора.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Конструктор. Вызов InitializeComponent необходим для корректного отображения дизайнером. 
    /// </summary>
    public ReportRS_letter()
      : base()
    {
      InitializeComponent();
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
      this.groupBox4.SuspendLayout();
      this.groupBox5.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblPeriodType
      // 
      this.lblPeriodType.ForeColor = System.Drawing.Color.Black;
      this.lblPeriodType.Visible = false;
      // 
      // cbPeriodType
      // 
      this.cbPeriodType.ForeColor = System.Drawing.Color.Black;
      this.cbPeriodType.Visible = false;
      // 
      // lblOKUD
      // 
      this.lblOKUD.ForeColor = System.Drawing.Color.Black;
      this.lblOKUD.Visible = false;
      // 
      // tbOKUD
      // 
      this.tbOKUD.ForeColor = System.Drawing.Color.Black;
      this.tbOKUD.Visible = false;
      // 
      // extraConditions
      // 
      this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, используйте" +
              " это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
      // 
      // groupBox4
      // 
      this.groupBox4.Location = new System.Drawing.Point(0, 64);
      this.groupBox4.Size = new System.Drawing.Size(376, 67);
      // 
      // groupBox5
      // 
      this.groupBox5.Size = new System.Drawing.Size(376, 16);
      this.groupBox5.Visible = false;
      // 
      // onlyForCurrAbnBox
      // 
      this.toolTip1.SetToolTip(this.onlyForCurrAbnBox, "Формирует отчет только по текущему абоненту\n(имеет смысл, если в БД зарегистриров" +
              "аны несколько организаций-НП)");
      // 
      // label4
      // 
      this.toolTip1.SetToolTip(this.label4, "Данный фильтр действует лишь там, где имеет смысл\n(например, для НБО и ИОН, отпр" +
              "авленных УП).\nВ остальных случаях может давать пустой отчет.");
      // 
      // INNNPBox
      // 
      this.toolTip1.SetToolTip(this.INNNPBox, "Данный фильтр действует лишь там, где имеет смысл\n(например, для НБО и ИОН, отпр" +
              "авленных УП).\nВ остальных случаях может давать пустой отчет.");
      // 
      // ReportRS_letter
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(376, 236);
      this.Name = "ReportRS_letter";
      this.Text = "ReportRS_letter";
      this.groupBox4.ResumeLayout(false);
      this.groupBox4.PerformLayout();
      this.groupBox5.ResumeLayout(false);
      this.groupBox5.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
