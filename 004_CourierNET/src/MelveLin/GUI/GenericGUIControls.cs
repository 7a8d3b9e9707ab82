/*
 * Builds toolbar buttons and context-menu items from XML files and wires them to actions. Each
 * item's Tag holds an action code, optionally followed by a space and a parameter, and actionCode
 * takes the part before the first space to look the action up. joinGUIControlsToActions must run
 * first, because it stores the form and the dispatcher that joinItem subscribes and that
 * fillUtilityMenuItems checks; joinItem also records each item in its action's Controls list.
 * updateActionState later walks every action, has the engine recompute its state for the selected
 * documents, copies that state onto the recorded items and then tidies the toolbar separators.
 * MainToolBar is assigned from outside and is needed by the split-button lookup and the separator
 * pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using MelveLin.engine;
using MelveLin.util;

namespace MelveLin.GUI
{
    /// <summary>
    /// Кнопки и пункты меню, связанные с действиями (Tag - код действия, через пробел - параметр): заполнение панели
    /// инструментов и контекстного меню из файлов, привязка к обработчику действий, доступность по состоянию действий.
    /// </summary>
    public class GenericGUIControls
    {
        public GenericArmEngine engine;
        public ToolStrip MainToolBar;
        protected Form form1;
        /// <summary>
        /// Click handler stored by joinGUIControlsToActions; until then it is null, and
        /// fillUtilityMenuItems leaves its new items unjoined.
        /// </summary>
        protected EventHandler dispatcher;

        public GenericGUIControls(GenericArmEngine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Returns the action code from a Tag: "SEND urgent" gives "SEND", and "SEND" stays "SEND".
        /// A Tag that is not a string, or is null or empty, gives null, which getAction treats as
        /// not found.
        /// </summary>
        private static string actionCode(object tag)
        {
            string s = tag as string;
            return String.IsNullOrEmpty(s) ? null : s.Split(' ')[0];
        }

        #region Заполнение из файлов
        public static void clearToolBar(ToolStrip toolbar)
        {
            toolbar.Items.Clear();
        }

        public static void clearContextMenu(ContextMenuStrip menu)
        {
            menu.Items.Clear();
        }

        /// <summary>Кнопки из файла: Button@Action [Split="true" с подпунктами Item@Action [Text]] [Text], Separator.</summary>
        public static void fillToolBar(ToolStrip toolbar, string file, GenericArmActions actions)
        {
            // Each child of the Toolbar root is either a Separator or an item whose Action
            // attribute names a known action.
            foreach (XmlNode n in loadItems(file, "/Toolbar/*"))
            {
                if (n.Name == "Separator") { toolbar.Items.Add(new ToolStripSeparator()); continue; }
                // Only the code is used for the lookup; a node with an unknown code is skipped and
                // gets no button.
                GenericArmAction a = actions.getAction(actionCode(XmlUtil.getAttrValue(n, "Action")));
                if (a == null) continue;
                // The full attribute, parameter included, is kept as the Tag, so getIconName and
                // the click handler both receive the parameter.
                string tag = XmlUtil.getAttrValue(n, "Action");
                // Split="true" makes a split button whose main part runs the action and whose
                // drop-down holds the Item children.
                ToolStripItem item = XmlUtil.getAttrValue(n, "Split") == "true" ? (ToolStripItem)new ToolStripSplitButton() : new ToolStripButton();
                item.Text = XmlUtil.getAttrValue(n, "Text", a.ActionTitle);
                item.Tag = tag;
                // With no description, the tooltip repeats the button text.
                item.ToolTipText = String.IsNullOrEmpty(a.Description) ? item.Text : a.Description;
                // The icon size follows the width of the toolbar's ImageScalingSize.
                item.Image = GenericArmGUI.iconsCache.getIcon(a.getIconName(tag), toolbar.ImageScalingSize.Width);
                item.TextImageRelation = TextImageRelation.ImageAboveText;
                if (item is ToolStripSplitButton)
                    foreach (XmlNode sub in n.SelectNodes("Item"))
                    {
                        // A sub-item with an unknown code gets an empty title unless Text is
                        // given, and joinItem later attaches no handler to it.
                        GenericArmAction sa = actions.getAction(actionCode(XmlUtil.getAttrValue(sub, "Action")));
                        ((ToolStripSplitButton)item).DropDownItems.Add(new ToolStripMenuItem(XmlUtil.getAttrValue(sub, "Text", sa == null ? "" : sa.ActionTitle)) { Tag = XmlUtil.getAttrValue(sub, "Action") });
                    }
                toolbar.Items.Add(item);
            }
        }

        /// <summary>Пункты меню из файла: Item@Action [Text], Separator.</summary>
        public static void fillContextMenu(ToolStripItemCollection items, string file, GenericArmActions actions)
        {
            // Uses the same Separator/Item layout under a Menu root. Icons are fixed at 16 pixels,
            // and unknown codes are skipped.
            foreach (XmlNode n in loadItems(file, "/Menu/*"))
            {
                if (n.Name == "Separator") { items.Add(new ToolStripSeparator()); continue; }
                string tag = XmlUtil.getAttrValue(n, "Action");
                GenericArmAction a = actions.getAction(actionCode(tag));
                if (a == null) continue;
                ToolStripMenuItem item = new ToolStripMenuItem(XmlUtil.getAttrValue(n, "Text", a.ActionTitle), GenericArmGUI.iconsCache.getIcon(a.getIconName(tag), 16));
                item.Tag = tag;
                items.Add(item);
            }
        }

        private static XmlNodeList loadItems(string file, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(file)) doc.Load(file);
            else
            {
                RennefenLogger.warn("Нет файла " + file);
                doc.LoadXml("<none/>");
            }
            return doc.SelectNodes(xpath);
        }
        #endregion

        #region Привязка к действиям
        /// <summary>Привязывает к обработчику все элементы с кодом действия в Tag: на панелях, в главном меню
        /// и в контекстных меню элементов формы, что состоят из действий (меню со своим разбором пунктов - нет).</summary>
        public void joinGUIControlsToActions(Form form, EventHandler dispatcher, params ToolStrip[] strips)
        {
            // Stores the form and the handler for later calls such as fillUtilityMenuItems, which
            // joins new items only once a dispatcher is set.
            form1 = form;
            this.dispatcher = dispatcher;
            List<ToolStrip> all = new List<ToolStrip>(strips);
            // The context menus of the form's controls are added to the passed strips; duplicates
            // are filtered inside collectContextMenus.
            collectContextMenus(form, all);
            foreach (ToolStrip strip in all)
                foreach (ToolStripItem item in strip.Items)
                    joinItem(item, true);
        }

        /// <summary>
        /// Walks the whole control tree. A control's context menu is taken only if every item in it
        /// is a separator or has a known action code, so menus whose items carry other Tags keep
        /// their own click handling. An empty menu passes All and is taken.
        /// </summary>
        private static void collectContextMenus(Control parent, List<ToolStrip> list)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.ContextMenuStrip != null && !list.Contains(c.ContextMenuStrip) && c.ContextMenuStrip.Items.Cast<ToolStripItem>()
                    .All(i => i is ToolStripSeparator || GenericArmGUI.ActionList.getAction(actionCode(i.Tag)) != null))
                    list.Add(c.ContextMenuStrip);
                collectContextMenus(c, list);
            }
        }

        /// <summary>
        /// Subscribes the shared dispatcher to an item with a known action and records the item in
        /// the action's Controls. The Contains check means a repeated call neither adds the item
        /// twice nor subscribes the handler twice. A split button gets ButtonClick, so only its
        /// main part runs the action. A drop-down item with children gets no Click, so opening its
        /// submenu runs nothing. Its children are joined by the recursion below, which also runs
        /// for items without an action.
        /// </summary>
        private void joinItem(ToolStripItem item, bool recursive)
        {
            GenericArmAction a = GenericArmGUI.ActionList.getAction(actionCode(item.Tag));
            if (a != null && !a.Controls.Contains(item))
            {
                a.Controls.Add(item);
                if (item is ToolStripSplitButton) ((ToolStripSplitButton)item).ButtonClick += dispatcher;
                else if (!(item is ToolStripDropDownItem) || ((ToolStripDropDownItem)item).DropDownItems.Count == 0) item.Click += dispatcher;
            }
            ToolStripDropDownItem dd = item as ToolStripDropDownItem;
            if (recursive && dd != null)
                foreach (ToolStripItem sub in dd.DropDownItems) joinItem(sub, true);
        }

        public void joinToolStripMenuItem(ToolStripDropDownItem item, bool recursive)
        {
            joinItem(item, recursive);
        }

        /// <summary>
        /// Finds the split button whose Tag code matches. Needs MainToolBar to be assigned, and
        /// returns null when no such button exists.
        /// </summary>
        public ToolStripSplitButton findSplitBtnInToolBar(string actionTag)
        {
            foreach (ToolStripItem item in MainToolBar.Items)
                if (item is ToolStripSplitButton && actionCode(item.Tag) == actionTag) return (ToolStripSplitButton)item;
            return null;
        }

        /// <summary>Подпункт кнопки действия с параметром (Tag "КОД параметр"); isDefault - выделяется жирным.</summary>
        public ToolStripItem addSubActionInToolBar(string actionTag, string param, string title, bool isDefault)
        {
            // Without a matching split button, nothing is added and null is returned.
            ToolStripSplitButton b = findSplitBtnInToolBar(actionTag);
            if (b == null) return null;
            // A Tag such as "SEND urgent" still resolves to action SEND through actionCode, and
            // the parameter travels with the item. The item is returned without a handler;
            // joinToolStripMenuItem is what subscribes it.
            ToolStripMenuItem item = new ToolStripMenuItem(title) { Tag = actionTag + " " + param };
            // A new Font is derived from the item's current font, with only the style changed.
            if (isDefault) item.Font = new System.Drawing.Font(item.Font, System.Drawing.FontStyle.Bold);
            b.DropDownItems.Add(item);
            return item;
        }

        /// <summary>Утилиты из настроек (Util@Name, Title, AbnTypes) - подпункты кнопки запуска утилит.</summary>
        public void fillUtilityMenuItems(XmlNodeList utils, string abnType, ToolStripSplitButton btn)
        {
            if (btn == null) return;
            // The drop-down is rebuilt from scratch on each call.
            btn.DropDownItems.Clear();
            foreach (XmlNode u in utils)
            {
                string types = XmlUtil.getAttrValue(u, "AbnTypes");
                // An empty AbnTypes shows the utility for every type. Otherwise the comma list
                // must contain abnType exactly, with no trimming: "A,B" matches "B", but "A, B"
                // does not.
                if (types != "" && Array.IndexOf(types.Split(','), abnType) < 0) continue;
                string name = XmlUtil.getAttrValue(u, "Name");
                // Title falls back to Name. The Tag makes RUN_UTIL the action code and the utility
                // name its parameter.
                ToolStripMenuItem item = new ToolStripMenuItem(XmlUtil.getAttrValue(u, "Title", name)) { Tag = "RUN_UTIL " + name };
                btn.DropDownItems.Add(item);
                // Not recursive, since the new item has no children.
                if (dispatcher != null) joinItem(item, false);
            }
        }
        #endregion

        #region Состояние
        /// <summary>Доступность элементов по состоянию действий для выбранных документов.</summary>
        public virtual void updateActionState()
        {
            // The selected documents are read once and shared by the state calculation of every
            // action.
            List<IGenericArmDocument> selDocs = GenericArmGUI.getInstance().getSelectedDocs();
            foreach (GenericArmAction a in GenericArmGUI.ActionList.Actions)
            {
                // The engine rewrites the action's Enabled, Visible and Advertised flags before
                // they are copied onto its items.
                engine.calcActionState(a, selDocs);
                // Controls may hold other kinds of objects; only ToolStripItems are updated here.
                foreach (object c in a.Controls)
                    if (c is ToolStripItem) updateItemState((ToolStripItem)c, a);
            }
            // Runs after all items are updated, because it depends on their final Available
            // values.
            updateSeparatorsVisibility();
        }

        public void updateItemState(ToolStripItem item, GenericArmAction a)
        {
            item.Enabled = a.ActionEnabled;
            // With HideInactiveButtons on, disabled buttons of the main toolbar are hidden rather
            // than greyed; items elsewhere stay visible and greyed.
            bool hide = GenericArmGUI.getInstance() != null && GenericArmGUI.getInstance().HideInactiveButtons && item.Owner == MainToolBar;
            // Available false also removes the item from the layout, and an action that is not
            // visible is hidden everywhere.
            item.Available = a.ActionVisible && (a.ActionEnabled || !hide);
        }

        public void updateItemState(MenuItem item, GenericArmAction a)
        {
            // Overload for classic MenuItem menus, which have no hide-inactive rule.
            item.Enabled = a.ActionEnabled;
            item.Visible = a.ActionVisible;
        }

        /// <summary>Скрывает разделители в начале и в конце панели и идущие подряд.</summary>
        public void updateSeparatorsVisibility()
        {
            if (MainToolBar == null) return;
            // Starting as true hides a separator at the very start of the bar.
            bool prevIsSeparator = true;
            ToolStripItem lastSeparator = null;
            foreach (ToolStripItem item in MainToolBar.Items)
            {
                // Example: Sep, A, Sep, Sep, B (hidden), Sep. The first Sep is hidden as the
                // start. A clears the flag. The second Sep stays and becomes lastSeparator, and
                // the third is hidden as a repeat. B is unavailable, so it changes nothing. The
                // last Sep is hidden as a repeat. After the loop, lastSeparator (the second Sep)
                // is hidden too, because no visible item followed it.
                if (item is ToolStripSeparator)
                {
                    item.Available = !prevIsSeparator;
                    if (item.Available) lastSeparator = item;
                    prevIsSeparator = true;
                }
                else if (item.Available)
                {
                    prevIsSeparator = false;
                    lastSeparator = null;
                }
            }
            // A separator left trailing, with no visible item after it, is hidden here.
            if (lastSeparator != null) lastSeparator.Available = false;
        }
        #endregion
    }
}
