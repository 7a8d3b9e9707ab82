using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.engine;
using Drawing = System.Drawing;

namespace CourierPluginMaintaince
{
    /// <summary>
    /// Плагин создания новой учётной записи через сервис web-регистрации
    /// </summary>
    [Plugin]
    public class NewAccountPlugin : WelcomeNewUserPlugin
    {
        public NewAccountPlugin()
        {
            // Only difference from WelcomeNewUserPlugin: the page name becomes the
            // account-creation page.
            pagename = "create_account.htm";
        }
    }
}
