using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.standard_actions;
using Courier.NET.Utils;
using MelveLin.engine;
using MelveLin.network;
using MelveLin.util;

namespace CourierPluginNalogPFR.standard_actions
{
    /// <summary>
    /// Обмен налогоплательщика (НП) с почтовым сервером СОЭД: POP3 (прием, проверка ящика) и SMTP (отправка)
    /// по настройкам MailServer (Host, SMTPPort, POP3Port); логин - email учетной записи, пароль - ее свойство "Пароль".
    /// Режим GENERATEAUTOCHECKXML пишет config/AutoMailCheck.xml для утилиты мониторинга (CourierMailboxWatcher.MailBoxChecker).
    /// </summary>
    [Plugin]
    public class FNSEGRNExchangeAction : StandardExchangeAction
    {
        public const string AUTOCHECK_CONFIG = "config/AutoMailCheck.xml";

        protected string mailHost = "";
        protected int smtpPort = 25;
        protected int pop3Port = 110;
        protected POP3Client pop3 = null;

        protected override string getLocalAbonentType()
        {
            return CourierAbonent.ABN_TYPE_NP;
        }

        public override bool execute(CourierEngine engine, string parameter)
        {
            if (parameter != "GENERATEAUTOCHECKXML")
                return base.execute(engine, parameter);

            // Файл мониторинга пишется заново: ящики НП; остальные плагины дописывают свои (GenerateMailCheckConfigActionPlugin)
            checkMailConfigXml = new XmlDocument();
            checkMailConfigXml.LoadXml("<AutoMailCheck ProxyType=\"\" ProxyHost=\"\" ProxyPort=\"3128\" ProxyLogin=\"\" ProxyPwd=\"\" />");
            bool res = base.execute(engine, parameter);
            File.WriteAllBytes(AUTOCHECK_CONFIG, XmlUtil.saveIn1251(checkMailConfigXml));
            return res;
        }

        protected override bool initExchangeEngine()
        {
            mailHost = engine.getSetting("MailServer", "Host", "127.0.0.1");
            smtpPort = int.Parse(engine.getSetting("MailServer", "SMTPPort", "25"));
            pop3Port = int.Parse(engine.getSetting("MailServer", "POP3Port", "110"));
            ExchangeServerName = "Сервер СОЭД " + mailHost;

            if (generateConfigOnly && checkMailConfigXml != null)
            {
                XmlElement acc = checkMailConfigXml.CreateElement("Account");
                acc.SetAttribute("Type", "POP3");
                acc.SetAttribute("Name", currentAccount.Name + " (" + currentAccount.type + ")");
                acc.SetAttribute("Host", mailHost);
                acc.SetAttribute("Port", pop3Port.ToString());
                acc.SetAttribute("Login", currentAccount.email);
                acc.SetAttribute("Pwd", hidePassword(currentAccount.getPassword()));
                acc.SetAttribute("Timeout", "15000");
                acc.SetAttribute("useSSL", "false");
                acc.SetAttribute("useSTARTTLS", "false");
                acc.SetAttribute("IsGP3", GP3MigratorHelper.isNewGP3Account(currentAccount.email) ? "true" : "false");
                checkMailConfigXml.DocumentElement.AppendChild(acc);
            }
            return true;
        }

        /// <summary>Пароль в файле мониторинга: "`" + base64 байтов cp1251, сложенных по XOR с ключом 0x48, 0x49... (обратное MailBoxChecker.func2)</summary>
        public static string hidePassword(string pwd)
        {
            if (string.IsNullOrEmpty(pwd))
                return "";
            byte[] r = Encoding.GetEncoding(1251).GetBytes(pwd);
            byte k = 0x48;
            for (int i = 0; i < r.Length; i++)
                r[i] = (byte)(r[i] ^ k++);
            return "`" + Convert.ToBase64String(r);
        }

        protected override bool openExchangeSession()
        {
            pop3 = new POP3Client(new TcpClient());
            pop3.UserName = currentAccount.email;
            pop3.Password = currentAccount.getPassword();
            pop3.AuthType = POP3Client.AUTH_PLAIN;
            writeToLog("Соединение с " + mailHost + ":" + pop3Port);
            pop3.connect(mailHost, pop3Port, 15000, 15000);
            if (!pop3.login())
                throw new Exception("Ошибка авторизации: " + pop3.LastServerResponse);
            return true;
        }

        protected override void closeExchangeSession()
        {
            if (pop3 == null)
                return;
            try { pop3.quit(); } catch (Exception) { }
            pop3 = null;
        }

        protected override bool receiveMail()
        {
            if (!pop3.qstat() && !pop3.stat())
                throw new Exception("Ошибка получения списка сообщений: " + pop3.LastServerResponse);

            if (checkMailboxOnly)
                return fillAutocheckResInfo(pop3.TotalMsgSize, pop3.TotalMsgCount);

            return true;
        }
    }
}
