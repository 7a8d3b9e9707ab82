using System.Drawing;
using System.Windows.Forms;

namespace MelveLin.GUI
{
    /// <summary>
    /// Окно сеанса обмена с сервером: текущее действие, ход текущего сообщения и всего сеанса, журнал; кнопка "Прервать".
    /// </summary>
    public class MailExchangeForm : Form
    {
        public static bool isCancelPressed = false;
        public static bool isExchangeRunning = false;

        public Label StatusLabel;
        public ProgressBar CurrentProggressBar;
        public ProgressBar TotalProgressBar;
        public ListView LogList;

        public MailExchangeForm()
        {
            Text = "Обмен с сервером";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Size = new Size(560, 400);
            StatusLabel = new Label { Left = 10, Top = 8, Width = 530, Height = 20 };
            CurrentProggressBar = new ProgressBar { Left = 10, Top = 30, Width = 530, Height = 16 };
            TotalProgressBar = new ProgressBar { Left = 10, Top = 50, Width = 530, Height = 16 };
            LogList = new ListView { Left = 10, Top = 72, Width = 530, Height = 250, View = View.Details, FullRowSelect = true };
            LogList.Columns.Add("Время", 60);
            LogList.Columns.Add("Событие", 450);
            Button cancel = new Button { Text = "Прервать", Left = 440, Top = 330, Width = 100 };
            cancel.Click += delegate { isCancelPressed = true; };
            Controls.AddRange(new Control[] { StatusLabel, CurrentProggressBar, TotalProgressBar, LogList, cancel });
            CreateHandle(); // журнал и ход обмена пишутся через BeginInvoke и тогда, когда окно не показано (проверка почты)
        }
    }
}
