using System.Xml;
using MelveLin.util;
using MelveLin.engine;
using CourierNETLib;
using Courier.NET.DB;

namespace Courier.NET.engine
{
    /// <summary>
    /// Builds transport XML from database data, for sending out as an incoming document.
    /// </summary>
    public interface IFormatXMLGenerator
    {

        /// <summary>
        /// сгенерировать XML из данных БД для рассылки как входящего документа
        /// </summary>
        /// <returns></returns>
        XmlDocument generateXMLForTransport();
    }
}
