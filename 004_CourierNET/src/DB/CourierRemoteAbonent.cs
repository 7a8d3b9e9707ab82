/*
 * Wraps an existing CourierAbonent as a remote abonent. Its table depends on the active database
 * adapter: with the SQL CE adapter it uses the inherited TABLE_NAME, otherwise the
 * V_REMOTE_ABONENTS view.
 */
using MelveLin.engine;
using Courier.NET.engine;
using System.Data.Common;
using System.Data.SqlClient;
using MelveLin.util;

namespace Courier.NET.DB
{
    //причастные
    /// <summary>
    /// Сущность "Причастный"
    /// </summary>
    public class CourierRemoteAbonent : CourierAbonent
    {
        /// <summary>
        /// Конструктор объекта на основе существующего
        /// </summary>
        /// <param name="abn"></param>
        public CourierRemoteAbonent(CourierAbonent abn)
        {
            // With stored row data, read() fills the mapped fields; otherwise only the fields
            // listed below are copied, so a new abonent field must be added to both paths.
            if (abn.dbFields != null)
            {
                read(abn.dbFields);
            }
            else
            {
                id = abn.Id;
                code = abn.code;
                Name = abn.Name;
                type = abn.type;
                email = abn.email;
                extendedInfo = abn.extendedInfo;
                CardId = abn.CardId;
                parentAbnId = abn.parentAbnId;
                subjectIdentifier = abn.subjectIdentifier;
                
            }
        }

        /// <summary>
        /// Таблица БД
        /// </summary>
        /// <returns></returns>
        public override string getTableName()
        {
            if (CourierEngine.Instance.dbAdapter is CourierSQLCEDBAdapter)
            {
                return TABLE_NAME;
            } 
            else
                return "V_REMOTE_ABONENTS";
        }
    }
}
