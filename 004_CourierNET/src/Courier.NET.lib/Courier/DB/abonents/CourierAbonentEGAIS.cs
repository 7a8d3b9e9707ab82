/*
 * Builds the counterparty lookups for the alcohol-regulation exchange. The available list holds
 * every АлкоСервер abonent that is neither deleted nor blocked. The mail server is the АлкоСервер
 * record returned by the single-row lookup, and an exception is thrown when the database has none.
 */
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
    /// Класс-обертка для работы с контрагентами по РосАлкоРегулированию.
    /// </summary>
    public class CourierAbonentEGAIS: CourierAbonent
    {
        public CourierAbonentEGAIS(DbConnection connection): base (connection) {
        }

        public override List<CourierAbonent> getAvailableContragents()
        {
            return getAll<CourierAbonent>("(ABN_TYPE IN ('АлкоСервер')) AND ABN_DELETED=0 AND ABN_BLOCKED=0",ABN_CODE);
        }

        public override CourierAbonent getMailServer()
        {
            CourierAbonent ca = get<CourierAbonent>("ABN_TYPE='АлкоСервер' AND ABN_DELETED=0 AND ABN_BLOCKED=0 ");
            if (ca == null)
            {
                throw new Exception("В БД отсутствует Портал РосАлкоРегулирования!");
            }
            return ca;
        }

    }
}
