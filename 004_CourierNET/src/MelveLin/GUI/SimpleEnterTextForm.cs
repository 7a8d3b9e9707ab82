/*
 * Single-line input dialog. The caller sets the window title as the prompt, may prefill textBox1,
 * and reads textBox1.Text after ShowDialog returns OK. Enter and Escape map to OK and Cancel
 * through AcceptButton and CancelButton.
 */
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Диалог ввода одной строки (заголовок окна - подсказка).
    /// </summary>
    public class SimpleEnterTextForm : Form
    {
        public TextBox textBox1;

        public SimpleEnterTextForm()
        {
            Width = 400; Height = 120;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            textBox1 = new TextBox { Left = 10, Top = 12, Width = 365 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 210, Top = 45 };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Left = 295, Top = 45 };
            Controls.AddRange(new Control[] { textBox1, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
