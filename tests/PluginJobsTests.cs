/*
 * Tests run the standard plugin actions through the real main window on a fresh database.
 * MainWindow is an xUnit class fixture shared by every test in PluginJobsTests. Its constructor
 * rebuilds the database, starts a timer that records and dismisses message boxes, builds the main
 * form and adds a document type. Tests call engine actions by code and then check the recorded box
 * texts, pages written to tmp/page.htm, list rows or the forms that opened. Dialogs runs scripted
 * steps on modal windows from Application.Idle while the action blocks, and the test class
 * constructor clears Boxes so each test sees only its own messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
    /// <summary>Главное окно программы (CourierNETMainForm → CourierGUI → CourierEngine) на новой БД, одно на все задания;
    /// окна сообщений подтверждаются первой кнопкой, их тексты собираются.</summary>
    public class MainWindow : IDisposable
    {
        public readonly CourierNETMainForm Form;
        public readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread's message loop, so it keeps firing inside the
        /// modal loops that message boxes run, every 300 ms.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 300 };

        public MainWindow()
        {
            // The database is rebuilt before the timer and the form exist, so the form loads from
            // the new data.
            CourierStartTests.NewDatabase();
            timer.Tick += (s, e) =>
            {
                // The window is matched by type name. ToList takes a snapshot because clicking a
                // button closes the box and changes Application.OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // The text is read before the click, while the box is still open.
                    Boxes.Add(CourierRun.BoxText(f));
                    // The leftmost button is pressed, which accepts the first choice, so
                    // confirmations such as archiving go ahead.
                    f.Controls.OfType<Button>().OrderBy(b => b.Left).First().PerformClick();
                }
            };
            // The timer starts before the form is built, so boxes shown while the form loads are
            // also recorded and closed.
            timer.Start();
            Form = new CourierNETMainForm();
            DBHelper.execute("INSERT INTO DOC_TYPES (DT_TYPE, DT_CODE, DT_VERSION) VALUES ('UT229', '1110009', '5.03')"); // тип документов тестов
        }

        /// <summary>
        /// Each access returns the engine singleton that the main form set up.
        /// </summary>
        public CourierEngine E { get { return CourierEngine.Instance; } }

        /// <summary>Страница, которую действие записало в tmp/page.htm</summary>
        public string Page(string action)
        {
            // The old page is deleted first, so a stale file cannot pass. If the action writes
            // nothing, ReadAllText throws instead of returning old text.
            string page = Path.Combine(Application.StartupPath, "tmp", "page.htm");
            File.Delete(page);
            E.performAction(action);
            // The page is read as code page 1251.
            return File.ReadAllText(page, Encoding.GetEncoding(1251));
        }

        /// <summary>Действие open, в окнах которого пользователь делает шаги: каждый шаг - над последним открытым окном
        /// (кроме главного и окон сообщений), когда оно уже видно и шаг над ним не ждет вложенного окна.</summary>
        public void Dialogs(Action open, params Action<Form>[] steps)
        {
            // next is the index of the step to run and only grows, so each step runs once and in
            // order.
            int next = 0;
            // A step that opens a nested modal dialog starts a nested message loop, which raises
            // Idle again. The busy set stops a second step from running on the window whose step
            // has not returned. For example, clicking Add on the reference window keeps that
            // window busy, and Idle moves on to the edit dialog instead.
            var busy = new HashSet<Form>(); // окно, шаг над которым еще не вернулся (открыл вложенный диалог)
            EventHandler idle = (s, e) =>
            {
                // The last visible form in OpenForms that is neither the main form nor a message
                // box is taken as the window opened most recently.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x != Form && x.GetType().Name != "MessageBoxForm");
                // Nothing happens when no such window exists, when all steps are done, or when Add
                // returns false because the window is already busy.
                if (f == null || next >= steps.Length || !busy.Add(f)) return;
                // The finally block frees the window even if the step throws, so later steps can
                // still reach it.
                try { steps[next++](f); } finally { busy.Remove(f); }
            };
            Application.Idle += idle;
            // The handler is removed even if open throws, so it cannot run during later tests.
            try { open(); } finally { Application.Idle -= idle; }
            // The check fails if a window never appeared and some steps were left unrun.
            Assert.Equal(steps.Length, next);
        }

        public static void Click(Control parent, string text)
        {
            // The search covers the direct children of parent and their children, two levels down,
            // and needs an exact text match. First throws if no such button exists.
            Control b = parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).First(c => c is Button && c.Text == text);
            ((Button)b).PerformClick();
        }

        public void Dispose()
        {
            // The timer stops before the program closes, so no tick touches forms that are being
            // torn down.
            timer.Stop();
            ProgramFolder.CloseProgram();
        }
    }

    /// <summary>Задания стандартных плагинов 003 из главного окна: действия по кодам config/actions.xml, как их вызывают меню,
    /// панель инструментов, контекстное меню списка и папки-страницы дерева.</summary>
    [Collection("Program")]
    public class PluginJobsTests : IClassFixture<MainWindow>
    {
        readonly MainWindow w;
        /// <summary>
        /// xUnit creates a new instance for each test, so Boxes is cleared per test while the
        /// window itself is shared.
        /// </summary>
        public PluginJobsTests(MainWindow w) { this.w = w; w.Boxes.Clear(); }

        /// <summary>
        /// Inserts a document with sender, recipient and type ids of 1 and the given state. It
        /// returns the largest DOC_ID, which is the new row as long as ids grow.
        /// </summary>
        static int addDoc(string file, DateTime created, string state = "DRAFT")
        {
            DBHelper.execute("INSERT INTO DOCS (DOC_FILENAME, DOC_CREATE_DATE, DOC_SENDER_ABN_ID, DOC_RECIPIENT_ABN_ID, DOC_TYPE_ID, DOC_STATE, DOC_EXT_STATE) VALUES (@param1, @param2, 1, 1, 1, @param3, '')",
                file, created, state);
            return DBHelper.executeScalar<int>("SELECT MAX(DOC_ID) FROM DOCS");
        }

        [Fact]
        public void HelpShowsLicenseStateAndSavesAScreenshotIntoLogs()
        {
            // Screenshots from earlier runs are deleted, so the single-file check below counts
            // only this action's file.
            foreach (string f in Directory.GetFiles(Path.Combine(Application.StartupPath, "logs"), "Error*.png")) File.Delete(f);
            w.E.performAction("HELP LICENSE");
            w.E.performAction("HELP");
            w.E.performAction("HELP SCREENSHOT");
            // The first two boxes must come in order, from the license action and then the help
            // action.
            Assert.Equal(new[] { "Лицензии не обнаружено!", "Локальный файл Справки не обнаружен, ссылка на Online-версию тоже!" }, w.Boxes.Take(2));
            Assert.Contains("Диагностическая информация сохранена", w.Boxes[2]);
            Assert.Single(Directory.GetFiles(Path.Combine(Application.StartupPath, "logs"), "Error*.png"));
            // NEWS must report success and mark the news as viewed in the user settings.
            Assert.True(w.E.performAction("NEWS"));
            Assert.True(CourierNETLib.Properties.Settings.Default.LastNewsViewed);
        }

        [Fact]
        public void PagesAreBuiltFromTheDatabase()
        {
            Assert.Contains("Настройки: ООО Ромашка", w.Page("SETTINGS_PAGE"));
            Assert.Contains("ООО Ромашка", w.Page("ABONENTS_INFO"));
            Assert.Contains("ООО Ромашка", w.Page("DOCS_MAIN"));
            Assert.Contains("#cc_select_folder_DAILY_BLOG", w.Page("SUBFOLDERS JOURNALS"));
            Assert.Contains("#cc_action_REFERENCE NOTES\">Заметки", w.Page("REFERENCES"));
            Assert.Contains("ООО Ромашка", w.Page("WHATSNEW"));
            Assert.Contains("<html", w.Page("ONLINE_SERVICE"));
            // The expected text shows #ABN_CODE_NAME becoming "ИНН" and #ABN_CODE becoming the
            // local organization's code.
            Assert.Equal("ИНН " + w.E.LocalOrganization.code, CourierNETLib.Utils.AbnHtmlPageTweaker.tweakPage("#ABN_CODE_NAME #ABN_CODE", w.E.LocalOrganization));
            int id = addDoc("blog.xml", DateTime.Now, "SENT");
            DBHelper.execute("UPDATE DOCS SET DOC_TRANSFER_DATE=@param1 WHERE DOC_ID=@param2", DateTime.Now, id); // дневник - по дате передачи
            // The blog page links the document's attachment by an anchor that ends with its id.
            Assert.Contains("#cc_view_attachment_0_" + id, w.Page("DAILY_BLOG"));
            Assert.Contains("<html", w.Page("DAILY_JOURNAL"));
        }

        // Проверка ЭП выбранного в списке документа: подпись под его файлом верна, под измененным файлом - нет
        [Fact]
        public void SignaturesOfTheSelectedDocumentAreChecked()
        {
            // makeCert needs a folder. A unique temporary folder is used and deleted right after,
            // while the certificate object stays in memory.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "signer" + Guid.NewGuid().ToString("N"))).FullName;
            var cert = ExchangeBaseTests.makeCert(dir, "signer");
            Directory.Delete(dir, true);
            byte[] content = Encoding.UTF8.GetBytes("<Файл/>");
            int good = addDoc("signed.xml", DateTime.Now.AddDays(1)), bad = addDoc("changed.xml", DateTime.Now.AddDays(1));
            foreach (int id in new[] { good, bad })
            {
                // The true flag makes a detached signature over content, so it is checked against
                // whatever file is stored for the document.
                var cms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(content), true);
                cms.ComputeSignature(new System.Security.Cryptography.Pkcs.CmsSigner(cert));
                DBHelper.execute("INSERT INTO DOC_SIGNATURES (DS_DOC_ID, DS_CERT_THUMB, DS_FIO, DS_FILE) VALUES (@param1, @param2, 'Подписант', @param3)", id, cert.Thumbprint, cms.Encode());
                // The good document stores the signed bytes. The bad one stores different bytes,
                // so its signature cannot match.
                w.E.getFileStore().writeFile(id, id == good ? "signed.xml" : "changed.xml", id == good ? content : Encoding.UTF8.GetBytes("<Файл a='1'/>"));
            }
            w.E.checkCertChain = false; // сертификат самоподписанный
            CourierGUI.Instance.selectFolder("DRAFTS");
            w.Form.DocList.Handle.ToString(); // выделение в списке Mono ведет при созданном окне
            var results = new List<string>();
            foreach (int id in new[] { good, bad })
            {
                // Exactly one row is selected, the one whose document id matches, because the
                // action checks the selected document.
                foreach (ListViewItem i in w.Form.DocList.Items) i.Selected = ((IGenericArmDocument)i.Tag).Id == id;
                // The single step reads the first row of the results list as text joined by "|"
                // and closes the window so the action returns.
                w.Dialogs(() => w.E.performAction("CHECK_SIGNATURES"), f => { results.Add(string.Join("|", f.Controls.OfType<ListView>().Single().Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text))); f.Close(); });
            }
            w.E.checkCertChain = true;
            // The row holds signer, thumbprint and a verdict that names the certificate's expiry
            // date.
            Assert.Equal("Подписант|" + cert.Thumbprint + "|Подпись верна, сертификат до " + cert.NotAfter.ToShortDateString(), results[0]);
            Assert.StartsWith("Подписант|" + cert.Thumbprint + "|Ошибка: ", results[1]);
        }

        // Архивирование: после подтверждения в архив уходят документы старше заданного числа дней, еще не архивные
        [Fact]
        public void AutoArchiveMovesDocumentsOlderThanTheGivenDays()
        {
            // -400 days is past the 365-day limit, -364 is within it, and the -500-day document is
            // already archived.
            addDoc("old.xml", DateTime.Now.AddDays(-400));
            addDoc("recent.xml", DateTime.Now.AddDays(-364));
            DBHelper.execute("UPDATE DOCS SET DOC_ARCHIVED=1 WHERE DOC_ID=@param1", addDoc("archived.xml", DateTime.Now.AddDays(-500)));
            Assert.True(w.E.performAction("AUTO_ARCHIVE 365"));
            Assert.Contains("Пометить как архивные все документы старше 365 дней?", w.Boxes[0]);
            // Only old.xml moves: recent.xml is too new and archived.xml was already archived.
            Assert.Contains("Перенесено в архив 1 документ", w.Boxes[1]);
            // The filter keeps only this test's files, because the shared database holds documents
            // from other tests.
            Assert.Equal("archived.xml,old.xml", string.Join(",", FolderDocs.read(GenericArmEngine.Folders.getFolder("ARCHIVE").sqlQuery).Select(d => d.filename)
                .Where(f => f.StartsWith("old") || f.StartsWith("recent") || f.StartsWith("archived")).OrderBy(f => f)));
        }

        // История организации: изменения документа двумя пользователями, чужие - выделены
        [Fact]
        public void OrgHistoryShowsChangesOfBothUsersWithOthersHighlighted()
        {
            int doc = addDoc("shared.xml", DateTime.Now);
            // A second user is added with role 1 and the same organization as the current user.
            DBHelper.execute("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('ivanov', 'Иванов', '', '', '', 1, 1)");
            int other = DBHelper.executeScalar<int>("SELECT MAX(USER_ID) FROM USERS");
            // The current user's entry is two minutes old and the other user's is one minute old,
            // which sets the expected order of rows.
            foreach (var h in new[] { Tuple.Create(w.E.User.Id, "Документ создан", -2), Tuple.Create(other, "Документ изменен", -1) })
                DBHelper.execute("INSERT INTO DOC_HISTORY (DH_DOC_ID, DH_DATE, DH_TYPE, DH_COMMENT, DH_ALERT_LEVEL, DH_USER_ID) VALUES (@param1, @param2, 'INFO', @param3, 'INFO', @param4)",
                    doc, DateTime.Now.AddMinutes(h.Item3), h.Item2, h.Item1);
            w.E.performAction("COMMON_HISTORY");
            // The history window is found among the open forms and disposed at the end of the
            // block.
            using (MultiUserHistoryForm f = Application.OpenForms.OfType<MultiUserHistoryForm>().Single())
            {
                // The first two rows are expected newest first. Skip drops the first subitem
                // column before the texts are joined.
                var rows = ((ListView)f.Controls.Find("historyList", true)[0]).Items.Cast<ListViewItem>().Take(2).ToList();
                Assert.Equal(new[] { "Иванов|Документ изменен|shared.xml", "Администратор|Документ создан|shared.xml" },
                    rows.Select(r => string.Join("|", r.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(c => c.Text))));
                // Only the other user's change is highlighted in yellow.
                Assert.Equal(System.Drawing.Color.Yellow, rows[0].BackColor);
                Assert.NotEqual(System.Drawing.Color.Yellow, rows[1].BackColor);
            }
        }

        // Утилиты и настройки выбирают свои папки
        [Fact]
        public void UtilsAndSettingsActionsSelectTheirFolders()
        {
            w.E.performAction("UTILS");
            Assert.Equal("UTILS", CourierGUI.Instance.currentFolder.name);
            // No box appeared, so building the utilities page raised no error message.
            Assert.Empty(w.Boxes); // страница утилит построена
            w.E.performAction("SETTINGS");
            Assert.Equal("SETTINGS", CourierGUI.Instance.currentFolder.name);
        }

        // Справочник: запись добавляется, изменяется и удаляется в окне справочника
        [Fact]
        public void ReferenceEntryIsAddedEditedAndDeleted()
        {
            var seen = new List<string>();
            Func<Form, ListView> list = f => f.Controls.OfType<ListView>().Single();
            // The key box is filled only when empty: on Add it gets k1, and on Edit it keeps the
            // existing key. Only the text changes.
            Action<Form, string> enter = (dlg, text) => { var boxes = dlg.Controls.OfType<TextBox>().ToList(); if (boxes[0].Text == "") boxes[0].Text = "k1"; boxes[1].Text = text; MainWindow.Click(dlg, "OK"); };
            // Steps alternate between the reference window and the edit dialog that each button
            // click opens. The delete confirmation is accepted by the timer.
            w.Dialogs(() => w.E.performAction("REFERENCE NOTES"),
                f => { seen.Add(f.Text); MainWindow.Click(f, "Добавить"); },
                dlg => enter(dlg, "текст"),
                f => { seen.Add(string.Join(",", list(f).Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text))); list(f).Items[0].Selected = true; MainWindow.Click(f, "Изменить"); },
                dlg => enter(dlg, "новый текст"),
                f => { seen.Add(list(f).Items[0].SubItems[1].Text); list(f).Items[0].Selected = true; MainWindow.Click(f, "Удалить"); },
                f => { seen.Add(list(f).Items.Count.ToString()); f.Close(); });
            Assert.Equal(new[] { "Заметки", "k1=текст", "новый текст", "0" }, seen);
            Assert.Contains("Удалить запись k1?", w.Boxes.Single());
        }

        // Отчеты: выбранный в списке отчет открывает свою форму
        [Fact]
        public void ReportChosenFromTheListOpensItsForm()
        {
            string opened = null;
            var first = GenericReportPlugin.getReports()[0];
            // The list may sit one level inside a container. Setting DialogResult closes the modal
            // chooser, and the report form then opens as the next window.
            w.Dialogs(() => w.E.performAction("REPORTS"),
                f => { var l = f.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<ListView>().First(); l.Items[0].Selected = true; f.DialogResult = DialogResult.OK; },
                f => { opened = f.GetType().FullName; f.Close(); });
            // The opened form's type full name must match the form named by the first report.
            Assert.Equal(first.Form, opened);
        }

        // Правила столбцов: статус - с учетом доп. статуса, неизвестный - как есть; значок связи - только при связи с другим документом
        [Fact]
        public void ColumnFormattingRules()
        {
            Func<string, AbstractColumnPlugin> p = name => (AbstractColumnPlugin)w.E.pluginsManager.getColumnFormatterPlugin(name);
            var doc = new CourierDocument { state = "SENT", extState = "UNREAD" };
            Assert.Equal(new[] { "Отправлен", "Не прочитан" }, new[] { "VerboseDocStatePlugin", "VerboseExtDocStatePlugin" }.Select(n => p(n).formatLine(null, doc)));
            doc.state = doc.extState = "NEW_STATE";
            Assert.Equal(new[] { "NEW_STATE", "NEW_STATE" }, new[] { "VerboseDocStatePlugin", "VerboseExtDocStatePlugin" }.Select(n => p(n).formatLine(null, doc)));
            // No related id and the document's own id both give no icon. Only a different
            // document's id gives link.png.
            Assert.Equal(new[] { "", "", "link.png" }, new int?[] { null, doc.Id, doc.Id + 5 }.Select(r => { doc.relatedDocId = r; return p("LinkColumnFormatPlugin").getIconName(null, doc); }));
        }

        // Столбцы списка архива и папки дерева по режимам
        [Fact]
        public void ArchiveListColumnsAndModeFoldersOfTheTree()
        {
            // A fixed time makes the Created column text predictable.
            int doc = addDoc("in.xml", new DateTime(2024, 3, 5, 14, 30, 0), "RECEIVED");
            // The related id is doc - 1, a different document, so the link icon applies. The first
            // four headers carry no text.
            DBHelper.execute("UPDATE DOCS SET DOC_ARCHIVED=1, DOC_INCOMING=1, DOC_HAS_ATTACHMENT=1, DOC_EXT_STATE='UNREAD', DOC_REL_DOC_ID=@param1 WHERE DOC_ID=@param2", doc - 1, doc);
            CourierGUI.Instance.selectFolder("ARCHIVE");
            ListViewItem row = w.Form.DocList.Items.Cast<ListViewItem>().Single(i => ((IGenericArmDocument)i.Tag).Id == doc);
            Assert.Equal("||||Статус|Доп. статус|Файл|Создан", string.Join("|", w.Form.DocList.Columns.Cast<ColumnHeader>().Select(h => h.Text))); // группы - только в режиме групп
            Assert.Equal("||||Получен|Не прочитан|in.xml|05.03.2024 14:30", string.Join("|", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text)));
            // In the default mode the tree has neither the developer tools folder nor the
            // organization history folder.
            Assert.Null(FoldersTreeView.findNodeByTag(w.Form.MainTreeView.Nodes, "DEVTOOLS", true));
            Assert.Null(FoldersTreeView.findNodeByTag(w.Form.MainTreeView.Nodes, "ORG_HISTORY", true));
            // Both flags are switched on and the tree is reloaded from its config. The finally
            // block switches them off again so later tests using the shared window see the default
            // modes.
            GenericArmEngine.devMode = CourierEngine.CorporateMode = true;
            try
            {
                CourierGUI.Instance.MainFoldersTree.loadFoldersTree("./config/FoldersTree.xml");
                Assert.NotNull(FoldersTreeView.findNodeByTag(w.Form.MainTreeView.Nodes, "DEVTOOLS", true));
                Assert.NotNull(FoldersTreeView.findNodeByTag(w.Form.MainTreeView.Nodes, "ORG_HISTORY", true));
            }
            finally { GenericArmEngine.devMode = CourierEngine.CorporateMode = false; }
        }
    }
}
