/*
 * Report form for PFR requests that filters by a code rather than by display text. Its combo items
 * carry a value, and getFilteredSegment puts that value into a DT_CODE condition, so the long
 * descriptive texts never reach the SQL.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Courier.NET.engine;
using MelveLin.util;
using System.Data.SqlServerCe;

namespace Courier.NET.Reports
{
    public class PFRZapros : PFRReport
    {
        private System.ComponentModel.IContainer components = null;

        public PFRZapros()
            : base()
        {
            InitializeComponent();
        }

	/// <summary>
	/// The first item is built without a value. That null value is never read, because
	/// getFilteredSegment skips index 0.
	/// </summary>
	protected override PFRReport.PfrZaprosType[] getFiltersList()
	{
            List<PFRReport.PfrZaprosType> lst = new List<PFRReport.PfrZaprosType>();

            lst.Add(new PFRReport.PfrZaprosType("Все типы"));
            lst.Add(new PFRReport.PfrZaprosType("Запрос об уточнении платежей", "1"));
            lst.Add(new PFRReport.PfrZaprosType("Запрос на сверку ФИО и СНИЛС", "2"));
            lst.Add(new PFRReport.PfrZaprosType("Запрос сведений об отнесении гражданина к категории граждан предпенсионного возраста", "ЗППВ"));

            return lst.ToArray();
		}

		protected override string getFilteredSegment()
		{
			string s = "";

			// The second item yields " AND DT_CODE='1' ", and the last yields " AND DT_CODE='ЗППВ'
			// ".
			if (cbVersion.SelectedIndex > 0)
			{
				s = string.Format(" AND DT_CODE='{0}' ", (cbVersion.SelectedItem as PFRReport.PfrZaprosType).value);
			}

			return s;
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
			this.label5.Text = "Тип запросов ПФР:";
			this.cbVersion.ForeColor = System.Drawing.Color.Black;
			this.cbVersion.Size = new System.Drawing.Size(350, 21);
			this.toDate.ForeColor = System.Drawing.Color.Black;
			this.fromDate.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.Size = new System.Drawing.Size(354, 20);
			this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, исполь" +
        "зуйте это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
			this.groupBox4.ForeColor = System.Drawing.Color.Black;
			this.groupBox4.Location = new System.Drawing.Point(0, 138);
			this.groupBox4.Size = new System.Drawing.Size(377, 67);
			this.SortingBox.ForeColor = System.Drawing.Color.Black;
			this.SortingBox.Size = new System.Drawing.Size(349, 21);
			this.groupBox5.ForeColor = System.Drawing.Color.Black;
			this.groupBox5.Size = new System.Drawing.Size(377, 90);
			this.onlyForCurrAbnBox.ForeColor = System.Drawing.Color.Black;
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
			// PFRZapros
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(377, 330);
			this.Name = "PFRZapros";
			this.Text = "PFRZapros";
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
