namespace Courier.NET.Reports
{
  partial class ReportRS_letter_IN
  {
    /// <summary> 
    /// Требуется переменная конструктора.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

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
      // extraConditions
      // 
      this.extraConditions.Size = new System.Drawing.Size(344, 20);
      this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, используйте" +
              " это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
      // 
      // groupBox4
      // 
      this.groupBox4.Location = new System.Drawing.Point(0, 64);
      this.groupBox4.Size = new System.Drawing.Size(377, 67);
      // 
      // SortingBox
      // 
      this.SortingBox.Size = new System.Drawing.Size(339, 21);
      // 
      // groupBox5
      // 
      this.groupBox5.Size = new System.Drawing.Size(377, 16);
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
      // ReportRS_letter_IN
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(377, 235);
      this.Name = "ReportRS_letter_IN";
      this.Text = "ReportRS_letter_IN";
      this.groupBox4.ResumeLayout(false);
      this.groupBox4.PerformLayout();
      this.groupBox5.ResumeLayout(false);
      this.groupBox5.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
