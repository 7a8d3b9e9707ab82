/*
 * Dialog that edits a single CourierEngine setting, key RASEntry in section Connection. The text
 * box is filled from the setting when the form is built. The trimmed text is written back only
 * from the OK button's click, so closing the dialog any other way leaves the setting as it was.
 */
using System.Windows.Forms;
using Courier.NET.engine;

namespace Courier.NET.GUI
{
    /// <summary>Подключение к Интернету: имя подключения удалённого доступа (Connection/RASEntry), пусто - локальная сеть</summary>
    public class RASSettingsForm : Form
    {
        public RASSettingsForm()
        {
            Text = "Подключение к Интернету";
            Width = 420; Height = 140;
            StartPosition = FormStartPosition.CenterParent;
            Label label = new Label { Text = "Подключение удалённого доступа (пусто - локальная сеть):", Dock = DockStyle.Top, Height = 24 };
            TextBox entry = new TextBox { Dock = DockStyle.Top, Text = CourierEngine.Instance.getSetting("Connection", "RASEntry") };
            Button ok = new Button { Text = "ОК", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            ok.Click += (s, e) => CourierEngine.Instance.setSetting("Connection", "RASEntry", entry.Text.Trim());
            // With Dock=Top the control added later ends up higher, so the label appears above the
            // text box.
            Controls.AddRange(new Control[] { entry, label, ok });
            AcceptButton = ok;
        }
    }
}
