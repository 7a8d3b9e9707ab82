using System.Drawing;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Небольшое окно хода длительной операции: текст и индикатор (процент или "бегущий" при неизвестном объеме).
    /// </summary>
    public class ProgressForm : Form
    {
        public Label StateLabel;
        public ProgressBar Progress;
        public ProgressBar SubProgress;

        public ProgressForm()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ControlBox = false;
            TopMost = true;
            Size = new Size(420, 120);
            StateLabel = new Label { Left = 10, Top = 8, Width = 390, Height = 20 };
            Progress = new ProgressBar { Left = 10, Top = 32, Width = 390, Height = 18 };
            SubProgress = new ProgressBar { Left = 10, Top = 56, Width = 390, Height = 10, Visible = false };
            Controls.AddRange(new Control[] { StateLabel, Progress, SubProgress });
        }

        /// <summary>Текст и процент выполнения; percent &lt; 0 - объем неизвестен.</summary>
        public void setState(string text, int percent)
        {
            Text = text;
            StateLabel.Text = text;
            if (percent < 0) Progress.Style = ProgressBarStyle.Marquee;
            else
            {
                Progress.Style = ProgressBarStyle.Continuous;
                Progress.Value = System.Math.Min(100, percent);
            }
        }

        public void setSubProgress(int percent)
        {
            SubProgress.Visible = percent >= 0;
            if (percent >= 0) SubProgress.Value = System.Math.Min(100, percent);
        }
    }
}
