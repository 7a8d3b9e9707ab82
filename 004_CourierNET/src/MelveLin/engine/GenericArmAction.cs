/*
 * Describes the actions loaded from an XML list and runs them. GenericArmActions reads every
 * Action node into a GenericArmAction through the overridable createAction, keyed by its Tag, and
 * also fills a type-to-icon-name map. The engine sets ActionEnabled, ActionVisible and
 * ActionAdvertised through calcActionState before execute runs. execute either hands the parameter
 * to the action's own plugin or runs the action on each given document through that document's
 * plugin. Both paths are wrapped in an optional lock, taken and released by overridable hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MelveLin.GUI;
using MelveLin.util;

namespace MelveLin.engine
{
    /// <summary>
    /// Действие программы (узел Action в actions.xml): код, заголовок, обработчик - плагин действия (атрибут Plugin)
    /// или, для действий над документами (DocOriented), плагин каждого выбранного документа.
    /// </summary>
    public class GenericArmAction
    {
        public static bool IsMultithreadingAllowed;

        public GenericArmActions actionList;
        public string actionTagName;
        public string actionTitle;
        public string Description = "";
        public string abnType = "";
        public string GoToFolder = "";
        public string pluginClassName = "";
        public List<string> UpdateHotCountFolders = new List<string>();
        protected string iconName = "";
        protected bool docOriented, localOrgOnly, abnScopeLock;
        public bool ActionAdvertisedByDesign;
        /// <summary>Элементы GUI (кнопки, пункты меню), связанные с действием</summary>
        public List<object> Controls = new List<object>();

        public string ActionTagName { get { return actionTagName; } }
        public string ActionTitle { get { return actionTitle; } }
        public bool ActionEnabled { get; set; }
        public bool ActionVisible { get; set; }
        public bool ActionAdvertised { get; set; }

        public GenericArmAction() { }

        /// <summary>
        /// Builds an action in code. ActionAdvertisedByDesign keeps the configured value, while
        /// ActionAdvertised is later recomputed by calcActionState.
        /// </summary>
        public GenericArmAction(string actionTagName, string actionTitle, bool enabled, bool advertised)
        {
            this.actionTagName = actionTagName;
            this.actionTitle = actionTitle;
            ActionEnabled = enabled;
            ActionVisible = true;
            ActionAdvertised = ActionAdvertisedByDesign = advertised;
        }

        public void readFromXML(XmlNode node)
        {
            actionTagName = XmlUtil.getAttrValue(node, "Tag");
            // Title falls back to the Tag when absent.
            actionTitle = XmlUtil.getAttrValue(node, "Title", actionTagName);
            Description = XmlUtil.getAttrValue(node, "Description");
            pluginClassName = XmlUtil.getAttrValue(node, "Plugin");
            iconName = XmlUtil.getAttrValue(node, "Icon");
            abnType = XmlUtil.getAttrValue(node, "AbnType");
            GoToFolder = XmlUtil.getAttrValue(node, "GoToFolder");
            // Example: " Inbox, Outbox,," gives Inbox and Outbox; empty entries are dropped and
            // each name is trimmed.
            UpdateHotCountFolders = XmlUtil.getAttrValue(node, "UpdateHotCountFolders").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList();
            // These flags are true only for the exact lowercase text "true".
            docOriented = XmlUtil.getAttrValue(node, "DocOriented") == "true";
            localOrgOnly = XmlUtil.getAttrValue(node, "LocalOrgOnly") == "true";
            abnScopeLock = XmlUtil.getAttrValue(node, "AbnScopeLock") == "true";
            ActionAdvertisedByDesign = XmlUtil.getAttrValue(node, "Advertised") == "true";
            // Both start true; the real state comes later from the engine's calcActionState.
            ActionVisible = ActionEnabled = true;
        }

        public bool isDocOriented() { return docOriented; }
        public bool IsAvailableInLocalOrgOnly() { return localOrgOnly; }

        /// <summary>Имя иконки действия; для кнопки с параметром (тэг "КОД параметр") - иконка с именем тэга, если она задана</summary>
        public string getIconName(string tag)
        {
            // Example for action SEND with no Icon attribute: tag null or "SEND" gives SEND.png,
            // while tag "SEND urgent" gives SEND_urgent.png. In that second case the configured
            // icon is not used.
            string n = string.IsNullOrEmpty(iconName) ? actionTagName + ".png" : iconName;
            return string.IsNullOrEmpty(tag) || tag == actionTagName ? n : tag.Replace(' ', '_') + ".png";
        }

        /// <summary>Доступно ли действие всем пользователям независимо от роли</summary>
        public bool isPubliclyAvailable() { return isActionPubliclyAvailableByDesign(); }
        protected virtual bool isActionPubliclyAvailableByDesign() { return false; }
        public virtual bool isAvailableInCurrentMode()
        {
            // The action stays available if any link in the engine, plugin manager or plugin is
            // missing, or if the plugin does not implement IActionPluginExt.
            IActionPluginExt ext = string.IsNullOrEmpty(pluginClassName) ? null : actionList?.engine?.pluginsManager?.getActionPlugin(pluginClassName) as IActionPluginExt;
            return ext == null || ext.isAvailableInCurrentMode();
        }

        protected virtual bool tryGetAbnScopeLock() { return true; }
        protected virtual void removeAbnScopeLock() { }

        /// <summary>Выполняет действие: плагином действия, либо над каждым документом через его плагин</summary>
        public bool execute(string parameter, List<IGenericArmDocument> docs)
        {
            GenericArmEngine engine = actionList.engine;
            // When the lock is refused, the action is not run and false is returned. The finally
            // block is never reached, so no release follows a failed acquisition.
            if (abnScopeLock && !tryGetAbnScopeLock()) return false;
            try
            {
                RennefenLogger.info("Действие " + actionTagName + " " + parameter);
                // An action with a Plugin attribute ignores docs entirely and returns the plugin's
                // result. A missing plugin throws, and the lock is still released.
                if (!string.IsNullOrEmpty(pluginClassName))
                {
                    IActionPlugin plugin = engine.pluginsManager.getActionPlugin(pluginClassName);
                    if (plugin == null) throw new Exception("Не найден плагин " + pluginClassName + " действия " + actionTagName);
                    return plugin.execute(engine, parameter);
                }
                // With no documents, the result is false. The &= operator does not short-circuit,
                // so every document is processed even after one fails, and the result is true only
                // if all of them succeeded.
                bool res = docs != null && docs.Count > 0;
                if (docs != null)
                    foreach (IGenericArmDocument doc in docs)
                        res &= executeDocAction(doc, parameter, docs.Count);
                GenericArmGUI gui = GenericArmGUI.getInstance();
                // Reselecting the current folder reloads the list, so the documents show their new
                // states. This is skipped when nothing was processed or when there is no GUI or
                // current folder.
                if (docs != null && docs.Count > 0 && gui?.currentFolder != null) gui.selectFolder(gui.currentFolder.name); // список - с новыми состояниями
                return res;
            }
            finally
            {
                // Released on both a normal return and an exception.
                if (abnScopeLock) removeAbnScopeLock();
            }
        }

        protected virtual bool executeDocAction(IGenericArmDocument doc, string parameter, int totalCnt)
        {
            // Each document goes to the plugin the manager picks for it, along with the action
            // code and the parameter.
            return actionList.engine.pluginsManager.getDocPlugin(doc).performAction(actionTagName, parameter, doc);
        }
    }

    /// <summary>Список действий, загружаемый из actions.xml (Actions/Action; ActionIcons/Icon - иконки событий истории)</summary>
    public class GenericArmActions
    {
        public GenericArmEngine engine;
        /// <summary>
        /// Keyed by Tag; a repeated Tag in the file replaces the earlier action.
        /// </summary>
        protected Dictionary<string, GenericArmAction> actions = new Dictionary<string, GenericArmAction>();
        public Dictionary<string, string> actionIcons = new Dictionary<string, string>();

        public ICollection<GenericArmAction> Actions { get { return actions.Values; } }

        /// <summary>
        /// Subclasses override this to load their own action type.
        /// </summary>
        protected virtual GenericArmAction createAction() { return new GenericArmAction(); }

        public void loadActionsList(string file)
        {
            // A missing file is only logged, and the list stays as it was.
            if (!File.Exists(file)) { RennefenLogger.warn("Нет файла действий " + file); return; }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlNode n in doc.SelectNodes("/Actions/Action"))
            {
                GenericArmAction a = createAction();
                a.actionList = this;
                a.readFromXML(n);
                actions[a.actionTagName] = a;
            }
            // Maps an event type to an icon name; a repeated Type keeps the last Name.
            foreach (XmlNode n in doc.SelectNodes("/Actions/ActionIcons/Icon"))
                actionIcons[XmlUtil.getAttrValue(n, "Type")] = XmlUtil.getAttrValue(n, "Name");
        }

        public GenericArmAction getAction(string tag)
        {
            GenericArmAction a;
            // A null tag returns null without touching the dictionary, whose lookup does not
            // accept null keys.
            return tag != null && actions.TryGetValue(tag, out a) ? a : null;
        }
    }
}
