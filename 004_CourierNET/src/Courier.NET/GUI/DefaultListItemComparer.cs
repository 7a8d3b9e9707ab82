/*
 * Sorts list-view rows by the text of one column, comparing values as numbers when both cells
 * parse as decimals and as dates when both parse as dates. All other values compare as
 * case-insensitive strings. SortAscending reverses the order when false.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Сравнение строк списка по тексту колонки SortColumnIndex: числа - как числа, даты - как даты, прочее - как строки.
    /// </summary>
    public class DefaultListItemComparer : IComparer
    {
        public int SortColumnIndex;
        public bool SortAscending = true;

        public int Compare(object x, object y)
        {
            int res = compareTexts(cellText(x as ListViewItem), cellText(y as ListViewItem));
            // Descending order just negates the ascending result.
            return SortAscending ? res : -res;
        }

        private string cellText(ListViewItem item)
        {
            // A missing item or a row with too few columns compares as an empty string.
            if (item == null || SortColumnIndex >= item.SubItems.Count) return "";
            return item.SubItems[SortColumnIndex].Text;
        }

        public static int compareTexts(string a, string b)
        {
            decimal da, db;
            // Both texts must parse; "10" against "9" gives 10 > 9, whereas string order would put
            // "10" first. A number against plain text falls through to the later checks.
            if (decimal.TryParse(a, out da) && decimal.TryParse(b, out db)) return da.CompareTo(db);
            DateTime ta, tb;
            // Parsing uses the current culture, so the date formats that are accepted follow the
            // user's settings.
            if (DateTime.TryParse(a, out ta) && DateTime.TryParse(b, out tb)) return ta.CompareTo(tb);
            return String.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
