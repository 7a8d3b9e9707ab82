/*
 * Loads document folder definitions from an XML file. Var nodes fill a static variable table. Each
 * Folder node becomes a GenericArmFolder whose queries have their ${Name} references replaced, and
 * whose filter and tree plugins come from the engine's plugin manager. Because the table is
 * static, variables from every loaded file are shared, and a later definition replaces an earlier
 * one with the same name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using MelveLin.util;

namespace MelveLin.engine
{
    /// <summary>Папка документов (узел Folder в folders.xml): запрос выборки, запрос счетчика, вид списка, фильтр</summary>
    public class GenericArmFolder
    {
        public enum FolderDirections { input, output, both }

        public string name, title, iconName, listViewType, sqlQuery, sqlQueryHotCount, url;
        public FolderDirections Direction = FolderDirections.both;
        public IFilterPlugin filterPlugin;
        public ITreeFolderPlugin treeFolderPlugin;
    }

    /// <summary>
    /// Папки из folders.xml. Переменные (Var Name Value) подставляются в запросы вместо ${Name}; они общие для всех
    /// списков папок и доступны через resolveVariables.
    /// </summary>
    public class GenericArmFolders
    {
        protected static Dictionary<string, string> variables = new Dictionary<string, string>();
        protected List<GenericArmFolder> folders = new List<GenericArmFolder>();

        public GenericArmEngine Engine { get; protected set; }
        public List<GenericArmFolder> Folders { get { return folders; } }

        public GenericArmFolders(GenericArmEngine engine) { Engine = engine; }

        public virtual IFilterPlugin getFolderFilterPlugin(string filterName) { return Engine.pluginsManager.getFolderFilterPlugin(filterName); }
        public virtual ITreeFolderPlugin getTreeFolderPlugin(string filterName) { return Engine.pluginsManager.getTreeFolderPlugin(filterName); }

        /// <summary>Подставляет значения переменных ${Name} (переменные могут ссылаться друг на друга)</summary>
        public static string resolveVariables(string sql)
        {
            if (sql == null) return null;
            // Repeats the substitution so that values containing another ${...} are expanded too,
            // for up to 10 passes. An unknown name stays in place, and a cycle where A refers to
            // ${B} and B refers to ${A} simply stops after the tenth pass.
            for (int depth = 0; depth < 10 && sql.Contains("${"); depth++)
                sql = Regex.Replace(sql, @"\$\{(\w+)\}", m => variables.ContainsKey(m.Groups[1].Value) ? variables[m.Groups[1].Value] : m.Value);
            return sql;
        }

        public void loadFromXML(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // All Var nodes are read before any folder, so every Query in the file can use them
            // wherever the Var nodes appear.
            foreach (XmlNode v in doc.SelectNodes("/Folders/Var"))
                variables[XmlUtil.getAttrValue(v, "Name")] = XmlUtil.getAttrValue(v, "Value");
            // Only the folder list is cleared; variables from earlier loads remain.
            folders.Clear();
            foreach (XmlNode n in doc.SelectNodes("/Folders/Folder"))
            {
                GenericArmFolder f = new GenericArmFolder();
                f.name = XmlUtil.getAttrValue(n, "Name");
                f.title = XmlUtil.getAttrValue(n, "Title", f.name);
                f.iconName = XmlUtil.getAttrValue(n, "Icon");
                f.listViewType = XmlUtil.getAttrValue(n, "ListView");
                f.url = XmlUtil.getAttrValue(n, "URL");
                f.sqlQuery = resolveVariables(XmlUtil.getAttrValue(n, "Query"));
                f.sqlQueryHotCount = resolveVariables(XmlUtil.getAttrValue(n, "HotCountQuery"));
                // Enum.Parse is case-sensitive and throws on an unknown value, which aborts the
                // load with the folders read so far already in the list.
                f.Direction = (GenericArmFolder.FolderDirections)Enum.Parse(typeof(GenericArmFolder.FolderDirections), XmlUtil.getAttrValue(n, "Direction", "both"));
                string filter = XmlUtil.getAttrValue(n, "Filter");
                // An empty attribute leaves the plugin null; a non-empty one is looked up through
                // the overridable getters above.
                if (filter != "") f.filterPlugin = getFolderFilterPlugin(filter);
                string tree = XmlUtil.getAttrValue(n, "TreePlugin");
                if (tree != "") f.treeFolderPlugin = getTreeFolderPlugin(tree);
                folders.Add(f);
            }
        }

        public GenericArmFolder getFolder(string name)
        {
            // Returns the first folder with that name, or null if there is none.
            return folders.Find(f => f.name == name);
        }
    }

    /// <summary>Узел дерева папок, видимый всегда (наследники ограничивают режимы)</summary>
    [TreeFolderPlugin]
    public class DefaultTreeFolderPlugin : ITreeFolderPlugin
    {
        public virtual bool isVisibleInCurrentMode() { return true; }
    }
}
