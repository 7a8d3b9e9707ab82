/*
 * Sorts plugin types found by the generic loader into per-role dictionaries keyed by a composite
 * document key, then serves plugin instances from them. loadPlugin routes each type by its
 * attribute. Document plugins are instantiated once to read their type, code, version and aliases,
 * then stored as types under keys of the form type_code_version for the first interface they
 * match. The role lookups build the same key and fall back to a Default* plugin when the base
 * lookup returns null; XML filters are the exception and yield null instead. Each lookup attaches
 * the CourierEngine singleton, and the document overloads also bind the document.
 */
using System;
using System.Collections.Generic;
using MelveLin.engine;
using Courier.NET.VisualComponents;
using Courier.NET.DB;

namespace Courier.NET.engine {
  /// <summary>
  /// Менеджер плагинов Курьер
  /// </summary>
  public class CourierPluginsManager:GenericPluginsManager {


    /// <summary>
    /// Добавление плагина по его типу.
    /// </summary>
    /// <param name="type">Тип плагина</param>
    protected override void loadPlugin(Type type) {
      //проверим, что у плагина есть атрибут плагина 
      if(type.IsDefined(typeof(CourierDocPluginAttribute), true)) {//плагин документа
        // The checks are exclusive and ordered: a type that carries the document attribute is
        // registered only as a document plugin, even if it also has a form attribute. A type with
        // none of the three attributes is ignored. Inherited attributes count because inherit is
        // true.
        addDocPlugin(type);
      } else if(type.IsDefined(typeof(CourierDocFormAttribute), true)) {//плагин формы отображения документа
        addDocFormPlugin(type);
      } else if(type.IsDefined(typeof(CourierAbnFormAttribute), true)) {//плагин для формы редактирования данных об абоненте
        addAbnFormPlugin(type);
      }
    }

    #region AbnForm

    /// <summary>
    /// карта типов
    /// </summary>
    protected Dictionary<string, Type> abnFormPlugins = new Dictionary<string, Type>();

    /// <summary>
    /// добавление плагина формы редактирования данных об абоненте
    /// </summary>
    /// <param name="type">Тип плагина</param>
    private void addAbnFormPlugin(Type type) {
      // A temporary instance is created only to read AbnType, so the class needs a public
      // parameterless constructor. Only the type is stored, and Add throws ArgumentException when
      // two plugins declare the same abonent type.
      ICourierAbnBaseForm plugin = (ICourierAbnBaseForm)(Activator.CreateInstance(type));
      string key = plugin.AbnType;
      abnFormPlugins.Add(key, type);
    }


    #endregion

    #region doc
    /// <summary>
    /// There is one map per plugin role; docPlugins and columnFormatterPlugins come from the base
    /// manager. All keys use the composite form built in addDocPlugin.
    /// </summary>
    protected Dictionary<string, Type> docCreatePlugins = new Dictionary<string, Type>();
    protected Dictionary<string, Type> docImportPlugins = new Dictionary<string, Type>();
    protected Dictionary<string, Type> docCheckPlugins = new Dictionary<string, Type>();
    protected Dictionary<string, Type> docEditPlugins = new Dictionary<string, Type>();
    protected Dictionary<string, Type> docSignPlugins = new Dictionary<string, Type>();
    protected Dictionary<string, Type> docExportPlugins = new Dictionary<string, Type>();
    protected Dictionary<string, Type> docXmlFilterPlugins = new Dictionary<string, Type>();
    protected Dictionary<string, Type> docExchangePlugins = new Dictionary<string, Type>();


