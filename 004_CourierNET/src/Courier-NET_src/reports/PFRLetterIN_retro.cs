/*
 * Variant of PFRLetterIN whose layout hides the type label and combo box. cbVersion therefore
 * stays at the index 0 set by PFRReport, and no ABN_TYPE condition is added. The rest of the query
 * logic is inherited unchanged.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Courier.NET.Reports
{
    public class PFRLetterIN_retro : PFRLetterIN
    {
        private System.ComponentModel.IContainer components = null;

        public PFRLetterIN_retro()
            : base()
        {
            InitializeComponent();

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			this.label5.ForeColor = System.Drawing.Color.Black;
			this.label5.Location = new System.Drawing.Point(22, 102);
			this.label5.Visible = false;
			this.cbVersion.ForeColor = System.Drawing.Color.Black;
			this.cbVersion.Location = new System.Drawing.Point(148, 102);
			this.cbVersion.Size = new System.Drawing.Size(55, 21);
			this.cbVersion.Visible = false;
			this.toDate.ForeColor = System.Drawing.Color.Black;
			this.fromDate.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.Size = new System.Drawing.Size(354, 20);
			this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, исполь" +
        "зуйте это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
			this.groupBox4.ForeColor = System.Drawing.Color.Black;
			this.groupBox4.Location = new System.Drawing.Point(0, 95);
			this.groupBox4.Size = new System.Drawing.Size(373, 67);
			this.SortingBox.ForeColor = System.Drawing.Color.Black;
			this.SortingBox.Size = new System.Drawing.Size(349, 21);
			this.groupBox5.ForeColor = System.Drawing.Color.Black;
			this.groupBox5.Size = new System.Drawing.Size(373, 47);
			this.onlyForCurrAbnBox.ForeColor = System.Drawing.Color.Black;
			this.onlyForCurrAbnBox.Location = new System.Drawing.Point(11, 20);
			this.toolTip1.SetToolTip(this.onlyForCurrAbnBox, "Формирует отчет только по текущему абоненту\r\n(имеет смысл, если в БД за организ" +
        "цией зарегистрировано несколько страхователей)");
			this.label4.ForeColor = System.Drawing.Color.Black;
			this.toolTip1.SetToolTip(this.label4, "Данный фильтр действует лишь там, где имеет смысл\n(например, для НБО и ИОН, от" +
        "правленных УП).\nВ остальных случаях может давать пустой отчет.");
			this.INNNPBox.ForeColor = System.Drawing.Color.Black;
			this.toolTip1.SetToolTip(this.INNNPBox, "Данный фильтр действует лишь там, где имеет смысл\n(например, для НБО и ИОН, от" +
        "правленных УП).\nВ остальных случаях может давать пустой отчет.");
			this.SortAscBox.ForeColor = System.Drawing.Color.Black;
			this.cancelBtn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
			this.cancelBtn.UseCompatibleTextRendering = true;
			this.okBtn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(1)))));
			this.okBtn.UseCompatibleTextRendering = true;
			// 
			// PFRLetterIN_retro
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(373, 276);
			this.Name = "PFRLetterIN_retro";
			this.Text = "PFRLetterIN_retro";
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);
        }
    }
}
