/*
 * Uses the shared list-selection dialog to pick one report. chooseReport puts each report's title
 * in the single column and the ReportInfo itself in the item's Tag. It returns the selected object
 * cast back to ReportInfo, or null when selectItem's result is not one.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;

namespace Courier.NET.GUI
{
    /// <summary>Список отчетов программы: выбор отчета для формирования</summary>
    public class ReportParamsForm : SelectListItemForm, IReportParamsForm
    {
        public GenericReportPlugin.ReportInfo chooseReport(List<GenericReportPlugin.ReportInfo> reports)
        {
            Text = "Отчеты";
            fillColumns("Отчет");
            list.Columns[0].Width = Width - 40;
            foreach (GenericReportPlugin.ReportInfo r in reports)
                list.Items.Add(new ListViewItem(r.Title) { Tag = r });
            return selectItem() as GenericReportPlugin.ReportInfo;
        }
    }
}
