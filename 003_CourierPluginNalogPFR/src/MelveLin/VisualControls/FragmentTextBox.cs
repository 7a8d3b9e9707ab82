/*
 * Pairs a match-mode list with a text box and builds a parameterized LIKE clause, returning the
 * pattern and a readable description through out parameters. The enum order must match the list
 * item order, because the mode is a direct cast of SelectedIndex.
 */
using System;
using System.Windows.Forms;

namespace MelveLin.VisualControls
{
    /// <summary>
    /// Поле поиска по фрагменту текста: выбор способа сравнения и текст; строит условие SQL LIKE с параметром.
    /// </summary>
    public class FragmentTextBox : UserControl
    {
        public enum TextSearchTypes { во_всех_полях, с_начала, в_конце, точно }

        public TextBox textBox = new TextBox();
        ComboBox typeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110, Dock = DockStyle.Left };

        public event EventHandler TextBoxTextChanged;

        public FragmentTextBox()
        {
            typeBox.Items.AddRange(new object[] { "содержит", "начинается с", "оканчивается на", "совпадает" });
            typeBox.SelectedIndex = 0;
            textBox.Dock = DockStyle.Fill;
            // Re-raises text changes with the whole control as sender.
            textBox.TextChanged += (s, e) => { if (TextBoxTextChanged != null) TextBoxTextChanged(this, e); };
            Controls.Add(textBox);
            Controls.Add(typeBox);
            Height = textBox.Height;
        }

        public TextSearchTypes CurrentSearchType
        {
            get { return (TextSearchTypes)typeBox.SelectedIndex; }
            set { typeBox.SelectedIndex = (int)value; }
        }

        public void setSearchType(TextSearchTypes type)
        {
            CurrentSearchType = type;
        }

        /// <summary>
        /// условие "field LIKE @paramName"; value - значение параметра (с % по способу сравнения),
        /// description - условие словами для пользователя
        /// </summary>
        public string getSQLCondition(string field, string paramName, out string value, out string description)
        {
            // Brackets, percent signs and underscores are bracket-escaped so they match literally;
            // '[' is replaced first so the brackets added later are not escaped again. For example
            // 50%_a becomes 50[%][_]a.
            string text = textBox.Text.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            switch (CurrentSearchType)
            {
                case TextSearchTypes.с_начала: value = text + "%"; break;
                case TextSearchTypes.в_конце: value = "%" + text; break;
                case TextSearchTypes.точно: value = text; break;
                // Contains matching is also the fallback for any index outside the other three
                // modes.
                default: value = "%" + text + "%"; break;
            }
            // The description shows the unescaped text the user typed.
            description = typeBox.Text + " \"" + textBox.Text + "\"";
            return " " + field + " LIKE @" + paramName + " ";
        }
    }
}
