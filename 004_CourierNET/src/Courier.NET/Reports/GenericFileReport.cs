/*
 * Produces a document report from an RDL template. showReport reads the template (a
 * provider-specific copy under reports/SQL when the provider is "SQL" and that file exists) and
 * expands its includes. It then shows this form modally to collect the period, sort order, filters
 * and extra SQL. After OK, initFilters swaps the placeholder comments in the RDL text for an ORDER
 * BY, extra WHERE conditions and header strings. The result is rendered in an RdlViewForm with the
 * engine's database connection and dateFrom/dateTo parameters. Subclasses can override initFilters
 * or moreWhere to change the substitutions or add conditions.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using ReportingCloud.Engine;
using ReportingCloud.Viewer;

namespace Courier.NET.Reports
{
    /// <summary>
    /// Отчет по документам (файлам) БД. Форма параметров: период, сортировка, только по текущей организации, ИНН НП,
    /// дополнительные условия SQL. Описание отчета - RDL-файл reports/reportName (для MS SQL - reports/SQL/reportName,
    /// если есть); в его тексте метки /*WHERE_EXTRA*/, /*ORDERBY*/, /*EXT_INFO*/, /*HEADER_TEXT2*/, /*HEADER_ABN*/
    /// заменяются по параметрам (initFilters), запросы получают параметры @dateFrom и @dateTo (день после конца периода).
    /// </summary>
    public class GenericFileReport : Form, IReportForm
    {
        protected GroupBox groupBox3, groupBox4, groupBox5, groupBox6;
        protected DateTimePicker fromDate, toDate;
        protected ComboBox SortingBox;
        protected CheckBox SortAscBox, onlyForCurrAbnBox;
        protected Label label4;
        protected TextBox INNNPBox, extraConditions;
        protected ToolTip toolTip1 = new ToolTip();
        protected Button okBtn, cancelBtn;
        /// <summary>
        /// The engine singleton. initFilters and moreWhere cast it to CourierEngine, so the running
        /// engine must be one.
        /// </summary>
        protected GenericArmEngine engine;

        /// <summary>
        /// Template file name relative to reports/. It must be set before showReport is called.
        /// </summary>
        public string reportName { get; set; }

        public GenericFileReport()
        {
            engine = GenericArmEngine.Instance;
            Text = "Параметры отчета";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(371, 295);

            groupBox3 = group("Период", 48);
            // The default period runs from the first day of the current month to today.
            DateTime now = DateTime.Today;
            fromDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(30, 18), Width = 110, Value = new DateTime(now.Year, now.Month, 1) };
            toDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(175, 18), Width = 110, Value = now };
            groupBox3.Controls.AddRange(new Control[] { new Label { Text = "с", Location = new Point(12, 22), AutoSize = true },
                fromDate, new Label { Text = "по", Location = new Point(150, 22), AutoSize = true }, toDate });

            groupBox5 = group("Фильтры", 69);
            label4 = new Label { Text = "ИНН НП:", Location = new Point(11, 22), AutoSize = true };
            INNNPBox = new TextBox { Location = new Point(70, 19), Width = 80, MaxLength = 12 };
            onlyForCurrAbnBox = new CheckBox { Text = "Только по текущей организации", Location = new Point(11, 44), AutoSize = true };
            groupBox5.Controls.AddRange(new Control[] { label4, INNNPBox, onlyForCurrAbnBox });

            groupBox4 = group("Сортировка", 67);
            SortingBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(11, 18), Width = 349 };
            // The order of these entries matches orderColumns in initFilters index for index.
            SortingBox.Items.AddRange(new object[] { "По дате создания", "По имени файла", "По ИНН НП" });
            SortingBox.SelectedIndex = 0;
            SortAscBox = new CheckBox { Text = "По возрастанию", Checked = true, Location = new Point(11, 43), AutoSize = true };
            groupBox4.Controls.AddRange(new Control[] { SortingBox, SortAscBox });

            groupBox6 = group("Дополнительные условия (SQL)", 46);
            extraConditions = new TextBox { Location = new Point(11, 18), Width = 349 };
            groupBox6.Controls.Add(extraConditions);

            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            okBtn = new Button { Text = "OK", Image = GenericArmGUI.OKBtnImg, ImageAlign = ContentAlignment.MiddleLeft, Size = new Size(85, 26), Location = new Point(185, 8) };
            cancelBtn = new Button { Text = "Отмена", Image = GenericArmGUI.CancelBtnImg, ImageAlign = ContentAlignment.MiddleLeft, Size = new Size(85, 26), Location = new Point(276, 8), DialogResult = DialogResult.Cancel };
            okBtn.Click += okBtn_Click;
            buttons.Controls.AddRange(new Control[] { okBtn, cancelBtn });
            // Dock=Top: последняя добавленная группа - верхняя
            Controls.AddRange(new Control[] { buttons, groupBox6, groupBox4, groupBox5, groupBox3 });
            AcceptButton = okBtn;
            CancelButton = cancelBtn;
        }

        static GroupBox group(string text, int height)
        {
            return new GroupBox { Text = text, Dock = DockStyle.Top, Height = height };
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            // Only the date parts are compared, so a period of one day passes. For an inverted
            // period DialogResult stays unset and the dialog stays open.
            if (fromDate.Value.Date > toDate.Value.Date)
            {
                GenericArmGUI.getInstance().showWarningMessage("Неверно задан период отчета: дата начала позже даты окончания!", null);
                return;
            }
            // Setting DialogResult closes the modal dialog and makes ShowDialog in showReport
            // return OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>Спрашивает параметры, подставляет их в описание отчета и показывает отчет</summary>
        public bool showReport(string[] parameters)
        {
            string rdl;
            try
            {
                string path = "reports/" + reportName;
                // Here the relative path resolves against the current directory.
                if (engine.dbProv == "SQL" && File.Exists("reports/SQL/" + reportName)) path = "reports/SQL/" + reportName;
                rdl = File.ReadAllText(path);
                RdlViewForm.processInclude(ref rdl);
            }
            catch (Exception ex)
            {
                // Failures while loading or expanding the template are reported before the
                // parameter dialog appears.
                GenericArmGUI.getInstance().showErrorMessage("Ошибка генерации отчета", ex);
                return false;
            }
            // Cancel, or closing the window, returns false without building anything.
            if (ShowDialog() != DialogResult.OK) return false;

            initFilters(ref rdl);
            using (RdlViewForm form = new RdlViewForm())
            {
                try
                {
                    EngineConfig.ExternalDBConnection = engine.getDBConnection();
                    form.viewer.ShowParameterPanel = false;
                    // dateTo is the day after the chosen end date, so a query filtering with <
                    // @dateTo takes in the whole last day; an end date of the 31st is sent as the
                    // 1st of the next month. The parameter panel is hidden, so these values cannot
                    // be changed in the viewer.
                    form.viewer.Parameters = "dateFrom=" + fromDate.Value.ToString("yyyy-MM-dd") + "&dateTo=" + toDate.Value.AddDays(1).ToString("yyyy-MM-dd");
                    form.viewer.SourceRdl = rdl;
                    form.viewer.Rebuild();
                    // The window caption comes from the report's own description, which is
                    // available only after Rebuild.
                    form.Text = form.viewer.ReportDescription;
                }
                catch (Exception ex)
                {
                    GenericArmGUI.getInstance().showErrorMessage("Ошибка генерации отчета", ex);
                    return false;
                }
                // Any error while building returns false before the viewer is shown. The using
                // block disposes the viewer form on every path.
                form.ShowDialog();
            }
            return true;
        }

        /// <summary>Подставляет в текст отчета сортировку, условия отбора и заголовки</summary>
        protected virtual void initFilters(ref string rdl)
        {
            string[] orderColumns = { "DOC_CREATE_DATE", "DOC_FILENAME", "ИНННП" };
            // Indexes 0, 1 and 2 sort by creation date, file name and INN. With nothing selected
            // the sort falls back to DOC_ID. For example, file name with ascending unchecked gives
            // "ORDER BY DOC_FILENAME DESC".
            string order = SortingBox.SelectedIndex >= 0 ? orderColumns[SortingBox.SelectedIndex] : "DOC_ID";
            rdl = rdl.Replace("/*ORDERBY*/", "ORDER BY " + order + (SortAscBox.Checked ? " ASC" : " DESC"));

            string wh = extraConditions.Text.Trim();
            // Parentheses keep an OR typed by the user from escaping the AND: "A=1 OR B=2" becomes
            // " AND (A=1 OR B=2)". An empty field stays empty, so the placeholder is simply
            // removed.
            if (wh.Length > 0) wh = " AND (" + wh + ")";
            // The form's filter conditions are appended after the user's text, and the combined
            // string is logged before substitution.
            moreWhere(rdl, ref wh);
            RennefenLogger.info("WHERE_EXTRA: " + wh);
            rdl = rdl.Replace("/*WHERE_EXTRA*/", wh);

            // The summary line repeats the chosen sort and active filters for the report header.
            string info = "Сортировка: " + SortingBox.SelectedItem;
            if (onlyForCurrAbnBox.Checked) info += ", только по текущей организации";
            if (INNNPBox.Text.Trim().Length > 0) info += ", ИНН НП " + INNNPBox.Text.Trim();
            rdl = rdl.Replace("/*EXT_INFO*/", info);
            rdl = rdl.Replace("/*HEADER_TEXT2*/", "За период с " + fromDate.Value.ToString("dd.MM.yyyy") + " по " + toDate.Value.ToString("dd.MM.yyyy"));
            CourierAbonent org = ((CourierEngine)engine).LocalOrganization;
            // The header names the local organization followed by its code in parentheses.
            rdl = rdl.Replace("/*HEADER_ABN*/", org.Name + " (" + org.code + ")");
        }

        /// <summary>Условия отбора по фильтрам формы, добавляемые к wh (r - текст отчета)</summary>
        protected virtual void moreWhere(string r, ref string wh)
        {
            if (onlyForCurrAbnBox.Checked)
                wh += string.Format(" AND (DOC_SENDER_ABN_ID={0} OR DOC_RECIPIENT_ABN_ID={0})", ((CourierEngine)engine).LocalOrganization.Id);
            if (INNNPBox.Text.Trim().Length > 0)
                wh += " AND (ИНННП='" + INNNPBox.Text.Trim().Replace("'", "''") + "')";
        }

        protected override void Dispose(bool disposing)
        {
            // toolTip1 is not in the Controls collection, so it is disposed here explicitly.
            if (disposing) toolTip1.Dispose();
            base.Dispose(disposing);
        }
    }
}
