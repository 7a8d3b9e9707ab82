/*
 * Report form for incoming PFR letters, with the same sender-type filter as PFRLetter plus a
 * Ретроконверсия checkbox. The checkbox has two effects. getFilteredSegment adds a letter-category
 * condition to the query. initFilters, after the base has filled the template, replaces the
 * RETRO_CONVERSION marker with a caption.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Courier.NET.Reports
{
    public class PFRLetterIN : PFRReport
    {
        private System.Windows.Forms.CheckBox cbRetro;
        private System.ComponentModel.IContainer components = null;

        public PFRLetterIN()
            : base()
        {
            InitializeComponent();

        }

        protected override PFRReport.PfrZaprosType[] getFiltersList()
        {
            string[] arr = { "Все типы", "ПФР", "УДЦ" };

            return PFRReport.PfrZaprosType.createFromArray(arr);
        }

        protected override string getFilteredSegment()
        {
            string s = "";

            if (cbVersion.SelectedIndex > 0) s += string.Format(" AND ABN_TYPE='{0}' ", cbVersion.SelectedItem.ToString());
            // The two conditions stack. Index 1 with the box checked gives " AND ABN_TYPE='ПФР'
            // AND [категорияПисьма]='Ретроконверсия' ".
            if (cbRetro.Checked) s += " AND [категорияПисьма]='Ретроконверсия' ";

            return s;
        }

        protected override void initFilters(ref string rdl)
        {
            base.initFilters(ref rdl);
            // When the box is unchecked, the marker is replaced by an empty string, so the report
            // shows no retro caption.
            rdl = rdl.Replace("/*RETRO_CONVERSION*/", cbRetro.Checked ? "Только ретроконверсия" : "");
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
			this.cbRetro = new System.Windows.Forms.CheckBox();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			this.label5.ForeColor = System.Drawing.Color.Black;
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
			this.groupBox4.Size = new System.Drawing.Size(379, 67);
			this.SortingBox.ForeColor = System.Drawing.Color.Black;
			this.SortingBox.Size = new System.Drawing.Size(349, 21);
			this.groupBox5.Controls.Add(this.cbRetro);
			this.groupBox5.ForeColor = System.Drawing.Color.Black;
			this.groupBox5.Size = new System.Drawing.Size(379, 91);
			this.groupBox5.Controls.SetChildIndex(this.cbRetro, 0);
			this.groupBox5.Controls.SetChildIndex(this.cbVersion, 0);
			this.groupBox5.Controls.SetChildIndex(this.label5, 0);
			this.groupBox5.Controls.SetChildIndex(this.label4, 0);
			this.groupBox5.Controls.SetChildIndex(this.onlyForCurrAbnBox, 0);
			this.groupBox5.Controls.SetChildIndex(this.INNNPBox, 0);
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
			// cbRetro
			// 
			this.cbRetro.AutoSize = true;
			this.cbRetro.Location = new System.Drawing.Point(15, 63);
			this.cbRetro.Name = "cbRetro";
			this.cbRetro.Size = new System.Drawing.Size(110, 17);
			this.cbRetro.TabIndex = 14;
			this.cbRetro.Text = "Ретроконверсия";
			this.cbRetro.UseVisualStyleBackColor = true;
			// 
			// PFRLetterIN
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(379, 319);
			this.Name = "PFRLetterIN";
			this.Text = "PFRLetterIN";
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);
        }
    }
}
