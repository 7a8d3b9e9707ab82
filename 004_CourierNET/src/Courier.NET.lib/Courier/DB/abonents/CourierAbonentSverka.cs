/*
 * Account kind for the Сверка exchange. Its contragents are all live СверкаКонтрагент and
 * СверкаСервер records. The mail server is a live СверкаСервер, looked up only when the subject
 * identifier is longer than four characters. Automatic mail checks also require
 * БлокироватьРедактирование to be "true".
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
    public class CourierAbonentSverka: CourierAbonent
    {

        public CourierAbonentSverka(DbConnection connection): base (connection) {
        }

        /// <summary>
        /// Формирует список доступных контрагентов
        /// </summary>
        /// <returns></returns>
        public override List<CourierAbonent> getAvailableContragents()
        {
            return getAll<CourierAbonent>("(ABN_TYPE IN ('СверкаКонтрагент', 'СверкаСервер')) AND ABN_DELETED=0 AND ABN_BLOCKED=0", ABN_CODE);
        }

        public override CourierAbonent getMailServer()
        {
            CourierAbonent ca = null;
            // An identifier of four characters or fewer leaves ca null, so it goes straight to the
            // exception.
            if (subjectIdentifier.Length > 4)
            {
                ca = get<CourierAbonent>("ABN_TYPE='СверкаСервер' AND ABN_DELETED=0 AND ABN_BLOCKED=0 ");
            }

            if (ca == null)
            {
                throw new Exception("Отсутствует почтовый сервер, предназначенный для обмена документами по Сверке (обратитесь в Центр поддержки клиентов).");
            }
            return ca;
        }


        public override bool isAutoMailCheck()
        {
            // Both the base condition and the property must hold. The property is lowered first,
            // so "True" also passes.
            if (!base.isAutoMailCheck()) return false;
            else return this.getExtProperty("БлокироватьРедактирование").ToLower().Equals("true");
        }

    }
}
