/*
 * Generic list picker. Callers define columns with fillColumns and add ListViewItems whose Tag
 * holds the object to return. They then call selectItem to get one row or selectItems to get the
 * checked rows. The result comes from the OK and Cancel buttons, from Enter and Escape, or from a
 * double-click on a row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Диалог выбора элемента (или нескольких отмеченных элементов) из списка.
    /// Вызывающий код заполняет колонки (fillColumns) и строки (list.Items, Tag - выбираемый объект).
    /// </summary>
    public class SelectListItemForm : Form
    {
        public ListView list;
        private Button okButton, cancelButton;

        public SelectListItemForm()
        {
            Text = "Выбор";
            Width = 500; Height = 350;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            // A double-click with no row selected does nothing; setting DialogResult closes the
            // modal dialog as OK.
            list.DoubleClick += (s, e) => { if (list.SelectedItems.Count > 0) { DialogResult = DialogResult.OK; } };
            okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Top };
            cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Top };
            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            // The Right anchor keeps each button at a fixed distance from the panel's right edge
            // when the docked panel is resized with the form.
            okButton.Location = new System.Drawing.Point(bottom.Width - 170, 6);
            cancelButton.Location = new System.Drawing.Point(bottom.Width - 85, 6);
            bottom.Controls.Add(okButton);
            bottom.Controls.Add(cancelButton);
            Controls.Add(list);
            Controls.Add(bottom);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public void fillColumns(params string[] titles)
        {
            list.Columns.Clear();
            foreach (string t in titles)
                list.Columns.Add(t, Math.Max(100, (Width - 40) / titles.Length));
        }

        /// <summary>Показывает диалог; возвращает Tag выбранной строки или null при отмене.</summary>
        public object selectItem()
        {
            // Preselects the first row so OK works without a click; an empty list makes the method
            // return null.
            if (list.SelectedItems.Count == 0 && list.Items.Count > 0) list.Items[0].Selected = true;
            if (ShowDialog() != DialogResult.OK || list.SelectedItems.Count == 0) return null;
            return list.SelectedItems[0].Tag;
        }

        /// <summary>Показывает список с флажками; возвращает Tag отмеченных строк или null при отмене.</summary>
        public List<T> selectItems<T>()
        {
            // Turns on checkboxes, so only checked rows count, not highlighted ones; rows whose
            // Tag is not a T are dropped from the result.
            list.CheckBoxes = true;
            if (ShowDialog() != DialogResult.OK) return null;
            List<T> res = new List<T>();
            foreach (ListViewItem item in list.CheckedItems)
                if (item.Tag is T) res.Add((T)item.Tag);
            return res;
        }
    }
}
