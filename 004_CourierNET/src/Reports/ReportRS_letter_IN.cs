/*
 * Incoming-letter variant of the letter report that matches the local organization against the
 * recipient column instead of the sender column.
 */
using System.Windows.Forms;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.engine;
using Courier.NET.DB;
using Courier.NET.GUI;

namespace Courier.NET.Reports
{
    public partial class ReportRS_letter_IN : ReportRS_letter
    {
        public ReportRS_letter_IN()
            : base()
        {
            InitializeComponent();

            // Set after InitializeComponent, so this width overrides the size the designer
            // assigns.
            extraConditions.Width = 242;
        }

        protected override string getSenderIdField()
        {
            return "DOC_RECIPIENT_ABN_ID";
        }
    }
}
