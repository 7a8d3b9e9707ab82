/*
 * Implements an active-record base in which each subclass names its table, its key column and its
 * insert and update SQL, and fills the command parameters. read loads a row into dbFields and the
 * id; insert reads the new id back through the same connection. update fills the parameters first
 * and exposes that command through pendingUpdate while getUpdateQuery runs, so
 * generateUpdateStatement can drop columns whose values match dbFields. After a successful write,
 * dbFields takes the written values. The static helpers create a throwaway instance of T only to
 * reach its table name and connection, and build one record per row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using MelveLin.engine;
using MelveLin.util;

namespace Courier.NET.DB
{
    /// <summary>
    /// Базовая запись БД (active record): одна строка таблицы getTableName() с ключом getPKName().
    /// Прочитанные значения хранятся в dbFields; update() пишет только столбцы, значения которых изменились.
    /// Параметры запросов - @param1..@paramN.
    /// </summary>
    public abstract class AGenericDBRecord
    {
        /// <summary>
        /// Shared by every record: conn() gets a new connection from it whenever a record's own
        /// connection is null or not open.
        /// </summary>
        public static GenericArmEngine DBEngine { get; set; }

        /// <summary>
        /// Set by read from the key column and by insert from the new identity; it stays 0 for a
        /// record that was never read or inserted.
        /// </summary>
        protected int id;
        public int Id { get { return id; } }
        public DbConnection connection;
        public DbConnection Connection { get { return connection; } set { connection = value; } }
        /// <summary>Значения столбцов в том виде, в каком они прочитаны из БД</summary>
        public Dictionary<string, object> dbFields;

        // команда update(), параметры которой сверяются с dbFields при построении UPDATE
        DbCommand pendingUpdate;

        /// <summary>
        /// getUpdateQuery is expected to build its SQL with generateUpdateStatement for change
        /// filtering to apply, and fillInsertParameters must name its parameters "@" plus the
        /// column name, the form both generate methods use.
        /// </summary>
        public abstract string getTableName();
        public abstract string getPKName();
        public abstract string getInsertQuery();
        public abstract string getUpdateQuery();
        protected abstract void fillInsertParameters(DbCommand cmd);

        public virtual void read(DbDataReader reader)
        {
            dbFields = new Dictionary<string, object>();
            recordToHashMap(reader, dbFields);
            // The result set must contain the key column with a value that converts to int.
            id = Convert.ToInt32(dbFields[getPKName()]);
        }

        /// <summary>
        /// The passed column names are ignored; the base read takes the names from the reader
        /// again.
        /// </summary>
        public virtual void read(DbDataReader reader, string[] columnNames)
        {
            read(reader);
        }

        protected DbConnection conn()
        {
            if (connection == null || connection.State != System.Data.ConnectionState.Open)
                connection = DBEngine.getDBConnection();
            return connection;
        }

        /// <summary>
        /// Values bind by position: prms[0] becomes param1, prms[1] becomes param2, and so on; a
        /// null array adds no parameters.
        /// </summary>
        protected DbCommand command(string sql, object[] prms)
        {
            DbCommand cmd = DBHelper.createCommand(sql, conn());
            for (int i = 0; prms != null && i < prms.Length; i++)
                DBHelper.addWithValue(cmd, "param" + (i + 1), prms[i]);
            return cmd;
        }

        public string generateInsertStatement(string columns)
        {
            // For example, " A, ,B " splits into A and B, giving "INSERT INTO T (A,B) VALUES
            // (@A,@B)".
            string[] cols = split(columns);
            return "INSERT INTO " + getTableName() + " (" + string.Join(",", cols) + ") VALUES (" +
                string.Join(",", cols.Select(c => "@" + c)) + ")";
        }

        /// <summary>
        /// UPDATE по перечисленным столбцам; при вызове из update() остаются только столбцы, чьи новые значения
        /// отличаются от прочитанных в dbFields
        /// </summary>
        public string generateUpdateStatement(string columns)
        {
            IEnumerable<string> cols = split(columns);
            // A column is kept if it was never read or its new parameter value differs; for
            // example, with dbFields A=1, B="x" and new values A=1, B="y", only B=@B remains.
            if (pendingUpdate != null && dbFields != null)
                cols = cols.Where(c => !dbFields.ContainsKey(c) || !sameValue(dbFields[c], pendingUpdate.Parameters["@" + c].Value));
            string set = string.Join(",", cols.Select(c => c + "=@" + c));
            // Returns null when no column changed; update() takes that as success and runs no SQL.
            return set == "" ? null : "UPDATE " + getTableName() + " SET " + set + " WHERE " + getPKName() + "=@" + getPKName();
        }

        static string[] split(string columns)
        {
            return columns.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
        }

        static bool sameValue(object a, object b)
        {
            // Null and DBNull count as equal to each other and to nothing else.
            if (a == null || a is DBNull) return b == null || b is DBNull;
            if (b == null || b is DBNull) return false;
            // Booleans compare after conversion, so a stored 1 equals true.
            if (a is bool || b is bool) return Convert.ToBoolean(a) == Convert.ToBoolean(b);
            // Byte arrays compare by content.
            if (a is byte[] || b is byte[]) return a is byte[] && b is byte[] && ((byte[])a).SequenceEqual((byte[])b);
            // Numbers of different types compare as decimal, so Int16 5 equals Int32 5; strings
            // are never converted, so "5" does not equal 5; if the conversion throws, Equals
            // decides.
            if (a.GetType() != b.GetType() && a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
                try { return Convert.ToDecimal(a) == Convert.ToDecimal(b); } catch (Exception) { }
            return a.Equals(b);
        }

        public virtual int insert()
        {
            using (DbCommand cmd = DBHelper.createCommand(getInsertQuery(), conn()))
            {
                fillInsertParameters(cmd);
                cmd.ExecuteNonQuery();
            }
            // @@IDENTITY is read on the connection that ran the insert, so it returns the identity
            // that insert created; dbFields is not updated here.
            using (DbCommand cmd = DBHelper.createCommand("SELECT @@IDENTITY", conn()))
                id = Convert.ToInt32(cmd.ExecuteScalar());
            return id;
        }

        public virtual bool insertNoReturns()
        {
            using (DbCommand cmd = DBHelper.createCommand(getInsertQuery(), conn()))
            {
                fillInsertParameters(cmd);
                // Unlike insert, this reads no identity back and leaves id unchanged.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        public virtual bool update()
        {
            // The command starts with no text because its parameters must exist before
            // getUpdateQuery can compare them with dbFields.
            using (DbCommand cmd = DBHelper.createCommand("", conn()))
            {
                fillInsertParameters(cmd);
                pendingUpdate = cmd;
                string sql;
                try { sql = getUpdateQuery(); }
                finally { pendingUpdate = null; }
                if (sql == null) return true; // ничего не изменилось
                cmd.CommandText = sql;
                // The key parameter is added only after the SQL is built, so it is never compared
                // as a changed column.
                DBHelper.addWithValue(cmd, getPKName(), id);
                bool ok = cmd.ExecuteNonQuery() > 0;
                if (ok && dbFields != null)
                    foreach (DbParameter p in cmd.Parameters) dbFields[p.ParameterName.Substring(1)] = p.Value;
                return ok;
            }
        }

        /// <summary>
        /// Writes one column at once, skipping change filtering, and keeps dbFields in step on
        /// success.
        /// </summary>
        public bool updateColumnValue(string column, object value)
        {
            using (DbCommand cmd = command("UPDATE " + getTableName() + " SET " + column + "=@param1 WHERE " + getPKName() + "=@param2", new[] { value, id }))
            {
                bool ok = cmd.ExecuteNonQuery() > 0;
                if (ok && dbFields != null) dbFields[column] = value;
                return ok;
            }
        }

        public virtual bool delete()
        {
            using (DbCommand cmd = command("DELETE FROM " + getTableName() + " WHERE " + getPKName() + "=@param1", new object[] { id }))
                return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Returns false and leaves the record unchanged when no row has this key.
        /// </summary>
        public virtual bool getById(int id)
        {
            using (DbCommand cmd = command("SELECT * FROM " + getTableName() + " WHERE " + getPKName() + "=@param1", new object[] { id }))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read()) return false;
                read(reader);
                return true;
            }
        }

        public virtual void refresh()
        {
            // The result is ignored, so if the row is gone the record keeps its old values.
            getById(id);
        }

        /// <summary>Выборка строк таблицы по условию; читатель закрывает вызывающий</summary>
        public DbDataReader getAll(string where = null, string orderBy = null, params object[] prms)
        {
            string sql = "SELECT * FROM " + getTableName();
            if (!string.IsNullOrEmpty(where)) sql += " WHERE " + where;
            if (!string.IsNullOrEmpty(orderBy)) sql += " ORDER BY " + orderBy;
            // The reader is returned open on this record's connection; closing it is left to the
            // caller.
            return command(sql, prms).ExecuteReader();
        }

        public static List<T> select<T>(string sql, params object[] prms) where T : AGenericDBRecord, new()
        {
            List<T> res = new List<T>();
            // The prototype only supplies the connection for the command; every record built from
            // the rows shares that connection.
            T proto = new T();
            using (DbCommand cmd = proto.command(sql, prms))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                string[] columns = null;
                while (reader.Read())
                {
                    // Column names are read once, from the first row; an empty result returns an
                    // empty list.
                    if (columns == null) columns = getColumnNames(reader);
                    T rec = new T();
                    rec.connection = proto.connection;
                    rec.read(reader, columns);
                    res.Add(rec);
                }
            }
            return res;
        }

        public static List<T> getAll<T>(string where, string orderBy = null, params object[] prms) where T : AGenericDBRecord, new()
        {
            T proto = new T();
            string sql = "SELECT * FROM " + proto.getTableName();
            if (!string.IsNullOrEmpty(where)) sql += " WHERE " + where;
            if (!string.IsNullOrEmpty(orderBy)) sql += " ORDER BY " + orderBy;
            return select<T>(sql, prms);
        }

        /// <summary>Первая запись по условию или null</summary>
        public static T get<T>(string where, params object[] prms) where T : AGenericDBRecord, new()
        {
            T proto = new T();
            // where is always appended after WHERE, so it must not be empty.
            return select<T>("SELECT TOP 1 * FROM " + proto.getTableName() + " WHERE " + where, prms).FirstOrDefault();
        }

        public static T getById<T>(int id) where T : AGenericDBRecord, new()
        {
            T rec = new T();
            // Returns null when no row has this key.
            return rec.getById(id) ? rec : null;
        }

        public static string[] getColumnNames(DbDataReader reader)
        {
            string[] res = new string[reader.FieldCount];
            for (int i = 0; i < res.Length; i++) res[i] = reader.GetName(i);
            return res;
        }

        public void recordToHashMap(DbDataReader reader, Dictionary<string, object> map)
        {
            recordToHashMap(reader, map, getColumnNames(reader));
        }

        public void recordToHashMap(DbDataReader reader, Dictionary<string, object> map, string[] columnNames)
        {
            // Values are taken by position and stored under column names, so a duplicate column
            // name keeps the later value.
            for (int i = 0; i < columnNames.Length; i++)
                map[columnNames[i]] = reader.GetValue(i); // NULL остается DBNull.Value
        }

        public string getNullableStrValue(DbDataReader reader, string field)
        {
            object o = reader[field];
            // Null and DBNull become an empty string; the map overload also returns it when the
            // key is missing.
            return o == null || o is DBNull ? "" : o.ToString();
        }

        public string getNullableStrValue(Dictionary<string, object> map, string field)
        {
            object o;
            return map.TryGetValue(field, out o) && o != null && !(o is DBNull) ? o.ToString() : "";
        }

        public int? getNullableIntValue(DbDataReader reader, string field)
        {
            object o = reader[field];
            // Null, DBNull and, in the map overloads, a missing key give null; any other value is
            // converted and may throw if it is not numeric or not a date.
            return o == null || o is DBNull ? (int?)null : Convert.ToInt32(o);
        }

        public int? getNullableIntValue(Dictionary<string, object> map, string field)
        {
            object o;
            return map.TryGetValue(field, out o) && o != null && !(o is DBNull) ? Convert.ToInt32(o) : (int?)null;
        }

        public DateTime? getNullableDateTimeValue(DbDataReader reader, string field)
        {
            object o = reader[field];
            return o == null || o is DBNull ? (DateTime?)null : Convert.ToDateTime(o);
        }

        public DateTime? getNullableDateTimeValue(Dictionary<string, object> map, string field)
        {
            object o;
            return map.TryGetValue(field, out o) && o != null && !(o is DBNull) ? Convert.ToDateTime(o) : (DateTime?)null;
        }
    }
}

namespace MelveLin.DB
{
    using Courier.NET.DB;

    /// <summary>Запись произвольной выборки: только значения столбцов в dbFields</summary>
    public class GenericDBRecord : AGenericDBRecord
    {
        public override string getTableName() { return null; }
        public override string getPKName() { return null; }
        public override string getInsertQuery() { return null; }
        public override string getUpdateQuery() { return null; }
        protected override void fillInsertParameters(DbCommand cmd) { }
        /// <summary>
        /// The key lookup is skipped, so id stays 0; these records are meant for reading query
        /// results into dbFields.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            dbFields = new Dictionary<string, object>();
            recordToHashMap(reader, dbFields);
        }
    }

    /// <summary>Блокировка документа пользователем на время операции</summary>
    public interface IGenericDocBlocking
    {
        int docId { get; }
        int userId { get; }
        string userLogin { get; }
        string userName { get; }
        DateTime time { get; }
        string operation { get; }
    }

    public class GenericDocBlocking : IGenericDocBlocking
    {
        public int docId { get; set; }
        public int userId { get; set; }
        public string userLogin { get; set; }
        public string userName { get; set; }
        public DateTime time { get; set; }
        public string operation { get; set; }
    }
}

namespace MelveLin.db { }
