/*
 * Handles an FTS receipt on a single guarantee file (code "КвитБГ"). processExtra reads the
 * converted content, takes the original file name from <ES>, finds the sent original by that name,
 * links the receipt to it, and copies the receipt date and REZ_ES result as headers onto both
 * documents. REZ_ES "0" moves the original to ACCEPTED and any other value to REJECTED, through
 * the priority rule of BankGarantDocPlugin.getStatePriority. Each exception thrown here reaches
 * processIncoming, which marks the receipt as a processing error.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;

namespace CourierPluginBank.plugins
{
    [CourierDocPlugin]
    public class ExchangeFTSKVDocPlugin : ExchangeFTSBGDocPlugin
    {
        /// <summary>
        /// Set by processExtra before the base class asks for the description, so the description
        /// names the file from &lt;ES&gt;.
        /// </summary>
        private String origName = "";
        /// <summary>
        /// Общая инициализация
        /// </summary>
        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "КвитБГ";
        }

        protected override String generateDescriptionForIncoming()
        {
            return "Квитанция ФТС на файл " + origName;
        }

        protected override void processExtra(byte[] content)
        {
            RennefenLogger.info("Обрабатываем входящую квитанцию " + document.filename);
            //разбор по XSD не делаем, т.к. он будет смешан со схемой XSD ДДПСС и слишком громоздок - ни к чему...
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(document.getDocContent())); //используем сконвертированный вариант
            //находим исходный документ
            XmlNode currNode = doc.DocumentElement.getFirstSubnodeByTag("ES");
            if ((currNode == null) || (currNode.InnerText == ""))
                throw new Exception("Не обнаружен или пуст тэг <ES>");
            origName = currNode.InnerText;
            // The original must be in state SENT and have our organization, the receipt's
            // recipient, as its sender.
            CourierDocument orig = CourierDocument.get<CourierDocument>("DOC_FILENAME=@param1 AND DOC_SENDER_ABN_ID=@param2 AND DOC_STATE='SENT'",new Object[] {origName ,document.recipient.Id });
            if (orig == null)
                throw new Exception("Не обнаружен исходный документ по имени " + origName);
            //привязываем к исходному!
            document.relatedOriginalDocId = document.relatedDocId = orig.Id;
            document.update();
            RennefenLogger.info("Привязали к исходному " + orig.filename);
            //квитанция может не успеть загрузиться, и ее доки будут потеряны - это не страшно и не подлежит восстановлению
            currNode = doc.DocumentElement.getFirstSubnodeByTag("REZ_ES");
            if ((currNode == null) || (currNode.InnerText == ""))
                throw new Exception("Не обнаружен или пуст тэг REZ_ES");
            ok = currNode.InnerText == "0";
            // Date parts separated by "/" are rewritten with ".", so "dd/MM/yyyy" plus TIME_KVIT
            // gives the form "dd.MM.yyyy HH:mm:ss".
            string d = doc.DocumentElement.getFirstSubnodeByTag("DATE_KVIT").InnerText.Replace("/", ".") + 
                " " + doc.DocumentElement.getFirstSubnodeByTag("TIME_KVIT").InnerText;
            RennefenLogger.infoDevMode("DATE_KVIT=" + d);
            try
            {
                // The parse only checks the format; on failure a warning is logged and the
                // unparsed text is still stored as ДатаКвит.
                var x = DateTime.ParseExact(d, "dd.MM.yyyy HH:mm:ss", CultureInfo.GetCultureInfo("RU-ru"));
            }
            catch (Exception ex)
            {
                RennefenLogger.warn("Не удалось разобрать дату и время из квитанции: " + ex.Message);
            }
            XmlNode xnd = document.getDocumentXmlNode();
            document.addXmlDocHeader(xnd, "ДатаКвит", d, true);
            // currNode now points at REZ_ES, so this header stores the result code, not the file
            // name from <ES>.
            document.addXmlDocHeader(xnd, "REZ_ES", currNode.InnerText, true);
            document.updateDocContentXML(xnd.OwnerDocument);
            //дублируем заголовки в исходный документ
            xnd = orig.getDocumentXmlNode();
            orig.addXmlDocHeader(xnd, "ДатаКвит", d, true);
            orig.addXmlDocHeader(xnd, "REZ_ES", currNode.InnerText, true);
            orig.updateDocContentXML(xnd.OwnerDocument);
            orig.updateExtStateByPriority(ok ? "ACCEPTED" : "REJECTED", new Func<String, int>(BankGarantDocPlugin.getStatePriority), true);
            if (ok)
                orig.addDocHistoryItem("INFO", "MAIL", "Получена квитанция о приеме гарантии " + d, document.Id);
            else
                orig.addDocHistoryItem("WARN", "MAIL", "Получена квитанция ОБ ОШИБКЕ при приеме гарантии", document.Id);
        }
    }
}
