using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>База SQL CE (stand-in над SQLite): T-SQL кода, схема courier6.sql, обслуживание файла.</summary>
    public class SqlServerCeTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sqlce" + Guid.NewGuid().ToString("N"));
        readonly string cs;

        public SqlServerCeTests()
        {
            Directory.CreateDirectory(dir);
            cs = "Data Source=" + Path.Combine(dir, "courier6.sdf") + ";Password=x;Max Database Size=1024;Persist Security Info=False";
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static string Schema()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "004_CourierNET")))
                d = Path.GetDirectoryName(d);
            return File.ReadAllText(Path.Combine(d, "004_CourierNET/app/courier6.sql"));
        }

        /// <summary>новый файл БД со схемой, как его делает программа, и пара абонентов и документов</summary>
        SqlCeConnection NewDb()
        {
            new SqlCeEngine(cs).CreateDatabase();
            SqlCeConnection c = new SqlCeConnection(cs);
            c.Open();
            foreach (string sql in Schema().Split(';').Where(s => s.Contains("CREATE")))
                new SqlCeCommand(sql, c).ExecuteNonQuery();
            Exec(c, "INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE) VALUES ('ООО Альфа', 'a@test', '7701', 'НП')");
            Exec(c, "INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_PARENT_ABN_ID) VALUES (@param1, 'b@test', '77_1', 'НП', 1)", "БЕТА");
            foreach (int days in new[] { 0, 10 })
                Exec(c, "INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE, DOC_GUID) " +
                    "VALUES (@param1, @param2, 1, 2, 1, 'SENT', 'g1')", "f" + days + ".xml", DateTime.Now.AddDays(-days));
            return c;
        }

        static object Exec(SqlCeConnection c, string sql, params object[] args)
        {
            SqlCeCommand cmd = new SqlCeCommand(sql, c);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@param" + (i + 1), args[i]);
            return cmd.ExecuteScalar();
        }

        [Theory]
        [InlineData("select top(1) DOC_ID from DOCS where DOC_GUID=@param1 AND DOC_ID<@param3 AND (DOC_SENDER_ABN_ID=@param2) AND DOC_PURGED=0 AND DOC_STATE<>'DELETED' order by DOC_ID desc", 2, "g1", 1, 100)]
        [InlineData("SELECT TOP 1 ABN_CODE FROM ABONENTS WHERE ABN_ID IN (SELECT TOP (1) ABN_ID FROM ABONENTS ORDER BY ABN_ID DESC) AND ABN_BLOCKED=@param1; ", "77_1", false)]
        [InlineData("select count(*) from DOCS where DOC_FILENAME=@param1 and DOC_PURGED=CAST(0 as bit) AND [DOC_SENDER_ABN_ID]=@param2", 1, "f0.xml", 1)]
        [InlineData("SELECT COUNT(*) FROM ABONENTS WHERE ABN_CODE LIKE @param1 OR ABN_CODE LIKE '7_0%'", 2, "%[_]1")]
        [InlineData("SELECT COUNT(*) FROM ABONENTS WHERE ABN_NAME LIKE '%бет%' OR ABN_NAME LIKE 'ооо [а-я]%' OR ABN_TYPE='нп'", 2)]
        [InlineData("SELECT ISNULL(ABN_PARENT_ABN_ID, -1) + LEN(ABN_CODE) FROM ABONENTS WHERE ABN_ID=1", 3)]
        [InlineData("SELECT COUNT(*) FROM DOCS WITH (NOLOCK) WHERE DOC_CREATE_DATE>(getDate()-3) AND DOC_CREATE_DATE<=getdate()", 1)]
        [InlineData("SELECT COUNT(*) FROM DOCS WHERE DOC_CREATE_DATE>=(CONVERT(DATETIME, '2020-01-01 00:00:00', 102))", 2)]
        [InlineData(@"(SELECT TOP(100) DOC.*, DT.* FROM (DOCS AS DOC LEFT OUTER JOIN DOC_TYPES AS DT ON DOC.DOC_TYPE_ID = DT.DT_ID)
            WHERE DOC_PURGED=0 AND DOC_CREATE_DATE>(getDate()-365)) ORDER BY DATEPART(year, DOC_CREATE_DATE) DESC, DATEPART(dayofyear, DOC_CREATE_DATE) DESC", 1)]
        public void RunsTheTSqlOfTheCode(string sql, object expected, params object[] args)
        {
            using (SqlCeConnection c = NewDb())
                Assert.Equal(expected, Exec(c, sql, args));
        }

        [Fact]
        public void InsertGivesIdentityAndKeepsTypesAndParameters()
        {
            using (SqlCeConnection c = NewDb())
            {
                DateTime edited = DateTime.Now;
                SqlCeCommand ins = c.CreateCommand();
                ins.CommandText = "INSERT INTO DOCS (DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE, DOC_EXT_STATE, DOC_LAST_EDITED_DATE, DOC_INCOMING) VALUES (1, 2, 1, @state, @ext, @edited, @in)";
                ins.Parameters.AddWithValue("state", "NEW");
                ins.Parameters.AddWithValue("@ext", DBNull.Value);
                ins.Parameters.AddWithValue("@edited", edited);
                ins.Parameters.AddWithValue("@in", true);
                Assert.Equal(1, ins.ExecuteNonQuery());
                Assert.Equal(3, Convert.ToInt32(Exec(c, "select @@IDENTITY")));
                Assert.Equal(1, Exec(c, "SELECT COUNT(*) FROM DOCS WHERE DOC_ID=@param1 AND DOC_LAST_EDITED_DATE=@param2", 3, edited));
                using (SqlCeDataReader r = new SqlCeCommand("SELECT * FROM DOCS WHERE DOC_ID=3", c).ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(3, (int)r["DOC_ID"]);
                    Assert.True((bool)r["DOC_INCOMING"]);
                    Assert.False((bool)r["DOC_PURGED"]);
                    Assert.Equal(edited.ToString("s"), ((DateTime)r["DOC_LAST_EDITED_DATE"]).ToString("s"));
                    Assert.True(r.IsDBNull(r.GetOrdinal("DOC_EXT_STATE")));
                }
                Exec(c, "INSERT INTO FILESTORE (FILE_DOC_ID, FILE_FILENAME, FILE_CONTENT, FILE_COMPRESSED) VALUES (3, 'a.bin', @param1, 0)", new byte[] { 0, 1, 2 });
                Assert.Equal(new byte[] { 0, 1, 2 }, Exec(c, "SELECT FILE_CONTENT FROM FILESTORE"));
                Assert.Throws<SqlCeException>(() => Exec(c, "SELECT * FROM NO_SUCH_TABLE"));
            }
        }

        [Fact]
        public void SchemaFileKeepsDataAndReadsAsSqlCe40()
        {
            string copy = Path.Combine(dir, "copy.sdf");
            using (SqlCeConnection c = NewDb())
            {
                using (SqlCeTransaction tx = c.BeginTransaction())
                {
                    Exec(c, "DELETE FROM DOCS");
                    tx.Rollback();
                }
                File.Copy(Path.Combine(dir, "courier6.sdf"), copy); // файл уже записан, хотя соединение открыто
            }
            using (FileStream f = File.OpenRead(copy))
            {
                f.Seek(16, SeekOrigin.Begin);
                Assert.Equal(0x003D0900, new BinaryReader(f).ReadInt32()); // как читает SQLCEDBUtils.DetermineVersion
            }
            DataTable t = new DataTable();
            new SqlCeDataAdapter("SELECT TOP 10 d.DOC_ID, ABN_NAME FROM DOCS d JOIN ABONENTS a ON d.DOC_SENDER_ABN_ID = a.ABN_ID " +
                "WHERE DOC_CREATE_DATE > getdate()-365 AND DOC_STATE<>'DELETED' ORDER BY DOC_ID DESC", new SqlCeConnection("Data Source=" + copy)).Fill(t);
            Assert.Equal(new object[] { 2, 1 }, t.Rows.Cast<DataRow>().Select(r => r["DOC_ID"]).ToArray());
            Assert.Equal("ООО Альфа", t.Rows[0]["ABN_NAME"]);
            using (SqlCeConnection c = new SqlCeConnection("Data Source=" + copy))
            {
                c.Open();
                t = new DataTable(); // a header the document lacks comes as null (HEADER_VALUE itself is NOT NULL)
                t.Load(new SqlCeCommand("SELECT DOC_ID, (SELECT HEADER_VALUE FROM DOC_HEADERS WHERE HEADER_DOC_ID=DOC_ID) AS H FROM DOCS", c).ExecuteReader());
                Assert.Equal(DBNull.Value, t.Rows[0]["H"]);
            }
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsReportedCorrupted() // как его распознает обработчик ошибок соединения CourierEngine
        {
            File.WriteAllBytes(Path.Combine(dir, "courier6.sdf"), new byte[4096]);
            Assert.Throws<SqlCeException>(() => new SqlCeEngine(cs).Verify(VerifyOption.Enhanced));
            Assert.Contains("corrupted", Assert.Throws<SqlCeException>(() => new SqlCeConnection(cs).Open()).Message);
        }

        [Fact]
        public void UpgradesAnEarlierVersionFile()
        {
            NewDb().Close();
            string path = Path.Combine(dir, "courier6.sdf");
            byte[] b = File.ReadAllBytes(path);
            BitConverter.GetBytes(0x00357B9D).CopyTo(b, 16); // SQL CE 3.5
            File.WriteAllBytes(path, b);
            Assert.Throws<SqlCeException>(() => new SqlCeConnection(cs).Open());
            new SqlCeEngine(cs).Upgrade();
            using (SqlCeConnection c = new SqlCeConnection(cs))
            {
                c.Open();
                Assert.Equal(2, Exec(c, "SELECT COUNT(*) FROM ABONENTS"));
            }
        }
    }
}
