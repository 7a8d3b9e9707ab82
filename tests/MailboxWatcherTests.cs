/*
 * Runs MailBoxChecker and the tray form against a SoedServer stub that serves a mailbox folder
 * under a private temp directory. Each test writes an AutoMailCheck.xml with one account, built by
 * pop3 or portal to point at the stub. check runs a check that must complete and returns the
 * checker, so resultMsg and errorWas can be inspected. newMail drops one message into the
 * account's folder; without it the box is empty.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CourierMailboxWatcher;
using StubServers;
using Xunit;

namespace Courier.NET.Tests
{
    [Collection("Program")] // пишет в каталог запуска процесса
    public class MailboxWatcherTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "watcher-" + Guid.NewGuid().ToString("N"));
        readonly SoedServer soed;

        public MailboxWatcherTests()
        {
            // The folder is named after the login and is where newMail writes.
            Directory.CreateDirectory(Path.Combine(dir, "user@soed.test"));
            soed = new SoedServer(dir);
            soed.Accounts["user@soed.test"] = "secret";
            soed.Start(0, 0);
        }

        /// <summary>
        /// The stub is stopped before its folder is deleted.
        /// </summary>
        public void Dispose() { soed.Dispose(); Directory.Delete(dir, true); }

        void newMail() { File.WriteAllText(Path.Combine(dir, "user@soed.test", "1.eml"), "Subject: x\r\n\r\nhello\r\n"); }

        /// <summary>
        /// proxy becomes attributes of the root element, and account becomes its only child.
        /// </summary>
        string config(string account, string proxy = "")
        {
            string f = Path.Combine(dir, "AutoMailCheck.xml");
            File.WriteAllText(f, "<AutoMailCheck " + proxy + ">" + account + "</AutoMailCheck>");
            return f;
        }

        string pop3(string pwd = "secret", int port = 0)
        {
            // A port of 0 stands for the stub's own POP3 port.
            return "<Account Type='POP3' Name='box' Host='127.0.0.1' Port='" + (port == 0 ? soed.Pop3Port : port) + "' Login='user@soed.test' Pwd='" + pwd + "' Timeout='3000'/>";
        }

        string portal(string pwd = "secret")
        {
            return "<Account Name='box' Host='http://127.0.0.1:" + soed.HttpPort + "' Email='user@soed.test' Pwd='" + pwd + "'/>";
        }

        /// <summary>
        /// checkMailbox returning true means the check ran; problems with the mailbox itself show
        /// only in errorWas and resultMsg.
        /// </summary>
        static MailBoxChecker check(string configFile)
        {
            MailBoxChecker mb = new MailBoxChecker(configFile);
            Assert.True(mb.checkMailbox());
            return mb;
        }

        [Fact]
        public void Pop3AccountReportsNewMailNoMailAndErrors()
        {
            // An empty box yields an empty message.
            Assert.Equal("", check(config(pop3())).resultMsg);
            newMail();
            MailBoxChecker mb = check(config(pop3()));
            Assert.False(mb.errorWas);
            Assert.Contains("В ящике box:\r\n1 сообщение", mb.resultMsg);
            mb = check(config(pop3("wrong")));
            Assert.True(mb.errorWas);
            Assert.Contains("Ошибка авторизации", mb.resultMsg);
            // Starting and stopping a listener gives a port with nothing listening, so the
            // connection is refused; checkMailbox still returns true while errorWas is set.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.True(check(config(pop3("secret", port))).errorWas);
        }

        [Fact]
        public void PortalAccountReportsNewMailNoMailAndErrors()
        {
            Assert.Equal("", check(config(portal())).resultMsg);
            newMail();
            MailBoxChecker mb = check(config(portal()));
            Assert.False(mb.errorWas);
            Assert.Contains("1 сообщение", mb.resultMsg);
            mb = check(config(portal("wrong")));
            Assert.True(mb.errorWas);
            Assert.Contains("Неверный адрес или пароль", mb.resultMsg);
        }

        [Fact]
        public void QStatUnsupportedFallsBackToList()
        {
            // With QSTAT disabled the checker falls back to LIST and still counts one message.
            soed.SupportsQStat = false;
            newMail();
            Assert.Contains("1 сообщение", check(config(pop3())).resultMsg);
        }

        [Fact]
        public void MissingConfigOrBusyMutexInterruptsTheCheck()
        {
            // A missing config file makes checkMailbox return false.
            Assert.False(new MailBoxChecker(Path.Combine(dir, "none.xml")).checkMailbox());
            string f = config(pop3());
            ManualResetEvent taken = new ManualResetEvent(false), done = new ManualResetEvent(false);
            // A named mutex can be released only by the thread holding it, so a separate thread
            // takes it, signals taken and waits on done. The finally sets done so that thread
            // releases the mutex and exits.
            new Thread(() => { Mutex m = new Mutex(false, "Courier.NET.CheckMail"); m.WaitOne(); taken.Set(); done.WaitOne(); m.ReleaseMutex(); }).Start();
            taken.WaitOne();
            try { Assert.False(new MailBoxChecker(f).checkMailbox()); }
            finally { done.Set(); }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Pop3ThroughProxy(bool socks)
        {
            newMail();
            using (LoopbackProxy proxy = new LoopbackProxy(socks))
            {
                // Login u and password p match what LoopbackProxy accepts.
                MailBoxChecker mb = check(config(pop3(), "ProxyType='" + (socks ? "Socks5" : "HttpTunnel") + "' ProxyHost='127.0.0.1' ProxyPort='" + proxy.Port + "' ProxyLogin='u' ProxyPwd='p'"));
                // resultMsg becomes the failure text if the check reports an error.
                Assert.True(!mb.errorWas, mb.resultMsg);
                Assert.Contains("1 сообщение", mb.resultMsg);
            }
        }

        [Fact]
        public void TrayMenuChecksStartsArmAndExits()
        {
            string startup = Application.StartupPath;
            newMail();
            // Form1 gets the POP3 config by copying it into config under the startup path.
            File.Copy(config(pop3()), Path.Combine(startup, "config", "AutoMailCheck.xml"), true);
            using (Form1 form = new Form1())
            {
                click(form, "проверитьЯщикСейчасToolStripMenuItem");
                Assert.Contains("Есть новая почта на СОЭД!", field<Label>(form, "StateLabel").Text);
                string arm = Path.Combine(startup, "Courier.NET.exe"), started = Path.Combine(startup, "arm.started");
                // An existing executable is kept as .bak and moved back in the finally block.
                if (File.Exists(arm)) File.Copy(arm, arm + ".bak", true);
                try
                {
                    // a script in place of Courier.NET.exe records that the watcher started it
                    File.WriteAllText(arm, "#!/bin/sh\ntouch \"" + started + "\"\n");
                    // The script needs execute permission, which relies on a Unix-like system with
                    // /bin/sh and chmod.
                    System.Diagnostics.Process.Start("chmod", "+x \"" + arm + "\"").WaitForExit();
                    // The marker is removed first so that only a new start can create it.
                    File.Delete(started);
                    click(form, "запуститьАРМToolStripMenuItem");
                    // Polls up to 50 × 100 ms, about five seconds.
                    for (int i = 0; i < 50 && !File.Exists(started); i++) Thread.Sleep(100);
                    Assert.True(File.Exists(started));
                }
                finally
                {
                    File.Delete(arm);
                    if (File.Exists(arm + ".bak")) File.Move(arm + ".bak", arm);
                }
                // Starting the ARM disposes the form.
                Assert.True(form.IsDisposed);
            }
            Form1 f2 = new Form1();
            f2.Show();
            // Exit disposes the form as well.
            click(f2, "выходToolStripMenuItem");
            Assert.True(f2.IsDisposed);
        }

        /// <summary>
        /// Reads a private instance field by name through reflection; a wrong name gives a null
        /// FieldInfo and the call throws.
        /// </summary>
        static T field<T>(Form1 f, string name) { return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f); }
        static void click(Form1 f, string item) { field<ToolStripMenuItem>(f, item).PerformClick(); }
    }
}
