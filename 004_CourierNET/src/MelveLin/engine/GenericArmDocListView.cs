/*
 * Models document list layouts loaded from an XML file of ListView nodes. GenericArmDocListViews
 * builds one GenericArmDocListView per node, with its columns and default sort. getListView looks
 * a view up by name and attaches the column plugins. getRowData turns a document's database fields
 * into display cells through those plugins. Subclasses supply view creation, plugin lookup, row
 * queries and state persistence.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using Courier.NET.engine;
using MelveLin.util;

namespace MelveLin.engine
{
    /// <summary>Строка списка документов: документ и ячейки по столбцам вида списка</summary>
    public class CourierListRow
    {
        public IGenericArmDocument doc;
        public List<CourierDocListColumn.CourierDocListCell> cells;

        public CourierListRow(IGenericArmDocument doc, List<CourierDocListColumn.CourierDocListCell> cells)
        {
            this.doc = doc;
            this.cells = cells;
        }
    }

    /// <summary>Вид списка документов (ListView в ListViews.xml): столбцы и сортировка; состояние сохраняется между сеансами</summary>
    [Serializable]
    public abstract class GenericArmDocListView : ICloneable
    {
        public string name;
        public List<CourierDocListColumn> Columns = new List<CourierDocListColumn>();
        public string SortColumn;
        public bool SortOrderAsc = true;
        /// <summary>
        /// Excluded from serialization, so a deserialized view has no back-reference until one is
        /// assigned.
        /// </summary>
        [NonSerialized] public GenericArmDocListViews listViews;

        public abstract IColumnPlugin getColumnFormatterPlugin(string plugin);
        public abstract List<CourierListRow> getDocuments(DbConnection conn, string query, Dictionary<string, object> parameters);

        /// <summary>Создает плагины форматирования столбцов</summary>
        public void init()
        {
            // Only columns that have a plugin name but no formatter yet are resolved, so repeated
            // calls are cheap. A name that resolves to null is logged and looked up again, with
            // another warning, on every later call.
            foreach (CourierDocListColumn c in Columns)
                if (c.formatter == null && !string.IsNullOrEmpty(c.plugin))
                {
                    c.formatter = getColumnFormatterPlugin(c.plugin);
                    if (c.formatter == null) RennefenLogger.warn("Не найден плагин столбца " + c.plugin);
                }
        }

        /// <summary>Ячейки строки документа: значение поля выборки, оформленное плагином столбца (или как есть)</summary>
        public List<CourierDocListColumn.CourierDocListCell> getRowData(IGenericArmDocument doc)
        {
            init();
            var res = new List<CourierDocListColumn.CourierDocListCell>();
            foreach (CourierDocListColumn c in Columns)
            {
                if (c.formatter != null && !c.formatter.isVisibleInCurrentMode()) continue; // как в столбцах списка (updateListViewColumns)
                object val = null;
                // c.name ?? "" avoids passing a null key, which Dictionary rejects. A missing
                // field, null dbFields or an unnamed column leaves val null, and the default cell
                // then shows an empty string.
                if (doc.dbFields != null) doc.dbFields.TryGetValue(c.name ?? "", out val);
                CourierDocListColumn.CourierDocListCell cell = c.formatter != null ? c.formatter.getCellData(val, doc)
                    : new CourierDocListColumn.CourierDocListCell(val == null ? "" : val.ToString()) { dbValue = val };
                res.Add(cell);
            }
            return res;
        }

        public object Clone()
        {
            // Shallow copy: the clone gets its own column list, so adding or removing columns
            // leaves the original alone, but the column objects and their formatters are shared.
            GenericArmDocListView v = (GenericArmDocListView)MemberwiseClone();
            v.Columns = new List<CourierDocListColumn>(Columns);
            return v;
        }
    }

    /// <summary>
    /// Registry of views: listviews keeps file order and listviewMap gives lookup by name.
    /// </summary>
    public abstract class GenericArmDocListViews
    {
        protected List<GenericArmDocListView> listviews = new List<GenericArmDocListView>();
        protected Dictionary<string, GenericArmDocListView> listviewMap = new Dictionary<string, GenericArmDocListView>();

        protected abstract GenericArmDocListView createDocListView();
        public abstract string saveState(string previousState);
        public abstract void loadState(string state);

        public void loadFromXML(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Clearing happens after doc.Load, so an XML that fails to load throws and leaves the
            // previous set of views intact.
            listviews.Clear();
            listviewMap.Clear();
            foreach (XmlNode n in doc.SelectNodes("/ListViews/ListView"))
            {
                GenericArmDocListView v = createDocListView();
                v.name = XmlUtil.getAttrValue(n, "Name");
                v.SortColumn = XmlUtil.getAttrValue(n, "SortColumn");
                // Ascending only for the exact lowercase "true" or the "true" default; values such
                // as "True" or "1" give descending.
                v.SortOrderAsc = XmlUtil.getAttrValue(n, "SortAsc", "true") == "true";
                foreach (XmlNode cn in n.SelectNodes("Column"))
                    v.Columns.Add(new CourierDocListColumn
                    {
                        name = XmlUtil.getAttrValue(cn, "Name"),
                        title = XmlUtil.getAttrValue(cn, "Title"),
                        plugin = XmlUtil.getAttrValue(cn, "Plugin"),
                        width = XmlUtil.getIntAttrValue(cn, "Width", 100),
                        displayIndex = v.Columns.Count
                    });
                listviews.Add(v);
                // A duplicate Name overwrites the map entry, so getListView returns the later view
                // while listviews keeps both.
                listviewMap[v.name] = v;
            }
        }

        public GenericArmDocListView getListView(string name)
        {
            GenericArmDocListView v;
            // A null or unknown name returns null instead of throwing.
            if (name == null || !listviewMap.TryGetValue(name, out v)) return null;
            v.init(); // видимость столбцов решают их плагины - они нужны уже для заголовков списка
            return v;
        }
    }

    public interface IColumnPlugin
    {
        void init();
        bool isVisibleInCurrentMode();
        CourierDocListColumn.CourierDocListCell getCellData(object val, IGenericArmDocument doc);
    }

    /// <summary>Плагин столбца: текст ячейки (formatLine) и, при необходимости, иконка</summary>
    public abstract class AbstractColumnPlugin : IColumnPlugin
    {
        public virtual void init() { }
        public virtual bool isVisibleInCurrentMode() { return true; }
        public abstract string formatLine(object val, IGenericArmDocument doc);
        public virtual bool isWithIcon() { return false; }
        public virtual string getIconName(object val, IGenericArmDocument doc) { return null; }

        public virtual CourierDocListColumn.CourierDocListCell getCellData(object val, IGenericArmDocument doc)
        {
            // The icon name is requested only when isWithIcon returns true; dbValue keeps the raw
            // value alongside the formatted text.
            return new CourierDocListColumn.CourierDocListCell(formatLine(val, doc), isWithIcon() ? getIconName(val, doc) : null) { dbValue = val };
        }
    }

    /// <summary>Столбец даты: ДД.ММ.ГГГГ ЧЧ:ММ; ключ сортировки - ГГГГММДДЧЧММСС</summary>
    [ColumnPlugin]
    public class DateColumnPlugin : AbstractColumnPlugin
    {
        public override string formatLine(object val, IGenericArmDocument doc)
        {
            // Any non-DateTime value, including null and DBNull, gives an empty cell.
            return val is DateTime ? ((DateTime)val).ToString("dd.MM.yyyy HH:mm") : "";
        }

        public string getSortTagValue(object val, IGenericArmDocument doc)
        {
            // Fixed-width, year-first digits make plain string comparison follow time order down
            // to the second, which the day-first display text does not.
            return val is DateTime ? ((DateTime)val).ToString("yyyyMMddHHmmss") : "";
        }
    }
}
