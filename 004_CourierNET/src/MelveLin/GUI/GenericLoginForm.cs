/*
 * Modal login-and-password dialog built in code. After ShowDialog the caller reads LoginBox,
 * PwdBox and RememberPwd. The result is OK or Cancel, because the two buttons carry those
 * DialogResult values.
 */
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Диалог ввода логина и пароля (например, для Web-Proxy).
    /// </summary>
    public class GenericLoginForm : Form
    {
        public TextBox LoginBox, PwdBox;
        public CheckBox RememberPwd;

        public GenericLoginForm(string title)
        {
            Text = title;
            Width = 340; Height = 180;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            LoginBox = new TextBox { Left = 90, Top = 12, Width = 220 };
            // PasswordChar only masks the characters on screen; Text still holds the plain
            // password.
            PwdBox = new TextBox { Left = 90, Top = 40, Width = 220, PasswordChar = '*' };
            RememberPwd = new CheckBox { Left = 90, Top = 66, Width = 220, Text = "Запомнить пароль" };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 150, Top = 100 };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Left = 235, Top = 100 };
            Controls.AddRange(new Control[] { new Label { Text = "Логин:", Left = 10, Top = 15, Width = 75 }, LoginBox,
                new Label { Text = "Пароль:", Left = 10, Top = 43, Width = 75 }, PwdBox, RememberPwd, ok, cancel });
            // Enter triggers OK and Escape triggers Cancel, and each closes the dialog with that
            // button's DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
