/*
 * Lets the user fetch updates, check installed files against reference values, and start the
 * updater. Two list views share the middle of the form: loading updates shows updatesListView
 * filling that space, while checking files shows checkListView instead. UpdatesLoader and
 * FileChecker receive the form itself and work through its public controls, which is why those
 * fields are public. isUserTriedToLoadUpdates connects the load button to the install button's
 * warning, and closing treats a disabled load button as a download still running.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelveLin.w7;

using WindowsFormsAero.ThemeText;
using Courier.NET.GUI;
using Courier.NET.engine;
using MelveLin.GUI;
using MelveLin.engine;
using Courier.NET.updates;
using Courier.NET.VisualComponents;
using MelveLin.util;

namespace Courier.NET
{
    public partial class OnlineUpdateForm : GlassedPanelsForm
    {
        #region Controls
        private StatusStrip statusStrip1;
        private Panel panel1;
        private PictureBox pictureBox1;
        private Panel panel2;
        public ToolStripStatusLabel speedLabel;
        public ToolStripStatusLabel timeLabel;
        public ToolStripStatusLabel totalTimeLabel;
        public ThemedLabel totalDownloadLabel;
        public ThemedLabel downloadFileLabel;
        public ProgressBar downloadBar;
        public Windows7ProgressBar totalDownloadBar;
        public RennefenListView updatesListView;
        public LinkLabel updateLinkLabel;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        public Button loadUpdatesBtn;
        public ThemedLabel totalFilesLabel;
        public ThemedLabel fileLabel;
        private ImageList statusIconList;
        public Button checkFilesButton;
        public Button installUpdatesBtn;
        public RennefenListView checkListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Panel panel3;
        private LinkLabel linkLabel1;
        #endregion

        /// <summary>
        /// Set only in loadUpdates_Click; while false, installUpdatesBtn_Click asks the user to
        /// confirm installing without first fetching a fresh list.
        /// </summary>
        protected bool isUserTriedToLoadUpdates = false;
    
        #region Constructor
        public OnlineUpdateForm()
        {
            InitializeComponent();

            CourierGUI gui = CourierEngine.Instance.getGUI();
            Image g = GenericArmGUI.ToolbarGradientImage;

            pictureBox1.Image = (Image)GenericArmGUI.iconsCache.getIcon("agt_web.png", 64);
            loadUpdatesBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("agt_add-to-desktop.png", 32);
            checkFilesButton.Image = (Image)GenericArmGUI.iconsCache.getIcon("demo.png", 32);
            installUpdatesBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("1rightarrow.png", 32);

            // Without Aero glass, the toolbar gradient is painted behind the status strip and both
            // panels in place of glass.
            if (!W7Utils.isAeroGlassEnabled())
            {
                statusStrip1.BackgroundImage = g;
                panel1.BackgroundImage = g;
                panel2.BackgroundImage = g;
            }

            GenericArmGUI.setListViewColors(updatesListView);
            GenericArmGUI.setListViewColors(checkListView);

            // Some icons
            IconsCache icons = new IconsCache();
            statusIconList.Images.Add((Image)icons.getIcon("button_ok.png", 16));
            statusIconList.Images.Add((Image)icons.getIcon("down.png", 16));

            GenericArmGUI.setFormIconAsMainform(this);

	    // UpdatesURL is joined to the file name directly, so it must already end with a separator.
	    // Tag keeps the bare URL for updateLinkLabel_LinkClicked, while Text carries a prefix.
	    string updatesUrl = CourierEngine.Instance.UpdatesURL+"armnpupdates.xml";
            updateLinkLabel.Text = "Страница обновлений: " + updatesUrl;
            updateLinkLabel.Tag = updatesUrl;
        }
        #endregion

        #region Action Event Handlers (CheckFile)
        private void loadUpdates_Click(object sender, EventArgs e)
        {
            checkListView.Visible = false;
            updatesListView.Visible = true;
            updatesListView.Dock = DockStyle.Fill;

            // The loader gets this form so it can report progress through the form's labels, bars
            // and list.
            UpdatesLoader loader = new UpdatesLoader(this);
            loader.load();

            isUserTriedToLoadUpdates = true;

            // This form has ShowInTaskbar false, so the taskbar progress is attached to the first
            // open form, taken as the main window.
            totalDownloadBar.ContainerControl = Application.OpenForms[0]; // Get root window
            totalDownloadBar.ShowInTaskbar = true;
        }
        #endregion

        private void OnlineUpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A disabled load button is read as a download in progress; the user's answer decides
            // whether closing is cancelled.
            if (!loadUpdatesBtn.Enabled)
            {
                e.Cancel = !CourierEngine.Instance.getGUI().showWarningDlg("Загрузка обновлений еще не закончена. " +
                    "Вы действительно хотите прервать загрузку?");
            }

            // Taskbar progress is switched off whatever the user answered above, and any exception
            // is swallowed because the bar may already be tearing down.
            try
            {
                if (!totalDownloadBar.IsDisposed && !totalDownloadBar.Disposing)
                    totalDownloadBar.ShowInTaskbar = false;
            }
            catch
            {
            }
        }

        private void installUpdatesBtn_Click(object sender, EventArgs e)
        {
            // The warning is skipped once the user has pressed the load button in this session.
            if (!isUserTriedToLoadUpdates)
            {
                if (!GenericArmGUI.getInstance().showWarningDlg("Перед установкой имеющихся обновлений, рекомендуем вначале получить их полный свежий список с сайта Службы Поддержки (кнопка \"Загрузить обновления\").\r\n" +
                    "Если же Вы уверены, что все необходимые обновления уже получены (в том числе, путем импорта или по почте), и хотите их установить, то нажмите \"ОК\".")) return;
            }

            // After starting the updater the form closes; the main window then closes after it.
            CourierEngine.Instance.runUpdater();
            Close(); // окно обновлений закрывается, за ним - главное окно (UpdateAction)
        }

        private void checkFilesButton_Click(object sender, EventArgs e)
        {
            updatesListView.Visible = false;
            checkListView.Visible = true;
            checkListView.Dock = DockStyle.Fill;

            try
            {
                FileChecker checker = new FileChecker();

                checker.Form = this;
                checker.ProgramDirectory = Application.StartupPath;
                // Files under the application's startup directory are checked against the running
                // product version, and the checker writes its results into checkListView through
                // Form.
                checker.check(GenericArmEngine.ProductVersion);
                if (checkListView.Items.Count > 0)
                {
                    if (CourierGUI.Instance.showWarningDlg("Выявлены расхождения с эталонными значениями.\r\n" +
                        "Сформировать обращение в Центр поддержки клиентов с описанием проблемы?"))
                    {
                        string message = "Выявлены расхождения с эталонными значениями:\r\n";
                        // Each mismatch becomes one line holding the item text, a colon and its
                        // second subitem. The whole message is copied to the clipboard and also
                        // passed to the support mail.
                        foreach (ListViewItem i in checkListView.Items)
                        {
                            message = message + i.Text + ":" + i.SubItems[1] + "\r\n";
                        }
                        Clipboard.SetText(message);

                        CourierGUI.Instance.showMessage("Список расхождений скопирован в буфер обмена!\r\n");

                        SupportUtils.sendMailToSupport("Расхождение версий файлов", message);
                    }
                }
            }
            catch (Exception ex)
            {
                CourierEngine.Instance.getGUI().showErrorMessage(ex.Message, ex);
            }
        }

          private void updateLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            GenericArmEngine.viewInShell((string)updateLinkLabel.Tag) ;
        }

          private void OnlineUpdateForm_Load(object sender, EventArgs e)
          {
              // The designer docks updatesListView at the bottom; filling here makes it take the
              // middle area at start while checkListView stays hidden.
              updatesListView.Dock = DockStyle.Fill;
          }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CourierEngine.Instance.performAction("HELP ONLINE refresh.htm");
        }
    }
}
