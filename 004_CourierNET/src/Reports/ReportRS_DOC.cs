/*
 * Variant of the ReportRS_STAT report whose filter segment is a single KND condition; it replaces
 * the base segment entirely, so no period-type condition is added.
 */
using System;
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.engine;
using Courier.NET.DB;
using Courier.NET.GUI;
using System.Xml.XPath;

namespace Courier.NET.Reports
{
    public partial class ReportRS_DOC : ReportRS_STAT
    {
        protected override string getFilteredSegment() 
        {
            var ret = "";

            if (!string.IsNullOrWhiteSpace(tbOKUD.Text))
            {
                // Doubling quotes keeps user text inside the SQL literal, so a'b becomes 'a''b'.
                ret += string.Format(" AND [КНД] = '{0}'", tbOKUD.Text.Trim().Replace("'", "''"));
                filterList.Add(lblOKUD.Text + " " + tbOKUD.Text.Trim());
            }

            return ret;
        }
    }
}
