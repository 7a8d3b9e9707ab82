/*
 * A modal error window that shows a message above a read-only box holding the exception's full
 * text, including its stack trace.
 */
using System;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Окно сообщения об ошибке с подробностями исключения.
    /// </summary>
    public class ErrorBox : Form
    {
        private Label messageLabel;
        private TextBox detailsBox;

        public ErrorBox()
        {
            Text = "Ошибка";
            Width = 520; Height = 300;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            messageLabel = new Label { Dock = DockStyle.Top, Height = 50, Padding = new Padding(8) };
            detailsBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The Fill box is added first, so the top label and the bottom button are docked
            // before the details box fills the rest.
            Controls.Add(detailsBox);
            Controls.Add(messageLabel);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public void showErrorMessage(string msg, Exception ex, IWin32Window owner)
        {
            messageLabel.Text = msg;
            // A multiline TextBox breaks lines only on CRLF, so bare LF in the exception text is
            // converted; a null exception leaves the details empty.
            detailsBox.Text = ex == null ? "" : ex.ToString().Replace("\n", "\r\n");
            ShowDialog(owner);
        }
    }
}
