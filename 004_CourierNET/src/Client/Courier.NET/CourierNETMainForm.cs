/*
 * Builds and drives the application's main window: the constructor shows a splash screen, builds
 * the controls, runs initEngine to create the CourierGUI helper and prepare icons, status-bar
 * labels and a settings backup, then applies settings, feature visibility and a first-run wizard.
 * Toolbar and menu commands go through actionDispatcher, which passes each item's string Tag to
 * the engine's performAction. The shared isActionBarIsEnabled flag blocks a second action while
 * one is running. Folder-tree, document-list and tab events hand off to gui. The embedded
 * PreviewArea browser's events update the URL label, status text and navigation buttons, and can
 * pass file-page links to the engine's performWebAction.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using DotRas;
using MNSXMLChecker;
using MelveLin.util;
using MelveLin.engine;
using Courier.NET.engine;
using MelveLin.GUI;
using Courier.NET.GUI;
using Courier.NET.DB;
using MelveLinPluginApi;

namespace Courier.NET
{
    public partial class CourierNETMainForm : System.Windows.Forms.Form, IGenericArmMainForm
    {
        /// <summary>
        /// While true, DocList_ItemSelectionChanged skips its work and only sets
        /// selectionEventsHappened, so code that fills the list in bulk can see whether selection
        /// changed in the meantime.
        /// </summary>
        protected bool ignoreDocSelectEvents = false;
        public bool isDocumentCompleted = false;
        public int smallToolbarIconSize = 16;
        public int largeToolbarIconSize = 32;
        public Courier.NET.GUI.CourierGUI gui = null;
        /// <summary>
        /// Re-entrancy guard. disableActionControls clears it and enableActionControls sets it;
        /// while it is false, actionDispatcher and performEngineWebAction return without doing
        /// anything.
        /// </summary>
        private bool isActionBarIsEnabled = true;
        /// <summary>
        /// Document passed to gui.OnDocSelected by the last selection event. It is null when zero
        /// or several documents are selected.
        /// </summary>
        protected IGenericArmDocument lastSelected = null;
        protected bool selectionEventsHappened = false;

        Debug.PfrFileExchange pfrExchange = null;
        bool oddIconTick = false;
        Icon errorTrayIcon = null, mailTrayIcon = null, exchangeTrayIcon = null;
        private bool isAutoMailCheckMenuOpening = false;
        public int flashCounter = 0;
        public int flashCntMax = 0;
        public string DBInfoBtnToolTipText = "Дополнительная информация о БД - в выпадающем меню";
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Startup order matters: the splash must exist before updateSplashState is called,
        /// InitializeComponent must run before initEngine touches controls, and initEngine creates
        /// gui before gui.fillDBInfo and the other gui calls below.
        /// </summary>
        public CourierNETMainForm()
        {
            DateTime startTime = DateTime.Now;
            SplashForm splash = null;
            // The splash, logging and engine setup only run outside the designer, so the form can
            // still be opened at design time.
            if (!DesignMode)
            {
                ToolStripManager.RenderMode = ToolStripManagerRenderMode.Professional;
                splash = GenericArmGUI.showSplash();
                if (CourierEngine.IXRIVOMode)
                {
                    splash.StateLabel.Top -= 20;
                }
                if (CourierEngine.ZaltatoMode)
                {
                    splash.StateLabel.ForeColor = Color.SteelBlue;
                }
                // Reads the product codename straight from ./config/settings.xml to shift the
                // splash controls for one product. Any failure, such as a missing file or node, is
                // ignored and the default layout is kept.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load("./config/settings.xml");
                    XmlNode prodInfoNode = doc.SelectSingleNode("/Settings/ProductInfo");
                    string codeName = XmlUtil.getAttrValue(prodInfoNode, "codename");
                    if (codeName == "BGCourier.NET")
                    {
                        GenericArmGUI.splash.ProgressBox.Left += 20;
                        GenericArmGUI.splash.ProgressBox.Top -= 20;
                        GenericArmGUI.splash.StateLabel.Left += 20;
                        GenericArmGUI.splash.StateLabel.Top -= 40;
                    }
                }
                catch { }

                RennefenLogger.info("===Запуск приложения===");
                CourierPluginMaintaince.SystemInfoPlugin.logMainDiagInfo();
                GenericArmGUI.updateSplashState("Инициализация...", 0.0);
            }
            try
            {
                InitializeComponent();
            }
            catch (Exception excr)
            {
                RennefenLogger.error("Фатальная ошибка создания главной формы", excr);
                string helpMsg = "Обычно, такие ошибки связаны с порчей бинарных файлов приложения либо библиотек .NET Framework.\r\n" +
                    "Попытайтесь переставить .NET Framework, а если не поможет - обратитесь в Центр поддержки клиентов!";
                // Only the advice text changes here. When the exception message mentions
                // WebBrowser, browser advice replaces the general reinstall advice.
                if (excr.Message.Contains("WebBrowser"))
                {
                    helpMsg = "Возможно, ошибка связана с отсутствием или неверной конфигурацией Internet Explorer, который используется программой.\r\n" +
                        "Попытайтесь обновить или переустановить IE, желательно версией не ниже IE8 - даже если Вы пользуетесь альтернативными браузерами.";
                }
                GenericArmGUI.showDialogBoxStatic(excr.Message + "\r\n" + helpMsg, "Фатальная ошибка создания главной формы", MessageBoxButtons.OK, MessageBoxIcon.Error, null);
                // Exit is wrapped in try so that a failure while exiting cannot escape from the
                // constructor.
                try
                {
                    Environment.Exit(0);
                }
                catch { }
            }
            if (!DesignMode)
            {
                if (CourierEngine.IXRIVOMode)
                {
                    внешниеПриложенияОГНИНПЮЛИТдToolStripMenuItem.Text = "Внешние приложения (НПЮЛ и т.д.)";
                }

                try
                {
                    Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                    trayIcon.Icon = this.Icon;
                    trayIcon.Visible = true;
                }
                catch (Exception excIc)
                {
                    RennefenLogger.warn("Не удалось извлечь основную иконку приложения: " + excIc.Message);
                }
                this.splitContainer2.Panel1Collapsed = true;
                Application.DoEvents();
                // initEngine reports its own errors. A false result hides the splash and ends the
                // process before any later step can use a half-built gui.
                isEngineOK = initEngine();
                if (!isEngineOK)
                {
                    if (splash != null && !splash.IsDisposed) splash.Visible = false;
                    Environment.Exit(0);
                }
                else
                {
                    MainTreeView.SelectedNode = MainTreeView.Nodes[0];
                }
                // Decodes the Base64 binary blob kept in user settings. A null result from the
                // decoder, for example when the stored object is a Hashtable and the `as` cast
                // fails, is replaced by an empty dictionary on the next line.
                engine.ExtraParams = loadExtraSettings(CourierNETLib.Properties.Settings.Default.ExtraParams);
                if (engine.ExtraParams == null) engine.ExtraParams = new StringDictionary();
                gui.fillDBInfo();
                // These diagnostic and experimental menus are visible only in developer mode.
                // Auto-script is also shown in corporate mode.
                FSSMenuItem.Visible = GenericArmEngine.devMode;
                repQueryGeneratorItem.Visible = GenericArmEngine.devMode;
                CryptoMenuItem.Visible = GenericArmEngine.devMode;
                ServicesMenuItem.Visible = GenericArmEngine.devMode;
                hideInactiveButtonsItem.Visible = GenericArmEngine.devMode;
                AutoScriptMenuItem.Visible = CourierEngine.CorporateMode || GenericArmEngine.devMode;
                MultiUserGUIUpdateMenuItem.Visible = MultiUserGUIUpdateMenuItem.Enabled = CourierEngine.CorporateMode;
                MultiUserGUIUpdateMenuItem.Checked = CourierNETLib.Properties.Settings.Default.MultiUserGUIUpdate;
                RennefenLogger.info("Версия обновлений: " + GenericArmEngine.ProductVersion);
                RennefenLogger.info("Версия Courier.NET.exe: " + ProductVersion);
                RennefenLogger.info("===Конец инициализации приложения, затрачено " + DateTime.Now.Subtract(startTime).TotalMilliseconds.ToString() + "мс===");
                // An empty local organization code means a first run. The welcome wizard runs, and
                // if importRegData.xml exists in the working directory it is imported as a
                // registration card. The organization is then refreshed and re-applied, and the
                // caption and DOCMAIN folder are updated.
                bool noOrg = String.IsNullOrEmpty(CourierEngine.Instance.LocalOrganization.code);
                if (noOrg)
                {
                    this.engine = CourierEngine.Instance;
                    this.engine.performAction("WELCOME_WIZARD");
                    const string welcomeLANLENOR = "importRegData.xml";
                    if (System.IO.File.Exists(welcomeLANLENOR))
                    {

                        // refresh runs only when the import action reports success. The
                        // setLocalOrganization and caption calls below run whenever the file
                        // exists.
                        if (engine.performAction("IMPORT_LANLENOR_CARD lanlenor " + welcomeLANLENOR))
                            engine.LocalOrganization.refresh();
                        this.engine.setLocalOrganization(engine.LocalOrganization);
                        gui.updateMainFormCaption();
                        gui.selectFolder("DOCMAIN");
                    }

                }
                if (GenericArmEngine.devMode)
                {
                    ExperimentalMenuItem.Visible = true;
                    fileExchangeToolStripMenuItem.Visible = true;
                }
                // Outside developer mode the browser's own context menu is switched off and
                // replaced with browserMenuStrip.
                PreviewArea.IsWebBrowserContextMenuEnabled = GenericArmEngine.devMode;
                PreviewArea.WebBrowserShortcutsEnabled = true;
                if (!GenericArmEngine.devMode)
                    PreviewArea.ContextMenuStrip = browserMenuStrip;

                DebugMenuItem.Visible = GenericArmEngine.devMode;
                gui.refreshCryptoProItemTooltip();
                AutoCheck1Item.Visible = GenericArmEngine.devMode;

                AutoMailCheckBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("bell.png", 16);
                // The auto-check interval comes from MailServer/AutoCheckInterval and defaults to
                // 15 when the setting is absent.
                setAutoCheckMail(this.engine.getIntSetting("MailServer", "AutoCheckInterval", 15));
                setAutoUpdateGUI();
            }
            // Runs even in design mode, so failures here are swallowed.
            try
            {
                DisableOneWindowModeMenuItem.Visible = CourierEngine.isOneWindowModeBySettings();
                DisableOneWindowModeMenuItem.Checked = CourierNETLib.Properties.Settings.Default.DisableOneWindowMode;
                splitContainer2.Panel2MinSize = 200;
                WarningsPanel.BackgroundImage = Courier.NET.GUI.IconsCache.loadBitmapNoLock("images/goldbar.png");
            }
            catch { }
            if (engine.getBoolSetting("OnlineService", "OpenNewsOnStart", false))
            {
                gui.selectFolder("NEWS");
            }
        }


        /// <summary>
        /// Reverses saveExtraSettings. Null, empty or whitespace input gives an empty dictionary.
        /// Any decode or deserialize error, including a type rejected by ExtraSettingsBinder, is
        /// caught and also gives an empty dictionary. Deserializing a Hashtable succeeds, but the
        /// `as` cast then returns null to the caller.
        /// </summary>
        private StringDictionary loadExtraSettings(System.String serialized)
        {
            try
            {
                if (System.String.IsNullOrWhiteSpace(serialized))
                    return new StringDictionary();
                System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Convert.FromBase64String(serialized));
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Binder = new ExtraSettingsBinder();
                StringDictionary extraSettings = bf.Deserialize(ms) as StringDictionary;
                return extraSettings;
            }
            catch
            {
                return new StringDictionary();
            }
        }

        /// <summary>
        /// Restricts the types BinaryFormatter may create from the stored blob to StringDictionary
        /// and Hashtable, matched by full type name with the assembly name ignored. Any other type
        /// name throws SerializationException, which loadExtraSettings turns into an empty
        /// dictionary.
        /// </summary>
        private sealed class ExtraSettingsBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == "System.Collections.Specialized.StringDictionary")
                    return typeof(StringDictionary);
                if (typeName == "System.Collections.Hashtable")
                    return typeof(System.Collections.Hashtable);
                throw new System.Runtime.Serialization.SerializationException("Недопустимый тип в дополнительных настройках: " + typeName);
            }
        }

        /// <summary>
        /// Serializes the dictionary with BinaryFormatter and returns it as Base64 text. On any
        /// error it returns an empty string, which loadExtraSettings reads back as an empty
        /// dictionary.
        /// </summary>
        private System.String saveExtraSettings(StringDictionary extraSettings)
        {
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, extraSettings);
                return System.Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns false only when the main setup block throws. The error is then shown in an
        /// ErrorBox, or only logged if the box itself fails, and the constructor exits the process.
        /// The account checks and card-id updates after the try block run only once setup has
        /// succeeded.
        /// </summary>
        private bool initEngine()
        {
            try
            {
                gui = new Courier.NET.GUI.CourierGUI(this);
                // Update and news checks need both the OnlineService/CheckUpdate setting (default
                // true) and a non-empty organization code. News is skipped for organizations of
                // type "Нотариат".
                if (engine.getBoolSetting("OnlineService", "CheckUpdate", true))
                {
                    newsloadLabel.Visible = true;
                    if (engine.LocalOrganization.code != "")
                    {
                        newsloadLabel.Text = "Проверка новостей и обновлений...";
                        engine.checkForUpdates();
                        if (engine.LocalOrganization.type != "Нотариат") engine.checkForNews();
                     
                    }
                }
                GenericArmGUI.setListViewColors(DocList);
                GenericArmGUI.setListViewColors(HistoryList);

                WebBackBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("1leftarrow.png", 16);
                WebFwdBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("1rightarrow.png", 16);
                WebRefreshBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("reload.png", 16);
                WebStopBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("stop.png", 16);
                openInExtBrowserBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("network.png", 16);
                HomeBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("folder_home.png", 16);
                // The forum button is shown and enabled only when a SupportForum address is
                // configured.
                ForumBtn.Visible = ForumBtn.Enabled = !String.IsNullOrWhiteSpace(engine.getSetting("OnlineService", "SupportForum", ""));

                ForumBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("agt_forum.png", 16);
                WarningImg.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("messagebox_warning.png", 32);
                WizardPanel.BackgroundImage = (Bitmap)GenericArmGUI.iconsCache.getIcon("pinkgradient_vm.png");
                wizardBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("Startup Wizard.png", 64);
                PreviewDocBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("kdvi.png", 16);
                TextPreviewBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("file_doc.png", 16);
                ExtDocInfoBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("linewidth.png", 16);
                AdvActionsBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("ktip.png", 16);
                selectTheme();
                simpleModePanel.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
                loadViewSettings();
                string mscorlibVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(Int32).Assembly.Location).ProductVersion;
                DotNetVersLabel.Text = ".NET " + Environment.Version.ToString(4);
                DotNetVersLabel.ToolTipText = "Версия по MSCoreLib: " + mscorlibVersion;
                var cryptoProVersion = MelveLin.Utils.CSPInfoUtil.getCryptoProVersionFromRegistry();
                CryptoProItem.Text = String.IsNullOrEmpty(cryptoProVersion) ? "СКЗИ не установлено" : "CryptoPro " + cryptoProVersion;
                if (String.IsNullOrWhiteSpace(cryptoProVersion))
                    CryptoProItem.DropDownItems["openCryptoProCPL"].Visible = false;
                var vipNetVersion = MelveLin.Utils.CSPInfoUtil.getVipNetVersion();
                CryptoProItem.Text = String.IsNullOrEmpty(cryptoProVersion) ? String.IsNullOrWhiteSpace(vipNetVersion) ? "СКЗИ не установлено" : "VipNet" + vipNetVersion : 
                    String.IsNullOrWhiteSpace(vipNetVersion) ? CryptoProItem.Text : CryptoProItem.Text + " | VipNet " + vipNetVersion;
                if (String.IsNullOrWhiteSpace(vipNetVersion))
                    CryptoProItem.DropDownItems["openVipNetCPL"].Visible = false;
                // Concatenating the two versions gives an empty string only when both are empty or
                // null, that is, when no provider was found.
                if (String.IsNullOrEmpty(cryptoProVersion + vipNetVersion))
                    CryptoProItem.ForeColor = Color.Red;



                if (Courier.NET.GUI.CourierGUIControls.useIconsInStatusBar)
                {
                    DotNetVersLabel.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("blockdevice.png", 16);
                    CryptoProItem.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("encrypted.png", 16);
                    RASLabel.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("network.png", 16);
                    newsloadLabel.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("rss.png", 16);
                    DBInfoBtn.Image = (Bitmap)GenericArmGUI.iconsCache.getIcon("database.png", 16);
                }

                updateRASStatusLabelInfo();
                try
                {
                    // Each start saves the current settings to Backup/Settings.xml under the
                    // program folder, replacing the previous copy. A failure is only logged and
                    // does not stop start-up.
                    Directory.CreateDirectory(Application.StartupPath + "/Backup");
                    engine.Settings.Save(Application.StartupPath + "/Backup/Settings.xml");
                    RennefenLogger.info("Создали резервную копию Settings.xml");
                }
                catch (Exception exBack)
                {
                    RennefenLogger.warn("Ошибка создания резервной копии настроек: " + exBack.Message);
                }
            }
            catch (Exception exEng) 
            {
                try
                {
                    ErrorBox errf = new ErrorBox();
                    errf.showErrorMessage("Ошибка инициализации приложения, приложение будет закрыто!", exEng, null);
                }
                catch (Exception)
                { 
                    RennefenLogger.error("Ошибка инициализации приложения", exEng);
                }
                return false;
            }
            if (engine.LocalOrganization.type == "НП")
            {
                Utils.GP3MigratorHelper.checkForGP3Account(engine.LocalOrganization);
                if(CourierNETLib.Utils.BINMigrationHelper.isBINMode()) CourierNETLib.Utils.BINMigrationHelper.checkForBINAccount(engine.LocalOrganization);
                engine.checkForFSSAccount();
                engine.checkForPortalAccount();
                engine.checkForSverkaAccount();
            }
            Courier.NET.Utils.AbnCardIdUpdater.update();
            engine.checkCardIdFilling();
            Courier.NET.Utils.SetDealerCodeUtil.setDealerCode();
            return true;
        }

        /// <summary>
        /// An empty Connection/RASEntry means a direct LAN connection. The label then shows "LAN"
        /// and the auto mail-check button is visible; with a dial-up entry the button is hidden. In
        /// compact view the "Подключение:" prefix is dropped.
        /// </summary>
        private void updateRASStatusLabelInfo()
        {
            string entryName = CourierEngine.Instance.getSetting("Connection", "RASEntry");
            RASLabel.Text = (isCompactViewNeededW() ? "" : "Подключение:") + (String.IsNullOrEmpty(entryName) ? "LAN" : entryName);
            AutoMailCheckBtn.Visible = String.IsNullOrEmpty(entryName);
        }

        /// <summary>
        /// Shared click handler for menu and toolbar items. The action name is the item's Tag.
        /// Controls are locked before the engine call and unlocked in finally, so an exception or
        /// an empty Tag still leaves the UI usable.
        /// </summary>
        public void actionDispatcher(object sender, EventArgs e)
        {
            if (!isActionBarIsEnabled)
            {
                RennefenLogger.infoDevMode("Выполняется какое-то другое действие...");
                return;
            }

            try
            {
                disableActionControls();

                String tag = null;
                // Both the ToolStrip item and the classic MenuItem types are accepted. Any other
                // sender leaves tag null and returns.
                if (sender is ToolStripItem) 
                {
                    tag = (string)((ToolStripItem)sender).Tag;
                }
                else if (sender is MenuItem)
                {
                    tag = (string) ((MenuItem)sender).Tag;
                }
                if (String.IsNullOrEmpty(tag)) return;
                gui.engine.performAction(tag);
            }
            finally
            {
                enableActionControls();
            }
        }

        /// <summary>
        /// Pairs with disableActionControls. The menu, main toolbar and preview box are toggled
        /// together with the guard flag so that their states stay in step.
        /// </summary>
        private void enableActionControls()
        {
            RennefenLogger.infoDevMode("Разблокируем элементы управления...");
            MainMenuStrip.Enabled = true;
            getMainToolbar().Enabled = true;
            PreviewBox.Enabled = true;
            isActionBarIsEnabled = true;
        }

        private void disableActionControls()
        {
            RennefenLogger.infoDevMode("Блокируем элементы управления на время исполнения действия...");
            MainMenuStrip.Enabled = false;
            getMainToolbar().Enabled = false;
            PreviewBox.Enabled = false;
            isActionBarIsEnabled = false;
        }

        private void MainTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The node Tag is a folder code passed to gui.selectFolder. Nodes without a tag do
            // nothing, and errors from selecting the folder are shown as a message instead of
            // being thrown.
            string strTag = (string)MainTreeView.SelectedNode.Tag;
            if (!String.IsNullOrEmpty(strTag))
            {
                try
                {
                    gui.selectFolder(strTag);
                }
                catch (Exception e1)
                {
                    gui.showErrorMessage(e1.Message);
                }
            }
        }

        /// <summary>
        /// Returns false without calling the engine while another action holds the lock. Otherwise
        /// it returns the engine's answer on whether it handled the URL.
        /// </summary>
        private bool performEngineWebAction(string url)
        {
            if (!isActionBarIsEnabled) return false;
            try
            {
                disableActionControls();

                return gui.engine.performWebAction(url);
            }
            finally
            {
                enableActionControls();
            }
        }

        private void PreviewArea_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            isDocumentCompleted = false;
            e.Cancel = e.Cancel || ((PreviewArea.Url != null && PreviewArea.Url.AbsoluteUri.StartsWith("file://") && performEngineWebAction(e.Url.AbsoluteUri)));
            if (e.Cancel)
                URLLabel.Text = "";
            else
            {
                string docUrl = e.Url.AbsoluteUri;
                // Long URLs are shortened to their first and last 32 characters. A 100-character
                // URL shows as 32 + 3 + 32 = 67 characters, and the full text goes into the
                // tooltip.
                if (docUrl.Length < 64)
                    URLLabel.Text = docUrl;
                else
                {
                    URLLabel.Text = docUrl.Substring(0, 32) + "..." + docUrl.Substring(docUrl.Length - 32);
                    URLLabel.ToolTipText = docUrl;
                }
                
            }

            openInExtBrowserBtn.Enabled = e.Url.AbsoluteUri.ToLower().StartsWith("http") && !e.Cancel; 
            // When a page name.htm has a variant name_<organization type>.htm on disk, the browser
            // is sent to that variant, so help pages can differ by organization type.
            if (e.Url.AbsoluteUri.EndsWith(".htm") && System.IO.File.Exists(e.Url.AbsolutePath.Replace(".htm", "_" + engine.LocalOrganization.type + ".htm")))
            {
                Uri uriByOrgType= new Uri(e.Url.AbsoluteUri.Replace(".htm", "_" + engine.LocalOrganization.type + ".htm"));
                PreviewArea.Url = uriByOrgType;
                e = new WebBrowserNavigatingEventArgs(uriByOrgType, e.TargetFrameName);
            }
            // Blue marks web addresses that can be opened externally. Other pages use the
            // palette's normal text colour.
            URLLabel.ForeColor = openInExtBrowserBtn.Enabled ? Color.Blue : CustomColorPalette.MainForeColor;
        }

        /// <summary>
        /// With selection events suppressed, only the flag is set. Otherwise the related and
        /// history lists are cleared unless exactly one document is selected, and preview work is
        /// done only on the first tab. A deselect, a missing event or a multi-selection reports
        /// either the single selected document or null. A plain single select reports the item's
        /// tagged document.
        /// </summary>
        public void DocList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (ignoreDocSelectEvents)
            {
                selectionEventsHappened = true;
                return;
            }
            selectionEventsHappened = false;
            int cnt = DocList.SelectedItems.Count;
            previewHeadersPanel.Enabled = cnt == 1;
            if (cnt != 1)
            {
                RelatedDocList.Items.Clear();
                HistoryList.Items.Clear();
            }
            if (MainTabControl.SelectedIndex != 0)
            {
                return;
            }
            highlightPreviewBtn(PreviewDocBtn);

            if (e == null || (!e.IsSelected) || cnt > 1)
            {
                // sender == this lets the form call the handler itself with nothing selected, so
                // that null is still sent to gui.
                if (cnt > 0 || sender == this)
                {
                    if (cnt != 1)
                    {
                        lastSelected = null;
                        gui.OnDocSelected(lastSelected);
                    }
                    else
                    {
                        lastSelected = gui.getSelectedDocument();
                        gui.OnDocSelected(lastSelected);
                    }
                }
                return;
            }
            lastSelected = e.Item.Tag as CourierDocument;
            gui.OnDocSelected(lastSelected);

        }



        /// <summary>
        /// gui updates currSortByN and currSortAsc when the column is clicked, so the sort icon is
        /// redrawn from those values afterwards.
        /// </summary>
        private void DocList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            gui.onDocListColumnClick(e.Column);
            gui.setColumnSortIcon(gui.currSortByN, gui.currSortAsc);
        }

        /// <summary>
        /// A double-click edits when EDIT is enabled and otherwise tries VIEW. If viewing fails on
        /// an unread document, the user may clear the unread flag by hand. The UNREAD_MESSAGES
        /// counter and the list are then refreshed to show the change.
        /// </summary>
        private void DocList_DoubleClick(object sender, EventArgs e)
        {
            GenericArmAction edt = GenericArmEngine.ActionList.getAction("EDIT");
            if (edt.ActionEnabled)
            {
                gui.engine.performAction("EDIT");
            }
            else
            {
                edt = GenericArmEngine.ActionList.getAction("VIEW");
                bool viewed = gui.engine.performAction("VIEW");
                if (!viewed && gui.getSelectedDocument() != null)
                {
                    if (gui.getSelectedDocument().isUnread())
                    {
                        if (gui.showWarningDlg("Данный непрочитанный документ невозможно просмотреть по той или иной причине. Снять насильно флажок \"Не прочитан\"?"))
                        {
                            (gui.getSelectedDocument() as CourierDocument).setRead();
                            gui.MainFoldersTree.refreshHotCount(new string[] { "UNREAD_MESSAGES" });
                            gui.refreshDocList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tab 0 is the document list, 1 the related documents and 2 the history. Only tabs 0 and 1
        /// are recorded as gui.CurrentMainTabIndex.
        /// </summary>
        private void MainTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MainTabControl.SelectedIndex < 2)
            {
                gui.CurrentMainTabIndex = MainTabControl.SelectedIndex;
                gui.totalDocsCount = DocList.Items.Count;
            }

            if (MainTabControl.SelectedIndex == 1)
            {
                RelatedDocList.Items.Clear();
                gui.fillRelatedDocs();
            }
            else if (MainTabControl.SelectedIndex == 2) //История документов
            {
                gui.fillDocHistory();
                gui.totalDocsCount = DocList.Items.Count;
                // The history count label takes its word ending from
                // TextUtils.getWordFlexyForNumber, which picks one of the three given endings for
                // the stem from the number of entries.
                folderLabel.Text = "     " + HistoryList.Items.Count + " " + TextUtils.getWordFlexyForNumber(HistoryList.Items.Count, "запис", "ь", "и", "ей") + " в журнале";
            }
        }

        /// <summary>
        /// Checks the given button and unchecks the other three, so at most one preview mode is
        /// shown as active. Passing null or any other item unchecks all four.
        /// </summary>
        public void highlightPreviewBtn(ToolStripItem btn)
        {
            PreviewDocBtn.Checked = PreviewDocBtn == btn;
            TextPreviewBtn.Checked = TextPreviewBtn == btn;
            ExtDocInfoBtn.Checked = ExtDocInfoBtn == btn;
            AdvActionsBtn.Checked = AdvActionsBtn == btn;
        }
        private void DocList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;

        }

        /// <summary>
        /// Opening is cancelled when no attachment is selected, but the item states are still
        /// computed. Open, text and table views depend on what the edit plugin says it can show.
        /// Delete also needs a selected document whose plugin enables DELETE_ATTACHMENT.
        /// </summary>
        private void attachmentsMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (attachmentsList.SelectedItems.Count == 0)
                e.Cancel = true;
            IGenericArmDocument doc = gui.getSelectedDocument();
            deleteAttItem.Enabled = doc != null && this.engine.PluginsManager.getDocPlugin(doc).isActionEnabled("DELETE_ATTACHMENT");
            IEditDocPlugin plugin = this.engine.PluginsManager.getEditDocPlugin(doc);
            CourierAttachment att = gui.getSelectedAttachment();
            openAttItem.Enabled = plugin.isAttachmentViewable(att, "");
            openAttAsTextItem.Visible = plugin.isAttachmentViewable(att, "TEXT");
            openAttAsTableItem.Visible = plugin.isAttachmentViewable(att, "TABLE");

        }

        private void PreviewArea_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            try
            {
                if (gui == null || PreviewArea.Url == null) return;
                string url = PreviewArea.Url.AbsoluteUri;
                // Only addresses starting with "http:" show load progress. For all other pages the
                // status text is cleared.
                if (!url.StartsWith("http:"))
                {
                    GenericArmGUI.showState("");
                    return;
                }
                if (e.CurrentProgress >= e.MaximumProgress)
                {
                    GenericArmGUI.showState(url);
                }
                else
                {
                    // Progress is scaled to at most 99 until loading finishes. For example, 50 of
                    // 200 gives 99 × 0.25 = 24.75, which is truncated to 24.
                    GenericArmGUI.showState("Загрузка " + PreviewArea.Url.AbsolutePath + "...", (int)(99.0 * (double)e.CurrentProgress / (double)e.MaximumProgress));
                }
            }
            catch (Exception) { }
        }

        private void PreviewArea_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            if (gui == null) return;
            string url = PreviewArea.Url.AbsoluteUri;
            if (!url.StartsWith("http:")) return;
            GenericArmGUI.showState(url);
            refreshWebButtons();
        }

        private void PreviewArea_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (gui == null) return;
            string url = PreviewArea.Url.AbsoluteUri;
            // The flag is set before the scheme check, so local pages also count as completed.
            // PreviewArea_Navigating clears it again.
            isDocumentCompleted = true;
            if (!url.StartsWith("http:")) return;
            GenericArmGUI.showState(url);
        }

        /// <summary>
        /// Script errors in the preview page are logged with their URL and line. Marking them
        /// handled stops the browser from showing its own error dialog.
        /// </summary>
        private void Window_Error(object sender, HtmlElementErrorEventArgs e)
        {
            RennefenLogger.warn("Ошибка JavaScript: " + e.Description);
            RennefenLogger.warn(e.Url + ", стр." + e.LineNumber);
            e.Handled = true;
        }

        /// <summary>
        /// Fills the login form only when the preview is on the support forum's host and on its
        /// login page. Any failure, such as a missing element or no current URL, is logged as a
        /// warning.
        /// </summary>
        protected void insertUserCredentialsForForum()
        {
            engine = CourierEngine.Instance;

            try
            {
                if (PreviewArea.Url.Host.Equals(new Uri(GenericArmEngine.SupportForum).Host, StringComparison.OrdinalIgnoreCase))                {
                    if (PreviewArea.Url.LocalPath.ToLower().Contains("yaf_login.aspx"))
                    {
                        string forumLogin, forumPwd;
                        getForumLoginAndPassword(out forumLogin, out forumPwd);
                        PreviewArea.Document.GetElementById("forum_ctl03_Login1_UserName").SetAttribute("value", forumLogin);
                        PreviewArea.Document.GetElementById("forum_ctl03_Login1_Password").SetAttribute("value", forumPwd);
                    }
                }
            }
            catch (Exception insertingExc) {
                RennefenLogger.warn(insertingExc.Message);
            }
        }

        /// <summary>
        /// Configured OnlineService/ForumLogin and ForumPwd are used only when both are non-empty.
        /// Otherwise the login is the organization's e-mail, and the password is derived from the
        /// stored property: MD5 it, rebuild a string from hex characters 20–31 in lower case, 0–15
        /// in upper case and 16–19, append "rennefen", MD5 again and take 16 characters from
        /// position 12 in lower case.
        /// </summary>
        protected void getForumLoginAndPassword(out string forumLogin, out string forumPwd)
        {
            forumLogin = engine.getSetting("OnlineService", "ForumLogin");
            forumPwd = engine.getSetting("OnlineService", "ForumPwd");

            if (forumLogin == "" || forumPwd == "")
            {
                forumLogin = engine.LocalOrganization.email;
                forumPwd = engine.LocalOrganization.getExtProperty("ПарольСОЭД");
                string md5 = calcMD5(forumPwd);
                forumPwd = calcMD5(md5.Substring(20, 12).ToLower() + md5.Substring(0, 16).ToUpper() + md5.Substring(16, 4) + "rennefen").Substring(12, 16).ToLower();
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the string and returns 32 upper-case hex digits with the
        /// dashes BitConverter inserts removed. The Substring offsets in getForumLoginAndPassword
        /// depend on this fixed length.
        /// </summary>
        protected static string calcMD5(String s)
        {
            byte[] bufferMD5 = System.Text.Encoding.ASCII.GetBytes(s);
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            return BitConverter.ToString(md5.ComputeHash(bufferMD5)).Replace("-", "");
        }

        private void обновленияToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OnlineUpdateForm updateForm = new OnlineUpdateForm())
            {
                updateForm.ShowDialog();
            }
        }

        private void WebFwdBtn_Click(object sender, EventArgs e)
        {
            PreviewArea.GoForward();
            refreshWebButtons();
        }

        /// <summary>
        /// Called after each navigation and after the back and forward clicks, so the buttons match
        /// the browser's history.
        /// </summary>
        public void refreshWebButtons()
        {
            WebFwdBtn.Enabled = PreviewArea.CanGoForward;
            WebBackBtn.Enabled = PreviewArea.CanGoBack;
        }

        private void WebBackBtn_Click(object sender, EventArgs e)
        {
            PreviewArea.GoBack();
            refreshWebButtons();
        }

        private void WebStopBtn_Click(object sender, EventArgs e)
        {
            PreviewArea.Stop();
        }

        private void WebRefreshBtn_Click(object sender, EventArgs e)
        {
            PreviewArea.Refresh();
        }

        /// <summary>
        /// "Поиск..." serves as grey placeholder text. It is cleared on focus and put back on leave
        /// only if the box was left empty.
        /// </summary>
        private void webSearchBox_Enter(object sender, EventArgs e)
        {
            if (webSearchBox.Text.Equals("Поиск...")) webSearchBox.Text = "";
            webSearchBox.ForeColor = CustomColorPalette.MainForeColor;
        }

        private void webSearchBox_Leave(object sender, EventArgs e)
        {
            if (webSearchBox.Text.Equals(""))
            {
                webSearchBox.Text = "Поиск...";
                webSearchBox.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Checked uses smallToolbarIconSize (16 by default) and unchecked uses
        /// largeToolbarIconSize (32 by default).
        /// </summary>
        private void SmallIconsItem_Click(object sender, EventArgs e)
        {
            gui.updateIconsInToolBar(SmallIconsItem.Checked ? this.smallToolbarIconSize : largeToolbarIconSize);
        }

        private void ShowLabelsItem_Click(object sender, EventArgs e)
        {
            gui.updateToolbarLabelsVisibility(ShowLabelsItem.Checked);
        }

        private void hideInactiveButtonsItem_Click(object sender, EventArgs e)
        {
            gui.updateInactiveButtonsVisibility(hideInactiveButtonsItem.Checked);
        }
      
    }
}
