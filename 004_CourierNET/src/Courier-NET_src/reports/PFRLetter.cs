/*
 * Report form for PFR letters that reuses PFRReport's query building and supplies only its own
 * filter list and WHERE fragment. The combo box then filters on the sender type column ABN_TYPE
 * instead of the base DT_VERSION.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Courier.NET.Reports
{
    public class PFRLetter : PFRReport
    {
        private System.ComponentModel.IContainer components = null;

        public PFRLetter(): base()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Three items replace the base list. Index 0 means no filter, and the other two texts are
        /// used verbatim as ABN_TYPE values.
        /// </summary>
        protected override PFRReport.PfrZaprosType[] getFiltersList()
        {
            string[] arr = { "Все типы", "ПФР", "УДЦ" };

            return PFRReport.PfrZaprosType.createFromArray(arr);
        }

        protected override string getFilteredSegment()
        {
            string s = "";

            // Selection 0 ("Все типы") leaves the fragment empty. Choosing "ПФР" yields " AND
            // ABN_TYPE='ПФР' ", which PFRReport.initFilters appends to the WHERE_EXTRA text.
            if (cbVersion.SelectedIndex > 0)
            {
                s = string.Format(" AND ABN_TYPE='{0}' ", cbVersion.SelectedItem.ToString());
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
			this.label5.Size = new System.Drawing.Size(70, 13);
			this.label5.Text = "Тип письма:";
			this.cbVersion.ForeColor = System.Drawing.Color.Black;
			this.cbVersion.Size = new System.Drawing.Size(350, 21);
			this.toDate.ForeColor = System.Drawing.Color.Black;
			this.fromDate.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.Size = new System.Drawing.Size(354, 20);
			this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, исполь" +
        "зуйте это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
			this.groupBox4.ForeColor = System.Drawing.Color.Black;
			this.groupBox4.Location = new System.Drawing.Point(0, 139);
			this.groupBox4.Size = new System.Drawing.Size(382, 67);
			this.SortingBox.ForeColor = System.Drawing.Color.Black;
			this.SortingBox.Size = new System.Drawing.Size(349, 21);
			this.groupBox5.ForeColor = System.Drawing.Color.Black;
			this.groupBox5.Size = new System.Drawing.Size(382, 91);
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
			// PFRLetter
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(382, 323);
			this.Name = "PFRLetter";
			this.Text = "PFRLetter";
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);
        }
    }
}
