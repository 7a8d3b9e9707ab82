/*
 * Shows abonents one type at a time: each tab stands for one ABN_TYPE reference key, and the list
 * shows the database rows of that type. OnLoad fills the static contragentTypes, loadTabs builds
 * the tabs from it, and loadItems turns the selected tab's Tag into an SQL filter, reads rows
 * through getAllAbonents and hands them to the static fillAbnListView. fillAbnListView builds the
 * columns from the type's AbnTypeReference and formats the extra fields. The toolbar handlers
 * create, edit, soft-delete, restore and clone records, and each one reloads the list afterwards.
 * Static state is shared by every instance: the comparer, lastSelectedAbnId and the caches for
 * icons and reference entries.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;
using CourierNETLib.Utils;

namespace Courier.NET
{
    /// <summary>
    /// Отображает список абонентов.
    /// </summary>
    public partial class AbonentsForm : Form
    {
        /// <summary>
        /// A single comparer serves every form and every caller of fillAbnListView. Its sort column
        /// stays set across calls and instances.
        /// </summary>
        public static GUI.DefaultListItemComparer SimpleListViewComparer = new GUI.DefaultListItemComparer();
        /// <summary>
        /// Static and rewritten on every OnLoad, so it holds the types of the form opened last. It
        /// holds the local organization's own type plus its related contragent types. loadTabs and
        /// the create dialog rely on it.
        /// </summary>
        private static List<string> contragentTypes;
		
		/// <summary>
		/// Deleted rows are painted in this colour, and refreshButtons finds deleted rows by
		/// comparing ForeColor with it. Changing how deleted rows are painted therefore changes
		/// which buttons get enabled.
		/// </summary>
		private static Color deletedColor = Color.Red;

        /// <summary>
        /// Идентификатор последнего выделенного абонента.
        /// </summary>
        private static int lastSelectedAbnId = CourierEngine.Instance.LocalOrganization.Id;
        /// <summary>
        /// Кэш иконок для категорий абонентов.
        /// </summary>
        private static Dictionary<string, int> abnCategoryImages = new Dictionary<string, int>();

        /// <summary>
        /// Загрузка значков для типов абонентов из справочника.
        /// </summary>
        /// <param name="abnType">Тип абонента.</param>
        /// <returns></returns>
        private static int getAbnImageIndex(string abnType)
        {
            // Each abonent type is looked up in the reference once. A type with no ABN_TYPE entry
            // returns -1 and is not cached, so it is queried again for every row of that type.
            if (abnCategoryImages.ContainsKey(abnType)) return abnCategoryImages[abnType];
            else
            {
                CourierRefEntry entry = CourierEngine.Instance.Reference.get(abnType, "ABN_TYPE");
                if (entry!=null)
                {
                    string category = entry.getColumnValue("Категория");
                    // The icon key comes from the entry's category column; for example, category
                    // "X" gives the key "AbnCategory_X".
                    int image = CourierGUI.Instance.getSmallIconIndex("AbnCategory_" + category);
                    abnCategoryImages.Add(abnType, image);
                    return image;
                }
                else return -1;
            }
        }

        public CourierEngine Engine
        {
            get
            {
                return CourierEngine.Instance;
            }
        }

        /// <summary>
        /// Создаёт новый экземпляр <see cref="AbonentsForm"/>.
        /// </summary>
        public AbonentsForm()
		{
            // While plugins are loading the constructor returns before InitializeComponent, so in
            // that case the instance gets no controls.
            if (GenericPluginsManager.pluginsLoadingInProgress) return;

			InitializeComponent();
            // In GNIVC mode the tooltip is the same text without the example that follows the
            // dash.
            if (CourierEngine.GNIVCMode)
            {
                AllTypesBtn.ToolTipText = "Вывести абонентов тех типов, которые непосредственно не относятся к текущей учетной записи";
            }
            // For this organization type the all-types toggle is hidden and disabled, so tabs stay
            // limited to contragentTypes.
            if (CourierEngine.Instance.LocalOrganization.type == "Нотариат")
                AllTypesBtn.Visible = AllTypesBtn.Enabled = false;


            // In developer mode the list gets the context menu that shows raw DB fields and the
            // ExtInfoXml block.
            if (GenericArmEngine.devMode)
                this.abonentsListView.ContextMenuStrip = devModeMenuStrip;
        }

        /// <summary>
        /// The user's rights are read again on every access, not cached.
        /// </summary>
        private bool IsAdmin
        {
            get
            {
                return Engine.User.isAdmin();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            GenericArmGUI.setListViewColors(abonentsListView);
            // Creating, deleting and cloning are for admins only. loadItems and refreshButtons
            // recompute the delete and clone states from the selection afterwards.
            createAbonentButton.Enabled = IsAdmin;
            deleteAbonentButton.Enabled = IsAdmin;
            cloneBtn.Enabled = Engine.User.isAdmin();

            // The local organization's own type is added so its tab is always shown. Tab order
            // still comes from the reference order in loadTabs, not from the order of this list.
            contragentTypes = Engine.LocalOrganization.getRelatedContragentTypes();
            contragentTypes.Insert(0, Engine.LocalOrganization.type);

            // Order matters: loadItems reads AbnTypeTabs.SelectedTab, so the tabs must exist
            // first, and loadTabs needs contragentTypes.
            loadIcons();
            loadTabs();
            loadItems();
            // The shared comparer starts ascending on the name column. fillAbnListView has already
            // sorted with whatever settings the comparer had before this.
            AbonentsForm.SimpleListViewComparer.SortAscending = true;
            AbonentsForm.SimpleListViewComparer.SortColumnIndex = 0;
            abonentsListView.ListViewItemSorter = AbonentsForm.SimpleListViewComparer;
            GenericArmGUI.setFormIconAsMainform(this);
            CustomColorPalette.fixColorPalette(this);
        }

        /// <summary>
        /// Each ABN_TYPE reference entry becomes a tab captioned with its Value and tagged with its
        /// Key. Unless all types are requested, keys missing from contragentTypes are skipped.
        /// </summary>
        private void loadTabs()
        {
            AbnTypeTabs.TabPages.Clear();
            List<CourierRefEntry> all = CourierEngine.Instance.Reference.getAllEntries("ABN_TYPE");
            foreach(CourierRefEntry e in all)
            {
                if(!AllTypesBtn.Checked && !contragentTypes.Contains(e.Key))
                    continue;
                AbnTypeTabs.TabPages.Add(new TabPage(e.Value) { Tag = e.Key }); // Mono выбирает первую вкладку уже при добавлении
            }
        }

        /// <summary>
        /// Загружает иконки для кнопок.
        /// </summary>
        protected void loadIcons()
        {
            // These replace the designer's resource images with 32-pixel icons from the shared
            // cache. Both filter toggles use the same icon.
            this.createAbonentButton.Image = (Image)GenericArmGUI.iconsCache.getIcon("add_user.png", 32);
            this.editAbonentButton.Image = (Image)GenericArmGUI.iconsCache.getIcon("edit.png", 32);
            this.deleteAbonentButton.Image = (Image)GenericArmGUI.iconsCache.getIcon("editdelete.png", 32);
            this.undeleteAbonentButton.Image = (Image)GenericArmGUI.iconsCache.getIcon("undo.png", 32);
            exclDeletedBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("filter.png", 32);
            AllTypesBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("filter.png", 32);
            cloneBtn.Image = (Image)GenericArmGUI.iconsCache.getIcon("add_group.png", 32);
            reportBtn.Image = GenericArmGUI.iconsCache.getIcon("filesave.png", 32);
            this.toolStrip1.BackgroundImage = GenericArmGUI.ToolbarGradientImage;
            // These image lists must be set before fillAbnListView assigns ImageIndex and
            // StateImageIndex.
            this.abonentsListView.SmallImageList = CourierGUI.Instance.getSmallIconImageList();
            this.abonentsListView.StateImageList = CourierGUI.Instance.getStateIconImageList();
        }

        /// <summary>
        /// Загружает список абонентов.
        /// </summary>
        protected void loadItems()
        {
            // Edit and delete stay disabled until a row is selected again. refreshButtons
            // re-enables delete, restore and clone, and ItemSelectionChanged re-enables edit.
            this.deleteAbonentButton.Enabled = false;
            this.editAbonentButton.Enabled = false;

            string filter = "";
            // With no tab there is nothing to filter by, so the list is left as it was and the
            // buttons stay disabled.
            if (AbnTypeTabs.SelectedTab == null) return;
            // The key is put into the SQL text with apostrophes turned into spaces; for example,
            // key a'b gives ABN_TYPE='a b'.
            filter = "ABN_TYPE='" + (AbnTypeTabs.SelectedTab.Tag.ToString()).Replace("'", " ") + "'";

            // A checked exclDeletedBtn means "including inactive", so the flag is inverted:
            // unchecked means deleted rows are excluded.
            List<CourierAbonent> list = getAllAbonents(filter, !exclDeletedBtn.Checked);
            fillAbnListView(abonentsListView, list, AbnTypeTabs.SelectedTab.Tag.ToString(), true);
            refreshButtons(abonentsListView);
        }

        /// <summary>
        /// Keyed by reference name plus "_" plus key. Null results are stored too, so a missing key
        /// is not queried again. Nothing here clears this cache.
        /// </summary>
        private static readonly Dictionary<string, CourierRefEntry> refCache = new Dictionary<string, CourierRefEntry>();
        /// <summary>
        /// Only the start of the value has to look like dd.dd.dddd; the text after it is not
        /// checked here.
        /// </summary>
        private static readonly Regex dateMatch = new Regex(@"^\d{2}\.\d{2}\.\d{4}", RegexOptions.Compiled);


        /// <summary>
        /// Заполняет Listview перечнем абонентов.
        /// </summary>
        /// <param name="abonentsListView"></param>
        /// <param name="abns"></param>
        public static void fillAbnListView(ListView abonentsListView, List<CourierAbonent> abns, string abnType, bool useStateImages = true)
        {
            // The sorter is removed while rows are added, so the list does not re-sort on each
            // insert. It is put back at the end.
            abonentsListView.Items.Clear();
            abonentsListView.ListViewItemSorter = null;

            try
            {
                // Columns are rebuilt on every call in this order: name, code, one column per
                // configured extra column, identifier. The subitems added below must follow the
                // same order.
                abonentsListView.Columns.Clear();
                abonentsListView.Columns.Add(new System.Windows.Forms.ColumnHeader()
                {
                    Text = "Наименование",
                    Width = 200,
                    TextAlign = HorizontalAlignment.Left
                });
                abonentsListView.Columns.Add("Код", 100, HorizontalAlignment.Center);

                // Gives the type's header for the code column and its extra columns. An empty
                // codeFieldName keeps the header "Код".
                AbnTypeReference conf = new AbnTypeReference(abnType);
                if (!string.IsNullOrEmpty(conf.codeFieldName))
                    abonentsListView.Columns[1].Text = conf.codeFieldName;

                foreach (AbnTypeReference.AbnExtraCol col in conf.extraColumns)
                {
                    abonentsListView.Columns.Add(col.colName, 100, HorizontalAlignment.Center);
                }

                abonentsListView.Columns.Add("Идентификатор", 150, HorizontalAlignment.Center);

                // EndUpdate sits after the outer catch, so it runs whether or not filling failed.
                abonentsListView.BeginUpdate();
                foreach (CourierAbonent abonent in abns)
                {
                    try
                    {
                        ListViewItem item;
                        item = new ListViewItem(abonent.Name);
                        abonentsListView.Items.Add(item);

                        item.SubItems.Add(abonent.code);

                        foreach (AbnTypeReference.AbnExtraCol col in conf.extraColumns)
                        {
                            // Each extra column's display text comes from formatExtProperty.
                            // addSubItemEx also stores a parsed date in the subitem Tag when the
                            // text is a date.
                            addSubItemEx(item, formatExtProperty(abonent, col.colXPath));
                        }

                        item.SubItems.Add(abonent.subjectIdentifier);

                        // Tag keeps the abonent object, which getSelectedAbonent and
                        // refreshButtons read back.
                        if (abonent.isDeleted) item.ForeColor = AbonentsForm.deletedColor;
                        item.Tag = abonent;

                        // Deleted is checked after blocked, so a row that is both shows the stop
                        // icon.
                        if (useStateImages)
                        {
                            if (abonent.isBlocked)
                                item.StateImageIndex = CourierGUI.Instance.getStateIconIndex("blocked.png");
                            if (abonent.isDeleted)
                                item.StateImageIndex = CourierGUI.Instance.getStateIconIndex("stop.png");
                        }
                        item.ImageIndex = getAbnImageIndex(abonent.type);
                        // Reselects the abonent that was last edited, created or chosen, including
                        // after a reload.
                        if (abonent.Id == lastSelectedAbnId)
                            item.Selected = true;
                    }
                    catch (Exception ex)
                    {
                        // One bad row asks the user whether to continue. Answering no stops the
                        // loop and leaves the rows added so far.
                        if (!CourierGUI.Instance.showErrorDlgYesNo("Ошибка добавления абонента в список: " + abonent.type + " " + abonent.code + " " + abonent.Name + ": " + ex.Message + "\r\nПродолжить заполнение списка?"))
                        {
                            break;
                        }
                    }
                }

                // If the remembered abonent is not in the list, the first row is selected;
                // otherwise the list scrolls so that row is on top.
                if (abonentsListView.Items.Count > 0)
                {
                    if (abonentsListView.SelectedIndices.Count == 0)
                    {
                        abonentsListView.Items[0].Selected = true;
                    }
                    else
                        abonentsListView.TopItem = abonentsListView.SelectedItems[0];
                }
            }
            catch (Exception ex)
            {
                CourierGUI.Instance.showErrorMessage("Ошибка заполнения списка абонентов!", ex);
            }
            abonentsListView.EndUpdate();
	        // Sorting uses whatever column and direction the shared comparer holds at this point.
	        abonentsListView.ListViewItemSorter = AbonentsForm.SimpleListViewComparer;
	        abonentsListView.Sort();
        }


        /// <summary>
        /// The text is always added as a subitem. When it starts with a date pattern, the whole
        /// value is parsed exactly as dd.MM.yyyy into Tag. A value with text after the date part
        /// matches the regex but fails ParseExact, so Tag stays null.
        /// </summary>
        private static void addSubItemEx(ListViewItem item, string value)
        {
            ListViewItem.ListViewSubItem subitem = item.SubItems.Add(value);
            CultureInfo ri = CultureInfo.GetCultureInfo("ru-ru");
            if (dateMatch.IsMatch(value))
            {
                try
                {
                    subitem.Tag = DateTime.ParseExact(value, "dd.MM.yyyy", ri);
                }
                catch { }
            }
        }

        /// <summary>
        /// Two formats are handled. "$REF refName col1;col2 extKey [default]" looks up the key
        /// stored in extKey in the reference and joins the listed columns. Any other spec is a list
        /// of extension-property paths separated by spaces, whose values are joined.
        /// </summary>
        private static string formatExtProperty(CourierAbonent abonent, string extraFieldXPath)
        {
            string value = "";
            if (!String.IsNullOrEmpty(extraFieldXPath))
            {

                string[] parsed = extraFieldXPath.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                // $REF NO_EXEC ФАМИЛИЯ_ИМЯ_ОТЧЕСТВО IpFio@@
                // $REF ABN_TYPE ABN_NAME OtherSubject@@ КонтрагЮР

                if (parsed.Length > 2 && parsed[0] == "$REF")
                {
                    // For "$REF NO_EXEC ФАМИЛИЯ_ИМЯ_ОТЧЕСТВО IpFio@@", refName is NO_EXEC, the
                    // single column is "ФАМИЛИЯ ИМЯ ОТЧЕСТВО" after the underscore swap below, the
                    // key is read from IpFio@@, and the default is "".
                    string refName = parsed[1];
                    string[] fields = parsed[2].Split(new char[] { ';' });
                    string refKey = abonent.getExtProperty(parsed[3]);
                    string defval = parsed.Length>4? parsed[4]:"";
                    // With no key on the abonent the optional fifth token is shown, or "" when it
                    // is absent.
                    if (String.IsNullOrEmpty(refKey))
                        return defval;

                    string cacheKey = refName + "_" + refKey;
                    CourierRefEntry entry;
                    if (refCache.ContainsKey(cacheKey))
                    {
                        entry = refCache[cacheKey];
                    }
                    else
                    {
                        entry = CourierEngine.Instance.Reference.get(refKey, refName);
                        refCache.Add(cacheKey, entry);
                    }

                    // When the reference has no such entry, the raw key is shown instead.
                    if (entry==null) return refKey;

                    // Underscores in column names stand for spaces, since spaces already separate
                    // the tokens.
                    foreach (string fldname in fields)
                        value += entry.getColumnValue(fldname.Replace('_', ' ')) + " ";

                }
                else 
                {
                    foreach (string xpath in parsed)
                        value += abonent.getExtProperty(xpath) + " ";
                }
                // TrimEnd with an empty array trims trailing white space, which removes the last
                // joining space.
                value = value.TrimEnd(new char[] { });
            }
            
            return value;
        }

        /// <summary>
        /// Возвращает список абонентов из базы.
        /// </summary>
        /// <param name="filter">Фильтр для выборки.</param>
        /// <returns></returns>
        protected List<CourierAbonent> getAllAbonents(string filter, bool excludeDeleted)
        {
            // The WHERE text is built from a "not deleted" clause and the filter, and rows are
            // ordered by ABN_NAME.
            CourierAbonent abonent = new CourierAbonent(this.Engine.getDBConnection());
            List<CourierAbonent> list = new List<CourierAbonent>();
            // " AND " is added only when both parts are present. Excluding deleted rows with
            // ABN_TYPE='НП' gives "ABN_DELETED=0 AND ABN_TYPE='НП'". Including them gives just
            // "ABN_TYPE='НП'".
            if (filter.Length > 0 & excludeDeleted) filter = " AND " + filter;
            using (DbDataReader reader = abonent.getAll((excludeDeleted ? "ABN_DELETED=0" : "") + filter, "ABN_NAME"))
            {
                while (reader.Read())
                {
                    // Each row gets its own record object, filled from the reader's current row.
                    CourierAbonent abn1 = new CourierAbonent(this.Engine.getDBConnection());
                    abn1.read(reader);
                    list.Add(abn1);
                }
            }

            return list;
        }

        /// <summary>
        /// Возвращает выбранного пользователем абонента.
        /// </summary>
        /// <returns>Выбранный абонент или null, если в списке абонентов ничего не выбрано.</returns>
        protected CourierAbonent getSelectedAbonent()
        {
            // MultiSelect is off, so the first selected item is the only one.
            foreach (ListViewItem item in this.abonentsListView.Items)
                if (item.Selected) return (item.Tag as CourierAbonent);
            return null;
        }

        /// <summary>
        /// Обрабатывает нажатие кнопки "Создать".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void createAbonentButton_Click(object sender, System.EventArgs e)
        {
            // In all-types mode the dialog gets null in place of the type list.
            using (CreateAbonentForm form = new CreateAbonentForm(AllTypesBtn.Checked?null: contragentTypes))
            {
                // The type of the current tab is preselected in the dialog.
                if (this.AbnTypeTabs.SelectedTab != null)
                {
                    if (this.AbnTypeTabs.SelectedTab.Tag != null)
                    {
                        string AbnType = this.AbnTypeTabs.SelectedTab.Tag.ToString();
                        form.setSelectedAbnType(AbnType);
                    }
                }
                form.Engine = Engine;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Remembering the new Id makes the reload select it. The type's edit plugin
                    // then opens so the remaining fields can be filled in.
                    lastSelectedAbnId = form.createdAbonent.Id;
                    var displayForm = Engine.PluginsManager.getAbonentEditFormPlugin(form.createdAbonent);

                    displayForm.init(Engine);
                    displayForm.edit(form.createdAbonent);
                }
            }
            // Reloads whether the dialog was accepted or cancelled.
            loadItems();
        }

        /// <summary>
        /// Обрабатывает нажатие кнопки "Изменить".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editAbonentButton_Click(object sender, System.EventArgs e)
        {
            // Remembers the Id so the reload after editing reselects this row.
            CourierAbonent abonent = this.getSelectedAbonent();
            lastSelectedAbnId = abonent.Id;
            editAbonent(abonent);
            
        }

        /// <summary>
        /// Отображает форму редактирования абонента.
        /// </summary>
        /// <param name="abonent"></param>
        protected void editAbonent(CourierAbonent abonent)
        {
            if (abonent != null)
            {
                // The edit form is chosen per abonent by the plugins manager. The record is
                // refreshed from the database before it opens.
                var displayForm = Engine.PluginsManager.getAbonentEditFormPlugin(abonent);
                displayForm.init(Engine);
                abonent.refresh();
                displayForm.edit(abonent);
                // After editing the local organization itself, the signing rights its certificate
                // needs are checked and the user is warned.
                if (abonent.Id == CourierEngine.Instance.LocalOrganization.Id)
                    Engine.warnAboutAbnCertRights(CourierAbonent.getRequiredSignRights(abonent));
                this.loadItems();
            }
        }

        /// <summary>
        /// Обрабатывает нажатие кнопки "Удалить".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteAbonentButton_Click(object sender, System.EventArgs e)
        {
            CourierAbonent abonent = this.getSelectedAbonent();
            if (abonent != null)
            {
                // Counts, per folder, the documents of this abonent that are unprocessed or
                // unviewed. They are listed in the warning before the confirmation question.
                Dictionary<GenericArmFolder, int> hot = CourierFoldersUtil.calcHotCountInfoForAbn(abonent);

                StringBuilder sb = new StringBuilder();
                if (hot.Count > 0)
                {
                    sb.AppendLine("У данного абонента имеются следующие необработанные или непросмотренные документы:");

                    foreach (GenericArmFolder f in hot.Keys)
                    {
                        sb.AppendLine(f.title + ": " + TextUtils.verboseDocNum(hot[f]));
                    }
                }


                // With no such documents the prefix is empty and only the question is shown.
                if (!CourierEngine.Instance.getGUI().showWarningDlg(sb.ToString() + "Удалить выбранную запись?"))
                    return;
                
                // The record is only marked deleted, recursively. After the reload it disappears,
                // or it shows in red when inactive rows are included.
                abonent.setDeletedRecursive (true);
                loadItems();
            }
        }

        private void undeleteAbonentButton_Click(object sender, EventArgs e)
        {
            // The user confirms before the selection is checked.
            if (!CourierEngine.Instance.getGUI().showWarningDlg("Восстановить выбранную запись?"))
                return;
            CourierAbonent abonent = this.getSelectedAbonent();
            if (abonent != null)
            {
                abonent.setDeletedRecursive(false);
                loadItems();
            }
        }

        private void abonentsListView_DoubleClick(object sender, EventArgs e)
        {
            CourierAbonent abonent = this.getSelectedAbonent();
            if (abonent == null) return;

            lastSelectedAbnId = abonent.Id;
            editAbonent(abonent);
        }

        /// <summary>
        /// Обрабатывает изменение выбора в списке абонентов.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void abonentsListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Edit follows the selection here. Delete is also set here, and refreshButtons then
            // limits it to admins.
            this.deleteAbonentButton.Enabled = e.IsSelected;
            this.editAbonentButton.Enabled = e.IsSelected;
        }

        private void AbnTypeTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.loadItems();
        }


        private void abonentsListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Only the sort column changes; the comparer's direction is left as it is.
            AbonentsForm.SimpleListViewComparer.SortColumnIndex = e.Column;
			this.abonentsListView.Sort();
		}

        private void exclDeletedBtn_CheckedChanged(object sender, EventArgs e)
        {
            this.loadItems();
        }

        private void exclDeletedBtn_Click(object sender, EventArgs e)
        {
            // Click toggles Checked by hand. The change raises CheckedChanged, which also reloads,
            // so one click reloads the list twice.
            exclDeletedBtn.Checked = !(sender as ToolStripButton).Checked;
            this.loadItems();
        }

        private void abonentsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            refreshButtons(sender);
        }

        /// <summary>
        /// All three buttons start disabled. The else belongs to the inner if, so for non-admins
        /// delete and restore stay disabled. A row counts as deleted only by its red ForeColor.
        /// </summary>
        void refreshButtons(object sender)
        {
            RennefenListView lv = sender as RennefenListView;
            cloneBtn.Enabled = false;
            deleteAbonentButton.Enabled = false;
            undeleteAbonentButton.Enabled = false;
            if (lv.SelectedItems == null || lv.SelectedItems.Count == 0) return;
            if (IsAdmin)
            if (lv.SelectedItems[0].ForeColor == deletedColor)
            {
                deleteAbonentButton.Enabled = false;
                undeleteAbonentButton.Enabled = true;
            }
            else
            {
                deleteAbonentButton.Enabled = true;
                undeleteAbonentButton.Enabled = false;
            }


            CourierAbonent abn = lv.SelectedItems[0].Tag as CourierAbonent;

            // Cloning needs exactly one selected row, admin rights and the type НП or ПредстЛицо.
            cloneBtn.Enabled = (lv.SelectedItems.Count == 1) && IsAdmin && (abn.type=="НП" || abn.type == "ПредстЛицо");
        }


        private void cloneBtn_Click(object sender, EventArgs e)
        {
            if (abonentsListView.SelectedItems.Count == 0) return;
            CourierAbonent abn = abonentsListView.SelectedItems[0].Tag as CourierAbonent;
            // The same type rule as refreshButtons is checked again, since the click may come
            // without a fresh refresh.
            if (abn.type != "НП" && abn.type != "ПредстЛицо") return;

            if (!Engine.getGUI().showWarningDlg("Клонирование Представляемого Лица нужно лишь в случаях филиалов " +
                "и обособленных подразделений, для ускорения заполнения данных, а также для использования доверенности при сдаче НБО обычным НП.\r\n" +
                "Вы уверены, что хотите создать еще одного абонента - Представляемое Лицо?"))
                return;

            // A yes answer keeps the extended XML, which holds the additional details and
            // power-of-attorney data. A no answer clears it.
            bool content = Engine.getGUI().showConfirmDlg("Клонировать доп. сведения организации и данные доверенности?" +
                "\r\n(Используйте это, если сведения максимально близки, например, доверенности имеют одинаковый срок действия, удостоверителей, и т.д.)");

            // A fresh copy is read by Id, so the selected object is not changed.
            CourierAbonent clone = AGenericDBRecord.get<CourierAbonent>("ABN_ID=@param1", abn.Id);

            // The clone always becomes ПредстЛицо and loses its subject identifier and email.
            // insert then adds it as a new row.
            clone.type = "ПредстЛицо";
            clone.subjectIdentifier = "";
            clone.email = "";
            if (!content)
                clone.extendedInfo = "";
            
            if (clone.insert() > 0)
            {
                Engine.getGUI().showMessage("Клон Доверенного Лица успешно создан!");
                editAbonent(clone);
            }
            else
            {
                Engine.getGUI().showErrorMessage("Не удалось клонировать доверенное лицо!");
            }
        }

        private void AllTypesBtn_Click(object sender, EventArgs e)
        {
            // Tabs are rebuilt because the set of allowed types changes, and then the items are
            // reloaded.
            AllTypesBtn.Checked = !(sender as ToolStripButton).Checked;
            loadTabs();
            loadItems();
        }

        private void SearchFwdLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The search starts after the selected row, or at row 0 when nothing is selected.
            int i1 = 0;
            if (abonentsListView.SelectedIndices.Count > 0)
                i1 = abonentsListView.SelectedIndices[0] + 1;
            SearchAbonent(i1, 1);
        }

        /// <summary>
        /// The match is case-insensitive on the item text joined with all its subitems. The search
        /// goes in one direction and stops at the list end without wrapping; with 10 items and row
        /// 9 selected, a forward search starts at 10 and finds nothing. Empty search text matches
        /// the first row checked.
        /// </summary>
        private void SearchAbonent(int i1, int step)
        {
            string search = SearchTextBox.Text.ToUpper();
            int n = abonentsListView.Items.Count;
            for (int i = i1; i >= 0 && i < n; i += step)
            {
                ListViewItem item = abonentsListView.Items[i];
                string tocheck = item.Text;
                foreach (object subit in item.SubItems)
                    tocheck += "\t" + subit;
                if (tocheck.ToUpper().Contains(search))
                {
                    // Selecting this row replaces the previous selection because MultiSelect is
                    // off.
                    item.Selected = true;
                    item.Focused = true;
                    item.EnsureVisible();
                    return;
                }
            }
            GenericArmGUI.getInstance().showMessage("Искомый фрагмент не найден!");
        }

        private void SearchBackLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            int i1 = 0;
            // With row 0 selected the start is -1, so the loop does not run and the "not found"
            // message appears.
            if (abonentsListView.SelectedIndices.Count > 0)
                i1 = abonentsListView.SelectedIndices[0]-1;
            SearchAbonent(i1, -1);
        }

        private void поляБДToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (abonentsListView.SelectedIndices.Count == 0) return;
            CourierAbonent abn = this.getSelectedAbonent();
            StringBuilder sb = new StringBuilder();
            // Developer view: every raw database field of the selected record, one "name=value"
            // per line.
            foreach (string k in abn.dbFields.Keys)
	        {
                sb.AppendLine(k + "=" + abn.dbFields[k]);
	        }
            MessageBox.Show(sb.ToString());
        }

        private void полеExtInfoXmlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (abonentsListView.SelectedIndices.Count == 0) return;
            CourierAbonent abn = this.getSelectedAbonent();
            string xml = abn.extendedInfo;
            if (string.IsNullOrEmpty(xml))
            {
                MessageBox.Show("Блок xml для абонента не заполнен");
            }
            else
            {
                // The XML goes to a fixed file in the temp folder, which is overwritten each time,
                // and then opens in the shell's default viewer.
                string tempf = GenericArmEngine.TempPath + "/info.xml";
                System.IO.File.WriteAllText(tempf, xml);
                GenericArmEngine.viewInShell(tempf);
            }
        }

        private void reportBtn_Click(object sender, EventArgs e)
        {
            // The tab caption becomes the report title; it is null when there are no tabs.
            ListViewReportUtil.generateExcelReport(AbnTypeTabs.SelectedTab?.Text, abonentsListView);
        }
    }
}
