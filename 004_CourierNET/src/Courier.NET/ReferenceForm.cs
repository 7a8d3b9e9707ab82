/*
 * Shows one reference category from the engine as a searchable list, in one of three modes: pick
 * one entry, tick several entries, or just view. Each public show method first calls load, which
 * builds the columns and buttons from the category definition and then reads the entries through
 * reload. fillList rebuilds the visible rows from the cached entries whenever the search text
 * changes. Editable categories also get Add, Edit and Delete buttons, which write through
 * CourierRefEntry, set IsReferenceModified and reload the list. checkedKeys holds the tick state
 * across searches and reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;

namespace Courier.NET
{
    /// <summary>
    /// Справочник (категория из references.xml): просмотр с поиском, выбор одной или нескольких записей,
    /// для редактируемых категорий - добавление, изменение и удаление записей.
    /// </summary>
    public class ReferenceForm : Form
    {
        public CourierEngine Engine;
        /// <summary>
        /// Callers set CategoryName and may set Filter, which is passed unchanged to getAllEntries;
        /// SelectedKey picks the row to highlight and is replaced by the key of the last saved
        /// entry.
        /// </summary>
        public string CategoryName, Filter = "", SelectedKey;
        /// <summary>Записи справочника менялись в этом окне.</summary>
        public bool IsReferenceModified;

        /// <summary>
        /// MultiSelect is off, so selected() never has more than one row to choose from.
        /// </summary>
        private ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private TextBox searchBox = new TextBox { Dock = DockStyle.Top };
        private FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        private CourierReferenceCategory category;
        private List<CourierRefEntry> entries = new List<CourierRefEntry>();
        /// <summary>
        /// Ticks are kept by key here because fillList clears and rebuilds the items, which would
        /// otherwise drop them.
        /// </summary>
        private HashSet<string> checkedKeys = new HashSet<string>();

        public ReferenceForm()
        {
            Width = 700; Height = 480;
            StartPosition = FormStartPosition.CenterParent;
            searchBox.TextChanged += (s, e) => fillList();
            // A double-click accepts only in the selection modes, where load has set AcceptButton,
            // and only when a row is selected.
            list.DoubleClick += (s, e) => { if (list.SelectedItems.Count > 0 && AcceptButton != null) DialogResult = DialogResult.OK; };
            Controls.Add(list);
            Controls.Add(searchBox);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The panel flows right to left, so the first button added appears rightmost: on screen
        /// the order is Add, Edit, Delete, Cancel, Select.
        /// </summary>
        private Button addButton(string text, DialogResult result, EventHandler click = null)
        {
            Button b = new Button { Text = text, AutoSize = true, DialogResult = result };
            if (click != null) b.Click += click;
            buttons.Controls.Add(b);
            return b;
        }

        private void load(bool select)
        {
            category = Engine.ReferenceCategories.getCategory(CategoryName);
            Text = category == null ? CategoryName : category.Title;
            list.Columns.Clear();
            // The key column appears when the category is unknown, when the category asks for it,
            // or when the category has no other columns, so the list always has at least one
            // column; widths of zero or less fall back to 100 for the key and 150 for other
            // columns.
            if (category == null || category.Key.ShowKeyColumn || category.Columns.Count == 0)
                list.Columns.Add(category == null ? "Код" : category.Key.Title, category == null || category.Key.ColWidth <= 0 ? 100 : category.Key.ColWidth);
            if (category != null)
                foreach (CourierReferenceCategory.ReferenceColumn c in category.Columns)
                    list.Columns.Add(c.Title, c.ColWidth <= 0 ? 150 : c.ColWidth);
            if (select)
            {
                AcceptButton = addButton("Выбрать", DialogResult.OK);
                CancelButton = addButton("Отмена", DialogResult.Cancel);
            }
            else CancelButton = addButton("Закрыть", DialogResult.Cancel);
            if (category != null && category.IsEditable)
            {
                addButton("Удалить", DialogResult.None, (s, e) => deleteEntry());
                addButton("Изменить", DialogResult.None, (s, e) => { if (selected() != null) editEntry(selected()); });
                addButton("Добавить", DialogResult.None, (s, e) => editEntry(null));
            }
            // The button set is built before reload so the list is filled under the final layout.
            reload();
        }

        private void reload()
        {
            // Entries are read again from the database, so this picks up inserts, edits and
            // deletions; fillList then applies the current search text.
            entries = Engine.Reference.getAllEntries(CategoryName, Filter);
            fillList();
        }

        /// <summary>Строки справочника, содержащие текст поиска в коде или значениях.</summary>
        private void fillList()
        {
            list.BeginUpdate();
            // The tick state of the rows now shown is saved before they are cleared; keys hidden
            // by the search are not touched and keep their state.
            rememberChecked();
            list.Items.Clear();
            string text = searchBox.Text.Trim();
            foreach (CourierRefEntry entry in entries)
            {
                List<string> cells = new List<string>();
                // The column count is larger than the category's column count only when load added
                // the key column; for example, 2 category columns plus a key column give 3
                // columns, so the key becomes the first cell.
                if (list.Columns.Count > (category == null ? 0 : category.Columns.Count)) cells.Add(entry.Key);
                if (category != null) cells.AddRange(category.Columns.Select(c => entry.getColumnValue(c.Title)));
                // The search text matches the key even when the key column is hidden, and null
                // values count as empty; for example, "ooo" with key "A1" and value "OOO Vector"
                // keeps the row, while "zz" drops it.
                if (text != "" && !cells.Concat(new[] { entry.Key }).Any(c => (c ?? "").IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)) continue;
                ListViewItem item = new ListViewItem(cells.ToArray()) { Tag = entry };
                list.Items.Add(item);
                if (entry.Key == SelectedKey) item.Selected = true;
                item.Checked = checkedKeys.Contains(entry.Key);
            }
            list.EndUpdate();
        }

        private void rememberChecked()
        {
            foreach (ListViewItem item in list.Items)
                if (item.Checked) checkedKeys.Add(((CourierRefEntry)item.Tag).Key);
                else checkedKeys.Remove(((CourierRefEntry)item.Tag).Key);
        }

        private CourierRefEntry selected()
        {
            return list.SelectedItems.Count > 0 ? (CourierRefEntry)list.SelectedItems[0].Tag : null;
        }

        /// <summary>Запись справочника: код и значения столбцов (столбцы сверх четвертого - в последнем значении через табуляцию).</summary>
        private void editEntry(CourierRefEntry entry)
        {
            bool isNew = entry == null;
            // A new entry is created already bound to this category; this path runs only for
            // editable categories, so category is known to be non-null here.
            if (isNew) entry = new CourierRefEntry(Engine.Reference) { category = CategoryName };
            List<string> titles = new List<string> { category.Key.Title };
            titles.AddRange(category.Columns.Select(c => c.Title));
            List<string> values = new List<string> { entry.Key };
            values.AddRange(category.Columns.Select(c => isNew ? "" : entry.getColumnValue(c.Title)));
            // The dialog grows by 28 pixels for each field: the key plus every category column.
            using (Form dlg = new Form { Text = isNew ? "Новая запись" : "Изменение записи", Width = 460, Height = 90 + 28 * titles.Count,
                FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                List<TextBox> boxes = new List<TextBox>();
                for (int i = 0; i < titles.Count; i++)
                {
                    dlg.Controls.Add(new Label { Text = titles[i] + ":", Left = 10, Top = 12 + 28 * i, Width = 150 });
                    // When editing an existing entry the key box is read-only, so an update never
                    // changes the key.
                    TextBox box = new TextBox { Left = 165, Top = 10 + 28 * i, Width = 270, Text = values[i] ?? "", ReadOnly = i == 0 && !isNew };
                    boxes.Add(box);
                    dlg.Controls.Add(box);
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 280, Top = 14 + 28 * titles.Count };
                Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Left = 360, Top = 14 + 28 * titles.Count };
                dlg.Controls.AddRange(new Control[] { ok, cancel });
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                // Cancelling or leaving the key empty discards the edit with no database write.
                if (dlg.ShowDialog(this) != DialogResult.OK || boxes[0].Text.Trim() == "") return;
                // Values map by position to Value, Val2 and Val3, and any further values are
                // joined with tabs into Val4; for example, five columns a, b, c, d, e give Val4
                // "d\te".
                string[] v = boxes.Skip(1).Select(b => b.Text).ToArray();
                entry.Key = boxes[0].Text.Trim();
                entry.Value = v.Length > 0 ? v[0] : "";
                entry.Val2 = v.Length > 1 ? v[1] : "";
                entry.Val3 = v.Length > 2 ? v[2] : "";
                entry.Val4 = v.Length > 3 ? String.Join("\t", v.Skip(3)) : "";
            }
            if (isNew) entry.insert(); else entry.update();
            IsReferenceModified = true;
            // SelectedKey is updated before reload so the rebuilt list highlights the saved entry.
            SelectedKey = entry.Key;
            reload();
        }

        private void deleteEntry()
        {
            CourierRefEntry entry = selected();
            // Nothing happens if no row is selected or the user does not confirm.
            if (entry == null || MessageBox.Show(this, "Удалить запись " + entry.Key + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            entry.delete();
            IsReferenceModified = true;
            reload();
        }

        public CourierRefEntry showSelectSingleDialog()
        {
            load(true);
            // Returns null when the dialog is cancelled or when OK is pressed with no row
            // selected.
            return ShowDialog() == DialogResult.OK ? selected() : null;
        }

        /// <summary>Выбор нескольких записей; selectedKeys - отмеченные заранее.</summary>
        public List<CourierRefEntry> showSelectMiltipleDialog(HashSet<string> selectedKeys)
        {
            // CheckBoxes must be on before load fills the list; the caller's set is copied, so
            // their set is never changed.
            list.CheckBoxes = true;
            checkedKeys = new HashSet<string>(selectedKeys);
            load(true);
            if (ShowDialog() != DialogResult.OK) return null;
            // The visible rows are read once more so the last ticks are counted; the result holds
            // only keys present in the last loaded entries, so preset keys absent from the
            // category are left out.
            rememberChecked();
            return entries.Where(i => checkedKeys.Contains(i.Key)).ToList();
        }

        public void showViewDialog()
        {
            load(false);
            ShowDialog();
        }
    }
}
