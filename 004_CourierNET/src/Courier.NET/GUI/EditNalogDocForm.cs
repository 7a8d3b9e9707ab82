/*
 * Lets the user edit a document file as text. editDocument decodes the bytes with the given
 * encoding, shows the dialog modally and, on Save, re-encodes the edited text into content.
 * checkDocument validates the current text-box contents as XML when the text begins with '<'. It
 * reports a parse error in a message box and returns false.
 */
using System.Text;
using System.Windows.Forms;
using System.Xml;
using MelveLin.engine;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Прямое редактирование текста файла документа; по ОК текст проверяется как XML (для xml-файлов) и возвращается в кодировке файла.
    /// </summary>
    public class EditNalogDocForm : Form
    {
        readonly TextBox text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, AcceptsTab = true };
        /// <summary>
        /// Holds the parse message from the last checkDocument call, or null when it passed.
        /// </summary>
        string checkError;

        public EditNalogDocForm()
        {
            Width = 800; Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button ok = new Button { Text = "Сохранить", DialogResult = DialogResult.OK, Width = 100 };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Width = 100 };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.AddRange(new Control[] { text, buttons });
            CancelButton = cancel;
        }

        public bool editDocument(IGenericArmDocument doc, ref byte[] content, Encoding enc)
        {
            // The bytes are decoded with the caller's encoding; on Save they are replaced through
            // ref in the same encoding.
            text.Text = enc.GetString(content);
            if (ShowDialog() != DialogResult.OK) return false;
            content = enc.GetBytes(text.Text);
            return true;
        }

        /// <summary>XML-файл должен читаться как XML; ошибка показывается пользователю</summary>
        public bool checkDocument(byte[] content)
        {
            checkError = null;
            // Text whose first non-blank character is not '<' is treated as non-XML and always
            // passes.
            if (!text.Text.TrimStart().StartsWith("<")) return true;
            try { new XmlDocument().LoadXml(text.Text); }
            catch (XmlException ex) { checkError = ex.Message; }
            if (checkError != null) MessageBox.Show(this, "Ошибка в XML: " + checkError, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return checkError == null;
        }
    }
}
