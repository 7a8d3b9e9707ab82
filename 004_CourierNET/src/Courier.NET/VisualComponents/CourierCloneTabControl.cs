using System.Windows.Forms;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Вкладки с повторяющимися (клонированными) разделами документа: вкладки нумеруются по порядку.
    /// </summary>
    public class CourierCloneTabControl : TabControl
    {
        /// <summary>заголовок вкладок (к нему добавляется номер)</summary>
        public string TabTitle { get; set; }

        public void refreshTabNames()
        {
            for (int i = 0; i < TabPages.Count; i++)
                TabPages[i].Text = (string.IsNullOrEmpty(TabTitle) ? "Раздел" : TabTitle) + " " + (i + 1);
        }
    }
}
