/*
 * Drives the bank-guarantee plugin through the real main window. run rebuilds the database so the
 * local account is a bank of type ФТСКлиент, adds a customs counterparty of type ФТС, opens
 * CourierNETMainForm and passes CourierEngine.Instance to a test body. Meanwhile a timer records
 * each message box into the shared boxes list and dismisses it. Helpers hook Application.Idle so
 * they can fill or answer dialogs inside the modal loop that an engine action opens, and they
 * unhook once their form appears. Exchange tests build ARJ archives with the external arj tool,
 * drop them into the In folder, trigger MAIL and inspect Out, document states and receipt files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.VisualComponents;
using CourierPluginBank.forms;
using CourierPluginBank.util;
using MelveLin.engine;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Банк (ФТСКлиент) в программе, как ее создает главное окно (CourierNETMainForm → CourierGUI → CourierEngine):
    /// создание гарантии в FTSBGForm и файловый обмен с ФТС архивами ARJ. Окна сообщений записываются и закрываются
    /// (ответ "да"/OK, если answerYes) таймером.
    /// </summary>
    [Collection("Program")]
    public class BankGarantProgramTests
    {
        /// <summary>
        /// Text of every message box the timer dismissed, in the order they appeared. Tests assert
        /// on it or clear it before the step whose boxes matter.
        /// </summary>
        readonly List<string> boxes = new List<string>();
        /// <summary>
        /// Chooses which button the timer presses: true puts OK/Yes buttons first, false puts any
        /// other button first. It starts false in each test because xUnit builds a new instance per
        /// test.
        /// </summary>
        bool answerYes;

        /// <summary>
        /// Runs job inside a freshly started program. regn becomes the bank's ABN_IDENTIFIER, and
        /// extInfo is appended inside the account's extInfo XML after the fixed bank requisites.
        /// The culture, timer and program are restored in finally even when job throws.
        /// </summary>
        void run(string regn, string extInfo, Action<CourierEngine> job)
        {
            // Saved so the finally block can put back the thread culture for later tests in the
            // collection.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU"); // даты полей формы - в русской локали пользователя
            // Recreates courier6.sdf with a filled account, so each run starts with no documents.
            CourierStartTests.NewDatabase();
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=courier6.sdf"))
            {
                c.Open();
                // With no WHERE clause this rewrites every ABONENTS row present at this point. It
                // runs before the customs row is inserted, so that row keeps its own type.
                new System.Data.SqlServerCe.SqlCeCommand("UPDATE ABONENTS SET ABN_TYPE='ФТСКлиент', ABN_NAME='АО Банк', ABN_CODE='044525225', ABN_CARD_ID='7707083893', ABN_IDENTIFIER='" + regn +
                    "', ABN_EXT_INFO='<extInfo><OGRN>1027700132195</OGRN><CorrSchetNum>30101810400000000225</CorrSchetNum><LicenseNum>1481</LicenseNum><LicenseDate>11.08.2015</LicenseDate>" + extInfo + "</extInfo>'", c).ExecuteNonQuery();
                // The customs counterparty's code 10000000 is the value the form's beneficiary
                // field uses and the preview page shows.
                new System.Data.SqlServerCe.SqlCeCommand("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE) VALUES ('ФТС России', '', '10000000', 'ФТС')", c).ExecuteNonQuery();
            }
            // A WinForms timer ticks on the UI thread while modal dialogs pump messages, so it can
            // dismiss boxes that block an engine action.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // ToList snapshots the forms because pressing a button closes the form and changes
                // Application.OpenForms during enumeration. Message boxes are matched by type
                // name.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes.Add(CourierRun.BoxText(f));
                    // Sort key 0 goes to OK/Yes buttons when answerYes is true and to every other
                    // button when it is false. First then takes the wanted kind, and a box with a
                    // single button gets that button pressed either way.
                    var buttons = f.Controls.OfType<Button>().OrderBy(b => (b.DialogResult == DialogResult.OK || b.DialogResult == DialogResult.Yes) == answerYes ? 0 : 1);
                    buttons.First().PerformClick();
                }
            };
            timer.Start();
            try
            {
                // Building the main form creates CourierGUI and CourierEngine, and job reads
                // CourierEngine.Instance while the form is still alive.
                using (CourierNETMainForm form = new CourierNETMainForm())
                    job(CourierEngine.Instance);
            }
            finally
            {
                timer.Stop();
                ProgramFolder.CloseProgram();
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Walks the control tree depth first, listing each parent before its children, so nested
        /// user controls and tool strips can be found.
        /// </summary>
        static IEnumerable<Control> descendants(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(descendants(x))); }

        static void fill(Form form, params string[] tagValues)
        {
            // Maps each XmlTagName to the first data-field control with that tag, so duplicate
            // tags resolve to the first control in getAllDatafieldControls order. An unknown tag
            // throws KeyNotFoundException.
            var f = VisualComponentUtils.getAllDatafieldControls(form).Where(c => !string.IsNullOrEmpty(c.XmlTagName)).GroupBy(c => c.XmlTagName).ToDictionary(g => g.Key, g => g.First());
            // tagValues is read as tag/value pairs. An odd-length array throws
            // IndexOutOfRangeException at its last tag.
            for (int i = 0; i < tagValues.Length; i += 2) f[tagValues[i]].setValue(tagValues[i + 1]);
        }

        // Заполняет гарантию в форме FTSBGForm, открытой действием "Создать" главного окна: сначала со сроком, нарушающим правило марок
        // (кнопка "Проверить"), затем с верным сроком 31.08.2026 (28.05 + 3 мес. + 1 день, с субботы на понедельник), и сохраняет по OK
        static bool goodsEnabled;
        /// <summary>
        /// The Idle handler is attached before performAction because the action shows FTSBGForm
        /// modally and returns only after the form closes, so the filling happens inside that modal
        /// loop. The static goodsEnabled keeps TovarGrid.Enabled as it was right after the first
        /// fill. The result is the action's own return value.
        /// </summary>
        static bool createGuarantee(CourierEngine e)
        {
            Application.Idle += fillForm;
            void fillForm(object s, EventArgs a)
            {
                FTSBGForm form = Application.OpenForms.OfType<FTSBGForm>().FirstOrDefault();
                // Idle also fires before the form exists or is shown, so the handler waits until a
                // visible FTSBGForm is found.
                if (form == null || !form.Visible) return;
                // Unhooked before any clicks, since the message boxes those clicks open run their
                // own loops whose Idle events could re-enter this handler.
                Application.Idle -= fillForm;
                // СрокДейст 29.08.2026 falls two days short of the 31.08.2026 expected from
                // obligation 7 dated 28.05.2026, so the check below fails with the term message
                // the second test asserts.
                fill(form, "НомерГарант", "БГ-17", "Сумма", "150000.00", "ДатаВыдачи", "02.03.2026", "ДатаВступ", "02.03.2026", "СрокДейст", "29.08.2026",
                    "courierTextBox1_СрокОплата", "5", "СведенияБенефициар", "10000000", "ВидОбязат", "080100", "УлицаДомОфис", "ул. Тверская, 1", "НаселПункт", "МОСКВА",
                    "КодСтраны", "643", "КодЯзыка", "RU", "НаимПринципал", "ООО Импортер", "ПолномДок1", "Устав", "Должность1", "Председатель", "ФИО1", "Иванов И.И.");
                // Read after ВидОбязат 080100 has been set by the fill above.
                goodsEnabled = form.TovarGrid.Enabled;
                var marka = descendants(form).OfType<CourierPluginBank.uc.ucBankGarantMarka>().First();
                marka.SrokObyazPicker.setValue("28.05.2026");
                marka.NomObyazEdit.setValue("7");
                // Presses the toolbar check button. The timer dismisses its failure box, and that
                // box's text lands in boxes.
                descendants(form).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).First(i => i.Text == "Проверить").PerformClick();
                fill(form, "СрокДейст", "31.08.2026");
                // OK saves and closes the form, which lets performAction return.
                descendants(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            }
            // Returns false when creation is refused, as the second test shows once
            // subjectIdentifier is set.
            return e.performAction("CREATEDOC ФТСБГ Гарантия");
        }

        // Импорт гарантии из файла действием главного окна: окно выбора файла Mono, форма импорта - OK
        static CourierDocument importGuarantee(CourierEngine e, string file)
        {
            // Uses the same Idle pattern as createGuarantee. DocumentJobsTests.openFile answers
            // the file dialog with file, then the handler presses OK on DefaultImportDocForm and
            // unhooks.
            Application.Idle += answer;
            void answer(object s, EventArgs a)
            {
                // The last visible open form is treated as the dialog currently shown.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible);
                // When openFile returns true, the handler returns and waits for the next Idle
                // call.
                if (f == null || DocumentJobsTests.openFile(f, file)) return;
                if (f is Courier.NET.standard_plugins.DefaultImportDocForm)
                {
                    Application.Idle -= answer;
                    descendants(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                }
            }
            e.performAction("IMPORT ФТСБГ Гарантия");
            // Ordered by DOC_ID, the last document is the newest one, which is the imported
            // guarantee when the import is the only thing that created a document.
            return AGenericDBRecord.getAll<CourierDocument>("DOC_TYPE_ID>0", "DOC_ID").Last();
        }

        // Область просмотра главного окна: выбранная гарантия ("Документ") - файл tmp/preview.htm по ее шаблону, без внешней программы;
        // "Сведения" - страница с отправителем и получателем, кнопки панели остаются доступны
        [Fact]
        public void SelectedGuaranteeIsPreviewedAndItsInformationShown()
        {
            // A unique temp folder holds the source file. It is removed after run returns.
            string x = Path.Combine(Path.GetTempPath(), "bg" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(x);
            // The preview assertion below expects this generated guarantee to carry number БГ-17.
            File.WriteAllBytes(Path.Combine(x, "bg.xml"), BankGarantTests.garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-31"));
            run("", "", e =>
            {
                CourierDocument g = importGuarantee(e, Path.Combine(x, "bg.xml"));
                var form = (CourierNETMainForm)MelveLin.GUI.GenericArmGUI.mainForm;
                // Selecting DRAFTS fills DocList, where the imported document must appear exactly
                // once for Single to succeed.
                Courier.NET.GUI.CourierGUI.Instance.selectFolder("DRAFTS");
                form.DocList.Handle.ToString(); // выделение в списке Mono ведет при созданном окне
                form.DocList.Items.Cast<ListViewItem>().Single(i => ((CourierDocument)i.Tag).Id == g.Id).Selected = true;
                var buttons = form.previewHeadersPanel.Items.Cast<ToolStripItem>();
                // Cleared so the final Assert.Empty covers only boxes raised by the two preview
                // buttons.
                boxes.Clear();
                buttons.First(b => b.Text == "Документ").PerformClick();
                Assert.Contains("Банковская гарантия № БГ-17", File.ReadAllText(Path.Combine(GenericArmEngine.TempPath, "preview.htm")));
                // The document's XML is not written to TempPath as doc<id>.xml.
                Assert.False(File.Exists(Path.Combine(GenericArmEngine.TempPath, "doc" + g.Id + ".xml")));
                buttons.First(b => b.Text == "Сведения").PerformClick();
                string page = File.ReadAllText(Path.Combine(GenericArmEngine.TempPath, "page.htm"));
                Assert.Contains("<h3>Отправитель</h3>", page);
                Assert.Contains("<h3>Получатель</h3>", page);
                // Each party is shown as its name followed by its type and code in parentheses.
                Assert.Contains("АО Банк (ФТСКлиент 044525225)", page);
                Assert.Contains("ФТС России (ФТС 10000000)", page); // получатель импортированной гарантии - таможня
                Assert.True(form.previewHeadersPanel.Enabled);
                Assert.Empty(boxes);
            });
            Directory.Delete(x, true);
        }

        [Fact]
        public void GuaranteeIsCreatedInItsFormSavedAsXmlAndChecked()
        {
            run("", "", e =>
            {
                // If creation fails, the failure message lists every recorded box.
                Assert.True(createGuarantee(e), string.Join("\n", boxes));
                // The check-button box is found by its schema-failure prefix and must name
                // obligation 7 and both terms.
                Assert.Contains("Срок гарантии 29.08.2026 меньше ожидаемого 31.08.2026, исходя из срока обязательства №7 28.05.2026", boxes.First(b => b.StartsWith("Документ не прошел проверку по схеме")));
                // Exactly one document exists after the form is saved, and its state is CHECKED.
                CourierDocument doc = AGenericDBRecord.getAll<CourierDocument>("DOC_TYPE_ID>0").Single();
                Assert.Equal("CHECKED", doc.state);
                Assert.False(goodsEnabled); // сведения о товарах - только при простом обеспечении и ВидОбязат вне списка (080100 в нем)
                Assert.Equal("Уведомление о выдаче банковской гарантии №БГ-17 от 02.03.2026 на сумму 150000.00", doc.description);
                byte[] xml = doc.getFile();
                // The saved file passes the plugin's own parser with no errors, and its ИдДокум
                // attribute equals the document GUID.
                Assert.Empty(new BankGarantFileParser().checkFile("", xml));
                Assert.Equal(doc.GUID, XmlUtil.loadFromBytes(xml).DocumentElement.GetAttribute("ИдДокум"));
                // с регистрационным номером банку нужна лицензия: без нее создание недоступно
                e.LocalOrganization.subjectIdentifier = "1481";
                // Creation is refused with the registration number set, and the document count
                // stays at one.
                Assert.False(e.performAction("CREATEDOC ФТСБГ Гарантия"));
                Assert.Single(AGenericDBRecord.getAll<CourierDocument>("DOC_TYPE_ID>0"));
            });
        }

        /// <summary>
        /// Writes each name/content pair into a scratch src folder, packs the folder with the arj
        /// command into dir/archive, and deletes src. WaitForExit makes the archive complete before
        /// the caller triggers MAIL.
        /// </summary>
        static void arj(string dir, string archive, params object[] nameContent)
        {
            string src = Path.Combine(dir, "src");
            Directory.CreateDirectory(src);
            // byte[] values are written as they are, and any other value is cast to string and
            // written as UTF-8. A value of another type throws InvalidCastException.
            for (int i = 0; i < nameContent.Length; i += 2) File.WriteAllBytes(Path.Combine(src, (string)nameContent[i]), nameContent[i + 1] as byte[] ?? System.Text.Encoding.UTF8.GetBytes((string)nameContent[i + 1]));
            System.Diagnostics.Process.Start("arj", "a -e " + Path.Combine(dir, archive) + " " + src + "/*.*").WaitForExit();
            Directory.Delete(src, true);
        }

        // Гарантия из формы, готовая к отправке (без подписи: признак NoSignCertFTS); банк с рег. номером 1481, arj Debian;
        // сертификат подписи ФТС зарегистрирован за контрагентом ФТС
        CourierDocument readyToSend(CourierEngine e, System.Security.Cryptography.X509Certificates.X509Certificate2 fts)
        {
            // Creates the guarantee through the form, then sets it to CRYPTED, the state from
            // which the exchange test sees it become SENT.
            Assert.True(createGuarantee(e));
            CourierDocument g = AGenericDBRecord.getAll<CourierDocument>("DOC_TYPE_ID>0", "DOC_ID").Last();
            g.updateDocState("CRYPTED");
            // Registration number 1481 appears in the outgoing archive name
            // ARHBG_1481_<yyyyMMdd>_NNN.arj.
            e.LocalOrganization.subjectIdentifier = "1481";
            e.setSetting("FTS", "ArjExePath", "/usr/bin/arj");
            e.checkCertChain = false; // у тестового сертификата ФТС нет доверенной цепочки
            registerFtsCert(fts);
            // From here on the timer answers Yes/OK to every question raised during the exchange.
            answerYes = true;
            return g;
        }

        // сертификат ФТС (подпись решений, шифрование при подготовке к отправке) - за пользователем контрагента ФТС
        internal static void registerFtsCert(System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            // INSERT…SELECT adds one user for each abonent of type ФТС. run inserts one such
            // abonent.
            DBHelper.execute("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) SELECT 'fts', 'ФТС', '', '', '', ABN_ID, 1 FROM ABONENTS WHERE ABN_TYPE='ФТС'");
            // Attaches the certificate to that user with crypt flag and sign rights set to 1. Its
            // validity dates and raw bytes come from the certificate itself.
            DBHelper.execute("INSERT INTO CERTIFICATES (CERT_USER_ID, CERT_SIGN_STAMP, CERT_CRYPT_FLAG, CERT_SIGN_RIGHTS, CERT_START_DATE, CERT_END_DATE, CERT_FILE) SELECT USER_ID, @param1, 1, 1, @param2, @param3, @param4 FROM USERS WHERE USER_LOGIN='fts'",
                cert.Thumbprint, cert.NotBefore, cert.NotAfter, cert.RawData);
        }

        // Обмен с ФТС (действие "Прием/отправка" главного окна): гарантия уходит в архив Out/ARHBG_<рег.номер>_<дата>_001.arj,
        // входящие архивы In/FTCBG*.arj распаковываются и становятся документами; на решение (отказ) пишется квитанция KVIT,
        // битый архив дает квитанцию с кодом 06 и уходит в In/Error
        [Fact]
        public void ExchangePacksGuaranteeAndTurnsIncomingArchivesIntoDocuments()
        {
            // x is the exchange folder named in the account's FTSExchangeDir. Incoming archives go
            // into its In subfolder.
            string x = Path.Combine(Path.GetTempPath(), "fts" + Guid.NewGuid().ToString("N")), inDir = Path.Combine(x, "In");
            Directory.CreateDirectory(inDir);
            var fts = ExchangeBaseTests.makeCert(x, "fts");
            run("", "<FTSExchangeDir>" + x + "</FTSExchangeDir><NoSignCertFTS>1</NoSignCertFTS>", e =>
            {
                CourierDocument g = readyToSend(e, fts);
                // Name expected for the first archive sent today. The UV and RR receipts below
                // refer to it.
                string arjName = "ARHBG_1481_" + DateTime.Now.ToString("yyyyMMdd") + "_001.arj";
                // A refusal decision (Решение 1) with a reason, pointing at the guarantee by GUID.
                string decision = "<Решение ИдИсхДокум=\"" + g.GUID + "\" Решение=\"1\" Причина=\"Неверная сумма\" ДатаРеш=\"2026-03-05\"/>";
                // A detached CMS signature (second argument true) over the decision's UTF-8 bytes.
                // It is shipped as EDBG_1.sign next to EDBG_1.xml.
                var cms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(System.Text.Encoding.UTF8.GetBytes(decision)), true);
                cms.ComputeSignature(new System.Security.Cryptography.Pkcs.CmsSigner(fts));
                // The first incoming archive carries the signed decision and two archive receipts
                // for arjName.
                arj(inDir, "FTCBG_1.arj", "EDBG_1.xml", decision, "EDBG_1.sign", cms.Encode(),
                    "UV_1.xml", "<KVIT><ARH>" + arjName + "</ARH><REZ_ARH>ПРИНЯТ</REZ_ARH></KVIT>", "RR_1.xml", "<KVIT><ARH>" + arjName + "</ARH><REZ_ARH>0</REZ_ARH></KVIT>");
                // Its name fits the FTCBG*.arj pattern in another letter case but its content is
                // not an archive. The asserts below expect it to end up in In/Error with code 06.
                File.WriteAllText(Path.Combine(inDir, "ftcbg_2.ARJ"), "не архив");
                // The first session sends the guarantee and processes both incoming files.
                e.performAction("MAIL");
                // Created only after the first MAIL, so its positive KV receipt is processed in a
                // later session than the refusal.
                arj(inDir, "FTCBG_3.arj", "KV_1.xml", "<KVIT><ES>" + g.filename + "</ES><REZ_ES>0</REZ_ES><DATE_KVIT>05/03/2026</DATE_KVIT><TIME_KVIT>10:00:00</TIME_KVIT></KVIT>");
                e.performAction("MAIL");
                // Lists the sent archive with arj l and checks the guarantee file name in the
                // listing.
                var list = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("arj", "l " + Path.Combine(x, "Out", arjName)) { UseShellExecute = false, RedirectStandardOutput = true });
                Assert.Contains(g.filename, list.StandardOutput.ReadToEnd());
                Assert.DoesNotContain(boxes, b => b.Contains("неверное число подписей")); // признак карточки "без подписи" (1) действует
                // Reloaded because MAIL changed the database row behind the in-memory object.
                g = AGenericDBRecord.getById<CourierDocument>(g.Id);
                Assert.Equal("SENT", g.state);
                Assert.Equal("EOD_ERROR", g.extState); // отказ таможни не затирается положительной квитанцией KV более позднего архива
                string headers = g.getDocContentXML();
                // Each exchange result is stored in the content XML as an element carrying an
                // empty header attribute.
                foreach (string h in new[] { "ArjName", "Решение", "REZ_ES", "REZ_ARH" }) Assert.Contains("<" + h + " header=\"\">", headers);
                // Keys every other document by Code. ToDictionary throws on a repeated code, so
                // each of the six codes must occur once.
                var docs = AGenericDBRecord.getAll<CourierDocument>("DOC_ID<>" + g.Id).ToDictionary(d => d.Code);
                Assert.Equal(new[] { "КвитанцияНаРешение", "КвитАрхивБГ", "КвитБГ", "ОшибкаАрхива", "Решение", "Уведомление" }, docs.Keys.OrderBy(k => k));
                XmlDocument kvit = XmlUtil.loadFromBytes(docs["КвитанцияНаРешение"].getFile()), err = XmlUtil.loadFromBytes(docs["ОшибкаАрхива"].getFile());
                // The receipt on the decision carries the bank number 1481, the decision file name
                // and result 0.
                Assert.Equal(new[] { "1481", "EDBG_1.xml", "0" }, new[] { "REGN", "ED", "REZ_ED" }.Select(t => kvit.DocumentElement[t].InnerText));
                Assert.Equal(new[] { "ftcbg_2.ARJ", "06" }, new[] { "ARH", "ERRORS_ES/ERR_REC/KOD_ERR" }.Select(t => err.DocumentElement.SelectSingleNode(t).InnerText));
                // The broken file is moved to In/Error, and processed archive entries go to
                // In/Processed.
                Assert.True(File.Exists(Path.Combine(inDir, "Error", "ftcbg_2.ARJ")) && File.Exists(Path.Combine(inDir, "Processed", "EDBG_1.sign")));
            });
            Directory.Delete(x, true);
        }

        // Квитанции на решения ФТС по кодам ошибок: 02 - нет подписи, 99 - нет исходной гарантии, 01 - ошибка схемы;
        // решение по импортированной гарантии (ее ИдДокум из файла) привязывается к ней;
        // архив следующего сеанса того же дня получает следующий номер, файлы каждого архива остаются в своем подкаталоге Out
        [Fact]
        public void DecisionReceiptsCarryErrorCodesAndArchivesOfOneDayAreNumbered()
        {
            string x = Path.Combine(Path.GetTempPath(), "fts" + Guid.NewGuid().ToString("N")), inDir = Path.Combine(x, "In");
            Directory.CreateDirectory(inDir);
            var fts = ExchangeBaseTests.makeCert(x, "fts");
            File.WriteAllBytes(Path.Combine(x, "bg.xml"), BankGarantTests.garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-31"));
            run("", "<FTSExchangeDir>" + x + "</FTSExchangeDir><NoSignCertFTS>1</NoSignCertFTS>", e =>
            {
                // The imported guarantee keeps the ИдДокум from bg.xml, which EDBG_5 refers to.
                CourierDocument imported = importGuarantee(e, Path.Combine(x, "bg.xml"));
                CourierDocument g = readyToSend(e, fts);
                // Both guarantees are CRYPTED, so the first MAIL sends them in archive _001.
                imported.updateDocState("CRYPTED");
                e.performAction("MAIL");
                // Set back to CRYPTED so the second MAIL sends it again in archive _002.
                g.updateDocState("CRYPTED"); // повторная отправка
                // Four decisions: EDBG_2 is unsigned (02), EDBG_3 names an unknown source document
                // (99), EDBG_4 lacks ДатаРеш (01), and EDBG_5 is an unsigned decision on the
                // imported guarantee (02).
                arj(inDir, "FTCBG_3.arj", "EDBG_2.xml", "<Решение ИдИсхДокум=\"" + g.GUID + "\" Решение=\"2\" ДатаРеш=\"2026-03-05\"/>",
                    "EDBG_3.xml", "<Решение ИдИсхДокум=\"нет-такой\" Решение=\"2\" ДатаРеш=\"2026-03-05\"/>", "EDBG_4.xml", "<Решение ИдИсхДокум=\"" + g.GUID + "\" Решение=\"2\"/>",
                    "EDBG_5.xml", "<Решение ИдИсхДокум=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\" Решение=\"2\" ДатаРеш=\"2026-03-05\"/>");
                e.performAction("MAIL");
                string date = DateTime.Now.ToString("yyyyMMdd");
                // Ordinal order puts the date-named folders before the ARHBG archives because
                // digits sort before letters. For example, 20260305_001 comes before
                // ARHBG_1481_20260305_001.arj.
                Assert.Equal(new[] { date + "_001", date + "_002", "ARHBG_1481_" + date + "_001.arj", "ARHBG_1481_" + date + "_002.arj" },
                    Directory.GetFileSystemEntries(Path.Combine(x, "Out")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
                // The resent guarantee sits in the second session's folder.
                Assert.True(File.Exists(Path.Combine(x, "Out", date + "_002", g.filename)));
                // Each receipt file KEDBG_n answers decision EDBG_n. Its error code is read from
                // ERRORS_ED/ERR_REC/KOD_ERR.
                var codes = AGenericDBRecord.getAll<CourierDocument>("DOC_FILENAME LIKE 'KEDBG%'").ToDictionary(d => d.filename,
                    d => XmlUtil.loadFromBytes(d.getFile()).DocumentElement.SelectSingleNode("ERRORS_ED/ERR_REC/KOD_ERR").InnerText);
                Assert.Equal(new[] { "02", "99", "01", "02" }, new[] { "KEDBG_2.xml", "KEDBG_3.xml", "KEDBG_4.xml", "KEDBG_5.xml" }.Select(f => codes[f]));
                // The decision on the imported guarantee is linked to it through relatedDocId.
                Assert.Equal(imported.Id, AGenericDBRecord.getAll<CourierDocument>("DOC_FILENAME='EDBG_5.xml'").Single().relatedDocId);
            });
            Directory.Delete(x, true);
        }
    }
}
