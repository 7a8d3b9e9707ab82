/*
 * Abonent variant that adds only the connection constructor and inherits everything else
 * unchanged.
 */
using System.Data.Common;
using Courier.NET.DB;

namespace CourierNETLib.DB
{
    public class CourierAbonentCZNServer : CourierAbonent
    {
        public CourierAbonentCZNServer(DbConnection connection) : base(connection) { }
    }
}
