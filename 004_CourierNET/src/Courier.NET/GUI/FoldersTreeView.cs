/*
 * Builds the main window's folder tree from an XML layout. Each node is a known folder whose Tag
 * is the folder name, and its title carries a document count from the folder's count query.
 * loadFoldersTree rebuilds the aliases and nodes, records icon names in icons and then recounts
 * every folder. setTreeFolderIcons later turns those icon names into ImageList images.
 * refreshHotCount reruns the count queries for chosen folders or all of them, adds the
 * current-organization filter, and shows non-zero counts in bold. fillOnlineServiceElements fills
 * the search box from service entries whose address contains the encoding marker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Дерево папок главного окна по config/FoldersTree.xml: узел - папка из folders.xml (Tag - имя папки),
    /// в заголовке - счетчик документов по запросу HotCountQuery папки.
    /// </summary>
    public class FoldersTreeView
    {
        /// <summary>Другие имена папок (Alias в FoldersTree.xml) - имя папки в дереве.</summary>
        public static Dictionary<string, string> folderAliases = new Dictionary<string, string>();
        /// <summary>
        /// When false, setTreeFolderIcons does nothing.
        /// </summary>
        public static bool useTreeIcons = true;

        public TreeView FoldersTree;
        /// <summary>Условие на документы текущей организации, добавляемое к запросам счетчиков.</summary>
        public string hotCounterCurrAbnFilter = "";
        /// <summary>Поисковые системы панели Online: название - адрес с подстановкой [Windows-1251].</summary>
        public Dictionary<string, string> WebSearchHelpers = new Dictionary<string, string>();

        protected GenericArmEngine engine;
        protected GenericArmGUI gui;
        /// <summary>
        /// Folder name to icon file name, filled by addNodes and read by setTreeFolderIcons.
        /// </summary>
        private Dictionary<string, string> icons = new Dictionary<string, string>();

        public FoldersTreeView(TreeView tree, GenericArmEngine engine, GenericArmGUI gui)
        {
            FoldersTree = tree;
            this.engine = engine;
            this.gui = gui;
        }

        public void setTreeFontSize(float size)
        {
            // The new font keeps the family and size given but uses the regular style.
            FoldersTree.Font = new Font(FoldersTree.Font.FontFamily, size);
        }

        public void loadFoldersTree(string file)
        {
            XmlDocument doc = new XmlDocument();
            // A missing or malformed file throws here, before the aliases or nodes are touched.
            doc.Load(file);
            // The alias table is static, so each load replaces it for every tree instance; a
            // repeated Name keeps its last Folder.
            folderAliases.Clear();
            foreach (XmlNode a in doc.SelectNodes("/FoldersTree/Alias"))
                folderAliases[XmlUtil.getAttrValue(a, "Name")] = XmlUtil.getAttrValue(a, "Folder");
            // BeginUpdate/EndUpdate suppress redrawing while the nodes are rebuilt.
            FoldersTree.BeginUpdate();
            FoldersTree.Nodes.Clear();
            addNodes(FoldersTree.Nodes, doc.SelectNodes("/FoldersTree/Folder"));
            FoldersTree.ExpandAll();
            FoldersTree.EndUpdate();
            refreshHotCount();
        }

        private void addNodes(TreeNodeCollection nodes, XmlNodeList list)
        {
            foreach (XmlNode n in list)
            {
                string name = XmlUtil.getAttrValue(n, "Name");
                GenericArmFolder f = GenericArmEngine.Folders.getFolder(name);
                // A folder not found in the registry is logged and skipped together with its whole
                // subtree.
                if (f == null)
                {
                    RennefenLogger.warn("Папка " + name + " дерева не описана в folders.xml");
                    continue;
                }
                // Folders hidden in the current mode also drop their subtree.
                if (f.treeFolderPlugin != null && !f.treeFolderPlugin.isVisibleInCurrentMode()) continue;
                TreeNode node = nodes.Add(f.title);
                node.Tag = name;
                // The icon comes from the node's Icon attribute, then the folder's own icon name,
                // then "folder.png".
                icons[name] = XmlUtil.getAttrValue(n, "Icon", String.IsNullOrEmpty(f.iconName) ? "folder.png" : f.iconName);
                addNodes(node.Nodes, n.SelectNodes("Folder"));
            }
        }

        public void setTreeFolderIcons()
        {
            if (!useTreeIcons || FoldersTree.ImageList == null) return;
            forEachNode(FoldersTree.Nodes, node =>
            {
                string icon;
                // Nodes with no recorded icon keep their current image.
                if (!icons.TryGetValue((string)node.Tag, out icon)) return;
                // Each icon key is loaded into the ImageList once, at its width, and reused by
                // every node with that key.
                int i = FoldersTree.ImageList.Images.IndexOfKey(icon);
                if (i < 0)
                {
                    FoldersTree.ImageList.Images.Add(icon, GenericArmGUI.iconsCache.getIcon(icon, FoldersTree.ImageList.ImageSize.Width));
                    i = FoldersTree.ImageList.Images.IndexOfKey(icon);
                }
                node.ImageIndex = node.SelectedImageIndex = i;
            });
        }

        /// <summary>Поисковые системы из настроек (OnlineService/URL с адресом, содержащим [Windows-1251]) - в список поиска.</summary>
        public void fillOnlineServiceElements(XmlNodeList urls, ToolStripComboBox searchBox, string abnType)
        {
            WebSearchHelpers.Clear();
            searchBox.Items.Clear();
            foreach (XmlNode u in urls)
            {
                string types = XmlUtil.getAttrValue(u, "AbnTypes");
                string href = XmlUtil.getAttrValue(u, "Href");
                // && binds tighter than ||: an entry is skipped when AbnTypes is set but does not
                // list abnType exactly (with "A,B", type C is skipped), or when the address lacks
                // the marker. Items are not trimmed after Split.
                if (types != "" && Array.IndexOf(types.Split(','), abnType) < 0 || !href.Contains("[Windows-1251]")) continue;
                // The display name defaults to the address itself.
                string name = XmlUtil.getAttrValue(u, "Name", href);
                WebSearchHelpers[name] = href;
                searchBox.Items.Add(name);
            }
            if (searchBox.Items.Count > 0) searchBox.SelectedIndex = 0;
        }

        /// <summary>Пересчет счетчиков указанных папок (имена или их псевдонимы); без имен - всех папок дерева.</summary>
        public void refreshHotCount(params string[] folderNames)
        {
            HashSet<string> names = new HashSet<string>();
            // Aliases are mapped to folder names; with no names the set stays empty and every node
            // is counted.
            foreach (string n in folderNames) names.Add(folderAliases.ContainsKey(n) ? folderAliases[n] : n);
            forEachNode(FoldersTree.Nodes, node =>
            {
                string name = (string)node.Tag;
                if (names.Count > 0 && !names.Contains(name)) return;
                GenericArmFolder f = GenericArmEngine.Folders.getFolder(name);
                // Folders with no count query keep their title text unchanged.
                if (f == null || String.IsNullOrEmpty(f.sqlQueryHotCount)) return;
                int cnt = 0;
                try
                {
                    string sql = f.sqlQueryHotCount;
                    if (!String.IsNullOrEmpty(hotCounterCurrAbnFilter))
                        sql += (sql.IndexOf(" WHERE ", StringComparison.OrdinalIgnoreCase) > 0 ? " AND " : " WHERE ") + hotCounterCurrAbnFilter;
                    cnt = DBHelper.executeScalar<int>(sql);
                }
                catch (Exception ex)
                {
                    // On a query error the count stays 0, so the title is shown without a number.
                    RennefenLogger.warn("Ошибка подсчета документов папки " + name + ": " + ex.Message);
                }
                // A count of 3 gives "Title (3)" in bold; 0 shows the bare title, and a null
                // NodeFont falls back to the tree's font.
                node.Text = f.title + (cnt > 0 ? " (" + cnt + ")" : "");
                node.NodeFont = cnt > 0 ? new Font(FoldersTree.Font, FontStyle.Bold) : null;
            });
        }

        private static void forEachNode(TreeNodeCollection nodes, Action<TreeNode> action)
        {
            // Pre-order walk: each node is visited before its children.
            foreach (TreeNode n in nodes)
            {
                action(n);
                forEachNode(n.Nodes, action);
            }
        }

        /// <summary>Узел с заданным Tag (именем папки); recursive - и во вложенных узлах.</summary>
        public static TreeNode findNodeByTag(TreeNodeCollection nodes, string tag, bool recursive)
        {
            foreach (TreeNode n in nodes)
            {
                // A node whose Tag is not a string never matches. The first match in pre-order is
                // returned, and without recursion only this level is searched.
                if (tag.Equals(n.Tag as string)) return n;
                if (recursive)
                {
                    TreeNode res = findNodeByTag(n.Nodes, tag, true);
                    if (res != null) return res;
                }
            }
            return null;
        }
    }
}
