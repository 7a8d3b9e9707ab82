/*
 * Appends timestamped, level-tagged lines to MailboxWatcher.log in a logs folder beside the
 * executable. Info messages are written only in dev mode; errors are written always.
 */
using System;
using System.IO;
using System.Text;

namespace CourierMailboxWatcher.util
{
    // Журнал утилиты мониторинга: logs/MailboxWatcher.log рядом с программой
    public static class RennefenLogger
    {
        public static bool IsDevMode { get; set; }

        public static string LogFile
        {
            get { return Path.Combine(Path.Combine(System.Windows.Forms.Application.StartupPath, "logs"), "MailboxWatcher.log"); }
        }

        public static void infoDevMode(string msg)
        {
            if (IsDevMode)
                write("INFO", msg);
        }

        public static void error(string msg, Exception e)
        {
            write("ERROR", msg + (e == null ? "" : "\r\n" + e));
        }

        private static void write(string level, string msg)
        {
            try
            {
                // The folder is created on every write; any failure here or while appending is
                // swallowed, so a logging call never throws.
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + msg + "\r\n", Encoding.UTF8);
            }
            catch
            {
            }
        }
    }
}
