/*
 * Shows a chat page in an embedded browser window with a tray icon, and tracks whether an operator
 * reply arrived while the window was not in front. One shared instance is kept in Instance; it is
 * created on demand and cleared when the form closes. openChatWindow adds organization and version
 * parameters to the address and navigates. The page signals a reply by navigating to an address
 * ending in #OPERATOR_ANSWERED, and any activation of the form resets the tray icon and the unseen
 * flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;

namespace CourierNETLib
{
    public class RobotKranikForm : Form
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        private static RobotKranikForm Instance;

        Icon robotIcon;
        Icon robotAnsweredIcon;
        private WebBrowser ChatBrowser;
        private NotifyIcon RobotNotifyIcon;
        private IContainer components = null;
        private bool isOperatorMessageUnseen = false;
        /// <summary>
        /// Lets other code poll for an unread reply without creating the form; with no open window
        /// it reports false.
        /// </summary>
        public static bool IsOperatorMessageUnseen
        {
            get
            {
                if (Instance == null) return false;
                return Instance.isOperatorMessageUnseen;
            }
        }

        public RobotKranikForm()
        {
            InitializeComponent();
            try
            {
                robotIcon = new Icon(Application.StartupPath + "/images/robot.ico");
                robotAnsweredIcon = new Icon(Application.StartupPath + "/images/robotAnswered.ico");
                Icon = RobotNotifyIcon.Icon = robotIcon;
            }
            catch { } //Иконки мы только улучшаем. Так что исключение при загрузке не повод рушить программу
        }

        /// <summary>
        /// Returns the shared window, and builds a new one after the previous one was closed and
        /// Instance was cleared.
        /// </summary>
        public static RobotKranikForm getInstance()
        {
            if (Instance == null) Instance = new RobotKranikForm();
            return Instance;
        }

        /// <summary>
        /// Navigates only when the built address differs, ignoring case, from the current page.
        /// Reopening with the same address therefore keeps the running chat instead of reloading
        /// it.
        /// </summary>
        public void openChatWindow(String url)
        {
            Show();
            reactivate();

            url = addQueryParams(url);
            RennefenLogger.infoDevMode("Полная строка запроса: " + url);

            if (ChatBrowser.Url == null || !url.Equals(ChatBrowser.Url.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                ChatBrowser.Navigate(url);
            }

            Instance = this;
        }

        //после открытия окна
        public void reactivate()
        {
            // After activation, compares the form handle with the foreground window. If activation
            // did not bring the form to the front, the tray icon switches to the answered icon and
            // the reply is marked unseen.
            try //не все время у нас есть доступ к активации через Windows.Forms.Form.Activate()
            {
                if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
                Activate();

                IntPtr fgWindow = GetForegroundWindow();
                if (this.Handle != fgWindow)
                {
                    RobotNotifyIcon.Icon = robotAnsweredIcon;
                    isOperatorMessageUnseen = true;
                }
                else
                {
                    RobotNotifyIcon.Icon = robotIcon;
                    isOperatorMessageUnseen = false;
                }
            }
            catch {}
        }

        /// <summary>
        /// Appends the parameters starting with "?", so the incoming address must not already carry
        /// a query. Each value is escaped with Uri.EscapeDataString, and the two cryptography
        /// provider versions fall back to an empty string because that method throws on null.
        /// </summary>
        private String addQueryParams(String url)
        {
            CourierEngine Engine = CourierEngine.Instance;

            CourierAbonent localOrg = Engine.LocalOrganization;
            url += "?inn=" + Uri.EscapeDataString(localOrg.CardId);
            url += "&subjId=" + Uri.EscapeDataString(localOrg.subjectIdentifier);
            url += "&code=" + Uri.EscapeDataString(localOrg.code);
            url += "&abnType=" + Uri.EscapeDataString(localOrg.type);
            url += "&appVers=" + Uri.EscapeDataString(MelveLin.engine.GenericArmEngine.ProductVersion);
            url += "&CryptoProVersion=" + Uri.EscapeDataString(MelveLin.Utils.CSPInfoUtil.getCryptoProVersionFromRegistry() ?? "");
            url += "&VipNetVersion=" + Uri.EscapeDataString(MelveLin.Utils.CSPInfoUtil.getVipNetVersion() ?? "");

            return url;
        }

        /// <summary>
        /// A closed form shown with Show is disposed, so clearing Instance makes getInstance build
        /// a fresh form next time.
        /// </summary>
        private void RobotKranikForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Instance = null;
        }

        private void ChatBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string url = e.Url.AbsoluteUri;
            if (url.EndsWith("#OPERATOR_ANSWERED"))
            {
                // Reactivates and beeps only when this window is not the active form or is
                // minimized; the navigation is cancelled in both cases.
                if (ActiveForm != this || WindowState == FormWindowState.Minimized)
                {
                    reactivate();
                    System.Media.SystemSounds.Exclamation.Play();
                }
                e.Cancel = true; //чтобы не обновлялась страница
            }
        }

        private void RobotNotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            reactivate();
        }

        /// <summary>
        /// Any activation, whether by the user or through reactivate, counts as the reply being
        /// seen.
        /// </summary>
        private void RobotKranikForm_Activated(object sender, EventArgs e)
        {
            RobotNotifyIcon.Icon = robotIcon;
            isOperatorMessageUnseen = false;
        }

        /// <summary>
        /// The NotifyIcon is created inside components, so disposing components also removes the
        /// tray icon.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ChatBrowser = new WebBrowser();
            RobotNotifyIcon = new NotifyIcon(components);
            this.SuspendLayout();
            // 
            // ChatBrowser
            // 
            ChatBrowser.Dock = DockStyle.Fill;
            ChatBrowser.Location = new Point(0, 0);
            ChatBrowser.MinimumSize = new Size(20, 20);
            ChatBrowser.Name = "ChatBrowser";
            ChatBrowser.Size = new Size(880, 486);
            ChatBrowser.TabIndex = 0;
            ChatBrowser.Navigating += new WebBrowserNavigatingEventHandler(ChatBrowser_Navigating);
            // 
            // RobotNotifyIcon
            // 
            RobotNotifyIcon.BalloonTipTitle = "Виртуальный ассистент";
            RobotNotifyIcon.Visible = true;
            RobotNotifyIcon.MouseClick += new MouseEventHandler(RobotNotifyIcon_MouseClick);
            // 
            // RobotKranikForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(880, 486);
            this.Controls.Add(ChatBrowser);
            this.Name = "RobotKranikForm";
            this.Text = "Консультация Виртуального Ассистента";
            this.Activated += new EventHandler(RobotKranikForm_Activated);
            this.FormClosed += new FormClosedEventHandler(RobotKranikForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
