/*
 * Integration tests that start the program the way a user does and check the engine it builds.
 * CourierRun rewrites the DataBase attributes of settings.xml and creates a new database. It then
 * starts a 200 ms timer that records and dismisses each message box, and creates the main form,
 * whose construction brings up CourierEngine.Instance. Dispose stops the timer and leaves the
 * remaining cleanup to ProgramFolder.CloseProgram. Every test opens a CourierRun in a using block,
 * so files on disk and the static engine singletons are shared by the tests of the Program
 * collection and depend on that disposal. FolderDocs turns query rows into documents through the
 * list view's own row reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.GUI;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Программа, как ее запускает пользователь: главное окно создает CourierGUI, а тот - CourierEngine в каталоге
    /// Courier.NET.exe, на новой БД с заполненной учетной записью (как после мастера). settings.xml после теста восстанавливается.
    /// Окна сообщений запоминаются в Boxes и закрываются (Yes - нажатием первой кнопки: ОК/Да).
    /// dbSettings - атрибуты узла DataBase в settings.xml вместо MultiUser="false".
    /// </summary>
    public class CourierRun : IDisposable
    {
        /// <summary>
        /// The constructor edits this file before any engine starts, so the engine reads the test's
        /// DataBase attributes.
        /// </summary>
        readonly string settingsFile = Path.Combine(ProgramFolder.Dir, "config", "settings.xml");
        /// <summary>
        /// Text of each message box the timer has seen, in the order they appeared; tests read
        /// Boxes.Last() for the latest message.
        /// </summary>
        public readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// When true, boxes are answered with their first button instead of being closed. A test
        /// sets it in an object initializer, which runs after the constructor has already created
        /// the form, so boxes shown during startup are always closed.
        /// </summary>
        public bool Yes;
        public CourierNETMainForm Form;
        /// <summary>
        /// A WinForms timer ticks only while the UI thread pumps messages, as it does inside a
        /// modal box, so it can reach boxes opened by synchronous engine calls.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 200 };

        public CourierRun(string dbSettings = null)
        {
            // This is a plain text replace of MultiUser="false". With no argument the file is
            // rewritten unchanged, and if that exact attribute is absent, dbSettings has no
            // effect.
            File.WriteAllText(settingsFile, File.ReadAllText(settingsFile).Replace("MultiUser=\"false\"", dbSettings ?? "MultiUser=\"false\""));
            // The database is made before the form, so the engine opens it on start.
            CourierStartTests.NewDatabase();
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot of the open forms, because closing or clicking one
                // changes Application.OpenForms during the loop; boxes are matched by type name
                // only.
                foreach (var f in Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Boxes.Add(BoxText(f));
                    // First() takes the first button in Controls, which the summary treats as
                    // OK/Yes; Close() dismisses the box without a choice.
                    if (Yes) f.Controls.OfType<Button>().First().PerformClick(); else f.Close();
                }
            };
            timer.Start();
            // If startup throws, cleanup runs before the rethrow, because a using block never
            // calls Dispose on an object whose constructor failed.
            try { start(); }
            catch { Dispose(); throw; }
        }

        /// <summary>
        /// This always returns the current singleton, so after start() it is the new run's engine,
        /// not one a test held earlier.
        /// </summary>
        public CourierEngine Engine { get { return CourierEngine.Instance; } }

        /// <summary>Текст окна сообщения программы (MessageBoxForm Mono)</summary>
        public static string BoxText(System.Windows.Forms.Form box)
        {
            // Reads the non-public msgbox_text field by reflection. If the field does not exist,
            // GetField returns null and the call throws NullReferenceException; a non-string value
            // gives null.
            return box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box) as string;
        }

        /// <summary>(новый) запуск программы в том же каталоге</summary>
        public void start()
        {
            // The old form is disposed and the database connection closed first, so the restarted
            // program can reopen the same database file.
            stop();
            Form = new CourierNETMainForm();
        }

        void stop()
        {
            // Form is null on the first start, hence the null-conditional calls here and on the
            // next line.
            Form?.Dispose();
            GenericArmEngine.Instance?.closeDBConnection();
        }

        public void Dispose()
        {
            timer.Stop();
            // Dispose does not call stop(); closing the form and the connection is left to
            // ProgramFolder.CloseProgram.
            ProgramFolder.CloseProgram();
        }
    }

    /// <summary>Документы выборки папки, прочитанные так же, как при заполнении списка (CourierDocListView.getDocument)</summary>
    public static class FolderDocs
    {
        /// <summary>
        /// Runs sql on the engine's connection. Each row becomes a CourierDocument through a
        /// throwaway CourierDocListView, which gets the column names read once from the reader. An
        /// empty result gives an empty list.
        /// </summary>
        public static List<CourierDocument> read(string sql)
        {
            // The connection belongs to the engine and is not disposed here; only the command and
            // the reader are.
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

    /// <summary>CourierEngine, как его создает программа (CourierRun)</summary>
    [Collection("Program")] // меняет текущий каталог процесса, как и тесты проверщика
    public class EngineTests
    {
        /// <summary>
        /// Checks what the shipped config produces: a single-user SQL CE adapter, no database file
        /// store, and actions, plugins, reference categories, folders and list views loaded at
        /// start.
        /// </summary>
        [Fact]
        public void EngineStartsOnConfigAndAFreshDatabase()
        {
            using (var run = new CourierRun())
            {
                CourierEngine e = run.Engine;
                Assert.Equal("SQLCE", e.dbAdapter.getDBType());
                Assert.False(e.dbAdapter.isMultiUser);
                Assert.False(e.useDBFileStore);
                Assert.Equal("Courier.NET 6.1.0", GenericArmEngine.ProductName + " " + GenericArmEngine.ProductVersion); // версия - из checklist.xml
                Assert.Equal("CourierPluginNalogPFR.standard_actions.ExchangeActionPlugin", GenericArmEngine.ActionList.getAction("MAIL").pluginClassName);
                // The BACKUP action's plugin class name must resolve to an instance of the
                // maintenance plugin.
                Assert.IsType<CourierPluginMaintaince.SqlCeDBMaintaincePlugin>(e.PluginsManager.getActionPlugin(GenericArmEngine.ActionList.getAction("BACKUP").pluginClassName));
                Assert.NotNull(e.ReferenceCategories.getCategory("RECIPIENTS"));
                Assert.Equal("Черновики", GenericArmEngine.Folders.getFolder("DRAFTS").title);
                Assert.NotNull(GenericArmEngine.ListViews.getListView("OUT"));
            }
        }

        /// <summary>
        /// Multi-user mode is needed because REFRESH fails in single-user mode, as the role test
        /// shows; Yes makes any confirmation go ahead.
        /// </summary>
        [Fact]
        public void PerformActionRunsThePluginOfItsCodeAndAnswersUnknownCodes()
        {
            using (var run = new CourierRun("MultiUser=\"true\"") { Yes = true })
            {
                CourierGUI.Instance.selectFolder("DRAFTS");
                // The draft is written straight to the database, so the open list shows it only
                // after REFRESH re-reads the folder.
                DataLayerTests.newDoc("new.xml", "DRAFT", DateTime.Now);
                Assert.Equal(0, run.Form.DocList.Items.Count);
                Assert.True(run.Engine.performAction("REFRESH"));
                Assert.Equal(1, run.Form.DocList.Items.Count);
                // The first word is the action code and the rest is passed on. The box names the
                // backup, and its last word plus .zip is the file deleted below.
                Assert.True(run.Engine.performAction("BACKUP BACKUP"));
                Assert.StartsWith("Создана резервная копия БД с именем courier6_", run.Boxes.Last());
                File.Delete(Path.Combine(Application.StartupPath, "backup", run.Boxes.Last().Split(' ').Last() + ".zip"));
                // An unknown code returns false, and the box names only its first word.
                Assert.False(run.Engine.performAction("NO_SUCH_ACTION x"));
                Assert.Equal("Действие NO_SUCH_ACTION не описано в списке действий программы!", run.Boxes.Last());
            }
        }

        [Fact]
        public void SelectedFolderShowsItsDocumentsInTheColumnsOfItsListView()
        {
            using (var run = new CourierRun())
            {
                // Only the DRAFT document belongs to the selected folder. Its state is shown as
                // descriptive text in column 1, and its creation time is shown in column 5 to the
                // minute, with the seconds dropped.
                DataLayerTests.newDoc("DRAFT.xml", "DRAFT", new DateTime(2024, 3, 5, 14, 30, 0));
                DataLayerTests.newDoc("SENT.xml", "SENT", DateTime.Now);
                CourierGUI.Instance.selectFolder("DRAFTS");
                // The folder's list view decides the headers; the first column has an empty
                // header.
                Assert.Equal(new[] { "", "Статус", "Доп. статус", "Файл", "Описание", "Создан" }, run.Form.DocList.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                ListViewItem item = run.Form.DocList.Items.Cast<ListViewItem>().Single();
                Assert.Equal("Черновик (не прошел ФЛК)", item.SubItems[1].Text);
                Assert.Equal("DRAFT.xml", item.SubItems[3].Text);
                Assert.Equal("05.03.2024 14:30", item.SubItems[5].Text);
            }
        }

        /// <summary>
        /// setSetting writes to settings.xml, and a restart reads the values back. This works both
        /// for an existing section and for a newly created one.
        /// </summary>
        [Fact]
        public void SettingIsSavedToSettingsXmlAndReadOnTheNextStart()
        {
            using (var run = new CourierRun())
            {
                run.Engine.setSetting("Cryptography", "AutoCryptSigned", "true");
                run.Engine.setSetting("NewSection", "Limit", "42");
                // The relative path resolves against the process current directory, which this
                // collection points at the program folder. The asserts below show that the next
                // start merges this file into the settings and deletes it.
                File.WriteAllText("updateSettings.xml", "<Settings><GUI WizardMode='false' /></Settings>"); // принимается при запуске
                run.start();
                CourierEngine next = run.Engine;
                Assert.True(next.getBoolSetting("Cryptography", "AutoCryptSigned", false));
                Assert.Equal(42, next.getIntSetting("NewSection", "Limit", 0));
                Assert.False(next.getBoolSetting("GUI", "WizardMode", true));
                Assert.False(File.Exists("updateSettings.xml"));
                // Each getter has its own fallback: a missing section returns the given default, a
                // missing key with no default gives an empty string, and getIntSetting returns its
                // default for a non-numeric value.
                Assert.Equal("dflt", next.getSetting("NoSection", "Key", "dflt"));
                Assert.Equal("", next.getSetting("GP3", "NoKey"));
                Assert.Equal(7, next.getIntSetting("Cryptography", "CheckCertChain", 7)); // не число
                Assert.True(next.getBoolSetting("GUI", "NoKey", true));
            }
        }

        /// <summary>
        /// calcActionState sets ActionVisible and ActionEnabled from the account type, the user's
        /// role, the program mode and the selection. performAction returns false for an action that
        /// is not available.
        /// </summary>
        [Fact]
        public void ActionsAreAvailableByRoleAccountTypeModeAndSelection()
        {
            using (var run = new CourierRun())
            {
                CourierEngine e = run.Engine;
                GenericArmAction tweak = GenericArmEngine.ActionList.getAction("TWEAK_GUI"), sign = GenericArmEngine.ActionList.getAction("SIGN");
                Assert.False(e.performAction("REFRESH")); // только в многопользовательском режиме
                e.calcActionState(sign, new List<IGenericArmDocument>());
                Assert.True(sign.ActionVisible);
                Assert.False(sign.ActionEnabled); // действие над документами без выбранных документов
                // An action limited to another account type is hidden. abnType is reset afterwards
                // because the action object comes from the shared ActionList.
                tweak.abnType = "Страхователь";
                e.calcActionState(tweak, new List<IGenericArmDocument>());
                Assert.False(tweak.ActionVisible);
                tweak.abnType = "";
                GenericArmAction utils = GenericArmEngine.ActionList.getAction("UTILS");
                // A null selection is accepted for an action that needs no documents.
                e.calcActionState(utils, null);
                Assert.True(utils.ActionEnabled); // роль ADMIN
                // The role is limited to MAIL, then re-read with getUserRole(true) so the checks
                // below see the new rights.
                DBHelper.execute("UPDATE USER_ROLES SET ROLE_ACTIONS='MAIL' WHERE ROLE_ID=@param1", e.User.userRoleId);
                e.User.getUserRole(true);
                Assert.True(e.performAction("TWEAK_GUI")); // доступно всем ролям
                e.calcActionState(utils, null);
                Assert.False(utils.ActionVisible);
            }
        }

        /// <summary>
        /// Plugins are found by full or short class name. A class that is a column plugin returns
        /// null when it is asked for as an action plugin.
        /// </summary>
        [Fact]
        public void PluginsAreFoundByAttributeUnderFullAndShortName()
        {
            using (var run = new CourierRun())
            {
                GenericPluginsManager pm = run.Engine.PluginsManager;
                Assert.IsType<DefaultTweakGUIAction>(pm.getActionPlugin("Courier.NET.engine.DefaultTweakGUIAction"));
                Assert.IsType<DefaultTweakGUIAction>(pm.getActionPlugin("DefaultTweakGUIAction"));
                Assert.Null(pm.getActionPlugin("GenericVerboseDocStatePlugin")); // столбец, не действие
                ITreeFolderPlugin dev = pm.getTreeFolderPlugin("DevModeTreeFolderPlugin");
                // devMode is static, so its value is saved and put back for the rest of the
                // process.
                bool devMode = GenericArmEngine.devMode;
                GenericArmEngine.devMode = false;
                Assert.False(dev.isVisibleInCurrentMode());
                GenericArmEngine.devMode = devMode;
                Assert.True(pm.getTreeFolderPlugin("DefaultTreeFolderPlugin").isVisibleInCurrentMode());
            }
        }

        [Fact]
        public void FolderVariablesAreResolvedInsideOtherVariablesAndLeftAsIsWhenUnknown()
        {
            // resolveVariables is static and takes no engine, but it is called while a run is
            // open. The expected text is the full expansion; ${NOPE} has no definition and stays
            // as written.
            using (new CourierRun())
                Assert.Equal("SELECT * FROM (SELECT D.*, T.DT_TYPE, T.DT_CODE, T.DT_VERSION FROM DOCS D LEFT JOIN DOC_TYPES T ON D.DOC_TYPE_ID=T.DT_ID WHERE D.DOC_INCOMING=0) AS VOD WHERE DOC_PURGED=0 AND DOC_ARCHIVED=0 AND DOC_STATE<>'DELETED' ${NOPE}",
                    GenericArmFolders.resolveVariables("SELECT * FROM ${V_OUT_DOCS} WHERE ${ACTIVE} ${NOPE}"));
        }

        [Fact]
        public void FileVersionsAreCheckedAgainstTheChecklist()
        {
            using (var run = new CourierRun())
            {
                // The checklist is replaced by small lists and restored in finally, even when an
                // assertion fails.
                string checklist = File.ReadAllText("checklist.xml");
                try
                {
                    File.WriteAllText("checklist.xml", "<CheckList Version='6.1.0' DBVersion='12'><File Name='MelveLin.util.dll' /><File Name='no.txt' /></CheckList>");
                    // With true, a listed file that does not exist still passes; with false, every
                    // listed file must be present. A Version above the file's own version fails
                    // either way, as the last check shows.
                    Assert.True(run.Engine.checkFileVersions(true));
                    // DBVersion from the checklist is exposed as a string.
                    Assert.Equal("12", run.Engine.CurrentDBVersionFromCheckList);
                    Assert.False(run.Engine.checkFileVersions(false)); // no.txt нет
                    File.WriteAllText("checklist.xml", "<CheckList><File Name='MelveLin.util.dll' Version='999.0' /></CheckList>");
                    Assert.False(run.Engine.checkFileVersions(true));
                }
                finally { File.WriteAllText("checklist.xml", checklist); }
            }
        }
    }
}
