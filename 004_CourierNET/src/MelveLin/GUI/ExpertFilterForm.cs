/*
 * Provides a single floating column-filter window and a subclass that filters the current document
 * list by text typed for each column. The base constructor registers each new instance in a static
 * field and clears it on close, so isActive tells whether such a window is open and visible.
 * refreshFiltersSet rebuilds one text box per list column. The Apply button filters the GUI's
 * loaded rows and refills the list with the rows that pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelveLin.engine;

namespace MelveLin.GUI
{
    /// <summary>
    /// Плавающее окно фильтров по столбцам списка документов (одно на приложение).
    /// </summary>
    public class ColumnFiltersForm : Form
    {
        public static ColumnFiltersForm filtersForm;

        public ColumnFiltersForm()
        {
            // The most recently created window is the one registered.
            filtersForm = this;
            FormClosed += (s, e) => filtersForm = null;
        }

        public static bool isActive()
        {
            return filtersForm != null && !filtersForm.IsDisposed && filtersForm.Visible;
        }

        /// <summary>Поля фильтров по столбцам вида списка; reset - очистить введенные условия.</summary>
        public virtual void refreshFiltersSet(GenericArmDocListView view, bool reset) { }
    }

    /// <summary>
    /// Фильтр по столбцам: в списке остаются строки, в ячейках которых есть введенные подстроки.
    /// </summary>
    public class ExpertFilterForm : ColumnFiltersForm
    {
        private TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        private List<TextBox> boxes = new List<TextBox>();

        public ExpertFilterForm()
        {
            Text = "Фильтр по столбцам";
            Width = 360; Height = 320;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Button apply = new Button { Text = "Применить", Dock = DockStyle.Bottom };
            apply.Click += (s, e) => apply_();
            Controls.Add(fields);
            Controls.Add(apply);
        }

        public override void refreshFiltersSet(GenericArmDocListView view, bool reset)
        {
            // Typed texts are kept by position, so a refresh without reset restores them. With old
            // texts {"a", "", "b"} and four columns, the first three boxes get those texts and the
            // fourth starts empty.
            List<string> old = boxes.Select(b => b.Text).ToList();
            fields.Controls.Clear();
            boxes.Clear();
            foreach (Courier.NET.engine.CourierDocListColumn c in view.Columns)
            {
                TextBox box = new TextBox { Dock = DockStyle.Fill, Text = !reset && boxes.Count < old.Count ? old[boxes.Count] : "" };
                fields.Controls.Add(new Label { Text = String.IsNullOrEmpty(c.title) ? c.name : c.title, AutoSize = true });
                fields.Controls.Add(box);
                boxes.Add(box);
            }
        }

        private void apply_()
        {
            GenericArmGUI gui = GenericArmGUI.getInstance();
            // A row stays only if each box is empty or the cell at the same index contains its
            // text, ignoring case. A non-empty box at an index beyond the row's cells drops the
            // row.
            List<CourierListRow> rows = gui.documents.Where(r => boxes.Select((b, i) => b.Text == "" ||
                i < r.cells.Count && (r.cells[i].text ?? "").IndexOf(b.Text, StringComparison.CurrentCultureIgnoreCase) >= 0).All(ok => ok)).ToList();
            gui.abortCurrentListFilling = false;
            gui.fillDocList(rows);
            gui.abortCurrentListFilling = true;
            gui.totalDocsCount = gui.documents.Count;
        }
    }
}
