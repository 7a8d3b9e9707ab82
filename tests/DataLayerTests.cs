using System;
using System.Data.Common;
using System.Linq;
using Courier.NET.DB;
using MelveLin.DB;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>Запись заголовка документа в виде записи каркаса (как CourierDocHeaders программы)</summary>
    public class Header : AGenericDBRecord
    {
        const string COLS = "HEADER_DOC_ID,HEADER_NAME,HEADER_VALUE";
        public int DocId;
        public string Name, Value;
        public override string getTableName() { return "DOC_HEADERS"; }
        public override string getPKName() { return "HEADER_ID"; }
        public override string getInsertQuery() { return generateInsertStatement(COLS); }
        public override string getUpdateQuery() { return generateUpdateStatement(COLS); }
        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, "HEADER_DOC_ID", DocId);
            DBHelper.addWithValue(cmd, "HEADER_NAME", Name);
            DBHelper.addWithValue(cmd, "HEADER_VALUE", Value);
        }
        public override void read(DbDataReader reader)
        {
            base.read(reader);
            DocId = (int)getNullableIntValue(dbFields, "HEADER_DOC_ID");
            Name = getNullableStrValue(dbFields, "HEADER_NAME");
            Value = getNullableStrValue(dbFields, "HEADER_VALUE");
        }
    }

    [Collection("MNSXMLChecker")] // меняет текущий каталог процесса
    public class DataLayerTests : IDisposable
    {
        readonly ArmWorkDir work = new ArmWorkDir();
        public void Dispose() { work.Dispose(); }

        [Fact]
        public void RecordIsInsertedReadAndDeleted()
        {
            new TestEngine();
            int id = new Header { DocId = 5, Name = "MailAttachmentName", Value = "a.zip" }.insert();
            new Header { DocId = 5, Name = "ArjName", Value = "" }.insert();
            Assert.True(id > 0);
            Header h = AGenericDBRecord.getById<Header>(id);
            Assert.Equal("a.zip", h.Value);
            Assert.Equal(new[] { "ArjName", "MailAttachmentName" }, AGenericDBRecord.getAll<Header>("HEADER_DOC_ID=@param1", "HEADER_NAME", 5).Select(x => x.Name));
            Assert.Equal(5, AGenericDBRecord.get<Header>("HEADER_NAME=@param1 AND HEADER_DOC_ID=@param2", "ArjName", 5).DocId);
            Assert.Null(AGenericDBRecord.get<Header>("HEADER_NAME=@param1", "нет"));
            Assert.True(h.delete());
            Assert.Null(AGenericDBRecord.getById<Header>(id));
        }

        [Fact]
        public void UpdateWritesOnlyTheFieldsChangedSinceReading()
        {
            new TestEngine();
            int id = new Header { DocId = 1, Name = "N", Value = "v1" }.insert();
            Header h = AGenericDBRecord.getById<Header>(id);
            DBHelper.execute("UPDATE DOC_HEADERS SET HEADER_NAME='другой' WHERE HEADER_ID=@param1", id); // изменение другим пользователем
            h.Value = "v2";
            Assert.True(h.update());
            var row = DBHelper.executeQuery("SELECT * FROM DOC_HEADERS WHERE HEADER_ID=@param1", id).Single();
            Assert.Equal("другой", row["HEADER_NAME"]);
            Assert.Equal("v2", row["HEADER_VALUE"]);
            DBHelper.execute("UPDATE DOC_HEADERS SET HEADER_VALUE='чужое' WHERE HEADER_ID=@param1", id);
            Assert.True(h.update()); // ничего не изменено - ничего не пишется
            Assert.Equal("чужое", DBHelper.executeScalar<string>("SELECT HEADER_VALUE FROM DOC_HEADERS WHERE HEADER_ID=@param1", id));
            Assert.True(h.updateColumnValue("HEADER_VALUE", "v3"));
            Assert.Equal("v3", AGenericDBRecord.getById<Header>(id).Value);
        }

        [Fact]
        public void QueriesBindNumberedParametersAndReadNullsAsDefaults()
        {
            new TestEngine();
            Assert.Equal(0, DBHelper.executeScalar<int>("SELECT MAX(DOC_ID) AS m FROM DOCS"));
            Assert.Null(DBHelper.executeScalar<string>("SELECT TOP 1 REF_VALUE FROM REFERENCE WHERE REF_CATEGORY='NOTES'"));
            DBHelper.execute("INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE) VALUES (@param1, @param2, @param1)", "NOTES", "O'Brien");
            var rows = DBHelper.executeQuery("SELECT REF_KEY, REF_VAL2 FROM REFERENCE WHERE REF_CATEGORY=@param1 AND REF_VALUE=@param1", "NOTES");
            Assert.Equal("O'Brien", rows.Single()["REF_KEY"]);
            Assert.Equal(DBNull.Value, AGenericDBRecord.select<GenericDBRecord>("SELECT REF_VAL2 FROM REFERENCE WHERE REF_CATEGORY='NOTES'").Single().dbFields["REF_VAL2"]);
        }

        [Fact]
        public void DocumentBlockingIsExclusiveInMultiUserMode()
        {
            new TestEngine().setSetting("DataBase", "MultiUser", "true");
            TestEngine e = new TestEngine();
            Assert.True(e.dbAdapter.isMultiUser);
            const string lockSql = "INSERT INTO DOC_BLOCKINGS (BLK_DOC_ID, BLK_USER_ID, BLK_TIME, BLK_OPERATION) VALUES(@param1, @param2, getdate(), @param3)";
            Assert.Equal(1, DBHelper.execute(lockSql, 7, 1, "EDIT"));
            Assert.ThrowsAny<DbException>(() => DBHelper.execute(lockSql, 7, 2, "SIGN"));
            Assert.Equal(1, DBHelper.execute(lockSql, 8, 2, "SIGN"));
            Assert.Equal(1, DBHelper.execute("DELETE FROM DOC_BLOCKINGS WHERE BLK_DOC_ID=@param1 AND BLK_USER_ID=@param2", 7, 1));
            Assert.Equal(1, DBHelper.execute(lockSql, 7, 2, "SIGN"));
        }

        [Fact]
        public void DocHeadersJoinAsColumnsOfADocumentQuery()
        {
            TestEngine e = new TestEngine();
            DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE) VALUES ('a.xml', 1, 2, 1, 'SENT')");
            new Header { DocId = 1, Name = "ArjName", Value = "ARHBG_1.ARJ" }.insert();
            string sql = e.dbAdapter.joinDocHeadersToQuery(GenericArmFoldersQuery(), new[] { "ArjName", "Нет" });
            var row = DBHelper.executeQuery("select * from (" + sql + ") as T WHERE [ArjName]=@param1", "ARHBG_1.ARJ").Single();
            Assert.Equal("a.xml", row["DOC_FILENAME"]);
            Assert.Equal(DBNull.Value, row["Нет"]);
        }

        static string GenericArmFoldersQuery()
        {
            return MelveLin.engine.GenericArmFolders.resolveVariables("SELECT * FROM ${V_OUT_DOCS} WHERE DOC_STATE='SENT'");
        }
    }
}
