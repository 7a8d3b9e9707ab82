/*
 * Shows the format-check errors in a list above the checked text, and selecting an error
 * highlights its line in the text. The caller reads the dialog result: OK to go on despite the
 * errors, Cancel to stop.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using com.rennefen.mns.formatchecker.intf;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Результат форматного контроля: список ошибок (строка, позиция, код, описание) и текст файла;
    /// выбор ошибки переводит к её строке. ОК - продолжить несмотря на ошибки, Отмена - прервать.
    /// </summary>
    public class CheckResultForm1 : Form
    {
        public Button okBtn = new Button { Text = "Продолжить", DialogResult = DialogResult.OK, Width = 110 };
        public Button cancelBtn = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Width = 110 };

        public CheckResultForm1(string text, List<IMNSFormatError> errors)
        {
            Width = 800; Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            TextBox content = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = text };
            ListView list = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Top, Height = 200 };
            // The description column is 500 wide and the rest are 70.
            foreach (string c in new[] { "Строка", "Позиция", "Код", "Описание" }) list.Columns.Add(c, c == "Описание" ? 500 : 70);
            // A null error list shows an empty table.
            foreach (IMNSFormatError e in errors ?? new List<IMNSFormatError>())
                list.Items.Add(new ListViewItem(new[] { "" + e.getErrorLine(), "" + e.getErrorCol(), e.getErrorCode(), e.getErrorDesc() }) { Tag = e });
            list.SelectedIndexChanged += (s, e) =>
            {
                if (list.SelectedItems.Count == 0) return;
                int line = ((IMNSFormatError)list.SelectedItems[0].Tag).getErrorLine() - 1;
                if (line < 0 || line >= content.Lines.Length) return;
                content.SelectionStart = content.GetFirstCharIndexFromLine(line);
                content.SelectionLength = content.Lines[line].Length;
                content.ScrollToCaret();
            };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow, Cancel sits at the right edge and OK to its left.
            buttons.Controls.AddRange(new Control[] { cancelBtn, okBtn });
            // Docking is applied from the last-added control backwards, so the buttons and list
            // claim their edges before the text box fills the rest.
            Controls.AddRange(new Control[] { content, list, buttons });
            AcceptButton = okBtn;
            CancelButton = cancelBtn;
        }
    }
}
