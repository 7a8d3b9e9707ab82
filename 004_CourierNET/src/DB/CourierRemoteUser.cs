using MelveLin.engine;
using Courier.NET.engine;
using System.Data.Common;
using System.Data.SqlClient;
using MelveLin.util;
namespace Courier.NET.DB
{
    /// <summary>
    /// Сущность "Сотрудник дистанционного офиса"
    /// </summary>
    public class CourierRemoteUser : CourierUser
    {
        /// <summary>
        /// Таблица БД
        /// </summary>
        /// <returns></returns>
        public override string getTableName()
        {
            // The SQL CE adapter reads the base table. Other adapters read the V_REMOTE_USERS
            // view.
            if (CourierEngine.Instance.dbAdapter is CourierSQLCEDBAdapter)
            {
                return TABLE_NAME;
            }
            else
                return "V_REMOTE_USERS";
        }

        /// <summary>
        /// пустой конструктор
        /// </summary>
        public CourierRemoteUser() { }
    }
}
