/*
 * Fills and manages the document list of the main window and its preview area. Icon maps are read
 * once from an XML file, then each CourierListRow becomes a ListViewItem carrying its document,
 * cell sort keys, icons and highlighting. Sorting is either done in place on the client or handed
 * back to the folder query as an ORDER BY before refreshDocList. The sort state in
 * currSortByN/currSortAsc is shared by column setup, filling and header clicks:
 * updateListViewColumns resets it, and the next fillDocList re-derives it from the list view's
 * saved sort column. Window and column layout are saved as strings, and documents are shown
 * through temporary HTML files, some produced by XSLT.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;

namespace MelveLin.GUI
{
    /// <summary>
    /// GUI АРМ: дерево папок, заполнение и сортировка списка документов, значки, состояние списков и окна, просмотр страниц.
    /// </summary>
    public partial class GenericArmGUI
    {
        public static ListView DocList;
        public static Font BoldListViewFont, UnderlinedListViewFont;
        /// <summary>
        /// Both properties only forward to the engine's shared objects, so every GUI instance sees
        /// the same folders and list views.
        /// </summary>
        public static GenericArmFolders Folders { get { return GenericArmEngine.Folders; } }
        public static GenericArmDocListViews ListViews { get { return GenericArmEngine.ListViews; } }

        public FoldersTreeView MainFoldersTree;
        public GenericArmFolder currentFolder, relatedFolder;
        public GenericArmDocListView currentListView, relatedListView;
        public List<CourierListRow> documents = new List<CourierListRow>();
        /// <summary>
        /// currentOrderBy is set by a header click in server sorting mode, as a column name plus "
        /// ASC" or " DESC".
        /// </summary>
        public string folderParameters = "", currentDocSelectQuery = "", currentDocFilter = "", currentOrderBy = "";
        /// <summary>
        /// abortCurrentListFilling starts as true, so a caller must clear it before fillDocList or
        /// the loop stops before adding any row.
        /// </summary>
        public bool abortCurrentListFilling = true, docListUnderFilling, lastIELinkLocal, clientSortingMode = true, HideInactiveButtons;
        public int totalDocsCount, lastSelectedDocId, navigationDelay, toolbarIconSize = 32, CurrentMainTabIndex;
        /// <summary>
        /// -1 means no sort column is chosen yet; fillDocList then takes the column from the list
        /// view's SortColumn.
        /// </summary>
        public int currSortByN = -1;
        public bool currSortAsc = true;

        /// <summary>Значки по типу документа, состоянию и расширению файла (config/DocIcons.xml).</summary>
        protected Dictionary<string, string> docTypeIcons = new Dictionary<string, string>(), stateIcons = new Dictionary<string, string>(), extIcons = new Dictionary<string, string>();

        #region Значки
        /// <summary>
        /// A missing file leaves all three maps empty, and later lookups fall back to defaults. One
        /// Icon element may fill several maps at once, and a later element with the same key
        /// replaces an earlier one.
        /// </summary>
        public void loadDocTypeIcons(string file)
        {
            if (!File.Exists(file)) return;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlNode n in doc.SelectNodes("/DocIcons/Icon"))
            {
                string name = XmlUtil.getAttrValue(n, "Name");
                if (XmlUtil.getAttrValue(n, "DocType") != "") docTypeIcons[XmlUtil.getAttrValue(n, "DocType")] = name;
                if (XmlUtil.getAttrValue(n, "State") != "") stateIcons[XmlUtil.getAttrValue(n, "State")] = name;
                // Extensions are stored lower-case, and getTypeIconIndexForFilename looks them up
                // with Path.GetExtension, which keeps the dot, so only Ext values written as
                // ".pdf" can match.
                if (XmlUtil.getAttrValue(n, "Ext") != "") extIcons[XmlUtil.getAttrValue(n, "Ext").ToLower()] = name;
            }
        }

        /// <summary>
        /// Icons are loaded lazily: a name such as "folder" becomes "folder.png", is looked up by
        /// key, and on a miss is fetched from iconsCache at the list's width and added. The key
        /// lookup is repeated after adding so the returned index is the image's actual position.
        /// </summary>
        private static int getIconIndex(ImageList list, string name)
        {
            if (list == null || String.IsNullOrEmpty(name)) return -1;
            if (!name.Contains(".")) name += ".png";
            int i = list.Images.IndexOfKey(name);
            if (i >= 0) return i;
            list.Images.Add(name, iconsCache.getIcon(name, list.ImageSize.Width));
            return list.Images.IndexOfKey(name);
        }

        public ImageList getSmallIconImageList() { return iArmMainForm.getDocImageList(); }
        public ImageList getIconImageList24() { return iArmMainForm.getDocImageList24(); }
        public ImageList getStateIconImageList() { return iArmMainForm.getStateImageList(); }

        /// <summary>
        /// The icon is registered in the 24-pixel list too, which keeps both lists holding the same
        /// keys; only the small-list index is returned.
        /// </summary>
        public int getSmallIconIndex(string name)
        {
            getIconIndex(iArmMainForm.getDocImageList24(), name);
            return getIconIndex(getSmallIconImageList(), name);
        }

        public int getStateIconIndex(string name) { return getIconIndex(getStateIconImageList(), name); }

        /// <summary>Значок файла по расширению; -1, если расширение не описано.</summary>
        public int getTypeIconIndexForFilename(string fileName)
        {
            string icon;
            // A null name is treated as "", so "Report.PDF" gives ".pdf" and a name without an
            // extension looks up the empty key.
            return extIcons.TryGetValue(Path.GetExtension(fileName ?? "").ToLower(), out icon) ? getSmallIconIndex(icon) : -1;
        }

        public string getDocIconName(IGenericArmDocument doc)
        {
            string icon;
            if (doc.docType != null && docTypeIcons.TryGetValue(doc.docType, out icon)) return icon;
            // The fallback order is the document's own type, then the "*" entry, then the built-in
            // "file_doc.png".
            return docTypeIcons.TryGetValue("*", out icon) ? icon : "file_doc.png";
        }
        #endregion

        #region Папки
        /// <summary>Выбор папки в дереве (по ее имени); recentDocId - документ, который затем выделяется в списке.</summary>
        public virtual void selectGUIFolder(string name, int? recentDocId = null)
        {
            // The id is stored before selection so that the following fill of the list can select
            // that document.
            if (recentDocId.HasValue) lastSelectedDocId = recentDocId.Value;
            TreeNode node = findFolderNode(name);
            if (node == null)
            {
                selectFolder(name);
                return;
            }
            // Assigning the node that is already selected does not change the tree selection, so
            // in that case the folder is loaded directly; otherwise only the tree selection is
            // changed.
            if (node.TreeView.SelectedNode == node) selectFolder(name);
            else node.TreeView.SelectedNode = node;
        }

        public TreeNode findFolderNode(string name)
        {
            if (MainFoldersTree == null) return null;
            // Aliases are resolved first, so a folder can be found by an alternative name mapped
            // to its tag.
            if (FoldersTreeView.folderAliases.ContainsKey(name)) name = FoldersTreeView.folderAliases[name];
            return FoldersTreeView.findNodeByTag(MainFoldersTree.FoldersTree.Nodes, name, true);
        }

        /// <summary>
        /// These hooks do nothing here and are meant to be overridden by the concrete workstation.
        /// </summary>
        public virtual void selectFolder(string name) { }
        public virtual void refreshDocList() { }
        public virtual void previewDocument(IGenericArmDocument doc) { }
        protected virtual void updatePanelsCollapsedState(bool isUrl) { }
        public virtual void updateStatusBarFolderLabel(bool showDocCount) { }

        public virtual void OnDocSelected(IGenericArmDocument doc)
        {
            previewDocument(doc);
        }
        #endregion

        #region Список документов
        protected virtual ListView getCurrentActiveDocList() { return iArmMainForm.getDocList(); }

        public IGenericArmDocument getSelectedDocument()
        {
            ListView list = getCurrentActiveDocList();
            // Null is returned when none or several rows are selected, or when the row's Tag is
            // not a document.
            return list != null && list.SelectedItems.Count == 1 ? list.SelectedItems[0].Tag as IGenericArmDocument : null;
        }

        /// <summary>Документы строк, выделенных в активном списке.</summary>
        protected List<IGenericArmDocument> getSelectedListDocs()
        {
            List<IGenericArmDocument> res = new List<IGenericArmDocument>();
            // Without the main form there is no list, and an empty list is returned; rows whose
            // Tag is not a document are skipped.
            ListView list = iArmMainForm == null ? null : getCurrentActiveDocList();
            if (list != null)
                foreach (ListViewItem item in list.SelectedItems)
                    if (item.Tag is IGenericArmDocument) res.Add((IGenericArmDocument)item.Tag);
            return res;
        }

        public static void setListViewColors(ListView list)
        {
            // Only a RennefenListView gets striped rows and selection colours; any other ListView
            // is left as it is.
            RennefenListView rl = list as RennefenListView;
            if (rl == null) return;
            rl.EvenBackColor = Color.White;
            rl.OddBackColor = Color.FromArgb(240, 244, 250);
            rl.SelectedItemColor1 = Color.FromArgb(255, 236, 160);
            rl.SelectedItemColor2 = Color.Gold;
            rl.OwnerDraw = true;
        }

        /// <summary>Столбцы списка по виду списка (заголовки и ширины из ListViews.xml).</summary>
        public void updateListViewColumns(List<CourierDocListColumn> columns, ListView list)
        {
            list.BeginUpdate();
            // Items are cleared with the columns because existing rows would no longer match the
            // new layout.
            list.Items.Clear();
            list.Columns.Clear();
            foreach (CourierDocListColumn c in columns)
            {
                // Columns hidden in the current mode get no header, so ListView column positions
                // can differ from positions in the columns list; the Tag keeps the column
                // description for lookups by header.
                if (c.formatter != null && !c.formatter.isVisibleInCurrentMode()) continue;
                ColumnHeader h = list.Columns.Add(c.title, c.width);
                h.Tag = c;
            }
            list.EndUpdate();
            // Resetting the sort index lets the next fillDocList take the sort column again from
            // the list view.
            currSortByN = -1;
        }

        public void fillDocList(List<CourierListRow> rows)
        {
            fillDocList(rows, iArmMainForm.getDocList(), currentListView, false);
        }

        /// <summary>Заполняет список строками; заполнение прерывается флагом abortCurrentListFilling.
        /// relatedList - список связанных документов: выделяется выбранный в основном списке документ.</summary>
        public void fillDocList(List<CourierListRow> rows, ListView list, GenericArmDocListView listView, bool relatedList)
        {
            // For a related list the id comes from the document selected in the active list;
            // otherwise it is the id remembered by selectGUIFolder. It is read before the items
            // are cleared.
            int selectId = relatedList ? (getSelectedDocument() == null ? 0 : getSelectedDocument().Id) : lastSelectedDocId;
            list.BeginUpdate();
            list.Items.Clear();
            ListViewItem toSelect = null;
            try
            {
                int i = 0;
                foreach (CourierListRow row in rows)
                {
                    // The flag is checked before each row, so a handler run during
                    // Application.DoEvents can stop a long fill.
                    if (abortCurrentListFilling) break;
                    ListViewItem item = new ListViewItem();
                    fillListRow(listView, row, item);
                    list.Items.Add(item);
                    if (row.doc != null && row.doc.Id == selectId) toSelect = item;
                    // With 450 rows, DoEvents runs after rows 200 and 400, so the window keeps
                    // repainting and reacting while the list fills.
                    if (++i % 200 == 0) Application.DoEvents();
                }
                // The count is taken from all given rows, even when filling was stopped early.
                if (!relatedList) totalDocsCount = rows.Count;
                if (clientSortingMode && listView != null && currSortByN < 0 && !String.IsNullOrEmpty(listView.SortColumn))
                {
                    // If the saved column name is not found, FindIndex gives -1 and Math.Max turns
                    // it into 0, so the first column is used.
                    currSortByN = Math.Max(0, listView.Columns.FindIndex(c => c.name == listView.SortColumn));
                    currSortAsc = listView.SortOrderAsc;
                }
                if (clientSortingMode && currSortByN >= 0 && !relatedList) sortDocList(list);
            }
            finally
            {
                // EndUpdate is in finally so the list is redrawn even when filling a row throws.
                list.EndUpdate();
            }
            // Selection is applied after EndUpdate so that EnsureVisible can scroll to the row.
            if (toSelect != null)
            {
                toSelect.Selected = true;
                toSelect.EnsureVisible();
            }
            showState("");
        }

        /// <summary>Ячейки строки, значок документа, ключи сортировки (в Tag ячеек) и выделение.</summary>
        public void fillListRow(GenericArmDocListView listView, CourierListRow row, ListViewItem item)
        {
            item.Tag = row.doc;
            for (int i = 0; i < row.cells.Count; i++)
            {
                CourierDocListColumn.CourierDocListCell cell = row.cells[i];
                // A new ListViewItem already holds subitem 0, so the first cell reuses it and
                // later cells are appended.
                ListViewItem.ListViewSubItem sub = i == 0 ? item.SubItems[0] : item.SubItems.Add("");
                sub.Text = cell.text ?? "";
                // The sort key falls back to the database value; when both are null the comparer
                // sorts by the cell text.
                sub.Tag = cell.sortTag ?? cell.dbValue;
            }
            item.ImageIndex = getSmallIconIndex(getDocIconName(row.doc));
            string stateIcon;
            if (row.doc.state != null && stateIcons.TryGetValue(row.doc.state, out stateIcon))
                item.StateImageIndex = getStateIconIndex(stateIcon);
            makeExtraHighlighting(item, row.doc);
        }

        /// <summary>Выделение строк: непрочитанные - жирным, удаленные - серым.</summary>
        protected virtual void makeExtraHighlighting(ListViewItem item, IGenericArmDocument doc)
        {
            // Both highlights can apply to one row; UseItemStyleForSubItems makes the font and
            // colour cover all cells, not only the first.
            if (doc.extState == "UNREAD" && BoldListViewFont != null)
            {
                item.Font = BoldListViewFont;
                item.UseItemStyleForSubItems = true;
            }
            if (doc.state == "DELETED")
            {
                item.ForeColor = Color.Gray;
                item.UseItemStyleForSubItems = true;
            }
        }

        /// <summary>Щелчок по заголовку: повторный - смена направления. На клиенте список сортируется сразу,
        /// иначе запрос папки перечитывается с ORDER BY.</summary>
        public void onDocListColumnClick(int column)
        {
            // Clicking the sorted column again reverses the order; for example, column 2 ascending
            // becomes descending, while clicking column 3 starts ascending.
            currSortAsc = column == currSortByN ? !currSortAsc : true;
            currSortByN = column;
            ListView list = getCurrentActiveDocList();
            // A column without a description, or an index past the header count, gives null, and
            // the list is then sorted on the client regardless of mode.
            CourierDocListColumn col = column < list.Columns.Count ? list.Columns[column].Tag as CourierDocListColumn : null;
            if (currentListView != null && col != null)
            {
                // The choice is written into the list view, so the next fill uses it.
                currentListView.SortColumn = col.name;
                currentListView.SortOrderAsc = currSortAsc;
            }
            if (clientSortingMode || col == null) sortDocList(list);
            else
            {
                // For example, a column named "regDate" clicked into descending order gives
                // "regDate DESC" before the folder is re-queried.
                currentOrderBy = col.name + (currSortAsc ? " ASC" : " DESC");
                refreshDocList();
            }
        }

        /// <summary>Переставляет строки списка (сортировка самим списком не везде переставляет Items).</summary>
        protected void sortDocList(ListView list)
        {
            // Items and the selection are copied before clearing, because Clear drops both; the
            // previously selected items are selected again after AddRange.
            ListViewItem[] items = new ListViewItem[list.Items.Count];
            list.Items.CopyTo(items, 0);
            ListViewItem[] selected = new ListViewItem[list.SelectedItems.Count];
            list.SelectedItems.CopyTo(selected, 0);
            // Array.Sort is not stable, so rows with equal keys may change their relative order.
            Array.Sort(items, new DocListComparer(currSortByN, currSortAsc).Compare);
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(items);
            foreach (ListViewItem item in selected) item.Selected = true;
            list.EndUpdate();
        }

        /// <summary>Стрелка направления сортировки в заголовке столбца.</summary>
        public void setColumnSortIcon(int column, bool asc)
        {
            ListView list = getCurrentActiveDocList();
            foreach (ColumnHeader h in list.Columns)
            {
                // Existing arrows and trailing spaces are stripped first, so repeated clicks do
                // not pile up arrows.
                string t = h.Text.TrimEnd('▲', '▼', ' ');
                h.Text = h.Index == column ? t + (asc ? " ▲" : " ▼") : t;
            }
        }

        /// <summary>Сравнение по ключу сортировки ячейки (Tag), а без него - по тексту.</summary>
        protected class DocListComparer : IComparer
        {
            private readonly int col;
            private readonly bool asc;
            public DocListComparer(int col, bool asc) { this.col = col; this.asc = asc; }

            public int Compare(object x, object y)
            {
                ListViewItem a = (ListViewItem)x, b = (ListViewItem)y;
                // A row with fewer cells than the sort column gets an empty key, and a cell
                // without a Tag is compared by its text.
                object ka = col < a.SubItems.Count ? a.SubItems[col].Tag ?? a.SubItems[col].Text : "";
                object kb = col < b.SubItems.Count ? b.SubItems[col].Tag ?? b.SubItems[col].Text : "";
                // Keys are compared typed only when both have the same runtime type and are not
                // strings, so int tags 9 and 10 order numerically; strings and mixed types go
                // through compareTexts on their text.
                int res = ka is IComparable && ka.GetType() == kb.GetType() && !(ka is string)
                    ? ((IComparable)ka).CompareTo(kb) : DefaultListItemComparer.compareTexts(ka.ToString(), kb.ToString());
                // Descending order only negates the ascending result.
                return asc ? res : -res;
            }
        }

        /// <summary>Быстрый поиск строки, содержащей текст, вперед (1) или назад (-1) от выделенной.</summary>
        public void fastSearch(string text, int direction)
        {
            ListView list = getCurrentActiveDocList();
            if (String.IsNullOrEmpty(text) || list.Items.Count == 0) return;
            // With no selection the start sits just outside the list, -1 forward or Count
            // backward, so the first step lands on row 0 or the last row.
            int start = list.SelectedIndices.Count > 0 ? list.SelectedIndices[0] : (direction > 0 ? -1 : list.Items.Count);
            // The search begins after the selected row and stops at either end without wrapping
            // around.
            for (int i = start + direction; i >= 0 && i < list.Items.Count; i += direction)
            {
                foreach (ListViewItem.ListViewSubItem s in list.Items[i].SubItems)
                    if (s.Text.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        list.SelectedItems.Clear();
                        list.Items[i].Selected = true;
                        list.Items[i].Focused = true;
                        list.Items[i].EnsureVisible();
                        return;
                    }
            }
            showState("Текст \"" + text + "\" не найден");
        }
        #endregion

        #region Состояние списков и окна
        /// <summary>Ширины столбцов и сортировка текущего списка - в вид списка (сохраняется в настройках).</summary>
        public void saveListViewState(GenericArmDocListView listView)
        {
            ListView list = iArmMainForm.getDocList();
            // Current widths and display order are written back into the column descriptions kept
            // in the header tags; headers without one are skipped.
            foreach (ColumnHeader h in list.Columns)
            {
                CourierDocListColumn c = h.Tag as CourierDocListColumn;
                if (c == null) continue;
                c.width = h.Width;
                c.displayIndex = h.DisplayIndex;
            }
        }

        public string getListViewState(ListView list)
        {
            return ListViewState.serialize(new ListViewState(list, 0, true));
        }

        public void setListViewState(ListView list, string state)
        {
            // An empty state string leaves the column widths unchanged.
            if (!String.IsNullOrEmpty(state)) ListViewState.deserialize(state).setColWidths(list);
        }

        /// <summary>Состояние окна: "Normal|Maximized;X;Y;Ширина;Высота;Разделитель1;Разделитель2".</summary>
        public string saveFormState(Form form, SplitContainer sc1, SplitContainer sc2)
        {
            // While maximized or minimized, RestoreBounds holds the normal-size rectangle, so that
            // is what gets saved, e.g. "Maximized;10;20;1200;800;250;400". A minimized window is
            // saved as "Normal".
            Rectangle r = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            return (form.WindowState == FormWindowState.Maximized ? "Maximized" : "Normal") + ";" + r.X + ";" + r.Y + ";" + r.Width + ";" + r.Height
                + ";" + sc1.SplitterDistance + ";" + sc2.SplitterDistance;
        }

        public void setFormState(string state, Form form, SplitContainer sc1, SplitContainer sc2)
        {
            if (String.IsNullOrEmpty(state)) return;
            try
            {
                string[] p = state.Split(';');
                // Manual start position keeps the form from overriding the restored bounds, and
                // Bounds is set before WindowState so the normal size is the saved one.
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), int.Parse(p[4]));
                form.WindowState = p[0] == "Maximized" ? FormWindowState.Maximized : FormWindowState.Normal;
                // Splitter positions are applied only when at least seven parts are present; a
                // five-part string restores the window alone.
                if (p.Length > 6)
                {
                    sc1.SplitterDistance = int.Parse(p[5]);
                    sc2.SplitterDistance = int.Parse(p[6]);
                }
            }
            catch (Exception ex)
            {
                // A short or malformed string only logs a warning; any values already applied stay
                // in effect.
                RennefenLogger.warn("Не удалось восстановить состояние окна: " + ex.Message);
            }
        }
        #endregion

        #region Заголовок, панели, временные файлы
        public void setMainFormCaption(string caption)
        {
            if (mainForm != null) mainForm.Text = caption;
        }

        public void updateToolbarLabelsVisibility(bool showLabels)
        {
            if (MainToolBar == null) return;
            foreach (ToolStripItem item in MainToolBar.Items)
                if (item is ToolStripButton || item is ToolStripSplitButton)
                    item.DisplayStyle = showLabels ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
        }

        public void advertiseActions()
        {
            if (GUIControls != null) GUIControls.updateActionState();
        }

        public void clearTmpFolder()
        {
            try
            {
                // A file that cannot be deleted is skipped so the remaining files are still
                // removed; the outer catch covers a missing or unreadable folder. Subfolders are
                // not touched.
                foreach (string f in Directory.GetFiles(GenericArmEngine.TempPath))
                    try { File.Delete(f); } catch (Exception) { }
            }
            catch (Exception) { }
        }
        #endregion

        #region Просмотр страниц
        public virtual void openUrl(string url)
        {
            navigate(iArmMainForm.getPreviewArea(), url);
        }

        /// <summary>Переход браузера области просмотра; адрес запоминается в LastNavigatedUrl.</summary>
        public static string LastNavigatedUrl;

        public static void navigate(WebBrowser browser, string url)
        {
            // The address is recorded before navigating, so it is kept even when navigation fails
            // and only a warning is logged.
            LastNavigatedUrl = url;
            try
            {
                browser.Navigate(url);
            }
            catch (Exception ex)
            {
                RennefenLogger.warn("Ошибка перехода на " + url + ": " + ex.Message);
            }
        }

        /// <summary>Показ HTML-представления документа в области просмотра.</summary>
        public void showDocumentAsHtml(IGenericArmDocument doc, byte[] html)
        {
            // Each document gets its own file such as "doc42.htm", which is overwritten whenever
            // that document is shown again.
            string file = Path.Combine(GenericArmEngine.TempPath, "doc" + doc.Id + ".htm");
            File.WriteAllBytes(file, html);
            navigate(iArmMainForm?.getPreviewArea(), "file://" + file);
        }

        /// <summary>
        /// Просмотр документа через XSLT-шаблон (у производителя - Saxon; здесь XslCompiledTransform, шаблон на XSLT 1.0).
        /// inPreviewArea: в область просмотра главного окна, иначе - отдельным окном.
        /// </summary>
        public void showWithSaxon(IGenericArmDocument doc, byte[] content, byte[] xslt, bool inPreviewArea)
        {
            MemoryStream html = new MemoryStream();
            // The document content is read as XML from the byte array and the transform output is
            // collected in memory.
            using (XmlReader r = XmlReader.Create(new MemoryStream(content)))
                XsltUtils.load(xslt).Transform(r, null, html);
            if (inPreviewArea)
            {
                showDocumentAsHtml(doc, html.ToArray());
                return;
            }
            Form f = new Form { Text = doc.ToString(), Width = 900, Height = 700 };
            // In a separate window the output is decoded as UTF-8 and given to the browser
            // directly, without a temporary file; the window is shown modelessly.
            WebBrowser b = new WebBrowser { Dock = DockStyle.Fill, DocumentText = Encoding.UTF8.GetString(html.ToArray()) };
            f.Controls.Add(b);
            f.Show();
        }

        /// <summary>XML, преобразованный шаблоном forms/&lt;xsltName&gt;.xslt, - в область просмотра.</summary>
        public void transformAndShow(XmlDocument xml, string xsltName)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            // The template is loaded from the forms folder next to the executable on every call.
            xslt.Load(Path.Combine(Application.StartupPath, "forms", xsltName + ".xslt"));
            // All calls share one page.htm, so each transform overwrites the page shown before.
            string file = Path.Combine(GenericArmEngine.TempPath, "page.htm");
            using (StreamWriter w = new StreamWriter(file, false, Encoding.UTF8))
                xslt.Transform(xml, null, w);
            navigate(iArmMainForm.getPreviewArea(), "file://" + file);
        }
        #endregion
    }
}
