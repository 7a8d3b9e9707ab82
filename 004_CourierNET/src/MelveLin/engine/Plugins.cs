using System;
using System.Collections.Generic;

namespace MelveLin.engine
{
    /// <summary>Плагин-обработчик действия (actions.xml, атрибут Plugin)</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute { }
    /// <summary>Плагин форматирования столбца списка документов</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ColumnPluginAttribute : Attribute { }
    /// <summary>Плагин узла дерева папок</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TreeFolderPluginAttribute : Attribute { }
    /// <summary>Плагин панели фильтра папки</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FilterPluginAttribute : Attribute { }

    public interface IActionPlugin
    {
        bool execute(GenericArmEngine engine, string parameter);
    }

    /// <summary>Действие, которое само решает, доступно ли оно в текущем режиме</summary>
    public interface IActionPluginExt : IActionPlugin
    {
        bool isAvailableInCurrentMode();
    }

    public interface IGenericArmDocument
    {
        int Id { get; }
        Dictionary<string, object> dbFields { get; set; }
        string state { get; set; }
        string extState { get; set; }
        string docType { get; }
        string Code { get; }
        string version { get; set; }
        string filename { get; set; }
        string description { get; }
        int? relatedOriginalDocId { get; set; }
        bool hasAttachments { get; set; }
        string getDocContentXML();
        /// <summary>входящий документ ещё не просмотрен</summary>
        bool isUnread();
    }

    public interface IGenericArmAbonent { }

    /// <summary>Плагин документа, через который движок выполняет действия над документом</summary>
    public interface IGenericArmDocumentPlugin : Courier.NET.engine.IGenericDocPlugin
    {
        bool isActionEnabled(string actionName);
        bool isActionVisible(string actionName);
        bool isActionAdvertised(string actionName);
        bool performAction(string actionName, string parameter = "", params object[] targets);
    }

    public interface ITreeFolderPlugin
    {
        bool isVisibleInCurrentMode();
    }

    public interface IFilterPlugin
    {
        void setGUIEnabled(bool enabled);
        string getSQLFilterExpression();
        Dictionary<string, object> getSQLFilterParams();
        /// <summary>исходное состояние фильтра</summary>
        void init();
        /// <summary>отбор за период (конец не задан - по сегодняшний день)</summary>
        void setCustomPeriod(DateTime? begin, DateTime? end);
    }
}

namespace Courier.NET.engine
{
    using MelveLin.engine;

    /// <summary>Плагин документа (тип, код, версия)</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CourierDocPluginAttribute : Attribute { }

    /// <summary>Форма редактирования данных учетной записи своего типа</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CourierAbnFormAttribute : Attribute { }

    public interface IGenericDocPlugin
    {
        Dictionary<string, object> multiDocContext { get; set; }
        bool multiDocAbort { get; set; }
        string getPluginDocType();
        string getPluginCode();
        string getPluginVersion();
        List<string> getPluginAliasTypes();
        void setPluginDocTypeToAlias(string alias);
        void setEngine(GenericArmEngine engine);
        GenericArmEngine getEngine();
        void setDocument(IGenericArmDocument document);
        IGenericArmDocument getDocument();
    }
}
