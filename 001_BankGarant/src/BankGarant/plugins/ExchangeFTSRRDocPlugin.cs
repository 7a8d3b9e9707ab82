/*
 * Handles the FTS receipt confirming an archive (code "КвитАрхивБГ"), reusing the archive lookup
 * and REZ_ARH parsing of ExchangeFTSUVDocPlugin; only the per-original step differs, moving
 * originals to CONFIRMED or REJECTED.
 */
using System;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;

namespace CourierPluginBank.plugins
{
    [CourierDocPlugin]
    public class ExchangeFTSRRDocPlugin : ExchangeFTSUVDocPlugin
    {
        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "КвитАрхивБГ";
        }

        /// <summary>
        /// Because the base method is not called, REZ_ARH is not copied into the originals by this
        /// override.
        /// </summary>
        protected override void changeOrigDocState(bool isOK, CourierDocument origDoc)
        {
            RennefenLogger.infoDevMode("Изменяем (при необходимости) статус исходного документа: " + origDoc.filename);
            origDoc.updateExtStateByPriority(isOK ? "CONFIRMED" : "REJECTED",new Func<String,int>(BankGarantDocPlugin.getStatePriority), true);
            if (isOK)
                origDoc.addDocHistoryItem("INFO", "MAIL", "Получена квитанция о приеме архива", document.Id);
            else
                origDoc.addDocHistoryItem("WARN", "MAIL", "Получена квитанция ОБ ОШИБКЕ при приеме архива", document.Id);
        }
    }
}
