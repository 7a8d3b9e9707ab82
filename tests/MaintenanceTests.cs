/*
 * Runs main-window actions by code through performAction and performWebAction on a program started
 * by start(), which gives each test its own database file. Tests set onForm and answer before the
 * action that opens a dialog, because performAction blocks until the modal form closes and only
 * the timer, running on the UI message loop, can act on it. Messages shown along the way are kept
 * in boxes and checked by fragments afterwards. Dispose stops the timer, closes the program, and
 * deletes the per-test database, installed certificates, the persisted key and the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using CourierPluginMaintaince;
using CourierPluginMaintaince.standard_plugins;
using CourierPluginMaintaince.standart_plugins;
using MelveLin.engine;
using MelveLin.network;
using MelveLin.util;
using StubServers;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Настройки и обслуживание (005): действия главного окна по их кодам (как пункты меню и ссылки страниц) на программе,
    /// запущенной как в CourierStartTests. Модальные окна отвечает таймер: окна сообщений - кнопкой answer (их текст
    /// копится в boxes), прочие окна - обработчиком onForm.
    /// </summary>
    [Collection("Program")]
    public class MaintenanceTests : IDisposable
    {
        /// <summary>
        /// Per-instance temp folder with a unique name, deleted recursively in Dispose.
        /// </summary>
        readonly string tmp = Path.Combine(Path.GetTempPath(), "maint-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// settings keeps the original settings.xml text, read once, so start() can write a copy
        /// with another data source.
        /// </summary>
        readonly string settingsFile, settings;
        readonly List<string> boxes = new List<string>();
        /// <summary>
        /// Certificates added to the current user's My store; Dispose removes each one.
        /// </summary>
        readonly List<X509Certificate2> installed = new List<X509Certificate2>();
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        readonly HashSet<Form> seen = new HashSet<Form>();
        /// <summary>
        /// Caption of the message box button the timer clicks; if no button has that text the box
        /// is closed instead.
        /// </summary>
        string answer = "OK";
        /// <summary>
        /// Handler for the next modal form that is not a message box; it is called once per form
        /// and has to close or confirm it so the blocked action call can return.
        /// </summary>
        Action<Form> onForm;
        CourierNETMainForm main;
        System.Security.Cryptography.RSACryptoServiceProvider key;

        public MaintenanceTests()
        {
            Directory.CreateDirectory(tmp);
            settingsFile = Path.Combine(ProgramFolder.Dir, "config", "settings.xml");
            settings = File.ReadAllText(settingsFile);
            Environment.CurrentDirectory = ProgramFolder.Dir;
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms first, since clicking or closing one changes
                // Application.OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !seen.Contains(f)).ToList())
                {
                    // Message boxes are recognised by type name.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        seen.Add(f);
                        // The message text is gathered by reflection from every private string
                        // field of the form, joined with spaces, which is why the tests match
                        // fragments with Contains.
                        boxes.Add(string.Join(" ", f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f))));
                        Button b = f.Controls.OfType<Button>().FirstOrDefault(c => c.Text == answer);
                        if (b != null) b.PerformClick(); else f.Close();
                    }
                    else if (f.Modal && onForm != null) { seen.Add(f); onForm(f); }
                }
            };
            // This WinForms timer fires through the message loop, including the loop a modal
            // dialog runs inside performAction.
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            ProgramFolder.CloseProgram();
            // The default database file is kept; only a per-test file made by start() is deleted,
            // and the name is then reset for later runs.
            if (SQLCEDBUtils.DbName != "courier6.sdf") File.Delete(Path.Combine(ProgramFolder.Dir, SQLCEDBUtils.DbName));
            SQLCEDBUtils.DbName = "courier6.sdf";
            X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 c in installed) my.Remove(c);
            my.Close();
            // Turning persistence off before Clear removes the key container that one test
            // persisted.
            if (key != null) { key.PersistKeyInCsp = false; key.Clear(); }
            Directory.Delete(tmp, true);
        }

        /// <summary>Запуск программы на новой БД с организацией НП; restart - на прежней БД</summary>
        CourierEngine start(bool restart = false)
        {
            // Before a new start the old main form is disposed, pending messages are processed and
            // the engine's database connection is closed.
            if (main != null) { main.Dispose(); Application.DoEvents(); GenericArmEngine.Instance.closeDBConnection(); }
            if (!restart)
            {
                // своя БД каждому тесту: соединение, оставленное открытым прежним запуском, держит рабочую копию своего файла
                string db = "Data Source=" + (SQLCEDBUtils.DbName = "maint-" + Guid.NewGuid().ToString("N") + ".sdf");
                // settings.xml on disk is rewritten from the original text with the data source
                // replaced, so the new main form opens the per-test file.
                File.WriteAllText(settingsFile, settings.Replace("Data Source=courier6.sdf", db));
                ProgramFolder.NewDatabase(SQLCEDBUtils.DbName);
                using (var c = new System.Data.SqlServerCe.SqlCeConnection(db))
                {
                    c.Open();
                    // With no WHERE clause every ABONENTS row of the new file gets the code, name,
                    // identifier and email that the tests later look up.
                    new System.Data.SqlServerCe.SqlCeCommand("UPDATE ABONENTS SET ABN_CODE='7707083893', ABN_NAME='ООО Ромашка', ABN_IDENTIFIER='2AE-NP-1', ABN_EMAIL='org@soed.test'", c).ExecuteNonQuery();
                }
            }
            // The engine returned is CourierEngine.Instance, read after the main form has been
            // created.
            main = new CourierNETMainForm();
            return CourierEngine.Instance;
        }

        static T field<T>(object o, string name)
        {
            // Reads a private instance field by name to reach dialog controls; an unknown name
            // makes GetField return null and the call throw NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Every descendant control, depth first, each parent listed before its children.
        /// </summary>
        static IEnumerable<Control> all(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x))); }

        /// <summary>
        /// Reads tmp/page.htm under the startup path, where page actions such as SETTINGS_PAGE
        /// leave their output, decoded with code page 1251.
        /// </summary>
        static string page() { return File.ReadAllText(Path.Combine(Application.StartupPath, "tmp", "page.htm"), Encoding.GetEncoding(1251)); }

        // ---------- Работы из главного окна ----------

        [Fact]
        public void SettingsDialogPagesAreSavedAndHoldAfterRestart()
        {
            CourierEngine e = start();
            string pfr = Path.Combine(tmp, "CheckPFR");
            Directory.CreateDirectory(pfr);
            File.WriteAllText(Path.Combine(pfr, "CheckUfa.dll"), "");
            // The handler sets controls on several pages of the settings dialog and confirms with
            // okBtn; performAction returns only after the dialog has closed.
            onForm = f =>
            {
                field<ComboBox>(f, "useProxyComboBox").SelectedIndex = 1;           // прокси
                field<TextBox>(f, "proxyHostTextBox").Text = "proxy.lan:3128";
                field<CheckBox>(f, "CertCRLCheckBox").Checked = true;               // криптография
                field<NumericUpDown>(f, "WarnExireCertDays").Value = 30;
                field<CheckBox>(f, "usePFRCheckXML").Checked = true;                // проверка CheckPFR
                field<TextBox>(f, "CheckPFRPath").Text = pfr;
                field<CheckBox>(f, "useWizardCheckBox").Checked = false;            // интерфейс
                field<Button>(f, "okBtn").PerformClick();
            };
            Assert.True(e.performAction("APP_SETTINGS"));
            XmlDocument saved = new XmlDocument();
            saved.Load(settingsFile);
            // The proxy host is saved with an http scheme put in front of it.
            Assert.Equal("http://proxy.lan:3128", saved.SelectSingleNode("/Settings/Updater/@Proxy").Value);
            Assert.Equal("true", saved.SelectSingleNode("/Settings/Cryptography/@CheckCRL").Value.ToLower());
            Assert.Equal(pfr, saved.SelectSingleNode("/Settings/CheckPFR/@path").Value);

            // A restart reuses the same database and re-reads settings.xml, so these values must
            // have been written to disk, not just held in memory.
            e = start(restart: true);
            Assert.True(e.CheckCRL);
            Assert.Equal("30", e.getSetting("Cryptography", "CheckCertExpirationBefore"));
            Assert.Equal(pfr, e.CheckPFRPath);
            // WizardMode is read with a default of true, so false here means the unchecked box was
            // stored.
            Assert.False(e.getBoolSetting("GUI", "WizardMode", true));
            Assert.Equal("true", e.getSetting("Updater", "UseProxy"));
        }

        [Fact]
        public void SqlCeMaintenanceVerifiesRepairsCompactsAndBacksUp()
        {
            CourierEngine e = start();
            string backups = Path.Combine(Application.StartupPath, "backup");
            // The backup folder is emptied first, so the zip check below sees only files made by
            // this test.
            if (Directory.Exists(backups)) Directory.Delete(backups, true);
            Directory.CreateDirectory(backups);
            Assert.True(e.performAction("SETTINGS_PAGE")); // страница папки "Настройки": ссылки обслуживания
            string links = page();
            foreach (string p in new[] { "VERIFY", "REPAIR", "COMPACT", "BACKUP" })
            {
                // Each link is checked on the page with a plain space, then run through
                // performWebAction with the space encoded as %20.
                Assert.Contains("#cc_action_BACKUP " + p, links);
                Assert.True(e.performWebAction("#cc_action_BACKUP%20" + p));
            }
            // These result messages come from message boxes the timer dismissed.
            Assert.Contains(boxes, b => b.Contains("Ошибок не обнаружено"));
            Assert.Contains(boxes, b => b.Contains("не нуждается в восстановлении"));
            Assert.Contains(boxes, b => b.Contains("успешно оптимизирована"));
            Assert.NotEmpty(Directory.GetFiles(backups, "maint-*.sdf.zip")); // перед сжатием и по BACKUP (имя - до секунды)
            // The organization row is still readable after repair and compacting.
            Assert.Equal("ООО Ромашка", DBHelper.executeScalar<string>("SELECT ABN_NAME FROM ABONENTS WHERE ABN_CODE='7707083893'"));
        }

        [Fact]
        public void SqlUtilityShowsRowsOfATypedQueryAndTheErrorOfABadOne()
        {
            CourierEngine e = start();
            DataTable rows = null;
            string error = null;
            onForm = f =>
            {
                SQLUtilForm u = (SQLUtilForm)f;
                u.Query = "SELECT ABN_NAME, ABN_TYPE FROM ABONENTS WHERE ABN_CODE='7707083893'";
                // The first query runs through the dialog's single button; the second calls
                // execute() directly, and its error is read from the single label before the form
                // is closed.
                all(u).OfType<Button>().Single().PerformClick();
                rows = u.Result;
                u.Query = "SELECT * FROM NO_SUCH_TABLE";
                u.execute();
                error = all(u).OfType<Label>().Single().Text;
                u.Close();
            };
            Assert.True(e.performAction("SQL_UTIL"));
            // Result holds one row for the organization code.
            Assert.Equal("ООО Ромашка", rows.Rows.Cast<DataRow>().Single()["ABN_NAME"]);
            Assert.StartsWith("Ошибка:", error);
            Assert.Contains("NO_SUCH_TABLE", error);
        }

        [Fact]
        public void MigrationToMsSqlBuildsStatementsFromTheDatabaseThenTriesTheServer()
        {
            CourierEngine e = start();
            // Port 0 makes the listener take a free loopback port, and it is stopped at once, so
            // nothing listens there and the migration's connection attempt fails.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string log = null;
            onForm = f =>
            {
                // The single-line box takes the connection string; Connect Timeout=3 keeps the
                // failed attempt short.
                all(f).OfType<TextBox>().First(t => !t.Multiline).Text = "Data Source=127.0.0.1," + port + ";Initial Catalog=courier;User ID=sa;Password=x;Connect Timeout=3";
                all(f).OfType<Button>().Single().PerformClick();
                // The multi-line box holds the log: the count of prepared statements, then the
                // connection error.
                log = all(f).OfType<TextBox>().First(t => t.Multiline).Text;
                f.Close();
            };
            Assert.True(e.performAction("MIGRATE_TO_MSSQL"));
            Assert.Matches("Подготовлено операторов: [1-9][0-9]*", log);
            Assert.Contains("Ошибка:", log);
            // buildStatements is called again directly to inspect its output: CREATE TABLE with
            // bracketed names and INSERT with N-prefixed Unicode literals.
            List<string> stmts = SQLMigrationForm.buildStatements(e.getDBConnection());
            Assert.Contains(stmts, s => s.StartsWith("CREATE TABLE [ABONENTS] (") && s.Contains("[ABN_NAME] nvarchar("));
            Assert.Contains(stmts, s => s.StartsWith("INSERT INTO [ABONENTS] VALUES (") && s.Contains("N'ООО Ромашка'"));
        }

        [Fact]
        public void RunUtilStartsTheUtilityOfTheSettingsWithTheAccountId()
        {
            CourierEngine e = start();
            string script = Path.Combine(tmp, "checkpfr.sh"), output = Path.Combine(tmp, "out.txt");
            // The shell script writes its arguments to out.txt, and chmod makes it executable, so
            // this test needs a Unix-like system.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + output + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            // The Util element is added only to the settings held in memory; the test expects
            // {AbnId} in Args to be replaced by the organization id.
            XmlElement util = e.Settings.CreateElement("Util");
            util.SetAttribute("Name", "CheckPFR");
            util.SetAttribute("Title", "Проверка CheckPFR");
            util.SetAttribute("File", script);
            util.SetAttribute("Args", "-abn {AbnId}");
            e.Settings.DocumentElement.AppendChild(util);

            Assert.True(e.performAction("RUN_UTIL CheckPFR"));
            // The utility is a separate process, so the output file is polled for about five
            // seconds, then 200 ms more let the write finish.
            for (int i = 0; i < 50 && !File.Exists(output); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            Assert.Equal("-abn " + e.LocalOrganization.Id, File.ReadAllText(output).Trim());
            // Without a name, RUN_UTIL shows a page that lists the configured utilities with their
            // run links.
            Assert.True(e.performAction("RUN_UTIL"));
            Assert.Contains("cc_action_RUN_UTIL CheckPFR", page());
            // An unknown name makes the action return false and show a message.
            Assert.False(e.performAction("RUN_UTIL NoSuchUtil"));
            Assert.Contains(boxes, b => b.Contains("Не удалось найти данную утилиту"));
        }

        /// <summary>Регистрационная карта: учетные записи в виде регистрационных данных CourierAbonent.getXmlRegInfo</summary>
        string card(string type, string code, string subj, string email, X509Certificate2 cert, string rights = "3")
        {
            // Builds a card with one account and one certificate; ABN_EXT_INFO holds escaped XML,
            // and rights lets a test put an invalid value.
            string file = Path.Combine(tmp, "KO_" + code + ".xml");
            File.WriteAllText(file, "<РегистрационнаяКарта ABN_CARD_ID='7707083893' ABN_NAME='ООО Ромашка' ReissueCertPartner='DEALER-7'>"
                + "<Абонент ABN_TYPE='" + type + "' ABN_CODE='" + code + "' ABN_IDENTIFIER='" + subj + "' ABN_EMAIL='" + email + "' ABN_NAME='ООО Ромашка'"
                + " ABN_EXT_INFO='&lt;extInfo&gt;&lt;ExtInfo&gt;&lt;OGRN&gt;1027700132195&lt;/OGRN&gt;&lt;/ExtInfo&gt;&lt;/extInfo&gt;'>"
                + "<Сертификаты><Сертификат CERT_SIGN_RIGHTS='" + rights + "' CERT_CRYPT_FLAG='True'>" + Convert.ToBase64String(cert.RawData)
                + "</Сертификат></Сертификаты></Абонент></РегистрационнаяКарта>");
            return file;
        }

        X509Certificate2 cert(string cn, string keyFile = null)
        {
            X509Certificate2 c = ExchangeBaseTests.makeCert(tmp, cn, keyFile);
            // Each certificate made here is recorded so Dispose removes it from the store.
            installed.Add(c);
            return c;
        }

        ERKImportPlugin cardImport(CourierEngine e)
        {
            // onForm is set before the plugin is returned, so the account selection dialog opened
            // by import is confirmed.
            onForm = f => all(f).OfType<Button>().Single().PerformClick(); // выбор учетных записей карты: все
            // The plugin is looked up by the class name registered for the action code, the same
            // one the menu action would use.
            return (ERKImportPlugin)e.pluginsManager.getActionPlugin(GenericArmEngine.ActionList.getAction("IMPORT_LANLENOR_CARD").pluginClassName);
        }

        [Fact]
        public void WelcomeAndNewAccountPagesLeadToACardThatCreatesAnAccountWithItsAdministrator()
        {
            CourierEngine e = start();
            Assert.True(e.performAction("WELCOME_WIZARD"));
            string welcome = page();
            Assert.Contains("cc_action_NEW_ACCOUNT", welcome);
            Assert.Contains("Вы находитесь под уже созданной учетной записью", welcome);
            Assert.True(e.performAction("NEW_ACCOUNT"));
            // The pages chain WELCOME_WIZARD to NEW_ACCOUNT to the card import action through
            // their links.
            Assert.Contains("cc_action_IMPORT_LANLENOR_CARD", page());

            cardImport(e).import(card("Страхователь", "087-001-000001", "2AE-PFR-1", "pfr@soed.test", cert("Петров Петр Петрович")));
            // A card whose account type and code are not in the database creates a new account
            // rather than updating the organization.
            CourierAbonent abn = AGenericDBRecord.get<CourierAbonent>("ABN_TYPE=@param1", "Страхователь");
            Assert.Equal("087-001-000001", abn.code);
            // The new account's default user is an administrator with login sa, holding the card's
            // certificate.
            CourierUser admin = abn.getDefaultUser();
            Assert.Equal("sa", admin.login);
            Assert.Equal("Администратор", admin.name);
            Assert.Equal("Петров Петр Петрович", admin.getAbonent().getActiveCertificates().Single().OwnerFIO);
            Assert.Contains(boxes, b => b.Contains("создано новых: 1"));

            // переключатель учетных записей главного окна: пункт СФР переводит в новую учетную запись
            Courier.NET.GUI.CourierGUIControls.showSwitchAbnMenu();
            main.SwitchAbnMenu.Close();
            main.AbnPFRMenuItem.PerformClick();
            Assert.Equal(abn.Id, CourierEngine.Instance.LocalOrganization.Id);
        }

        [Fact]
        public void CardImportUpdatesTheOrganizationInstallsItsCertificateAndRefusesABadCard()
        {
            CourierEngine e = start();
            X509Certificate2 c = cert("Иванов Иван Иванович");
            ERKImportPlugin plugin = cardImport(e);
            // A card with the organization's own type and code updates the existing row instead of
            // adding one.
            plugin.import(card("НП", "7707083893", "2AE-NP-1", "new@soed.test", c));
            CourierAbonent org = AGenericDBRecord.get<CourierAbonent>("ABN_ID=@param1", e.LocalOrganization.Id);
            Assert.Equal("new@soed.test", org.email);
            // The certificate owner's full name is split into three extended properties, and OGRN
            // comes from ABN_EXT_INFO.
            Assert.Equal(new[] { "Иванов", "Иван", "Иванович", "1027700132195" }, new[] { "LastName1", "FirstName1", "MiddleName1", "OGRN" }.Select(n => org.getExtProperty("ExtInfo/" + n)));
            CourierCert installedCert = org.getActiveCertificates().Single();
            Assert.Equal(c.Thumbprint, installedCert.Thumbprint);
            // CERT_SIGN_RIGHTS 3 and CERT_CRYPT_FLAG True from the card become the certificate's
            // rights and encryption flag.
            Assert.Equal(3, installedCert.SignRights);
            Assert.True(installedCert.IsForEncryption);
            Assert.NotNull(CryptUtils.getCertFromStore(c.Thumbprint, StoreName.My, StoreLocation.CurrentUser));
            // The card's ReissueCertPartner attribute is saved as a setting.
            Assert.Equal("DEALER-7", e.getSetting("OnlineService", "ReissueCertPartner"));

            string bad = card("НП", "7707083893", "2AE-NP-1", "bad@soed.test", c, rights: "много");
            // A non-numeric CERT_SIGN_RIGHTS fails schema validation: import throws, a message
            // names the attribute, and the email from the previous import is kept.
            Assert.Equal("Ошибка при разборе файла", Assert.Throws<Exception>(() => plugin.import(bad)).Message);
            Assert.Contains(boxes, b => b.Contains("не прошел проверку по схеме") && b.Contains("CERT_SIGN_RIGHTS"));
            Assert.Equal("new@soed.test", AGenericDBRecord.get<CourierAbonent>("ABN_ID=@param1", org.Id).email);
        }

        [Fact]
        public void AccountInfoIsUpdatedFromThePortalAndTheSubscribePageIsBuilt()
        {
            using (SoedServer soed = new SoedServer(tmp))
            {
                // Ports of 0 are given at start, and HttpPort is read from the stub server
                // afterwards.
                soed.Start(0, 0);
                CourierEngine e = start();
                e.setSetting("MailServer", "SOEDHTTPPortalURL", "http://127.0.0.1:" + soed.HttpPort);
                // ключ, закрытая экспонента которого начинается с нулевого байта: его тоже находит getCertFromStore
                X509Certificate2 c = cert("Иванов Иван Иванович", Path.Combine(Path.GetDirectoryName(typeof(MaintenanceTests).Assembly.Location), "zero-d.key"));
                key = new System.Security.Cryptography.RSACryptoServiceProvider(new System.Security.Cryptography.CspParameters { KeyContainerName = Guid.NewGuid().ToString() });
                // The private key is copied into a new named container so CryptUtils can find it
                // through the certificate; Dispose deletes it again.
                key.ImportParameters(((System.Security.Cryptography.RSA)c.PrivateKey).ExportParameters(true));
                key.PersistKeyInCsp = true; // ключ - в ключевые пары Mono, где его находит CryptUtils
                CryptUtils.addCertToX509Store(c, StoreName.My, StoreLocation.CurrentUser);
                CourierAbonent org = e.LocalOrganization;
                org.appendNewCert(c, true, 3, false);
                e.checkCertChain = false; // сертификат теста - самоподписанный
                org.checkAbonentCertsOnServer(); // портал организацию еще не знает (ERROR): права сертификата не сбрасываются
                Assert.Equal(3, org.getCertificateByThumbprint(c.Thumbprint).SignRights);
                string warning;
                // The collected message text is the failure message, so a failed registration
                // shows what the program reported.
                Assert.True(org.addOrUpdateAbonentOnServer(new SOEDHttpPortalClient { Url = "http://127.0.0.1:" + soed.HttpPort }, out warning), string.Join("|", boxes)); // sendRegInfo

                // на портале организация переименована
                Action<Action<XmlDocument>> editReg = edit =>
                {
                    // The stub keeps registration info as files in tmp/reginfo; editReg rewrites
                    // the first of them in place before the next portal request.
                    string f = Directory.GetFiles(Path.Combine(tmp, "reginfo"))[0];
                    XmlDocument reg = new XmlDocument();
                    reg.Load(f);
                    edit(reg);
                    reg.Save(f);
                };
                Action<string> rename = n => editReg(reg => reg.DocumentElement.SetAttribute("ABN_NAME", n));
                Func<string> name = () => DBHelper.executeScalar<string>("SELECT ABN_NAME FROM ABONENTS WHERE ABN_ID=@param1", org.Id);
                rename("ООО Ромашка-2");
                Assert.True(e.performAction("UPDATE_ABN_INFO")); // getRegInfo
                Assert.Equal("ООО Ромашка-2", name());
                // UPDATE_ABN_INFO reports each changed field with its old and new value.
                Assert.Contains(boxes, b => b.Contains("успешно обновлена") && b.Contains("[Наименование организации] с \"ООО Ромашка\" на \"ООО Ромашка-2\""));
                rename("ООО Ромашка-3");
                Assert.True(e.performAction("UPDATE_ORG_INFO"));
                Assert.Equal("ООО Ромашка-3", name());
                // UPDATE_ORG_INFO reports how many linked accounts it updated, here one.
                Assert.Contains(boxes, b => b.Contains("Обновлены следующие связанные учетные записи") && b.Contains("всего 1"));

                bool fatal;
                var client = new SOEDHttpPortalClient { Url = "http://127.0.0.1:" + soed.HttpPort };
                // A known code returns the existing organization row.
                Assert.Equal(org.Id, CourierAbonent.addOrUpdateContragent(client, "7707083893", "", "Налогоплательщик", "НП", out fatal).Id); // getContragentInfo
                // An unknown code returns null without setting fatal.
                Assert.Null(CourierAbonent.addOrUpdateContragent(client, "7700000000", "", "Налогоплательщик", "НП", out fatal, true));
                Assert.False(fatal);

                Assert.True(e.performAction("SUBSCRIBE"));
                string subscribe = page();
                // The page must show the identifier followed by a space and contain no ###
                // markers.
                Assert.Contains("2AE-NP-1 ", subscribe);
                Assert.DoesNotContain("###", subscribe);

                // на портале сертификат отозван: время отзыва - с часом из одной цифры
                editReg(reg => ((XmlElement)reg.GetElementsByTagName("CERTIFICATE")[0]).SetAttribute("ASG_REVOKED", "22.09.2015 8:32:03"));
                Assert.True(e.performAction("UPDATE_ABN_INFO"));
                Assert.Equal(new DateTime(2015, 9, 22, 8, 32, 3), org.getCertificateByThumbprint(c.Thumbprint).RevokeDate);
            }
        }

        [Fact]
        public void AccessGroupsAreSetOnChainsByTheBestMatchingGroup()
        {
            CourierEngine e = start();
            Assert.False(e.performAction("AUTO_ACCESS_GROUPS")); // только в режиме групп на MS SQL
            // Both groups are for the same account type; the second also names code 1110009, so it
            // matches the seeded type more closely than the first.
            DBHelper.execute("INSERT INTO GROUPS (GRP_NAME, GRP_ABN_TYPE, GRP_ALLOWED_DOCTYPES) VALUES ('Налоговые', 'НП', 'UT229')");
            DBHelper.execute("INSERT INTO GROUPS (GRP_NAME, GRP_ABN_TYPE, GRP_ALLOWED_DOCTYPES) VALUES ('Требования', 'НП', 'UT229 1110009')");
            DBHelper.execute("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('UT229', '1110009', '5.03')");
            DBHelper.execute("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('ФСС', '1', '1')");
            int org = e.LocalOrganization.Id, dt = DBHelper.executeScalar<int>("SELECT DT_ID FROM DOC_TYPES WHERE DT_TYPE='UT229' AND DT_CODE='1110009'");
            // a.xml and b.xml get the UT229 type, and c.xml the other type, which no group allows;
            // all start in group 1.
            foreach (string f in new[] { "a.xml", "b.xml", "c.xml" })
                DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE, DOC_GROUP_ID) VALUES (@param1, @param2, @param3, 2, @param4, 'DRAFT', 1)",
                    f, DateTime.Now, org, f == "c.xml" ? DBHelper.executeScalar<int>("SELECT DT_ID FROM DOC_TYPES WHERE DT_TYPE='ФСС'") : dt);
            // DOC_ORIG_REL_DOC_ID links documents into chains: a.xml and c.xml head their own, and
            // b.xml joins the chain of a.xml.
            DBHelper.execute("UPDATE DOCS SET DOC_ORIG_REL_DOC_ID=DOC_ID WHERE DOC_FILENAME<>'b.xml'");
            DBHelper.execute("UPDATE DOCS SET DOC_ORIG_REL_DOC_ID=(SELECT DOC_ID FROM DOCS WHERE DOC_FILENAME='a.xml') WHERE DOC_FILENAME='b.xml'");
            IActionPlugin plugin = e.pluginsManager.getActionPlugin(GenericArmEngine.ActionList.getAction("AUTO_ACCESS_GROUPS").pluginClassName);
            // The plugin is run directly, avoiding the refusal from performAction shown above.
            Assert.True(plugin.execute(e, ""));
            Func<string, string> group = f => DBHelper.executeScalar<string>("SELECT GRP_NAME FROM GROUPS, DOCS WHERE GRP_ID=DOC_GROUP_ID AND DOC_FILENAME=@param1", f);
            Assert.True("Требования" == group("a.xml"), string.Join("|", boxes)); // тип, код и версия > тип и код > тип
            Assert.Equal("Требования", group("b.xml")); // вся цепочка
            Assert.Equal("Общая", group("c.xml")); // GRP_ID 1 новой БД - группа не подобрана
            Assert.Contains(boxes, b => b.Contains("Не удалось подобрать группу документам в количестве 1"));
        }

        // ---------- Правила ----------

        [Fact]
        public void CardParserReadsAccountsAndCertificatesAndTheSchemaRefusesBrokenCards()
        {
            start();
            // makeCert is called directly rather than through cert(), so this certificate is not
            // added to installed.
            X509Certificate2 c = ExchangeBaseTests.makeCert(tmp, "Сидоров Сидор");
            XmlDocument doc = new XmlDocument();
            string file = card("Респондент", "12345678", "2AE-RS-1", "rs@soed.test", c, "128");
            doc.Load(file);
            ERKParser p = new ERKParser(doc);
            // cardId, abnName and dealer are read from the root element's attributes.
            Assert.Equal(new[] { "7707083893", "ООО Ромашка", "DEALER-7" }, new[] { p.cardId, p.abnName, p.dealer });
            // cards maps each account key to its certificate list; this card holds one account.
            var acc = p.cards.Single();
            Assert.Equal(new[] { "Респондент", "12345678", "2AE-RS-1", "rs@soed.test", "7707083893" },
                new[] { acc.Key.type, acc.Key.code, acc.Key.subjectIdentifier, acc.Key.email, acc.Key.CardId });
            // Sign rights of 128 are read back as a number.
            Assert.Equal(128, acc.Value.Single().signRights);
            Assert.True(acc.Value.Single().cryptFlag);
            // certs is keyed by thumbprint.
            Assert.Equal("Сидоров Сидор", p.certs[c.Thumbprint].OwnerFIO);

            // isSilentMode is set so only the returned bool of the schema check is examined.
            Func<string, bool> check = xml => new ERKCheckPlugin("KO_x.xml", Encoding.UTF8.GetBytes(xml)) { isSilentMode = true }.check();
            string good = File.ReadAllText(file);
            Assert.True(check(good));
            Assert.False(check(good.Replace(" ABN_TYPE='Респондент'", "")));                     // тип учетной записи обязателен
            // An added certificate element with a non-boolean CERT_CRYPT_FLAG is refused.
            Assert.False(check(good.Replace("<Сертификаты>", "<Сертификаты><Сертификат CERT_SIGN_RIGHTS='1' CERT_CRYPT_FLAG='да'>AA==</Сертификат>")));
            // A root element of another name is refused as well.
            Assert.False(check("<Карта/>"));
        }
    }
}