    /// <summary>
    /// добавление плагина документа
    /// </summary>
    /// <param name="type">тип плагина</param>
    protected override void addDocPlugin(Type type) {
      // Empty parts are skipped without leaving a stray separator. For example, doc type "X" with
      // code "01" and an empty version gives the key "X_01". An empty code with version "2" gives
      // "X_2".
      IGenericDocPlugin plugin = (IGenericDocPlugin)(Activator.CreateInstance(type));
      string key = plugin.getPluginDocType();
      if(!String.IsNullOrEmpty(plugin.getPluginCode()))
        key += "_" + plugin.getPluginCode();
      if(!String.IsNullOrEmpty(plugin.getPluginVersion()))
        key += "_" + plugin.getPluginVersion();
      addDocPlugin(type, plugin, key);

      // Each alias gets the same code and version suffix, so one plugin type answers for several
      // document types. With alias "Y", code "01" and no version, the type is also stored under
      // "Y_01". A null alias list means the type is registered under its own doc type only.
      List<string> aliases = plugin.getPluginAliasTypes();
      if(aliases == null)
        return;

      foreach(string alias in aliases) {
        key = alias;
        if(!String.IsNullOrEmpty(plugin.getPluginCode()))
          key += "_" + plugin.getPluginCode();
        if(!String.IsNullOrEmpty(plugin.getPluginVersion()))
          key += "_" + plugin.getPluginVersion();
        addDocPlugin(type, plugin, key);
      }
    }


    /// <summary>
    /// добавление плагина документа
    /// </summary>
    /// <param name="type">тип плагина</param>
    protected override void addDocPlugin(System.Type type, IGenericDocPlugin plugin, string dt) {
      // The first interface that matches in this order decides the map. A class implementing
      // several plugin interfaces is therefore registered once, under the earliest match. A plugin
      // matching none of them is skipped without an error.
      Dictionary<string, System.Type> destPlugins = null;
      try {
        if(plugin is IDocumentPlugin) {
          destPlugins = docPlugins;
        } else if(plugin is ICreateDocPlugin) {
          destPlugins = docCreatePlugins;
        } else if(plugin is IImportDocPlugin) {
          destPlugins = docImportPlugins;
        } else if(plugin is ICheckDocPlugin) {
          destPlugins = docCheckPlugins;
        } else if(plugin is IEditDocPlugin) {
          destPlugins = docEditPlugins;
        } else if(plugin is ISignDocPlugin) {
          destPlugins = docSignPlugins;
        } else if(plugin is IExportDocPlugin) {
          destPlugins = docExportPlugins;
        } else if(plugin is IExchangeDocPlugin) {
          destPlugins = docExchangePlugins;
        } else if(plugin is IXMLFilterPlugin) {
          destPlugins = docXmlFilterPlugins;
        } else if(plugin is MelveLin.engine.IColumnPlugin) {   // этот анализ после IExportDocPlugin - чтобы компонент плагина был с форматером, но формат задавал как у плагина
          destPlugins = columnFormatterPlugins;
        }
        if(destPlugins!=null)
          destPlugins.Add(dt, type);
      } catch(Exception ex) {
        // Add throws when the key already exists. The handler rethrows with the plugin class name,
        // the key and the type already stored under that key when it can be read, and keeps the
        // original exception as inner.
        string alreadyAdded = "";
        if(destPlugins != null)
          alreadyAdded = destPlugins[dt]?.FullName ?? "";
        if(!String.IsNullOrEmpty(alreadyAdded)) {
          alreadyAdded = "\r\n(уже имеется плагин " + alreadyAdded + ")";
        }
        throw new System.Exception("Ошибка добавления плагина " + plugin.GetType().Name + " с ключом "+dt +": "+ex.Message + alreadyAdded, ex);
      }
    }   

    #endregion

    #region docform
    protected Dictionary<string, Type> docFormPlugins = new Dictionary<string, Type>();

    /// <summary>
    /// добавление плагина формы отображения документа
    /// </summary>
    /// <param name="type">Тип плагина</param>
    private void addDocFormPlugin(Type type) {
      // Uses the same key scheme as document plugins, built from DocType, DocCode and DocVersion,
      // but has no aliases. A duplicate key makes Add throw.
      ICourierDocumentBaseForm plugin = (ICourierDocumentBaseForm)(Activator.CreateInstance(type));
      string key = plugin.DocType;
      if (!String.IsNullOrEmpty(plugin.DocCode))
        key += "_" + plugin.DocCode;
      if (!String.IsNullOrEmpty(plugin.DocVersion))
        key += "_" + plugin.DocVersion;
      docFormPlugins.Add(key, type);
    }

