/*
 * Plugin action that refreshes the local organization's own account data through
 * updateLocalAbonentInfo. It is offered only when the organization's type is a server-side abonent
 * type and a web portal URL is set.
 */
using System.Windows.Forms;
using MelveLin.engine;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using MelveLin.GUI;
using MelveLin.util;

namespace CourierPluginMaintaince.standart_plugins
{
    [PluginAttribute]
    public class UpdateLocalAbonentInfoPlugin : IActionPluginExt
    {
        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            // The engine must be a CourierEngine; otherwise the as-cast yields null and the next
            // line throws.
            var courierEngine = engine as CourierEngine;
            var cbAbonent = courierEngine.LocalOrganization;
            return cbAbonent.updateLocalAbonentInfo(false);
        }
        #endregion
        #region IActionPluginExt Members

        public bool isAvailableInCurrentMode()
        {
            var cbAbonent = CourierEngine.Instance.LocalOrganization;
            string atype = cbAbonent.type;

            // Both conditions are required: a known server-side type and a non-empty portal URL.
            return CourierAbonent.serverSideAbnTypes.ContainsKey(atype) && !string.IsNullOrEmpty(cbAbonent.getWebPortalUrl());
        }

        #endregion
    }
}
