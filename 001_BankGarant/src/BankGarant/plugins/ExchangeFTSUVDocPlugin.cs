/*
 * Handles an FTS receipt on a whole archive of guarantees (code "Уведомление"). processExtra reads
 * the archive name from <ARH>, normalizes it to upper case with an ".ARJ" extension, and selects
 * each sent outgoing document whose ArjName header equals it. processKvit then reads REZ_ARH,
 * records it on the receipt and calls changeOrigDocState for each matched document, a step
 * subclasses override to use other states and messages. Finding no matching documents is not an
 * error: the receipt is still processed and no original changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MelveLin.util;
using MelveLin.engine;
using Courier.NET.DB;
using Courier.NET.engine;

//квитанция на пакет с гарантиями

namespace CourierPluginBank.plugins
{
    [CourierDocPlugin]
    public class ExchangeFTSUVDocPlugin : ExchangeFTSBGDocPlugin
    {
        protected String arjName;
        private String result;

        /// <summary>
        /// Общая инициализация
        /// </summary>
        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "Уведомление";
        }

        protected override String generateDescriptionForIncoming()
        {
            return "Квитанция ФТС на архив " + arjName;
        }

        protected override void processExtra(byte[] content)
        {
            RennefenLogger.info("Обрабатываем входящую квитанцию на архив " + document.filename);
            //разбор по XSD не делаем, т.к. он будет смешан со схемой XSD ДДПСС и слишком громоздок - ни к чему...
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(document.getDocContent())); //используем сконвертированный вариант
            //находим исходный документ
            XmlNode currNode = doc.DocumentElement.getFirstSubnodeByTag("ARH");
            if ((currNode == null) || String.IsNullOrEmpty(currNode.InnerText))
                throw new Exception("Не обнаружен тэг <ARH> или его значение пусто!");
            // Examples: "pack1" becomes "PACK1.ARJ", and "pack1.arj" becomes "PACK1.ARJ" without a
            // second extension.
            arjName = currNode.InnerText.ToUpper();
            RennefenLogger.infoDevMode("Получили квитанцию на архив " + arjName);
            //архивы у нас с расширением ARJ
            if (!arjName.EndsWith(".ARJ"))
                arjName += ".ARJ";
            //формируем запрос аналогично выборкам из ДДПСС, ориентируясь на заголовки документов
            string sql = engine.dbAdapter.joinDocHeadersToQuery(
                "SELECT * FROM ${V_OUT_DOCS} WHERE DOC_SENDER_ABN_ID=@param1 AND DOC_STATE='SENT'", new[] { "ArjName" });
            sql = GenericArmFolders.resolveVariables(sql);
            // The header join exposes ArjName as a column of the inner query, so the filter on it
            // is applied in this outer select.
            sql = String.Format("select * from ({0}) as TTTTTT WHERE [ArjName]=@param2", sql);
            RennefenLogger.infoDevMode(sql);
            List<CourierDocument> col = CourierDocument.select<CourierDocument>(sql,
                new Object[] { engine.LocalOrganization.Id, arjName });
            RennefenLogger.infoDevMode("Найдено гарантий, отправленных в данном архиве: " + col.Count);
            processKvit(doc, col);
        }

        protected virtual void processKvit(XmlDocument xml, List<CourierDocument> origDocs)
        {
            XmlNode currNode = xml.DocumentElement.getFirstSubnodeByTag("REZ_ARH");
            if (currNode == null)
                throw new Exception("Не обнаружен тэг <REZ_ARH>");
            // result must be set before the loop, because changeOrigDocState copies it into each
            // original's REZ_ARH header.
            result = currNode.InnerText.ToUpper();
            // Acceptance is the word "ПРИНЯТ" in any letter case or "0"; every other value,
            // including an empty tag, counts as an error.
            ok = result == "ПРИНЯТ" || result == "0";
            RennefenLogger.infoDevMode("REZ_ARH=" + result + ", ok=" + ok);
            XmlNode xnd = document.getDocumentXmlNode();
            document.addXmlDocHeader(xnd, "REZ_ARH", result, true);
            document.updateDocContentXML(xnd.OwnerDocument);
            foreach (CourierDocument orig in origDocs)
            {
                changeOrigDocState(ok, orig);
            }
        }

        protected virtual void changeOrigDocState(bool isOK, CourierDocument origDoc)
        {
            //changing the orig doc state (but NOT touching the bitmapped states)
            RennefenLogger.infoDevMode("Изменяем (при необходимости) статус исходного документа: " + origDoc.filename);
            // DELIVERED or ERROR is passed together with the shared priority function instead of
            // being set directly.
            origDoc.updateExtStateByPriority(isOK ? "DELIVERED" : "ERROR",new Func<String,int>(BankGarantDocPlugin.getStatePriority), true);
            if (isOK)
                origDoc.addDocHistoryItem("INFO", "MAIL", "Получено уведомление о приеме архива", document.Id);
            else
                origDoc.addDocHistoryItem("WARN", "MAIL", "Получено уведомление ОБ ОШИБКЕ при приеме архива", document.Id);
            //дублируем заголовки в исходный документ
            XmlNode xnd = origDoc.getDocumentXmlNode();
            origDoc.addXmlDocHeader(xnd, "REZ_ARH", result, true);
            origDoc.updateDocContentXML(xnd.OwnerDocument);
        }
    }
}
