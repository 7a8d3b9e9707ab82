/*
 * Runs a one-time re-link of abonent registration-card ids, driven by the marker file
 * updateAbnId.txt in the application's startup directory. It resets the card id of every abonent
 * of the listed types to its own code. It then applies the code-to-card-id pairs read from the
 * file, deletes the file and refreshes the local organization. On any failure it shows a message
 * and leaves the file in place, so the next call runs the whole update again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveLin.util;
using System.IO;
using System.Windows.Forms;
using Courier.NET.engine;
using Courier.NET.DB;
using MelveLin.GUI;
using Courier.NET.GUI;

namespace Courier.NET.Utils
{
    public class AbnCardIdUpdater
    {
        public static void update()
        {
            String fl = Application.StartupPath + "/updateAbnId.txt";
            if (!File.Exists(fl)) return;

            GenericArmGUI.showProgressForm("Обновление связей регистрационных карт...", -1);

            List<CourierAbonent> abns=CourierEngine.Instance.getLocalAbonents();
            HashSet<String> abnCodes = new HashSet<string>();
            foreach (var abn in abns)
            {
                if (!abnCodes.Contains(abn.code)) abnCodes.Add(abn.code);
            }

            try
            {
                Dictionary<String, String> map=SimplePropertiesReader.readProperties(fl);
                // The blanket reset runs before the per-code updates, so a code listed in the file
                // ends up with the card id from the file, and every other abonent of these types
                // keeps its own code.
                DBHelper.execute("UPDATE ABONENTS SET ABN_CARD_ID=ABN_CODE WHERE ABN_TYPE IN ('НП', 'СверкаКлиент', 'АлкоКлиент')");
                foreach (var abnCode in map.Keys)
                {
                    // Only codes that belong to local abonents are applied; other keys in the file
                    // are silently ignored.
                    if (!abnCodes.Contains(abnCode)) continue;
                    String newAbnCardId = map[abnCode];
                    DBHelper.execute("UPDATE ABONENTS SET ABN_CARD_ID=@param1 WHERE ABN_CODE=@param2", newAbnCardId, abnCode);
                }
                // The marker file is deleted only after all updates succeed, so a successful run
                // is not repeated on the next call.
                File.Delete(fl);
                CourierEngine.Instance.LocalOrganization.refresh();
                GenericArmGUI.hideProgressForm();
            }
            catch (Exception e)
            {
                GenericArmGUI.hideProgressForm();
                MessageBox.Show("Ошибка обновления полей для связи карт абонента (updateAbnId.txt):\r\n"+e.Message + "Вам будет предложено, при необходимости, внести эти данные вручную.");
            }
        }


    }
}
