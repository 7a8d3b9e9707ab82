/*
 * ListView that, once OwnerDraw is turned on by its user, paints Details rows itself. Headers, and
 * every item outside Details view, keep default drawing. In Details, each subitem fills its cell:
 * a vertical gradient for selected rows, the item's own BackColor when it differs from the list's,
 * and otherwise alternating Even/Odd colours by row index. Column 0 also draws the checkbox and
 * the small image before the text. The text is grey for rows where IsItemGrayed returns true.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Список с чередующимся фоном строк, градиентом выделенных строк и "серыми" (недоступными) строками.
    /// Раскраска работает при OwnerDraw = true в режиме Details.
    /// </summary>
    public class RennefenListView : ListView
    {
        /// <summary>
        /// EvenBackColor and OddBackColor are both white by default, so rows alternate only after a
        /// caller changes one of them.
        /// </summary>
        public Color EvenBackColor = Color.White;
        public Color OddBackColor = Color.White;
        public Color SelectedItemColor1 = SystemColors.Highlight;
        public Color SelectedItemColor2 = SystemColors.Highlight;
        /// <summary>Строки, для которых функция возвращает true, рисуются серым текстом.</summary>
        public Func<ListViewItem, bool> IsItemGrayed;

        public RennefenListView()
        {
            // Double buffering, with all painting in WM_PAINT, keeps the per-cell fills from
            // flickering.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // In Details, DrawDefault stays false, so the work falls to OnDrawSubItem for every
            // cell.
            if (View != View.Details) e.DrawDefault = true;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            ListViewItem item = e.Item;
            Rectangle r = e.Bounds;
            if (item.Selected)
            {
                using (Brush b = new LinearGradientBrush(new Rectangle(r.X, r.Y, r.Width, r.Height + 1), SelectedItemColor1, SelectedItemColor2, LinearGradientMode.Vertical))
                    e.Graphics.FillRectangle(b, r);
            }
            else
            {
                // Example: with default item colours, row 0 gets EvenBackColor and row 1
                // OddBackColor; an item given its own BackColor keeps it on every row.
                Color back = item.BackColor != BackColor ? item.BackColor : (item.Index % 2 == 0 ? EvenBackColor : OddBackColor);
                using (Brush b = new SolidBrush(back)) e.Graphics.FillRectangle(b, r);
            }
            int x = r.X + 2;
            if (e.ColumnIndex == 0)
            {
                if (CheckBoxes)
                {
                    // 13 px is the checkbox glyph size used to centre it vertically; the text then
                    // moves 16 px right.
                    CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(x, r.Y + (r.Height - 13) / 2),
                        item.Checked ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
                    x += 16;
                }
                Image img = null;
                if (SmallImageList != null)
                {
                    // ImageIndex wins when valid; ImageKey is tried only when the index is out of
                    // range.
                    if (item.ImageIndex >= 0 && item.ImageIndex < SmallImageList.Images.Count) img = SmallImageList.Images[item.ImageIndex];
                    else if (!String.IsNullOrEmpty(item.ImageKey) && SmallImageList.Images.ContainsKey(item.ImageKey)) img = SmallImageList.Images[item.ImageKey];
                }
                if (img != null) e.Graphics.DrawImage(img, x, r.Y + (r.Height - img.Height) / 2, img.Width, img.Height);
                // x moves past the image slot even when this item has no image, so text stays
                // aligned across rows.
                if (SmallImageList != null) x += SmallImageList.ImageSize.Width + 2;
            }
            // The grey colour overrides the subitem's own ForeColor.
            Color fore = IsItemGrayed != null && IsItemGrayed(item) ? Color.Gray : e.SubItem.ForeColor;
            // NoPrefix shows "&" literally; EndEllipsis cuts long text with "..." inside the cell;
            // a null subitem font falls back to the list's font.
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font ?? Font, new Rectangle(x, r.Y, r.Right - x, r.Height), fore,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
