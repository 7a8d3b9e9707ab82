/*
 * End-to-end exchange tests: the real main window and engine run against SoedServer, which serves
 * SMTP, POP3 and the HTTP portal from a temporary mail root. start rewrites settings.xml with the
 * stub's ports and any extra fragments, creates a new database, sets up the only abonent and opens
 * the main form. agency registers a stub agency with its certificate, outgoing prepares a signed
 * and encrypted document for it, and sendAndReceiveAnswers runs one MAIL session and checks the
 * linked answers. A form timer closes message boxes as they appear and records their text in
 * boxes, which some tests then search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using MelveLin.engine;
using MelveLin.util;
using StubServers;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Обмен из главного окна: программа запускается, как в CourierStartTests (главное окно → CourierGUI → CourierEngine
    /// в каталоге Courier.NET.exe), настройки MailServer указывают на заглушку СОЭД; окна сообщений закрываются таймером.
    /// </summary>
    [Collection("Program")]
    public class ExchangeTests : IDisposable
    {
        /// <summary>
        /// A per-instance mail root; xUnit builds a new instance for each test, so tests do not
        /// share mailboxes.
        /// </summary>
        readonly string mail = Path.Combine(Path.GetTempPath(), "soed-" + Guid.NewGuid().ToString("N"));
        readonly string settingsFile = Path.Combine(ProgramFolder.Dir, "config", "settings.xml");
        readonly SoedServer soed;
        readonly List<string> boxes = new List<string>();
        /// <summary>
        /// A Windows Forms timer ticks through the message loop, and the modal loop of an open
        /// message box keeps it ticking.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 300 };
        CourierNETMainForm form;

        public ExchangeTests()
        {
            Directory.CreateDirectory(mail);
            soed = new SoedServer(mail);
            soed.Start(0, 0);
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms before any are closed, because closing a form
                // changes Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes.Add(CourierRun.BoxText(f));
                    f.Close();
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            // The program is closed before the stub is stopped and the mail root is deleted.
            ProgramFolder.CloseProgram(); // и config/AutoMailCheck.xml, что программа переписывает при закрытии
            soed.Dispose();
            Directory.Delete(mail, true);
        }

        /// <summary>Программа на новой БД с учетной записью данного типа и ящиком СОЭД (email; пароль - в ABN_EXT_INFO)</summary>
        CourierEngine start(string type, string code, string email, string extInfo, string identifier = null, params string[] settingsXml)
        {
            XmlDocument s = new XmlDocument();
            s.Load(settingsFile);
            XmlElement ms = (XmlElement)s.SelectSingleNode("/Settings/MailServer");
            ms.SetAttribute("SMTPPort", soed.SmtpPort.ToString());
            ms.SetAttribute("POP3Port", soed.Pop3Port.ToString());
            ((XmlElement)s.SelectSingleNode("/Settings/Cryptography")).SetAttribute("CheckCertChain", "false"); // сертификаты тестов - самоподписанные
            foreach (string x in settingsXml.Where(x => x != ""))
            {
                XmlDocument n = new XmlDocument();
                n.LoadXml(x.Replace("PORTAL", "http://127.0.0.1:" + soed.HttpPort));
                s.DocumentElement.AppendChild(s.ImportNode(n.DocumentElement, true));
            }
            s.Save(settingsFile);
            ProgramFolder.NewDatabase("courier6.sdf");
            using (var c = new System.Data.SqlServerCe.SqlCeConnection("Data Source=courier6.sdf"))
            {
                c.Open();
                // There is no WHERE clause, so every ABONENTS row of the fresh database gets these
                // values.
                var cmd = new System.Data.SqlServerCe.SqlCeCommand("UPDATE ABONENTS SET ABN_CODE=@c, ABN_NAME='ООО Ромашка', ABN_TYPE=@t, ABN_EMAIL=@e, ABN_EXT_INFO=@x, ABN_IDENTIFIER=@i", c);
                // A null identifier is stored as SQL NULL.
                cmd.Parameters.AddWithValue("@i", (object)identifier ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@c", code);
                cmd.Parameters.AddWithValue("@t", type);
                cmd.Parameters.AddWithValue("@e", email);
                cmd.Parameters.AddWithValue("@x", "<extInfo>" + extInfo + "</extInfo>");
                cmd.ExecuteNonQuery();
            }
            // Creating the main form starts the engine, which is then taken from its singleton.
            form = new CourierNETMainForm();
            return CourierEngine.Instance;
        }

        [Fact]
        public void CheckMailCountsNewMailAndReportsRefusedLogin()
        {
            soed.Accounts["np@soed.test"] = "secret";
            Directory.CreateDirectory(Path.Combine(mail, "np@soed.test"));
            // One waiting message, which the check should count but not download.
            File.WriteAllText(Path.Combine(mail, "np@soed.test", "1.eml"), "Subject: x\r\n\r\nhello\r\n");
            CourierEngine e = start("НП", "7707083893", "np@soed.test", "<ПарольСОЭД>secret</ПарольСОЭД>");
            NotifyIcon tray = form.trayIcon;
            Assert.True(e.performAction("MAIL CHECKMAIL"));
            Assert.Equal("Проверьте почтовый ящик!", tray.BalloonTipTitle);
            Assert.Contains("ООО Ромашка(НП):\r\nНеполученная почта: 1 сообщение", tray.BalloonTipText);

            // The stub now expects another password, so the program's stored one is refused.
            soed.Accounts["np@soed.test"] = "other";
            Assert.False(e.performAction("MAIL CHECKMAIL"));
            Assert.Equal("Ошибка проверки почты!", tray.BalloonTipTitle);
            Assert.StartsWith("ООО Ромашка\r\nОшибка авторизации: -ERR inv", tray.BalloonTipText); // текст в трее - до 60 знаков
            // The check leaves the message on the server.
            Assert.Single(soed.Messages("np@soed.test"));
        }

        // Автопроверка почты главного окна (AUTOCHECKMAIL): ящик страхователя при включенном HTTP-портале ПФР считается через портал
        [Fact]
        public void AutoCheckCountsPfrMailboxThroughThePortal()
        {
            soed.Accounts["ins@soed.test"] = "cscp";
            Directory.CreateDirectory(Path.Combine(mail, "ins@soed.test"));
            File.WriteAllText(Path.Combine(mail, "ins@soed.test", "1.eml"), "Subject: x\r\n\r\nhello\r\n");
            CourierEngine e = start("Страхователь", "087-001-000001", "ins@soed.test", "<ПарольCSCP>cscp</ПарольCSCP>", null, "<PFRParams HttpPortal='true' SOEDHTTPPortalURL='PORTAL'/>");
            soed.Dispose(); // POP3 и SMTP недоступны: ответ может дать только портал
            // Restarts the stub with its former HTTP port, so the portal URL written into settings
            // still points at it.
            soed.Start(0, soed.HttpPort);
            Assert.True(e.performAction("AUTOCHECKMAIL"));
            Assert.Equal("Проверьте почтовый ящик!", form.trayIcon.BalloonTipTitle);
            Assert.Contains("ООО Ромашка(Страхователь):\r\nНеполученная почта: 1 сообщение", form.trayIcon.BalloonTipText);
        }
    
        [Fact]
        public void ClosingWritesMailCheckConfigWhichTheWatcherChecks()
        {
            soed.Accounts["np@soed.test"] = "secret";
            soed.Accounts["pfr@soed.test"] = "pfrpwd";
            Directory.CreateDirectory(Path.Combine(mail, "pfr@soed.test"));
            File.WriteAllText(Path.Combine(mail, "pfr@soed.test", "1.eml"), "Subject: x\r\n\r\nhello\r\n");
            start("НП", "7707083893", "np@soed.test", "<ПарольСОЭД>secret</ПарольСОЭД>", null, "<PFRParams HttpPortal='true' SOEDHTTPPortalURL='PORTAL'/>");
            // вторая учетная запись пользователя - страхователь, ящик которого проверяется через портал
            DBHelper.execute("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_EXT_INFO) VALUES ('ООО Лютик', 'pfr@soed.test', '087-001-000001', 'Страхователь', '<extInfo><ПарольCSCP>pfrpwd</ПарольCSCP></extInfo>')");
            // USER_ABN_ID 2 assumes the abonent inserted just above gets id 2.
            DBHelper.execute("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('sa', 'Администратор', '', '', '', 2, 1)");
            form.Show();
            // Closing the form writes AutoMailCheck.xml, read next.
            form.Close();

            string mailCheckFile = Path.Combine(ProgramFolder.Dir, "config", "AutoMailCheck.xml");
            XmlDocument cfg = new XmlDocument();
            cfg.Load(mailCheckFile);
            // The NP account carries the stub's POP3 port. The strahovatel account, checked
            // through the portal, has an empty port.
            Assert.Equal(new[] { "ООО Ромашка (НП)|" + soed.Pop3Port, "ООО Лютик (Страхователь)|" }, cfg.GetElementsByTagName("Account").Cast<XmlElement>().Select(a => a.GetAttribute("Name") + "|" + a.GetAttribute("Port")));
            CourierMailboxWatcher.MailBoxChecker watcher = new CourierMailboxWatcher.MailBoxChecker(mailCheckFile);
            // The watcher works from the file alone and must find the strahovatel's waiting
            // message.
            Assert.True(watcher.checkMailbox());
            Assert.False(watcher.errorWas, watcher.resultMsg);
            Assert.StartsWith("В ящике ООО Лютик (Страхователь):\r\n1 сообщение, размер ", watcher.resultMsg);
        }
    
        /// <summary>Орган (ПФР) - контрагент с ящиком СОЭД и зарегистрированным сертификатом; его ответы подписывает заглушка</summary>
        CourierAbonent agency(string type, string email)
        {
            // орган заглушки - файл <mailRoot>/agencies/<ящик>.pfx без пароля, сделанный openssl, как в README
            X509Certificate2 cert = ExchangeBaseTests.makeCert(Directory.CreateDirectory(Path.Combine(mail, "agencies")).FullName, "agency", null, email, "");
            soed.LoadAgencies();
            // The agency gets code and identifier 087001 and the requested type.
            DBHelper.execute("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_IDENTIFIER) VALUES ('Орган', @param1, '087001', @param2, '087001')", email, type);
            int abn = DBHelper.executeScalar<int>("SELECT MAX(ABN_ID) FROM ABONENTS");
            DBHelper.execute("INSERT INTO USERS (USER_LOGIN, USER_NAME, USER_POSITION, USER_PHONE, USER_EMAIL, USER_ABN_ID, USER_ROLE_ID) VALUES ('agency', 'Орган', '', '', '', @param1, 2)", abn);
            // The certificate is registered as both the encryption key (flag 1) and the signing
            // key of the new user.
            DBHelper.execute("INSERT INTO CERTIFICATES (CERT_USER_ID, CERT_SIGN_STAMP, CERT_CRYPT_FLAG, CERT_SIGN_RIGHTS, CERT_SIGN_FIO, CERT_START_DATE, CERT_END_DATE, CERT_FILE) VALUES (@param1, @param2, 1, 255, 'agency', @param3, @param4, @param5)",
                DBHelper.executeScalar<int>("SELECT MAX(USER_ID) FROM USERS"), cert.Thumbprint, cert.NotBefore, cert.NotAfter, cert.RawData);
            return AGenericDBRecord.getById<CourierAbonent>(abn);
        }

        /// <summary>Подписанный документ организации органу, подготовленный к отправке (зашифрован в контейнер) плагином обмена программы</summary>
        CourierDocument outgoing(CourierEngine e, CourierAbonent rcpt, string type, bool signed = true)
        {
            CourierDocument doc = new CourierDocument(e.getDBConnection(), e);
            // Starts as SIGNED, with the agency as recipient.
            doc.init(type, "ОТЧ", "1.0", "report.xml", "Отчет", e.LocalOrganization.Id, rcpt.Id, "SIGNED");
            doc.insert();
            doc.insertDocContentXML(doc.generateXmlHeaders().OuterXml);
            byte[] content = System.Text.Encoding.UTF8.GetBytes("<Отчет Период='2026'/>");
            // The report body goes to the file store under the document's file name and is what
            // gets signed.
            e.Filestore.writeFile(doc.Id, doc.filename, content);
            SignedCms cms;
            CourierSignature sig = new CourierSignature(e.getDBConnection());
            sig.init(doc.Id, null, null, ExchangeBaseTests.makeCert(mail, "own"), 8, CryptUtils.sign(content, ExchangeBaseTests.makeCert(mail, "own"), out cms, true));
            // With signed false, no signature row is stored. The incoming-mail test expects the
            // agency to answer such a document with a negative protocol.
            if (signed) sig.insert();
            IExchangeDocPlugin edp = e.PluginsManager.getExchangeDocPlugin(doc);
            // Encrypts to the recipient's certificates. The CRYPTED state set next is what marks
            // the document for sending.
            Assert.True(edp.prepareToSend(edp.calcRecipientCerts(false)));
            doc.updateDocState("CRYPTED");
            return doc;
        }

        /// <summary>Обмен из главного окна (MAIL): документ уходит органу и становится SENT, квитанция и протокол приходят связанными с ним;
        /// sent - писем органу (с квитанцией программы на протокол, если у пользователя есть ключ)</summary>
        void sendAndReceiveAnswers(CourierEngine e, CourierDocument doc, string agencyBox, string ownBox, int sent = 1)
        {
            Assert.True(e.performAction("MAIL"));
            Assert.Equal(sent, soed.Messages(agencyBox).Count);
            // Reloads the row to see the state the session wrote.
            doc.getById(doc.Id);
            Assert.Equal("SENT", doc.state);
            Assert.Equal("ACCEPTED", doc.extState); // протокол положительный: документ пришел подписанным и зашифрованным
            // Answers are ordered by DOC_ID, so the receipt is expected to arrive before the
            // protocol.
            List<CourierDocument> answers = CourierDocument.getAll<CourierDocument>("DOC_REL_DOC_ID=@param1 AND DOC_ID<>@param1", "DOC_ID", doc.Id);
            Assert.Equal(new[] { "подтверждениеПолучения", "протокол" }, answers.Select(a => a.Code));
            Assert.All(answers, a => Assert.True(a.isIncoming && a.state.Contains("PROCESSED"), a.state));
            // Everything that came into the account's own box is expected to have been taken
            // during the session.
            Assert.Empty(soed.Messages(ownBox));
        }

        [Fact]
        public void PfrDocumentIsSentAndItsReceiptAndProtocolComeBackLinked()
        {
            soed.Accounts["ins@soed.test"] = "cscp";
            CourierEngine e = start("Страхователь", "087-001-000001", "ins@soed.test", "<ПарольCSCP>cscp</ПарольCSCP>");
            // The УДЦ abonent is added alongside the account before the exchange.
            DBHelper.execute("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_IDENTIFIER) VALUES ('УДЦ', '', 'UDC', 'УДЦ', '2AE')"); // спецоператор ПФР
            // ключ шифрования пользователя - в хранилище: им программа подписывает свои квитанции на ответы органа
            X509Certificate2 own = ExchangeBaseTests.storeCert(mail, "client");
            DBHelper.execute("INSERT INTO CERTIFICATES (CERT_USER_ID, CERT_SIGN_STAMP, CERT_CRYPT_FLAG, CERT_SIGN_RIGHTS, CERT_SIGN_FIO, CERT_START_DATE, CERT_END_DATE, CERT_FILE) " +
                "SELECT USER_ID, @param1, 1, 255, 'client', @param2, @param3, @param4 FROM USERS WHERE USER_LOGIN='sa'", own.Thumbprint, own.NotBefore, own.NotAfter, own.RawData);
            try
            {
                CourierDocument doc = outgoing(e, agency("ПФР", "upfr@soed.test"), "ПФР");
                // квитанция программы на протокол уходит органу в том же сеансе; орган на нее не отвечает:
                // и после следующего сеанса документ принят, ответов - два
                sendAndReceiveAnswers(e, doc, "upfr@soed.test", "ins@soed.test", 2);
                // A second session gets no new answers: the state stays ACCEPTED and there are
                // still two incoming documents.
                Assert.True(e.performAction("MAIL"));
                Assert.Equal("ACCEPTED", AGenericDBRecord.getById<CourierDocument>(doc.Id).extState);
                Assert.Equal(2, CourierDocument.getAll<CourierDocument>("DOC_REL_DOC_ID=@param1 AND DOC_INCOMING=1", "DOC_ID", doc.Id).Count);
            }
            finally { ExchangeBaseTests.unstore("CN=client"); }
        }

        // НП (FNSEGRNExchangeAction), респондент через портал и через CSCP (RosstatHttpPortal-/RosstatCscpExchangeAction), клиент ФСС (FSSExchangeAction);
        // server - транспортный сервер учетной записи (спецоператор контейнера), которого требует ее getMailServer
        [Theory]
        [InlineData("НП", "2AE-7707083893", "ПарольСОЭД", "", "НО", "СОЭД|2AE")]
        [InlineData("Респондент", "CSCP.12345678", "ПарольРосстат", "<RSParams HttpPortal='true' SOEDHTTPPortalURL='PORTAL'/>", "ТОГС", "Сервер CSCP|CSCP")]
        [InlineData("Респондент", "CSCP.12345678", "ПарольРосстат", "", "ТОГС", "Сервер CSCP|CSCP")]
        [InlineData("КлиентФСС", "7701000001", "Пароль", "", "ФСС", "")]
        public void DocumentOfOtherAccountTypesIsSentAndAnswered(string type, string identifier, string pwdTag, string settingsXml, string agencyType, string server)
        {
            soed.Accounts["org@soed.test"] = "pwd";
            CourierEngine e = start(type, identifier, "org@soed.test", "<" + pwdTag + ">pwd</" + pwdTag + ">", identifier, settingsXml);
            if (server != "")
                DBHelper.execute("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_IDENTIFIER) VALUES ('Сервер', 'postserver@soed.test', @param2, @param1, @param2)", server.Split('|'));
            sendAndReceiveAnswers(e, outgoing(e, agency(agencyType, "agency@soed.test"), agencyType), "agency@soed.test", "org@soed.test");
        }
    
        CourierEngine startNP()
        {
            soed.Accounts["org@soed.test"] = "pwd";
            CourierEngine e = start("НП", "2AE-7707083893", "org@soed.test", "<ПарольСОЭД>pwd</ПарольСОЭД>", "2AE-7707083893");
            // Adds the SOED transport server abonent that the NP account needs for its exchange.
            DBHelper.execute("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_IDENTIFIER) VALUES ('Сервер', 'postserver@soed.test', '2AE', 'СОЭД', '2AE')");
            return e;
        }

        // Отправляются только подготовленные (CRYPTED) документы текущей учетной записи; получатель без адреса - ошибка, документ остается в очереди;
        // итог сеанса перечисляет темы отправленных и принятых писем
        [Fact]
        public void OnlyCryptedDocumentsOfTheCurrentAccountAreSent()
        {
            CourierEngine e = startNP();
            CourierAbonent ifns = agency("НО", "ifns@soed.test");
            // Four documents to the same НО; three are then changed so each is one case that must
            // not be sent.
            CourierDocument sent = outgoing(e, ifns, "ФНС"), signedOnly = outgoing(e, ifns, "ФНС"), otherAccount = outgoing(e, ifns, "ФНС");
            signedOnly.updateDocState("SIGNED");
            // Sender 99 belongs to no account of this run.
            DBHelper.execute("UPDATE DOCS SET DOC_SENDER_ABN_ID=99 WHERE DOC_ID=@param1", otherAccount.Id);
            DBHelper.execute("INSERT INTO ABONENTS (ABN_NAME, ABN_EMAIL, ABN_CODE, ABN_TYPE, ABN_IDENTIFIER) VALUES ('Без адреса', '', '0000', 'НО', '0000')");
            CourierDocument noAddress = outgoing(e, ifns, "ФНС");
            // Points the fourth document at the abonent with no email address.
            DBHelper.execute("UPDATE DOCS SET DOC_RECIPIENT_ABN_ID=(SELECT MAX(ABN_ID) FROM ABONENTS) WHERE DOC_ID=@param1", noAddress.Id);

            // The return value is not checked; the outcome is read from the document states, the
            // agency's box and the message boxes.
            e.performAction("MAIL");
            Assert.Equal(new[] { "SENT", "SIGNED", "CRYPTED", "CRYPTED" }, new[] { sent, signedOnly, otherAccount, noAddress }.Select(d => { d.getById(d.Id); return d.state; }));
            Assert.Single(soed.Messages("ifns@soed.test"));
            Assert.Contains(boxes, b => b.Contains("Ошибка отправки report.xml получателю Без адреса <>"));
            Assert.Contains(boxes, b => b.Contains("Получены сообщения:\r\nподтверждениеПолучения\r\nпротокол\r\n\r\nОтправлены сообщения:\r\nФНС: report.xml"));
        }

        // Отказ сервера отправки в авторизации: ошибка обмена программы, документ остается в очереди на отправку
        [Fact]
        public void RefusedSmtpLoginLeavesTheDocumentQueued()
        {
            CourierEngine e = startNP();
            CourierDocument doc = outgoing(e, agency("НО", "ifns@soed.test"), "ФНС");
            // Only the stored password and the stub's now differ, so the login is refused.
            soed.Accounts["org@soed.test"] = "changed";
            Assert.False(e.performAction("MAIL"));
            doc.getById(doc.Id);
            Assert.Equal("CRYPTED", doc.state);
            Assert.Contains(boxes, b => b.StartsWith("Ошибка обмена с сервером Сервер СОЭД 127.0.0.1\r\nОшибка авторизации на сервере отправки: 535"));
            Assert.Empty(soed.Messages("ifns@soed.test"));
        }

        // Обмен, не запустивший плагина (для типа учетной записи его нет; нотариат не обменивается), не оставляет признак идущего обмена
        [Fact]
        public void ExchangeThatRanNoPluginDoesNotBlockTheNextOne()
        {
            // СверкаКлиент has no exchange plugin, so MAIL fails; the flag must still be cleared
            // afterwards.
            CourierEngine e = start("СверкаКлиент", "7707083893", "org@soed.test", "");
            Assert.False(e.performAction("MAIL"));
            Assert.False(Courier.NET.standard_actions.StandardExchangeAction.IsExchangeActive);
            e.LocalOrganization.type = "Нотариат";
            // For Нотариат the plugin returns true without exchanging, and the flag stays cleared.
            Assert.True(new CourierPluginNalogPFR.standard_actions.ExchangeActionPlugin().execute(e, ""));
            Assert.False(Courier.NET.standard_actions.StandardExchangeAction.IsExchangeActive);
        }

        // Входящие: ответ на неподписанный документ - отрицательный протокол (REJECTED); письмо неизвестного отправителя остается на сервере;
        // вложение, которое не является контейнером, - ошибка обработки
        [Fact]
        public void IncomingMailIsLinkedOrRejectedOrLeftOnTheServer()
        {
            CourierEngine e = startNP();
            CourierDocument doc = outgoing(e, agency("НО", "ifns@soed.test"), "ФНС", false);
            Directory.CreateDirectory(Path.Combine(mail, "org@soed.test"));
            // A message from a sender that is not a known abonent; it is expected to stay on the
            // server.
            File.WriteAllText(Path.Combine(mail, "org@soed.test", "0.eml"), "From: <spam@soed.test>\r\nSubject: x\r\n\r\nhello\r\n");
            // A genuine letter from the НО whose attachment is a plain one-byte file, not a
            // container.
            File.WriteAllBytes(Path.Combine(mail, "org@soed.test", "1.eml"),
                CourierPluginNalogPFR.standard_actions.FNSEGRNExchangeAction.createMessage("ifns@soed.test", "org@soed.test", "Письмо", "note.txt", new byte[] { 65 }));

            e.performAction("MAIL");
            doc.getById(doc.Id);
            Assert.Equal("REJECTED", doc.extState);
            Assert.Equal("0.eml", Assert.Single(soed.Messages("org@soed.test")).Name);
            CourierDocument note = CourierDocument.get<CourierDocument>("DOC_FILENAME='note.txt'");
            Assert.Equal("PROCESSING_ERROR", note.state);
            // The failed document is still saved, addressed to the local organization.
            Assert.Equal(e.LocalOrganization.Id, note.receiverAbnId);
        }
    }
}
