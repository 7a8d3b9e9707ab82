using System;
using System.IO;
using System.Linq;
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
    /// <summary>Тесты меняют текущий каталог процесса и каталог программы: одной коллекцией, не параллельно.</summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection : ICollectionFixture<ProgramFolder> { }

    /// <summary>
    /// Каталог программы для тестов. Свои файлы программа читает и пишет в каталоге запуска процесса (Application.StartupPath),
    /// а под dotnet test это каталог тестового хоста, не каталог сборки: перед тестами туда кладутся файлы программы
    /// (004_CourierNET/app), после них убирается все, что в нем от программы; то же - перед тестами, если прерванный запуск
    /// что-то оставил. Настройки в каталоге сборки и пользовательские настройки программы - исходные до и после тестов.
    /// Хранилища сертификатов и ключей Mono (и прочие настройки в XDG_CONFIG_HOME) - свои на время тестов: их пути Mono
    /// запоминает при первом обращении процесса, утилиты (certmgr) получают их с окружением.
    /// Окно выбора файла Mono открывается на рабочем столе пользователя: без его каталога оно останавливается на сообщении.
    /// </summary>
    public class ProgramFolder : IDisposable
    {
        /// <summary>Файлы программы, как она их поставляет</summary>
        public static readonly string App = findApp();
        /// <summary>Каталог Courier.NET.exe (каталог сборки тестов)</summary>
        public static readonly string Dir = Path.GetDirectoryName(typeof(CourierEngine).Assembly.Location);
        /// <summary>Что программа пишет в каталог запуска</summary>
        static readonly string[] Written = { "tmp", "logs", "Filestore", "backup", "Backup", "update", "arm.started" };
        static readonly string cwd = Environment.CurrentDirectory;
        readonly string config = Path.Combine(Path.GetTempPath(), "courier-config-" + Guid.NewGuid().ToString("N"));

        public ProgramFolder()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            clear();
            if (apart())
                foreach (string f in Directory.GetFiles(App, "*", SearchOption.AllDirectories))
                {
                    string to = Path.Combine(Application.StartupPath, f.Substring(App.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(f, to, true);
                }
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        public void Dispose()
        {
            clear();
            if (Directory.Exists(config)) Directory.Delete(config, true);
        }

        static string findApp()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(d.FullName, "004_CourierNET", "app", "XDesc"))) d = d.Parent;
            return Path.Combine(d.FullName, "004_CourierNET", "app");
        }

        /// <summary>Каталог запуска - не каталог сборки (иначе файлы программы в нем - ее собственные)</summary>
        static bool apart()
        {
            return Path.GetFullPath(Application.StartupPath).TrimEnd('/') != Path.GetFullPath(Dir).TrimEnd('/');
        }

        static void clear()
        {
            CloseProgram();
            CourierNETLib.Properties.Settings.Default.Reset();
            if (!apart()) return;
            foreach (string name in Directory.GetFileSystemEntries(App).Select(Path.GetFileName).Concat(Written))
            {
                string p = Path.Combine(Application.StartupPath, name);
                if (Directory.Exists(p)) Directory.Delete(p, true); else File.Delete(p);
            }
        }

        /// <summary>Новая пустая БД в каталоге программы, он же текущий; хранилище файлов документов прежних БД убирается</summary>
        public static void NewDatabase(string file)
        {
            Environment.CurrentDirectory = Dir;
            File.Delete(Path.Combine(Dir, file));
            string store = Path.Combine(Application.StartupPath, "Filestore");
            if (Directory.Exists(store)) Directory.Delete(store, true);
            CourierSQLCEDBAdapter.createDatabase("Data Source=" + file);
        }

        /// <summary>Программа закрыта: все ее окна (и главное, если его конструктор не дошел до конца), соединение с БД,
        /// статическое состояние GUI; настройки в каталоге программы и текущий каталог - исходные</summary>
        public static void CloseProgram()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
            Application.DoEvents();
            GenericArmEngine.Instance?.closeDBConnection();
            CourierGUI.isShuttingDown = false; GenericArmGUI.ActionList = null; GenericArmGUI.mainForm = null; GenericArmGUI.iArmMainForm = null;
            typeof(GenericArmGUI).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            foreach (string f in new[] { "settings.xml", "AutoMailCheck.xml" })
                File.Copy(Path.Combine(App, "config", f), Path.Combine(Dir, "config", f), true);
            Environment.CurrentDirectory = cwd;
        }
    }
}
