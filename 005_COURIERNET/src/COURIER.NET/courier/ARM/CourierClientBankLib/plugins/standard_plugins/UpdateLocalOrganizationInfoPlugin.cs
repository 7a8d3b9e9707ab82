/*
 * Plugin action that refreshes every active account linked to the local organization's card. It
 * loads the non-deleted, non-blocked abonent records that share that card id. Each record that is
 * a server-side type with a portal URL gets updateLocalAbonentInfo(true), with a progress form
 * shown along the way. At the end it reports the accounts that were updated and the total count,
 * or a warning if none were.
 */
using System;
using System.Linq;
using System.Text;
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
    public class UpdateLocalOrganizationInfoPlugin : IActionPlugin
    {
        #region IActionPlugin Members

        public bool execute(GenericArmEngine engine, string parameter)
        {
            var courierEngine = engine as CourierEngine;
            var cbOurAbonent = courierEngine.LocalOrganization;
            // The record list is filtered by the card id, passed as @param1.
            var cbAbonents = AGenericDBRecord.getAll<CourierAbonent>("ABN_CARD_ID=@param1 AND ABN_DELETED=0 AND ABN_BLOCKED=0", "ABN_ID", cbOurAbonent.CardId);
            StringBuilder sbAbnUpdated = new StringBuilder();
            int count = 0;
            GenericArmGUI.showProgressForm("Обновление учетных данных", 0);
            for (int i = 0; i < cbAbonents.Count; i++)
            {
                CourierAbonent abn = CourierAbonent.createSpecialAbonent(cbAbonents[i]);
                if (CourierAbonent.serverSideAbnTypes.ContainsKey(abn.type) && !string.IsNullOrEmpty(abn.getWebPortalUrl()))
                {
                    try
                    {
                        // Integer percentage based on the loop index over all records. With 4
                        // records, i = 2 gives 50. The form never reaches 100 inside the loop.
                        GenericArmGUI.showProgressForm("Обновление учетных данных", 100 * i / cbAbonents.Count);
                        string shortTitle = "[" + abn.type + "][" + abn.code + "]" + abn.Name;
                        GenericArmGUI.showSubProgress(shortTitle);
                        bool bRet = abn.updateLocalAbonentInfo(true);
                        if (bRet)
                            sbAbnUpdated.AppendLine(shortTitle);
                        // Counts every attempt that did not throw, even when bRet is false. The
                        // reported total can therefore exceed the number of titles listed.
                        count++;
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the loop continues; that record is neither
                        // counted nor listed.
                        RennefenLogger.error("Ошибка обновления учетной записи", ex);
                    }
                }
            }
            GenericArmGUI.hideProgressForm();
            if (count == 0)
            {
                CourierGUI.Instance.showWarningMessage("Не обновлено ни одной учетной записи");

            }
            else
            {
                CourierGUI.Instance.showMessage(String.Format("Обновлены следующие связанные учетные записи:\r\n{0}(всего {1})",
                    sbAbnUpdated.ToString(), count));
            }
            // Returns true if at least one update was attempted without an exception.
            return count > 0;
        }
        #endregion
    }
}
