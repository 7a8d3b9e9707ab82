/*
 * Small always-on-top progress window with no control box. Callers use setState for the main step
 * and percentage and setSubState for detail text; since the window has no close button, the
 * calling code must close it.
 */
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
        public Label SubStateLabel;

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
            SubStateLabel = new Label { Left = 10, Top = 56, Width = 390, Height = 20, ForeColor = Color.Gray };
            Controls.AddRange(new Control[] { StateLabel, Progress, SubStateLabel });
        }

        /// <summary>Текст и процент выполнения; percent &lt; 0 - объем неизвестен.</summary>
        public void setState(string text, int percent)
        {
            Text = text;
            StateLabel.Text = text;
            // Each new main step clears the previous sub-step text.
            SubStateLabel.Text = "";
            // A negative percent switches to the marquee style and leaves Progress.Value
            // unchanged.
            if (percent < 0) Progress.Style = ProgressBarStyle.Marquee;
            else
            {
                Progress.Style = ProgressBarStyle.Continuous;
                // Values above 100 are capped, so 130 shows a full bar; negative values never
                // reach this line because they take the marquee branch.
                Progress.Value = System.Math.Min(100, percent);
            }
        }

        /// <summary>Текущий шаг внутри операции.</summary>
        public void setSubState(string text)
        {
            SubStateLabel.Text = text;
        }
    }
}
