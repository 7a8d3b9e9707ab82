/*
 * Gives database records a connection, taken from the engine singleton by the parameterless
 * constructor when the engine exists, or passed in explicitly. read rebuilds the record's field
 * map from the reader's current row, and the protected helpers fetch the engine's current
 * connection and adapter on every call.
 */
using System.Data.Common;
using Courier.NET.engine;
using System.Collections.Generic;
using System.Windows.Forms;
using Courier.NET.GUI;
using MelveLin.util;

namespace Courier.NET.DB
{
    /**
     * Базовый курьерский класс для построения структуры БД. Подробнее по структуре см сам класс
     */
    public abstract class ACourierDBRecord : AGenericDBRecord
    {
        public ACourierDBRecord()
        {
            // Without an engine instance the connection is left unset rather than failing.
            if (CourierEngine.Instance == null) return;
            this.connection = CourierEngine.Instance.getDBConnection();
        }

        public override void read(DbDataReader reader)
        {
            // A fresh dictionary drops values from any earlier read.
            this.dbFields = new Dictionary<string, object>();
            this.recordToHashMap(reader, this.dbFields);
        }

        public ACourierDBRecord(DbConnection conn)
        {
            this.connection = conn;
        }

        protected DbConnection getDbConnection()
        {
            return CourierEngine.Instance.getDBConnection();
        }

        protected ICourierDBAdapter getDbAdapter()
        {
            return CourierEngine.Instance.dbAdapter;
        }
    }
}
