/*
 * Captures a ListView's column widths plus the sort column and direction, turns them into one
 * settings string and back, and reapplies the widths to a list. For example, widths 100 and 250
 * sorted descending on column 1 serialize to "100,250;1;0".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Состояние списка для сохранения в настройках: ширины колонок и колонка/направление сортировки.
    /// Строковый вид: "ширина1,ширина2,...;колонка;1|0".
    /// </summary>
    public class ListViewState
    {
        public List<int> ColWidths = new List<int>();
        public int SortColIndex;
        public bool SortAsc = true;

        public ListViewState() { }

        public ListViewState(ListView lv, int sortColIndex, bool sortAsc)
        {
            foreach (ColumnHeader col in lv.Columns) ColWidths.Add(col.Width);
            SortColIndex = sortColIndex;
            SortAsc = sortAsc;
        }

        public void setColWidths(ListView lv)
        {
            // Stops at the shorter of the two counts, so saved widths for columns that no longer
            // exist are ignored and extra columns keep their current width.
            for (int i = 0; i < lv.Columns.Count && i < ColWidths.Count; i++)
                lv.Columns[i].Width = ColWidths[i];
        }

        public static string serialize(ListViewState state)
        {
            return String.Join(",", state.ColWidths) + ";" + state.SortColIndex + ";" + (state.SortAsc ? "1" : "0");
        }

        public static ListViewState deserialize(string s)
        {
            string[] parts = s.Split(';');
            ListViewState state = new ListViewState();
            foreach (string w in parts[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                state.ColWidths.Add(int.Parse(w));
            // A string without all three parts keeps the defaults, column 0 ascending; a
            // non-numeric width or column index makes int.Parse throw.
            if (parts.Length > 2)
            {
                state.SortColIndex = int.Parse(parts[1]);
                state.SortAsc = parts[2] != "0";
            }
            return state;
        }
    }
}
