// Программа обновления Courier.NET (её вызывают CourierEngine.runUpdater, CourierLauncher при -updateandrestart и
// календарная архивация БД в CourierGUI):
//   CourierUpdater.exe [-admin] [-DBConn "..."] [-auto]  - устанавливает загруженные обновления update/update_<продукт>_<версия>.7z
//     новее версии программы (checklist.xml, CheckList@Version; обновление несёт свой checklist.xml) по возрастанию версий,
//     распаковывая их архиватором 7z в каталог программы, и снова запускает Courier.NET.exe. Если обновление принесло новую
//     программу обновления (CourierUpdater.ex_), запускается Courier.NET.exe -updateandrestart: он заменяет её и вызывает её с -auto.
//   CourierUpdater.exe -backup_db <файл БД> -norestart  - архив БД backup/backup_<дата>.7z.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace CourierUpdater
{
    static class Program
    {
        static string dir = AppDomain.CurrentDomain.BaseDirectory;

        static int Main(string[] args)
        {
            Directory.SetCurrentDirectory(dir);
            int db = Array.IndexOf(args, "-backup_db");
            if (db >= 0)
            {
                Directory.CreateDirectory("backup");
                if (sevenZip("a \"backup/backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".7z\" \"" + args[db + 1] + "\"") != 0) return 1;
            }
            else
            {
                Version current = appVersion();
                var updates = (Directory.Exists("update") ? new DirectoryInfo("update").GetFiles("update_*.7z") : new FileInfo[0])
                    .Select(f => new { f, v = new Version(Path.GetFileNameWithoutExtension(f.Name).Split('_').Last()) })
                    .Where(u => u.v > current).OrderBy(u => u.v);
                foreach (var u in updates)
                {
                    Console.WriteLine("Установка обновления " + u.f.Name);
                    if (sevenZip("x -y \"-o" + dir + "\" \"" + u.f.FullName + "\"") != 0) return 1;
                    if (File.Exists("CourierUpdater.ex_"))
                    {
                        Process.Start("Courier.NET.exe", "-updateandrestart");
                        return 0;
                    }
                }
            }
            if (!args.Contains("-norestart")) Process.Start("Courier.NET.exe");
            return 0;
        }

        static Version appVersion()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load("checklist.xml");
            return new Version(doc.DocumentElement.GetAttribute("Version"));
        }

        static int sevenZip(string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo("7z", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                Console.WriteLine(p.StandardOutput.ReadToEnd());
                p.WaitForExit();
                if (p.ExitCode != 0) Console.Error.WriteLine("Ошибка 7z (" + p.ExitCode + "): 7z " + arguments);
                return p.ExitCode;
            }
        }
    }
}
