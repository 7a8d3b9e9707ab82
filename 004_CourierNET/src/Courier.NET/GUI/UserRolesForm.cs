/*
 * Edits which program actions each user role may perform. On Load the checklist gets every action
 * tag name in alphabetical order, and the role list gets every CourierUserRole ordered by name,
 * with the first selected. Moving between roles first stores the checked actions into the role
 * being left (keep), then checks the boxes of the new one (show). Closing with OK stores the
 * current role once more and calls update on every role in the list; closing otherwise writes
 * nothing.
 */
using System.Linq;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.DB;
using MelveLin.engine;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Полномочия ролей (USER_ROLES): слева роли, справа действия программы; отмеченные действия роли сохраняются по ОК.
    /// </summary>
    public class UserRolesForm : Form
    {
        public CourierEngine Engine { get; set; }
        readonly ListBox roles = new ListBox { Dock = DockStyle.Left, Width = 200 };
        readonly CheckedListBox actions = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        /// <summary>
        /// The role the checklist currently shows. keep writes into it, so it must still point to
        /// the old role when the selection changes.
        /// </summary>
        CourierUserRole current;

        public UserRolesForm()
        {
            Text = "Полномочия ролей";
            Width = 600; Height = 450;
            StartPosition = FormStartPosition.CenterParent;
            Button ok = new Button { Text = "ОК", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { actions, roles, ok });
            AcceptButton = ok;
            // keep has to run before show: show replaces current, and the edits to the outgoing
            // role would otherwise be lost.
            roles.SelectedIndexChanged += (s, e) => { keep(); show(roles.SelectedItem as CourierUserRole); };
            FormClosing += (s, e) => { if (DialogResult == DialogResult.OK) { keep(); foreach (CourierUserRole r in roles.Items) r.update(); } };
            Load += (s, e) =>
            {
                foreach (GenericArmAction a in GenericArmEngine.ActionList.Actions.OrderBy(a => a.actionTagName)) actions.Items.Add(a.actionTagName);
                foreach (CourierUserRole r in AGenericDBRecord.getAll<CourierUserRole>("1=1", CourierUserRole.ROLE_NAME)) roles.Items.Add(r);
                roles.DisplayMember = "Name";
                if (roles.Items.Count > 0) roles.SelectedIndex = 0;
            };
        }

        void show(CourierUserRole role)
        {
            current = role;
            for (int i = 0; i < actions.Items.Count; i++)
                actions.SetItemChecked(i, role != null && role.isActionAllowed((string)actions.Items[i]));
        }

        void keep()
        {
            if (current == null) return;
            current.grantedActions = actions.CheckedItems.Cast<string>().ToList();
            // The lookup map is rebuilt from the list so that both hold the same set of action
            // names.
            current.grantedActionsMap = current.grantedActions.ToDictionary(a => a);
        }
    }
}
