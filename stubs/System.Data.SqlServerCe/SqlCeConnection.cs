// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite):
// SqlCeConnection, SqlCeTransaction, SqlCeProviderFactory.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        internal SqliteConnection Inner;
        internal SqlCeTransaction Tx;
        SdfFile file;

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>из строки соединения берётся только Data Source; Password, Max Database Size и прочее SQLite не нужны</summary>
        internal static string PathOf(string connectionString)
        {
            DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object ds;
            if (!b.TryGetValue("Data Source", out ds) && !b.TryGetValue("DataSource", out ds))
                throw new ArgumentException("Data Source is missing in the connection string");
            // |DataDirectory| is dropped and the rest is resolved against the current directory,
            // whereas SQL Server Compact substitutes the application domain's DataDirectory value.
            return Path.GetFullPath(ds.ToString().Replace("|DataDirectory|", ""));
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return PathOf(ConnectionString); } }
        public override string ServerVersion { get { return "4.0.8876.1"; } }
        public override ConnectionState State { get { return Inner == null ? ConnectionState.Closed : ConnectionState.Open; } }

        public override void Open()
        {
            if (Inner != null)
                throw new InvalidOperationException("The connection is already open");
            file = SdfFile.Acquire(DataSource);
            try
            {
                Inner = file.Connect();
                using (SqliteCommand cmd = new SqliteCommand("SELECT count(*) FROM sqlite_master", Inner))
                    cmd.ExecuteScalar();
            }
            catch (SqliteException e)
            {
                Close();
                throw SqlCeException.From(e, DataSource);
            }
        }

        public override void Close()
        {
            if (file == null)
                return;
            if (Tx != null)
                Tx.Rollback();
            if (Inner != null)
                Inner.Dispose();
            Inner = null;
            file.Release();
            file = null;
        }

        /// <summary>после изменения вне транзакции - записать файл</summary>
        internal void Changed()
        {
            if (Tx == null && file != null)
                file.Save();
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (Inner == null)
                throw new InvalidOperationException("The connection is not open");
            // The isolation level is only stored to be reported by IsolationLevel, and the SQLite
            // transaction is begun without it, whereas SQL Server Compact applies the level.
            return Tx = new SqlCeTransaction(this, Inner.BeginTransaction(), isolationLevel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }

    public class SqlCeTransaction : DbTransaction
    {
        readonly SqlCeConnection conn;
        internal readonly SqliteTransaction Inner;
        readonly IsolationLevel level;

        internal SqlCeTransaction(SqlCeConnection conn, SqliteTransaction inner, IsolationLevel level)
        {
            this.conn = conn;
            Inner = inner;
            this.level = level;
        }

        public override IsolationLevel IsolationLevel { get { return level; } }
        protected override DbConnection DbConnection { get { return conn; } }

        public override void Commit()
        {
            Inner.Commit();
            conn.Tx = null;
            conn.Changed();
        }

        public override void Rollback()
        {
            Inner.Rollback();
            conn.Tx = null;
        }
    }

    /// <summary>
    /// CreateCommandBuilder is not overridden, so it returns null from DbProviderFactory, whereas
    /// SQL Server Compact's factory returns a command builder.
    /// </summary>
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() { return new SqlCeConnection(); }
        public override DbCommand CreateCommand() { return new SqlCeCommand(); }
        public override DbParameter CreateParameter() { return new SqlCeParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new SqlCeDataAdapter(); }
    }
}
