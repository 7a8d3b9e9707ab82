/*
 * Runs a modal file chooser that browses drives, folders and folder shortcuts and lists the files
 * matching a mask and date filter that a pluggable IFileParsingFilter does not reject. execute
 * stores the plugin, restores saved settings, calls init and shows the dialog; the Shown handler
 * then lists the last used folder, and most later navigation goes through selectDirectory, which
 * either builds the drive and special-folder view or calls selectDirectory1 to read a real
 * directory. Each listed file carries its own parsed plugin instance as its Tag, and folders carry
 * a DirectoryInfo, so the OK, preview and check handlers branch on the Tag type. Recent folders,
 * sort order and the date filter live in static fields shared by all instances and are saved per
 * organization type only after the dialog is accepted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MelveLin.util;
using MelveLin.GUI;
using MelveLin.engine;
using Microsoft.Win32;
using Courier.NET.engine;
using System.Xml;
using IWshRuntimeLibrary;
using Courier.NET.DB;
using MelveLin.w7;
using MelveLin.GUI.CustomDialogBox;
using Courier.NET.VisualComponents;
using Properties = CourierNETLib.Properties;

namespace Courier.NET.GUI
{
    public partial class ExtChooseFileDlg : Form
    {
        /// <summary>
        /// Set in init from the engine singleton, so any code that uses engine or gui runs only
        /// after execute has called init.
        /// </summary>
        protected CourierEngine engine;
        protected CourierGUI gui;
        //icons
        protected int folderIconIndex, folderLinkIconIndex, fileIconIndex, highlightIconIndex, upIconIndex, ascIconIndex, descIconIndex, myComputerIconIndex, hddIconIndex, fddIconIndex, cdIconIndex, usbIconIndex, noIconIndex;
        /// <summary>
        /// State-image indexes for the check boxes in multi-select mode, looked up in init.
        /// </summary>
        protected int checkedIconIndex, uncheckedIconIndex, grayedIconIndex;
        protected Font boldFont;
        /// <summary>
        /// Static, so the sort column and direction carry over from one dialog instance to the
        /// next; sort treats an index past the last column as column 0.
        /// </summary>
        public static int sortColumnIndex = 0;
        public static bool sortAsc = true;
        /// <summary>
        /// Mirrors FilterByDateBox.SelectedIndex: 0 keeps files changed within a month, 1 within
        /// three months, 2 keeps all (see shallowFilter).
        /// </summary>
        public static int filterByDateSelectedIndex = 0;
        /// <summary>
        /// Most-recent-first list of folders from which files were accepted; shared by all
        /// instances and trimmed to ten entries when saved.
        /// </summary>
        protected static List<string> recentFolders = new List<string>();

        /// <summary>
        /// Folder to open when the dialog is shown; init replaces it with the first recent folder
        /// when there is one.
        /// </summary>
        protected string lastChosenDir = Application.StartupPath;
        // the directory which we are currently browsing - in order to be able to navigate only through
        // those directories which we have actually entered (for back navigation)
        protected string currentChosenDir = "";
        /// <summary>
        /// True while selectDirectory runs; Cancel and the folder browser then set abortReading
        /// instead of closing, and the read loops in selectDirectory1 check that flag after each
        /// Application.DoEvents.
        /// </summary>
        protected bool isReadingFolder = false;
        protected bool abortReading = false;
        /// <summary>
        /// Full path of the first chosen file, filled only after the dialog is accepted with at
        /// least one valid file.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Rebuilt from scratch on each isAnyFileChosen call, so it always reflects the current
        /// selection or checks.
        /// </summary>
        public List<string> FileNames = new List<string>();
        /// <summary>
        /// Must be set before execute, because init copies it into the list view's MultiSelect and
        /// CheckBoxes.
        /// </summary>
        public bool IsMultiSelect;
        /// <summary>
        /// Stack of previously browsed folders for the Back button; the last element is the most
        /// recent.
        /// </summary>
        protected List<string> history = new List<string>();
        protected bool isInitialized = false;
        public string OnlineHelpPage = "import.htm";
        /// <summary>
        /// The plugin passed to execute; used here only to ask for the online help page.
        /// </summary>
        protected IFileParsingFilter filterPlugin = null;
        /// <summary>
        /// Type of the plugin, used to create a fresh instance for each listed file, for each sort
        /// comparer and in init.
        /// </summary>
        protected Type filterPluginType;
        /// <summary>
        /// Semicolon-separated wildcard masks such as "*.xml;*.txt", with any display prefix before
        /// a '|' removed by execute.
        /// </summary>
        protected string filterMask;

        /// <summary>
        /// Pairs an abonent with a KPP and tax authority code; GetNPList builds these, and
        /// fillNPMiniFolders uses the code, KPP and Id to locate archive folders.
        /// </summary>
        public struct NPInfo
        {
            public CourierAbonent np;
            public string kpp;
            public string taxcode;
        }

        /// <summary>
        /// InitializeComponent must run first because the bold font copies FileList's font.
        /// </summary>
        public ExtChooseFileDlg()
        {
            InitializeComponent();
            boldFont = new Font(FileList.Font, FontStyle.Bold);
            // Fires FilterByDateBox_SelectedIndexChanged, which returns early because
            // isInitialized is still false.
            FilterByDateBox.SelectedIndex = 0;
            // Ties the progress bar to the first open form, so constructing the dialog assumes at
            // least one form is already open.
            progressBar.ContainerControl = Application.OpenForms[0];
            DoubleBuffered = true;   // fix CTD on resizing the list 		
        }

        /// <summary>
        /// Writes the shared static state to application settings. Recent folders are joined with a
        /// trailing '|' each, e.g. two folders A and B become "A|B|", and loadState splits with
        /// RemoveEmptyEntries so the trailing separator yields no empty entry.
        /// </summary>
        public static void saveState()
        {
            StringBuilder sb = new StringBuilder();
            int cnt = 0;
            foreach (string dir in recentFolders)
            {
                // Only the first ten folders, the most recent ones, are persisted.
                if (cnt == 10) break;
                sb.Append(dir);
                sb.Append("|");
                cnt++;
            }

            // Folder history and date filter are kept in separate settings for each known
            // organization type, with the unsuffixed settings used for any other type; sort
            // settings below are common to all types.
            if (CourierEngine.Instance.LocalOrganization.type == "Респондент")
            {
                Properties.Settings.Default.ExtFileDialog_RecentFolders_RS = sb.ToString();
                Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_RS = filterByDateSelectedIndex;
            }
            else if (CourierEngine.Instance.LocalOrganization.type == "Страхователь")
            {
                Properties.Settings.Default.ExtFileDialog_RecentFolders_PFR = sb.ToString();
                Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_PFR = filterByDateSelectedIndex;
            }
            else if (CourierEngine.Instance.LocalOrganization.type == "КлиентСФ")
            {
                Properties.Settings.Default.ExtFileDialog_RecentFolders_SF = sb.ToString();
                Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_SF = filterByDateSelectedIndex;
            }
            else if (CourierEngine.Instance.LocalOrganization.type == "КлиентФСС")
            {
                Properties.Settings.Default.ExtFileDialog_RecentFolders_FSS = sb.ToString();
                Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_FSS = filterByDateSelectedIndex;
            }
            else if (CourierEngine.Instance.LocalOrganization.type == "СверкаКлиент")
            {
                Properties.Settings.Default.ExtFileDialog_RecentFolders_SVERKA = sb.ToString();
                Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_SVERKA = filterByDateSelectedIndex;
            }
            else
            {
                Properties.Settings.Default.ExtFileDialog_RecentFolders = sb.ToString();
                Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex = filterByDateSelectedIndex;
            }
            Properties.Settings.Default.ExtFileDialog_sortColumn = sortColumnIndex;
            Properties.Settings.Default.ExtFileDialog_sortAsc = sortAsc;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Reads back what saveState wrote for the current organization type. Any exception leaves
        /// the fields as they were at that point and is swallowed, so recentFolders may end up
        /// empty.
        /// </summary>
        public static void loadState()
        {
            try
            {
                // Cleared first so that calling execute repeatedly does not duplicate folders.
                recentFolders.Clear();
                // Starts from the unsuffixed settings; the branches below replace them for the
                // known organization types, mirroring saveState.
                string dirs = Properties.Settings.Default.ExtFileDialog_RecentFolders;
                filterByDateSelectedIndex = Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex;

                if (CourierEngine.Instance.LocalOrganization.type == "Респондент")
                {
                    dirs = Properties.Settings.Default.ExtFileDialog_RecentFolders_RS;
                    filterByDateSelectedIndex = Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_RS;
                }
                else if (CourierEngine.Instance.LocalOrganization.type == "Страхователь")
                {
                    dirs = Properties.Settings.Default.ExtFileDialog_RecentFolders_PFR;
                    filterByDateSelectedIndex = Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_PFR;
                }
                else if (CourierEngine.Instance.LocalOrganization.type == "КлиентСФ")
                {
                    dirs = Properties.Settings.Default.ExtFileDialog_RecentFolders_SF;
                    filterByDateSelectedIndex = Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_SF;
                }
                else if (CourierEngine.Instance.LocalOrganization.type == "КлиентФСС")
                {
                    dirs = Properties.Settings.Default.ExtFileDialog_RecentFolders_FSS;
                    filterByDateSelectedIndex = Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_FSS;
                }
                else if (CourierEngine.Instance.LocalOrganization.type == "СверкаКлиент")
                {
                    dirs = Properties.Settings.Default.ExtFileDialog_RecentFolders_SVERKA;
                    filterByDateSelectedIndex = Properties.Settings.Default.ExtFileDialog_filterByDate_SelectedIndex_SVERKA;
                }
                if(GenericArmEngine.devMode) RennefenLogger.info("Последние каталоги: " + dirs);
                // E.g. "C:\in|D:\out|" yields two folders.
                string[] paths = dirs.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                recentFolders.AddRange(paths);
                sortColumnIndex = Properties.Settings.Default.ExtFileDialog_sortColumn;
                sortAsc = Properties.Settings.Default.ExtFileDialog_sortAsc;
            }
            catch
            {
            }
        }

        // list view state

        protected void loadListViewState()
        {
            try
            {
                // Keys are per organization type, e.g. "ExtFileDlg_" followed by the type, with
                // suffixes for the individual options.
                string tag = "ExtFileDlg_" + engine.LocalOrganization.type;
                // A missing parameter defaults to "true", so both check boxes start checked on
                // first use.
                markAlreadyImported.Checked = engine.getExtraParam(tag + "_MarkImported", "true").Equals("true");
                showPreviewBox.Checked = engine.getExtraParam(tag + "_Preview", "true").Equals("true");
                string s = engine.getExtraParam(tag, "");
                // With no saved column state, the method returns here and leaves the sort settings
                // and date filter as loadState set them.
                if (string.IsNullOrEmpty(s)) return;
                ListViewState state = ListViewState.deserialize(s);
                // Column widths are applied to whatever columns exist now, which is why execute
                // calls this after adding the plugin's extra columns.
                state.setColWidths(FileList);
                sortColumnIndex = state.SortColIndex;
                sortAsc = state.SortAsc;
                try
                {
                    // An empty or non-numeric saved value makes short.Parse throw; that error is
                    // only logged and the current filter index stays.
                    FilterByDateBox.SelectedIndex = (short)short.Parse(engine.getExtraParam(tag + "_FilterByDate", ""));
                }
                catch (Exception ex)
                {
                    RennefenLogger.error("Ошибка загрузки состояний диалога", ex);
                }
            }
            catch (Exception ex)
            {
                RennefenLogger.error("Ошибка загрузки состояний диалога (2)", ex);
            }
        }

        /// <summary>
        /// Counterpart of loadListViewState, called from execute only after the dialog was
        /// accepted; it stores column widths with the sort state, the date filter and both option
        /// check boxes.
        /// </summary>
        protected void saveListViewState()
        {
            string tag = "ExtFileDlg_" + engine.LocalOrganization.type;
            ListViewState state = new ListViewState(FileList, sortColumnIndex, sortAsc);
            engine.setExtraParam(tag, ListViewState.serialize(state));
            engine.setExtraParam(tag + "_FilterByDate", FilterByDateBox.SelectedIndex + "");
            engine.setExtraParam(tag + "_MarkImported", markAlreadyImported.Checked ? "true" : "false");
            engine.setExtraParam(tag + "_Preview", showPreviewBox.Checked ? "true" : "false");
        }

        /// <summary>
        /// Creates the plugin through its parameterless constructor and delegates to the instance
        /// overload.
        /// </summary>
        public bool execute(string filterMask, Type pluginType)
        {
            IFileParsingFilter plugin = (IFileParsingFilter)Activator.CreateInstance(pluginType);
            return execute(filterMask, plugin);
        }

        /// <summary>
        /// Prepares and shows the dialog modally, returning false on Cancel and true on OK. On OK
        /// it fills FileNames and FileName, moves the browsed folder to the front of the recent
        /// list and persists all settings.
        /// </summary>
        public bool execute(string filterMask, IFileParsingFilter plugin)
        {
            filterPlugin = plugin;
            // Static state is reloaded on each call, so one instance can be reused with a
            // different plugin or organization type.
            loadState();
            okBtn.Enabled = false;
            FileName = "";
            FileNames.Clear();
            DirectoryBox.Items.Clear();
            this.filterMask = filterMask.Trim();
            filterPluginType = plugin.GetType();
            // Strips a display prefix, e.g. "Reports|*.xml;*.txt" becomes "*.xml;*.txt". IndexOf >
            // 0 means a '|' in the first position is left in place.
            if (filterMask.IndexOf("|") > 0) this.filterMask = filterMask.Substring(filterMask.IndexOf("|") + 1).Trim();
            // Applied before isInitialized is set, so the change handler does not start a
            // directory read here.
            FilterByDateBox.SelectedIndex = filterByDateSelectedIndex;
            // init removes the extra columns of a previous run, so it must run before the plugin's
            // columns are added below.
            init();
            isInitialized = true;
            Text = plugin.getFileDialogTitle();
            plugin.setItemFontPrototype(FileList.Font);

            foreach (string s in plugin.getExtraColumnNames())
            {
                FileList.Columns.Add(s);
            }
            loadListViewState();
            // The combo box lists recent folders in most-recent-first order.
            foreach (string s in recentFolders) DirectoryBox.Items.Add(s);
            backBtn.Enabled = history.Count > 0;
            // Blocks until the dialog closes; the first folder listing is started by the Shown
            // handler, not here.
            bool ret = (ShowDialog() == DialogResult.OK);
            if (!ret) return false; // dialog was cancelled!
            // Warnings are shown here for any chosen item that is not a file or no longer exists
            // on disk.
            bool b = isAnyFileChosen();
            if (b) FileName = FileNames[0];  //compatibility

            // The folder being browsed at the moment of OK becomes the most recent one.
            lastChosenDir = currentChosenDir;
            if (recentFolders.Contains(lastChosenDir))
            {
                recentFolders.Remove(lastChosenDir);
            }
            // Remove-then-insert keeps the list free of duplicates, e.g. [A, B, C] with B chosen
            // becomes [B, A, C].
            if (recentFolders.Count == 0) recentFolders.Add(lastChosenDir); else recentFolders.Insert(0, lastChosenDir);

            saveState();
            saveListViewState();
            return true;
        }

        /// <summary>
        /// Collects full paths of chosen files into FileNames and returns true if at least one
        /// valid file is among them. In multi-select mode checked file items take priority, and
        /// selected items are used only when nothing is checked; items that are not files or whose
        /// file has vanished are skipped, with a warning when showWarnings is set.
        /// </summary>
        private bool isAnyFileChosen(bool showWarnings = true)
        {
            bool result = false;
            FileNames.Clear();
            List<ListViewItem> selected = new List<ListViewItem>();
            if (IsMultiSelect)
            {
                foreach (ListViewItem k in FileList.CheckedItems)
                    if (k.Checked && k.Tag is IFileParsingFilter) selected.Add(k);
            }
            if (selected.Count == 0)
            {
                foreach (ListViewItem item in FileList.SelectedItems) selected.Add(item);
            }
            foreach (ListViewItem item in selected)
            {
                object tag = item.Tag;
                if (!(tag is IFileParsingFilter))
                {
                    if (showWarnings) gui.showWarningMessage(item.Text + " не является файлом и не может быть выбран!");
                    continue;
                }
                IFileParsingFilter filter = item.Tag as IFileParsingFilter;
                if (!File.Exists(filter.getFullPath()))
                {
                    if (showWarnings) gui.showWarningMessage(item.Text + ", возможно, удален или переименован!");
                    continue;
                }

                FileNames.Add(filter.getFullPath());
                result = true;
            }
            return result;
        }

        /// <summary>
        /// One-time setup for each execute call: fetches engine and gui, assigns button images,
        /// looks up icon indexes and switches check boxes on or off according to IsMultiSelect.
        /// </summary>
        protected void init()
        {
            engine = CourierEngine.Instance;
            gui = engine.getGUI();
            // Recent folders are most-recent-first, so index 0 is the folder opened when the
            // dialog is shown.
            if (recentFolders.Count > 0) lastChosenDir = recentFolders[0];
            okBtn.Image = GenericArmGUI.OKBtnImg;
            cancelBtn.Image = GenericArmGUI.CancelBtnImg;
            SelectDirBtn.Image = GenericArmGUI.iconsCache.getIcon("folder_open.png", 16);
            backBtn.Image = GenericArmGUI.iconsCache.getIcon("1leftarrow.png", 16);
            homeBtn.Image = GenericArmGUI.iconsCache.getIcon("folder_home.png", 32);
            CUBtn.Image = GenericArmGUI.iconsCache.getIcon("CU.png", 32);
            MyDocsBtn.Image = GenericArmGUI.iconsCache.getIcon("folder_documents.png", 16);
            DesktopBtn.Image = GenericArmGUI.iconsCache.getIcon("chardevice.png", 16);
            FileList.MultiSelect = IsMultiSelect;
            FileList.CheckBoxes = IsMultiSelect;
            FileList.SmallImageList = gui.getSmallIconImageList();
            folderIconIndex = gui.getSmallIconIndex("folder_yellow.png");
            folderLinkIconIndex = gui.getSmallIconIndex("folder_yellow_link.png");
            fileIconIndex = gui.getSmallIconIndex("filenew.png");
            highlightIconIndex = gui.getSmallIconIndex("flag.png");
            hddIconIndex = gui.getSmallIconIndex("database.png");
            fddIconIndex = gui.getSmallIconIndex("filesave.png");
            cdIconIndex = gui.getSmallIconIndex("cdrom_unmount.png");
            usbIconIndex = gui.getSmallIconIndex("usb.png");
            upIconIndex = gui.getSmallIconIndex("uparrow.png");
            myComputerIconIndex = gui.getSmallIconIndex("server.png");
            ascIconIndex = gui.getSmallIconIndex("down.png");
            descIconIndex = gui.getSmallIconIndex("up.png");
            noIconIndex = gui.getSmallIconIndex("empty.png");
            grayedIconIndex = gui.getStateIconIndex("checkbox_grayed.png");
            checkedIconIndex = gui.getStateIconIndex("checkbox_checked.png");
            uncheckedIconIndex = gui.getStateIconIndex("checkbox_unchecked.png");
            // A throwaway instance is created only to ask whether the strike-out option applies to
            // this file type.
            IFileParsingFilter tempFilter = (IFileParsingFilter)Activator.CreateInstance(filterPluginType);
            markAlreadyImported.Enabled = tempFilter.showCbStrikeoutAlreadyImported();

            // Back history starts empty on each execute, even though recent folders persist.
            history.Clear();
            refreshHistoryTooltip();
            backBtn.Enabled = false;
            panel1.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
            panel2.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
            while (FileList.Columns.Count > 3) FileList.Columns.RemoveAt(3);
            
            // The list view calls this delegate to decide which items to draw as grayed; every
            // item that is not a parsed file qualifies.
            FileList.IsItemGrayed = this.isItemGrayed;
            GenericArmGUI.setListViewColors(FileList);
        }

        /// <summary>
        /// Sets the list view comparer and header arrow. Clicking the current sort column toggles
        /// the direction unless asc is given; a different column starts ascending. E.g. with column
        /// 1 ascending, clicking column 1 gives descending, and clicking column 2 then gives column
        /// 2 ascending.
        /// </summary>
        protected void sort(int index, bool? asc)
        {
            if (index > FileList.Columns.Count - 1) index = 0; //in COUR-3.3.3 bug when changing file types while sorted index remains invalid
            // Clears every header arrow so only the active column shows one.
            foreach (ColumnHeader col in FileList.Columns)
            {
                col.ImageIndex = noIconIndex;
            }
            int col_index = index;
            if (col_index == sortColumnIndex)
            {
                if (asc.HasValue) sortAsc = asc.Value;
                else sortAsc = !sortAsc;
            }
            else
            {
                if (sortColumnIndex < FileList.Columns.Count) FileList.Columns[sortColumnIndex].ImageIndex = noIconIndex;
                sortColumnIndex = col_index;
                sortAsc = true;
            }
            FileList.Columns[col_index].ImageIndex = (sortAsc ? ascIconIndex : descIconIndex);
            // A fresh plugin instance acts as the IComparer; the cast fails if the plugin type
            // does not implement it.
            IFileParsingFilter cs = (IFileParsingFilter)Activator.CreateInstance(filterPluginType);
            cs.SortColumnIndex = index;
            cs.SortAscending = sortAsc;
            FileList.ListViewItemSorter = (System.Collections.IComparer)cs;
        }

        /// <summary>
        /// Central navigation entry. A null or empty path shows the drive and special-folder view;
        /// otherwise the directory is read if it exists. Returns false when the directory is
        /// missing or reading failed, and callers such as DirectoryBox_SelectedIndexChanged use
        /// that to fall back.
        /// </summary>
        protected bool selectDirectory(string path)
        {
            bool ret = true;
            PreviewBox.Text = "";
            isReadingFolder = true;
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    selectMyComputer();
                }
                catch (Exception exception)
                {
                    // Balances a BeginUpdate that may have run before the exception, so the list
                    // view does not stay frozen.
                    FileList.EndUpdate();
                    gui.showErrorMessage("Ошибка выбора корневого каталога", exception);
                    // After an error the list falls back to the application folder so it is never
                    // left half-filled.
                    selectDirectory1(Application.StartupPath);
                    isReadingFolder = false;
                    return false;
                }
                isReadingFolder = false;
                return true;
            }

            try
            {
                if (System.IO.Directory.Exists(path))
                {
                    selectDirectory1(path);
                }
                else
                {
                    gui.showWarningMessage("Каталог не существует - возможно, он удален или перемещен!");
                    RennefenLogger.info(path);
                    ret = false;
                }
            }
            catch (Exception exception)
            {
                FileList.EndUpdate();
                gui.showErrorMessage("Ошибка выбора каталога " + path, exception);
                selectDirectory1(Application.StartupPath);
                ret = false;
            }
            isReadingFolder = false;
            return ret;
        }

        /// <summary>
        /// Replaces the list with one item per drive plus special folders. Drive items are tagged
        /// with their root DirectoryInfo so OK opens them like any folder; special items come from
        /// fillSpecialFolders and the Documents and Desktop paths. It also clears currentChosenDir,
        /// so the next directory read does not push anything onto history.
        /// </summary>
        private void selectMyComputer()
        {
            FileList.Items.Clear();
            FileList.BeginUpdate();
            FastNavLinkLabel.Text = "";
            PreviewBox.Text = "";
            currentChosenDir = "";
            DirectoryBox.Text = "";
            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (DriveInfo d in drives)
                {
                    try
                    {
                        string name = d.Name;
                        bool driveEmpty = true;
                        // Drives whose names start with A or B are never queried for readiness, so
                        // they are always treated as empty and get no label or size.
                        if (!name.StartsWith("A") && !name.StartsWith("B"))
                            if (d.IsReady)
                            {
                                name += " " + d.VolumeLabel;
                                driveEmpty = false;
                            }
                        ListViewItem item = FileList.Items.Add(name);
                        if (d.DriveType == DriveType.Fixed) item.ImageIndex = hddIconIndex;
                        else if (d.DriveType == DriveType.CDRom) item.ImageIndex = cdIconIndex;
                        else if (d.DriveType == DriveType.Removable)
                        {
                            if (!driveEmpty) item.ImageIndex = usbIconIndex;
                            else item.ImageIndex = fddIconIndex;
                        }
                        item.SubItems.Add("");
                        item.Tag = d.RootDirectory;
                        item.StateImageIndex = -1;
                        // Empty or not-ready drives keep only the name and a blank date column.
                        if (driveEmpty) continue;
                        if (d.IsReady)
                            item.SubItems.Add(TextUtils.verboseFileSize(d.TotalSize));
                        while (item.SubItems.Count < FileList.Columns.Count) item.SubItems.Add("");
                    }
                    catch (Exception e)
                    {
                        gui.showErrorMessage(d.Name + " " + e.Message);
                    }
                }

                fillSpecialFolders();
                addSpecialFolderItem(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Мои документы", CustomColorPalette.MainForeColor, "folder_documents.png");
                addSpecialFolderItem(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Рабочий стол", CustomColorPalette.MainForeColor, "chardevice.png");
            }
            catch (Exception)
            {

            }
            FileList.EndUpdate();
            PreviewBox.Text = "";
        }

        /// <summary>
        /// Virtual so that derived dialogs can offer other shortcut folders. It adds a folder read
        /// from an ini file under the application's BONUS folder when present, a placeholder item
        /// that opens the per-taxpayer archive list, and a folder path read from a registry value;
        /// each part swallows its own errors.
        /// </summary>
        protected virtual void fillSpecialFolders()
        {
            try
            {
                string ognidir = Application.StartupPath + "\\BONUS";
                string f = ognidir + "\\Ogni\\main\\Main.ini";
                string dir = ognidir + "\\DOCSIMNS";
                if (File.Exists(f))
                {
                    Dictionary<string, string> dict = SimplePropertiesReader.readProperties(f);
                    string s;
                    // The GNIPath value, when present, replaces the default sub-folder and is
                    // combined with the "ogni" folder; Path.Combine keeps it unchanged if it is
                    // already absolute.
                    if (dict.TryGetValue("GNIPath", out s)) dir = s;
                    dir = Path.Combine(ognidir + "\\ogni", dir);
                }
                if (System.IO.Directory.Exists(dir))
                    addSpecialFolderItem(dir, "Каталог выгрузки ОГНИ", Color.Blue, "folder_favorites.png");
                // Not a real directory: the tag is the marker string that okBtn_Click recognises
                // to call fillNPMiniFolders.
                addSpecialFolderItem("#NP_MINI_DIRS", "Каталоги выгрузки Службы Налогоплательщика", Color.Blue, "folder_favorites.png", false);
            }
            catch { }

            try
            {
                RegistryKey k1 = Registry.CurrentUser.OpenSubKey(@"Software\RVCGNIVC\IDW\Options");
                if (k1 != null)
                {
                    string gd = k1.GetValue("setting_32").ToString();
                    if (!string.IsNullOrEmpty(gd))
                        if (System.IO.Directory.Exists(gd))
                            addSpecialFolderItem(gd, "Каталог выгрузки НПЮЛ", Color.Blue, "folder_favorites.png");
                }
            }
            catch { }
        }

        protected void addSpecialFolderItem(string path, string title)
        {
            addSpecialFolderItem(path, title, CustomColorPalette.MainForeColor, "folder_green.png");
        }

        /// <summary>
        /// isRealDirectory chooses whether the Tag is a DirectoryInfo, opened by OK like any
        /// folder, or the raw string, which okBtn_Click tests as a marker.
        /// </summary>
        protected void addSpecialFolderItem(string path, string title, Color itemColor, string iconName, bool isRealDirectory = true)
        {
            ListViewItem item = FileList.Items.Add(title);
            if (isRealDirectory) item.Tag = new DirectoryInfo(path); else item.Tag = path;
            item.ToolTipText = "Расположение: " + path;
            item.ImageIndex = gui.getSmallIconIndex(iconName);
            item.Font = boldFont;
            item.ForeColor = itemColor;
        }

        /// <summary>
        /// Reads one directory into the list: a parent item, sub-folders, shortcuts to folders,
        /// then files passing the mask, date filter and plugin. It pumps messages between steps so
        /// Cancel can set abortReading, and on completion updates the path links, back history,
        /// combo box text and currentChosenDir in that order.
        /// </summary>
        protected void selectDirectory1(string path)
        {
            this.progressBar.Visible = true;
            progressBar.ShowInTaskbar = true;
            progressBar.Value = 0;
            abortReading = false;
            FileList.ListViewItemSorter = null; // disable sorting on even this, in order to add files faster
            FileList.Items.Clear();
            FileList.BeginUpdate();
            DirectoryInfo dir = new DirectoryInfo(path);
            DirectoryInfo[] d1 = dir.GetDirectories();
            DirectoryInfo d2 = Directory.GetParent(path);
            // At a drive root the parent is null, so this item is titled as the computer view and
            // its null Tag makes OK show the drive list.
            ListViewItem item = FileList.Items.Add(d2 == null ? "[Мой компьютер]" : "..");
            item.ImageIndex = -1;
            item.Tag = d2;


            foreach (DirectoryInfo d in d1)
            {
                if (abortReading)
                {
                    break;
                }
                item = FileList.Items.Add(d.Name);
                item.Tag = d;
                ListViewItem.ListViewSubItem s = new ListViewItem.ListViewSubItem();
                s.Text = d.LastWriteTime.ToString("dd.MM.yyyy HH:mm:ss");
                s.Tag = d.LastWriteTime;
                item.SubItems.Add(s);
                while (item.SubItems.Count < FileList.Columns.Count) item.SubItems.Add("");
                item.ImageIndex = folderIconIndex;
                item.Font = boldFont;
                item.UseItemStyleForSubItems = false;
            }
            // Only shortcuts whose target is an existing directory are listed; others are skipped,
            // and unreadable ones are logged.
            foreach (FileInfo fi in dir.GetFiles("*.lnk"))
            {
                if (abortReading)
                {
                    break;
                }
                try
                {
                    // Resolves the .lnk through the Windows Script Host COM object to read its
                    // target and description.
                    WshShell shell = new WshShell();

                    IWshShortcut link = (IWshShortcut)shell.CreateShortcut(fi.FullName);
                    if (!Directory.Exists(link.TargetPath)) continue;
                    DirectoryInfo targetDir = new DirectoryInfo(link.TargetPath);
                    item = FileList.Items.Add(Path.GetFileNameWithoutExtension(fi.Name));
                    item.Tag = targetDir;
                    ListViewItem.ListViewSubItem s = new ListViewItem.ListViewSubItem();

                    item.ToolTipText = "Ярлык для папки " + targetDir.FullName;
                    if (!string.IsNullOrEmpty(link.Description)) item.ToolTipText += "\r\n" + link.Description;
                    s.Text = targetDir.LastWriteTime.ToString("dd.MM.yyyy HH:mm:ss");
                    s.Tag = targetDir.LastWriteTime;
                    item.SubItems.Add(s);
                    while (item.SubItems.Count < FileList.Columns.Count) item.SubItems.Add("");
                    item.ImageIndex = folderLinkIconIndex;
                    item.Font = boldFont;
                    item.UseItemStyleForSubItems = false;
                }
                catch (Exception ex)
                {
                    RennefenLogger.warn("Не удалось извлечь информацию из ярлыка " + fi.Name + ": " + ex.Message);
                }
            }

            Application.DoEvents();
            // Early exit on abort skips file parsing, sorting, path links and history, so
            // currentChosenDir keeps the previous folder.
            if (abortReading) //user cancelled
            {
                FileList.EndUpdate();
                this.progressBar.Visible = false;
                progressBar.ShowInTaskbar = false;
                return;
            }
            List<FileInfo> filesList = new List<FileInfo>();
            // Each mask part is queried separately and the date filter applied to each file, e.g.
            // "*.xml;*.txt" runs two GetFiles calls.
            string[] filterParts = filterMask.Split(new char[] { ';' });
            foreach (string filt in filterParts)
            {
                FileInfo[] files = dir.GetFiles(filt);
                foreach (FileInfo fi in files)
                {
                    if (shallowFilter(fi)) filesList.Add(fi);
                }
            }
            int progressTotal = filesList.Count;
            int progressCounter = 0;
            foreach (FileInfo fi in filesList)
            {
                progressCounter++;
                // Each file gets its own plugin instance because the instance keeps that file's
                // parse results and becomes the item's Tag.
                IFileParsingFilter plugin = (IFileParsingFilter)Activator.CreateInstance(filterPluginType);
                plugin.strikeoutAlreadyImported = markAlreadyImported.Checked;
                try
                {
                    // A false result hides the file; an exception instead keeps it and puts the
                    // message into the description header, which later becomes the tooltip.
                    if (!plugin.parse(fi.FullName)) continue;
                }
                catch (Exception ex)
                {
                    plugin.getHeaders().Remove("Описание");
                    plugin.getHeaders().Add("Описание", ex.Message);
                }
                try
                {
                    if (!plugin.isContentSuitable()) continue;
                }
                catch (Exception ex)
                {
                    plugin.getHeaders().Remove("Описание");
                    plugin.getHeaders().Add("Описание", ex.Message);
                }
                item = FileList.Items.Add(fi.Name);
                item.Tag = plugin;
                ListViewItem.ListViewSubItem s = new ListViewItem.ListViewSubItem();
                s.Text = fi.LastWriteTime.ToString("dd.MM.yyyy HH:mm:ss");
                s.Tag = fi.LastWriteTime;
                item.SubItems.Add(s);
                s = new ListViewItem.ListViewSubItem();
                s.Text = TextUtils.verboseFileSize(fi.Length);
                s.Tag = fi.Length;
                item.SubItems.Add(s);
                item.UseItemStyleForSubItems = true;
                item.ForeColor = plugin.getItemForeColor();
                Font jfont = plugin.getItemFont();
                if (jfont != null) item.Font = jfont;
                Dictionary<string, string> h = plugin.getHeaders();
                // Columns from index 3 on are the plugin's extra columns, filled from the header
                // with the same name; a missing key throws and gives an empty cell.
                for (int i = 3; i < FileList.Columns.Count; i++)
                {
                    try
                    {
                        item.SubItems.Add(h[FileList.Columns[i].Text]);
                    }
                    catch (Exception)
                    {
                        item.SubItems.Add("");
                    }
                }
                try
                {
                    item.ToolTipText = h["Описание"];
                }
                catch (Exception)
                {
                }
                string iconName = plugin.getItemIconName();
                // The plugin's own icon wins; otherwise the icon is chosen by file name.
                item.ImageIndex = iconName == null ? gui.getTypeIconIndexForFilename(fi.Name) : gui.getSmallIconIndex(iconName);
                // E.g. the 3rd of 8 files gives 300 / 8 = 37 percent; the loop body only runs with
                // at least one file, so the total is never zero here.
                progressBar.Value = (100 * progressCounter) / progressTotal;
                Application.DoEvents();
                if (abortReading)
                {
                    break;
                }
            }
            // Re-applies the current marker text so highlighting survives navigation, then
            // restores the sort that was switched off during filling.
            highlighText(highlighterBox.Text);
            sort(sortColumnIndex, sortAsc);
            FileList.EndUpdate();
            fillParentPath(dir);
            // The folder being left is pushed onto history before currentChosenDir changes; an
            // empty value, as after the drive view, is not pushed.
            if (!string.IsNullOrEmpty(currentChosenDir))
            {
                history.Add(currentChosenDir);
                refreshHistoryTooltip();
            }
            backBtn.Enabled = history.Count > 0;
            DirectoryBox.Text = dir.FullName;
            currentChosenDir = dir.FullName;
            this.progressBar.Visible = false;
            progressBar.ShowInTaskbar = false;
            abortReading = true;
            // Selecting the first item raises ItemSelectionChanged, which updates the OK button
            // and preview.
            if (FileList.Items.Count > 0) FileList.Items[0].Selected = true;
        }

        /// <summary>
        /// Returns true when the file's last write time lies within the selected period. E.g. with
        /// index 0, a file written 40 days ago plus one month is still about ten days in the past,
        /// so it is dropped; one written 20 days ago plus one month lies in the future and is kept.
        /// </summary>
        private bool shallowFilter(FileInfo fi)
        {
            DateTime last_write = fi.LastWriteTime;
            switch (FilterByDateBox.SelectedIndex)
            {
                case 0: last_write = last_write.AddMonths(1); break;
                case 1: last_write = last_write.AddMonths(3); break;
                case 2: return true;
            }
            return last_write.CompareTo(DateTime.Now) >= 0;
        }

        /// <summary>
        /// Builds the clickable path above the list: each ancestor, from the root down, becomes a
        /// link whose LinkData is its full path, and the current folder's name is appended as plain
        /// text. E.g. for a folder two levels below a drive root, the root and the first folder are
        /// links and the last name is not.
        /// </summary>
        protected void fillParentPath(DirectoryInfo dir)
        {
            List<DirectoryInfo> dirlist = new List<DirectoryInfo>();
            string last = dir.Name;
            while (Directory.GetParent(dir.FullName) != null)
            {
                dir = Directory.GetParent(dir.FullName);
                dirlist.Add(dir);
            }
            dirlist.Reverse();
            FastNavLinkLabel.Links.Clear();
            FastNavLinkLabel.Text = "";
            foreach (DirectoryInfo d in dirlist)
            {
                // Records where the ancestor's name starts in the label text so the link covers
                // just that name, not the separator after it.
                int start = FastNavLinkLabel.Text.Length;
                FastNavLinkLabel.Text += d.Name + Path.DirectorySeparatorChar;
                LinkLabel.Link l1 = new LinkLabel.Link(start, d.Name.Length, d.FullName);
                l1.Description = "Каталог " + d.Name;
                FastNavLinkLabel.Links.Add(l1);
            }
            FastNavLinkLabel.Text += last;
        }

        private void DirectoryBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            selectDirectory(DirectoryBox.Text);
        }

        /// <summary>
        /// Lets the user pick a folder with the system dialog; a read already in progress is told
        /// to stop before the new one starts.
        /// </summary>
        private void SelectDirBtn_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fb = new FolderBrowserDialog())
            {
                fb.SelectedPath = currentChosenDir;
                fb.ShowNewFolderButton = false;
                if (fb.ShowDialog() != DialogResult.OK) return;
                if (isReadingFolder)
                {
                    abortReading = true;
                }
                selectDirectory(fb.SelectedPath);
            }
        }

        /// <summary>
        /// In multi-select mode any checked valid file closes the dialog at once. Otherwise a
        /// single selected item is routed by its Tag: a folder opens, the marker string lists
        /// archive folders, a null Tag, as on the root's parent item, shows drives, and any other
        /// selection accepts the dialog.
        /// </summary>
        private void okBtn_Click(object sender, EventArgs e)
        {
            if (IsMultiSelect)
            {
                if (isAnyFileChosen(false))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
            }
            if (FileList.SelectedItems.Count == 0) return;
            if (FileList.SelectedItems.Count == 1 && FileList.SelectedItems[0].Tag is DirectoryInfo)
            {
                selectDirectory((FileList.SelectedItems[0].Tag as DirectoryInfo).FullName);
            }
            else if (FileList.SelectedItems.Count == 1 && FileList.SelectedItems[0].Tag == (object)"#NP_MINI_DIRS")
            {
                fillNPMiniFolders();
            }
            else if (FileList.SelectedItems.Count == 1 && FileList.SelectedItems[0].Tag == null)
            {
                selectDirectory(null);
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Lists the existing archive folders for the organization and its representative abonents.
        /// E.g. code "123", KPP "456" and Id 7 give NP\dekl\BASE123456_7\ARHIV under the
        /// application folder; representative abonents are shown in blue.
        /// </summary>
        private void fillNPMiniFolders()
        {
            FileList.Items.Clear();
            List<NPInfo> nps = GetNPList(false);
            string p = Application.StartupPath + "\\NP\\dekl\\";
            foreach (NPInfo npi in nps)
            {
                string temp = p + "BASE" + npi.np.code + npi.kpp + "_" + npi.np.Id + "\\ARHIV";
                if (!System.IO.Directory.Exists(temp)) continue;
                addSpecialFolderItem(temp, npi.np.code + " " + npi.np.Name, npi.np.type == "ПредстЛицо" ? Color.Blue : Color.Black, "folder_documents.png");
            }
        }

        /// <summary>
        /// Double-click behaves exactly like OK, so it opens folders and accepts files.
        /// </summary>
        private void FileList_DoubleClick(object sender, EventArgs e)
        {
            okBtn_Click(okBtn, null);
        }

        /// <summary>
        /// While a folder is being read, the first Cancel only stops the read; a Cancel after that
        /// closes the dialog.
        /// </summary>
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            if (isReadingFolder)
            {
                abortReading = true;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }
        /// <summary>
        /// Also runs for deselection, so the OK button always reflects the current choice. Folders
        /// get a listing preview and files the plugin's text preview.
        /// </summary>
        private void FileList_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            bool b = isAnyFileChosen(false);
            okBtn.Enabled = b;
            if (e == null || !e.IsSelected)
            {
                PreviewBox.Text = "";
                return;
            }
            object tag = e.Item.Tag;
            if (tag == null) return;
            if (tag is DirectoryInfo)
            {
                previewFolderContent(tag as DirectoryInfo);
            }
            else if (tag is IFileParsingFilter)
            {
                previewFileContent(tag as IFileParsingFilter);
            }
        }

        /// <summary>
        /// Virtual so derived dialogs can render file previews differently; errors from the plugin
        /// are shown in the box instead of propagating.
        /// </summary>
        protected virtual void previewFileContent(IFileParsingFilter iFileParsingFilter)
        {
            previewLabel.Text = "Предпросмотр файла (первые 32кб)";
            PreviewBox.Clear();
            try
            {
                PreviewBox.Text = iFileParsingFilter.getFilePreview();
            }
            catch (Exception ex)
            {
                PreviewBox.Text = "Ошибка предпросмотра: " + ex.Message;
            }
        }

        /// <summary>
        /// The selection colour and font are set before appending, so the appended text takes them
        /// on.
        /// </summary>
        protected void addToPreviewBox(string s, Color color, Font font)
        {
            PreviewBox.SelectionColor = color;
            if (font != null) PreviewBox.SelectionFont = font; else PreviewBox.SelectionFont = PreviewBox.Font;
            PreviewBox.AppendText(s + "\r\n");
        }

        /// <summary>
        /// Shows a folder's sub-folders and the files that the current mask and date filter would
        /// list, without running the plugin. The temporary fonts are disposed at the end, also
        /// after a caught error.
        /// </summary>
        protected virtual void previewFolderContent(DirectoryInfo directoryInfo)
        {
            Font boldFont = new Font(PreviewBox.Font, FontStyle.Bold);
            Font boldFont2 = new Font(PreviewBox.Font.Name, PreviewBox.Font.Size + 1.0F, FontStyle.Bold);
            PreviewBox.Clear();
            if (!Directory.Exists(directoryInfo.FullName))
            {
                previewLabel.Text = "Папка " + directoryInfo.Name + " отсутствует (удалена или перемещена - обновите каталог!)";
                return;
            }
            previewLabel.Text = "Содержимое папки " + directoryInfo.Name;
            try
            {
                DirectoryInfo[] dirs = directoryInfo.GetDirectories();

                if (dirs.Length > 0) addToPreviewBox("Вложенные папки:", Color.Blue, boldFont);
                foreach (DirectoryInfo d in dirs)
                {
                    addToPreviewBox(d.Name, CustomColorPalette.MainForeColor, boldFont);
                }
                List<FileInfo> filesList = new List<FileInfo>();
                string[] filterParts = filterMask.Split(new char[] { ';' });
                foreach (string filt in filterParts)
                {
                    FileInfo[] files = directoryInfo.GetFiles(filt);
                    foreach (FileInfo fi in files)
                    {
                        if (shallowFilter(fi)) filesList.Add(fi);
                    }
                }

                if (filesList.Count > 0) addToPreviewBox("Файлы, подходящие по маске:", Color.Blue, boldFont2);
                foreach (FileInfo f in filesList)
                {

                    addToPreviewBox(f.Name, CustomColorPalette.MainForeColor, null);
                }
            }
            catch (Exception ex)
            {
                PreviewBox.Text = "Ошибка: " + ex.Message;
            }
            boldFont.Dispose();
            boldFont2.Dispose();
        }

        /// <summary>
        /// Each link carries the full path of its ancestor folder as LinkData.
        /// </summary>
        private void FastNavLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            selectDirectory(e.Link.LinkData as string);
        }

        /// <summary>
        /// Lists history newest first in the Back button's tooltip.
        /// </summary>
        protected void refreshHistoryTooltip()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = history.Count - 1; i >= 0; i--)
            {
                sb.AppendLine(history[i]);
            }
            toolTip1.SetToolTip(backBtn, sb.ToString());
        }

        /// <summary>
        /// Pops the last visited folder and opens it. Opening pushes the folder being left onto
        /// history, so the second removal drops that entry again and repeated Back presses keep
        /// walking backwards.
        /// </summary>
        private void backBtn_Click(object sender, EventArgs e)
        {
            if (history.Count > 0)
            {
                string s = history[history.Count - 1];
                history.RemoveAt(history.Count - 1);
                if (!string.IsNullOrEmpty(s) && Directory.Exists(s))
                {
                    selectDirectory(s);
                }
                if (history.Count > 0) history.RemoveAt(history.Count - 1);
            }
            backBtn.Enabled = history.Count > 0;
            refreshHistoryTooltip();
        }

        /// <summary>
        /// Goes straight to the drive view without selectDirectory, so isReadingFolder is not set
        /// here.
        /// </summary>
        private void homeBtn_Click(object sender, EventArgs e)
        {
            selectMyComputer();
        }

        private void textBox1_KeyUp(object sender, KeyEventArgs e)
        {
            FileList.BeginUpdate();
            try
            {
                highlighText(highlighterBox.Text);
            }
            catch (Exception)
            {
            }
            FileList.EndUpdate();
        }

        /// <summary>
        /// Marks items whose text or any sub-item contains the fragment, ignoring case, by swapping
        /// their icon to the flag; non-matching items get the generic file icon. Folders, folder
        /// shortcuts and items without an icon are never marked. An empty fragment clears the
        /// marks; a non-empty one with no match turns the text box red.
        /// </summary>
        private void highlighText(string fragment)
        {
            bool somethingFound = false;
            fragment = fragment.ToLower();
            foreach (ListViewItem item in FileList.Items)
            {
                if (fragment.Length == 0)
                {
                    if (item.ImageIndex == highlightIconIndex) item.ImageIndex = fileIconIndex;
                    continue;
                }
                if (item.ImageIndex == folderIconIndex || item.ImageIndex == folderLinkIconIndex || item.ImageIndex < 0)
                {
                    continue;
                }
                string i = item.Text + "\r\n";
                foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
                {
                    i += sub.Text + "\r\n";
                }
                i = i.ToLower();
                if (i.Contains(fragment))
                {
                    item.ImageIndex = highlightIconIndex;
                    somethingFound = true;
                }
                else
                {
                    item.ImageIndex = fileIconIndex;
                }
            }
            if (somethingFound || fragment.Length == 0) highlighterBox.BackColor = Color.White; else highlighterBox.BackColor = Color.Red;
        }

        /// <summary>
        /// Delegates to sort with no direction, so clicking a header toggles or starts ascending.
        /// </summary>
        private void FileList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            sort(e.Column, null);
        }

        /// <summary>
        /// Wired to SelectionChangeCommitted, so it runs only when the user picks a recent folder.
        /// A folder that no longer exists is dropped from the selection and the drive view is
        /// shown.
        /// </summary>
        private void DirectoryBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DirectoryBox.SelectedIndex < 0) return;
            if (!selectDirectory(DirectoryBox.SelectedItem.ToString()))
            {
                DirectoryBox.SelectedIndex = -1;
                selectMyComputer();
            }
        }

        /// <summary>
        /// Ctrl+A in multi-select mode checks all file items and unchecks everything else.
        /// </summary>
        private void FileList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.A && IsMultiSelect)
            {
                FileList.BeginUpdate();
                foreach (ListViewItem item in FileList.Items) item.Checked = item.Tag is IFileParsingFilter;
                FileList.EndUpdate();
            }
        }

        /// <summary>
        /// Selects exactly the items highlighter marked with the flag icon.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            FileList.BeginUpdate();
            foreach (ListViewItem item in FileList.Items)
            {
                item.Selected = item.ImageIndex == highlightIconIndex;
            }
            FileList.EndUpdate();
        }

        /// <summary>
        /// Returns the organization first, with its KPP and tax authority code, then, when
        /// requested, one entry per presentation route read from the organization's extra XML, and,
        /// when its representative mode property is "true", every active representative abonent
        /// ordered by name.
        /// </summary>
        public static List<NPInfo> GetNPList(bool withKPPRoutes = true)
        {
            List<NPInfo> nps = new List<NPInfo>();
            CourierAbonent a = CourierEngine.Instance.LocalOrganization;
            nps.Add(new NPInfo() { np = a, kpp = a.getExtProperty("КПП"), taxcode = a.getExtProperty("КодНО") });
            if (withKPPRoutes)
            {
                XmlDocument doc = a.getExtInfoXml();
                XmlNodeList rout = doc.GetElementsByTagName("МаршрутыПредставления");
                if (rout.Count > 0 && rout[0].ChildNodes.Count > 0)
                {
                    foreach (XmlNode node in rout[0].ChildNodes)
                    {
                        try
                        {
                            // Each route node is read positionally: the first child is the tax
                            // authority code and the second the KPP.
                            string tax_code = node.ChildNodes[0].InnerText;
                            string kpp = node.ChildNodes[1].InnerText;
                            nps.Add(new NPInfo() { np = a, kpp = kpp, taxcode = tax_code });
                        }
                        catch { } //if file is of unexpected format it will be skipped silently
                    }
                }
            }
            if (a.getExtProperty("РежимУП").Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                List<CourierAbonent> l = AGenericDBRecord.getAll<CourierAbonent>(
                    "ABN_TYPE='ПредстЛицо' AND ABN_DELETED=0 AND ABN_BLOCKED=0", "ABN_NAME");
                foreach (CourierAbonent b in l)
                {
                    nps.Add(new NPInfo() { np = b, kpp = b.getExtProperty("КПП"), taxcode = b.getExtProperty("КодНО") });
                }
            }
            return nps;
        }

        /// <summary>
        /// Reading starts only once the form is shown, so the dialog is visible with its progress
        /// bar during the first listing.
        /// </summary>
        private void ExtChooseFileDlg_Shown(object sender, EventArgs e)
        {
            if (Directory.Exists(lastChosenDir))
            {
                selectDirectory(lastChosenDir);
            }
            else
            {
                selectDirectory(Application.StartupPath);
            }
        }

        /// <summary>
        /// Also wired to the strike-out check box, so either option re-reads the current folder.
        /// isInitialized blocks the programmatic changes made before init; an empty combo text
        /// shows the drive view.
        /// </summary>
        private void FilterByDateBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isInitialized) return;
            selectDirectory(DirectoryBox.Text);
            filterByDateSelectedIndex = FilterByDateBox.SelectedIndex;
        }

        /// <summary>
        /// Hiding the preview collapses the right-hand panel, giving the list the full width.
        /// </summary>
        private void showPreviewBox_CheckedChanged(object sender, EventArgs e)
        {
            splitContainer1.Panel2Collapsed = !showPreviewBox.Checked;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            engine.performAction("HELP ONLINE " + filterPlugin.getOnlineHelpPage());
        }

        private void MyDocsBtn_Click(object sender, EventArgs e)
        {
            selectDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }

        private void DesktopBtn_Click(object sender, EventArgs e)
        {
            selectDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        /// <summary>
        /// Vetoes checking anything that is not a parsed file, such as folders, drives and the
        /// parent item.
        /// </summary>
        private void FileList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ListViewItem lvi = FileList.Items[e.Index];
            if (lvi.Tag is IFileParsingFilter) //double check
            {
                return;
            }
            e.NewValue = CheckState.Unchecked;
        }

        private void FileList_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Rechecks the choice on every check change so the OK button enables as soon as a
            // valid file is checked.
            bool b = isAnyFileChosen(false);
            okBtn.Enabled = b;
        }

        /// <summary>
        /// Turns grayed file items into checked ones and unchecks all non-file items.
        /// </summary>
        private void fixCheckStates()
        {
            foreach (ListViewItem i in FileList.Items)
            {
                if (i.Tag is IFileParsingFilter)
                {
                    if (i.StateImageIndex == grayedIconIndex)
                    {
                        i.Checked = true;
                        i.StateImageIndex = checkedIconIndex;
                    }
                }
                else
                {
                    i.Checked = false;
                }
            }
        }

        private bool isItemGrayed(ListViewItem item)
        {
            return !(item.Tag is IFileParsingFilter);
        }

        /// <summary>
        /// Opens the export folder named in the CU\settings.xml file for the organization type,
        /// falling back to CU\result_xml when the type is unmapped or the element is missing.
        /// Nothing happens without the settings file.
        /// </summary>
        private void CUBtn_Click(object sender, EventArgs e)
        {
            var doc = new XmlDocument();
            // With no resolver, loading the XML does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            string settingsPath = Application.StartupPath + "\\CU\\settings.xml";
            if (!File.Exists(settingsPath)) return;
            doc.Load(settingsPath);
            string dir = "";
            string pathPropName = "";
            string orgType = engine.LocalOrganization.type;
            if (orgType == "НП") pathPropName = "pathFns";
            else if (orgType == "Страхователь") pathPropName = "pathPfr";
            else if (orgType == "Респондент") pathPropName = "pathRS";
            else if (orgType == "КлиентФСС") pathPropName = "pathFss";

            if (!string.IsNullOrEmpty(pathPropName))
            {
                try
                {
                    // Only the first element with that name is read; a missing element throws and
                    // is ignored, leaving dir empty.
                    dir = doc.GetElementsByTagName(pathPropName)[0].InnerText;
                }
                catch { }
            }

            if (dir == "") dir = Application.StartupPath + "\\CU\\result_xml";
            if (!Directory.Exists(dir))
            {
                gui.showWarningMessage("Каталог " + dir + " не существует!");
            }
            else selectDirectory(dir);
        }
    }
}
