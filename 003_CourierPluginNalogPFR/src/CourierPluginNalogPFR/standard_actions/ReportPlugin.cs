/*
 * Report action that reuses GenericReportPlugin and only supplies ReportParamsForm as its
 * parameter form.
 */
using Courier.NET.GUI;
using MelveLin.engine;

namespace CourierPluginNalogPFR.standard_actions
{
#pragma warning disable 1591

    [Plugin()]
    public class ReportPlugin : GenericReportPlugin
    {
        protected override IReportParamsForm createReportParamsForm()
        {
            return new ReportParamsForm();
        }
    }
}
#pragma warning restore 1591
