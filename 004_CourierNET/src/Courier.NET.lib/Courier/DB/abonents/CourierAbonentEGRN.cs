using System.Collections.Generic;
using MelveLin.GUI;
using MelveLin.network;
using Courier.NET.GUI;
using MelveLin.util;
using System;
using Courier.NET.engine;
using System.Data.Common;
using Courier.NET.updates;

namespace Courier.NET.DB
{
    /// <summary>
    /// Класс-обертка для работы с контрагентами по ЕГРН.
    /// </summary>
    public class CourierAbonentEGRN: CourierAbonent
    {

        public CourierAbonentEGRN(DbConnection connection): base (connection) {
        }

        /// <summary>
        /// Формирует список доступных контрагентов для страхователя по ЕГРН.
        /// </summary>
        /// <returns></returns>
        public override List<CourierAbonent> getAvailableContragents()
        {
            string pfrCode = getExtProperty("КодУчасткаПФР");
            // Returns every УДЦ row plus the row whose code equals КодУчасткаПФР. Blocked rows are
            // not filtered out here.
            return getAll<CourierAbonent>("(ABN_TYPE='УДЦ' OR ABN_CODE=@param1) AND ABN_DELETED=0", ABN_CODE, pfrCode);
        }

        /// <summary>
        /// The server is looked up by the code in the EGRN_SOS property and must have type ЕГРН. If
        /// it is missing, an exception is thrown.
        /// </summary>
        public override CourierAbonent getMailServer()
        {
            //в БД ищем по коду серверу ЕГРН(SOS)
            CourierAbonent ca = get<CourierAbonent>("ABN_CODE=@param1 and ABN_TYPE='ЕГРН' AND ABN_DELETED=0 AND ABN_BLOCKED=0 ", getExtProperty("EGRN_SOS"));
            if (ca == null)
            {
                throw new Exception("Для абонента \"" + subjectIdentifier + "\" отсутствует транспортный сервер ЕГРН.");
            }
            return ca;
        }
    }
}
