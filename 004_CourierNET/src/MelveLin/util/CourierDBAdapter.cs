/*
 * Provides database adapters behind one interface. The abstract base keeps the configured
 * connection string and a current one. It lazily creates one cached DbConnection through the
 * subclass's provider factory, and it rebuilds that connection whenever the current string differs
 * from the one the connection was made with. The SQL Server Compact adapter answers user, role and
 * schema questions with fixed values and can build a new database file from a script. The SQL
 * Server adapter writes login credentials into the connection string and asks the server catalog
 * views through DBHelper. Calling updateConnStringForUser before getDBConnection makes the next
 * connection use the new login.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;

namespace MelveLin.util
{
    /// <summary>
    /// Адаптер СУБД: строка соединения, диалект SQL и учетные записи уровня БД.
    /// </summary>
    public interface ICourierDBAdapter
    {
        string ConnectionString { get; }
        bool isMultiUser { get; }
        /// <summary>
        /// These are the dialect literals for boolean true, boolean false and the current date. The
        /// base class answers 1, 0 and GETDATE().
        /// </summary>
        string SQLTRUE { get; }
        string SQLFALSE { get; }
        string SQLDATE { get; }
        Encoding XMLColumnEncoding { get; }
        DbConnection getDBConnection();
        string getDBType();
    }

    public abstract class CourierDBAdapter : ICourierDBAdapter
    {
        /// <summary>
        /// This is the configured string. ConnectionString may later carry user credentials, but
        /// every rebuild starts again from this value, so credentials from an earlier login never
        /// pile up.
        /// </summary>
        protected string baseConnectionString;
        /// <summary>
        /// conn is the single connection handed to every caller. connString is the string it was
        /// created with, and getDBConnection compares the two to notice a change.
        /// </summary>
        protected DbConnection conn;
        private string connString;

        public CourierDBAdapter(string connectionString)
        {
            baseConnectionString = connectionString;
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; protected set; }
        /// <summary>
        /// The default is 0. DBHelper.createCommand applies the timeout only when it is above 0, so
        /// 0 leaves the provider's default in place.
        /// </summary>
        public int CommandTimeout { get; set; }
        public virtual bool IsIntegratedSecurity { get { return false; } }
        public abstract bool isMultiUser { get; }
        public abstract DbProviderFactory Factory { get; }
        public virtual string SQLTRUE { get { return "1"; } }
        public virtual string SQLFALSE { get { return "0"; } }
        public virtual string SQLDATE { get { return "GETDATE()"; } }
        public virtual Encoding XMLColumnEncoding { get { return Encoding.Unicode; } }
        public abstract string getDBType();

        /// <summary>Строка соединения под логином пользователя (для СУБД с учетными записями)</summary>
        public virtual void updateConnStringForUser(string login, string password)
        {
            // The base ignores the login and password and simply restores the configured string.
            ConnectionString = baseConnectionString;
        }

        public virtual string getUserName() { return Environment.UserName; }

        public DbConnection getDBConnection()
        {
            // The connection is rebuilt when none exists yet or when ConnectionString changed
            // after it was built, for example after a switch of login. The old connection is
            // disposed first.
            if (conn == null || connString != ConnectionString)
            {
                if (conn != null) conn.Dispose();
                conn = Factory.CreateConnection();
                conn.ConnectionString = ConnectionString;
                connString = ConnectionString;
            }
            // The connection is reopened if it was closed, for example by closeDBConnection, so
            // callers always receive an open connection.
            if (conn.State != System.Data.ConnectionState.Open) conn.Open();
            return conn;
        }

        public void closeDBConnection()
        {
            // This only closes the connection and keeps the object, so the next getDBConnection
            // reopens it with the same string.
            if (conn != null) conn.Close();
        }

        public virtual string GetDBVersion(DbConnection c)
        {
            // Convert.ToString turns both a missing row and a NULL into an empty string.
            using (DbCommand cmd = DBHelper.createCommand("SELECT REF_VALUE FROM REFERENCE WHERE REF_CATEGORY='SYSTEM' AND REF_KEY='DBVersion'", c))
                return Convert.ToString(cmd.ExecuteScalar());
        }

        public virtual string getDBUserName() { return null; }
        /// <summary>Логин, под которым открыто соединение (User ID строки соединения), иначе - учётная запись Windows</summary>
        public virtual string getDBUserLogin()
        {
            // The generic builder parses key=value pairs. For example, "Data Source=x;User
            // ID=ivan" yields ivan, while a string without a User ID falls back to getUserName().
            var b = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object login;
            return b.TryGetValue("User ID", out login) && !string.IsNullOrEmpty(login as string) ? (string)login : getUserName();
        }
        public virtual string getDBUserNameForLogin(string login) { return login; }
        /// <summary>Роль пользователя в БД; во встроенной БД каждый пользователь - ее владелец</summary>
        public virtual string getDBUserRole(string dbUser) { return "db_owner"; }
        public virtual string getDBUserSchema(string dbUser) { return "dbo"; }
        public virtual void CreateDBLogin(string login, string password, string db) { }
        public virtual void AlterUserPassword(string login, string password, string db) { }

        /// <summary>
        /// Добавляет к выборке документов столбцы со значениями их заголовков (DOC_HEADERS) с теми же именами
        /// </summary>
        public string joinDocHeadersToQuery(string query, string[] headers)
        {
            // With headers {"INN"} the result is SELECT Q.*, (SELECT TOP 1 HEADER_VALUE ...
            // HEADER_NAME='INN') AS [INN] FROM (query) AS Q. The inner query must expose a DOC_ID
            // column.
            StringBuilder sb = new StringBuilder("SELECT Q.*");
            foreach (string h in headers)
            {
                // The name is trimmed, and single quotes are doubled so that it fits inside the
                // SQL string literal.
                string name = h.Trim().Replace("'", "''");
                sb.Append(", (SELECT TOP 1 HEADER_VALUE FROM DOC_HEADERS WHERE HEADER_DOC_ID=Q.DOC_ID AND HEADER_NAME='")
                  .Append(name).Append("') AS [").Append(name).Append("]");
            }
            return sb.Append(" FROM (").Append(query).Append(") AS Q").ToString();
        }
    }

    /// <summary>Встроенная БД SQL Server Compact (courier6.sdf); общий файл в сети - многопользовательский режим (DataBase@MultiUser)</summary>
    public class CourierSQLCEDBAdapter : CourierDBAdapter
    {
        readonly bool multiUser;
        public CourierSQLCEDBAdapter(string connectionString, bool multiUser) : base(connectionString) { this.multiUser = multiUser; }
        public override bool isMultiUser { get { return multiUser; } }
        public override DbProviderFactory Factory { get { return SqlCeProviderFactory.Instance; } }
        public override string getDBType() { return "SQLCE"; }
        /// <summary>
        /// The embedded database reports the fixed user sa.
        /// </summary>
        public override string getDBUserName() { return "sa"; }

        /// <summary>Новый пустой файл БД по схеме courier6.sql (операторы разделены ';') из рабочего каталога программы</summary>
        public static void createDatabase(string connectionString)
        {
            // The empty database file is created first, then a separate connection runs the schema
            // script.
            using (SqlCeEngine en = new SqlCeEngine(connectionString)) en.CreateDatabase();
            // This is a relative path, so it is resolved against the process's current directory.
            string script = File.ReadAllText("courier6.sql");
            using (SqlCeConnection c = new SqlCeConnection(connectionString))
            {
                c.Open();
                // The script is split on every ';', and each piece runs as its own command,
                // because SQL Server Compact takes one statement per command.
                foreach (string stmt in script.Split(';'))
                {
                    // Lines starting with -- are removed, so "--note\nCREATE TABLE T(A INT)"
                    // becomes "CREATE TABLE T(A INT)". A piece made only of comments becomes empty
                    // and is skipped.
                    string sql = string.Join("\n", stmt.Split('\n').Where(l => !l.TrimStart().StartsWith("--"))).Trim();
                    if (sql != "") new SqlCeCommand(sql, c).ExecuteNonQuery();
                }
            }
            RennefenLogger.info("Создана новая БД " + connectionString);
        }
    }

    /// <summary>Многопользовательская БД MS SQL Server</summary>
    public class CourierMSSQLDBAdapter : CourierDBAdapter
    {
        public CourierMSSQLDBAdapter(string connectionString) : base(connectionString) { }
        public override bool isMultiUser { get { return true; } }
        public override DbProviderFactory Factory { get { return SqlClientFactory.Instance; } }
        public override string getDBType() { return "MSSQL"; }

        public override bool IsIntegratedSecurity
        {
            // This reads the configured string rather than the current one, so the answer does not
            // change after user credentials are set.
            get { return new SqlConnectionStringBuilder(baseConnectionString).IntegratedSecurity; }
        }

        public override void updateConnStringForUser(string login, string password)
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(baseConnectionString);
            // Under integrated security the Windows identity is kept and the login and password
            // are ignored.
            if (!b.IntegratedSecurity) { b.UserID = login; b.Password = password; }
            ConnectionString = b.ConnectionString;
        }

        public override string getUserName() { return Environment.UserDomainName + "\\" + Environment.UserName; }
        public override string getDBUserName() { return DBHelper.executeScalar<string>("SELECT USER_NAME()"); }
        public override string getDBUserNameForLogin(string login)
        {
            // The server login is mapped to its database user by matching sid. The result is null
            // when the login has no user in the current database.
            return DBHelper.executeScalar<string>("SELECT dp.name FROM sys.database_principals dp JOIN sys.server_principals sp ON dp.sid=sp.sid WHERE sp.name=@param1", login);
        }
        public override string getDBUserRole(string dbUser)
        {
            // TOP 1 returns a single role even when the user belongs to several, and the result is
            // null when the user has none.
            return DBHelper.executeScalar<string>("SELECT TOP 1 r.name FROM sys.database_role_members m JOIN sys.database_principals r ON m.role_principal_id=r.principal_id " +
                "JOIN sys.database_principals u ON m.member_principal_id=u.principal_id WHERE u.name=@param1", dbUser);
        }
        public override string getDBUserSchema(string dbUser)
        {
            return DBHelper.executeScalar<string>("SELECT default_schema_name FROM sys.database_principals WHERE name=@param1", dbUser);
        }
        public override void CreateDBLogin(string login, string password, string db)
        {
            // Closing brackets in the login and quotes in the password are doubled so that they
            // stay inside their delimiters.
            DBHelper.execute("CREATE LOGIN [" + login.Replace("]", "]]") + "] WITH PASSWORD=N'" + password.Replace("'", "''") + "', DEFAULT_DATABASE=[" + db + "]");
        }
        public override void AlterUserPassword(string login, string password, string db)
        {
            DBHelper.execute("ALTER LOGIN [" + login.Replace("]", "]]") + "] WITH PASSWORD=N'" + password.Replace("'", "''") + "'");
        }
        public bool CheckDBLogin(SqlConnection c, string login)
        {
            // This runs on the connection passed in by the caller, not on the engine's connection.
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM sys.server_principals WHERE name=@login", c))
            {
                cmd.Parameters.AddWithValue("@login", login);
                // COUNT(*) comes back as an int, so the direct cast holds.
                return (int)cmd.ExecuteScalar() > 0;
            }
        }
        public string getDBUserInfo(string login)
        {
            string user = getDBUserNameForLogin(login);
            // The result is an empty string when the login has no database user.
            return user == null ? "" : "Пользователь БД: " + user + ", роль: " + getDBUserRole(user) + ", схема: " + getDBUserSchema(user);
        }
        public void SetDBUser(string login, string db, string role, string schema)
        {
            string l = login.Replace("]", "]]");
            // The USE switches the database context of the engine's shared connection, and that
            // context stays in effect for later commands on that connection.
            DBHelper.execute("USE [" + db + "]; CREATE USER [" + l + "] FOR LOGIN [" + l + "] WITH DEFAULT_SCHEMA=[" + schema + "]; EXEC sp_addrolemember '" + role + "', '" + login.Replace("'", "''") + "'");
        }
    }
}