    /// <summary>
    /// Builds the key exactly as addDocFormPlugin does, so a form is found only when type, code and
    /// version all match; there is no fallback to a shorter key. A missing key and a failing
    /// constructor both end in null. A new form instance is created on each call.
    /// </summary>
    public ICourierDocumentBaseForm getDocFormPlugin(string docType, string code, string version) {
      string dt = docType;
      Type type = null;
      if (!String.IsNullOrEmpty(code))
        dt += "_" + code;
      if (!String.IsNullOrEmpty(version))
        dt += "_" + version;
      try {
        type = docFormPlugins[dt];
        return (ICourierDocumentBaseForm)Activator.CreateInstance(type);
      } catch (Exception) {
        return null;
      }
    }

    /// <summary>
    /// Looks up the form by abn.type. When no form is registered, or creating it fails, it returns
    /// the built-in EditAbonentForm with the abonent already set. A plugin form found here is given
    /// only the engine, not the abonent.
    /// </summary>
    public ICourierAbnBaseForm getAbonentEditFormPlugin(CourierAbonent abn) {
        string tp = abn.type;
        ICourierAbnBaseForm frm = null;
        try
        {
            Type type = abnFormPlugins[tp];
            frm = (ICourierAbnBaseForm)Activator.CreateInstance(type);
        }
        catch (Exception)
        {
            return new Courier.NET.EditAbonentForm() {Abonent= abn, Engine = CourierEngine.Instance};
        }
        frm.Engine = CourierEngine.Instance;
        return frm;
    }
    #endregion
    

    #region facade 

    /// <summary>
    /// Searches docPlugins, which addDocPlugin fills only with IDocumentPlugin implementers. Unlike
    /// the other role lookups, it does not call setPluginDocTypeToAlias.
    /// </summary>
    protected override IGenericArmDocumentPlugin getDocPlugin(string docType, string code, string version) {
      IGenericDocPlugin plug = base.getGenericDocPlugin(docPlugins, docType, code, version);
      if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
        plug = new DefaultDocumentPlugin();
      plug.setEngine(CourierEngine.Instance);
      return plug as IDocumentPlugin;
    }

    public ICreateDocPlugin getCreateDocPlugin(string docType, string code, string version) {
      IGenericDocPlugin plug = base.getGenericDocPlugin(docCreatePlugins, docType, code, version);
      if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
        plug = new DefaultCreateDocPlugin();
      plug.setEngine(CourierEngine.Instance);
      // Hands the requested docType to the plugin after the engine is attached. The import, check,
      // XML filter, edit, sign, export and exchange lookups do the same.
      plug.setPluginDocTypeToAlias(docType);
      return plug as ICreateDocPlugin;
    }

    public IImportDocPlugin getImportDocPlugin(string docType, string code, string version) {
        IGenericDocPlugin plug = base.getGenericDocPlugin(docImportPlugins, docType, code, version);
        if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
            plug = new DefaultImportDocPlugin();
        plug.setEngine(CourierEngine.Instance);
        plug.setPluginDocTypeToAlias(docType);
        return plug as IImportDocPlugin;
    }

    /// <summary>
    /// The string overloads of check, sign, export and exchange are protected, so outside callers
    /// reach them through the document overloads. Those overloads read docType, Code and version
    /// from the document and then bind it with setDocument.
    /// </summary>
    protected ICheckDocPlugin getCheckDocPlugin(string docType, string code, string version) {
      IGenericDocPlugin plug = base.getGenericDocPlugin(docCheckPlugins, docType, code, version);
      if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
        plug = new DefaultCheckDocPlugin();
      plug.setEngine(CourierEngine.Instance);
      plug.setPluginDocTypeToAlias(docType);
      return plug as ICheckDocPlugin;
    }

