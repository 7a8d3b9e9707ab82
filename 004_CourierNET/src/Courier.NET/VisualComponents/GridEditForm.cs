/*
 * Opens a modal dialog for one DataGridView row: each visible column gets a label and an editor
 * named after the column, a CheckBox for checkbox columns and a TextBox otherwise.
 * AddExtraHandlers fires after the editors exist and before the dialog is shown, so subscribers
 * can find them by name. After OK the editors are looked up by column name again and their values
 * are written into the row's cells. Hidden and read-only columns are skipped, and Cancel leaves
 * the row unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Редактирование строки таблицы без своей формы строки: по полю на каждый видимый столбец.
    /// </summary>
    public class GridEditForm : Form
    {
        /// <summary>вызывается после создания полей (sender - эта форма), чтобы подключить свои обработчики</summary>
        public event EventHandler AddExtraHandlers;

        public bool editRow(DataGridView grid, int index)
        {
            DataGridViewRow row = grid.Rows[index];
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (DataGridViewColumn col in grid.Columns)
            {
                if (!col.Visible) continue;
                // Equals(value, true) ticks the box only for a boxed true; null, DBNull or any
                // other value leaves it unchecked.
                Control editor = col is DataGridViewCheckBoxColumn
                    ? (Control)new CheckBox { Name = col.Name, Checked = Equals(row.Cells[col.Index].Value, true) }
                    : new TextBox { Name = col.Name, Text = Convert.ToString(row.Cells[col.Index].Value), Dock = DockStyle.Fill, ReadOnly = col.ReadOnly };
                table.Controls.Add(new Label { Text = col.HeaderText, AutoSize = true });
                table.Controls.Add(editor);
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(table);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            // Height grows 30 px per column plus 60, counting hidden columns too. Example: 10
            // columns give 360, and 18 or more hit the 600 cap, beyond which the table's
            // AutoScroll takes over.
            ClientSize = new Size(500, Math.Min(600, 30 * grid.Columns.Count + 60));
            StartPosition = FormStartPosition.CenterParent;
            if (AddExtraHandlers != null) AddExtraHandlers(this, EventArgs.Empty);
            if (ShowDialog() != DialogResult.OK) return false;
            foreach (DataGridViewColumn col in grid.Columns)
            {
                Control[] found = table.Controls.Find(col.Name, false);
                // Hidden columns have no editor, so Find returns nothing. Read-only columns are
                // shown but never written back.
                if (found.Length == 0 || col.ReadOnly) continue;
                // TextBox values go back as strings whatever the column's value type; checkbox
                // values go back as bool.
                row.Cells[col.Index].Value = found[0] is CheckBox ? (object)((CheckBox)found[0]).Checked : found[0].Text;
            }
            return true;
        }
    }
}
