/*
 * Collects search criteria from two text boxes and two optional date pickers and turns them into
 * an AND-joined SQL condition with a parameter dictionary. getSQLFilterExpression rebuilds the
 * parameters on each call, so getSQLFilterParams should be read after it. The period list only
 * sets the start date. The search button calls refreshDocList on the main GUI instance when one
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;

namespace MelveLin.VisualControls
{
    /// <summary>
    /// Панель поиска документов папки: имя файла, период по дате создания, описание.
    /// Условие SQL строится над строками папки (DOC_FILENAME, DOC_CREATE_DATE, DOC_DESCRIPTION) с параметрами.
    /// </summary>
    public class DefaultFilterPlugin : UserControl, IFilterPlugin
    {
        /// <summary>
        /// Replaced, not cleared, on each getSQLFilterExpression call; until the first call it is
        /// empty.
        /// </summary>
        protected Dictionary<string, object> parameters = new Dictionary<string, object>();
        public Label filenamelabel = new Label { Text = "Файл", AutoSize = true, Location = new Point(8, 12) };
        public TextBox FileNameEdit = new TextBox { Location = new Point(60, 8), Width = 160 };
        public Label label1 = new Label { Text = "с", AutoSize = true, Location = new Point(230, 12) };
        public DateTimePicker dateFromPicker = new DateTimePicker { Location = new Point(245, 8), Width = 110, Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        public Label label2 = new Label { Text = "по", AutoSize = true, Location = new Point(360, 12) };
        public DateTimePicker dateToPicker = new DateTimePicker { Location = new Point(380, 8), Width = 110, Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
        public ComboBox predefinedPeriodsCB = new ComboBox { Location = new Point(500, 8), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
        public Button searchButton = new Button { Text = "Найти", Location = new Point(630, 6) };
        public Label label4 = new Label { Text = "Описание", AutoSize = true, Location = new Point(8, 40) };
        public TextBox DescBox = new TextBox { Location = new Point(60, 36), Width = 430 };

        public DefaultFilterPlugin()
        {
            // While plugins are loading, the control is left with no items, handlers or child
            // controls.
            if (GenericPluginsManager.pluginsLoadingInProgress) return;
            predefinedPeriodsCB.Items.AddRange(new object[] { "[Любой период]", "Сегодня", "Неделя", "Месяц", "Год" });
            predefinedPeriodsCB.SelectedIndex = 0;
            predefinedPeriodsCB.SelectedIndexChanged += (s, e) => setPredefinedPeriod(predefinedPeriodsCB.SelectedIndex);
            FileNameEdit.TextChanged += DescBox_TextChanged;
            DescBox.TextChanged += DescBox_TextChanged;
            searchButton.Click += (s, e) => { if (GenericArmGUI.getInstance() != null) GenericArmGUI.getInstance().refreshDocList(); };
            Controls.AddRange(new Control[] { filenamelabel, FileNameEdit, label1, dateFromPicker, label2, dateToPicker, predefinedPeriodsCB, searchButton, DescBox, label4 });
            Size = new Size(800, 64);
        }

        void setPredefinedPeriod(int index)
        {
            // Index 0 unchecks both pickers; other indexes set only the start, for example index 2
            // gives today minus 7 days, and leave the end open.
            if (index <= 0) { setCustomPeriod(null, null); return; }
            DateTime today = DateTime.Today;
            setCustomPeriod(index == 1 ? today : index == 2 ? today.AddDays(-7) : index == 3 ? today.AddMonths(-1) : today.AddYears(-1), null);
        }

        protected void DescBox_TextChanged(object sender, EventArgs e)
        {
            TextBox box = sender as TextBox;
            // A filter box turns yellow while it holds text; the same handler serves both the file
            // name and description boxes.
            if (box != null) box.BackColor = box.Text == "" ? Color.White : Color.Yellow;
        }

        public virtual string getSQLFilterExpression()
        {
            parameters = new Dictionary<string, object>();
            List<string> conds = new List<string>();
            // The typed text goes in as a parameter, wrapped in % for a contains match.
            if (FileNameEdit.Text != "") { conds.Add(" DOC_FILENAME LIKE @fname "); parameters.Add("fname", "%" + FileNameEdit.Text + "%"); }
            if (dateFromPicker.Checked) { conds.Add(" DOC_CREATE_DATE>=@dateFrom "); parameters.Add("dateFrom", dateFromPicker.Value.Date); }
            // The end bound is exclusive and set to midnight after the chosen day, so end date D
            // gives DOC_CREATE_DATE < D+1 and includes everything created on D.
            if (dateToPicker.Checked) { conds.Add(" DOC_CREATE_DATE<@dateTo "); parameters.Add("dateTo", dateToPicker.Value.Date.AddDays(1)); }
            if (DescBox.Text != "") { conds.Add(" DOC_DESCRIPTION LIKE @desc "); parameters.Add("desc", "%" + DescBox.Text + "%"); }
            // With no criteria the result is an empty string rather than a condition.
            return string.Join(" AND ", conds);
        }

        public Dictionary<string, object> getSQLFilterParams() { return parameters; }

        public void setGUIEnabled(bool enabled) { Enabled = enabled; }

        public void init() { resetFilter(); }

        protected virtual void resetFilter()
        {
            FileNameEdit.Text = "";
            DescBox.Text = "";
            setCustomPeriod(null, null);
        }

        public void setCustomPeriod(DateTime? begin, DateTime? end)
        {
            // A null bound unchecks its picker and leaves the old value in place;
            // getSQLFilterExpression tests only Checked.
            dateFromPicker.Checked = begin != null;
            if (begin != null) dateFromPicker.Value = begin.Value;
            dateToPicker.Checked = end != null;
            if (end != null) dateToPicker.Value = end.Value;
        }
    }
}
