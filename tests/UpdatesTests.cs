using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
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
    [Collection("MNSXMLChecker")]
    public class UpdatesTests : IDisposable
    {
        readonly string dir = Path.GetDirectoryName(typeof(CourierEngine).Assembly.Location), cwd = Environment.CurrentDirectory,
            tmp = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
        readonly string settings, updates = Path.Combine(Application.StartupPath, "update"); // каталог загрузки (рядом с процессом)
        readonly List<string> boxes = new List<string>();
        readonly Timer timer = new Timer { Interval = 200 };
        CourierNETMainForm main;

        public UpdatesTests()
        {
            settings = File.ReadAllText(Path.Combine(dir, "config", "settings.xml"));
            Directory.CreateDirectory(tmp);
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes.Add(f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string);
                    f.Close();
                }
            };
            timer.Start();
        }

        CourierEngine start()
        {
            CourierStartTests.NewDatabase(dir);
            main = new CourierNETMainForm();
            return CourierEngine.Instance;
        }

        public void Dispose()
        {
            timer.Stop();
            main?.Dispose();
            GenericArmEngine.Instance?.closeDBConnection();
            File.WriteAllText(Path.Combine(dir, "config", "settings.xml"), settings);
            Environment.CurrentDirectory = cwd;
            if (Directory.Exists(updates)) Directory.Delete(updates, true);
            Directory.Delete(tmp, true);
        }

        static void run(string exe, string args, string wd)
        {
            using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, WorkingDirectory = wd, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        static void click(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        void waitFor(string message)
        {
            for (int i = 0; i < 300 && !boxes.Any(b => b.Contains(message)); i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            Assert.Contains(boxes, b => b.Contains(message));
        }

        // Обновление 6.1.1 в папке сервера: архив с новым checklist.xml и файлом программы
        string makeUpdate(string srv, string version)
        {
            string content = Path.Combine(tmp, "content" + version);
            Directory.CreateDirectory(content);
            File.WriteAllText(Path.Combine(content, "checklist.xml"), "<CheckList Version=\"" + version + "\"><File Name=\"MelveLin.util.dll\" Version=\"99.0\" /></CheckList>");
            File.WriteAllText(Path.Combine(content, "news_" + version + ".txt"), "Новое в версии " + version);
            string file = Path.Combine(srv, "update_Courier.NET_" + version + ".7z");
            run("7z", "a \"" + file + "\" .", content);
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
                server.Start(0);
                CourierEngine e = start();
                e.UpdatesURL = "http://127.0.0.1:" + server.Port + "/updates/";
                using (OnlineUpdateForm form = new OnlineUpdateForm())
                {
                    form.Show();
                    click(form, "loadUpdates_Click");
                    waitFor("Новые обновления на данный момент отсутствуют");

                    string upd = makeUpdate(srv, "6.1.1.0");
                    click(form, "loadUpdates_Click");
                    waitFor("Было загружено 1 обновление");
                    Assert.Equal("6.1.1.0", form.updatesListView.Items.Cast<ListViewItem>().Single().Text);
                    Assert.Equal(File.ReadAllBytes(upd), File.ReadAllBytes(Path.Combine(updates, Path.GetFileName(upd))));

                    click(form, "checkFilesButton_Click"); // сверка с checklist.xml сервера: версия программы и MelveLin.util.dll старше
                    Assert.Equal(new[] { "Версия программы", "MelveLin.util.dll" }, form.checkListView.Items.Cast<ListViewItem>().Select(i => i.Text));
                }
            }
            // установка: программа обновления из каталога программы ставит загруженное обновление
            string app = Path.Combine(tmp, "app");
            Directory.CreateDirectory(Path.Combine(app, "update"));
            foreach (string f in new[] { "CourierUpdater.exe", "checklist.xml" }) File.Copy(Path.Combine(dir, f), Path.Combine(app, f));
            foreach (string f in Directory.GetFiles(updates)) File.Copy(f, Path.Combine(app, "update", Path.GetFileName(f)));
            run("mono", "CourierUpdater.exe -auto -norestart", app);
            Assert.Contains("Version=\"6.1.1.0\"", File.ReadAllText(Path.Combine(app, "checklist.xml")));
            Assert.True(File.Exists(Path.Combine(app, "news_6.1.1.0.txt")));
        }
    }
}
