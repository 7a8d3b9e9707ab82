/*
 * Base report form for PFR document lists, built on GenericFileReport. The constructor drops the
 * last sorting choice and fills cbVersion from the virtual getFiltersList, so subclasses decide
 * the items. initFilters then rewrites markers in the RDL report text: ORDERBY, EXT_INFO,
 * WHERE_EXTRA, HEADER_TEXT2 and HEADER_ABN. WHERE_EXTRA is built in this order: the user's extra
 * condition text, then the virtual getFilteredSegment fragment, then the local-organization test
 * from getLocalOnly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Courier.NET.engine;
using MelveLin.util;
using System.Data.SqlServerCe;

namespace Courier.NET.Reports
{
    public class PFRReport : GenericFileReport
    {
        protected System.Windows.Forms.Label label5;
        protected System.Windows.Forms.ComboBox cbVersion;
        private System.ComponentModel.IContainer components = null;

        public PFRReport()
            : base()
        {
            InitializeComponent();

            // Removes the last item GenericFileReport put into SortingBox. initFilters maps only
            // indices 0 and 1 to columns and falls back to DOC_ID for any other index.
            this.SortingBox.Items.RemoveAt(SortingBox.Items.Count - 1);

            cbVersion.Items.Clear();
            cbVersion.Items.AddRange(getFiltersList());
            // Each filter list in these reports starts with "Все типы", and every
            // getFilteredSegment treats index 0 as no filter.
            cbVersion.SelectedIndex = 0;

        }

        /// <summary>
        /// Combo box item that pairs display text with an optional code. ToString returns text, so
        /// the ComboBox shows it. value stays null when the one-argument constructor is used, as
        /// createFromArray does.
        /// </summary>
        public class PfrZaprosType
        {
            public string text;
            public string value;

            public PfrZaprosType(string txt)
            {
                text = txt;
            }

            public PfrZaprosType(string txt, string v): this(txt)
            {
            	value = v;
            }

            public override string ToString()
            {
                return text;
            }

            public static PfrZaprosType[] createFromArray(string[] arr)
            {
               List<PfrZaprosType> lst = new List<PfrZaprosType>();

               foreach (string s in arr) lst.Add(new PfrZaprosType(s));

               return lst.ToArray();
            }
        }

		/// <summary>
		/// Filter items for the base report. getFilteredSegment uses their display text as-is as
		/// the DT_VERSION value.
		/// </summary>
		protected virtual PfrZaprosType[] getFiltersList()
		{
			string[] arr = { "Все типы", "АДВ", "ДСВ-1", "ДСВ-3", "ЗВУК", "ЗПФ", "ИСЗЛ1997", "ИСЗЛ2001", "ИСЗЛ2002",
				"ИСЗЛ2010", "ИСЗЛПенсия", "РСВ", "СПВ-1", "СПВ-2", "СЗВ-СТАЖ", "ЕФС-1", "ЗПЭД", "ОДВ-1", "РСВ_2014", "РСВ_2015",
				"СЗВ-ИСХ", "СЗВ-КОРР", "СЗВ-М", "УПУП", "УПРУП", "СЗВ-К"
			};

			return PfrZaprosType.createFromArray(arr);
		}

		protected override void initFilters(ref string rdl)
		{
			
			// DOC_ID is the order used when SortingBox has no selection (index -1) or an index
			// above 1.
			string orderColumn = "DOC_ID";

			switch (this.SortingBox.SelectedIndex)
			{
				case 0: orderColumn = "DOC_CREATE_DATE"; break;
				case 1: orderColumn = "DOC_FILENAME"; break;
			}

			//ORDERBY
			rdl = rdl.Replace("/*ORDERBY*/", "ORDER BY " + orderColumn + (SortAscBox.Checked ? " ASC" : " DESC"));

			//EXT_INFO
			string info = "";
			// The label text is spliced into the format string itself, giving for example
			// "Сортировка: <sort item>, Тип сведений ПФР: Все типы".
			if (SortingBox.SelectedItem != null) info += string.Format("Сортировка: {0}, " + this.label5.Text + " {1}", SortingBox.SelectedItem, cbVersion.SelectedItem);

			//WHERE_EXTRA
			string whereExtra = this.extraConditions.Text;
			// User text gets a leading AND, so "DOC_ID>5" becomes " AND DOC_ID>5". The type
			// fragment is appended after it.
			if (!string.IsNullOrEmpty(whereExtra)) whereExtra = " AND " + whereExtra;
			whereExtra += getFilteredSegment();
			// getLocalOnly receives the text built so far so it can check whether it already ends
			// in "and".
			whereExtra += getLocalOnly(whereExtra);

			if (this.onlyForCurrAbnBox.Checked) info += ", только по текущей организации";
			rdl = rdl.Replace("/*EXT_INFO*/", info);

			RennefenLogger.info("WHERE_EXTRA: " + whereExtra);
			rdl = rdl.Replace("/*WHERE_EXTRA*/", whereExtra);

			//HEADER_TEXT2
			rdl = rdl.Replace("/*HEADER_TEXT2*/", "За период с " + this.fromDate.Value.ToString("dd.MM.yyyy") + " по " + this.toDate.Value.ToString("dd.MM.yyyy"));

			//HEADER_ABN
			string org_code = ((CourierEngine)engine).LocalOrganization.code;
			rdl = rdl.Replace("/*HEADER_ABN*/", "Регистрационный номер страхователя: " + org_code);
		}

		/// <summary>
		/// Index 0 yields an empty string. Any other selection becomes " AND
		/// DT_VERSION='&lt;text&gt;' ", using the item's display text.
		/// </summary>
		protected virtual string getFilteredSegment()
		{
			string s = "";

			if (cbVersion.SelectedIndex > 0)
			{
				s = string.Format(" AND DT_VERSION='{0}' ", cbVersion.SelectedItem.ToString());
			}

			return s;
		}

		/// <summary>
		/// Returns the ABN_CODE_SND condition only when the checkbox is on and the organization
		/// code has at least 7 characters; otherwise it returns an empty string. If s ends with
		/// "and" (case-insensitive, trailing spaces trimmed), the joining " and " is left out. For
		/// example, "x=1 and" is followed by " ABN_CODE_SND='…'".
		/// </summary>
		private string getLocalOnly(string s)
		{
			string r = "";

			string org_code = ((CourierEngine)engine).LocalOrganization.code;

			if (this.onlyForCurrAbnBox.Checked && org_code != null && org_code.Length >= 7)
			{
				string abn = org_code;
				string or_str = string.Format("ABN_CODE_SND='{0}'", abn.Replace("'", "''"));

				if (s.ToLower().Trim().EndsWith("and"))
				{
					r = " " + or_str;
				}
				else
				{
					r = " and " + or_str;
				}
				
			}

			Console.WriteLine("getFilteredSegment WHERE: " + r);


			return r;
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
			this.cbVersion = new System.Windows.Forms.ComboBox();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			this.toDate.ForeColor = System.Drawing.Color.Black;
			this.fromDate.ForeColor = System.Drawing.Color.Black;
			this.extraConditions.ForeColor = System.Drawing.Color.Black;
			this.toolTip1.SetToolTip(this.extraConditions, "Поля для прямого ввода дополнительных условий в SQL-запрос.\nПожалуйста, исполь" +
        "зуйте это поле лишь при четком понимании структуры БД и SQL-синтаксиса!");
			this.groupBox4.ForeColor = System.Drawing.Color.Black;
			this.groupBox4.Location = new System.Drawing.Point(0, 137);
			this.groupBox4.Size = new System.Drawing.Size(373, 67);
			this.SortingBox.ForeColor = System.Drawing.Color.Black;
			this.SortingBox.Size = new System.Drawing.Size(349, 21);
			this.groupBox5.Controls.Add(this.label5);
			this.groupBox5.Controls.Add(this.cbVersion);
			this.groupBox5.ForeColor = System.Drawing.Color.Black;
			this.groupBox5.Size = new System.Drawing.Size(373, 89);
			this.groupBox5.Controls.SetChildIndex(this.cbVersion, 0);
			this.groupBox5.Controls.SetChildIndex(this.label5, 0);
			this.groupBox5.Controls.SetChildIndex(this.label4, 0);
			this.groupBox5.Controls.SetChildIndex(this.onlyForCurrAbnBox, 0);
			this.groupBox5.Controls.SetChildIndex(this.INNNPBox, 0);
			this.onlyForCurrAbnBox.ForeColor = System.Drawing.Color.Black;
			this.onlyForCurrAbnBox.Location = new System.Drawing.Point(11, 64);
			this.toolTip1.SetToolTip(this.onlyForCurrAbnBox, "Формирует отчет только по текущему абоненту\r\n(имеет смысл, если в БД за организ" +
        "цией зарегистрировано несколько страхователей)");
			this.label4.ForeColor = System.Drawing.Color.Black;
			this.label4.Location = new System.Drawing.Point(185, 16);
			this.label4.Visible = false;
			this.toolTip1.SetToolTip(this.label4, "Данный фильтр действует лишь там, где имеет смысл\n(например, для НБО и ИОН, от" +
        "правленных УП).\nВ остальных случаях может давать пустой отчет.");
			this.INNNPBox.ForeColor = System.Drawing.Color.Black;
			this.INNNPBox.Location = new System.Drawing.Point(132, 2);
			this.INNNPBox.Size = new System.Drawing.Size(30, 20);
			this.INNNPBox.Visible = false;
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
			this.label5.Location = new System.Drawing.Point(6, 19);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(109, 13);
			this.label5.TabIndex = 12;
			this.label5.Text = "Тип сведений ПФР:";
			// 
			// cbVersion
			// 
			this.cbVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbVersion.FormattingEnabled = true;
			this.cbVersion.Location = new System.Drawing.Point(10, 37);
			this.cbVersion.Name = "cbVersion";
			this.cbVersion.Size = new System.Drawing.Size(350, 21);
			this.cbVersion.TabIndex = 13;
			// 
			// PFRReport
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(373, 339);
			this.Name = "PFRReport";
			this.Text = "GenericPFRReport";
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
