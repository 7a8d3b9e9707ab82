using System.Windows.Forms;

namespace MelveLin.w7
{
    /// <summary>
    /// Индикатор выполнения, который в Windows 7 дублирует ход операции на кнопке окна в панели задач.
    /// Где такой панели нет, ход операции показывается в заголовке окна ContainerControl.
    /// </summary>
    public class Windows7ProgressBar : ProgressBar
    {
        private bool showInTaskbar;
        private string containerTitle;

        public ContainerControl ContainerControl { get; set; }

        public bool ShowInTaskbar
        {
            get { return showInTaskbar; }
            set
            {
                Form f = ContainerControl as Form;
                if (f != null && value && !showInTaskbar) containerTitle = f.Text;
                if (f != null && !value && showInTaskbar && containerTitle != null) f.Text = containerTitle;
                showInTaskbar = value;
            }
        }

        public new int Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                Form f = ContainerControl as Form;
                if (showInTaskbar && f != null && containerTitle != null && Maximum > 0)
                    f.Text = (100 * value / Maximum) + "% - " + containerTitle;
            }
        }
    }
}
