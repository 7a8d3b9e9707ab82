// Stand-in for WindowsFormsAero.ThemeText.ThemedLabel (a label drawn as themed text with a glow on Aero glass):
// the label draws its text with the alignment and line-breaking settings the forms give it; no glass, so no glow.
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace WindowsFormsAero.ThemeText
{
    public class ThemedLabel : Label
    {
        HorizontalAlignment textAlign = HorizontalAlignment.Left;
        VerticalAlignment textAlignVertical = VerticalAlignment.Top;
        bool singleLine = true, wordBreak, wordEllipsis;

        /// <summary>Размер свечения вокруг текста (на стекле Aero); здесь текст рисуется без свечения.</summary>
        public int GlowSize { get; set; }

        public new HorizontalAlignment TextAlign { get { return textAlign; } set { textAlign = value; Invalidate(); } }
        public VerticalAlignment TextAlignVertical { get { return textAlignVertical; } set { textAlignVertical = value; Invalidate(); } }
        public bool SingleLine { get { return singleLine; } set { singleLine = value; Invalidate(); } }
        public bool WordBreak { get { return wordBreak; } set { wordBreak = value; Invalidate(); } }
        public bool WordEllipsis { get { return wordEllipsis; } set { wordEllipsis = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextFormatFlags f = TextFormatFlags.NoPrefix;
            if (textAlign == HorizontalAlignment.Center) f |= TextFormatFlags.HorizontalCenter;
            else if (textAlign == HorizontalAlignment.Right) f |= TextFormatFlags.Right;
            if (textAlignVertical == VerticalAlignment.Center) f |= TextFormatFlags.VerticalCenter;
            else if (textAlignVertical == VerticalAlignment.Bottom) f |= TextFormatFlags.Bottom;
            if (singleLine) f |= TextFormatFlags.SingleLine;
            if (wordBreak) f |= TextFormatFlags.WordBreak;
            if (wordEllipsis) f |= TextFormatFlags.WordEllipsis;
            Color color = Enabled ? ForeColor : SystemColors.GrayText;
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, color, f);
        }
    }
}
