/*
 * Acts as the controller between the main window and the document engine: it wires toolbar, menu
 * and tree to actions, fills the document list, shows previews and attachments, and saves and
 * restores the window layout. The constructor must run first, since it sets the static Instance,
 * creates the engine and builds every panel that the other methods use. Selecting a folder in
 * selectFolder leads either to refreshDocList, which runs an SQL query filtered by organization,
 * or to a page in the embedded browser. Choosing a document leads to OnDocSelected and
 * previewDocument, which picks one of three preview routes. OnAppClosing and form1_FormClosing
 * save settings, close the database and make backups.
 */
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.GUI.CustomDialogBox;
using MelveLin.util;
using MelveLin.w7;
using CourierNETLib;
using CourierNETLib.zaltato;
using CourierNETLib.Properties;
using CourierNETLib.updates;
using CourierNETLib.Utils;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.updates;
using Courier.NET.VisualComponents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace Courier.NET.GUI {
	/// <summary>
	/// Main window controller; the constructor stores the created object in the static Instance,
	/// and later code reaches it through that property.
	/// </summary>
	public class CourierGUI : GenericArmGUI {
		public static CourierGUI Instance { get; set; }
		/// <summary>
		/// Set while the application restarts to install an update; selectFolder ignores folder
		/// changes, OnAppClosing skips the exit confirmation and makeCalendarDBBackup does nothing
		/// while this is true.
		/// </summary>
		public static bool isRestartingForUpdateApp = false;
		/// <summary>
		/// Raised at the start of OnAppClosing so that selectFolder stops reacting to tree events
		/// during shutdown; it is put back to false when the user cancels the exit.
		/// </summary>
		public static bool isShuttingDown = false;
		public static bool isCriticalActionInProgress = false;
		public static bool isFatalErrorShutDown = false;

		/// <summary>
		/// The main window this controller drives; it is set once in the constructor and used by
		/// nearly every method.
		/// </summary>
		private CourierNETMainForm form1 = null;
		/// <summary>
		/// Engine created in the constructor; it reads settings, runs actions and provides the
		/// database connection for the lists.
		/// </summary>
		public CourierEngine engine = null;

		protected XmlNode colorSettings = null;

		protected MultiUserHistoryForm multiUserHistoryForm = null;

        /// <summary>
        /// When false, updatePanelsCollapsedState leaves the preview headers panel hidden even in
        /// document-list mode.
        /// </summary>
        public bool showPreviewHeadersPanel = true;
        /// <summary>
        /// Allows previewDocument to replace the body of the already loaded local page instead of
        /// navigating to a new preview file.
        /// </summary>
        public bool fastPreview = true;
        /// <summary>
        /// Optional organization selector; while it exists and is not disposed, addFilterForAbonent
        /// uses the organizations picked in it instead of every organization of the local type.
        /// </summary>
        public CourierNETLib.GUI.MultiOrgFilterForm multiOrgFilter = null;

		/// <summary>
		/// Windows URL moniker function that switches browser-control features on or off; the
		/// constructor uses it once to turn off the navigation click sound for the whole process.
		/// </summary>
		[DllImport("urlmon.dll")]
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Error)]
		static extern int CoInternetSetFeatureEnabled(
			int FeatureEntry,
			[MarshalAs(UnmanagedType.U4)] int dwFlags,
			bool fEnable);
		/// <summary>
		/// Feature identifier and scope flag passed to CoInternetSetFeatureEnabled; the second one
		/// applies the setting to the current process only.
		/// </summary>
		const int FEATURE_DISABLE_NAVIGATION_SOUNDS = 21;
		const int SET_FEATURE_ON_PROCESS = 0x00000002;

		//========================================================================
		public CourierGUI(CourierNETMainForm form1) {
			// The form stays hidden while the controller is built, so the user sees only the
			// splash screen until every panel, menu and list is filled. The order of the steps
			// matters: the engine must exist before settings, icons and actions are read,
			// GUIControls must exist before the toolbar is joined to actions, and the folder tree
			// must be loaded before the hot counters are refreshed.
			try {
				Instance = this;
				this.form1 = form1;
				form1.Visible = false;
				MainToolBar = form1.MainToolBar;
				MainMenu = form1.MainMenu;
				// Base initialization with the main form; mainForm, the icon cache and the splash
				// screen used below come from here.
				init(form1);

				var form = mainForm as CourierNETMainForm;

				BoldListViewFont = new Font(form1.DocList.Font, FontStyle.Bold);
				UnderlinedListViewFont = new Font(form1.DocList.Font, FontStyle.Underline);

				// The engine is created after init so that it can find this controller; everything
				// that reads settings comes after this line.
				engine = new CourierEngine(this);

				form1.setSimpleMode(engine.IsSimpleMode, false);

				// Any SortingMode value other than "Client" (case ignored) switches to server-side
				// sorting, where refreshDocList appends ORDER BY to the query.
				clientSortingMode = engine.getSetting("GUI", "SortingMode", "Client").Equals("Client", StringComparison.OrdinalIgnoreCase);

                navigationDelay = engine.getIntSetting("GUI", "NavigationDelay", 0);
				ActionList = GenericArmEngine.ActionList;

                updateMainFormCaption();

                //Установка иконки, соотв. типу участника:
                int size = Courier.NET.engine.CourierEngine.Instance.getIntSetting("GUI", "AbnLogoSize", 64);
                // The logo icon file name is built from the local organization type, so a type "X"
                // loads "AbnType_X.png" at the configured size (64 by default).
                form.SwitchAbnBox.Image = (Image) iconsCache.getIcon("AbnType_" + CourierEngine.Instance.LocalOrganization.type + ".png", size);
                // The simple-mode panel height follows the logo height, so the logo fits with one
                // pixel to spare.
                form.simpleModePanel.Height = form.SwitchAbnBox.Height + 1;

				loadDocTypeIcons("./config/DocIcons.xml");
                updateSplashState("Привязка интерфейса к действиям...", 0.85);

				//Привязка кнопок к действиям:
				GUIControls = new CourierGUIControls(engine);
                // The size is forced to a fixed height and back to automatic so that the toolbar
                // recalculates its layout.
                if (GenericArmEngine.isMono) {
                    //На mono панель работает иначе: без этого состояние тулбара рассинхронизируется.
                    form1.MainToolBar.AutoSize = false;
                    form1.MainToolBar.Height = 60;
                    form1.MainToolBar.AutoSize = true;
                }
                GUIControls.MainToolBar = form1.MainToolBar;
                ((CourierGUIControls) GUIControls).previewToolbar = form1.previewHeadersPanel;

				//Установка пользовательских цветов из настроек (если указаны):
				loadUserColors();


				//Заполнение контекстного меню списка документов
				GenericGUIControls.clearContextMenu(form.DoclistPopupMenu);
				// The context menu and toolbar are cleared before being filled from XML, so that
				// running this again does not duplicate items.
				GenericGUIControls.fillContextMenu(form.DoclistPopupMenu.Items, "./config/DocListContextMenu.xml", ActionList);

				//Заполнение панели управления
				GenericGUIControls.clearToolBar(form1.MainToolBar);
                GenericGUIControls.fillToolBar(form1.MainToolBar, "./config/MainToolbar.xml", ActionList);
				// Builds the REFERENCE drop-down before joinGUIControlsToActions, so that its
				// sub-items are bound together with the other controls.
				fillReferenceSubmenu();
				GUIControls.joinGUIControlsToActions(form1, form1.actionDispatcher, form1.MainToolBar, form1.MainMenu);

				//Установка иконок дерева каталогов
				MainFoldersTree = new FoldersTreeView(form1.MainTreeView, engine, this);

				// Hot counters in the tree count only documents in which the local organization is
				// sender or recipient; the organization id is written directly into this filter
				// text.
				MainFoldersTree.hotCounterCurrAbnFilter = "(DOC_SENDER_ABN_ID=" + engine.LocalOrganization.Id + " OR DOC_RECIPIENT_ABN_ID=" + engine.LocalOrganization.Id + ")";
				// Tree painting is suspended until EndUpdate below, which covers loading the tree,
				// the utility menu, the related list setup and the hot counter refresh.
				form1.MainTreeView.BeginUpdate();
				//Загрузка дерева
				loadFoldersTree();
				// Fills the RUN_UTIL split button from the Util elements in the settings, filtered
				// by the local organization type.
				GUIControls.fillUtilityMenuItems(engine.Settings.GetElementsByTagName("Util"), engine.LocalOrganization.type, GUIControls.findSplitBtnInToolBar("RUN_UTIL"));
				//--------------КАТАЛОГИ загружены----------------
				updateSplashState("Отображение активной папки...", 0.9);

				// The RELATED folder description supplies the query and columns used by
				// fillRelatedDocs on the second tab.
				relatedFolder = Folders.getFolder("RELATED");
				relatedListView = (CourierDocListView)ListViews.getListView(relatedFolder.listViewType);
				updateListViewColumns(relatedListView.Columns, form1.RelatedDocList);
				UserGroupsUtils.loadGroups();

				form1.attachmentsMenu.ItemClicked += new ToolStripItemClickedEventHandler(attachmentsMenu_ItemClicked);
				form1.attachmentsList.DoubleClick += new EventHandler(attachmentsList_DoubleClick);
				form1.FormClosing += new FormClosingEventHandler(form1_FormClosing);

				// The progress form is created hidden; it is shown later through showProgressForm,
				// for example during shutdown.
				progressForm = new ProgressForm();
				progressForm.Visible = false; //Иначе торчит выше заставки.

                // Zero means no document has been selected yet; OnDocSelected updates this value
                // for selections on the first tab.
                lastSelectedDocId = 0;

                //Проверка, не менялись ли относящиеся непосредственно к нашему абоненту документы, чтобы обновить счетчики - полезно, если приложение перезапускается после обновлений
                updateSplashState("Обновление состояния папок...", 0.95);
				// Passing true forces a full hot counter refresh and records the newest history
				// id, even when nothing new has appeared since the last check.
				updateHotCountersIfChangedByOthers(true);
				form1.MainTreeView.EndUpdate();
                // Owner drawing of node text is turned on only after the tree has been filled and
                // EndUpdate has been called.
                form1.MainTreeView.DrawMode = TreeViewDrawMode.OwnerDrawText;

                updateStatusBarFolderLabel();

				updateSplashState("Приложение загружено", 1.0);
				if (splash != null && !splash.IsDisposed)
					splash.startFadingDown();

				// Window state is restored before the form is shown, so the window appears with
				// its saved size and position.
				setFormState(Settings.Default.FormState, form1, form1.splitContainer1, form1.splitContainer2);

				form1.Visible = true;

                form1.MainToolBar.Visible = true;

                // Turning off the navigation sound is optional; if the native call fails, the
                // error is ignored and startup goes on.
                try { CoInternetSetFeatureEnabled(FEATURE_DISABLE_NAVIGATION_SOUNDS, SET_FEATURE_ON_PROCESS, true); }
                catch (Exception) { }

                // List view, related list, history list and splitter states are restored after the
                // form becomes visible; loadSplitContainersState needs real widths and heights to
                // turn stored ratios back into pixels.
                loadListViewsState();
                setListViewState(form1.RelatedDocList, Settings.Default.RelatedDocListState);
                setListViewState(form1.HistoryList, Settings.Default.HistoryListState);
				loadSplitContainersState();

				ExtChooseFileDlg.loadState();

				// Drops the reference to the splash screen; it was already told to fade out above.
				splash = null;
				form1.DocList.KeyUp += new KeyEventHandler(DocList_KeyUp);
				form1.MainTabControl.SelectedIndexChanged += new EventHandler(MainTabControl_SelectedIndexChanged);
				try {
                    // A non-numeric ToolTipDelay setting is ignored and the current tooltip delay
                    // stays unchanged.
                    VisualComponentUtils.ToolTipShowDelay = int.Parse(engine.getSetting("GUI", "ToolTipDelay", "100"));
				}
				catch { }

                if (CourierEngine.ZaltatoMode) {
                    ZaltatoTweaker.onGUIStart(form);
                }

                // The organization filter menu item is offered only when the ViewAllOrgs setting
                // is on.
                form.ShowOrgFilterMenuItem.Visible = isInViewAllOrgsMode();

                // The TWEAK_GUI action runs last, after all controls exist, so it can change any
                // part of the finished window.
                engine.performAction("TWEAK_GUI");
			} catch (ThreadAbortException) {
				//Это - нормально.
			}
		}

		
		/// <summary>
		/// Rebuilds the REFERENCE drop-down from the reference categories that are not hidden, and
		/// marks the default category when each item is added.
		/// </summary>
		public void fillReferenceSubmenu() {
            // The old drop-down items are first removed from the REFERENCE action's control list;
            // otherwise the action would keep updating menu items that are no longer shown.
            var b = GUIControls.findSplitBtnInToolBar("REFERENCE");
			foreach (ToolStripItem i in b.DropDownItems) {
				((List<object>)ActionList.getAction("REFERENCE").Controls).Remove(i);
			}
			b.DropDownItems.Clear();
			foreach (var cat in engine.ReferenceCategories.Categories.Where(p => !p.IsHidden)) {
                // The returned item can be null, and only items that were actually created are
                // bound to the action dispatcher.
                var item = GUIControls.addSubActionInToolBar("REFERENCE", cat.Name, cat.Title, cat.Name.Equals(engine.ReferenceCategories.DefaultRefCategory));
				if (item != null)
					GUIControls.joinToolStripMenuItem(item as ToolStripDropDownItem, false);
			}
		}

		public override GenericArmEngine getEngine() {
			return CourierEngine.Instance;
		}

        public void refreshCryptoProItemTooltip() {
        }
		
		/// <summary>
		/// Applies the first Color element from the settings, if there is one, and then sets status
		/// bar, menu and toolbar text colors from the palette. When the settings have no Color
		/// element, the palette colors are still applied.
		/// </summary>
		public void loadUserColors() {
			XmlNodeList settings = engine.Settings.GetElementsByTagName("Color");
			if (settings.Count > 0)
				loadUserColors(settings[0]);
            var mainLabel = form1.RASLabel;
            var dotNetVersLabel = form1.DotNetVersLabel;
            var cryproproItem = form1.CryptoProItem;
            var newsloadLabel = form1.newsloadLabel;
            var hotCounterButton = form1.DBInfoBtn;
            var RASLabel = form1.RASLabel;
            // One chained assignment gives every status bar label, button and link the same status
            // bar color from the palette.
            hotCounterButton.ForeColor = dotNetVersLabel.ForeColor = newsloadLabel.ForeColor = cryproproItem.ForeColor = RASLabel.ForeColor = 
            dotNetVersLabel.LinkColor = newsloadLabel.LinkColor = RASLabel.LinkColor = CustomColorPalette.StatusBarForeColor;
            form1.MainMenu.ForeColor = CustomColorPalette.MainMenuForeColor;
            form1.MainToolBar.ForeColor = form1.ForeColor = CustomColorPalette.MainForeColor;
		}

		public NotifyIcon getTrayIcon() {
			return form1.trayIcon;
		}

		/// <summary>
		/// Starts the tray icon blinking through the form's timer. The counter limit is two ticks
		/// per second at 500 ms each, so a call with 5 seconds allows 10 ticks.
		/// </summary>
		public void startTryIconFlashing(int seconds) {
                //Действия с таймером и его параметрами - потокобезопасны, т.к. всегда выполняются в основном или тредах, регулярно управляемых основным.
                form1.flashCounter = 0;
                form1.flashCntMax = seconds * 2;
                // The tray icon is made visible before the timer starts, so the first blink is on
                // a visible icon.
                form1.trayIcon.Visible = true;
                form1.flashTimer.Interval = 500;
                form1.flashTimer.Enabled = true;
		}


		//Загрузка дерева каталогов и установка иконок
		public void loadFoldersTree() {
			// Rebuilds the folder tree from an XML file chosen by organization type, sets its
			// icons and fonts, and adds the online service items.
			var form = form1 as CourierNETMainForm;
            var abnType = engine.LocalOrganization.type;
            // A type-specific file such as FoldersTree_X.xml for type "X" is used if it exists;
            // otherwise the shared FoldersTree.xml is loaded.
            var treeConfigName = "./config/FoldersTree_"+ abnType + ".xml";
            if (!File.Exists(treeConfigName)) treeConfigName = "./config/FoldersTree.xml";
            // Big icons are used only in simple mode outside Zaltato mode; they set a font size of
            // 10 and rows 32 pixels high instead of 9 and 16.
            var isBigIcons = engine.IsSimpleMode && !CourierEngine.ZaltatoMode;
            
            MainFoldersTree.setTreeFontSize(isBigIcons ? 10 : 9);
            // In Zaltato mode the tree's image list is left as it is; only the font, row height
            // and indent change.
            if (!CourierEngine.ZaltatoMode) {
			    MainFoldersTree.FoldersTree.ImageList = 
                    engine.IsSimpleMode ? getIconImageList24() : getSmallIconImageList();
            }
            MainFoldersTree.FoldersTree.ItemHeight = isBigIcons ? 32 : 16; 
            MainFoldersTree.FoldersTree.Indent = 19; 
            // Old nodes are removed first, because loadFoldersTree adds nodes to the existing
            // tree.
            form.MainTreeView.Nodes.Clear();
			MainFoldersTree.loadFoldersTree(treeConfigName);
            MainFoldersTree.fillOnlineServiceElements(
                engine.Settings.SelectNodes("Settings/OnlineService/URL"),
                form.OnlineSearchBox,
                engine.LocalOrganization.type);
			// Folder icons are set after loading and after the online service items are added, so
			// the added nodes get icons too.
			MainFoldersTree.setTreeFolderIcons();
        }


        /// <summary>
        /// Returning to the first tab runs the document list selection handler again. This updates
        /// the envelope indicators and the dependent tabs after changes made elsewhere, such as a
        /// document deleted from the first list.
        /// </summary>
        void MainTabControl_SelectedIndexChanged(object sender, EventArgs e) {
			if (form1.MainTabControl.SelectedIndex == 0) {
				form1.DocList_ItemSelectionChanged(form1, null);	//Сбрасывает параметры сведений о конвертах (карандаши, крестики) и на закладке 2, чтобы обновить в закладках 2 и 3 - например, если был удален документ из списка в закладке 1!!!
			}
		}

		/// <summary>
		/// The Delete key maps to one of two actions depending on the selected document's state:
		/// DELETE for a normal document, and PURGE for one already in the DELETED state.
		/// </summary>
		void DocList_KeyUp(object sender, KeyEventArgs e) {
			IGenericArmDocument doc = getSelectedDocument();
			if (doc == null)
				return;

			if (e.KeyCode == Keys.Delete) { //как в проводнике Windows
				if (doc.state != "DELETED")
					engine.performAction("DELETE");
				else
					engine.performAction("PURGE");
			}
		}

		#region Пользовательская установка подразделения
		/// <summary>
		/// The engine first switches to the new organization and then refreshes the parts of the
		/// window that depend on it; doing these in the other order would show the old
		/// organization.
		/// </summary>
		public void setLocalOrganization(CourierAbonent abn) {
			engine.setLocalOrganization(abn);
			engine.refreshCurrentOrganizationInGUI();
		}

		#endregion

		#region Настройка цветов
		/// <summary>
		/// Reads the extra background color for optional text fields on top of the base color
		/// settings. A missing or unreadable attribute keeps the current color as the default, and
		/// any error leaves the earlier colors in place.
		/// </summary>
		protected override void loadUserColors(XmlNode settings) {
            try {
                base.loadUserColors(settings);
                CourierTextBox.NOT_REQUIRED_BGCOLOR = getColorFromString(XmlUtil.getAttrValue(settings, "NotRequiredFieldBGColor"), CourierTextBox.NOT_REQUIRED_BGCOLOR);
            }
            catch (Exception) { }
		}
        #endregion

        #region Операции с заголовком главного окна и установка прочих свойств интерфейса
        /// <summary>
        /// Builds the caption as type name, organization code and name in brackets, product name,
        /// optional version, build, and mode notes. For example, it can read: type name [code name]
        /// - product build 1.2 (Режим одного окна).
        /// </summary>
        public void updateMainFormCaption() {
            // When one-window mode is set in the settings but not active, the note says the mode
            // is turned off for everything except the one document type; when it is not set at
            // all, the note is empty.
            var oneWindowComment = CourierEngine.isOneWindowModeBySettings() ? " (Режим одного окна" + (CourierEngine.isOneWindowMode() ? ")" : "- ОТКЛЮЧЕН для всего, кроме НБО)") : "";
            var abn = engine.LocalOrganization;
            var abnType = abn.type;
            try {
                // The type code is replaced by its name from the ABN_TYPE reference when one is
                // found; if the lookup fails, the raw code stays.
                var abnTypeName = engine.Reference.getColValueByCode("ABN_TYPE", abn.type, "Наименование");
                if (!String.IsNullOrEmpty(abnTypeName))
                    abnType = abnTypeName;
            } catch /*Если нет возможности получить отображение по справочнику*/ { }
            
            if (isInViewAllOrgsMode()) {
                oneWindowComment += " [РЕЖИМ ПРОСМОТРА ВСЕХ ОРГАНИЗАЦИЙ]";
            }

            var appName = CourierEngine.ZaltatoMode ? "" : GenericArmEngine.ProductName + " ";
            if (engine.getBoolSetting("GUI", "ShowAppVersionInMainForm", false)) appName += " версия "+Application.ProductVersion+" ";
			setMainFormCaption(abnType + " [" + abn.code + " " + engine.LocalOrganization.Name + "] - " + appName + "сборка " + GenericArmEngine.ProductVersion+ oneWindowComment);
            // The same condition as the caption note also adds the OneWindowDisabled warning, or
            // clears it, so the caption and the warnings panel always agree.
            if (CourierEngine.isOneWindowModeBySettings() && !CourierEngine.isOneWindowMode()) {
                addGenericWarning("OneWindowDisabled", "Режим одного окна деактивирован (относится ко всем типам ДО, кроме 01 (НБО))");
            } else {
                clearGenericWarning("OneWindowDisabled");
            }
		}

        /// <summary>
        /// Splitter positions are stored as fractions of the container size, which keeps them
        /// meaningful after the window is resized. For example, "0.25;0.6" with a first container
        /// 800 pixels wide sets its splitter to 200. An empty or unreadable value leaves the
        /// designer positions.
        /// </summary>
        private void loadSplitContainersState() {
            try {
                if (!String.IsNullOrEmpty(Settings.Default.SplitContainersState)) {
                    string[] states = Settings.Default.SplitContainersState.Split(';');
                    form1.splitContainer1.SplitterDistance = (int)(decimal.Parse(states[0]) * form1.splitContainer1.Width);
                    form1.splitContainer2.SplitterDistance = (int)(decimal.Parse(states[1]) * form1.splitContainer2.Height);
                }
            } catch { }
        }

        private string saveSplitContainersState() {
            try {
                // Writes the ratios with the same current culture that decimal.Parse uses when
                // reading them back in loadSplitContainersState.
                string s1 = (Convert.ToDecimal(form1.splitContainer1.SplitterDistance) / form1.splitContainer1.Width).ToString();
                string s2 = (Convert.ToDecimal(form1.splitContainer2.SplitterDistance) / form1.splitContainer2.Height).ToString();
                return s1 + ";" + s2;
            }
            catch {
                // Returns an empty string on error, which loadSplitContainersState treats as
                // "nothing stored".
                return "";
            }
        }

        /// <summary>
        /// Engine threads are stopped first, before the window state is read and saved.
        /// </summary>
        private void form1_FormClosing(object sender, FormClosingEventArgs e) {
			try {
				if (engine != null)
				engine.killThreads();
                ExtChooseFileDlg.saveState();

                // Sizes are not saved while the window is minimized, because a minimized window
                // does not have the layout that should be restored next time.
                if (form1.WindowState != FormWindowState.Minimized) {
                    Settings.Default.FormState = saveFormState(form1, form1.splitContainer1, form1.splitContainer2);
                    // The current list view's own state is saved first, so that the combined
                    // ListViewsState string below includes it.
                    try { if (currentListView != null) saveListViewState(currentListView); } catch { }
                    Settings.Default.ListViewsState = ListViews.saveState(Settings.Default.ListViewsState);
                    Settings.Default.SplitContainersState = saveSplitContainersState();
                    Settings.Default.Save();
                }
			} catch (Exception) { }
        }

        /// <summary>
        /// If the stored list view states cannot be loaded, they are cleared and saved at once, so
        /// that the next start begins with defaults instead of failing again.
        /// </summary>
        public void loadListViewsState() {
			try {
                ListViews.loadState(Settings.Default.ListViewsState);
			} catch (Exception ex) {
                RennefenLogger.infoDevMode("Ошибка загрузки состояний списков: " + ex.Message);
				Settings.Default.ListViewsState = "";
				Settings.Default.Save();
			}
		}
		
		//установка фонового изображения для тулбаров, строки статуса и панели параметров просмотра
		public void setToolbarsBackground(string filename) {
            // The image is reset before loading; if "images/<name>_vm.png" cannot be loaded, every
            // panel below gets a null background instead of the previous image.
            ToolbarGradientImage = null;
			try {
                ToolbarGradientImage = IconsCache.loadBitmapNoLock("images" + Path.DirectorySeparatorChar + filename + "_vm.png");
			} catch (Exception) { }
			form1.MainMenu.BackgroundImage = ToolbarGradientImage;
			form1.MainToolBar.BackgroundImage = ToolbarGradientImage;
			form1.statusStrip1.BackgroundImage = ToolbarGradientImage;
			form1.previewHeadersPanel.BackgroundImage = ToolbarGradientImage;
            form1.OnlineToolBar.BackgroundImage = ToolbarGradientImage;
            form1.CommentPanel.BackgroundImage = ToolbarGradientImage;
            form1.simpleModePanel.BackgroundImage = ToolbarGradientImage;
            if (CourierEngine.ZaltatoMode) {
                // The menu and logo panel shares the background only in Zaltato mode.
                form1.MenuAndLogoPanel.BackgroundImage = ToolbarGradientImage;
            }
            // The static background for glassed panel forms is set too, so that forms opened later
            // match the toolbars.
            GlassedPanelsForm.PanelBackgroundImage = ToolbarGradientImage;
		}
		
		//установка размера иконок в тулбаре
		public void updateIconsInToolBar(int iconSize) {
            // The new size is stored and applied to the toolbar scaling, and the icon of each
            // toolbar item is then reloaded at that size.
            toolbarIconSize = iconSize;
			form1.MainToolBar.ImageScalingSize = new Size(iconSize, iconSize);
			foreach (ToolStripItem item in form1.MainToolBar.Items) {
				// Only items whose Tag names a known action get a new icon; untagged items and
				// unknown actions keep their images.
				if (item.Tag == null)
					continue;

				GenericArmAction action = ActionList.getAction(item.Tag.ToString());
				if (action == null) {
                    continue;
                }
                item.Image = (Image) iconsCache.getIcon(action.getIconName(item.Tag as string), toolbarIconSize);
			}
		}
		
		public bool isFullOfficePreviewEnabled() {
			return form1.FullPreviewItem.Checked;
		}

        public void updateStatusBarFolderLabel() {
            updateStatusBarFolderLabel(false);
        }

		/// <summary>
		/// Shows the folder name with selection and total counts in the status bar, and the
		/// folder's tree icon behind it. With nothing selected in the tree, nothing changes.
		/// </summary>
		public override void updateStatusBarFolderLabel(bool showDocCount) {
			TreeNode curr = form1.MainTreeView.SelectedNode;
            if (curr == null) return;
            string suffix = "";
			if (showDocCount) {
                var list = getCurrentActiveDocList();
                // When no list is active, the main document list is used for the counts.
                if (list == null) list = form1.DocList;
				int docCount = list.Items.Count;
				// In compact view the folder name is left out. In both forms, an extra part is
				// added when totalDocsCount is larger than the number of loaded rows, which shows
				// that the user stopped the filling early.
				if (form1.isCompactViewNeededW()) {
                    suffix = "Выбрано " + list.SelectedItems.Count + " из " + totalDocsCount;
					if (totalDocsCount > docCount)
						suffix += ", В списке: " + docCount + " (прервано пользователем)";
					form1.folderLabel.Text = "     " + suffix;
				} else {
					suffix = " Выбрано: " + list.SelectedItems.Count + ", Всего: " + totalDocsCount;
					if (totalDocsCount > docCount)
						suffix += ", В списке: " + docCount + " (заполнение прервано пользователем)";
					var s = curr.Text;
					// Removes the counter in parentheses from the node text, so "Inbox (5)"
					// becomes "Inbox ". Text that starts with "(" is kept whole.
					if (s.IndexOf("(") > 0)
						s = s.Substring(0, s.IndexOf("("));
					form1.folderLabel.Text = "     " + s + suffix;
				} 
			}
			// A node without an icon, or Zaltato mode, clears the label background instead of
			// reusing an old image.
			if (curr.ImageIndex >= 0 && !CourierEngine.ZaltatoMode) {
				form1.folderLabel.BackgroundImage = form1.MainTreeView.ImageList.Images[curr.ImageIndex];
         	}
            else {
                form1.folderLabel.BackgroundImage = null;
            }
        }
        #endregion

        /// <summary>
        /// Stores the setting in the shared flag and recalculates every action's state, so buttons
        /// hide or show at once.
        /// </summary>
        public void updateInactiveButtonsVisibility(bool hideInactive) {
			HideInactiveButtons = hideInactive;
            GUIControls.updateActionState();
		}

		/// <summary>
		/// The search URL template for the chosen engine contains the placeholder "[Windows-1251]".
		/// The typed text replaces it, and the URL is then escaped in that code page before
		/// navigation. An unknown engine name makes the dictionary lookup throw.
		/// </summary>
		public void onlineSearch(string text, string searchEngine) {
			string url = MainFoldersTree.WebSearchHelpers[searchEngine];
			url = url.Replace("[Windows-1251]", text);
			url = HTMLHelper.escapeURLString(url, "Windows-1251");
			form1.PreviewArea.Navigate(url);
		}
		
		#region Операции с вложениями (вызываются из дествий вложений и на скриптах/плагинах)

		/// <summary>
		/// A double-click opens the selected attachment with an empty parameter, which is the
		/// default viewer.
		/// </summary>
		private void attachmentsList_DoubleClick(object sender, EventArgs e) {
			CourierAttachment attachment = getSelectedAttachment();
			if (attachment != null)
				openAttachment(attachment, ""); //Open with default app
		}

		private void attachmentsMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
			CourierAttachment attachment = getSelectedAttachment();
			if (attachment != null) {
                // The menu item Tag holds a command and an optional argument separated by a space.
                // "OPEN name" passes name to the viewer, and a bare "OPEN" passes an empty string.
                string[] actionParams = e.ClickedItem.Tag.ToString().Split(' ');

                if (actionParams[0] == "OPEN") {
					openAttachment(attachment, actionParams.Length <= 1 ? "" : actionParams[1]);
				} else if (e.ClickedItem.Tag.ToString() == "SAVE") {
					// The menu is closed before the save dialog opens, so that it does not stay
					// over the dialog.
					form1.attachmentsMenu.Close();
					var fileName = GenericArmGUI.showSaveFileDlg("", "", attachment.FileName);
					if (fileName != null)
						File.WriteAllBytes(fileName, attachment.getFile());
				} else if (e.ClickedItem.Tag.ToString() == "DELETE") {
					IGenericArmDocumentPlugin docFunctions = engine.PluginsManager.getDocPlugin(attachment.getDocument());
					// The document plugin deletes the attachment and is then notified through
					// afterDeleteAttachment, after which the list is rebuilt from the selected
					// document.
					docFunctions.performAction("DELETE_ATTACHMENT", attachment.Id.ToString());
                    (docFunctions as IDocumentPlugin).afterDeleteAttachment(attachment);
                    fillAttachmentsList(getSelectedDocument() as CourierDocument);
				}
			}
		}

		/// <summary>
		/// Uses the plugin of the document selected in the list, not necessarily the document that
		/// owns the attachment; the overload below takes the document explicitly.
		/// </summary>
		public void openAttachment(CourierAttachment attachment, string parameter = "") {
            CourierDocument courierDocument = getSelectedDocument() as CourierDocument;
			IGenericArmDocumentPlugin docFunctions = engine.PluginsManager.getDocPlugin(courierDocument);
            docFunctions.performAction("VIEW_ATTACHMENT", parameter, attachment);
		}

        public void openAttachment(CourierDocument doc, CourierAttachment attachment, string parameter = "") {
            IGenericArmDocumentPlugin docFunctions = engine.PluginsManager.getDocPlugin(doc);
            docFunctions.performAction("VIEW_ATTACHMENT", parameter, attachment);
        }

		/// <summary>
		/// Returns the first selected attachment, or null when nothing is selected or the item's
		/// Tag is not an attachment.
		/// </summary>
		public CourierAttachment getSelectedAttachment() {
            if (form1.attachmentsList.SelectedItems.Count == 0)
				return null;
            else return form1.attachmentsList.SelectedItems[0].Tag as CourierAttachment;
		}
		#endregion
         

		/// <summary>
		/// Tab 0 uses the main document list; any other tab uses the related documents list.
		/// </summary>
		protected override ListView getCurrentActiveDocList() {
            return CurrentMainTabIndex == 0 ? form1.DocList : form1.RelatedDocList;
		}

		/// <summary>
		/// Switches the window to browser mode: it hides the preview headers, collapses the list
		/// and attachments panels, and empties the main list before navigating. A URL starting with
		/// "http" or "www" is opened as given; anything else is treated as a local file relative to
		/// the startup folder, adjusted for the organization type.
		/// </summary>
		public override void openUrl(string url) {
			form1.previewHeadersPanel.Hide();
            if (form1.OnlineToolBar.Enabled) form1.OnlineToolBar.Show();
			if (!form1.splitContainer2.Panel2Collapsed)
				resetWebBrowser();
			form1.splitContainer2.Panel1Collapsed = true;
			form1.splitPreviewAttContainer.Panel2Collapsed = true;
			form1.PreviewBox.Text = "";
			form1.DocList.Items.Clear();
			GUIControls.updateActionState();

            if (url.StartsWith("http") || url.StartsWith("www")) {
				navigate(form1.PreviewArea, url);
			} else {
                if (GenericArmEngine.isMono) { 
                    url = Application.StartupPath + "/" + url;
                }
                url = engine.getAbnTypeRelatedFileName(url);
				navigate(form1.PreviewArea, "file://" + url);
                // For local pages it waits until the form reports the document as complete,
                // checking ten times at 100 ms, so the wait lasts about one second at most.
                int k = 0;
                while (!form1.isDocumentCompleted && k<10) {
                    Thread.Sleep(100);
                    k++;
                }
			}
            // If the tree has focus it is only repainted; otherwise focus goes to the online
            // toolbar so that its search box is reachable.
            if (!iArmMainForm.getMainTreeView().Focused)
                    iArmMainForm.getMainTreeView().Refresh();
                else form1.OnlineToolBar.Focus(); //чтобы показать поиск...
		}

        //Вывод страницы ожидания в браузер при выборе папки с быстрыми действиями.
        public void showPleaseWaitInBrowser() {
            // The wait page path goes through getAbnTypeRelatedFileName, so an organization type
            // can have its own version. DoEvents lets the page render before the slow work that
            // follows.
            navigate(form1.PreviewArea, engine.getAbnTypeRelatedFileName("file://" + Application.StartupPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + "wait_navigation.htm"));
            Application.DoEvents();
        }

		#region Обработка выбора документа в списке или выполнениия команд со списком документов.

        /// <summary>
        /// Only selections on the first tab update lastSelectedDocId. Preview, status bar counts
        /// and action states are refreshed in that order, so the actions see the new selection.
        /// </summary>
        public override void OnDocSelected(IGenericArmDocument doc) {
            if (doc != null && form1.MainTabControl.SelectedIndex == 0) {
                lastSelectedDocId = doc.Id;
            }
            previewDocument(doc);
            updateStatusBarFolderLabel(true);
			GUIControls.updateActionState();
		}

		/// <summary>
		/// Builds the preview under a lock on this controller. A null document means no document or
		/// several documents are selected. A single document picks one of three routes: the
		/// plugin's native preview, writing HTML straight into the current page, or a preview file
		/// written to the temp folder.
		/// </summary>
		public override void previewDocument(IGenericArmDocument doc) {
			lock (this) {
				if (doc == null) {
					var docs = getSelectedDocs();
					
					// With nothing selected, the attachments panel collapses and the empty page is
					// shown.
					if (docs.Count == 0) {
						form1.splitPreviewAttContainer.Panel2Collapsed = true;
                        navigate(form1.PreviewArea, "file://" + Application.StartupPath + @"/html/empty.htm");
					}
					else {
						form1.splitPreviewAttContainer.Panel2Collapsed = true;
						// The template is read and written as code page 1251, and its %docnum% and
						// %selected_files% placeholders are replaced.
						string markup = File.ReadAllText(Application.StartupPath + @"/html/multiselect.htm", Encoding.GetEncoding(1251));
						markup = markup.Replace("%docnum%", TextUtils.verboseDocNum(docs.Count));

						StringBuilder sb = new StringBuilder();
						int i = 0;
						foreach (IGenericArmDocument d in docs) {
							sb.AppendLine("<p class=\"boldlink12\">" + HTMLHelper.filterHTML(d.filename) + "</p>");
							sb.AppendLine("<p class=\"small\">" + HTMLHelper.filterHTML(d.description) + "</p>");
							i++;
							// The list stops after 101 documents: i reaches 101 after the 101st
							// entry, and a closing line is added instead of the rest.
							if (i > 100) {
								sb.AppendLine("<p class=\"boldlink12\">...и так далее</p>");
								break;
							}
						}

						markup = markup.Replace("%selected_files%", sb.ToString());
						File.WriteAllText(GenericArmEngine.TempPath + @"/multi.htm", markup, Encoding.GetEncoding(1251));
						navigate(form1.PreviewArea, "file://" + GenericArmEngine.TempPath + "/multi.htm");
					}
				} else {
					fillAttachmentsList(doc);

					IEditDocPlugin editDocFunctions = engine.PluginsManager.getEditDocPlugin(doc);

					//использовать встроенный просмотр плагина, если он доступен
					string previewLink;
                    // Native preview is used only when the full preview menu item is checked and
                    // the plugin returns a link. lastIELinkLocal is then cleared, so the next
                    // preview does not write into that page.
                    if (isFullOfficePreviewEnabled() && editDocFunctions.nativePreview(out previewLink)) {
                        lastIELinkLocal = false;
                        navigate(form1.PreviewArea, previewLink);
                    }
                    //использовать быстрый просмотр (прямое изменение DOM страницы) если урл действующий local file
					else if (fastPreview && lastIELinkLocal && !GenericArmEngine.isMono) {
						string previewContent = editDocFunctions.previewDocumentToStr();
                        if (String.IsNullOrEmpty(previewContent)) {
                            navigate(form1.PreviewArea, "file://" + Application.StartupPath + @"/html/preview_error.htm");
                        }
                        else form1.PreviewArea.Document.Body.InnerHtml = previewContent;
					}
					//Если файл предпросмотра не удаётся удалить, используется уникальное имя
                    else { 
						// The old preview.htm is deleted first, so that a file left from an
						// earlier document cannot be shown by mistake. When two delete attempts
						// 200 ms apart fail, the method switches to a unique name.
						string previewFileName =  GenericArmEngine.TempPath + @"/preview.htm";
						try { File.Delete(previewFileName); } catch {
							Thread.Sleep(200);
							try { File.Delete(previewFileName); } catch {
								previewFileName =  GenericArmEngine.TempPath + @"/preview" + Guid.NewGuid() + ".htm";
                                Thread.Sleep(1000);
							}
						}
                        // The plugin writes the preview file itself; if the expected file is not
                        // there afterwards, the error page is shown.
                        editDocFunctions.previewDocument();
						if (File.Exists(previewFileName))
							navigate(form1.PreviewArea, "file://" + previewFileName);
                        else {
                            navigate(form1.PreviewArea, "file://" + Application.StartupPath + @"/html/preview_error.htm");
                        }
					}
					// Every single-document route ends by setting this flag, which allows the next
					// preview to use the DOM route. The native preview route and
					// previewDocumentAsText set it back to false after their own navigation.
					lastIELinkLocal = true;
				}
			}
		}

		/// <summary>
		/// Fills the attachments list from the document's attachments, skipping entries whose
		/// attDocType is "описание". The attachments panel opens only when the document reports
		/// attachments.
		/// </summary>
		public void fillAttachmentsList(IGenericArmDocument doc) {
			form1.attachmentsList.BeginUpdate();
			form1.attachmentsList.Items.Clear();
			if (doc.hasAttachments == false) {
				form1.splitPreviewAttContainer.Panel2Collapsed = true;
				form1.attachmentsList.EndUpdate();
            }
            else {
                foreach (CourierAttachment attachment in (doc as CourierDocument).getAttachments()) {
                    if (attachment.attDocType == "описание") {
                        continue;
                    }
                    ListViewItem levi = form1.attachmentsList.Items.Add(attachment.FileName);
                    int fi = getTypeIconIndexForFilename(attachment.FileName);
                    // A file with no type icon for its extension gets the generic attach.png icon.
                    if (fi < 0) fi = (getSmallIconIndex("attach.png"));
                    levi.ImageIndex = fi;
                    // The Tag keeps the attachment object, which getSelectedAttachment reads back.
                    levi.Tag = attachment;
                    levi.SubItems.Add(attachment.attDocType);
                    levi.SubItems.Add(TextUtils.verboseFileSize(attachment.Size));

                }
                form1.attachmentsList.EndUpdate();
                form1.attachmentsList.EndUpdate();
                form1.splitPreviewAttContainer.Panel2Collapsed = false;
            }
		}
		#endregion

        /// <summary>
        /// Opens a folder by name, with optional space-separated parameters. It fills the document
        /// list for a data folder, or shows a page for a URL or ACTION folder. Calls are ignored
        /// during shutdown, during an update restart and while an automatic script runs.
        /// </summary>
        public override void selectFolder(string name) {
            //Получать разные параметры запроса для разных абонентов типа можно через переопределение шаблона в файле FoldersTree.xml
            if (isShuttingDown || isRestartingForUpdateApp) return; 
            if (AutoScripterSettings.IsAutoScriptRunning) return; //при избыточной активности часть действитльно обрабатывается резко быстрее, часть резко медленнее; так же нет ошибок. когда есть: обрабатывается части xexpr в тредах одновременно, где-то в кеше запускает одни параметры выполнения, в другом месте - другие.

            // Marks the folder change so that text filtering elsewhere can notice it.
            GenericArmEngine.FolderWasChanged = true; //для ускорения поиска по текстовой фильтрации при быстром переходе в другие папки в многооконном режиме
            // Alias names from the tree configuration are replaced with the real folder name
            // before parsing.
            if (FoldersTreeView.folderAliases.ContainsKey(name)) name = FoldersTreeView.folderAliases[name];
            abortCurrentListFilling = false;
            totalDocsCount = 0;
			bool fPeriodSpecified = false;
			try {
				lock (this) { //не раздваиваем на время заполнения записи
					form1.attachmentsList.Items.Clear();
					string parameters = null;
					// Pending folderParameters are used once: they are appended to the name and
					// cleared.
					if (!String.IsNullOrEmpty(folderParameters)) {
						name += " " + folderParameters;
						folderParameters = "";
					}
					// Only the first token after the name becomes a parameter. For "INBOX PERIOD
					// d1 d2 INIT", the name is INBOX, no parameter is kept, and the period flag is
					// set so that d1 and d2 are applied to the filter plugin below.
					string[] c = name.Split(' ');
					if (c.Length > 1) {
						name = c[0];
						parameters = c[1];
						if (parameters=="PERIOD" && c.Length>2) {
							parameters = null;
							fPeriodSpecified = true;
						}
					}

                    // Columns are rebuilt only when the new folder's list view type differs from
                    // the previous one; on the first selection the previous type is empty, so they
                    // are always built.
                    bool isTypeChanged = true;
					string listViewTypeBeforeChange="";
					if (currentFolder != null) {
						listViewTypeBeforeChange = currentFolder.listViewType;
					}
					currentFolder = Folders.getFolder(name);
					if (currentFolder == null) {
						showErrorMessage("Не найдено описание папки " + name);
						abortCurrentListFilling = true;
						// Leaves abortCurrentListFilling set, so a list refresh that follows does
						// not run for the unknown folder.
						return;
					}
                    isTypeChanged = !listViewTypeBeforeChange.Equals(currentFolder.listViewType);

                    // With no parameter, the folder's configured url is used; any non-empty value
                    // makes this a browser folder instead of a document list.
                    if (parameters == null) parameters = currentFolder.url;
                    var isUrl = !String.IsNullOrEmpty(parameters); //Это будет адрес, если не null
					updatePanelsCollapsedState(isUrl);

                    if (!isUrl) {
                        stopWebBrowser();
                        form1.DocList.Items.Clear();
                        form1.PreviewBox.Text = "";
						form1.MainTabControl.SelectedIndex = 0;
                        //Связанный фильтр
                        if (currentFolder.filterPlugin != null) {
							var filterControl = currentFolder.filterPlugin as Control;
                            // The filter control is swapped only when a different plugin control
                            // is needed, which keeps the state of the current filter. The box
                            // height is the control height plus 20.
                            if (form1.FilterBox.Controls.Count == 0 || form1.FilterBox.Controls[0] != filterControl) {
                                form1.FilterBox.Controls.Clear();
                                form1.FilterBox.Height = filterControl.Height + 20;
                                form1.FilterBox.Controls.Add(filterControl);
                                filterControl.Dock = DockStyle.Top;
                            }
							if (fPeriodSpecified) {
								try {
									// Dates are read as dd.MM.yyyy; the end date is optional, and
									// a bad end date leaves it null. A final token INIT resets the
									// filter before the period is set.
									DateTime? periodB = DateTime.ParseExact(c[2], "dd.MM.yyyy", GenericArmEngine.providerDMY);
									DateTime? peridoE = null;
									try {
										if (c.Length > 3)
											peridoE = DateTime.ParseExact(c[3], "dd.MM.yyyy", GenericArmEngine.providerDMY);
									} catch { }
                                    if (c[c.Length-1].Equals("INIT"))
                                        currentFolder.filterPlugin.init();
									currentFolder.filterPlugin.setCustomPeriod(periodB, peridoE);
								} catch (Exception) {
									RennefenLogger.warn("Ошибка задания периода в фильтре через параметры каталога " + name);
								}
							}
                        }
                        else form1.FilterBox.Controls.Clear();

                        //Сохранение состояния предыдущего просмотра
                        if (currentListView != null)
                            saveListViewState(currentListView);

                        currentListView = (CourierDocListView)ListViews.getListView(currentFolder.listViewType);
						if (currentListView == null) {
							showErrorMessage("Не найдено описание представления списка " + currentFolder.listViewType);
							return;
						}
                        if (isTypeChanged) {
                            updateListViewColumns(currentListView.Columns, form1.DocList);
                        }
						// refreshDocList runs here while abortCurrentListFilling is still false;
						// the flag is set to true at the end of this method.
						refreshDocList();

                    }
                    else {
                        // Browser branch: lastIELinkLocal is cleared because the page loaded here
                        // is not the local preview page.
                        lastIELinkLocal = false;
                        clearGenericWarning("MULTIUSER_GUI_UPDATE");
                        if (form1.PreviewArea.IsBusy) form1.PreviewArea.Stop();
                        form1.PreviewBox.Text = "";
                        form1.DocList.Items.Clear();
                        // Variables such as {$AbnType} are replaced before the parameter is sorted
                        // into ACTION, http, local page or default page.
                        parameters = substituteURLVariables(parameters);
                        if (parameters.StartsWith("ACTION ")) {
                            string[] actionParams = parameters.Split(' ');
                            if (actionParams.Length < 2)
                                return;
                            var action = actionParams[1];
                            // Any old page.htm is removed first, so that only a page produced by
                            // this action is shown. If it is locked, it is moved aside under a
                            // unique name and deleted after navigation.
                            var fileName = GenericArmEngine.TempPath + Path.DirectorySeparatorChar + "page.htm";
                            var fileNameOld = "";
                            try {
                                if (File.Exists(fileName)) File.Delete(fileName);
                            }
                            catch {
                                fileNameOld = GenericArmEngine.TempPath + Path.DirectorySeparatorChar + "page" + TextUtils.getGUIDNoDashes() + ".htm";
                                try { File.Move(fileName, fileNameOld); } catch { };
                            }
                            //Генерация страницы действием:
                            if (!engine.performAction(parameters.Substring(7))) {
                                navigate(form1.PreviewArea, Application.StartupPath + @"\html\Default.htm");
                                abortCurrentListFilling = true;
                                return;
                            }
                            try {
                                if (File.Exists(fileName)) navigate(form1.PreviewArea, fileName);
                                if (!String.IsNullOrEmpty(fileNameOld)) {
                                    try { File.Delete(fileNameOld); } catch { };
                                }
                            } catch (System.Runtime.InteropServices.COMException ex) {
                                if (ex.ErrorCode == -2147467259) {
                                    showWarningMessage("Произошла ошибка при навигации в браузере!");
                                    return;
                                }
                            }
                        } else if (parameters.StartsWith("http://")) {
                            openUrl(parameters);
                        } else if (File.Exists("." + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + parameters)) {
                            navigate(form1.PreviewArea, engine.getAbnTypeRelatedFileName(Application.StartupPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + parameters));
                        } else if (File.Exists(Application.StartupPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + parameters.Split('/').Last().Replace(".htm", "_" + engine.LocalOrganization.type + ".htm"))) {
                            navigate(form1.PreviewArea, Application.StartupPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + parameters.Split('/').Last().Replace(".htm", "_" + engine.LocalOrganization.type + ".htm"));
                        } else {
                            navigate(form1.PreviewArea, Application.StartupPath + Path.DirectorySeparatorChar + "html" + Path.DirectorySeparatorChar + "Default.htm");
                        }
						// Opening the NEWS folder records that the news has been viewed.
						if (name == "NEWS")
							Settings.Default.LastNewsViewed = true;
						form1.OnlineToolBar.Focus();
                    }
                }
                GUIControls.updateActionState();
                updateStatusBarFolderLabel(true);
			} catch (Exception ex) {
				showErrorMessage("Ошибка выбора папки", ex);
			}
			// Set on every path that reaches here, including after errors, so a later
			// refreshDocList does nothing until a caller clears it, as refreshDocList1 and
			// fillRelatedDocs do.
			abortCurrentListFilling = true;
			// The Edit menu is shown only when the list has rows.
			form1.EditToolStripMenuItem.Visible = DocList.Items.Count > 0;
		}

        /// <summary>
        /// Refreshes all hot counters when the history table has rows newer than the last recorded
        /// id, or when catchUpLastHistoryId is true. For example, with a stored id of 120 and a
        /// maximum of 125, the counters refresh and 125 is stored. It returns whether a refresh
        /// happened.
        /// </summary>
        public bool updateHotCountersIfChangedByOthers(bool catchUpLastHistoryId = false) {
            var result = false;
            //lock не обязателен, т.к. событие RefreshStateTimer_Tick всё равно используется только последовательно при стандартной обратоке. Просто там был сквозной индикатор ошибок для поточных действий
            lock (MultiUserGUIUpdater.lockObj) {
                int maxHistid = MultiUserGUIUpdater.getMaxHistoryId();
                if (maxHistid > MultiUserGUIUpdater.lastHistoryId | catchUpLastHistoryId) {
                    GenericArmGUI.getInstance().MainFoldersTree.refreshHotCount(); //все папки
                    MultiUserGUIUpdater.lastHistoryId = maxHistid;
                    result = true;
                }
            }
            return result;
        }

		/// <summary>
		/// Switches between document-list mode and browser mode. The browser is reset only when the
		/// panel state actually changes, so staying in the same mode does not reload the page.
		/// </summary>
		protected override void updatePanelsCollapsedState(bool isUrl) {
            if (!isUrl) {
                if (form1.splitContainer2.Panel1Collapsed) {
                    resetWebBrowser();
                }

                form1.splitContainer2.Panel1Collapsed = false;
                if (showPreviewHeadersPanel)
                    form1.previewHeadersPanel.Show();
                form1.OnlineToolBar.Hide();
                form1.FastSearchPanel.Enabled = true;
            } else {
                if (!form1.splitContainer2.Panel1Collapsed) {
                    resetWebBrowser();
                }
                form1.splitContainer2.Panel1Collapsed = true;
                form1.previewHeadersPanel.Hide();
                if (form1.OnlineToolBar.Enabled) form1.OnlineToolBar.Show();
                form1.splitPreviewAttContainer.Panel2Collapsed = true;
                form1.FastSearchPanel.Enabled = false;
            }
        }

        /// <summary>
        /// With the IEJSBuggy setting on (the default) or in dev mode, the document is blanked
        /// directly, after a 300 ms pause if the browser is busy. Otherwise it is stopped and
        /// blanked on the main form's thread, but only when busy, and DoEvents lets the change take
        /// effect.
        /// </summary>
        public void resetWebBrowser() {
            if (engine.getBoolSetting("GUI", "IEJSBuggy", true) || GenericArmEngine.devMode) {
                RennefenLogger.infoDevMode("IEJSBuggy=true");
                try {
                    if (form1.PreviewArea.IsBusy)
                        Thread.Sleep(300);
                    form1.PreviewArea.DocumentText = "";
                } catch {
                }
            } else {
                mainForm.Invoke(new MethodInvoker(() =>
                    {
                        try {
                            if (form1.PreviewArea.IsBusy) {
                                form1.PreviewArea.Stop();
                                form1.PreviewArea.DocumentText = "";
                            }
                        }
                        catch { }
                    }));
                Application.DoEvents();       
            }
        }


        /// <summary>
        /// Stops a busy browser. It follows the same setting as resetWebBrowser to choose between a
        /// direct call and one sent to the main form's thread.
        /// </summary>
        public void stopWebBrowser() {
            if (engine.getBoolSetting("GUI", "IEJSBuggy", true) || GenericArmEngine.devMode) {
                try {
                    if (form1.PreviewArea.IsBusy) {
                        form1.PreviewArea.Stop();
                    }
                }
                catch { }
            }
            else {
                mainForm.Invoke(new MethodInvoker(() =>
                    {
                        try {
                            if (form1.PreviewArea.IsBusy) {
                                form1.PreviewArea.Stop();
                            }
                        } catch { }
                    }));
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Replaces the {$DBType}, {$AbnType} and {$Admin} placeholders. Text without "{$" is
        /// returned unchanged at once.
        /// </summary>
        public static string substituteURLVariables(string url) {
            if (url.IndexOf("{$") < 0)
                return url;
			CourierEngine engine = CourierEngine.Instance;
			url = url.Replace("{$DBType}", engine.dbProv.ToLower());
			url = url.Replace("{$AbnType}", engine.LocalOrganization.type);
			url = url.Replace("{$Admin}", engine.User.isAdmin() ? "admin" : "");

			//Замена выражения типа {$URLSetting_NAME} на строку из секции <FolderURLs>
			string urlSettingName = "{$URLSetting_";
			// A value that is a single {$URLSetting_NAME} expression is replaced completely by the
			// FolderURLs setting NAME. For "{$URLSetting_Help}" (18 characters), Substring(13, 4)
			// gives "Help".
			if (url.StartsWith(urlSettingName) && url.EndsWith("}")) {
				string settingValue = engine.getSetting("FolderURLs", url.Substring(urlSettingName.Length, url.Length - urlSettingName.Length - 1));
				url = settingValue;
			}

            return url;
		}
        
        /// <summary>
        /// Переопределенная окраска документов.
        /// </summary>
        protected override void makeExtraHighlighting(ListViewItem item, IGenericArmDocument doc) {
            // After the base colouring, documents whose extended state is EDITING get maroon text
            // on the whole row.
            base.makeExtraHighlighting(item, doc);
            if (doc.extState == "EDITING") {
                item.ForeColor = Color.Maroon;
                item.UseItemStyleForSubItems = true;
            }
        }
		#region Фильтры для списков документов
		protected string addFilterForAbonent(int? abnId, bool isLocal, string currentDocFilter, Dictionary<string, object> filterParams) {
			string currSufixParam;
            if (abnId == null) {
                if (!isLocal)
                    return currentDocFilter;
                // Если ID абонента не задан непосредственно, подставляется SQL-подзапрос, возвращающий все ID абонентов заданного типа организации.
                if (currentDocFilter.Length > 1) currentDocFilter += " and ";
                string orgsFilter = "(SELECT ABN_ID FROM ABONENTS WHERE ABN_TYPE=@localAbnType AND ABN_DELETED = CAST(0 as bit) AND ABN_BLOCKED = CAST(0 as bit))";
                var useOrgsOfType = true;

                if (multiOrgFilter != null && !multiOrgFilter.IsDisposed) {
                    useOrgsOfType = false;
                    var orgs = multiOrgFilter.getSelectedAbonents();
                    // An empty selection gives "(NULL)", and an IN (NULL) test matches no rows, so
                    // the list comes out empty.
                    if (!orgs.Any()) {
                        orgsFilter = "(NULL)";
                    } else {
                        var sb = new StringBuilder("(");
                        var last = orgs.Count - 1;
                        // Picked ids are joined into a literal list: organizations 3 and 7 give
                        // "(3,7)".
                        for (int i = 0; i < orgs.Count; i++) {
                            var org = orgs[i];
                            sb.Append(org.Id);
                            if (i < last) sb.Append(",");
                        }
                        sb.Append(")");
                        orgsFilter = sb.ToString();
                    }
                }
                // The @localAbnType parameter is added only when the subquery that uses it is
                // kept.
                if (useOrgsOfType)
                    filterParams["localAbnType"] = engine.LocalOrganization.type;

                // Folders in both directions match sender or recipient. Outgoing folders on the
                // local side, and incoming folders on the remote side, match the sender; every
                // other case matches the recipient.
                if (currentFolder.Direction == GenericArmFolder.FolderDirections.both) {
                    currentDocFilter += "(DOC_SENDER_ABN_ID IN " + orgsFilter + " OR DOC_RECIPIENT_ABN_ID IN " + orgsFilter + " )";
                } else if ((currentFolder.Direction == GenericArmFolder.FolderDirections.output && isLocal) || (currentFolder.Direction == GenericArmFolder.FolderDirections.input && !isLocal)) {
                    currentDocFilter += " (DOC_SENDER_ABN_ID IN " + orgsFilter + ")";
                } else {
                    currentDocFilter += " (DOC_RECIPIENT_ABN_ID IN " + orgsFilter + ")";
                }
                return currentDocFilter;
            }
			else {
				if (currentDocFilter.Length > 1) currentDocFilter += " and ";
				currSufixParam = isLocal ? "1" : "2";
				if (currentFolder.Direction == GenericArmFolder.FolderDirections.both) {
					currentDocFilter += "(DOC_SENDER_ABN_ID=@sndId"+ currSufixParam + " OR DOC_RECIPIENT_ABN_ID=@rcptId" + currSufixParam + " )";
					filterParams.Add("sndId"+ currSufixParam , abnId);
					filterParams.Add("rcptId" + currSufixParam , abnId);
				} else if ((currentFolder.Direction == GenericArmFolder.FolderDirections.output && isLocal) || (currentFolder.Direction == GenericArmFolder.FolderDirections.input && !isLocal)) {
					currentDocFilter += "DOC_SENDER_ABN_ID=@sndId" + currSufixParam;
					filterParams.Add("sndId" + currSufixParam, abnId);
				} else {
					currentDocFilter += "DOC_RECIPIENT_ABN_ID=@rcptId" + currSufixParam;
					filterParams.Add("rcptId" + currSufixParam , abnId);
				}
				return currentDocFilter;
			}
		}
		#endregion

        /// <summary>
        /// Runs a refresh even after selectFolder has left abortCurrentListFilling set, and then
        /// restores the earlier value of the flag.
        /// </summary>
        public void refreshDocList1() {
            var saveBreak = abortCurrentListFilling;
            abortCurrentListFilling = false;
            refreshDocList();
            abortCurrentListFilling = saveBreak;
        }

        /// <summary>
        /// Updates every row whose document has the same Id: updateFunc changes the document, and
        /// the sub-items are rebuilt from the list view's row data while the main text is kept. A
        /// failure on one row is skipped and the other rows are still updated.
        /// </summary>
        public void refreshDocRow(CourierDocument document, ListView list, GenericArmDocListView listView, Action<CourierDocument> updateFunc) {
            foreach (ListViewItem item in list.Items) {
                try {
                    var doc = item.Tag as CourierDocument;
                    if (doc == null || doc.Id != document.Id) continue;
                    updateFunc(doc);
                    var rowData = listView.getRowData(doc);
                    string text = item.Text;
                    item.SubItems.Clear();
                    item.Text = text;
                    fillListRow(listView, new CourierListRow(doc, rowData), item);
                } catch { }
            }
        }

		/// <summary>
		/// Queries the current folder and fills the list. The folder SQL is wrapped with the filter
		/// plugin expression and organization conditions, and ORDER BY is added in server sort
		/// mode. The work runs under a lock on the engine. An "SILENT" exception is used to stop
		/// without an error message when filling has been aborted.
		/// </summary>
		public override void refreshDocList() {
            if (AutoScripterSettings.IsAutoScriptRunning) return; //при избыточной активности часть действительно обрабатывается резко быстрее, часть резко медленнее; так же нет ошибок. когда есть: обрабатывается части xexpr в тредах одновременно, где-то в кеше запускает одни параметры выполнения, в другом месте - другие.

            docListUnderFilling = true;
            IFilterPlugin filter = null;
            bool useMultiOrgFilter = isInViewAllOrgsMode();

            try {
				lock (CourierEngine.Instance) { //не раздваиваем на время заполнения записи
                    currentDocSelectQuery = currentFolder.sqlQuery;
					// In view-all mode no local id is given, so addFilterForAbonent uses the type
					// subquery or the organization filter instead.
					int? localAbonentFilter = !useMultiOrgFilter ? 
                        (int?)engine.LocalOrganization.Id : null;

					int? remoteAbonentFilter = null;

					if (string.IsNullOrEmpty(currentDocSelectQuery)) return;
					string docQuery = currentDocSelectQuery;

					filter = currentFolder.filterPlugin;
					string filterExpr = "";
					Dictionary<string, object> filterParams = new Dictionary<string, object>();
					// The filter plugin is used only while the filter box is visible. The filter
					// and column-filter controls are disabled during the query and enabled again
					// after the try block.
					if (filter != null && form1.FilterBox.Visible) {
                        filterExpr = filter.getSQLFilterExpression();
                        filterParams = filter.getSQLFilterParams();
                        filter.setGUIEnabled(false);
					}
                    if (ColumnFiltersForm.isActive())
                        ((Control) ColumnFiltersForm.filtersForm).Enabled = false;

					filterExpr = addFilterForAbonent(localAbonentFilter, true, filterExpr, filterParams);
					filterExpr = addFilterForAbonent(remoteAbonentFilter, false, filterExpr, filterParams);

					// The folder query becomes a derived table t1, so the filter can refer to its
					// columns whatever the inner query looks like.
					if (filterExpr.Length > 0) {
						docQuery = "SELECT * FROM (" + docQuery + ") as t1 WHERE " + filterExpr;
					}
					if (!clientSortingMode && currentOrderBy.Length > 0) {
						docQuery += " ORDER BY " + currentOrderBy;
					}

					// The abort flag is checked both before and after the query, so the user can
					// cancel before the query starts and again before the rows are shown.
					if (abortCurrentListFilling) {
						showState("");
						throw new Exception("SILENT");
					}
					showState("Получение списка документов...", -1);

					List<CourierListRow> result = currentListView.getDocuments(engine.getDBConnection(), docQuery, filterParams);
					// The filter text is stored only after a successful query.
					currentDocFilter = filterExpr;
					if (abortCurrentListFilling) {
						showState("Заполнение списка прервано пользователем!");
						throw new Exception("SILENT");
					}
					showState("Заполнение списка документов...", -1);
                    documents = result;

                    fillDocList(result);

					string plainFolderName = currentFolder.name ?? "";
					try {
						plainFolderName = form1.MainTreeView.SelectedNode.Text;
					} catch { }
					// Strips a counter in parentheses from the tree node text when it appears
					// after the second character.
					if (plainFolderName.IndexOf("(")>1)
						plainFolderName = plainFolderName.Substring(0, plainFolderName.IndexOf("("));
					var strStatus = "ПАПКА \"" + plainFolderName.Trim() + "\"";
                    form1.FilterBox.Text = strStatus;
                }
			} catch (Exception ex) {
				if (ex.Message != "SILENT")
					showErrorMessage("Ошибка обновления содержимого папки", ex);
            }

			// In multi-user databases each refresh also checks for history changes by other users
			// and updates the blocked state.
			if (CourierEngine.Instance.dbAdapter.isMultiUser) {
                updateHotCountersIfChangedByOthers();
				clearGenericWarning("MULTIUSER_GUI_UPDATE");
				MultiUserGUIUpdater.updateBlockedState();
			}
            docListUnderFilling = false;
            if (filter != null)
				filter.setGUIEnabled(true);
            if (ColumnFiltersForm.isActive())
                ((Control) ColumnFiltersForm.filtersForm).Enabled = true;

			form1.EditToolStripMenuItem.Visible = DocList.Items.Count>0;
			remindAboutUnseenWarnings();
		}

        /// <summary>
        /// The ViewAllOrgs setting, off by default, turns on the organization-wide caption note,
        /// the organization filter menu item and the filtering without an organization id.
        /// </summary>
        public bool isInViewAllOrgsMode() {
            return engine.getBoolSetting("GUI", "ViewAllOrgs", false);
        }

        /// <summary>
        /// Fills the second tab with the document's related chain: every undeleted document whose
        /// original or related id equals the selected document's relatedOriginalDocId, plus the
        /// document with that id. It works only for a single selection.
        /// </summary>
        public void fillRelatedDocs() {
            if (form1.DocList.SelectedItems.Count != 1) return;
            var doc = GenericArmGUI.iArmMainForm.getDocList().SelectedItems[0].Tag as IGenericArmDocument;
            if (doc == null || !doc.relatedOriginalDocId.HasValue) return;
            string currentRelDocFilter = relatedFolder.sqlQuery + " WHERE DOC_PURGED=0 AND DOC_STATE<>'DELETED' AND (DOC_ORIG_REL_DOC_ID=@filterId OR DOC_REL_DOC_ID=@filterId OR DOC_ID=@filterId) ORDER BY DOC_REL_DOC_ID, DOC_ID";
            Dictionary<string, object> queryParams = new Dictionary<string, object>();
            queryParams.Add("filterId", doc.relatedOriginalDocId);
            List<CourierListRow> result = relatedListView.getDocuments(engine.getDBConnection(), currentRelDocFilter, queryParams);
            // abortCurrentListFilling is cleared during the fill and set back to true afterwards,
            // which is the state selectFolder leaves it in.
            abortCurrentListFilling = false;
            fillDocList(result, form1.RelatedDocList, relatedListView, true);
            abortCurrentListFilling = true;
        }
		
		#region Операции с представленияи содержимого текущего (выбранного) документа
        
		/// <summary>
		/// Builds a DocInfo XML with sender and recipient details, each file with its signatures,
		/// and an optional signature check link. It then shows the XML through an XSLT chosen by
		/// organization type, then by document type, with the generic template as the fallback.
		/// </summary>
		internal void showExtendedDocInfo() {
            CourierDocument doc = (CourierDocument)getSelectedDocument();
            if (doc == null) {
                navigate(form1.PreviewArea, "file://" + Application.StartupPath + @"/html/empty.htm");
                return;
            }
            CourierAbonent senderAbn = new CourierAbonent(engine.getDBConnection());
            senderAbn.getById(doc.senderAbnId);
            CourierAbonent receiverAbn = new CourierAbonent(engine.getDBConnection());
            receiverAbn.getById(doc.receiverAbnId);
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode root = xmlDoc.CreateElement("DocInfo");
            xmlDoc.AppendChild(root);
			fillAbnInfo(root, "Sender", senderAbn);
			fillAbnInfo(root, "Recipient", receiverAbn);

            // The main document file is added as an extra entry at the front. It keeps the default
            // Id, and a signature with no AttId matches an entry whose Id is 0.
            CourierAttachment cattInf = new CourierAttachment();
            cattInf.FileName = doc.filename;
            List<CourierAttachment> attachments = doc.getAttachments();
            attachments.Insert(0, cattInf); // файл как ещё одно вложение

			bool hasAnySignature = false;
            foreach (CourierAttachment attach in attachments) {
				if (attach.attDocType == "описание") continue;
				XmlNode xmlAttach = xmlDoc.CreateElement("File");
                XmlUtil.setAttrValue(xmlAttach, "name", attach.FileName);
                XmlUtil.setAttrValue(xmlAttach, "attId", "" + attach.Id);
                XmlUtil.setAttrValue(xmlAttach, "docId", "" + attach.DocId);
                root.AppendChild(xmlAttach);
                foreach (CourierSignature sign in doc.getSignatures(true, true)) {
					// The flag is set as soon as the document has any signature, even one that
					// does not belong to the current file.
					hasAnySignature = true;
					if (!(sign.AttId == attach.Id || (sign.AttId == null && attach.Id == 0))) continue;
					XmlNode xmlSign = xmlDoc.CreateElement(sign.RelatedDocId!=null ? "RelatedSignature" : "Signature");
					XmlUtil.setAttrValue(xmlSign, "name", sign.FIO);
					XmlUtil.setAttrValue(xmlSign, "thumb", sign.CertThumbprint);
					XmlUtil.setAttrValue(xmlSign, "signRights", getSignRightsString(sign.Flags));
					CourierCert cert = new CourierCert(engine.getDBConnection());
					// Certificate dates are found through the certificate whose stamp equals the
					// signature thumbprint.
					var cid = DBHelper.executeScalar<int>(engine.getDBConnection(), null, "SELECT CERT_ID FROM CERTIFICATES WHERE CERT_SIGN_STAMP=@param1", sign.CertThumbprint);
					cert.getById(cid);
					XmlUtil.setAttrValue(xmlSign, "certTerm", "с " + cert.StartDate + " по " + cert.EndDate);
					xmlAttach.AppendChild(xmlSign);
                }
            }
			if (hasAnySignature)
				root.AppendChild(xmlDoc.CreateElement("checkSignatureLink"));

			//Выбор XSLT-шаблона:
			string xsltRelativePath = @"\forms\ext_doc_info_";
			// Templates are looked up as forms\ext_doc_info_<type>.xslt under the startup folder;
			// for type "X" the first choice is ext_doc_info_X.
			base.transformAndShow(xmlDoc, 
				File.Exists(Application.StartupPath + xsltRelativePath + engine.LocalOrganization.type + ".xslt") 
					? "ext_doc_info_" + engine.LocalOrganization.type
					: File.Exists(Application.StartupPath + xsltRelativePath + doc.docType + ".xslt") 
						? "ext_doc_info_" + doc.docType
						: "ext_doc_info");
		}

		/// <summary>
		/// Joins the descriptions of every sign right whose full flag is set. Flags 5 with rights
		/// defined as 1 and 4 give "first, second". Zero gives an empty string.
		/// </summary>
		public string getSignRightsString(int signRights) {
			if (signRights == 0)
				return String.Empty;
			StringBuilder signInfo = new StringBuilder();
			// Перебираем все возможные варианты полномочий.
			foreach (CourierSignRight signRight in engine.SignRights.SignRights) {

				// Каждую возможность полномочий проверяем на наличие во входном значении
				if ((signRights & signRight.Flag) == signRight.Flag) {
					// Если полномочие обнаружено, добавляем его описание в строку.
					signInfo.Append(signRight.Description);
					// Each description gets a trailing separator, and the last one is removed
					// after the loop.
					signInfo.Append(", ");
				}
			}

			// Удаление ", " в конце строки.
			if (signInfo.Length > 2)
				signInfo.Remove(signInfo.Length - 2, 2);
			return signInfo.ToString();
		}

        /// <summary>
        /// Adds an element named by tag, with Name, Email, Code and Type attributes taken from the
        /// organization.
        /// </summary>
        private void fillAbnInfo(XmlNode root, string tag, CourierAbonent abn)
        {
            XmlDocument doc = root.OwnerDocument;

            XmlNode xmlSender = doc.CreateElement(tag);
            root.AppendChild(xmlSender);

            XmlAttribute fld = doc.CreateAttribute("Name");
            fld.Value = abn.Name;
            xmlSender.Attributes.Append(fld);

            fld = doc.CreateAttribute("Email");
            fld.Value = abn.email;
            xmlSender.Attributes.Append(fld);

            fld = doc.CreateAttribute("Code");
            fld.Value = abn.code;
            xmlSender.Attributes.Append(fld);

            fld = doc.CreateAttribute("Type");
            fld.Value = abn.type;
            xmlSender.Attributes.Append(fld);
        }
        #endregion

        #region Операции с журналами (вызываются из действий для журнала)
		/// <summary>
		/// Lists the history of the selected document, one row per entry, with date, user and
		/// comment. Documents without relatedOriginalDocId are skipped, and an error while reading
		/// shows a message but still ends the list update.
		/// </summary>
		public void fillDocHistory() {
            CourierDocument doc = (CourierDocument)getSelectedDocument();
			if (doc == null || !(doc.relatedOriginalDocId.HasValue)) return;

			ListView listView = form1.HistoryList;

			listView.Items.Clear();
			listView.BeginUpdate();

			try {
				List<CourierDocHistory> historyEntries = doc.getDocHistory();
				                                                                                
				foreach (CourierDocHistory historyEntry in historyEntries) {
					ListViewItem item = listView.Items.Add(historyEntry.date.ToString());
					item.SubItems.Add(historyEntry.user.name);
                    // Line breaks and tabs are flattened, so that each comment fits in one list
                    // cell.
                    string cmt = historyEntry.comment.Replace("\r", "").Replace("\n", " ").Replace("\t", " ");
                    item.SubItems.Add(cmt);
                    cmt = historyEntry.comment.Replace("\t", "");
                    item.ToolTipText = cmt;
					highlightDocHistoryItem(historyEntry, item);
				}
			} catch (Exception ex) {
				showErrorMessage("Ошибка получения журнала", ex);
			}
			listView.EndUpdate();
		}

		/// <summary>
		/// Stores the entry in the row Tag and sets its look. Rows linked to a related document are
		/// blue and underlined. WARN and ERROR entries get a state icon and brown or red text,
		/// which replaces the blue.
		/// </summary>
		public void highlightDocHistoryItem(CourierDocHistory cdh, ListViewItem item) {
			item.Tag = cdh;
			if (cdh.relDocId != null) {
				item.Font = UnderlinedListViewFont;
				item.ForeColor = Color.Blue;
				item.UseItemStyleForSubItems = true;
			}
         	string iconKey = "greenled";
         	try {
         	    // The icon comes from the action icon table keyed by the history type; a missing
         	    // key keeps "greenled".
         	    iconKey = GenericArmEngine.ActionList.actionIcons[((CourierDocHistory)cdh).type];
         	} catch (Exception) { }
			item.ImageIndex = getSmallIconIndex(iconKey);
			item.ToolTipText = "Дата:" + item.Text + "\r\nПользователь: " + cdh.user.name + "\r\n" + cdh.comment;
			if (cdh.alertLevel.Equals("WARN")) {
				item.StateImageIndex = getStateIconIndex("messagebox_warning.png");
				item.ForeColor = Color.Brown;
				item.UseItemStyleForSubItems = true;
			}
			else if (cdh.alertLevel.Equals("ERROR")) { 
				item.StateImageIndex = getStateIconIndex("stop.png");
				item.ForeColor = Color.Red;
				item.UseItemStyleForSubItems = true;
			}
		}

		/// <summary>
		/// Adds a history entry of type COMMENT to the selected document, with WARN or INFO level;
		/// without a selected document, only a warning is shown.
		/// </summary>
		internal void addComment(string message, bool isWarning) {
            CourierDocument doc = (CourierDocument)getSelectedDocument();
			if (doc == null) {
				GenericArmGUI.getInstance().showWarningMessage("Не выбран документ, для которого добавляется заметка (переключитесь на первую закладку и укажите документ)");
			}
			else {
				string alertLevel = isWarning ? "WARN" : "INFO";
				doc.addDocHistoryItem(alertLevel, "COMMENT", message); //Автор будет указан как текущий пользователь
			}
		}
        #endregion

        public void showAboutBox() {
            using (CourierAboutBox aboutBox = new CourierAboutBox()) {
                aboutBox.ShowDialog();
            }
        }

        /// <summary>
        /// Keeps one history window and creates a new one only after the old one has been closed
        /// and disposed.
        /// </summary>
        public void showOrgHistoryForm() {
            if (multiUserHistoryForm == null || multiUserHistoryForm.IsDisposed)
                multiUserHistoryForm = new MultiUserHistoryForm();
            multiUserHistoryForm.Owner = form1;
            multiUserHistoryForm.Show();
        }

		/// <summary>
		/// Runs the shutdown steps: it saves settings, may ask to confirm exit, closes the
		/// database, stores window options, clears the temp folder and makes backups. It returns
		/// true in the cases where isShuttingDown is put back to false, and false once the steps
		/// have run or failed.
		/// </summary>
		public bool OnAppClosing() {
			try {
				isShuttingDown = true;
                engine.saveSettings();

                try {
                    if (ActionList.getAction("GENERATEAUTOCHECKXML").ActionEnabled) {
                        engine.performAction("GENERATEAUTOCHECKXML");
                    }
                }catch(Exception ex) {
                    RennefenLogger.error("Ошибка генерации файла конфигурации автопроверки почты", ex);
                }

                // Unseen operator messages stop the shutdown, and the message window is brought
                // back.
                if (RobotKranikForm.IsOperatorMessageUnseen) {
                    showWarningMessage("Имеются непросмотренные сообщения от Оператора техподдержки!\r\nПросмотрите их, пожалуйста, перед закрытием приложения!");
                    isShuttingDown = false;
                    RobotKranikForm.getInstance().reactivate();
                    return true;
                }
                if (!isRestartingForUpdateApp) {
                    if (!String.IsNullOrEmpty(form1.WarningsLabel.Text)) {
                        RennefenLogger.warn("(WarningsPanel)" + form1.WarningsLabel.Text, false);
                    }

                    var abort = false;
                    //Предупреждения о непустых папках показываются пользователю с запросом подтверждения выхода
                    if (!String.IsNullOrEmpty(NotEmptyFoldersWarnings)) {
                        var warnings = NotEmptyFoldersWarnings;
                        int posA = warnings.IndexOf('{');
                        while (posA > 0) {
                            warnings = warnings.Remove(posA, 1);
                            int posB = warnings.IndexOf('|');
                            if (posB < 0) break;
                            int posC = warnings.IndexOf('}', posB); //кейс Script error доб в NotEmptyFoldersWarnings
                            if (posC <= posB) break;
                            warnings = warnings.Remove(posB, posC - posB + 1);
                            posA = warnings.IndexOf('{');
                        }
                        // Declining the dialog stops the exit.
                        abort = !showWarningDlg(warnings + "\r\nВыйти из программы?");
                        isShuttingDown = !abort;
                    }
                    if (abort) return true;
                }

				try {
					// Logs the highest document id before the connection closes.
					RennefenLogger.info("[CLOSE_DB]MAX(DOC_ID)=" + DBHelper.executeScalar<int>("SELECT MAX(DOC_ID) AS m FROM DOCS").ToString());
				}
				catch (Exception) { }
				engine.closeDBConnection();

				//Сохраняем настройки формы
				Settings.Default.SmallIcons = form1.SmallIconsItem.Checked;
				Settings.Default.ButtonsText = form1.ShowLabelsItem.Checked;
				Settings.Default.HideInactiveButtons = form1.hideInactiveButtonsItem.Checked;
                Settings.Default.RelatedDocListState = getListViewState(form1.RelatedDocList);
                Settings.Default.HistoryListState = getListViewState(form1.HistoryList);

                if (form1.StandardThemeToolStripMenuItem.Checked)
                    Settings.Default.Theme = form1.StandardThemeToolStripMenuItem.Name;
                else if (form1.AzureThemeToolStripMenuItem.Checked)
                    Settings.Default.Theme = form1.AzureThemeToolStripMenuItem.Name;
                else if (form1.MetallicThemeToolStripMenuItem.Checked)
                    Settings.Default.Theme = form1.MetallicThemeToolStripMenuItem.Name;
                else if (form1.OfficialThemeToolStripMenuItem.Checked)
                    Settings.Default.Theme = form1.OfficialThemeToolStripMenuItem.Name;

				showProgressForm("Очистка временного каталога...", -1);
				clearTmpFolder();

				showProgressForm("Резервное копирование БД...", -1);
				try { //Попадается при пере-архивации - например при обновлении приложения, которое еще не до конца завершилось с предыдущего (и есть составы для архивирования).
					// Only the local SQL CE database is backed up. It is zipped into
					// backup/courier6.sdf.zip, a plain copy in backup is removed, and the periodic
					// archive is offered afterwards.
					if (engine.dbAdapter != null && engine.dbAdapter is CourierSQLCEDBAdapter) {
                        if (engine.getBoolSetting("Backup", "BackupOnExit", true)) {
                            Directory.CreateDirectory(Application.StartupPath + Path.DirectorySeparatorChar + "backup");
                            var zipFiles = new List<string>();
                            zipFiles.Add("courier6.sdf");
                            ZipUtils.zip(Application.StartupPath + @"/backup/courier6.sdf.zip", zipFiles, 4);
                            if (File.Exists(Application.StartupPath + @"/backup/courier6.sdf")) File.Delete(Application.StartupPath + @"/backup/courier6.sdf");
                            makeCalendarDBBackup();
                        } else {
                            RennefenLogger.warn("Резервное копирование БД при выходе из программы отключено пользователем!");
                        }
					}
				} catch (Exception ex) {
					showErrorMessage("Ошибка создания резервной копии БД", ex);
				}
				hideProgressForm();
				Settings.Default.Save();
				return false;
			} catch (Exception ex) {
				showWarningMessage("При выполнении действий, предваряющих закрытие программы, возникла ошибка:" + "\r\n" + ex.Message);
				return false;
			}
		}

        /// <summary>
        /// Предлагает создать архив с копией БД, если прошло контрольное число дней (7 по умолчанию) с предыдущего
        /// </summary>
        private void makeCalendarDBBackup() {
			// Offers a separate archive when the newest backup_*.7z (ignoring names containing
			// "filestore") is older than the DBBackupPeriod setting, which defaults to 7 days.
			// With no archives, the start date is three years ago, so the offer always appears.
			// For example, an archive 10 days old with a period of 7 triggers the question.
			if (isRestartingForUpdateApp)
				return; //чтобы не дублировать проверку при двойной архивации (сразу после обновления), т.к. после обновления дату обновлять надо обязательно, а архив создастся и так при полном перезапуске)

            int days = 7;
            try { days = Int32.Parse(engine.getSetting("GUI", "DBBackupPeriod")); }
            catch { }
            var minDate = DateTime.Now.AddYears(-3);
                DirectoryInfo dir = new DirectoryInfo("backup");
                var files = dir.GetFiles("backup_*.7z");
                foreach (FileInfo fi in files) {
                    if (fi.Name.Contains("filestore")) { continue; }
                    if (fi.LastWriteTime > minDate) minDate = fi.LastWriteTime;
                }
            if (minDate.AddDays(days).CompareTo(DateTime.Now) < 0) {
                if (showWarningDlg("Рекомендуем хотя бы раз в неделю делать календарную резервную копию БД.\r\nСделать ее сейчас?"))
            	    System.Diagnostics.Process.Start("CourierUpdater.exe", "-backup_db courier6.sdf -norestart");
            }
            // The date is stored whether or not the user agreed.
            Settings.Default.LastDBBackupDate = DateTime.Now;
        }

		//------ПРЕДВАРИТЕЛЬНЫЙ ПРОСМОТР ДОКУМЕНТА В ОКНЕ ПРОСМОТРА (вызывается плагином для активного документа)---------
		internal virtual void previewDocumentAsText(CourierDocument courierDocument) {
			// XML documents are copied to preview.xml in the temp folder and opened as a file;
			// other documents are shown as plugin HTML set directly on the browser. Both routes
			// clear lastIELinkLocal, so the next preview does not write into this page.
			IEditDocPlugin eDPlugin = engine.PluginsManager.getEditDocPlugin(courierDocument);
			if (courierDocument.filename.ToLower().EndsWith(".xml")) {
				//Отображение XML-файлов
				byte[] fileContent=null;
				try {
					fileContent = engine.Filestore.readFile(courierDocument.Id, courierDocument.filename, true);
                    File.WriteAllBytes(GenericArmEngine.TempPath + Path.DirectorySeparatorChar + "preview.xml", fileContent);
				} catch { }
                form1.PreviewArea.Navigate(new Uri("file://" + GenericArmEngine.TempPath + @"/preview.xml"));
                lastIELinkLocal = false;
			} else {
				form1.PreviewArea.DocumentText = eDPlugin.getContentAsHtml(courierDocument.getDocContent());
                lastIELinkLocal = false;
			}
		}

        public override void setProxySettings() {
            UpdatesLoader.setProxySettings();
        }

        public CourierRefEntry getReferenceEntry(string ReferenceCategory) {
            return getReferenceEntry(ReferenceCategory, "", "");
        }

        /// <summary>
        /// Opens the reference dialog for a category, with a filter and a preselected key, and
        /// returns the chosen entry; the form is disposed when the dialog closes.
        /// </summary>
        public CourierRefEntry getReferenceEntry(string ReferenceCategory, string SelectCriteria, string selectedKey) {
            using (ReferenceForm RForm = new ReferenceForm()) {
                RForm.Engine = CourierEngine.Instance;
                RForm.CategoryName = ReferenceCategory;
                RForm.SelectedKey = selectedKey;
                RForm.Filter = SelectCriteria;
                return RForm.showSelectSingleDialog();
            }
        }

        /// <summary>
        /// After the base selection, the first tab is brought to the front so that the selected
        /// folder's list is visible.
        /// </summary>
        public override void selectGUIFolder(string name, int? recentDocId = null) {
            base.selectGUIFolder(name, recentDocId);
            ((GenericArmGUI.mainForm as CourierNETMainForm)).MainTabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// The database info button is shown only for the "SQL" provider. Its tooltip lists login,
        /// user, role, schema, server, database and version, and its text reads
        /// user@workstation/server.database.
        /// </summary>
        public void fillDBInfo() {
            var form = GenericArmGUI.mainForm as CourierNETMainForm;
            form.DBInfoBtn.Visible = CourierEngine.Instance.dbProv == "SQL";
            if (form.DBInfoBtn.Visible == false) return;
            var conn = CourierEngine.Instance.getDBConnection() as SqlConnection;
            if (conn != null) {
                GenericArmEngine.DBName = conn.Database;
                form.DBInfoBtnToolTipText = "Логин: " + engine.getDBAdapter().getDBUserLogin() + "@" + conn.WorkstationId + "; ";
                string user = engine.getDBAdapter().getDBUserName();
                form.DBInfoBtnToolTipText += "Пользователь: " + user + ", роль: " + engine.getDBAdapter().getDBUserRole(user) 
                    + ", схема: " + engine.getDBAdapter().getDBUserSchema(user) + "; ";
                form.DBInfoBtnToolTipText +=  "БД: " + conn.DataSource + "." + conn.Database + " версия " + conn.ServerVersion + ";";
                form.DBInfoBtn.Text = engine.User.login + "@" + conn.WorkstationId + "/" + conn.DataSource + "." + conn.Database;
            }
        }

        private void checkForAlerts() {
            NewsCheckThread.checkForAlerts(false);
        }

        /// <summary>
        /// When the hint asks for it, alerts are checked on a background task so that the caller is
        /// not blocked.
        /// </summary>
        public override void processErrorHint(ErrorHintsHelper.ErrorHint hint) {
            if (hint.IsAlertsRefreshNeeeded) {
                new Task(checkForAlerts).Start();
            }
        }
    }
}
