using System.Xml;

namespace Courier.NET.engine
{
    /// <summary>
    /// Базовый генератор XML документа для отправки: пустой документ формата (объявление XML в кодировке форматов ФНС);
    /// наследники (генераторы конкретных форм) строят в нём корневой элемент по данным формы.
    /// </summary>
    public class BasicFormatXMLGenerator : IFormatXMLGenerator
    {
        public virtual XmlDocument generateXMLForTransport()
        {
            XmlDocument ret = new XmlDocument();
            ret.AppendChild(ret.CreateXmlDeclaration("1.0", "windows-1251", null));
            return ret;
        }
    }
}
