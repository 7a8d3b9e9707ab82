using System.Drawing;
using System.Windows.Forms;

namespace MelveLin.w7
{
    /// <summary>
    /// Форма с "стеклянными" верхней и нижней панелями (Aero в Windows 7). Без Aero панели
    /// закрашиваются общим фоновым рисунком панелей инструментов (PanelBackgroundImage).
    /// </summary>
    public class GlassedPanelsForm : Form
    {
        public static Image PanelBackgroundImage;
        private Panel glassTopPanel, glassBottomPanel;

        public bool IsGlassEnabled { get; set; }
        public Color AeroForeColor { get; set; }

        public Panel GlassTopPanel
        {
            get { return glassTopPanel; }
            set { glassTopPanel = value; decorate(value); }
        }

        public Panel GlassBottomPanel
        {
            get { return glassBottomPanel; }
            set { glassBottomPanel = value; decorate(value); }
        }

        private void decorate(Panel panel)
        {
            if (panel == null || DesignMode || PanelBackgroundImage == null || W7Utils.isAeroGlassEnabled()) return;
            panel.BackgroundImage = PanelBackgroundImage;
            panel.BackgroundImageLayout = ImageLayout.Stretch;
        }
    }
}
