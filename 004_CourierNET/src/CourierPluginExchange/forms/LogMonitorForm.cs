/*
 * Shows the text of the *.log file whose path sorts last in the logger's folder. The box stays
 * empty until refresh runs. refresh rereads the file each time and shows an empty-log note when
 * the folder or the files are missing.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MelveLin.util;

namespace CourierPluginExchange.forms
{
    /// <summary>
    /// Просмотр текущего журнала приложения (последний файл из каталога logs).
    /// </summary>
    public class LogMonitorForm : Form
    {
        private TextBox logBox;

        public LogMonitorForm()
        {
            Text = "Текущий журнал приложения";
            Width = 900; Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            logBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            Button refreshBtn = new Button { Text = "Обновить", Dock = DockStyle.Bottom };
            refreshBtn.Click += (s, e) => refresh();
            // The Fill box is added before the bottom button, so WinForms docks the button first
            // and the box takes the remaining space.
            Controls.Add(logBox);
            Controls.Add(refreshBtn);
        }

        public void refresh()
        {
            string file = Directory.Exists(RennefenLogger.LogsDir)
                ? Directory.GetFiles(RennefenLogger.LogsDir, "*.log").OrderBy(f => f).LastOrDefault() : null;
            if (file == null) { logBox.Text = "Журнал пуст"; return; }
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(fs, Encoding.UTF8))
                logBox.Text = r.ReadToEnd();
            // Moving the caret to the end scrolls the box to the newest entries.
            logBox.SelectionStart = logBox.TextLength;
            logBox.ScrollToCaret();
        }
    }
}
