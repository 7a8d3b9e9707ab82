/*
 * Extends the generic file report form with a second tax-office code box, tbTaxcode2, which sits
 * in groupBox5 and takes at most four characters. Its moreWhere override lets the base class build
 * its conditions first and then appends one more test on ИдПол.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using MelveLin.util;
using Courier.NET.engine;

namespace Courier.NET.Reports
{
	public class GenericFileReportLastNo : Courier.NET.Reports.GenericFileReport
	{
		private Label label5;
		private TextBox tbTaxcode2;


        private System.ComponentModel.IContainer components = null;

		public GenericFileReportLastNo()
		{
            InitializeComponent();
		}

		protected override void moreWhere(string r, ref string wh)
		{
			base.moreWhere(r, ref wh);

			// Blank or whitespace-only input adds nothing. Quotes are doubled, so 12'3 becomes
			// '12''3' inside the SQL literal.
			if (tbTaxcode2.Text.Trim().Length > 0)
				wh = wh + " AND (ИдПол='" + tbTaxcode2.Text.Trim().Replace("'", "''") + "') ";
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
			this.label5 = new System.Windows.Forms.Label();
			this.tbTaxcode2 = new System.Windows.Forms.TextBox();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			this.toDate.ForeColor = System.Drawing.Color.Black;
			this.fromDate.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.ForeColor = System.Drawing.Color.Black;
			this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, исполь" +
        "зуйте это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
			this.groupBox4.ForeColor = System.Drawing.Color.Black;
			this.groupBox4.Size = new System.Drawing.Size(371, 67);
			this.SortingBox.ForeColor = System.Drawing.Color.Black;
			this.groupBox5.Controls.Add(this.tbTaxcode2);
			this.groupBox5.Controls.Add(this.label5);
			this.groupBox5.ForeColor = System.Drawing.Color.Black;
			this.groupBox5.Size = new System.Drawing.Size(371, 69);
			this.groupBox5.Controls.SetChildIndex(this.label4, 0);
			this.groupBox5.Controls.SetChildIndex(this.onlyForCurrAbnBox, 0);
			this.groupBox5.Controls.SetChildIndex(this.INNNPBox, 0);
			this.groupBox5.Controls.SetChildIndex(this.label5, 0);
			this.groupBox5.Controls.SetChildIndex(this.tbTaxcode2, 0);
			this.onlyForCurrAbnBox.ForeColor = System.Drawing.Color.Black;
			this.toolTip1.SetToolTip(this.onlyForCurrAbnBox, "Формирует отчет только по текущему абоненту\n(имеет смысл, если в БД зарегистриро" +
        "ваны несколько организаций-НП)");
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
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(156, 22);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(76, 13);
			this.label5.TabIndex = 12;
			this.label5.Text = "Конечный НО";
			// 
			// tbTaxcode2
			// 
			this.tbTaxcode2.Location = new System.Drawing.Point(233, 19);
			this.tbTaxcode2.MaxLength = 4;
			this.tbTaxcode2.Name = "tbTaxcode2";
			this.tbTaxcode2.Size = new System.Drawing.Size(35, 20);
			this.tbTaxcode2.TabIndex = 13;
			// 
			// GenericFileReportLastNo
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(371, 295);
			this.Name = "GenericFileReportLastNo";
			this.Text = "GenericFileReportLastNo";
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);
        }
    }
}
