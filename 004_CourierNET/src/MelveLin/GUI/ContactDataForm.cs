/*
 * A fixed-size modal dialog that asks for name, phone and e-mail. The edit fields are public so
 * the caller can read their Text after ShowDialog returns OK, and label3 is public so its hint
 * text can be replaced.
 */
using System.Windows.Forms;
using Courier.NET.VisualComponents;

namespace MelveLin.GUI
{
    /// <summary>
    /// Контактные данные (ФИО, телефон, e-mail) - для запроса пробной лицензии и заявок.
    /// </summary>
    public class ContactDataForm : Form
    {
        public CourierTextBox FIOEdit, PhoneEdit, EmailEdit;
        public Label label3;

        public ContactDataForm()
        {
            Text = "Контактные данные";
            Width = 420; Height = 210;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            // The layout uses fixed positions: captions at Left 10, edits at Left 110, rows 28
            // pixels apart. Each caption sits 3 pixels lower to line up with the edit text.
            FIOEdit = new CourierTextBox { Left = 110, Top = 10, Width = 280 };
            PhoneEdit = new CourierTextBox { Left = 110, Top = 38, Width = 280 };
            EmailEdit = new CourierTextBox { Left = 110, Top = 66, Width = 280 };
            label3 = new Label { Left = 10, Top = 94, Width = 380, Height = 36, Text = "Данные нужны, чтобы связаться с Вами по поводу лицензии." };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 230, Top = 136 };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Left = 315, Top = 136 };
            Controls.AddRange(new Control[] { new Label { Text = "ФИО:", Left = 10, Top = 13, Width = 95 }, FIOEdit,
                new Label { Text = "Телефон:", Left = 10, Top = 41, Width = 95 }, PhoneEdit,
                new Label { Text = "E-mail:", Left = 10, Top = 69, Width = 95 }, EmailEdit, label3, ok, cancel });
            // Enter presses OK and Esc presses Cancel, and each closes the dialog with its
            // DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
