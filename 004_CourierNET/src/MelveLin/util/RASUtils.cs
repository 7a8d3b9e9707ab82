/*
 * Dials a phone-book entry with the rasdial tool and opens rasphone to edit entries; connect keeps
 * the last error and the tool's output in fields that getError and getLog return.
 */
using System.Diagnostics;
using DotRas;

namespace MelveLin.util
{
    /// <summary>Удалённый доступ (RAS): подключение записи телефонной книги программой rasdial; свойства - системным диалогом rasphone</summary>
    public class RASUtils
    {
        /// <summary>
        /// error is not cleared on success, so it only means something after connect has returned
        /// null.
        /// </summary>
        private string error = "";
        private string log = "";

        public static void OpenRASSettings(string entryName)
        {
            // A "Подключение:" prefix is stripped; an empty name or "LAN" opens the general
            // rasphone window instead of a single entry.
            string name = (entryName ?? "").Replace("Подключение:", "").Trim();
            if (name == "" || name == "LAN") Process.Start("rasphone.exe");
            else Process.Start("rasphone.exe", "-e \"" + name + "\"");
        }

        /// <summary>Подключить запись; null - не удалось (причина в getError(), вывод rasdial в getLog())</summary>
        public RasConnection connect(string entryName)
        {
            try
            {
                ProcessStartInfo si = new ProcessStartInfo("rasdial", "\"" + entryName + "\"") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
                using (Process p = Process.Start(si))
                {
                    // Output is read to the end before WaitForExit so that a full redirected pipe
                    // cannot keep the child process from exiting.
                    log = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0) { error = "rasdial: код " + p.ExitCode; return null; }
                }
                return new RasConnection(entryName, new RasDevice { Name = entryName, DeviceType = "modem" }, new RasConnectionStatus());
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        public string getError() { return error; }
        public string getLog() { return log; }
    }
}
