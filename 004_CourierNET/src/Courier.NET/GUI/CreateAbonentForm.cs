/*
 * Dialog that inserts a new abonent with a type, name, code and optional e-mail. The type list
 * comes either from the constructor argument or from the distinct types already in the database
 * merged with the local types. A preset type from setSelectedAbnType is added if missing and
 * preselected. On a valid Create the record is inserted at once and left in createdAbonent for the
 * caller; on Cancel createdAbonent stays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Создание абонента (организации): тип, наименование, код, e-mail. Созданный абонент - в createdAbonent,
    /// его карточку затем открывает вызывающий код.
    /// </summary>
    public class CreateAbonentForm : Form
    {
        public CourierEngine Engine;
        public CourierAbonent createdAbonent;
        private List<string> types;
        private string selectedType;
        private ComboBox typeBox = new ComboBox { Left = 120, Top = 10, Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox nameBox = new TextBox { Left = 120, Top = 38, Width = 260 }, codeBox = new TextBox { Left = 120, Top = 66, Width = 260 },
            emailBox = new TextBox { Left = 120, Top = 94, Width = 260 };

        /// <summary>types - допустимые типы; null - все типы, имеющиеся в БД и локальные.</summary>
        public CreateAbonentForm(List<string> types = null)
        {
            this.types = types;
            Text = "Новый абонент";
            Width = 410; Height = 190;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            Button ok = new Button { Text = "Создать", Left = 220, Top = 124 };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Left = 305, Top = 124 };
            ok.Click += (s, e) => create();
            Controls.AddRange(new Control[] { new Label { Text = "Тип:", Left = 10, Top = 13, Width = 105 }, typeBox,
                new Label { Text = "Наименование:", Left = 10, Top = 41, Width = 105 }, nameBox,
                new Label { Text = "Код:", Left = 10, Top = 69, Width = 105 }, codeBox,
                new Label { Text = "E-mail:", Left = 10, Top = 97, Width = 105 }, emailBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Must be called before the form is shown, because OnLoad reads the value.
        /// </summary>
        public void setSelectedAbnType(string abnType)
        {
            selectedType = abnType;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Without a given list, database types are merged with the comma-separated local types
            // after their single quotes are trimmed, so a string like 'X','Y' yields X and Y.
            IEnumerable<string> all = types ?? DBHelper.executeQuery("SELECT DISTINCT ABN_TYPE FROM ABONENTS").Select(r => (string)r["ABN_TYPE"])
                .Union(CourierAbonent.getLocalTypes().Split(',').Select(t => t.Trim('\'')));
            // Empty names are dropped and duplicates removed, which also covers repeats in a
            // caller-supplied list.
            typeBox.Items.AddRange(all.Where(t => t != "").Distinct().ToArray());
            // The preset type is appended when it is not among the known types, so it can still be
            // selected.
            if (selectedType != null && !typeBox.Items.Contains(selectedType)) typeBox.Items.Add(selectedType);
            typeBox.SelectedItem = selectedType;
            // When there is no preset, or it did not match, the first type is chosen if the list
            // has any.
            if (typeBox.SelectedIndex < 0 && typeBox.Items.Count > 0) typeBox.SelectedIndex = 0;
        }

        private void create()
        {
            // Type, name and code are required; e-mail may stay empty.
            if (typeBox.SelectedItem == null || nameBox.Text.Trim() == "" || codeBox.Text.Trim() == "")
            {
                MessageBox.Show(this, "Укажите тип, наименование и код абонента", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            createdAbonent = new CourierAbonent(Engine.getDBConnection())
            {
                type = (string)typeBox.SelectedItem, Name = nameBox.Text.Trim(), code = codeBox.Text.Trim(), email = emailBox.Text.Trim()
            };
            // The record is inserted before the dialog closes, so a caller receiving OK gets a
            // saved abonent.
            createdAbonent.insert();
            DialogResult = DialogResult.OK;
        }
    }
}
