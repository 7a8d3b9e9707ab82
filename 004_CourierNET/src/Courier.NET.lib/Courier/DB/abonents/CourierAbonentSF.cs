/*
 * Account kind for the СФ exchange that has no selectable contragents, so its available list is
 * always empty. The mail server is the live СерверСФ record returned by the single-row lookup. An
 * exception is thrown when the database holds none.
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
    /// Класс-обертка для работы с контрагентами по Сверке.
    /// </summary>
    public class CourierAbonentSF: CourierAbonent
    {

        public CourierAbonentSF(DbConnection connection): base (connection) {
        }

        /// <summary>
        /// Формирует список доступных контрагентов
        /// </summary>
        /// <returns></returns>
        public override List<CourierAbonent> getAvailableContragents()
        {
            return new List<CourierAbonent>();
        }

        public override CourierAbonent getMailServer()
        {
            CourierAbonent ca = get<CourierAbonent>("ABN_TYPE='СерверСФ' AND ABN_DELETED=0 AND ABN_BLOCKED=0 ");
            if (ca == null)
            {
                throw new Exception("В БД отсутствует Сервер СФ!");
            }
            return ca;
        }
    }
}
