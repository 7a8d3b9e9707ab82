/*
 * Drives the update, certificate reissue and diagnostics features of a real Courier.NET main
 * window against local stub servers. Each test gets its own temp folder. A WinForms timer answers
 * Mono's file dialogs from the files queue and records and answers message boxes, clicking the
 * leftmost button when answerYes is set and closing them otherwise. Private fields and click
 * handlers are reached by reflection through field and click. External tools (7z, openssl,
 * certmgr, mono, the updater) are run through run, which fails the test on a non-zero exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.VisualComponents;
using MelveLin.engine;
using MelveLin.util;
using StubServers;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Обновления, запрос на перевыпуск сертификата, диагностика - из главного окна программы (CourierNETMainForm на новой БД
    /// в каталоге Courier.NET.exe, как в CourierStartTests); окна сообщений закрываются таймером, их тексты - в boxes.
    /// </summary>
    [Collection("Program")]
    public class UpdatesTests : IDisposable
    {
        /// <summary>
        /// tmp is per instance and deleted with everything in it by Dispose.
        /// </summary>
        readonly string dir = ProgramFolder.Dir, tmp = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Download folder next to the test process, not the program folder; Dispose removes it so
        /// the next test starts with no downloads.
        /// </summary>
        readonly string updates = Path.Combine(Application.StartupPath, "update"); // каталог загрузки (рядом с процессом)
        readonly List<string> boxes = new List<string>();
        readonly Timer timer = new Timer { Interval = 200 };
        /// <summary>
        /// Set by start and used by the diagnostics test to reach the menu items.
        /// </summary>
        CourierNETMainForm main;
        /// <summary>
        /// Consumed in order, one name per file dialog; a dialog that appears with the queue empty
        /// makes Dequeue throw.
        /// </summary>
        readonly Queue<string> files = new Queue<string>(); // ответы на диалоги выбора файлов
        /// <summary>
        /// Set to true only by reissue.
        /// </summary>
        bool answerYes; // вопросы: true - "OK"/"Да", false - закрыть окно

        public UpdatesTests()
        {
            Directory.CreateDirectory(tmp);
            timer.Tick += (s, e) =>
            {
                // On Mono a file dialog is shown as a form of type DialogForm, whose private field
                // owner holds the FileDialog; forms without it are skipped.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "DialogForm").ToList())
                {
                    var dlg = f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as FileDialog;
                    if (dlg == null) continue;
                    // The name box and open/save button are private fields declared on FileDialog
                    // itself, so the type is passed explicitly.
                    field<ComboBox>(dlg, "fileNameComboBox", typeof(FileDialog)).Text = files.Dequeue(); // ответ на диалог выбора файла
                    field<Button>(dlg, "openSaveButton", typeof(FileDialog)).PerformClick();
                }
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes.Add(CourierRun.BoxText(f));
                    // The leftmost button is taken as "OK" or "Да"; with answerYes false, or no
                    // button, the box is closed.
                    Button ok = f.Controls.OfType<Button>().OrderBy(b => b.Left).FirstOrDefault(); // "OK" или "Да"
                    if (answerYes && ok != null) ok.PerformClick(); else f.Close();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Creates a fresh database, then the main window on it; the engine is a singleton created
        /// by that window.
        /// </summary>
        CourierEngine start()
        {
            CourierStartTests.NewDatabase();
            main = new CourierNETMainForm();
            return CourierEngine.Instance;
        }

        public void Dispose()
        {
            timer.Stop();
            ProgramFolder.CloseProgram();
            // Deletes the download folder only if a test made it; tmp is always present from the
            // constructor.
            if (Directory.Exists(updates)) Directory.Delete(updates, true);
            Directory.Delete(tmp, true);
        }

        static void run(string exe, string args, string wd)
        {
            // Standard output is redirected and read to the end before waiting, so a chatty tool
            // cannot stop on a full pipe.
            using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, WorkingDirectory = wd, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        static T field<T>(object form, string name, Type type = null)
        {
            // The type argument lets a caller read a private field declared on a base class
            // (FileDialog), which GetField on the runtime type does not return.
            return (T)(type ?? form.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        static void click(object form, string handler)
        {
            // Calls the private handler directly with a null sender and empty args, synchronously
            // on the test thread.
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        void waitFor(string message)
        {
            // Pumps messages for at most 300 × 50 ms, about 15 s; on failure the assert message
            // lists every recorded box.
            for (int i = 0; i < 300 && !boxes.Any(b => b.Contains(message)); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            Assert.True(boxes.Any(b => b.Contains(message)), string.Join("\n", boxes));
        }

        // Обновление version в папке сервера: архив с новым checklist.xml и файлом программы
        string makeUpdate(string srv, string version)
        {
            string content = Path.Combine(tmp, "content" + version);
            Directory.CreateDirectory(content);
            // MelveLin.util.dll is declared as version 99.0, so the installed file is always older
            // and shows up in the check list.
            File.WriteAllText(Path.Combine(content, "checklist.xml"), "<CheckList Version=\"" + version + "\"><File Name=\"MelveLin.util.dll\" Version=\"99.0\" /></CheckList>");
            File.WriteAllText(Path.Combine(content, "news_" + version + ".txt"), "Новое в версии " + version);
            string file = Path.Combine(srv, "update_Courier.NET_" + version + ".7z");
            // 7z adds "." from inside the content folder, so archive entries have no folder
            // prefix.
            run("7z", "a \"" + file + "\" .", content);
            // The server's checklist.xml is overwritten on each call, so it describes the last
            // version made.
            File.Copy(Path.Combine(content, "checklist.xml"), Path.Combine(srv, "checklist.xml"), true);
            return file;
        }

        [Fact]
        public void UpdatesAreListedDownloadedCheckedAndInstalledByTheUpdater()
        {
            string srv = Path.Combine(tmp, "srv");
            Directory.CreateDirectory(srv);
            using (UpdateServer server = new UpdateServer(srv))
            {
                // The server is started with 0, and the port actually used is read back from Port
                // for the URL.
                server.Start(0);
                CourierEngine e = start();
                e.UpdatesURL = "http://127.0.0.1:" + server.Port + "/updates/";
                using (OnlineUpdateForm form = new OnlineUpdateForm())
                {
                    form.Show();
                    click(form, "loadUpdates_Click");
                    // With an empty server folder, the first load finds nothing.
                    waitFor("Новые обновления на данный момент отсутствуют");

                    string upd = makeUpdate(srv, "6.1.1.0");
                    click(form, "loadUpdates_Click");
                    waitFor("Было загружено 1 обновление");
                    Assert.Equal("6.1.1.0", form.updatesListView.Items.Cast<ListViewItem>().Single().Text);
                    // The downloaded archive is byte-for-byte the one on the server.
                    Assert.Equal(File.ReadAllBytes(upd), File.ReadAllBytes(Path.Combine(updates, Path.GetFileName(upd))));

                    click(form, "checkFilesButton_Click"); // сверка с checklist.xml сервера: версия программы и MelveLin.util.dll старше
                    Assert.Equal(new[] { "Версия программы", "MelveLin.util.dll" }, form.checkListView.Items.Cast<ListViewItem>().Select(i => i.Text));
                }
            }
            // установка: программа обновления из каталога программы ставит загруженное обновление
            string app = Path.Combine(tmp, "app");
            // A separate app folder with an update subfolder stands in for an installed program.
            Directory.CreateDirectory(Path.Combine(app, "update"));
            // The updater and the current checklist are copied from the program folder; the
            // downloaded archives go into app/update.
            foreach (string f in new[] { "CourierUpdater.exe", "checklist.xml" }) File.Copy(Path.Combine(dir, f), Path.Combine(app, f));
            foreach (string f in Directory.GetFiles(updates)) File.Copy(f, Path.Combine(app, "update", Path.GetFileName(f)));
            // -auto -norestart installs the downloads and exits without starting the program;
            // afterwards checklist.xml carries the new version and the archive's news file is in
            // place.
            run("mono", "CourierUpdater.exe -auto -norestart", app);
            Assert.Contains("Version=\"6.1.1.0\"", File.ReadAllText(Path.Combine(app, "checklist.xml")));
            Assert.True(File.Exists(Path.Combine(app, "news_6.1.1.0.txt")));
        }

        [Fact]
        public void UpdateVersionsCompareAsVersionsAndADownloadFailingItsChecksumIsDownloadedAgain()
        {
            string srv = Path.Combine(tmp, "srv");
            Directory.CreateDirectory(srv);
            foreach (string v in new[] { "6.0.9.0", "6.1.1.0", "10.0.0.0" }) makeUpdate(srv, v);
            Directory.CreateDirectory(updates);
            File.WriteAllText(Path.Combine(updates, "update_Courier.NET_6.0.9.0.7z"), "старое");
            File.WriteAllText(Path.Combine(updates, "update_Courier.NET_10.0.0.0.7z"), "загружено ранее");
            string part = Path.Combine(updates, "update_Courier.NET_6.1.1.0.7z.part"); // докачанный файл нужного размера, но испорченный
            // Zero bytes of exactly the server archive's length, so only the content check can
            // reject it.
            File.WriteAllBytes(part, new byte[new FileInfo(Path.Combine(srv, "update_Courier.NET_6.1.1.0.7z")).Length]);
            using (UpdateServer server = new UpdateServer(srv))
            {
                server.Start(0);
                CourierEngine e = start(); // при запуске удаляются обновления не новее версии программы (6.1.0), 10.0 - новее
                Assert.Equal(new[] { "update_Courier.NET_10.0.0.0.7z", "update_Courier.NET_6.1.1.0.7z.part" }, Directory.GetFiles(updates).Select(Path.GetFileName).OrderBy(f => f));
                e.UpdatesURL = "http://127.0.0.1:" + server.Port + "/updates/";
                using (OnlineUpdateForm form = new OnlineUpdateForm())
                {
                    form.Show();
                    click(form, "loadUpdates_Click");
                    waitFor("Было загружено 1 обновление"); // испорченный .part удален и загружен заново
                    // The rejection message names the archive and puts the reason after \r\n.
                    Assert.Contains(boxes, b => b.Contains("update_Courier.NET_6.1.1.0.7z\r\nявляется некорректным"));
                    Assert.Equal(new[] { "10.0.0.0", "6.1.1.0" }, form.updatesListView.Items.Cast<ListViewItem>().Select(i => i.Text));
                    Assert.Equal(File.ReadAllBytes(Path.Combine(srv, "update_Courier.NET_6.1.1.0.7z")), File.ReadAllBytes(Path.Combine(updates, "update_Courier.NET_6.1.1.0.7z")));
                }
            }
        }

        /// <summary>
        /// Окно запроса на перевыпуск, открытое программой по ссылке (после онлайн-сверки версии со списком стенда обновлений),
        /// с выбранным сертификатом ИНН 007707083893 (inStore - он с закрытым ключом в хранилище "Личные" этого теста,
        /// Mono: XDG_CONFIG_HOME/.mono) и заполненными контактами; портал - стенд, на вопросы - "OK".
        /// </summary>
        void reissue(bool inStore, Action<CertRequestForm, X509Certificate2, ReissuePortal> steps)
        {
            string key = Path.Combine(tmp, "old.key"), pem = Path.Combine(tmp, "old.pem"), pfx = Path.Combine(tmp, "old.pfx");
            // Self-signed certificate whose subject carries the two numbers asserted later as inn
            // and snils; -utf8 keeps the Cyrillic name intact.
            run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 30 -utf8 -subj \"/CN=Иванов Иван Иванович/1.2.643.3.131.1.1=007707083893/1.2.643.100.3=11223344595\" -keyout " + key + " -out " + pem, tmp);
            // The private key and certificate are packed into old.pfx with password "1", using
            // 3DES encryption and a SHA-1 MAC.
            run("openssl", "pkcs12 -export -inkey " + key + " -in " + pem + " -out " + pfx + " -passout pass:1 -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", tmp);
            string util = Path.Combine(Application.StartupPath, CertRequestForm.UTILNAME);
            // хранилище теста - только утилите: Mono запоминает пути хранилищ процесса при первом обращении
            File.WriteAllText(util, "#!/bin/sh\nexec env XDG_CONFIG_HOME=\"" + tmp + "\" mono \"" + Path.Combine(dir, CertRequestForm.UTILNAME) + "\" \"$@\"\n"); // утилита рядом с процессом
            // The wrapper must be executable, since the program runs it as the utility.
            run("chmod", "+x " + util, tmp);
            try
            {
                // Only with inStore is the pfx, private key included, added to the My store under
                // tmp; otherwise the program cannot find the old key.
                if (inStore) run("env", "XDG_CONFIG_HOME=" + tmp + " certmgr -add -c -p 1 My " + pfx, tmp);
                var x509 = new X509Certificate2(pfx, "1");
                // Request files and the request store file go into tmp for this test.
                CertRequestForm.CertRequestDir = Path.Combine(tmp, CertRequestForm.CERT_REQ_SUBDIR);
                Courier.NET.Services.CertRequestStore.settingsFileName = Path.Combine(CertRequestForm.CertRequestDir, "cerStorage.xml");
                // Clearing the static xml field makes the request store load again from the new
                // file instead of a previous test's.
                typeof(Courier.NET.Services.CertRequestStore).GetField("xml", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null); // новое хранилище запросов
                string srv = Path.Combine(tmp, "srv"); // эталонный список файлов для онлайн-сверки версии перед запросом
                Directory.CreateDirectory(srv);
                // Version 6.1.0, which the program checks online before opening the request
                // window.
                File.WriteAllText(Path.Combine(srv, "checklist.xml"), "<CheckList Version=\"6.1.0\"><File Name=\"MelveLin.util.dll\" /></CheckList>");
                using (UpdateServer updates = new UpdateServer(srv))
                using (ReissuePortal portal = new ReissuePortal())
                {
                    updates.Start(0);
                    portal.Start(0);
                    CourierEngine e = start();
                    e.UpdatesURL = "http://127.0.0.1:" + updates.Port + "/updates/";
                    e.setSetting("OnlineService", "ReissueCertServiceURL", "http://127.0.0.1:" + portal.Port + "/reissuecert");
                    // Questions during the request are confirmed with the leftmost button.
                    answerYes = true;
                    Exception failed = null;
                    var formTimer = new Timer { Interval = 200 }; // свой таймер: окна сообщений закрывает таймер теста, пока этот ждет в них
                    formTimer.Tick += (o, a) =>
                    {
                        // Waits until the window opened by the link is visible; the timer stops
                        // itself so the steps run only once.
                        CertRequestForm form = Application.OpenForms.OfType<CertRequestForm>().FirstOrDefault(f => f.Visible);
                        if (form == null) return;
                        formTimer.Stop();
                        try
                        {
                            // The chosen certificate is built from the generated pfx: raw data,
                            // thumbprint and end date.
                            form.setCertToReissue(new CourierCert { CertFile = x509.RawData, Thumbprint = x509.Thumbprint, EndDate = x509.NotAfter });
                            field<CourierLabeledEdit>(form, "CdFioField").textBox.Text = "Петров Петр";
                            field<CourierLabeledEdit>(form, "CdPhone").textBox.Text = "+7 495 000-00-00";
                            field<CourierLabeledEdit>(form, "CdEmail").textBox.Text = "petrov@example.org";
                            field<CheckBox>(form, "AgreementCheckBox").Checked = true;
                            steps(form, x509, portal);
                        }
                        catch (Exception ex) { failed = ex; }
                        // Closing the window ends its modal loop, which lets performWebAction
                        // return.
                        form.Close();
                    };
                    formTimer.Start();
                    Assert.True(e.performWebAction("#cc_request_cert")); // ссылка "Перевыпуск сертификата" страницы Online-сервисов
                    // The form timer is disposed before the failure is rethrown.
                    formTimer.Dispose();
                    if (failed != null) throw failed;
                }
            }
            finally
            {
                // The wrapper is deleted even when the test fails.
                File.Delete(util);
            }
        }

        [Fact]
        public void CertificateReissueRequestIsMadeSignedAndSentToThePortal()
        {
            reissue(true, (form, x509, portal) =>
            {
                // One click makes the request, the key and the signature, and exchanges them with
                // the portal.
                click(form, "addCer_Click"); // запрос, ключ, подпись, обмен с порталом
                waitFor("отправлен в Удостоверяющий Центр");
                // The portal has received exactly one request, keyed by its GUID.
                string guid = portal.Requests.Keys.Single();
                XmlDocument sent = portal.Requests[guid];
                Assert.Equal("007707083893", sent.DocumentElement["inn"].InnerText);
                Assert.Equal("11223344595", sent.DocumentElement["snils"].InnerText);
                Assert.Equal("Петров Петр", sent.DocumentElement["contactFio"].InnerText);
                // The new private key is saved as key_<thumbprint>.pem in the request folder.
                Assert.True(File.Exists(Path.Combine(CertRequestForm.CertRequestDir, "key_" + x509.Thumbprint + ".pem")));
                click(form, "exhangeButton_Click"); // ответ УЦ: сертификат еще не изготовлен
                waitFor("еще не обработан Удостоверяющим Центром");
                // The request row keeps the portal's GUID in sub-item 4.
                Assert.Equal(guid, field<ListView>(form, "listView1").Items[0].SubItems[4].Text);
            });
        }

        [Fact]
        public void ReissueRequestCarriesTheChangedDataAndStopsWithoutTheOldKey()
        {
            reissue(false, (form, x509, portal) =>
            {
                field<CheckBox>(form, "chkChangeCertData").Checked = true;
                // 130 characters of street, over the 128-character limit, so the first attempt
                // stops with a message.
                field<TextBox>(form, "StreetEdit").Text = new string('у', 130);
                click(form, "addCer_Click");
                Assert.Contains("превышает допустимый лимит 128 символов", boxes.Last());
                field<TextBox>(form, "StreetEdit").Text = "ул. Ленина";
                field<TextBox>(form, "HouseEdit").Text = "1";
                field<CourierLabeledEdit>(form, "EmailInCertEdit").textBox.Text = "new@example.org";
                click(form, "addCer_Click");
                XmlDocument cer = new XmlDocument();
                cer.Load(Path.Combine(CertRequestForm.CertRequestDir, "cer_" + x509.Thumbprint + ".xml"));
                // The address joins street and house as "street, house"; the e-mail is the one
                // entered for the certificate.
                Assert.Equal(new[] { "007707083893", "ул. Ленина, 1", "new@example.org" }, new[] { "inn", "address", "email" }.Select(n => cer.DocumentElement[n].InnerText));
                Assert.DoesNotContain(boxes, b => b.Contains("не совпадает с ИНН")); // ИНН организации 7707083893 = 00 + ИНН
                // No request is sent: the row stays in the "Создан" state and the portal receives
                // nothing.
                Assert.Contains("не найден в хранилище", boxes.Last()); // без закрытого ключа перевыпускаемого запрос не подписать
                Assert.Equal("Создан", field<ListView>(form, "listView1").Items[0].SubItems[2].Text);
                Assert.Empty(portal.Requests);
            });
        }

        [Fact]
        public void DiagnosticsMenuItemsRunTheirUtilities()
        {
            string key = Path.Combine(tmp, "s.key"), cer = Path.Combine(tmp, "s.cer"), data = Path.Combine(tmp, "data.xml"), sgn = Path.Combine(tmp, "data.xml.sgn");
            // Signer certificate in DER, valid 2 days; -nodes leaves its key unencrypted.
            run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=Signer -keyout " + key + " -outform DER -out " + cer, tmp);
            File.WriteAllText(data, "<Файл ИдФайл=\"1\"/>");
            // Attached CMS signature (-nodetach) over data.xml, in DER.
            run("openssl", "cms -sign -nodetach -binary -signer " + cer + " -inkey " + key + " -in " + data + " -outform DER -out " + sgn, tmp);
            // The schema requires attribute ИдФайл on Файл, which data.xml has; the XSLT writes
            // "Файл " followed by that attribute's value as text.
            File.WriteAllText(Path.Combine(tmp, "f.xsd"), "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Файл'><xs:complexType>"
                + "<xs:attribute name='ИдФайл' use='required'/></xs:complexType></xs:element></xs:schema>");
            File.WriteAllText(Path.Combine(tmp, "f.xsl"), "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='text'/>"
                + "<xsl:template match='/'>Файл <xsl:value-of select='Файл/@ИдФайл'/></xsl:template></xsl:stylesheet>");
            start();
            Action<string, string[]> menu = (item, answers) =>
            {
                // The file names are queued before the click; each dialog the item opens takes the
                // next one in order.
                foreach (string a in answers) files.Enqueue(a);
                field<ToolStripMenuItem>(main, item).PerformClick();
            };
            menu("проверитьПрисоединеннуюПодписьToolStripMenuItem", new[] { sgn });
            // The signature itself checks out, but the self-signed certificate fails the
            // certificate check; the message also names the signer.
            Assert.True(boxes.Last().Contains("CN=Signer") && boxes.Last().Contains("Проверка подписи:" + Environment.NewLine + "OK")
                && boxes.Last().Contains("Проверка сертификатов:" + Environment.NewLine + "ОШИБКА"), boxes.Last()); // самоподписанный сертификат не доверен
            menu("извлечьСертификатИзЭЦПToolStripMenuItem", new[] { sgn });
            string thumb = new X509Certificate2(cer).Thumbprint;
            // The extracted certificate is saved in tmp as <thumbprint>.cer and is byte-for-byte
            // the signer certificate.
            Assert.Equal(File.ReadAllBytes(cer), File.ReadAllBytes(Path.Combine(tmp, thumb + ".cer")));
            menu("выдачаЦепочкиСертификатаToolStripMenuItem", new[] { cer });
            Assert.Contains(boxes, b => b.StartsWith("Участники цепочки") && b.Contains("CN=Signer"));
            menu("проверкаXMLПоXSDсхемеToolStripMenuItem", new[] { data, Path.Combine(tmp, "f.xsd") });
            Assert.Equal("Ошибок не найдено!", boxes.Last());
            // Three dialogs: source XML, stylesheet, then the output file the result is written
            // to.
            menu("xsltпреобразованиеToolStripMenuItem", new[] { data, Path.Combine(tmp, "f.xsl"), Path.Combine(tmp, "out.txt") });
            Assert.Equal("Файл 1", File.ReadAllText(Path.Combine(tmp, "out.txt")));
        }
    }
}
