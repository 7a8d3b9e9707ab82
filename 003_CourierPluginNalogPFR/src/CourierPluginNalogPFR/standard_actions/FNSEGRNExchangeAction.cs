/*
 * Carries a local abonent's documents over one mail server. An outgoing document goes by SMTP as a
 * single-part message whose whole body is its base64 container. An incoming POP3 message becomes a
 * new document when its From address belongs to a registered abonent and its headers name a file.
 * Host and ports come from the MailServer settings, and the account email and password log in to
 * both protocols. When getPortalUrl gives an address, a mailbox check only asks the HTTP portal
 * for counters. The same settings, with the password hidden, become Account elements of the
 * monitoring file in GENERATEAUTOCHECKXML mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.standard_actions;
using Courier.NET.Utils;
using MelveLin.DB;
using MelveLin.engine;
using MelveLin.GUI;
using MelveLin.network;
using MelveLin.util;

namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Обмен налогоплательщика (НП) с почтовым сервером СОЭД: POP3 (прием, проверка ящика) и SMTP (отправка)
    /// по настройкам MailServer (Host, SMTPPort, POP3Port); логин - email учетной записи, пароль - ее getPassword().
    /// Документ уходит письмом с его транспортным контейнером во вложении; письмо с вложением от известного абонента становится
    /// входящим документом. На этом же обмене - страхователь, респондент и клиент ФСС (подклассы).
    /// Режим GENERATEAUTOCHECKXML пишет config/AutoMailCheck.xml для утилиты мониторинга (CourierMailboxWatcher.MailBoxChecker).
    /// </summary>
    [Plugin]
    public class FNSEGRNExchangeAction : StandardExchangeAction
    {
        /// <summary>
        /// The path is relative, so the file is written under the current directory.
        /// </summary>
        public const string AUTOCHECK_CONFIG = "config/AutoMailCheck.xml";

        protected string mailHost = "";
        protected int smtpPort = 25;
        protected int pop3Port = 110;
        /// <summary>
        /// openExchangeSession sets this and closeExchangeSession clears it. It stays null in
        /// portal-only checks, which is why the close step tests for null.
        /// </summary>
        protected POP3Client pop3 = null;

        protected override string getLocalAbonentType()
        {
            return CourierAbonent.ABN_TYPE_NP;
        }

        public override bool execute(CourierEngine engine, string parameter)
        {
            // Any other parameter, and every subclass whose local type is not NP, takes the plain
            // base path and writes no file.
            if (parameter != "GENERATEAUTOCHECKXML" || getLocalAbonentType() != CourierAbonent.ABN_TYPE_NP)
                return base.execute(engine, parameter);

            // Файл мониторинга пишется заново: ящики НП; остальные плагины дописывают свои (GenerateMailCheckConfigActionPlugin)
            checkMailConfigXml = new XmlDocument();
            // The proxy attributes start empty, with port 3128. An empty ProxyType makes
            // ProxyConfigUtil install no proxy.
            checkMailConfigXml.LoadXml("<AutoMailCheck ProxyType=\"\" ProxyHost=\"\" ProxyPort=\"3128\" ProxyLogin=\"\" ProxyPwd=\"\" />");
            bool res = base.execute(engine, parameter);
            // The file is written after base.execute returns, so it holds whatever Account
            // elements were added to checkMailConfigXml during that run. It replaces the old file
            // whole, saved in windows-1251.
            File.WriteAllBytes(AUTOCHECK_CONFIG, XmlUtil.saveIn1251(checkMailConfigXml));
            return res;
        }

        protected override bool initExchangeEngine()
        {
            mailHost = engine.getSetting("MailServer", "Host", "127.0.0.1");
            // int.Parse throws out of this method on a non-numeric port setting.
            smtpPort = int.Parse(engine.getSetting("MailServer", "SMTPPort", "25"));
            pop3Port = int.Parse(engine.getSetting("MailServer", "POP3Port", "110"));
            ExchangeServerName = "Сервер СОЭД " + mailHost;

            // A portal account gets only Name, Host (set to the portal address), Email and Pwd.
            // The POP3 branch below writes Type, Port, Login and the connection flags.
            if (generateConfigOnly && checkMailConfigXml != null && getPortalUrl() != "")
            {
                // ящик на HTTP-портале СОЭД (MailBoxChecker.checkHttpMailbox)
                XmlElement acc = checkMailConfigXml.CreateElement("Account");
                acc.SetAttribute("Name", currentAccount.Name + " (" + currentAccount.type + ")");
                acc.SetAttribute("Host", getPortalUrl());
                acc.SetAttribute("Email", currentAccount.email);
                // The password enters the file only in hidePassword form.
                acc.SetAttribute("Pwd", hidePassword(currentAccount.getPassword()));
                checkMailConfigXml.DocumentElement.AppendChild(acc);
            }
            else if (generateConfigOnly && checkMailConfigXml != null)
            {
                XmlElement acc = checkMailConfigXml.CreateElement("Account");
                acc.SetAttribute("Type", "POP3");
                acc.SetAttribute("Name", currentAccount.Name + " (" + currentAccount.type + ")");
                acc.SetAttribute("Host", mailHost);
                acc.SetAttribute("Port", pop3Port.ToString());
                acc.SetAttribute("Login", currentAccount.email);
                acc.SetAttribute("Pwd", hidePassword(currentAccount.getPassword()));
                // The timeout and the two TLS flags are fixed to match the plain connection and
                // the 15000 timeouts used by openExchangeSession.
                acc.SetAttribute("Timeout", "15000");
                acc.SetAttribute("useSSL", "false");
                acc.SetAttribute("useSTARTTLS", "false");
                acc.SetAttribute("IsGP3", GP3MigratorHelper.isNewGP3Account(currentAccount.email) ? "true" : "false");
                checkMailConfigXml.DocumentElement.AppendChild(acc);
            }
            return true;
        }

        /// <summary>Адрес HTTP-портала СОЭД, через который проверяется ящик ("" - ящик проверяется по POP3)</summary>
        protected virtual string getPortalUrl()
        {
            return "";
        }

        /// <summary>Пароль в файле мониторинга: "`" + base64 байтов cp1251, сложенных по XOR с ключом 0x48, 0x49... (обратное MailBoxChecker.revealPassword)</summary>
        public static string hidePassword(string pwd)
        {
            // A null or empty password gives an empty string, without the backtick prefix.
            if (string.IsNullOrEmpty(pwd))
                return "";
            byte[] r = Encoding.GetEncoding(1251).GetBytes(pwd);
            // The key starts at 0x48 and grows by one per byte, so a three-byte password is XORed
            // with 0x48, 0x49 and 0x4A. Since the key is a byte, it wraps to 0 after 0xFF, from
            // the 185th byte on.
            byte k = 0x48;
            for (int i = 0; i < r.Length; i++)
                r[i] = (byte)(r[i] ^ k++);
            return "`" + Convert.ToBase64String(r);
        }

        protected override bool openExchangeSession()
        {
            // No POP3 session is opened here. pop3 stays null, and receiveMail answers from the
            // portal instead.
            if (checkMailboxOnly && getPortalUrl() != "")
                return true; // ящик проверяется через портал (receiveMail)
            pop3 = new POP3Client(new TcpClient());
            pop3.UserName = currentAccount.email;
            pop3.Password = currentAccount.getPassword();
            // POP3 uses PLAIN authentication, while transferOutcomingDocuments uses LOGIN for
            // SMTP.
            pop3.AuthType = POP3Client.AUTH_PLAIN;
            writeToLog("Соединение с " + mailHost + ":" + pop3Port);
            pop3.connect(mailHost, pop3Port, 15000, 15000);
            return true;
        }

        protected override void closeExchangeSession()
        {
            if (pop3 == null)
                return;
            // Errors from QUIT are swallowed, so pop3 is always cleared and the next session
            // starts fresh.
            try { pop3.quit(); } catch (Exception) { }
            pop3 = null;
        }

        /// <summary>Ящик на сервере: счетчик писем (QSTAT/STAT); при приеме каждое письмо с вложением - входящий документ RECEIVED от абонента по адресу From</summary>
        protected override bool receiveMail()
        {
            if (checkMailboxOnly && getPortalUrl() != "")
            {
                int count;
                long size;
                // Only the message count and total size are fetched. Nothing is downloaded or
                // deleted through the portal.
                new SOEDHttpPortalClient(getPortalUrl(), currentAccount.email, currentAccount.getPassword()).GetMessageStat(out count, out size);
                return fillAutocheckResInfo(size, count);
            }
            // авторизация здесь, а не при соединении: отказ сервера попадает в итог проверки почты
            if (!pop3.login())
                throw new Exception("Ошибка авторизации: " + pop3.LastServerResponse);
            // QSTAT is tried first, and STAT is sent only when it fails. If both fail, the
            // exchange aborts with the server's last reply.
            if (!pop3.qstat() && !pop3.stat())
                throw new Exception("Ошибка получения списка сообщений: " + pop3.LastServerResponse);

            // A mailbox check stops after the counters, so messages are neither downloaded nor
            // deleted.
            if (checkMailboxOnly)
                return fillAutocheckResInfo(pop3.TotalMsgSize, pop3.TotalMsgCount);

            setCurrentState("Прием сообщений");
            int total = pop3.TotalMsgCount;
            // POP3 numbers messages from 1. The bound is fixed before the loop, and a cancel
            // leaves the remaining messages on the server.
            for (int n = 1; n <= total && !MailExchangeForm.isCancelPressed; n++)
            {
                // Progress shows the share done: with 4 messages it reads 25, 50, 75, 100. Inside
                // the loop total is at least 1, so there is no division by zero.
                updateCurrentState("Прием сообщения " + n + " из " + total, 0, 100 * n / total);
                // A message is deleted only after it became a document. A rejected one stays on
                // the server, and a failed delete is only logged.
                if (storeIncomingMessage(pop3.retrieveMessage(n)) && !pop3.deleteMessage(n))
                    writeToLog("Сообщение " + n + " не удалено с сервера: " + pop3.LastServerResponse, ICON_WARN);
            }
            return true;
        }

        static string header(string headers, string name)
        {
            // Multiline lets ^ and $ match each header line. Only the first match is returned,
            // folded continuation lines are not joined, and a missing header gives an empty
            // string.
            Match m = Regex.Match(headers, "^" + name + @":[ \t]*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : "";
        }

        static string address(string value)
        {
            // A value like "Name <box@host>" gives box@host. A value without angle brackets is
            // returned unchanged.
            Match m = Regex.Match(value, "<([^>]*)>");
            return m.Success ? m.Groups[1].Value : value;
        }

        /// <summary>Письмо - во входящий документ (файл вложения - контейнер документа); false - письмо оставлено на сервере</summary>
        protected bool storeIncomingMessage(string message)
        {
            // CRLF becomes LF first, so the blank line after the headers is found as two LF
            // characters and the header regexes see single-character line ends.
            message = message.Replace("\r\n", "\n");
            int split = message.IndexOf("\n\n");
            // With no blank line, the whole text counts as headers and the body is empty.
            string headers = split < 0 ? message : message.Substring(0, split), body = split < 0 ? "" : message.Substring(split + 2);
            string from = address(header(headers, "From")), subject = header(headers, "Subject");
            // Only a subject that is one windows-1251 B encoded word, as createMessage writes it,
            // is decoded. Any other form stays as raw text.
            Match enc = Regex.Match(subject, @"^=\?windows-1251\?B\?(.*)\?=$", RegexOptions.IgnoreCase);
            if (enc.Success)
                subject = Encoding.GetEncoding(1251).GetString(Convert.FromBase64String(enc.Groups[1].Value));
            // This takes the first filename= parameter anywhere in the headers, quoted or not, up
            // to a quote, line end or semicolon. If there is none, the name is empty.
            string filename = Regex.Match(headers, "filename=\"?([^\"\n;]+)").Groups[1].Value.Trim();

            CourierAbonent sender = AGenericDBRecord.get<CourierAbonent>("ABN_EMAIL=@param1 AND ABN_DELETED=0", from);
            if (sender == null || filename == "")
            {
                writeToLog("Сообщение \"" + subject + "\" от " + from + " не принято: " + (sender == null ? "отправитель не зарегистрирован" : "нет вложения"), ICON_WARN);
                return false;
            }
            // The stored container name always ends in .zip, so the document keeps the name
            // without it: attachment report.zip gives filename report and file report.zip.
            if (filename.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                filename = filename.Substring(0, filename.Length - 4);
            CourierDocument doc = initIncomingDocument(sender, filename);
            // The document row is inserted first, then its text content and container file are
            // stored under it.
            doc.insert();
            createTextContentFromMsg(doc, "", subject);
            // The whole body, stripped of all whitespace, is decoded as one base64 block, which
            // fits the single-part messages that createMessage builds.
            engine.Filestore.writeFile(doc.Id, doc.filename + ".zip", Convert.FromBase64String(Regex.Replace(body, @"\s", "")));
            receivedMsgSubjects.Add(subject);
            writeToLog("Принято сообщение " + filename + " от " + sender.Name + " <" + from + ">");
            return true;
        }

        /// <summary>Письмо с контейнером документа во вложении (base64), тема - в windows-1251</summary>
        public static byte[] createMessage(string from, string to, string subject, string attName, byte[] att)
        {
            StringBuilder sb = new StringBuilder();
            // The addresses and attachment name go in unencoded, and the text is converted with
            // ASCII, so they must be ASCII. The subject survives only because it is base64
            // encoded.
            sb.Append("From: <" + from + ">\r\nTo: <" + to + ">\r\n");
            sb.Append("Subject: =?windows-1251?B?" + Convert.ToBase64String(Encoding.GetEncoding(1251).GetBytes(subject)) + "?=\r\n");
            sb.Append("Date: " + DateTime.Now.ToString("r") + "\r\nMIME-Version: 1.0\r\n");
            sb.Append("Content-Type: application/octet-stream; name=\"" + attName + "\"\r\n");
            sb.Append("Content-Disposition: attachment; filename=\"" + attName + "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n");
            // InsertLineBreaks splits the base64 into 76-character lines. storeIncomingMessage
            // strips these breaks again before decoding.
            sb.Append(Convert.ToBase64String(att, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>Исходящие (CRYPTED) - письмами на адрес получателя через SMTP; отправленный документ - SENT</summary>
        protected override bool transferOutcomingDocuments(List<CourierDocument> docsToSend)
        {
            SMTPClient smtp = new SMTPClient(new TcpClient());
            smtp.UserName = currentAccount.email;
            smtp.Password = currentAccount.getPassword();
            smtp.AuthType = SMTPClient.AUTH_LOGIN;
            setCurrentState("Отправка сообщений");
            smtp.connect(mailHost, smtpPort, 15000, 15000);
            // One SMTP login serves the whole batch. If it fails, nothing is sent.
            if (!smtp.login())
                throw new Exception("Ошибка авторизации на сервере отправки: " + smtp.LastServerResponse);
            bool res = true;
            int i = 0;
            foreach (CourierDocument doc in docsToSend)
            {
                // A cancel stops before the next document, and documents already sent keep their
                // updated state.
                if (MailExchangeForm.isCancelPressed)
                    break;
                // i++ yields its value before incrementing, so progress counts finished documents:
                // with 3 documents it reads 0, 33, 66.
                updateCurrentState("Отправка " + doc.filename, 0, 100 * i++ / docsToSend.Count);
                CourierAbonent rcpt = doc.getRecipient();
                string subject = engine.PluginsManager.getExchangeDocPlugin(doc).generateMsgSubject(), attName = doc.filename + ".zip";
                byte[] msg = createMessage(currentAccount.email, rcpt.email, subject, attName, engine.Filestore.readFile(doc.Id, attName, true));
                // A recipient without an email, or a refused send, is logged and sets the batch
                // result to false. The document's state is left unchanged and the loop moves to
                // the next document.
                if (string.IsNullOrEmpty(rcpt.email) || !smtp.sendMail(currentAccount.email, rcpt.email, msg.Length, msg))
                {
                    writeToLog("Ошибка отправки " + doc.filename + " получателю " + rcpt.Name + " <" + rcpt.email + ">: " + smtp.LastServerResponse, ICON_ERROR);
                    res = false;
                    continue;
                }
                updateSentDocumentState(doc, attName);
                sentMsgSubjects.Add(subject);
            }
            // QUIT is sent once after the loop, also after a cancel.
            smtp.quit();
            return res;
        }
    }
}
