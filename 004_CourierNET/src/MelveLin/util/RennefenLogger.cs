/*
 * Appends timestamped lines to a daily file under the program's logs folder. Every level other
 * than INFO also goes to the optional per-operation list, and to the unseen list while
 * collectUnseenWarnings is on. All writes and all list reads share one lock, so the read methods
 * can join a list and clear it without losing entries added at the same time. Errors while writing
 * the file are caught and do not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MelveLin.util
{
    /// <summary>
    /// Журнал программы: logs/courier_ГГГГММДД.log в каталоге программы. Предупреждения и ошибки могут дополнительно
    /// собираться в локальный список (для отчета об операции) и в список непросмотренных пользователем.
    /// </summary>
    public static class RennefenLogger
    {
        public class LogEntry
        {
            public DateTime time;
            public string level, message;
            /// <summary>
            /// string.Join in the read methods uses this format, which drops the date that the file
            /// line carries.
            /// </summary>
            public override string ToString() { return time.ToString("HH:mm:ss") + " " + level + " " + message; }
        }

        public static bool IsDevMode { get; set; }
        /// <summary>Если не null - сюда попадают предупреждения и ошибки текущей операции</summary>
        public static List<LogEntry> LocalWarningsAndErrors { get; set; }
        public static bool collectUnseenWarnings { get; set; }
        /// <summary>
        /// Only touched under sync; entries pile up here until getUnseenWarnings takes and clears
        /// them.
        /// </summary>
        static readonly List<LogEntry> unseen = new List<LogEntry>();
        static readonly object sync = new object();

        public static string LogsDir
        {
            get { return Path.Combine(Application.StartupPath, "logs"); }
        }

        public static void info(string msg) { write("INFO", msg); }
        public static void infoDevMode(string msg) { if (IsDevMode) write("INFO", msg); }
        public static void warn(string msg) { write("WARN", msg); }
        public static void warn(string msg, Exception e) { write("WARN", msg + (e == null ? "" : ": " + e.Message)); }
        /// <summary>Предупреждение; collect=false - без добавления в непросмотренные</summary>
        public static void warn(string msg, bool collect) { lock (sync) { bool c = collectUnseenWarnings; collectUnseenWarnings &= collect; write("WARN", msg); collectUnseenWarnings = c; } }
        public static void error(string msg) { write("ERROR", msg); }
        public static void error(string msg, Exception e) { write("ERROR", msg + (e == null ? "" : "\r\n" + e)); }
        public static void fatal(string msg) { write("FATAL", msg); }

        /// <summary>Текст локального списка предупреждений и ошибок; clear - начать список заново</summary>
        public static string getLocalWarningsAndErrorsLog(bool clear)
        {
            lock (sync)
            {
                if (LocalWarningsAndErrors == null) return "";
                string res = string.Join("\r\n", LocalWarningsAndErrors);
                // Clearing keeps the same list object, so a caller that holds
                // LocalWarningsAndErrors sees it empty too.
                if (clear) LocalWarningsAndErrors.Clear();
                return res;
            }
        }

        /// <summary>Непросмотренные предупреждения (список очищается)</summary>
        public static string getUnseenWarnings()
        {
            lock (sync)
            {
                string res = string.Join("\r\n", unseen);
                unseen.Clear();
                return res;
            }
        }

        static void write(string level, string msg)
        {
            LogEntry e = new LogEntry { time = DateTime.Now, level = level, message = msg };
            lock (sync)
            {
                // WARN, ERROR and FATAL all count for both lists; INFO goes only to the file.
                if (level != "INFO")
                {
                    if (LocalWarningsAndErrors != null) LocalWarningsAndErrors.Add(e);
                    if (collectUnseenWarnings) unseen.Add(e);
                }
                try
                {
                    Directory.CreateDirectory(LogsDir);
                    // The file name comes from the entry's own time, so entries written after
                    // midnight start a new courier_yyyyMMdd.log.
                    File.AppendAllText(Path.Combine(LogsDir, "courier_" + e.time.ToString("yyyyMMdd") + ".log"),
                        e.time.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + msg + "\r\n", Encoding.UTF8);
                }
                catch { }
            }
        }
    }
}
