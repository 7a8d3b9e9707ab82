/*
 * xUnit tests that start the program with CourierRun and check how its data layer stores and reads
 * records: abonents and their subclasses, users with roles, groups and certificates, documents
 * with content, attachments, signatures, headers and history, and document locks. They also cover
 * both file-store backends, database verify, compact and repair, the upgrade of an older database
 * file, partial updates, parameter binding and the join of document headers as columns. newDoc
 * creates documents through the engine singleton, so it only works inside a running CourierRun.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.DB;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>Записи БД программы (CourierAbonent, CourierUser, CourierDocument, хранилища файлов, SQLCEDBUtils) в запущенной программе</summary>
    [Collection("Program")] // меняет текущий каталог процесса
    public class DataLayerTests
    {
        /// <summary>Новый исходящий документ текущей организации, как его создает программа</summary>
        internal static CourierDocument newDoc(string filename, string state = CourierDocument.DOCSTATE_DRAFT, DateTime? created = null)
        {
            // Takes the engine from its singleton, which only exists while a CourierRun is alive.
            CourierEngine e = CourierEngine.Instance;
            CourierDocument doc = new CourierDocument(e.getDBConnection(), e);
            // The local organization is both sender and recipient, and the type is PLAINTEXT.
            doc.init("PLAINTEXT", "", "", filename, "Письмо", e.LocalOrganization.Id, e.LocalOrganization.Id, state);
            // When created is null, the createDate set by init is kept.
            doc.createDate = created ?? doc.createDate;
            doc.insert();
            return doc;
        }

        [Fact]
        public void OrganizationsOfTwoTypesUserWithRoleAndGroupAndCertificateAreSavedAndLoaded()
        {
            // A unique temporary folder for the certificate files that makeCert writes.
            string dir = Path.Combine(Path.GetTempPath(), "dl" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var run = new CourierRun())
            {
                DbConnection c = run.Engine.getDBConnection();
                CourierAbonent local = run.Engine.LocalOrganization;
                // The local organization's КодНО equals the code of the НО inserted next. The NP
                // assertion below expects that НО to be its only contragent.
                local.setExtInfoProperty("КодНО", "7707");
                new CourierAbonent(c) { Name = "ИФНС 7707", email = "7707@test", code = "7707", type = "НО" }.insert();
                new CourierAbonent(c) { Name = "УПФР", email = "pfr@test", code = "087001", type = CourierAbonent.ABN_TYPE_PFR }.insert();
                var org = new CourierAbonentStrahovatel(c) { Name = "ООО Бета", email = "b@test", code = "087-001-000001", type = CourierAbonent.ABN_TYPE_PFR_CLIENT };
                // The PFR site code matches the code of the УПФР abonent just inserted, and the
                // strahovatel's contragent list is expected to hold exactly that one.
                org.setExtInfoProperty("КодУчасткаПФР", "087001", false);
                org.insert();
                // Reloads the organization from the database and asks createSpecialAbonent for its
                // type-specific class, which is then checked with IsType.
                CourierAbonent np = CourierAbonent.createSpecialAbonent(AGenericDBRecord.getById<CourierAbonent>(local.Id));
                Assert.Equal("ИФНС 7707", Assert.IsType<CourierAbonentNP>(np).getAvailableContragents(false).Single().Name);
                CourierAbonent pfrOrg = CourierAbonent.createSpecialAbonent(AGenericDBRecord.getById<CourierAbonent>(org.Id));
                Assert.Equal("УПФР", Assert.IsType<CourierAbonentStrahovatel>(pfrOrg).getAvailableContragents().Single().Name);

                // The action is granted as "sign" but checked below as "Sign", so the test expects
                // role checks to ignore case.
                var role = new CourierUserRole(c) { Name = "Оператор", description = "", grantedActions = { "sign", "MAIL" } };
                role.insert();
                new CourierUser(c) { login = "ivanov", name = "Иванов И.И.", position = "бухгалтер", abnId = org.Id, userRoleId = role.Id }.insert();
                new CourierUserGroup(c) { Name = "Отчеты ПФР", AbnType = org.type, AllowedGroupDocTypes = new List<string> { "ПФР 1", "ПФР 2 1.0" } }.insert();
                // @param1 is bound to "ivanov".
                CourierUser user = AGenericDBRecord.get<CourierUser>("USER_LOGIN=@param1", "ivanov");
                Assert.True(user.getUserRole().isActionAllowed("Sign"));
                Assert.False(user.isAdmin());
                Assert.Equal("ООО Бета", user.getAbonent().Name);
                int score;
                // The document (ПФР, 2, 1.0) is matched by the three-part entry "ПФР 2 1.0" of the
                // group, and the expected score for that match is 3.
                Assert.True(user.getUserGroups().Single().isDocAllowedInGroup("ПФР", "2", "1.0", out score));
                Assert.Equal(3, score);

                X509Certificate2 x = ExchangeBaseTests.makeCert(dir, "Petrov");
                // The certificate is attached to the local organization, yet it is read back
                // through the engine's current user and through np, a copy of the same
                // organization loaded as its NP subclass.
                local.appendNewCert(x, true, 1);
                CourierCert cert = run.Engine.User.getCryptCert();
                Assert.Equal(x.RawData, cert.CertFile);
                Assert.Equal("Petrov", cert.OwnerFIO);
                Assert.Equal(cert.Id, np.getCertificateByThumbprint(x.Thumbprint).Id);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DocumentWithItsPartsIsSavedLoadedBlockedAndUnblocked()
        {
            // MultiUser="true" is needed because without it locks are never stored (see the last
            // blocking test).
            using (var run = new CourierRun("MultiUser=\"true\""))
            {
                CourierEngine e = run.Engine;
                CourierDocument doc = newDoc("письмо.txt");
                // Returns true on success, and so do addDocHistoryItem, getById and the lock calls
                // asserted below.
                Assert.True(doc.insertDocContentXML("<Файл ИдФайл=\"1\"><Документ/></Файл>"));
                doc.attachFile("акт.pdf", new byte[] { 1, 2, 3 }, CourierAttachment.DEFAULT_ATT_TYPE, true);
                var sig = new CourierSignature(e.getDBConnection());
                // The certificate is an in-memory object with a made-up thumbprint. Only the
                // signature bytes { 9, 8 } are checked later.
                sig.init(doc.Id, null, null, new CourierCert { OwnerFIO = "Петров", Thumbprint = "AB01", SignRights = 1 }, new byte[] { 9, 8 });
                sig.insert();
                doc.setHeader(CourierDocument.MAIL_CONTAINER_NAME, "a.zip");
                Assert.True(doc.addDocHistoryItem("INFO", "CREATE", "создан"));
                Assert.True(doc.addDocHistoryItem("WARN", "CHECK", "ошибки ФЛК"));

                // A second object for the same row, so every value below is read from the database
                // and not from the object that wrote it.
                CourierDocument back = new CourierDocument(e.getDBConnection(), e);
                Assert.True(back.getById(doc.Id));
                Assert.Equal("письмо.txt", back.filename);
                Assert.Contains("ИдФайл=\"1\"", back.getDocContentXML());
                Assert.True(back.hasAttachments);
                Assert.Equal(new byte[] { 1, 2, 3 }, e.Filestore.readFile(doc.Id, back.getAttachments().Single().FileName));
                Assert.Equal(new byte[] { 9, 8 }, back.getSignatures().Single().File);
                Assert.Equal("a.zip", back.getHeader(CourierDocument.MAIL_CONTAINER_NAME));
                // History comes back in insertion order, each entry stamped with the run's user
                // login "sa".
                Assert.Equal(new[] { "CREATE sa", "CHECK sa" }, back.getDocHistory().Select(h => h.type + " " + h.user.login));
                Assert.InRange(back.getDocHistory()[0].date, DateTime.Now.AddMinutes(-1), DateTime.Now);

                IGenericDocBlocking blk;
                Assert.True(back.tryLockDocument("SIGN", out blk));
                // The lock belongs to the document row, not to the object: doc cannot take EDIT
                // while back holds SIGN, even though both are the same user.
                Assert.False(doc.tryLockDocument("EDIT", out blk));
                blk = doc.queryLockState();
                Assert.Equal("SIGN sa", blk.operation + " " + blk.userLogin);
                // With false, the unlock succeeds here because the lock is the caller's own. A
                // lock held by another user needs true (see the exclusivity test).
                Assert.True(back.unlockDocument(false));
                Assert.Null(doc.queryLockState());
            }
        }

        [Theory]
        [InlineData("UseDBFileStore=\"true\"")] // таблица FILESTORE
        [InlineData("UseDBFileStore=\"false\"")] // каталог Filestore
        public void FileStoreGivesBackTheFileItWasGiven(string store)
        {
            using (var run = new CourierRun(store))
            {
                ICourierFilestore fs = run.Engine.getFileStore();
                // 40000 'Ж' characters encode to 80000 UTF-8 bytes, since each Cyrillic letter
                // takes two bytes.
                byte[] big = Encoding.UTF8.GetBytes(new string('Ж', 40000)), small = { 0, 1, 2 }; // большой файл хранится сжатым
                // The file store accepts an id that has no DOCS row.
                const int docId = 48213; // каталог Filestore - в каталоге процесса, общем для всех тестов
                fs.writeFile(docId, "отчет.xml", big);
                fs.writeFile(docId, "a.bin", small);
                Assert.Equal(big, fs.readFile(docId, "отчет.xml"));
                Assert.Equal(small, fs.readFile(docId, "a.bin"));
                // The order of the returned names is not relied on, so they are sorted before
                // comparing.
                Assert.Equal(new[] { "a.bin", "отчет.xml" }, fs.getAssociatedFilenames(docId).OrderBy(f => f));
                Assert.True(fs.deleteFile(docId, "отчет.xml") && fs.deleteFile(docId, "a.bin"));
                // With false as the third argument, a missing file reads as null.
                Assert.Null(fs.readFile(docId, "отчет.xml", false));
                Assert.Equal("", fs.readFileToTmp(docId, "отчет.xml", false)); // файла нет - нет и пути к нему
            }
        }

        [Fact]
        public void DatabaseIsVerifiedCompactedAndADamagedFileRepaired()
        {
            // The texts of the message boxes shown during the run are taken from run.Boxes.
            using (var run = new CourierRun { Yes = true })
            {
                CourierDocument doc = newDoc("a.txt");
                // Forty 3000-character history rows. After the repair the test expects between 1
                // and 39 DOC_HISTORY rows, so some rows are lost and at least one survives.
                for (int i = 0; i < 40; i++)
                    doc.addDocHistoryItem("INFO", "T", new string('x', 3000));
                Assert.True(run.Engine.performAction("BACKUP VERIFY")); // меню "Обслуживание БД"
                Assert.Contains("Ошибок не обнаружено", run.Boxes.Last());
                Assert.True(run.Engine.performAction("BACKUP COMPACT"));
                Assert.Contains("успешно оптимизирована", run.Boxes.Last());
                string backup = Path.Combine(System.Windows.Forms.Application.StartupPath, "backup"); // каталог процесса, общий для тестов
                // The backup name is the last space-separated word of the message; the file on
                // disk is that name plus ".zip".
                string copy = run.Boxes.Single(m => m.StartsWith("Создана резервная копия БД с именем ")).Split(' ').Last();
                File.Delete(Path.Combine(backup, copy + ".zip"));

                run.Engine.closeDBConnection(); // -checkdb проверяет файл до соединения с БД
                byte[] b = File.ReadAllBytes("courier6.sdf");
                // Overwrites 3000 bytes starting at the middle of the database file with one
                // constant byte value.
                for (int i = b.Length / 2; i < b.Length / 2 + 3000; i++)
                    b[i] = 0x5A;
                File.WriteAllBytes("courier6.sdf", b);
                run.Boxes.Clear();
                // Files already in the shared backup folder are noted first, so the one made by
                // this repair can be found by difference and deleted.
                string[] before = Directory.GetFiles(backup, "corruptedBeforeRepair_*");
                Assert.True(SQLCEDBUtils.checkDBSQLCE());
                Assert.Contains("повреждена", run.Boxes[0]);
                Assert.Contains("возможна незначительная потеря данных", run.Boxes.Last());
                File.Delete(Directory.GetFiles(backup, "corruptedBeforeRepair_*").Except(before).Single());
                // After the repair the file is expected to pass verification.
                Assert.True(SQLCEDBUtils.verifyDB(true));
                Assert.InRange(DBHelper.executeScalar<int>("SELECT COUNT(*) FROM DOC_HISTORY"), 1, 39);
            }
        }

        // Файл SQL CE 3.5 программа при запуске обновляет до 4.0 (с копией до обновления) и работает на нем дальше
        [Fact]
        public void AnEarlierVersionFileIsUpgradedOnStart()
        {
            using (var run = new CourierRun())
            {
                newDoc("a.txt");
                // Closes the form and the connection so the database file can be rewritten before
                // the program is started again.
                run.Form.Dispose();
                run.Engine.closeDBConnection();
                byte[] b = File.ReadAllBytes("courier6.sdf");
                BitConverter.GetBytes(0x00357B9D).CopyTo(b, 16); // версия SQL CE 3.5, как ее читает SQLCEDBUtils.DetermineVersion
                File.WriteAllBytes("courier6.sdf", b);
                string backup = Path.Combine(System.Windows.Forms.Application.StartupPath, "backup");
                // The backup folder may not exist yet, hence the empty list.
                string[] before = Directory.Exists(backup) ? Directory.GetFiles(backup, "UpgradeFrom35_*") : new string[0];
                // Starts the program again on the patched file; the upgrade prompt and the
                // document row that survives it are checked next.
                run.start();
                Assert.Contains(run.Boxes, m => m.StartsWith("Сейчас будет произведено обновление БД courier6.sdf до версии SQLCE 4.0"));
                Assert.Equal(1, DBHelper.executeScalar<int>("SELECT COUNT(*) FROM DOCS WHERE DOC_FILENAME='a.txt'"));
                File.Delete(Directory.GetFiles(backup, "UpgradeFrom35_*").Except(before).Single());
            }
        }

        [Fact]
        public void UpdateWritesOnlyTheFieldsChangedSinceReading()
        {
            using (var run = new CourierRun())
            {
                int id = run.Engine.LocalOrganization.Id;
                // Loads the record, which is the point the update compares against.
                CourierAbonent abn = AGenericDBRecord.getById<CourierAbonent>(id);
                DBHelper.execute("UPDATE ABONENTS SET ABN_NAME='другой' WHERE ABN_ID=@param1", id); // изменение другим пользователем
                abn.email = "new@test";
                // Only ABN_EMAIL changed in the object, so the other user's ABN_NAME must survive
                // the update.
                Assert.True(abn.update());
                var row = DBHelper.executeQuery("SELECT * FROM ABONENTS WHERE ABN_ID=@param1", id).Single();
                Assert.Equal("другой", row["ABN_NAME"]);
                Assert.Equal("new@test", row["ABN_EMAIL"]);
                DBHelper.execute("UPDATE ABONENTS SET ABN_EMAIL='чужое' WHERE ABN_ID=@param1", id);
                Assert.True(abn.update()); // ничего не изменено - ничего не пишется
                Assert.Equal("чужое", DBHelper.executeScalar<string>("SELECT ABN_EMAIL FROM ABONENTS WHERE ABN_ID=@param1", id));
                // Writes one column directly, even though the object has no pending change.
                Assert.True(abn.updateColumnValue("ABN_EMAIL", "v3"));
                Assert.Equal("v3", AGenericDBRecord.getById<CourierAbonent>(id).email);
                // No matching row gives null rather than an exception.
                Assert.Null(AGenericDBRecord.get<CourierAbonent>("ABN_NAME=@param1", "нет"));
            }
        }

        [Fact]
        public void QueriesBindNumberedParametersAndReadNullsAsDefaults()
        {
            using (new CourierRun())
            {
                // DOCS is empty in a new database: MAX yields NULL, which executeScalar<int>
                // returns as 0. For string, no row at all gives null.
                Assert.Equal(0, DBHelper.executeScalar<int>("SELECT MAX(DOC_ID) AS m FROM DOCS"));
                Assert.Null(DBHelper.executeScalar<string>("SELECT TOP 1 REF_VALUE FROM REFERENCE WHERE REF_CATEGORY='NOTES'"));
                // @param1 is used twice and binds "NOTES" both times. The apostrophe needs no
                // escaping because the value is a parameter.
                DBHelper.execute("INSERT INTO REFERENCE (REF_CATEGORY, REF_KEY, REF_VALUE) VALUES (@param1, @param2, @param1)", "NOTES", "O'Brien");
                var rows = DBHelper.executeQuery("SELECT REF_KEY, REF_VAL2 FROM REFERENCE WHERE REF_CATEGORY=@param1 AND REF_VALUE=@param1", "NOTES");
                Assert.Equal("O'Brien", rows.Single()["REF_KEY"]);
                // A column left unset comes back as DBNull in dbFields, unlike executeScalar,
                // which turns NULL into a default.
                Assert.Equal(DBNull.Value, AGenericDBRecord.select<GenericDBRecord>("SELECT REF_VAL2 FROM REFERENCE WHERE REF_CATEGORY='NOTES'").Single().dbFields["REF_VAL2"]);
            }
        }

        [Fact]
        public void DocumentBlockingIsExclusiveInMultiUserModeAndAbsentOtherwise()
        {
            using (var run = new CourierRun("MultiUser=\"true\""))
            {
                CourierDocument doc = newDoc("a.txt");
                IGenericDocBlocking blk;
                // A lock row for user 99, who is not the run's user, stands for another user's
                // EDIT lock.
                DBHelper.execute("INSERT INTO DOC_BLOCKINGS (BLK_DOC_ID, BLK_USER_ID, BLK_TIME, BLK_OPERATION) VALUES(@param1, 99, getdate(), 'EDIT')", doc.Id);
                Assert.False(doc.tryLockDocument("SIGN", out blk)); // документ заблокирован другим пользователем
                // With false, another user's lock is not removed; with true it is removed, after
                // which the current user can take the lock.
                Assert.False(doc.unlockDocument(false));
                Assert.True(doc.unlockDocument(true));
                Assert.True(doc.tryLockDocument("SIGN", out blk));
                // A lock on one document does not stop locking another.
                Assert.True(newDoc("b.txt").tryLockDocument("SIGN", out blk));
            }
            // Without MultiUser, tryLockDocument always reports success, even twice in a row, and
            // no lock is recorded.
            using (var run = new CourierRun())
            {
                CourierDocument doc = newDoc("a.txt");
                IGenericDocBlocking blk;
                Assert.True(doc.tryLockDocument("SIGN", out blk));
                Assert.True(doc.tryLockDocument("SIGN", out blk));
                Assert.Null(doc.queryLockState());
            }
        }

        [Fact]
        public void DocHeadersJoinAsColumnsOfADocumentQuery()
        {
            using (var run = new CourierRun())
            {
                newDoc("a.xml").setHeader("ArjName", "ARHBG_1.ARJ");
                // Each requested header becomes a column named after it. "Нет" is set on no
                // document, so its column is DBNull.
                string sql = run.Engine.dbAdapter.joinDocHeadersToQuery(GenericArmFoldersQuery(), new[] { "ArjName", "Нет" });
                // The joined query is wrapped as a subselect so the header column can be filtered
                // by name.
                var row = DBHelper.executeQuery("select * from (" + sql + ") as T WHERE [ArjName]=@param1", "ARHBG_1.ARJ").Single();
                Assert.Equal("a.xml", row["DOC_FILENAME"]);
                Assert.Equal(DBNull.Value, row["Нет"]);
            }
        }

        static string GenericArmFoldersQuery()
        {
            // newDoc's default state DRAFT satisfies this filter, so the document made in the test
            // is among the rows.
            return MelveLin.engine.GenericArmFolders.resolveVariables("SELECT * FROM ${V_OUT_DOCS} WHERE DOC_STATE='DRAFT'");
        }
    }
}
