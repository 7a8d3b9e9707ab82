using System.Xml;

namespace Courier.NET.engine
{
    /// <summary>
    /// Плагин, умеющий различать XML-теги для режима импорта-частичного импорта
    /// </summary>
    public interface IXMLFilterPlugin2 : IXMLFilterPlugin, IGenericDocPlugin
    {
        /// <summary>Можно ли осуществлять фильтрацию тэга по его имени</summary>
        /// <param name="tagName">Имя (локальное) тэга XML</param>
        /// <returns>true, если можно; false в противном случае</returns>
        bool isTagFilterable(string tagName);
        
        /// <summary>Приклеивает к узлу parentNode, если нужно, объект XmlNode, соответствующий фрагменту outerXml</summary>
        /// <param name="parentNode">Узел, к которому добавляем, если нужно</param>
        /// <param name="outerXml">XML-фрагмент, начинающийся с открывающего тэга (его имя ни с чем не сравнивается - следует перед вызовом проверить, что полученный тэг приемлем)</param>
        /// <returns>результат добавления (возможен null)</returns>
        XmlNode appendIfTagNeeded(XmlNode parentNode, string outerXml);
    }
}
