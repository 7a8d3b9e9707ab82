/*
 * Borderless startup screen showing the product name, a version label and a state label that the
 * caller fills, plus a marquee bar. startFadingDown simply closes it through closeSplash.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Заставка при запуске: название программы, строка состояния загрузки и индикатор.
    /// </summary>
    public class SplashForm : Form
    {
        public Label StateLabel, VersionLabel;
        public ProgressBar ProgressBox;

        public SplashForm(string productName)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(420, 200);
            BackColor = Color.White;
            Controls.Add(new Label { Text = productName, Font = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold),
                ForeColor = Color.SteelBlue, Left = 20, Top = 40, Width = 380, Height = 45 });
            VersionLabel = new Label { Left = 20, Top = 90, Width = 380, ForeColor = Color.Gray };
            StateLabel = new Label { Text = "Загрузка...", Left = 20, Top = 120, Width = 380 };
            // Marquee style animates on its own, so callers never need to set a progress value.
            ProgressBox = new ProgressBar { Left = 20, Top = 150, Width = 380, Height = 14, Style = ProgressBarStyle.Marquee };
            Controls.Add(VersionLabel);
            Controls.Add(StateLabel);
            Controls.Add(ProgressBox);
        }

        public void closeSplash()
        {
            // Closing a form shown with Show disposes it, so this guard makes later calls do
            // nothing once the splash is gone.
            if (!IsDisposed) Close();
        }

        /// <summary>Загрузка закончена: заставка убирается.</summary>
        public void startFadingDown()
        {
            closeSplash();
        }
    }
}
