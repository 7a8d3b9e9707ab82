/*
 * Tests the mail client classes against the SoedServer stub and holds certificate helpers that
 * ExchangeTests reuses. Each test gets a fresh temporary mail folder and a stub with two accounts;
 * its ports are read back from SmtpPort and Pop3Port. Dispose stops the stub and deletes the
 * folder. smtp and pop3 return connected but not logged-in clients, and makeCert, storeCert and
 * unstore drive the openssl and certmgr tools through run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MelveLin.network;
using StubServers;
using Xunit;

namespace Courier.NET.Tests
{
    /// <summary>
    /// Same collection as the program tests, so these tests never run in parallel with them.
    /// </summary>
    [Collection("Program")]
    public class ExchangeBaseTests : IDisposable
    {
        /// <summary>
        /// The folder name is unique per test instance, so runs never share mailboxes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "exchange-" + Guid.NewGuid().ToString("N"));
        readonly SoedServer soed;

        public ExchangeBaseTests()
        {
            Directory.CreateDirectory(dir);
            soed = new SoedServer(dir);
            soed.Accounts["org@soed.test"] = "secret";
            soed.Accounts["pfr@soed.test"] = "pfr";
            soed.Start(0, 0);
        }

        public void Dispose() { soed.Dispose(); Directory.Delete(dir, true); }

        /// <summary>
        /// Only connects; each test calls login itself so that refused logins can be checked.
        /// </summary>
        SMTPClient smtp(string authType, string pwd = "secret")
        {
            SMTPClient c = new SMTPClient(new TcpClient()) { UserName = "org@soed.test", Password = pwd, AuthType = authType };
            c.connect("127.0.0.1", soed.SmtpPort, 5000, 5000);
            return c;
        }

        POP3Client pop3(string pwd = "pfr")
        {
            POP3Client c = new POP3Client(new TcpClient()) { UserName = "pfr@soed.test", Password = pwd };
            c.connect("127.0.0.1", soed.Pop3Port, 5000, 5000);
            return c;
        }

        [Theory]
        [InlineData(SMTPClient.AUTH_LOGIN)]
        [InlineData(SMTPClient.AUTH_CRAMMD5)]
        public void MailSentBySmtpIsRetrievedByPop3(string auth)
        {
            // The body has a line starting with a dot and a line holding a single dot. SMTP must
            // dot-stuff these and POP3 must unstuff them, and an unstuffed lone dot would end the
            // message early.
            string msg = "From: org@soed.test\r\nSubject: отчет\r\n\r\n.line starting with a dot\r\n.\r\nend\r\n";
            // The bytes are in Windows-1251 because of the Cyrillic subject, and content.Length is
            // the byte count passed to sendMail.
            byte[] content = Encoding.GetEncoding(1251).GetBytes(msg);
            SMTPClient s = smtp(auth);
            Assert.True(s.login(), s.LastServerResponse);
            Assert.True(s.sendMail("org@soed.test", "pfr@soed.test", content.Length, content), s.LastServerResponse);
            Assert.True(s.quit());
            POP3Client p = pop3();
            Assert.True(p.login());
            Assert.True(p.stat());
            Assert.Equal(1, p.TotalMsgCount);
            // Line endings are turned into LF and then into CRLF, so the retrieved text matches
            // msg whichever of the two endings it uses.
            Assert.Equal(msg, p.retrieveMessage(1).Replace("\r\n", "\n").Replace("\n", "\r\n"));
            Assert.True(p.deleteMessage(1));
            Assert.True(p.quit());
            // By the POP3 rules, a deletion takes effect at QUIT, so the stub's mailbox is empty
            // only after quit().
            Assert.Empty(soed.Messages("pfr@soed.test"));
        }

        [Fact]
        public void WrongLoginOrNoLoginIsRefused()
        {
            Assert.False(smtp(SMTPClient.AUTH_LOGIN, "wrong").login());
            Assert.False(smtp(SMTPClient.AUTH_CRAMMD5, "wrong").login());
            // With AUTH_NONE, login succeeds without authenticating, and the server then refuses
            // the mail with a 530 reply.
            SMTPClient s = smtp(SMTPClient.AUTH_NONE);
            Assert.True(s.login());
            Assert.False(s.sendMail("org@soed.test", "pfr@soed.test", 1, new byte[] { 65 }));
            Assert.StartsWith("530", s.LastServerResponse);
            Assert.False(pop3("wrong").login());
            Assert.Empty(soed.Messages("pfr@soed.test"));
        }

        /// <summary>сертификат с закрытым ключом; keyFile - готовый ключ вместо нового</summary>
        // name - имя файлов сертификата (.key, .pem, .pfx), pass - пароль PKCS#12
        internal static X509Certificate2 makeCert(string dir, string cn, string keyFile = null, string name = null, string pass = "1")
        {
            // Without name, a random file base is used. Without keyFile, a new 2048-bit RSA key is
            // written to the .key file; with keyFile, that key is reused.
            string f = Path.Combine(dir, name ?? Guid.NewGuid().ToString("N")), key = keyFile ?? f + ".key", pem = f + ".pem", pfx = f + ".pfx";
            // The certificate is self-signed, valid for two days, and its subject holds only the
            // given CN.
            openssl("req -x509 " + (keyFile == null ? "-newkey rsa:2048 -nodes -keyout " : "-key ") + key + " -days 2 -utf8 -subj \"/CN=" + cn + "\" -out " + pem);
            // The PKCS#12 file is written with SHA1 and 3DES algorithms rather than the tool's
            // defaults.
            openssl("pkcs12 -export -inkey " + key + " -in " + pem + " -out " + pfx + " -passout pass:" + pass + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            // Loaded as Exportable so storeCert can export it again with its private key.
            return new X509Certificate2(pfx, pass, X509KeyStorageFlags.Exportable);
        }

        // Сертификат с ключом - в хранилище "Личные" Mono, как в README (certmgr -add -c -p); самоподписанный - и в доверенные корневые
        internal static X509Certificate2 storeCert(string dir, string cn)
        {
            X509Certificate2 cert = makeCert(dir, cn);
            // The PFX with the key goes to the personal store and the bare certificate to the
            // trusted one, both under the given CN.
            File.WriteAllBytes(Path.Combine(dir, cn + ".pfx"), cert.Export(X509ContentType.Pfx, "1"));
            run("certmgr", "-add -c -p 1 My " + Path.Combine(dir, cn + ".pfx"));
            File.WriteAllBytes(Path.Combine(dir, cn + ".cer"), cert.RawData);
            run("certmgr", "-add -c Trust " + Path.Combine(dir, cn + ".cer"));
            return cert;
        }

        internal static void unstore(string subject)
        {
            // Removes each certificate with a matching subject DN from the current user's personal
            // and root stores; expired ones are included because validOnly is false.
            foreach (StoreName name in new[] { StoreName.My, StoreName.Root })
                using (var store = new X509Store(name, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    foreach (X509Certificate2 c in store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subject, false)) store.Remove(c);
                }
        }

        static void openssl(string args) { run("openssl", args); }

        internal static void run(string exe, string args)
        {
            // Standard error is read to the end before waiting, so a tool that writes a lot to it
            // cannot block on a full pipe.
            Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardError = true });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
        }
    }
}
