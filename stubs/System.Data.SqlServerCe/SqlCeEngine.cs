// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite):
// SqlCeEngine (create, verify, repair, compact, upgrade), SqlCeException and the .sdf file of the stand-in.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using IOPath = System.IO.Path;

namespace System.Data.SqlServerCe
{
    public enum VerifyOption { Default = 0, Enhanced = 1 }

    public enum RepairOption { DeleteCorruptedRows = 0, RecoverCorruptedRows = 1, RecoverAllPossibleRows = 2, RecoverAllOrFail = 3 }

    public class SqlCeException : DbException
    {
        /// <summary>
        /// This exception carries only a message and an inner exception, with none of the Errors
        /// collection or native error numbers that SQL Server Compact's SqlCeException exposes.
        /// </summary>
        public SqlCeException(string message, Exception inner = null) : base(message, inner) { }

        internal static SqlCeException Corrupted(string path, Exception inner = null)
        {
            return new SqlCeException("The database file may be corrupted. Run the repair utility to check the database file. [ Database name = " + path + " ]", inner);
        }

        /// <summary>ошибка SQLite как ошибка SQL CE; порча файла - с текстом SQL CE о повреждении</summary>
        internal static SqlCeException From(SqliteException e, string path)
        {
            return e.ErrorCode == SQLiteErrorCode.Corrupt || e.ErrorCode == SQLiteErrorCode.NotADatabase ? Corrupted(path, e) : new SqlCeException(e.Message, e);
        }
    }

    /// <summary>
    /// Файл .sdf: 16 байт метки, по смещению 16 - сигнатура версии SQL CE (её читает SQLCEDBUtils.DetermineVersion),
    /// дальше - образ базы SQLite. Соединения процесса работают с общей временной копией образа и пишут её обратно после каждого изменения
    /// (файл - для одного процесса, как и рекомендует сам код для SQLCE).
    /// </summary>
    internal class SdfFile
    {
        internal const int V40 = 0x003D0900;
        const string Mark = "SQLCE4 on SQLite";
        const int HeaderSize = 20;
        static readonly Dictionary<string, SdfFile> shared = new Dictionary<string, SdfFile>();

        internal readonly string Path, Work;
        internal int Version, Counter;
        int users;

        static SdfFile()
        {
            TSql.Register();
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                lock (shared)
                    foreach (SdfFile f in shared.Values)
                        f.Drop();
            };
        }

