/*
 * Shows a resizable dialog where the user describes what they were doing, and on Send packs that
 * text plus the error page and screenshot files into in-memory files for
 * SupportDiagMailUtil.sendReport. Callers set HtmlPageFile and ScreenshotFileName before showing
 * the form.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MelveLin.util;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Отправка сведений об ошибке в поддержку: описание пользователя, страница ошибки и снимок экрана - архивом к письму.
    /// </summary>
    public class SendDiagInfoForm : Form
    {
        public string ScreenshotFileName { get; set; }
        public string HtmlPageFile { get; set; }
        readonly TextBox description = new TextBox { Multiline = true, Dock = DockStyle.Fill };

        public SendDiagInfoForm()
        {
            Text = "Сообщение об ошибке в службу поддержки";
            Width = 500; Height = 300;
            StartPosition = FormStartPosition.CenterParent;
            Label label = new Label { Text = "Опишите, что Вы делали перед появлением ошибки:", Dock = DockStyle.Top };
            Button send = new Button { Text = "Отправить", Dock = DockStyle.Bottom };
            // The report is sent before DialogResult is set, so the modal dialog closes only after
            // sendReport returns; if it throws, DialogResult stays unset and the dialog stays
            // open.
            send.Click += (s, e) => { sendReport(); DialogResult = DialogResult.OK; };
            // The description box is added first so that it docks last and fills the space left
            // between the top label and the bottom button.
            Controls.AddRange(new Control[] { description, label, send });
        }

        void sendReport()
        {
            var files = new List<MemoryFile> { new MemoryFile("description.txt", Encoding.UTF8.GetBytes(description.Text)) };
            // Null, empty or nonexistent paths are skipped, so the archive may hold only
            // description.txt; only the file name part of each path is kept.
            foreach (string f in new[] { HtmlPageFile, ScreenshotFileName })
                if (!string.IsNullOrEmpty(f) && File.Exists(f)) files.Add(new MemoryFile(Path.GetFileName(f), File.ReadAllBytes(f)));
            SupportDiagMailUtil.sendReport("Ошибка в программе", files);
        }
    }
}
