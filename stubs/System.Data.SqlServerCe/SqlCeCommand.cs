// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite):
// SqlCeCommand, SqlCeParameter, SqlCeParameterCollection. The T-SQL text is translated for SQLite (TSql).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : DbCommand
    {
        readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand()
        {
            CommandType = CommandType.Text;
        }

        public SqlCeCommand(string commandText) : this()
        {
            CommandText = commandText;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection) : this(commandText)
        {
            Connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlCeConnection Connection { get; set; }
        public new SqlCeTransaction Transaction { get; set; }
        public new SqlCeParameterCollection Parameters { get { return parameters; } }
        protected override DbConnection DbConnection { get { return Connection; } set { Connection = (SqlCeConnection)value; } }
        protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (SqlCeTransaction)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        public override void Cancel() { }
        public override void Prepare() { }

        public new SqlCeParameter CreateParameter()
        {
            return new SqlCeParameter();
        }

        protected override DbParameter CreateDbParameter()
        {
            return CreateParameter();
        }

        SqliteCommand Build()
        {
            if (Connection == null || Connection.Inner == null)
                throw new InvalidOperationException("The command requires an open connection");
            // CommandType is never read, so TableDirect is not honoured, while SQL Server Compact
            // opens the named table directly for it.
            SqliteCommand c = new SqliteCommand(TSql.Translate(CommandText), Connection.Inner);
            if (Connection.Tx != null)
                c.Transaction = Connection.Tx.Inner;
            if (CommandTimeout > 0)
                c.CommandTimeout = CommandTimeout;
            foreach (SqlCeParameter p in parameters)
                c.Parameters.Add(p.ToSqlite());
            return c;
        }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand c = Build())
                try
                {
                    return c.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    throw SqlCeException.From(e, Connection.DataSource);
                }
                finally
                {
                    Connection.Changed();
                }
        }

        public override object ExecuteScalar()
        {
            using (SqlCeDataReader r = ExecuteReader())
                return r.Read() ? r.GetValue(0) : null;
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            SqliteCommand c = Build();
            try
            {
                return new SqlCeDataReader(c, c.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), Connection, behavior);
            }
            catch (SqliteException e)
            {
                c.Dispose();
                Connection.Changed();
                throw SqlCeException.From(e, Connection.DataSource);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }
    }

    public class SqlCeParameter : DbParameter
    {
        DbType? dbType;

        public SqlCeParameter()
        {
            Direction = ParameterDirection.Input;
            SourceVersion = DataRowVersion.Current;
        }

        public SqlCeParameter(string parameterName, object value) : this()
        {
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>
        /// Until set, DbType reads Object and ToSqlite assigns no type, whereas SQL Server Compact
        /// infers DbType from Value.
        /// </summary>
        public override DbType DbType { get { return dbType ?? DbType.Object; } set { dbType = value; } }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            dbType = null;
        }

        /// <summary>имя без префикса получает @, как в SQL CE</summary>
        internal static string Name(string name)
        {
            return string.IsNullOrEmpty(name) || name[0] == '@' ? name : "@" + name;
        }

        internal SqliteParameter ToSqlite()
        {
            SqliteParameter p = new SqliteParameter(Name(ParameterName), Value ?? DBNull.Value);
            if (dbType != null)
                p.DbType = dbType.Value;
            return p;
        }
    }

    public class SqlCeParameterCollection : DbParameterCollection
    {
        readonly List<SqlCeParameter> list = new List<SqlCeParameter>();

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlCeParameter(parameterName, value));
        }

        public SqlCeParameter Add(SqlCeParameter value)
        {
            list.Add(value);
            return value;
        }

        public override int Add(object value)
        {
            Add((SqlCeParameter)value);
            return list.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object v in values)
                Add(v);
        }

        public override int IndexOf(string parameterName)
        {
            return list.FindIndex(p => string.Equals(SqlCeParameter.Name(p.ParameterName), SqlCeParameter.Name(parameterName), StringComparison.OrdinalIgnoreCase));
        }

        public override int IndexOf(object value) { return list.IndexOf(value as SqlCeParameter); }
        public override bool Contains(object value) { return IndexOf(value) >= 0; }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void Clear() { list.Clear(); }
        public override void CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        public override int Count { get { return list.Count; } }
        public override IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        public override void Insert(int index, object value) { list.Insert(index, (SqlCeParameter)value); }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override object SyncRoot { get { return list; } }
        public override void Remove(object value) { list.Remove((SqlCeParameter)value); }
        public override void RemoveAt(int index) { list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { list.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return list[index]; }
        protected override DbParameter GetParameter(string parameterName) { return list[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { list[index] = (SqlCeParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { list[IndexOf(parameterName)] = (SqlCeParameter)value; }
    }
}
