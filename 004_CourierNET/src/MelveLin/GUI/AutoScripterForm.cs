/*
 * Runs a typed automation script through the engine one line at a time, with a Stop button that
 * cancels it between lines. runScript sets the shared AutoScripterSettings flags so other code can
 * tell that a script is running. Each line is handled as a pause, a '#' web action or an ordinary
 * action, and both flags are cleared when the script ends.
 */
using System;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.util;

namespace MelveLin.GUI
{
    /// <summary>
    /// Скрипт автоматизации: строки - коды действий с параметрами (или ссылки "#cc_..."), "PAUSE мс", ";" - комментарий.
    /// Пока скрипт идет, диалоги действий не показываются; "Прервать" останавливает его после текущей строки.
    /// </summary>
    public class AutoScripterForm : Form
    {
        private TextBox scriptBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false };

        public AutoScripterForm()
        {
            Text = "Автоматизация";
            Width = 600; Height = 400;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button stop = new Button { Text = "Прервать" }, run = new Button { Text = "Выполнить" };
            // This only sets a flag; runScript sees it before the next line because it pumps
            // messages after each one.
            stop.Click += (s, e) => AutoScripterSettings.IsAutoScripterCancelled = true;
            run.Click += (s, e) => runScript(scriptBox.Lines);
            buttons.Controls.AddRange(new Control[] { stop, run });
            Controls.Add(scriptBox);
            Controls.Add(buttons);
        }

        public static void runScript(string[] lines)
        {
            GenericArmEngine engine = GenericArmEngine.Instance;
            // Cleared first so that a cancel left over from an earlier run does not stop this run
            // at its first line.
            AutoScripterSettings.IsAutoScripterCancelled = false;
            AutoScripterSettings.IsAutoScriptRunning = true;
            try
            {
                foreach (string ln in lines)
                {
                    if (AutoScripterSettings.IsAutoScripterCancelled) break;
                    string command = ln.Trim();
                    // Lines are trimmed first, so an indented ';' line is still skipped.
                    if (command == "" || command.StartsWith(";")) continue;
                    RennefenLogger.info("=======" + command + "========");
                    // "PAUSE 500" sleeps 500 ms on the calling thread, which is the UI thread when
                    // the script is started from the form. A non-numeric value throws and ends the
                    // script.
                    if (command.StartsWith("PAUSE ")) System.Threading.Thread.Sleep(Int32.Parse(command.Substring(6)));
                    else if (command.StartsWith("#")) engine.performWebAction(command);
                    else engine.performAction(command);
                    // Lets the Stop click and repaints be processed between lines.
                    Application.DoEvents();
                }
            }
            finally
            {
                // The finally clears both flags even when an action throws, so later code does not
                // see a script as still running.
                AutoScripterSettings.IsAutoScriptRunning = false;
                AutoScripterSettings.IsAutoScripterCancelled = false;
            }
        }
    }
}
