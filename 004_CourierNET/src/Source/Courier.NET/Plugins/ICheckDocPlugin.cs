/*
 * Contract for a document-checking plugin: it validates the current document or given bytes,
 * returns format errors as a list, checks the route and exposes an attachment property.
 */
using System.Collections.Generic;
using CourierNETLib;
using Courier.NET.DB;
using MelveLin.engine;
using com.rennefen.mns.formatchecker.intf;

namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагина для формирования документа
    /// </summary>
    public interface ICheckDocPlugin:IGenericDocPlugin
    {
        bool check();

        bool check(byte[] content);

        List<IMNSFormatError> getErrorList();

        bool checkRoute();

        CourierAttachment incorrectAttachment { get; set; }
    }
}
