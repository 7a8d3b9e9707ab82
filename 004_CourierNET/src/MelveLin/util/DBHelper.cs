/*
 * Runs SQL through the engine's shared connection. The prepare method takes the open connection
 * from DBEngine, creates a command carrying the adapter's timeout and binds positional arguments
 * as @param1..@paramN. DBEngine must be set before any call that goes through prepare; the
 * executeScalar overload that takes a connection and transaction uses DBEngine only for the
 * timeout. Scalar results turn null or DBNull into default(T) and convert other values with
 * Convert.ChangeType. Queries return each row as a dictionary keyed by column name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using MelveLin.engine;

namespace MelveLin.util
{
    /// <summary>
    /// Выполнение SQL через соединение движка: параметры запросов именуются @param1..@paramN.
    /// </summary>
    public static class DBHelper
    {
        public static GenericArmEngine DBEngine { get; set; }
        public static string ConnectionString { get; set; }

        public static DbProviderFactory dbFactory
        {
            // This needs DBEngine to be set, and it returns the provider factory of the engine's
            // current adapter.
            get { return DBEngine.getDBAdapter().Factory; }
        }

        public static DbCommand createCommand(string sql, DbConnection conn)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // A timeout is set only when one is configured above 0; otherwise the provider's
            // default stays.
            if (DBEngine != null && DBEngine.dbAdapter != null && DBEngine.dbAdapter.CommandTimeout > 0)
                cmd.CommandTimeout = DBEngine.dbAdapter.CommandTimeout;
            return cmd;
        }

        public static DbParameter addWithValue(DbCommand cmd, string name, object value)
        {
            DbParameter p = cmd.CreateParameter();
            // The @ prefix is added when it is missing, so "param1" becomes "@param1".
            p.ParameterName = name.StartsWith("@") ? name : "@" + name;
            // A null value becomes DBNull.Value so that it is sent as SQL NULL.
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
            return p;
        }

        static DbCommand prepare(string sql, object[] prms)
        {
            DbCommand cmd = createCommand(sql, DBEngine.getDBConnection());
            // For example, execute("... WHERE A=@param1 AND B=@param2", 5, "x") binds @param1=5
            // and @param2="x".
            for (int i = 0; i < prms.Length; i++)
                addWithValue(cmd, "param" + (i + 1), prms[i]);
            return cmd;
        }

        public static int execute(string sql, params object[] prms)
        {
            using (DbCommand cmd = prepare(sql, prms)) return cmd.ExecuteNonQuery();
        }

        /// <summary>Скалярный запрос на заданном соединении (и транзакции, если задана)</summary>
        public static T executeScalar<T>(DbConnection conn, DbTransaction tr, string sql, params object[] prms)
        {
            using (DbCommand cmd = createCommand(sql, conn))
            {
                // A null transaction means the command runs outside any transaction.
                cmd.Transaction = tr;
                for (int i = 0; i < prms.Length; i++) addWithValue(cmd, "param" + (i + 1), prms[i]);
                object o = cmd.ExecuteScalar();
                // For a nullable T the value is converted to the underlying type. For example, a
                // long 5 read as int? becomes int 5, which then casts to int?.
                return o == null || o is DBNull ? default(T) : (T)Convert.ChangeType(o, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
        }

        public static object executeScalar(string sql, params object[] prms)
        {
            using (DbCommand cmd = prepare(sql, prms)) return cmd.ExecuteScalar();
        }

        public static T executeScalar<T>(string sql, params object[] prms)
        {
            object o = executeScalar(sql, prms);
            if (o == null || o is DBNull) return default(T);
            return (T)Convert.ChangeType(o, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)); // int? и т.п. - по их типу значения
        }

        public static List<Dictionary<string, object>> executeQuery(string sql, params object[] prms)
        {
            // The list stays empty when the query returns no rows.
            var res = new List<Dictionary<string, object>>();
            using (DbCommand cmd = prepare(sql, prms))
            using (DbDataReader r = cmd.ExecuteReader())
                while (r.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); // имена столбцов SQL - без учета регистра
                    // Because the keys ignore case, columns named Id and ID share one entry, and
                    // the later column overwrites the earlier one.
                    for (int i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.GetValue(i);
                    res.Add(row);
                }
            return res;
        }
    }
}
