/*
 * Abonent variant that adds only the connection constructor and keeps all CourierAbonent
 * behaviour.
 */
using System.Data.Common;
using Courier.NET.DB;

namespace CourierNETLib.DB
{
    public class CourierAbonentCZNClient : CourierAbonent
    {
        public CourierAbonentCZNClient(DbConnection connection) : base(connection) { }
    }
}
