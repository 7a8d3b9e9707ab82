using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Рабочий каталог программы во временной папке: config/ и courier6.sql из 004_CourierNET/app, свежая БД.
    /// Движок собирается из частей GenericArmEngine так же, как в конструкторе CourierEngine (его самого пока нет в сборке).
    /// </summary>
    public class ArmWorkDir : IDisposable
    {
        readonly string cwd = Environment.CurrentDirectory;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "arm" + Guid.NewGuid().ToString("N"));

        public ArmWorkDir()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "004_CourierNET"))) d = Path.GetDirectoryName(d);
            string app = Path.Combine(d, "004_CourierNET", "app");
            Directory.CreateDirectory(Path.Combine(Dir, "config"));
            foreach (string f in Directory.GetFiles(Path.Combine(app, "config")))
                File.Copy(f, Path.Combine(Dir, "config", Path.GetFileName(f)));
            File.Copy(Path.Combine(app, "courier6.sql"), Path.Combine(Dir, "courier6.sql"));
            Environment.CurrentDirectory = Dir;
        }

        public void Dispose()
        {
            GenericArmEngine.Instance?.closeDBConnection();
            Environment.CurrentDirectory = cwd;
            Directory.Delete(Dir, true);
        }
    }

    public class TestEngine : GenericArmEngine
    {
        public TestEngine()
        {
            Instance = this;
            loadSettingsFile();
            XmlNode db = settings.SelectSingleNode("/Settings/DataBase");
            dbProv = XmlUtil.getAttrValue(db, "DBProvider");
            connectionString = XmlUtil.getAttrValue(db, "ConnectionString");
            if (!File.Exists("courier6.sdf")) CourierSQLCEDBAdapter.createDatabase(connectionString);
            string login = "sa", pwd = null;
            authorizeUser(ref login, ref pwd, false);
            DBHelper.DBEngine = this;
            AGenericDBRecord.DBEngine = this;
            pluginsManager = new GenericPluginsManager { Engine = this };
            pluginsManager.loadPlugins();
            actionList = new GenericArmActions { engine = this };
            actionList.loadActionsList("./config/actions.xml");
            listViews = new Views(this);
            listViews.loadFromXML("./config/ListViews.xml");
            folders = new GenericArmFolders(this);
            folders.loadFromXML("./config/folders.xml");
        }

        public void grant(params string[] actions) { calcState = actions.ToDictionary(a => a); }
        Dictionary<string, string> calcState;
        public override void calcActionState(GenericArmAction action, List<IGenericArmDocument> docs) { calcActionState(action, calcState, docs); }

        class Views : GenericArmDocListViews
        {
            readonly GenericArmEngine e;
            public Views(GenericArmEngine e) { this.e = e; }
            protected override GenericArmDocListView createDocListView() { return new View { listViews = this, e = e }; }
            public override string saveState(string s) { return s; }
            public override void loadState(string s) { }
        }

        [Serializable]
        class View : GenericArmDocListView
        {
            [NonSerialized] public GenericArmEngine e;
            public override IColumnPlugin getColumnFormatterPlugin(string p) { return e.pluginsManager.getColumnFormatterPlugin(p); }
            public override List<CourierListRow> getDocuments(System.Data.Common.DbConnection c, string q, Dictionary<string, object> p) { return null; }
        }
    }

    /// <summary>
    /// Программа, как ее запускает пользователь: главное окно создает CourierGUI, а тот - CourierEngine в каталоге
    /// Courier.NET.exe, на новой БД с заполненной учетной записью (как после мастера). settings.xml после теста восстанавливается.
    /// Окна сообщений запоминаются в Boxes и закрываются (Yes - нажатием первой кнопки: ОК/Да).
    /// </summary>
    public class CourierRun : IDisposable
    {
        public static readonly string Dir = Path.GetDirectoryName(typeof(CourierEngine).Assembly.Location);
        public readonly string SettingsFile = Path.Combine(Dir, "config", "settings.xml");
        public readonly List<string> Boxes = new List<string>();
        public bool Yes;
        public CourierNETMainForm Form;
        readonly string cwd = Environment.CurrentDirectory, settings;
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };

        public CourierRun(string dbSettings = null)
        {
            settings = File.ReadAllText(SettingsFile);
            File.WriteAllText(SettingsFile, settings.Replace("MultiUser=\"false\"", dbSettings ?? "MultiUser=\"false\""));
            File.Delete(Path.Combine(Dir, "courier6.sdf"));
            Environment.CurrentDirectory = Dir;
            CourierSQLCEDBAdapter.createDatabase("Data Source=courier6.sdf");
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=courier6.sdf"))
            {
                c.Open();
                new System.Data.SqlServerCe.SqlCeCommand("UPDATE ABONENTS SET ABN_CODE='7707083893', ABN_NAME='ООО Ромашка'", c).ExecuteNonQuery();
            }
            timer.Tick += (s, e) =>
            {
                foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Boxes.Add(f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f) as string);
                    if (Yes) f.Controls.OfType<System.Windows.Forms.Button>().First().PerformClick(); else f.Close();
                }
            };
            timer.Start();
            start();
        }

        public CourierEngine Engine { get { return CourierEngine.Instance; } }

        /// <summary>(новый) запуск программы в том же каталоге</summary>
        public void start()
        {
            stop();
            Form = new CourierNETMainForm();
        }

        void stop()
        {
            Form?.Dispose();
            GenericArmEngine.Instance?.closeDBConnection();
        }

        public void Dispose()
        {
            timer.Stop();
            stop();
            File.WriteAllText(SettingsFile, settings);
            Environment.CurrentDirectory = cwd;
        }
    }

    /// <summary>Документы выборки папки, прочитанные так же, как при заполнении списка (CourierDocListView.getDocument)</summary>
    public static class FolderDocs
    {
        public static List<CourierDocument> read(string sql)
        {
            var conn = GenericArmEngine.Instance.getDBConnection();
            var res = new List<CourierDocument>();
            using (var cmd = DBHelper.createCommand(sql, conn))
            using (var r = cmd.ExecuteReader())
            {
                string[] cols = AGenericDBRecord.getColumnNames(r);
                while (r.Read()) res.Add(new CourierDocListView(null).getDocument(conn, r, cols));
            }
            return res;
        }
    }

    public class TestGui : GenericArmGUI
    {
        public List<string> Warnings = new List<string>();
        public override void showWarningMessage(string msg, Exception ex = null) { Warnings.Add(msg); }
    }

    [Collection("MNSXMLChecker")] // меняет текущий каталог процесса, как и тесты проверщика
    public class EngineTests : IDisposable
    {
        readonly ArmWorkDir work = new ArmWorkDir();
        public void Dispose() { work.Dispose(); }

        [Fact]
        public void EngineStartsOnConfigAndFreshDatabase()
        {
            TestEngine e = new TestEngine();
            Assert.True(File.Exists(Path.Combine(work.Dir, "courier6.sdf")));
            Assert.Equal(0, DBHelper.executeScalar<int>("SELECT COUNT(*) FROM DOCS"));
            Assert.Equal("SQLCE", e.dbAdapter.getDBType());
            Assert.False(e.dbAdapter.isMultiUser);
            Assert.False(e.useDBFileStore);
            Assert.Equal("CourierPluginNalogPFR.standard_actions.ExchangeActionPlugin", GenericArmEngine.ActionList.getAction("MAIL").pluginClassName);
            Assert.NotNull(GenericArmEngine.ListViews.getListView("OUT"));
            Assert.Equal("Черновики", GenericArmEngine.Folders.getFolder("DRAFTS").title);
        }

        [Fact]
        public void PerformActionRunsThePluginOfItsCodeAndAnswersUnknownCodes()
        {
            TestEngine e = new TestEngine();
            TestGui gui = new TestGui();
            Assert.True(e.performAction("TWEAK_GUI Синяя тема"));
            Assert.False(e.performAction("NO_SUCH_ACTION x"));
            Assert.Contains("NO_SUCH_ACTION", gui.Warnings.Single());
        }

        [Fact]
        public void ActionAvailabilityFollowsRoleAndSelection()
        {
            TestEngine e = new TestEngine();
            new TestGui();
            GenericArmAction tweak = GenericArmEngine.ActionList.getAction("TWEAK_GUI"), sign = GenericArmEngine.ActionList.getAction("SIGN");
            e.grant("MAIL");
            Assert.False(e.performAction("TWEAK_GUI"));
            Assert.False(tweak.ActionVisible);
            e.grant("ADMIN");
            e.calcActionState(tweak, new List<IGenericArmDocument>());
            Assert.True(tweak.ActionEnabled);
            e.calcActionState(sign, new List<IGenericArmDocument>());
            Assert.True(sign.ActionVisible);
            Assert.False(sign.ActionEnabled); // действие над документами без выбранных документов
        }

        [Fact]
        public void PluginsAreFoundByAttributeUnderFullAndShortName()
        {
            TestEngine e = new TestEngine();
            Assert.IsType<DefaultTweakGUIAction>(e.pluginsManager.getActionPlugin("Courier.NET.engine.DefaultTweakGUIAction"));
            Assert.IsType<DefaultTweakGUIAction>(e.pluginsManager.getActionPlugin("DefaultTweakGUIAction"));
            Assert.Null(e.pluginsManager.getActionPlugin("GenericVerboseDocStatePlugin")); // столбец, не действие
            ITreeFolderPlugin dev = e.pluginsManager.getTreeFolderPlugin("DevModeTreeFolderPlugin");
            GenericArmEngine.devMode = false;
            Assert.False(dev.isVisibleInCurrentMode());
            Assert.True(e.pluginsManager.getTreeFolderPlugin("DefaultTreeFolderPlugin").isVisibleInCurrentMode());
        }

        [Fact]
        public void FolderGivesItsDocumentsInTheColumnsOfItsListView()
        {
            new TestEngine();
            DBHelper.execute("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('UT229', '1110009', '5.03')");
            DateTime created = new DateTime(2024, 3, 5, 14, 30, 0);
            foreach (string st in new[] { "DRAFT", "SENT" })
                DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE) VALUES (@param1, @param2, 1, 2, 1, @param3)",
                    st + ".xml", created, st);
            GenericArmFolder drafts = GenericArmEngine.Folders.getFolder("DRAFTS");
            Assert.DoesNotContain("${", drafts.sqlQuery + drafts.sqlQueryHotCount);
            var rows = DBHelper.executeQuery(drafts.sqlQuery);
            Assert.Equal("DRAFT.xml", rows.Single()["DOC_FILENAME"]);
            Assert.Equal(1, DBHelper.executeScalar<int>(drafts.sqlQueryHotCount));
            GenericArmDocListView view = GenericArmEngine.ListViews.getListView(drafts.listViewType);
            var cells = view.getRowData(FolderDocs.read(drafts.sqlQuery).Single());
            Assert.Equal(view.Columns.Select(c => c.title), new[] { "", "Статус", "Доп. статус", "Файл", "Описание", "Создан" });
            Assert.Equal("Черновик (не прошел ФЛК)", cells[1].text);
            Assert.Equal("DRAFT.xml", cells[3].text);
            Assert.Equal("05.03.2024 14:30", cells[5].text);
            Assert.Equal("20240305143000", cells[5].sortTag);
        }

        [Fact]
        public void FolderVariablesAreResolvedInsideOtherVariablesAndLeftAsIsWhenUnknown()
        {
            new TestEngine();
            Assert.Equal("SELECT * FROM (SELECT D.*, T.DT_TYPE, T.DT_CODE, T.DT_VERSION FROM DOCS D LEFT JOIN DOC_TYPES T ON D.DOC_TYPE_ID=T.DT_ID WHERE D.DOC_INCOMING=0) AS VOD WHERE DOC_PURGED=0 AND DOC_ARCHIVED=0 AND DOC_STATE<>'DELETED' ${NOPE}",
                GenericArmFolders.resolveVariables("SELECT * FROM ${V_OUT_DOCS} WHERE ${ACTIVE} ${NOPE}"));
        }

        [Fact]
        public void SettingIsSavedToSettingsXmlAndReadOnTheNextStart()
        {
            TestEngine e = new TestEngine();
            e.setSetting("Cryptography", "AutoCryptSigned", "true");
            e.setSetting("NewSection", "Limit", "42");
            e.closeDBConnection();
            TestEngine next = new TestEngine();
            Assert.True(next.getBoolSetting("Cryptography", "AutoCryptSigned", false));
            Assert.Equal(42, next.getIntSetting("NewSection", "Limit", 0));
            Assert.Equal("Courier.NET", next.getSetting("ProductInfo", "codename"));
            Assert.Equal("dflt", next.getSetting("NoSection", "Key", "dflt"));
            Assert.Equal("", next.getSetting("GP3", "NoKey"));
            Assert.Equal(7, next.getIntSetting("Cryptography", "CheckCertChain", 7)); // не число
            Assert.True(next.getBoolSetting("GUI", "NoKey", true));
            File.WriteAllText("updateSettings.xml", "<Settings><GUI WizardMode='false' /></Settings>");
            next.updateSettings("updateSettings.xml");
            Assert.False(File.Exists("updateSettings.xml"));
            Assert.False(new TestEngine().getBoolSetting("GUI", "WizardMode", true));
        }

        [Fact]
        public void FileVersionsAreCheckedAgainstTheChecklist()
        {
            TestEngine e = new TestEngine();
            File.Copy(typeof(XmlUtil).Assembly.Location, "MelveLin.util.dll");
            File.WriteAllText("checklist.xml", "<CheckList Version='6.1.0' DBVersion='12'><File Name='MelveLin.util.dll' /><File Name='a.txt' /></CheckList>");
            Assert.True(e.checkFileVersions(true));
            Assert.Equal("12", e.CurrentDBVersionFromCheckList);
            Assert.False(e.checkFileVersions(false)); // a.txt нет
            File.WriteAllText("checklist.xml", "<CheckList><File Name='MelveLin.util.dll' Version='999.0' /></CheckList>");
            Assert.False(e.checkFileVersions(true));
        }
    }
}