    public ICheckDocPlugin getCheckDocPlugin(IGenericArmDocument doc)
    {
        ICheckDocPlugin plugin = getCheckDocPlugin(doc.docType, doc.Code, doc.version);
        plugin.setDocument(doc);
        return plugin;
    }

    /// <summary>
    /// Returns null instead of a default when no XML filter is registered. Callers must check for
    /// null, as the document overload does before it binds the document.
    /// </summary>
    public IXMLFilterPlugin getXmlFilterDocPlugin(string docType, string code, string version) {
        IGenericDocPlugin plug = base.getGenericDocPlugin(docXmlFilterPlugins, docType, code, version);
        if (plug == null)  // по умолчанию в курьере плагин не определен
            return null;
        plug.setEngine(CourierEngine.Instance);
        plug.setPluginDocTypeToAlias(docType);
        return plug as IXMLFilterPlugin;
    }

    public IXMLFilterPlugin getXmlFilterDocPlugin(IGenericArmDocument doc) {
        IXMLFilterPlugin plugin = getXmlFilterDocPlugin(doc.docType, doc.Code, doc.version);
        if (plugin != null)
            plugin.setDocument(doc);
        return plugin;
    }

    public IEditDocPlugin getEditDocPlugin(string docType, string code, string version) {
      IGenericDocPlugin plug = base.getGenericDocPlugin(docEditPlugins, docType, code, version);
      if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
        plug = new DefaultEditDocPlugin();
      plug.setEngine(CourierEngine.Instance);
      plug.setPluginDocTypeToAlias(docType);
      return plug as IEditDocPlugin;
    }

    public IEditDocPlugin getEditDocPlugin(IGenericArmDocument doc) {
      IEditDocPlugin plugin = getEditDocPlugin(doc.docType, doc.Code, doc.version);
      plugin.setDocument(doc);
      return plugin;
    }

    protected ISignDocPlugin getSignDocPlugin(string docType, string code, string version) {
      IGenericDocPlugin plug = base.getGenericDocPlugin(docSignPlugins, docType, code, version);
      if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
        plug = new DefaultSignDocPlugin();
      plug.setEngine(CourierEngine.Instance);
      plug.setPluginDocTypeToAlias(docType);
      return plug as ISignDocPlugin;
    }
    public ISignDocPlugin getSignDocPlugin(IGenericArmDocument doc) {
      ISignDocPlugin plugin = getSignDocPlugin(doc.docType, doc.Code, doc.version);
      plugin.setDocument(doc);
      return plugin;
    }

    protected IExportDocPlugin getExportDocPlugin(string docType, string code, string version) {
      IGenericDocPlugin plug = base.getGenericDocPlugin(docExportPlugins, docType, code, version);
      if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
        plug = new DefaultExportDocPlugin();
      plug.setEngine(CourierEngine.Instance);
      plug.setPluginDocTypeToAlias(docType);
      return plug as IExportDocPlugin;
    }

    public IExportDocPlugin getExportDocPlugin(IGenericArmDocument doc) {
      IExportDocPlugin plugin = getExportDocPlugin(doc.docType, doc.Code, doc.version);
      (plugin as IGenericDocPlugin).setDocument(doc);
      return plugin;
    }


    protected IExchangeDocPlugin getExchangeDocPlugin(string docType, string code, string version) {
      IGenericDocPlugin plug = base.getGenericDocPlugin(docExchangePlugins, docType, code, version);
      if (plug == null)  // по умолчанию в курьере плагин не определен, а вся обработка идет через DefaultDocumentPlugin
        plug = new DefaultExchangeDocPlugin();
      plug.setEngine(CourierEngine.Instance);
      plug.setPluginDocTypeToAlias(docType);
      return plug as IExchangeDocPlugin;
    }

    public IExchangeDocPlugin getExchangeDocPlugin(IGenericArmDocument doc) {
      IExchangeDocPlugin plugin = getExchangeDocPlugin(doc.docType, doc.Code, doc.version);
      plugin.setDocument(doc);
      return plugin;
    }

    #endregion facade

  }

}
