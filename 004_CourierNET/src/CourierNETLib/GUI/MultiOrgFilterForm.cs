/*
 * Loads the undeleted, unblocked abonents of the local organization's type, sorted by name, into a
 * checklist where all of them start checked. Each check change asks the main GUI to rebuild the
 * document list, and getSelectedAbonents maps the checked positions back to the loaded records.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelveLin.DB;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;

namespace CourierNETLib.GUI
{
    /// <summary>
    /// Режим просмотра всех организаций: отмеченные здесь организации текущего типа попадают в список документов.
    /// </summary>
    public class MultiOrgFilterForm : Form
    {
        private CheckedListBox orgsBox = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private List<CourierAbonent> orgs;

        public MultiOrgFilterForm()
        {
            Text = "Фильтр организаций";
            Width = 360; Height = 400;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            orgs = AGenericDBRecord.getAll<CourierAbonent>("ABN_TYPE=@param1 AND ABN_DELETED=0 AND ABN_BLOCKED=0", "ABN_NAME", CourierEngine.Instance.LocalOrganization.type);
            foreach (CourierAbonent a in orgs) orgsBox.Items.Add("[" + a.code + "] " + a.Name, true);
            // ItemCheck fires before the checked state changes; BeginInvoke delays the refresh
            // until the new state is applied.
            orgsBox.ItemCheck += (s, e) => BeginInvoke(new MethodInvoker(CourierGUI.Instance.refreshDocList));
            Controls.Add(orgsBox);
        }

        public List<CourierAbonent> getSelectedAbonents()
        {
            // The list positions match orgs because items were added in the same order and never
            // re-sorted.
            return orgsBox.CheckedIndices.Cast<int>().Select(i => orgs[i]).ToList();
        }
    }
}
