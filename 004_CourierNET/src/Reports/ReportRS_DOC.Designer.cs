namespace Courier.NET.Reports
{
    partial class ReportRS_DOC
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Конструктор. Вызов InitializeComponent необходим для корректного отображения дизайнером. 
    /// </summary>
    public ReportRS_DOC()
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
          this.lblPeriodType.Location = new System.Drawing.Point(199, 16);
          this.lblPeriodType.Visible = false;
          // 
          // cbPeriodType
          // 
          this.cbPeriodType.ForeColor = System.Drawing.Color.Black;
          this.cbPeriodType.Location = new System.Drawing.Point(234, 13);
          this.cbPeriodType.Size = new System.Drawing.Size(39, 21);
          this.cbPeriodType.Visible = false;
          // 
          // lblOKUD
          // 
          this.lblOKUD.ForeColor = System.Drawing.Color.Black;
          this.lblOKUD.Location = new System.Drawing.Point(9, 16);
          this.lblOKUD.Size = new System.Drawing.Size(34, 13);
          this.lblOKUD.Text = "КНД:";
          // 
          // tbOKUD
          // 
          this.tbOKUD.ForeColor = System.Drawing.Color.Black;
          this.tbOKUD.Location = new System.Drawing.Point(9, 33);
          this.tbOKUD.Size = new System.Drawing.Size(239, 20);
          // 
          // extraConditions
          // 
          this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, используйте" +
                  " это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
          // 
          // groupBox4
          // 
          this.groupBox4.Location = new System.Drawing.Point(0, 112);
          this.groupBox4.Size = new System.Drawing.Size(377, 67);
          // 
          // groupBox5
          // 
          this.groupBox5.Size = new System.Drawing.Size(377, 64);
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
          // ReportRS_DOC
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.ClientSize = new System.Drawing.Size(377, 285);
          this.Name = "ReportRS_DOC";
          this.Text = "ReportRS_DOC";
          this.groupBox4.ResumeLayout(false);
          this.groupBox4.PerformLayout();
          this.groupBox5.ResumeLayout(false);
          this.groupBox5.PerformLayout();
          this.ResumeLayout(false);

        }

        #endregion
    }
}
