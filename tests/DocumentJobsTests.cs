/*
 * Drives the whole program from xUnit through its main window, with a single Windows Forms timer
 * acting as the user. Every 200 ms the timer picks up each newly visible form and passes it to the
 * replaceable onForm handler. If the handler does not claim the form and it is a MessageBoxForm,
 * the message text is recorded in boxes and the box is confirmed. Each test sets onForm before it
 * starts an engine action, so any modal windows that action opens are answered while the action is
 * still running. The tests then check the results against the documents table, the file store and
 * the recorded messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.util;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Работа с документами из главного окна (как в CourierStartTests: CourierNETMainForm → CourierGUI → CourierEngine
    /// в каталоге программы). Учетная запись - банк (ФТСКлиент) без идентификатора абонента: лицензия для нее не нужна (isLicenseCheckNeeded).
    /// Окна программы обрабатывает таймер: onForm решает, что с окном сделать; сообщения подтверждаются первой кнопкой.
    /// </summary>
    [Collection("Program")]
    public class DocumentJobsTests : IDisposable
    {
        /// <summary>
        /// Texts of the confirmed message boxes, plus "TypeName: message" entries for onForm
        /// handlers that threw; assertions search this list.
        /// </summary>
        readonly List<string> boxes = new List<string>();
        /// <summary>
        /// This timer ticks on the UI thread, so it keeps firing inside the modal loops started by
        /// performAction.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 200 };
        readonly CourierNETMainForm form;
        readonly CourierEngine engine;
        /// <summary>
        /// Returns true when it has dealt with the window itself. The default returns false, so
        /// only message boxes get auto-confirmed.
        /// </summary>
        Func<Form, bool> onForm = f => false;
        /// <summary>
        /// A directory unique to each test instance, removed recursively in Dispose.
        /// </summary>
        readonly string tmp = Path.Combine(Path.GetTempPath(), "docjobs-" + Guid.NewGuid().ToString("N"));

        public DocumentJobsTests()
        {
            Directory.CreateDirectory(tmp);
            CourierStartTests.NewDatabase();
            // No WHERE clause, so every existing abonent row becomes the bank account.
            sql("UPDATE ABONENTS SET ABN_TYPE='ФТСКлиент', ABN_CARD_ID='7707083893'");
            sql("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE) VALUES ('ФТС России', '', '10000000', 'ФТС')"); // получатель гарантий
            // HashSet.Add returns false for a form already handled, so each window is processed
            // once even if it stays open over many ticks.
            var seen = new HashSet<Form>();
            timer.Tick += (s, e) =>
            {
                // ToList evaluates the filter now, so seen is updated for every form before any
                // queued callback runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToList())
                    f.BeginInvoke((Action)(() =>
                    {
                        // An exception from onForm is recorded rather than thrown out of the
                        // message loop; a missing button therefore shows up in boxes.
                        try { if (onForm(f) || f.GetType().Name != "MessageBoxForm") return; }
                        catch (Exception ex) { boxes.Add(f.GetType().Name + ": " + ex.Message); return; }
                        // The message text is not read from a public property but gathered from
                        // every private string field of the form, joined with spaces.
                        string text = string.Join(" ", f.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                            .Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f))); // текст сообщения - в полях MessageBoxForm
                        boxes.Add(text);
                        // Buttons are ordered left to right, so First is the leftmost one, used as
                        // the confirming answer.
                        var buttons = f.Controls.OfType<Button>().OrderBy(b => b.Left);
                        (text.Contains("Запустить Мастер") ? buttons.Last() : buttons.First()).PerformClick(); // Мастер отправки не запускаем
                    }));
            };
            timer.Start();
            form = new CourierNETMainForm();
            engine = CourierEngine.Instance;
        }

        public void Dispose()
        {
            // The timer is stopped first, so no handler runs against windows that CloseProgram is
            // closing.
            timer.Stop();
            ProgramFolder.CloseProgram();
            Directory.Delete(tmp, true);
        }

        /// <summary>
        /// Writes straight to the courier6.sdf file resolved against the working directory,
        /// bypassing the engine; a new connection is opened for each command.
        /// </summary>
        static void sql(string cmd)
        {
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=courier6.sdf"))
            {
                c.Open();
                new System.Data.SqlServerCe.SqlCeCommand(cmd, c).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Ordered by DOC_ID, so Last() is the most recently created document.
        /// </summary>
        List<CourierDocument> docs(string where = "1=1") => CourierDocument.getAll<CourierDocument>(where, "DOC_ID");

        /// <summary>
        /// Depth-first: each control comes before its own children, and the whole subtree is
        /// searched.
        /// </summary>
        static IEnumerable<Control> all(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));

        /// <summary>
        /// Returns true so it can close an &amp;&amp; chain in an onForm lambda. First throws when
        /// no button has this text.
        /// </summary>
        static bool click(Control c, string text)
        {
            all(c).OfType<Button>().First(b => b.Text == text).PerformClick();
            return true;
        }

        bool act(string action, CourierDocument doc) => engine.performAction(action, new List<IGenericArmDocument> { doc });

        // Создание из действия CREATEDOC: форма гарантии с номером num, ОК; неполная форма сохраняется черновиком
        CourierDocument create(string num)
        {
            // The assignment expression yields num, which is non-null here, so the chain goes on
            // to click OK only for the guarantee form.
            onForm = f => f is CourierPluginBank.forms.FTSBGForm && (((CourierPluginBank.forms.FTSBGForm)f).GarantNumEdit.Text = num) != null && click(f, "OK");
            Assert.True(engine.performAction("CREATEDOC ФТСБГ Гарантия"), string.Join("\n", boxes));
            return docs().Last();
        }

        // Импорт из действия IMPORT: файл выбирается в окне выбора файла, форма импорта - ОК, ошибки проверки - "Продолжить"
        CourierDocument import(byte[] content, string name = "bg.xml")
        {
            // The file is created inside tmp, so Dispose removes it.
            string file = Path.Combine(tmp, name);
            File.WriteAllBytes(file, content);
            // The handlers are tried in order: file dialog, import form, then the check-results
            // window, where "Продолжить" accepts errors.
            onForm = f => openFile(f, file) || (f is Courier.NET.standard_plugins.DefaultImportDocForm && click(f, "OK")) || (f is CheckResultForm1 && click(f, "Продолжить"));
            engine.performAction("IMPORT ФТСБГ Гарантия");
            // LastOrDefault because a refused import may add no document, giving null when the
            // table is empty.
            return docs().LastOrDefault();
        }

        /// <summary>
        /// good=false inverts the third argument; test 3 relies on that variant failing the schema
        /// check.
        /// </summary>
        static byte[] garant(bool good = true) => BankGarantTests.garant("urn:cbr-garant:gar3:v0.3..3", "2026-08-31", !good);

        // Mono: окно выбора файла - CommonDialog.DialogForm с полем имени и кнопкой "Open" ("Save")
        internal static bool openFile(Form f, string path)
        {
            // The dialog is recognised only by its type name.
            if (f.GetType().Name != "DialogForm") return false;
            // The editable file-name box is the only combo box with DropDown style.
            all(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            all(f).OfType<Button>().First(b => b.Text.Contains("Open") || b.Text.Contains("Save")).PerformClick();
            return true;
        }

        // 1. Создание: CREATEDOC ФТСБГ Гарантия открывает форму гарантии, частично заполненная сохраняется черновиком
        [Fact]
        public void CreatedDocumentStandsInDraftsAsDraft()
        {
            CourierDocument d = create("БГ-17");
            // Type, code and state are concatenated so that one assertion shows all three on
            // failure.
            Assert.Equal("ФТСБГ Гарантия DRAFT", d.docType + " " + d.Code + " " + d.state);
            // The draft question is a plain message box, answered by the timer's default first
            // button.
            Assert.Contains(boxes, b => b.Contains("Сохранить документ как черновик?"));
        }

        // 2. Импорт через окно выбора файла: гарантия становится документом ФТСБГ Гарантия; пустой файл отвергается сообщением программы
        [Fact]
        public void ImportedGuaranteeBecomesDocumentEmptyFileIsRefused()
        {
            CourierDocument d = import(garant());
            Assert.Equal("ФТСБГ Гарантия CHECKED Банковская гарантия БГ-17", d.docType + " " + d.Code + " " + d.state + " " + d.description);
            Assert.DoesNotContain(boxes, b => b.Contains("Ошибка")); // запись журнала о документе - с датой по умолчанию
            import(new byte[0], "empty.xml");
            Assert.Single(docs());
            Assert.Contains(boxes, b => b.Contains("нулевой длины"));
        }

        // 3. Проверка: ошибки схемы показываются списком, документ остается черновиком; верный черновик становится CHECKED
        [Fact]
        public void CheckListsErrorsOrMakesChecked()
        {
            // bad is imported from the variant that fails the check, so despite "Продолжить" it
            // stays DRAFT.
            CourierDocument bad = import(garant(false)), good = import(garant());
            Assert.Equal("DRAFT", bad.state);
            var errors = new List<string>();
            onForm = f =>
            {
                if (!(f is CheckResultForm1)) return false;
                // Column 3 of the results list holds the error text; every row is collected.
                errors.AddRange(all(f).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text));
                return click(f, "Продолжить");
            };
            // The action reports failure when the check finds errors.
            Assert.False(act("CHECK", bad));
            Assert.NotEmpty(errors);
            Assert.Equal("DRAFT", reload(bad).state);
            // The valid import is already CHECKED; its row is reset to DRAFT so the CHECK action
            // has a draft to promote.
            sql("UPDATE DOCS SET DOC_STATE='DRAFT' WHERE DOC_ID=" + good.Id);
            // Reloaded so that the engine acts on the DRAFT state written by SQL, not on the stale
            // object.
            Assert.True(act("CHECK", reload(good)));
            Assert.Equal("CHECKED", reload(good).state);
            Assert.Contains(boxes, b => b.Contains("Ошибок не обнаружено"));
        }

        // 4. Редактирование: форма открывается с сохраненными полями, изменение записывается в документ и его файл
        [Fact]
        public void EditedDocumentKeepsTheChange()
        {
            CourierDocument d = create("БГ-17");
            string loaded = null;
            // The form's current number is captured before it is overwritten, proving that the
            // form opened with the saved value.
            onForm = f =>
            {
                var bg = f as CourierPluginBank.forms.FTSBGForm;
                if (bg != null) { loaded = bg.GarantNumEdit.Text; bg.GarantNumEdit.Text = "БГ-18"; return click(f, "OK"); }
                return f is CheckResultForm1 && click(f, "Продолжить");
            };
            Assert.True(act("EDIT", d), string.Join("\n", boxes));
            Assert.Equal("БГ-17", loaded);
            Assert.Equal("DRAFTS", engine.getGUI().currentFolder.name); // после правки - папка документа (GoToFolder действия EDIT)
            Assert.DoesNotContain(boxes, b => b.Contains("Не найдено описание папки"));
            d = reload(d);
            Assert.Contains("№БГ-18", d.description);
            // The change must reach the stored file content, not only the description column.
            Assert.Contains("НомерГарант=\"БГ-18\"", System.Text.Encoding.UTF8.GetString(d.getDocContent()));
        }

        // Меню вложений главного окна: вложение выбранного документа открывается как текст, сохраняется в файл и удаляется
        [Fact]
        public void AttachmentIsOpenedSavedAndDeletedFromItsMenu()
        {
            CourierDocument d = create("БГ-17");
            d.attachFile("опись.csv", System.Text.Encoding.UTF8.GetBytes("1;2"), CourierAttachment.DEFAULT_ATT_TYPE, true);
            // Selecting the folder with the document's id makes the main window list that
            // document's attachments.
            engine.getGUI().selectGUIFolder("DRAFTS", d.Id);
            form.attachmentsList.Items[0].Selected = true;
            // Mouse move and then mouse up are sent through the protected ToolStrip handlers, 5
            // pixels inside the item's bounds.
            Action<string> item = title => // щелчок мышью по пункту меню (Mono поднимает ItemClicked из OnMouseUp над пунктом)
            {
                form.attachmentsMenu.Show(form.attachmentsList, 0, 0);
                System.Drawing.Rectangle r = form.attachmentsMenu.Items.Cast<ToolStripItem>().First(i => i.Text == title).Bounds;
                foreach (string m in new[] { "OnMouseMove", "OnMouseUp" })
                    typeof(ToolStrip).GetMethod(m, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(form.attachmentsMenu, new object[] { new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + 5, 0) });
            };
            // The text copy goes to TempPath with a .txt name. It is deleted first so that a
            // leftover file from an earlier run cannot satisfy the assertion.
            string text = Path.Combine(GenericArmEngine.TempPath, "опись.txt"), saved = Path.Combine(tmp, "копия.csv");
            File.Delete(text);
            item("Открыть как текст");
            Assert.Equal("1;2", File.ReadAllText(text));
            // openFile also covers save dialogs, because it clicks "Open" or "Save".
            onForm = f => openFile(f, saved);
            item("Сохранить как...");
            Assert.Equal("1;2", File.ReadAllText(saved));
            item("Удалить вложение");
            Assert.Empty(reload(d).getAttachments());
            // Deleting must also clear the window's list, not only the database.
            Assert.Equal(0, form.attachmentsList.Items.Count);
        }

        // 5. Подпись сертификатом из хранилища (certmgr): SIGNED; проверка подписей - верна, после изменения содержимого - ошибка
        [Fact]
        public void SignedDocumentSignatureIsValidUntilContentChanges()
        {
            // The certificate is placed in the store; the finally block removes it by subject even
            // if an assertion fails.
            X509Certificate2 cert = ExchangeBaseTests.storeCert(tmp, "signer");
            try
            {
                // The rights value 7 matches the SignRights that the card test below expects after
                // all three rights are set.
                engine.LocalOrganization.appendNewCert(new X509Certificate2(cert.RawData), true, 7);
                CourierDocument d = import(garant());
                Assert.True(act("SIGN", d), string.Join("\n", boxes));
                Assert.Equal("SIGNED", reload(d).state);
                // Thumbprints are compared ignoring case.
                Assert.Equal(cert.Thumbprint, d.getSignatures().Single().CertThumbprint, StringComparer.OrdinalIgnoreCase);
                string r = checkSignatures(d);
                Assert.True(r.StartsWith("Подпись верна"), r);
                Assert.False(act("EDIT", d)); // подписанный не редактируется
                // The stored file is overwritten directly with different bytes, so the existing
                // signature no longer matches the content.
                engine.Filestore.writeFile(d.Id, d.filename, garant(false));
                Assert.StartsWith("Ошибка", checkSignatures(d));
                // 6. Подготовка к отправке: гарантия уходит в ФТС без шифрования (ExchangeFTSBGDocPlugin) - CRYPTED;
                // программа требует действующий сертификат шифрования получателя (ФТС)
                BankGarantProgramTests.registerFtsCert(cert);
                // This runs after registerFtsCert, which supplies the certificate that the
                // exchange step requires for the recipient.
                Assert.True(act("CRYPT", d), string.Join("\n", boxes));
                Assert.Equal("CRYPTED", reload(d).state);
            }
            finally { ExchangeBaseTests.unstore("CN=signer"); }
        }

        // Вход в банк без ИНН открывает его карточку; полномочия сертификата задаются в ней правой клавишей мыши - им и подписывают
        [Fact]
        public void CardOpenedOnSwitchSetsCertificateRightsForSigning()
        {
            X509Certificate2 cert = ExchangeBaseTests.storeCert(tmp, "card");
            try
            {
                sql("UPDATE ABONENTS SET ABN_CARD_ID='', ABN_CODE='044525225', ABN_EXT_INFO='<extInfo><OGRN>1027700132195</OGRN><OKPO>00032537</OKPO>" + // карточка банка заполнена
                    "<CorrSchetNum>30101810400000000225</CorrSchetNum><Address><OKATO>45293</OKATO><NasPunkt>МОСКВА</NasPunkt><StreetAddr>УЛ. ВАВИЛОВА, 19</StreetAddr>" +
                    "<Index>117997</Index></Address><LicenseNum>1481</LicenseNum><LicenseDate>11.08.2015</LicenseDate><FTSExchangeDir>/srv/fts</FTSExchangeDir></extInfo>'");
                onForm = f =>
                {
                    var card = f as EditAbonentForm;
                    if (card == null) return false;
                    card.AbnCardTextEdit.Text = "7707083893";
                    // The certificate is added to the card; the rights are then set one at a time
                    // through its context menu.
                    card.addCertificate(new X509Certificate2(cert.RawData), false, 0, true);
                    foreach (string right in new[] { "Руководитель", "Главный бухгалтер", "Ответственный исполнитель" })
                    {
                        // For each right, the first certificate is selected, the menu is shown,
                        // the item is clicked and the menu is closed again.
                        card.certListView.Items[0].Selected = true;
                        ContextMenuStrip menu = card.certListView.ContextMenuStrip;
                        menu.Show(card.certListView, System.Drawing.Point.Empty);
                        menu.Items.Cast<ToolStripItem>().First(i => i.Text == right).PerformClick();
                        menu.Close();
                    }
                    return click(card, "OK");
                };
                string login = engine.User.login;
                // The switch goes to the same login and organisation, yet it opens the card
                // because the card id was cleared.
                Assert.True(engine.switchUserAccount(ref login, engine.LocalOrganization.Id));
                Assert.Equal("7707083893", engine.LocalOrganization.CardId);
                // After the three rights are set, SignRights reads 7, and this is the only
                // certificate usable for signing.
                Assert.Equal(7, engine.LocalOrganization.getCertificatesForSigning().Single().SignRights);
                CourierDocument d = import(garant());
                // DRAFTS is selected so that the document list shows the draft that signing should
                // remove.
                CourierGUI.Instance.selectFolder("DRAFTS");
                Assert.True(act("SIGN", d), string.Join("\n", boxes));
                Assert.Empty(form.getDocList().Items); // список черновиков обновлен: подписанный из него ушел
                // No message text may mention DOCMAIN.
                Assert.DoesNotContain(boxes, b => b.Contains("DOCMAIN"));
            }
            finally { ExchangeBaseTests.unstore("CN=card"); }
        }

        // 7. Экспорт (Сохранить как - окно сохранения файла) и просмотр через XSLT гарантии в HTML
        [Fact]
        public void ExportedFileEqualsDocumentAndViewIsHtml()
        {
            CourierDocument d = import(garant());
            string file = Path.Combine(tmp, "out.xml");
            // An inline form of openFile that answers only save dialogs, with the "Save" button.
            onForm = f => f.GetType().Name == "DialogForm" && (all(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file) != null && click(f, "Save");
            Assert.True(act("SAVEAS", d));
            // The exported file must be byte-for-byte the source that was imported.
            Assert.Equal(garant(), File.ReadAllBytes(file));
            Assert.True(act("VIEW", d));
            // VIEW writes doc{Id}.htm into TempPath; for Id 3 that is doc3.htm.
            string html = File.ReadAllText(Path.Combine(GenericArmEngine.TempPath, "doc" + d.Id + ".htm"));
            Assert.Contains("<html", html);
            Assert.Contains("БГ-17", html);
        }

        // 8. Лицензия: зарегистрированному банку (с идентификатором абонента) создание и импорт без лицензии недоступны,
        // сервер лицензий (заглушка) отказывает; Помощь - LICENSE сообщает об отсутствии лицензии.
        // Страхователю вне корпоративного режима лицензия не нужна, банку без идентификатора - тоже (задания 1-7)
        [Fact]
        public void LicenceGateRefusesRegisteredBank()
        {
            // The bank has no subject identifier, so the check passes.
            Assert.True(engine.checkCurrentLicense());
            // Changing only the in-memory identifier is enough to make the check fail.
            engine.LocalOrganization.subjectIdentifier = "2AE-7707083893";
            Assert.False(engine.checkCurrentLicense());
            Assert.False(engine.performAction("CREATEDOC ФТСБГ Гарантия"));
            Assert.False(engine.performAction("IMPORT ФТСБГ Гарантия"));
            // Both refused actions leave the table empty.
            Assert.Empty(docs());
            engine.performAction("HELP LICENSE");
            Assert.Contains(boxes, b => b.Contains("Лицензии не обнаружено"));
            // The special insurer abonent carries a subject identifier and still needs no licence
            // check.
            var strah = CourierAbonent.createSpecialAbonent(new CourierAbonent(engine.getDBConnection()) { type = "Страхователь", code = "087-001-000001", subjectIdentifier = "SUBJ-1" });
            Assert.False(strah.isLicenseCheckNeeded());

            // Binding to port 0 lets the system pick a free port; the listener is stopped to
            // release it for the stub server.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            using (var server = new StubServers.LicenseServer())
            {
                server.Start(port);
                // The engine's licence requests are pointed at the stub on that port.
                engine.setSetting("OnlineService", "LicenseServerURL", "http://127.0.0.1:" + port + "/licenses/");
                // переход в зарегистрированную учетную запись НП: программа запрашивает ее лицензии - с ИНН, типом и кодом; заглушка отказывает
                DBHelper.execute("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_IDENTIFIER, ABN_CARD_ID) VALUES ('ООО Лютик', '', '7701000001', 'НП', '2AE-7701000001', '7701000001')");
                // MAX(ABN_ID) is the row inserted just above.
                int np = DBHelper.executeScalar<int>("SELECT MAX(ABN_ID) FROM ABONENTS");
                // User sa is bound to the new abonent, so the web action can switch to it.
                DBHelper.execute("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('sa', 'Администратор', '', '', '', @param1, 1)", np);
                onForm = f => f.GetType().Name == "ContactDataForm" && click(f, "Отмена"); // счет на лицензию не запрашиваем
                // The action string carries the login and the abonent id, e.g.
                // "#cc_switch_user_sa_5" for id 5.
                engine.performWebAction("#cc_switch_user_sa_" + np);
                Assert.Contains(boxes, b => b.Contains("Для учетной записи ИНН 7701000001 (НП 7701000001) лицензий не найдено"));
            }
        }

        // Плагины шагов - по типу документа, для типов без своего плагина - плагины по умолчанию
        [Fact]
        public void PluginsFallBackToDefaultsByDocType()
        {
            CourierPluginsManager pm = engine.PluginsManager;
            // The bank plugin is chosen for ФТСБГ Гарантия, and the Default plugin for a type with
            // no plugin of its own.
            Assert.IsType<CourierPluginBank.plugins.ImportFTSBGDocPlugin>(pm.getImportDocPlugin("ФТСБГ", "Гарантия", ""));
            Assert.IsType<DefaultImportDocPlugin>(pm.getImportDocPlugin("Письмо", "", ""));
            Assert.IsType<CourierPluginBank.plugins.CreateFTSBGDocPlugin>(pm.getCreateDocPlugin("ФТСБГ", "Гарантия", ""));
            Assert.IsType<DefaultCreateDocPlugin>(pm.getCreateDocPlugin("Письмо", "", ""));
            // Check and exchange plugins are looked up from a document, so one in-memory document
            // is used for both types.
            var doc = new CourierDocument(engine.getDBConnection(), engine) { docType = "ФТСБГ", Code = "Гарантия" };
            Assert.IsType<CourierPluginBank.plugins.CheckFTSBGDocPlugin>(pm.getCheckDocPlugin(doc));
            Assert.IsType<CourierPluginBank.plugins.ExchangeFTSBGDocPlugin>(pm.getExchangeDocPlugin(doc));
            doc.docType = "Письмо";
            Assert.IsType<DefaultCheckDocPlugin>(pm.getCheckDocPlugin(doc));
            Assert.IsType<DefaultExchangeDocPlugin>(pm.getExchangeDocPlugin(doc));
        }

        // Транспортный контейнер: сжатый, зашифрованный на получателя и подписанный документ разбирается и расшифровывается
        // ключом получателя; чужой ключ его не расшифровывает
        [Fact]
        public void ContainerRoundTripDecryptsOnlyForRecipient()
        {
            // Two generated certificates: the recipient's and an unrelated one.
            X509Certificate2 rcpt = ExchangeBaseTests.makeCert(tmp, "rcpt"), other = ExchangeBaseTests.makeCert(tmp, "other");
            var uni = new MelveLin.mns.Format534.UniFormDocument { DocFileName = "1.bin", OriginalDocFileName = "bg.xml", DocType = "ФТСБГ", DocContent = garant() };
            System.Security.Cryptography.Pkcs.SignedCms cms;
            // The signature is made over the uncompressed content, before compression and
            // encryption.
            uni.appendSignature(CryptUtils.sign(garant(), rcpt, out cms, true), "");
            uni.compress();
            uni.encrypt(new X509Certificate2Collection(rcpt));
            var c = new MelveLin.transport.UniFormatContainer(new MelveLin.mns.Format534.UniFormatAbonent("2AE-1", ""), new MelveLin.mns.Format534.UniFormatAbonent("2AE-2", ""), "EX-1", "", "");
            c.addDocument(uni);
            // The container is built with the recipient certificate after the document is added.
            byte[] zip = c.createContainer(rcpt);

            // Parsed back from the bytes alone under a file name, as a receiver would.
            var got = new MelveLin.transport.UniFormatContainer("c.zip", zip);
            Assert.Equal("EX-1 2AE-1", got.ExchangeId + " " + got.Sender.subjectIdentifier);
            MelveLin.mns.Format534.UniFormDocument doc = got.Docs.Single();
            // The wrong key is tried first; it must throw.
            Assert.ThrowsAny<Exception>(() => doc.decrypt(new X509Certificate2Collection(other)));
            doc.decrypt(new X509Certificate2Collection(rcpt));
            // Decrypt and then decompress reverse the compress-then-encrypt order used above.
            doc.decompress();
            Assert.Equal(garant(), doc.DocContent);
            // The detached signature is checked against the restored content.
            CryptUtils.checkDetachedSignStream(new MemoryStream(doc.DocContent), doc.SignList.Single().SignData);
        }

        // Проверка ЭП из главного окна: документ выбран в папке, действие CHECK_SIGNATURES показывает результат по подписи
        string checkSignatures(CourierDocument d)
        {
            // Stays null if the signatures window never opens.
            string result = null;
            onForm = f =>
            {
                if (!(f is CheckSignaturesForm)) return false;
                // Column 2 of the first row holds the result text for the document's signature.
                result = all(f).OfType<ListView>().Single().Items[0].SubItems[2].Text;
                // The form is closed here because returning true keeps the timer from answering
                // it.
                f.Close();
                return true;
            };
            // The document is looked up in SIGNED, so the caller must pass a signed document.
            engine.getGUI().selectGUIFolder("SIGNED", d.Id);
            engine.performAction("CHECK_SIGNATURES");
            return result;
        }

        /// <summary>
        /// Reads a fresh copy by id from the database; Single throws if the row is gone.
        /// </summary>
        CourierDocument reload(CourierDocument d) => CourierDocument.getAll<CourierDocument>("DOC_ID=@param1", null, d.Id).Single();
    }
}
