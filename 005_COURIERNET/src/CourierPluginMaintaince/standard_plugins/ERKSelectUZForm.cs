/*
 * Dialog that lists accounts, all checked at first, and on the OK button collects the subject
 * identifiers of the checked ones into selectedCards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Courier.NET.DB;

namespace CourierPluginMaintaince.standard_plugins
{
    /// <summary>Выбор учетных записей регистрационной карты для импорта (все отмечены); выбранные - по идентификатору абонента</summary>
    public class ERKSelectUZForm : Form
    {
        readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        public List<string> selectedCards = new List<string>();

        public ERKSelectUZForm()
        {
            Width = 500; Height = 300;
            StartPosition = FormStartPosition.CenterParent;
            Button ok = new Button { Text = "Импортировать", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // selectedCards is only replaced on this click, so a dialog closed any other way
            // leaves it as the empty list it started as.
            ok.Click += (s, e) => selectedCards = list.CheckedItems.Cast<Item>().Select(i => i.Abn.subjectIdentifier).ToList();
            // The list is added before the bottom-docked button, so it fills only the space the
            // button leaves.
            Controls.AddRange(new Control[] { list, ok });
            AcceptButton = ok;
        }

        public void fill(List<CourierAbonent> abns)
        {
            foreach (CourierAbonent a in abns) list.Items.Add(new Item { Abn = a }, true);
        }

        class Item
        {
            public CourierAbonent Abn;
            public override string ToString() { return Abn.type + " " + Abn.code + " " + Abn.Name; }
        }
    }
}