        SdfFile(string path, bool anyVersion)
        {
            if (!File.Exists(path))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + path + " ]");
            Path = path;
            byte[] head = new byte[HeaderSize];
            using (FileStream f = File.OpenRead(path))
            {
                if (f.Read(head, 0, HeaderSize) < HeaderSize || Encoding.ASCII.GetString(head, 0, 16) != Mark)
                    throw SqlCeException.Corrupted(path);
                Version = BitConverter.ToInt32(head, 16);
                if (Version != V40 && !anyVersion)
                    throw new SqlCeException("The database file has been created by an earlier version of SQL Server Compact. Please upgrade using SqlCeEngine.Upgrade() method. [ Db version = " + Version + " ]");
                using (FileStream w = File.Create(Work = IOPath.GetTempFileName()))
                    f.CopyTo(w);
            }
            Counter = ChangeCounter();
        }

        /// <summary>файл для соединения: одна рабочая копия на все соединения процесса</summary>
        internal static SdfFile Acquire(string path)
        {
            lock (shared)
            {
                SdfFile f;
                if (!shared.TryGetValue(path, out f))
                    shared[path] = f = new SdfFile(path, false);
                f.users++;
                return f;
            }
        }

        internal void Release()
        {
            lock (shared)
            {
                Save();
                if (--users == 0)
                {
                    shared.Remove(Path);
                    Drop();
                }
            }
        }

        /// <summary>файл для SqlCeEngine: только когда он не открыт соединениями</summary>
        internal static SdfFile Exclusive(string path, bool anyVersion)
        {
            // Only connections opened in this process are checked here, so another process holding
            // the same .sdf is not detected, unlike SQL Server Compact, whose engine operations
            // fail on a file that is already open.
            lock (shared)
                if (shared.ContainsKey(path))
                    throw new SqlCeException("There is a file sharing violation. A different process might be using the file. [ " + path + " ]");
            return new SdfFile(path, anyVersion);
        }

        internal SqliteConnection Connect()
        {
            return Connect(Work);
        }

        internal static SqliteConnection Connect(string image)
        {
            SqliteConnection c = new SqliteConnection("Data Source=" + image + ";DateTimeFormat=JulianDay;BinaryGUID=False");
            c.Open();
            return c;
        }

        /// <summary>записать образ обратно в .sdf, если SQLite отметил изменение (счётчик изменений файла)</summary>
        internal void Save()
        {
            lock (shared)
            {
                int c = ChangeCounter();
                if (c == Counter)
                    return;
                Write(Path, Work, Version);
                Counter = c;
            }
        }

        int ChangeCounter()
        {
            byte[] b = new byte[28];
            using (FileStream f = File.OpenRead(Work))
                return f.Read(b, 0, 28) < 28 ? 0 : b[24] << 24 | b[25] << 16 | b[26] << 8 | b[27];
        }

        internal static void Write(string path, string image, int version)
        {
            string tmp = path + "~";
            using (FileStream o = File.Create(tmp))
            {
                o.Write(Encoding.ASCII.GetBytes(Mark), 0, 16);
                o.Write(BitConverter.GetBytes(version), 0, 4);
                if (image != null)
                    using (FileStream i = File.OpenRead(image))
                        i.CopyTo(o);
            }
            File.Delete(path);
            File.Move(tmp, path);
        }

        internal void Drop()
        {
            File.Delete(Work);
            File.Delete(Work + "-journal");
        }
    }

    public class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }

        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        string FilePath
        {
            get { return SqlCeConnection.PathOf(LocalConnectionString); }
        }

        public void CreateDatabase()
        {
            // Only the path taken from the connection string affects the new file here, whereas
            // SQL Server Compact's CreateDatabase also applies options such as password,
            // encryption and locale from that string.
            if (File.Exists(FilePath))
                throw new SqlCeException("File already exists. Try using a different database name. [ File name = " + FilePath + " ]");
            SdfFile.Write(FilePath, null, SdfFile.V40);
        }

        public bool Verify()
        {
            return Verify(VerifyOption.Default);
        }

        public bool Verify(VerifyOption option)
        {
            SdfFile f = SdfFile.Exclusive(FilePath, false);
            try
            {
                using (SqliteConnection c = f.Connect())
                    return Check(c, option);
            }
            finally
            {
                f.Drop();
            }
        }

        static bool Check(SqliteConnection c, VerifyOption option)
        {
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(option == VerifyOption.Enhanced ? "PRAGMA integrity_check" : "PRAGMA quick_check", c))
                    return "ok".Equals(cmd.ExecuteScalar());
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        /// <summary>
        /// Восстановление: база переписывается заново из читаемых строк. RecoverAllOrFail отказывает, если база повреждена.
        /// </summary>
        public void Repair(string connectionString, RepairOption options)
        {
            // The connectionString argument is not read here: the file always comes from
            // LocalConnectionString, whereas SQL Server Compact's Repair works on the database
            // that argument names.
            SdfFile f = SdfFile.Exclusive(FilePath, false);
            string fresh = IOPath.GetTempFileName();
            try
            {
                bool ok;
                using (SqliteConnection c = f.Connect())
                    ok = Check(c, VerifyOption.Enhanced);
                // DeleteCorruptedRows, RecoverCorruptedRows and RecoverAllPossibleRows all go
                // through the same row-by-row copy here, and only RecoverAllOrFail changes the
                // outcome, unlike SQL Server Compact, which treats those options differently.
                if (!ok && options == RepairOption.RecoverAllOrFail)
                    throw new SqlCeException("The database is corrupted and cannot be repaired without loss of data. [ Database name = " + FilePath + " ]");
                using (SqliteConnection c = SdfFile.Connect(fresh))
                    Salvage(c, f.Work);
                SdfFile.Write(FilePath, fresh, f.Version);
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e, FilePath);
            }
            finally
            {
                f.Drop();
                File.Delete(fresh);
            }
        }

        static void Salvage(SqliteConnection c, string image)
        {
            Exec(c, "ATTACH '" + image.Replace("'", "''") + "' AS src");
            List<string[]> schema = new List<string[]>();
            using (SqliteCommand cmd = new SqliteCommand("SELECT type, name, sql FROM src.sqlite_master WHERE sql IS NOT NULL AND substr(name, 1, 7) <> 'sqlite_' ORDER BY type DESC", c))
            using (SqliteDataReader r = cmd.ExecuteReader())
                while (r.Read())
                    schema.Add(new[] { r.GetString(0), r.GetString(1), r.GetString(2) });
            foreach (string[] o in schema)
            {
                if (o[0] != "table")
                {
                    try { Exec(c, o[2]); } catch (SqliteException) { }
                    continue;
                }
                Exec(c, o[2]);
                try
                {
                    Exec(c, "INSERT INTO main.[" + o[1] + "] SELECT * FROM src.[" + o[1] + "]");
                }
                catch (SqliteException)
                {
                    // строки по одной, пока читается таблица
                    List<long> ids = new List<long>();
                    try
                    {
                        using (SqliteCommand cmd = new SqliteCommand("SELECT rowid FROM src.[" + o[1] + "]", c))
                        using (SqliteDataReader r = cmd.ExecuteReader())
                            while (r.Read())
                                ids.Add(r.GetInt64(0));
                    }
                    catch (SqliteException) { }
                    foreach (long id in ids)
                        try { Exec(c, "INSERT INTO main.[" + o[1] + "] SELECT * FROM src.[" + o[1] + "] WHERE rowid=" + id); } catch (SqliteException) { }
                }
            }
            Exec(c, "DETACH src");
        }

        /// <summary>сжатие (VACUUM); connectionString - база назначения, по умолчанию та же</summary>
        public void Compact(string connectionString)
        {
            string dest = connectionString == null ? FilePath : SqlCeConnection.PathOf(connectionString);
            SdfFile f = SdfFile.Exclusive(FilePath, false);
            try
            {
                if (dest != FilePath && File.Exists(dest))
                    throw new SqlCeException("File already exists. Try using a different database name. [ File name = " + dest + " ]");
                using (SqliteConnection c = f.Connect())
                    Exec(c, "VACUUM");
                SdfFile.Write(dest, f.Work, f.Version);
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e, FilePath);
            }
            finally
            {
                f.Drop();
            }
        }

        /// <summary>перевод файла прежней версии в 4.0; образ SQLite при этом не меняется</summary>
        public void Upgrade()
        {
            SdfFile f = SdfFile.Exclusive(FilePath, true);
            try
            {
                if (f.Version != SdfFile.V40)
                    SdfFile.Write(FilePath, f.Work, SdfFile.V40);
            }
            finally
            {
                f.Drop();
            }
        }

        static void Exec(SqliteConnection c, string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Dispose does nothing here, since no method keeps a working copy open between calls: each
        /// drops its copy in its finally block.
        /// </summary>
        public void Dispose() { }
    }
}
