/*
 * Runs the real Courier.NET main window through its start-up jobs against a fresh SQL CE database
 * in the program folder, and drives it the way a user would. Before each test, the constructor
 * points the program's settings at a per-test database file and starts a WinForms timer. That
 * timer closes every message box, keeping its text in boxes, and feeds single-use answers to other
 * modal windows by their type name. Tests seed rows with sql, register answers, then build
 * CourierNETMainForm and assert on the engine, the database and the saved settings. Dispose stops
 * the timer before closing the program and deleting the database, so no answer reaches a window
 * that is being torn down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;
using CourierNETLib;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Xunit;
using Settings = CourierNETLib.Properties.Settings;
using Timer = System.Windows.Forms.Timer;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Работы запуска Courier.NET так, как их ведет пользователь: главное окно на новой БД в каталоге программы (каталог теста),
    /// модальные окна программы отвечаются таймером (окна сообщений закрываются, их текст запоминается).
    /// </summary>
    [Collection("Program")]
    public class StartJobsTests : IDisposable
    {
        /// <summary>
        /// dir is the shared program folder; db gets a new GUID-based file name per test instance,
        /// so two tests never open the same database file.
        /// </summary>
        readonly string dir = ProgramFolder.Dir, settings,
            db = "start" + Guid.NewGuid().ToString("N") + ".sdf";
        /// <summary>
        /// Texts of every message box, in the order the timer met them; tests read boxes.Last() or
        /// search it after the action that should have shown one.
        /// </summary>
        readonly List<string> boxes = new List<string>();
        /// <summary>
        /// Answers keyed by form type name; each is removed before it runs, so it fires once, and
        /// an answer may register the answer for the next window it opens (as in the organizations
        /// test).
        /// </summary>
        readonly Dictionary<string, Action<Form>> answers = new Dictionary<string, Action<Form>>();
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread only while messages are pumped, which
        /// happens inside modal loops and Application.DoEvents, so answers run while the program
        /// waits in ShowDialog.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 200 };
        readonly HashSet<Form> shown = new HashSet<Form>(); // отвечаем окну, уже показанному к прошлому тику

        public StartJobsTests()
        {
            // The unmodified settings text is kept in a field; the update test writes it into its
            // own work folder as that folder's settings.xml.
            settings = File.ReadAllText(Path.Combine(dir, "config", "settings.xml"));
            // Only the exact text "Data Source=courier6.sdf" is replaced; if the file holds
            // another source, the program keeps its own database.
            File.WriteAllText(Path.Combine(dir, "config", "settings.xml"), settings.Replace("Data Source=courier6.sdf", "Data Source=" + db));
            ProgramFolder.NewDatabase(db); // программа работает в своем каталоге, БД - своя у каждого теста
            // Same reset as in Dispose: a start with login "sa", no last organization, and no
            // saved window or list layout behaves like a first start.
            Settings.Default.UserDBLogin = "sa"; Settings.Default.lastAbnId = 0; Settings.Default.FormState = Settings.Default.ListViewsState = "";
            timer.Tick += (s, e) =>
            {
                // The list is copied first because closing a form changes Application.OpenForms
                // while it is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    Action<Form> answer;
                    // Message boxes are matched by type name, recorded and closed, so any question
                    // gets the close answer rather than a button.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        boxes.Add(CourierRun.BoxText(f));
                        f.Close();
                    }
                    else if (f.Visible && f.IsHandleCreated && !shown.Add(f) && answers.TryGetValue(f.GetType().Name, out answer))
                    {
                        // Removed before the call: an answer that opens its own modal window keeps
                        // the timer ticking inside it, and must not run again for the same form.
                        answers.Remove(f.GetType().Name);
                        answer(f);
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            // Stopped first so the timer answers nothing while the program closes its windows.
            timer.Stop();
            ProgramFolder.CloseProgram(); // закрытое окно завершило бы процесс программы: его GUI не остается другим тестам
            // Saved so the next test, and the FormState written by the window test, start from the
            // same empty layout.
            Settings.Default.UserDBLogin = "sa"; Settings.Default.lastAbnId = 0; Settings.Default.FormState = Settings.Default.ListViewsState = "";
            Settings.Default.Save();
            File.Delete(Path.Combine(dir, db));
        }

        void sql(string text, params object[] prms)
        {
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=" + db))
            {
                c.Open();
                var cmd = new System.Data.SqlServerCe.SqlCeCommand(text, c);
                for (int i = 0; i < prms.Length; i++) cmd.Parameters.AddWithValue("@p" + (i + 1), prms[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Searches all nested controls by name; with no match, indexing the empty array throws,
        /// and a control of another type fails the cast.
        /// </summary>
        static T find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Pumps messages for at most 100 × 50 ms, about 5 s, and returns quietly on timeout;
        /// callers assert the condition afterwards.
        /// </summary>
        internal static void waitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
        }

        [Fact]
        public void FirstStartOffersTheAccountSetupAndItsCardIsSavedFromTheMainWindow()
        {
            // The account card is answered with a name and code and OK; the NEW_ACCOUNT page opens
            // it through the #cc_edit_abonent link.
            answers["EditAbonentForm"] = f =>
            {
                var card = (EditAbonentForm)f;
                card.nameTextBox.Text = "ООО Ромашка";
                card.codeTextBox.Text = "7707083893";
                card.okButton.PerformClick();
            };
            // On a new database the constructor runs the WELCOME_WIZARD action, which navigates to
            // tmp/page.htm; the next asserts check that page.
            using (CourierNETMainForm form = new CourierNETMainForm())
            {
                CourierEngine e = CourierEngine.Instance;
                string page = Path.Combine(Application.StartupPath, "tmp", "page.htm"), url = new Uri(page).AbsoluteUri;
                // Reads the page again on each call in code page 1251, so every assert sees the
                // page the last action wrote.
                Func<string> shown = () => File.ReadAllText(page, Encoding.GetEncoding(1251));
                Assert.EndsWith("tmp/page.htm", GenericArmGUI.LastNavigatedUrl); // мастер WELCOME_WIZARD на новой БД показал свою страницу
                Assert.True(e.performAction("WELCOME_WIZARD")); // страница - в общем каталоге тестового хоста: читаем сразу
                Assert.Contains("вновь созданной учетной записью", shown());
                Assert.Contains("#cc_action_NEW_ACCOUNT", shown());
                // The anchor after # names the action that performWebAction carries out, here the
                // link shown on the wizard page.
                Assert.True(e.performWebAction(url + "#cc_action_NEW_ACCOUNT"));
                Assert.Contains("Новая учетная запись", shown());
                Assert.True(e.performWebAction(url + "#cc_edit_abonent")); // карточка организации типа НП
                // The card saved by the timer's answer becomes abonent 1, the local organization;
                // its name also appears in the window title.
                Assert.Equal("ООО Ромашка", DBHelper.executeScalar<string>("SELECT ABN_NAME FROM ABONENTS WHERE ABN_ID=1"));
                Assert.Equal("7707083893", e.LocalOrganization.code);
                Assert.Contains("ООО Ромашка", form.Text);
                Assert.NotEmpty(form.MainTreeView.Nodes);
                Assert.Contains(form.MainToolBar.Items.Cast<ToolStripItem>(), i => "CREATEDOC".Equals(i.Tag));
                Assert.NotEmpty(form.statusStrip1.Items);
            }
        }

        [Fact]
        public void LaterStartEntersAsTheLastUserAndOrganizationAndSwitchesUserByTheChosenPair()
        {
            // A fresh database already holds abonent 1 ("Новая организация" with user sa), so
            // these rows become abonents 2 and 3; abonent 3 is blocked.
            sql("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE) VALUES ('ООО Лютик', 'l@x.ru', '7707083893', 'НП')");
            sql("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_BLOCKED) VALUES ('ООО Закрыто', 'z@x.ru', '7707083893', 'НП', 1)");
            // Users: ivanov and petrov in organization 2 with roles 1 and 2, sidorov deleted, and
            // ivanov again in the blocked organization 3.
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('ivanov', 'Иванов', '', '', '', 2, 1)");
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('petrov', 'Петров', '', '', '', 2, 2)");
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID, USER_DELETED) VALUES ('sidorov', 'Сидоров', '', '', '', 2, 1, 1)");
            sql("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('ivanov', 'Иванов', '', '', '', 3, 1)");
            // Last session was ivanov in abonent 2, which the constructor should restore without
            // asking.
            Settings.Default.UserDBLogin = "ivanov"; Settings.Default.lastAbnId = 2; // как сохранил прошлый сеанс
            List<string> pairs = null;
            answers["ChooseOrgLoginForm"] = f =>
            {
                ListView list = ((ChooseOrgLoginForm)f).list;
                // The list shows every login with its organization name in sub-item 3; it is
                // captured before sa is chosen.
                pairs = list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[3].Text).ToList();
                list.SelectedItems.Clear();
                // Only the sa row stays selected, so the accept button switches to sa in
                // organization 1.
                list.Items.Cast<ListViewItem>().First(i => i.Text == "sa").Selected = true;
                f.AcceptButton.PerformClick();
            };
            using (CourierNETMainForm form = new CourierNETMainForm())
            {
                CourierEngine e = CourierEngine.Instance;
                Assert.Equal("ivanov", e.User.login); // пароля у встроенной БД нет: вход под логином прошлого сеанса
                Assert.Equal("ООО Лютик", e.LocalOrganization.Name);
                Assert.True(e.performAction("RELOGIN"));
                // Of the five login/organization pairs, the blocked organization 3 and the deleted
                // sidorov are left out; petrov stays listed even though setUser refuses him below.
                Assert.Equal(new[] { "ivanov ООО Лютик", "petrov ООО Лютик", "sa Новая организация" }, pairs.OrderBy(p => p)); // без закрытой организации и удаленного
                Assert.Equal("sa", e.User.login);
                Assert.Equal(1, e.LocalOrganization.Id);
                Assert.Equal(1, Settings.Default.lastAbnId);
                // The switch reports the new user in a message box, which the timer recorded
                // before closing it.
                Assert.Contains(boxes, b => b.Contains("Активный пользователь: [sa]"));
                // For petrov the refusal comes wrapped: the outer Exception carries the role
                // check's message as InnerException, while the unknown or deleted login is
                // reported in the outer message.
                Assert.Equal("Данный пользователь не имеет права входить в систему!", Assert.Throws<Exception>(() => e.setUser("petrov", null)).InnerException.Message);
                Assert.Contains("Не обнаружено активного пользователя с логином sidorov", Assert.Throws<Exception>(() => e.setUser("sidorov", null)).Message);
                Assert.Equal("sa", Settings.Default.UserDBLogin); // следующий запуск - под администратором
                // Leaves the engine on sa after the two refused attempts, before the form is
                // disposed.
                e.setUser("sa", null);
            }
        }

        [Fact]
        public void FolderDocumentsAreListedSortedAndTheWindowStateIsKeptAcrossRestart()
        {
            // Document type gets id 1, and the three drafts get ids 1, 2, 3 in the listed order of
            // dates: 2024-03-05, 2023-10-01, 2023-12-31.
            sql("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('UT229', '1110009', '5.03')");
            foreach (var d in new[] { new DateTime(2024, 3, 5), new DateTime(2023, 10, 1), new DateTime(2023, 12, 31) })
                sql("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE, DOC_EXT_STATE) VALUES ('f.xml', @p1, 1, 2, 1, 'DRAFT', '')", d);
            // Gives the visible order as the comma-joined Ids of the CourierDocument objects in
            // each item's Tag.
            Func<ListView, string> order = l => string.Join(",", l.Items.Cast<ListViewItem>().Select(i => ((CourierDocument)i.Tag).Id));
            using (CourierNETMainForm form = new CourierNETMainForm())
            {
                form.Show();
                CourierGUI gui = CourierGUI.Instance;
                // The tray icon is hidden until startTryIconFlashing is called.
                Assert.False(form.trayIcon.Visible);
                gui.startTryIconFlashing(1); // так о новой почте сообщает значок в трее
                Assert.True(form.trayIcon.Visible);
                form.MainTreeView.SelectedNode = FoldersTreeView.findNodeByTag(form.MainTreeView.Nodes, "DRAFTS", false);
                // The list may be filled on later messages, so its count is polled while events
                // are pumped.
                waitFor(() => form.DocList.Items.Count == 3);
                // Descending by date: 2024-03-05 (1), 2023-12-31 (3), 2023-10-01 (2).
                Assert.Equal("1,3,2", order(form.DocList)); // по дате создания, по убыванию
                Assert.False(form.splitContainer2.Panel1Collapsed);
                // Clicking the date column reverses the order to ascending: 2, 3, 1.
                gui.onDocListColumnClick(gui.currentListView.Columns.FindIndex(c => c.name == "DOC_CREATE_DATE"));
                Assert.Equal("2,3,1", order(form.DocList));
                form.MainTreeView.SelectedNode = FoldersTreeView.findNodeByTag(form.MainTreeView.Nodes, "SETTINGS", false);
                waitFor(() => form.splitContainer2.Panel1Collapsed);
                Assert.True(form.splitContainer2.Panel1Collapsed); // страница папки - без списка
                // Bounds are set just before Close, so the saved FormState holds them: state, then
                // X, Y, width and height.
                form.Bounds = new Rectangle(40, 50, 1000, 700);
                form.Close();
            }
            Assert.StartsWith("Normal;40;50;1000;700", Settings.Default.FormState);
            using (CourierNETMainForm form = new CourierNETMainForm())
            {
                form.Show();
                // The second window restores the saved bounds.
                Assert.Equal(new Rectangle(40, 50, 1000, 700), form.Bounds);
                Assert.True(GenericArmEngine.ListViews.getListView("OUT").SortOrderAsc); // сортировка списка сохранена
                form.Close();
            }
        }

        [Fact]
        public void CurrentUserAndOrganizationsAreEditedInTheirFormsAndSaved()
        {
            sql("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE) VALUES ('Инспекция № 1', 'no@x.ru', '7701', 'НО')");
            // The controls are found by name because the test reaches them only through the form's
            // control tree.
            answers["EditUserForm"] = f =>
            {
                find<TextBox>(f, "nameTextBox").Text = "Иванов Иван";
                find<TextBox>(f, "positionTextBox").Text = "Бухгалтер";
                find<Button>(f, "okButton").PerformClick();
            };
            List<string> tabs = null, rows = null;
            answers["AbonentsForm"] = f =>
            {
                // The tab of type НО is selected by its Tag before reading rows, so the list shows
                // the tax authority inserted above: name plus code from sub-item 1.
                TabControl types = find<TabControl>(f, "AbnTypeTabs");
                tabs = types.TabPages.Cast<TabPage>().Select(t => t.Text).ToList(); // тип учетной записи и типы его контрагентов
                types.SelectedTab = types.TabPages.Cast<TabPage>().First(t => "НО".Equals(t.Tag));
                ListView list = find<ListView>(f, "abonentsListView");
                rows = list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToList();
                // Registered here because answers are single-use and the card only opens once the
                // edit button is clicked.
                answers["EditAbonentForm"] = g => { ((EditAbonentForm)g).nameTextBox.Text = "ИФНС России № 1"; ((EditAbonentForm)g).okButton.PerformClick(); };
                // BeginInvoke queues the edit click and Close to run after this answer returns;
                // the click opens the card modally, and Close runs once the card's answer has
                // closed it.
                f.BeginInvoke((Action)(() => { find<ToolStrip>(f, "toolStrip1").Items["editAbonentButton"].PerformClick(); f.Close(); }));
            };
            using (CourierNETMainForm form = new CourierNETMainForm())
            {
                CourierEngine e = CourierEngine.Instance;
                string url = new Uri(Path.Combine(Application.StartupPath, "tmp", "page.htm")).AbsoluteUri;
                Assert.True(e.performWebAction(url + "#cc_edit_user"));
                Assert.Equal("Иванов Иван", DBHelper.executeScalar<string>("SELECT USER_NAME FROM USERS WHERE USER_LOGIN='sa'"));
                Assert.Equal("Бухгалтер", e.User.position);
                Assert.True(e.performWebAction(url + "#cc_edit_abonents"));
                // Tab captions in the order the form shows them.
                Assert.Equal(new[] { "Налоговый орган", "Налогоплательщик", "Спецоператор" }, tabs);
                Assert.Equal(new[] { "Инспекция № 1 7701" }, rows);
                Assert.Equal("ИФНС России № 1", DBHelper.executeScalar<string>("SELECT ABN_NAME FROM ABONENTS WHERE ABN_CODE='7701'"));
            }
        }

        [Fact]
        public void SecondCopyIsRefusedWhileTheFirstRunsAndDevModeShowsDeveloperMenus()
        {
            ManualResetEvent held = new ManualResetEvent(false), release = new ManualResetEvent(false);
            // The mutex is held on its own thread because a Mutex must be released by the thread
            // that owns it; held tells the test it is taken, release lets it go.
            Thread first = new Thread(() => { using (Mutex m = new Mutex(true, CourierLauncher.getMainAppCodeName())) { held.Set(); release.WaitOne(); m.ReleaseMutex(); } });
            first.Start();
            held.WaitOne();
            // Finding the mutex taken, start shows one message box and returns; the finally
            // releases the mutex even if start throws.
            try { CourierLauncher.start(); } // без -nomutex: мьютекс занят первой копией
            finally { release.Set(); first.Join(); }
            // Exactly one box, so start reported nothing else.
            Assert.Equal(new[] { "Приложение уже запущено! Данный экземпляр будет закрыт." }, boxes);
            using (CourierNETMainForm form = new CourierNETMainForm())
                Assert.False(form.ExperimentalMenuItem.Available);
            // Restored in finally so later main windows in other tests keep the developer menu
            // hidden.
            GenericArmEngine.devMode = true; // так CourierLauncher.start() понимает -devmode
            try
            {
                using (CourierNETMainForm form = new CourierNETMainForm())
                    Assert.True(form.ExperimentalMenuItem.Available);
            }
            finally { GenericArmEngine.devMode = false; }
        }

        [Fact]
        public void UpdateAndRestartTakesTheUpdatedSettingsAndLeavesWithoutTheMainWindow()
        {
            // A work folder in the temp directory plays the program's working directory for a
            // separate process.
            string work = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(work, "config"));
            File.WriteAllText(Path.Combine(work, "config", "settings.xml"), settings);
            // Update settings to merge: one GUI attribute that the merged settings.xml must
            // contain afterwards.
            File.WriteAllText(Path.Combine(work, "updateSettings.xml"), "<Settings><GUI AbnLogoSize=\"48\" /></Settings>");
            try
            {
                // The program is run under mono as its own process with -updateandrestart, in the
                // work folder.
                Process p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Courier.NET.exe") + "\" -updateandrestart")
                    { WorkingDirectory = work, UseShellExecute = false, RedirectStandardError = true });
                Assert.True(p.WaitForExit(60000)); // главное окно не открывается: дальше работает CourierUpdater.exe
                Assert.Contains("AbnLogoSize=\"48\"", File.ReadAllText(Path.Combine(work, "config", "settings.xml")));
                // The update settings file is consumed: deleted after the merge.
                Assert.False(File.Exists(Path.Combine(work, "updateSettings.xml")));
            }
            finally { Directory.Delete(work, true); }
        }
    }
}
