/*
 * Scans the program's own assembly and every DLL in the Plugins folder next to the executable.
 * Each concrete class goes into a name-to-type table chosen by the first of the four plugin
 * attributes it carries; classes with none of them go to the virtual loadPlugin hook. Every
 * concrete class is also kept in allTypes by full name. The get methods create a fresh instance
 * from these tables on each call, so loadPlugins must run before any lookup. Document plugins
 * resolve from docPlugins, which only subclasses fill through addDocPlugin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Courier.NET.engine;
using MelveLin.GUI;
using MelveLin.util;

namespace MelveLin.engine
{
    /// <summary>
    /// Находит классы плагинов по атрибутам в сборке программы и в Plugins/*.dll. Плагины действий, столбцов, папок
    /// и фильтров ищутся по полному имени класса или по короткому; прочие атрибуты разбирает наследник (loadPlugin).
    /// </summary>
    public class GenericPluginsManager
    {
        /// <summary>
        /// True only while types are scanned and sorted; the finally block resets it even when a
        /// hook throws.
        /// </summary>
        public static bool pluginsLoadingInProgress;

        public GenericArmEngine Engine { get; set; }
        public GenericArmGUI Gui { get; set; }

        protected Dictionary<string, Type> docPlugins = new Dictionary<string, Type>();
        protected Dictionary<string, Type> columnFormatterPlugins = new Dictionary<string, Type>();
        protected Dictionary<string, Type> actionPlugins = new Dictionary<string, Type>();
        protected Dictionary<string, Type> treeFolderPlugins = new Dictionary<string, Type>();
        protected Dictionary<string, Type> filterPlugins = new Dictionary<string, Type>();
        protected Dictionary<string, Type> allTypes = new Dictionary<string, Type>();

        public void loadPlugins()
        {
            // The program's own assembly comes first, so its classes claim short names before
            // plugin DLLs do.
            List<Assembly> assemblies = new List<Assembly> { GetType().Assembly };
            string dir = Path.Combine(Application.StartupPath, "Plugins");
            // A DLL that fails to load is logged and skipped, and the remaining ones still load.
            if (Directory.Exists(dir))
                foreach (string dll in Directory.GetFiles(dir, "*.dll"))
                    try { assemblies.Add(Assembly.LoadFrom(dll)); }
                    catch (Exception ex) { RennefenLogger.error("Не удалось загрузить сборку плагинов " + dll, ex); }
            pluginsLoadingInProgress = true;
            try
            {
                // Distinct drops an assembly listed twice, so its classes are not sorted again.
                foreach (Assembly a in assemblies.Distinct())
                {
                    Type[] types;
                    // When some types cannot be loaded, the exception still carries the ones that
                    // could; nulls are removed and scanning goes on with those.
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                    foreach (Type t in types)
                    {
                        // Interfaces, structs and abstract classes are skipped, since Activator
                        // cannot create them.
                        if (!t.IsClass || t.IsAbstract) continue;
                        allTypes[t.FullName] = t;
                        // The chain stops at the first attribute found, inherited ones included,
                        // so a class marked both as action and column plugin is registered only as
                        // an action plugin.
                        if (t.IsDefined(typeof(PluginAttribute), true)) register(actionPlugins, t);
                        else if (t.IsDefined(typeof(ColumnPluginAttribute), true)) register(columnFormatterPlugins, t);
                        else if (t.IsDefined(typeof(TreeFolderPluginAttribute), true)) register(treeFolderPlugins, t);
                        else if (t.IsDefined(typeof(FilterPluginAttribute), true)) register(filterPlugins, t);
                        else loadPlugin(t);
                    }
                }
            }
            finally { pluginsLoadingInProgress = false; }
        }

        /// <summary>
        /// The full-name key is overwritten by a later class with the same full name, while the
        /// short-name key keeps the first class seen: with a.Report and then b.Report, "Report"
        /// stays a.Report.
        /// </summary>
        static void register(Dictionary<string, Type> plugins, Type t)
        {
            plugins[t.FullName] = t;
            if (!plugins.ContainsKey(t.Name)) plugins[t.Name] = t;
        }

        static object create(Dictionary<string, Type> plugins, string name)
        {
            Type t;
            // A null, blank or unknown name gives null; the name is trimmed first, so " Report "
            // finds "Report". Activator needs a public parameterless constructor.
            return name != null && plugins.TryGetValue(name.Trim(), out t) ? Activator.CreateInstance(t) : null;
        }

        /// <summary>
        /// Override point for classes without the four built-in attributes, for example to call
        /// addDocPlugin.
        /// </summary>
        protected virtual void loadPlugin(Type type) { }
        protected virtual void addDocPlugin(Type type) { }
        /// <summary>
        /// Dictionary.Add throws on a key already present, so a duplicate document plugin key makes
        /// the exception leave loadPlugins.
        /// </summary>
        protected virtual void addDocPlugin(Type type, IGenericDocPlugin plugin, string key) { docPlugins.Add(key, type); }

        public IActionPlugin getActionPlugin(string className) { return create(actionPlugins, className) as IActionPlugin; }
        public ITreeFolderPlugin getTreeFolderPlugin(string name) { return create(treeFolderPlugins, name) as ITreeFolderPlugin; }
        public IFilterPlugin getFolderFilterPlugin(string name) { return create(filterPlugins, name) as IFilterPlugin; }

        public IColumnPlugin getColumnFormatterPlugin(string name)
        {
            IColumnPlugin p = create(columnFormatterPlugins, name) as IColumnPlugin;
            // Each column plugin instance is initialised before it is handed out.
            if (p != null) p.init();
            return p;
        }

        /// <summary>Экземпляр любого класса из просмотренных сборок по полному имени</summary>
        public object getPluginByClassName(string className) { return create(allTypes, className); }

        /// <summary>Плагин документа по ключу "тип_код_версия", затем "тип_код" и "тип"</summary>
        protected IGenericDocPlugin getGenericDocPlugin(Dictionary<string, Type> plugins, string docType, string code, string version)
        {
            // The most specific key is tried first: for type "A", code "B" and version "1" the
            // keys are "A_B_1", then "A_B", then "A". Only the last key can be null, when docType
            // is null, and the check keeps that null out of TryGetValue, which would throw.
            foreach (string key in new[] { docType + "_" + code + "_" + version, docType + "_" + code, docType })
            {
                Type t;
                if (key != null && plugins.TryGetValue(key, out t)) return (IGenericDocPlugin)Activator.CreateInstance(t); // тип еще не задан - плагин по умолчанию
            }
            // Reached when none of the three keys is registered.
            return null;
        }

        /// <summary>
        /// Subclasses can replace the lookup; the public overload below goes through this method.
        /// </summary>
        protected virtual IGenericArmDocumentPlugin getDocPlugin(string docType, string code, string version)
        {
            return getGenericDocPlugin(docPlugins, docType, code, version) as IGenericArmDocumentPlugin;
        }

        public IGenericArmDocumentPlugin getDocPlugin(IGenericArmDocument doc)
        {
            IGenericArmDocumentPlugin p = getDocPlugin(doc.docType, doc.Code, doc.version);
            // The document is attached only when a plugin was found; otherwise the caller gets
            // null.
            p?.setDocument(doc);
            return p;
        }
    }
}
