/*
 * Modal "about" window that shows the product name, update version and build version, along with
 * the runtime version, in a single label.
 */
using System;
using System.Windows.Forms;
using MelveLin.engine;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Окно "О программе": название, версия обновлений и сборки, версия .NET.
    /// </summary>
    public class CourierAboutBox : Form
    {
        public CourierAboutBox()
        {
            Text = "О программе";
            Width = 380; Height = 200;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            Controls.Add(new Label { Left = 15, Top = 15, Width = 340, Height = 100, Text = GenericArmEngine.ProductName + "\r\n\r\nВерсия обновлений: " +
                GenericArmEngine.ProductVersion + "\r\nСборка: " + Application.ProductVersion + "\r\n.NET: " + Environment.Version });
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 280, Top = 125 };
            Controls.Add(ok);
            // One button serves as both the Enter and the Esc button.
            AcceptButton = CancelButton = ok;
        }
    }
}
