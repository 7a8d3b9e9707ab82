/*
 * Variant of GetAbonentsInfoPlugin that limits the listing to the local organization's abonent
 * type. It renders the page template abonents_info_abntype.htm and skips the organization's own
 * entries.
 */
#pragma warning disable 1591
using System.Text;
using MelveLin.engine;
using Courier.NET.engine;
using Courier.NET.DB;
using MelveLin.util;
using Courier.NET.GUI;
using System.Windows.Forms;
using MelveLin.GUI;
namespace CourierPluginStandard.standard_actions
{
    [Plugin()]
    public class GetAbonentsInfoByTypePlugin : CourierPluginNalogPFR.standard_actions.GetAbonentsInfoPlugin
    {
        public override bool execute(CourierEngine engine, string parameter)
        {
            // Both fields are set before base.execute runs, so they are in place when the base
            // action uses them.
            currAbnType = CourierEngine.Instance.LocalOrganization.type;
            pagename = "abonents_info_abntype.htm";
            return base.execute(engine, parameter);
        }

        protected override StringBuilder renderMyOrgs(CourierEngine engine, StringBuilder sb1)
        {
            // свои организации не отрисовываем
            return sb1;
        }

    }
}
#pragma warning restore 1591
