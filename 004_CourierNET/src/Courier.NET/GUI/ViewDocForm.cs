/*
 * A window filled by a WebBrowser control. Callers reach the control through the public property
 * to load the HTML they want shown.
 */
using System.Windows.Forms;

namespace Courier.NET.GUI
{
    /// <summary>Окно просмотра документа (HTML) во встроенном браузере</summary>
    public class ViewDocForm : Form
    {
        public WebBrowser WebBrowser { get; private set; }

        public ViewDocForm()
        {
            Width = 800; Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            WebBrowser = new WebBrowser { Dock = DockStyle.Fill };
            Controls.Add(WebBrowser);
        }
    }
}
