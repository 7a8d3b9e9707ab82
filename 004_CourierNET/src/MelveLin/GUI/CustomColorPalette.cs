using System.Drawing;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Цвета интерфейса АРМ; оформление (ZaltatoTweaker и др.) может их заменить до построения форм.
    /// </summary>
    public static class CustomColorPalette
    {
        public static Color MainForeColor = SystemColors.ControlText;
        public static Color MainMenuForeColor = SystemColors.MenuText;
        public static Color StatusBarForeColor = Color.Blue;
        public static Color AdvertisedActionColor = Color.DarkBlue;
        public static Color SelectedTreeNodeBackColor = SystemColors.Highlight;

        /// <summary>
        /// Переносит основной цвет текста на элементы формы, у которых стандартный цвет текста.
        /// </summary>
        public static void fixColorPalette(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.ForeColor == SystemColors.ControlText && !(c is TextBoxBase) && !(c is ListView))
                    c.ForeColor = MainForeColor;
                fixColorPalette(c);
            }
        }
    }
}
