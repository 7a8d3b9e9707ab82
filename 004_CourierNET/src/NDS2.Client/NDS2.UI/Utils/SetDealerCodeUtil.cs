using MelveLin.DB;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.GUI;
using System;
using System.IO;

namespace Courier.NET.Utils {
    public static class SetDealerCodeUtil {
        /// <summary>
        /// Производит чтение файла SetDealerCode.txt и запись в конфигурационный файл настроек
        /// </summary>
        public static void setDealerCode() {
            string fileName = "SetDealerCode.txt";
            bool dealerCodeChanged = false;
            if (File.Exists(fileName)) {
                dealerCodeChanged = setDealerCode(fileName);

                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Возвращает true, если найден код дилера
        /// </summary>
        private static bool setDealerCode(String fname) {
            // @param1 is false for both the blocked and the deleted flag. Only НП, ПФР and
            // Респондент abonents take part.
            var partners = AGenericDBRecord.select<GenericDBRecord>(
                    @"SELECT ABN_IDENTIFIER FROM ABONENTS WHERE  (ABN_TYPE=@param2 OR ABN_TYPE=@param3 OR ABN_TYPE=@param4) AND ABN_BLOCKED=@param1 AND ABN_DELETED=@param1",
                    new object[] {false, "НП", "ПФР", "Респондент"});
            var dealers = SimplePropertiesReader.readProperties(fname);
            //перебор полученных обо участников, поиск кода дилера среди полученных дилеров и его запис в конфигурацию.
            foreach (GenericDBRecord rec in partners) {
                string code = ((AGenericDBRecord)rec).dbFields["ABN_IDENTIFIER"].ToString();
                // The first abonent whose identifier is a key in the file wins; its value is saved
                // as OnlineService/ReissueCertPartner, and later matches are ignored.
                if (dealers.ContainsKey(code)) {
                    CourierEngine.Instance.setSetting("OnlineService", "ReissueCertPartner", dealers[code]);
                    CourierEngine.Instance.saveSettings();
                    return true;
                }
            }
            return false;
        }
    }
}
