/*
 * Contract for a document-creating plugin. The createDoc overloads add, in turn, type, code and
 * version, a document to clone, and a parameter dictionary, each returning a nullable int. The
 * plugin also lists available recipients and tests whether a single subscriber is allowed.
 */
using System.Collections.Generic;
using CourierNETLib;
using Courier.NET.DB;
using MelveLin.engine;

namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагина для формирования документа
    /// </summary>
    public interface ICreateDocPlugin:IGenericDocPlugin
    {

        /// <summary>
        /// создать документ с нужными параметрами
        /// </summary>
        /// <returns></returns>
        int? createDoc();

        int? createDoc(string doctype, string code, string version);

        int? createDoc(string doctype, string code, string version, CourierDocument docToClone);

        int? createDoc(string doctype, string code, string version, CourierDocument docToClone, Dictionary<string, object> parameters);

        List<CourierAbonent> getAvailableRecipients();

        bool isAvailableForAbonent(CourierAbonent abn);
    }
}
