using System.Xml;

namespace Courier.NET.engine
{
    /// <summary>
    /// Плагин, умеющий различать XML-теги для режима импорта-частичного импорта
    /// </summary>
    public interface IXMLFilterPlugin : IGenericDocPlugin
    {
        /// <summary>Необходимо ли включать узел (handler вызывается по каждому дочернему)</summary>
        /// <param name="node">Узел из XML-файла для импорта</param>
        /// <returns>true, если необходимо; false в противном случае</returns>
        bool isTagNeeded(XmlNode node);

        /// <summary>Разрешено ли осуществлять фильтрацию узла</summary>
        /// <param name="node">Узел из XML-файла для импорта</param>
        /// <returns>true, если разрешено; false в противном случае</returns>
        bool isTagFilterable(XmlNode node);

        /// <summary>
        /// Открывает форму настроек режима обработки XML
        /// </summary>
        /// <returns></returns>
        bool showFilterForm();
    }
}
