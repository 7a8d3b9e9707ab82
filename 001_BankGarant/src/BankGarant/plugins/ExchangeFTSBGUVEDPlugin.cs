/*
 * Handles an incoming FTS decision on a guarantee (code "Решение") and answers it with an outgoing
 * receipt document. processExtra validates the file against an XSD, finds the sent original by the
 * GUID in ИдИсхДокум, checks the detached signature, and copies decision, reason and date as
 * headers onto both the decision and the original, setting the original's extended state. Problems
 * raised as FTSExceptionWithCode are caught, and their code and message go into the receipt built
 * by createConfirmation; any other exception escapes to processIncoming, which marks a processing
 * error, and then no receipt is made. The errCode, errMsg and edSize fields carry results from
 * processExtra to createConfirmation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using System.Windows.Forms;
using MelveLin.GUI;
using CourierPluginBank.util;

namespace CourierPluginBank.plugins
{
    [CourierDocPlugin]
    public class ExchangeFTSBGUVEDPlugin : ExchangeFTSBGDocPlugin
    {
        /// <summary>
        /// Code "00" with an empty message means success; both are overwritten only when an
        /// FTSExceptionWithCode is caught.
        /// </summary>
        private String errCode = "00";
        private String errMsg = "";

        /// <summary>
        /// Byte length of the file taken from the archive, reported in the receipt; it stays 0 if
        /// processExtra fails before measuring.
        /// </summary>
        private int edSize = 0;

        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "Решение";
            isSignatureNeeded = true;
            isHandlingUnknownCertificatesAllowed = true;
            docExchangeExtraSettingsTag = "FTS";
        }

        protected override void processExtra(byte[] content)
        {
            CourierDocument orig = null;
            int confirmationId;
            try
            {
                edSize = content.Length;
                RennefenLogger.info("Обрабатываем входящее решение (EDBG) " + document.filename);
                // The XSD check runs on the raw archive bytes; a non-empty error list, joined one
                // error per line, becomes code "01".
                List<String> errors = XmlUtil.xsdCheck(new MemoryStream(content), "XDesc/БанкГарантия_уведомления_v2_Schema.xsd");
                if (errors.Count > 0)
                    throw new FTSExceptionWithCode("Ошибка проверки по схеме:\r\n" + TextUtils.getCommaSeparatedList(errors, false, "\r\n"), "01");
                XmlDocument doc = new XmlDocument();
                content = document.getDocContent(); //maybe it has been converted?
                doc.Load(new MemoryStream(content));
                string id = XmlUtil.getAttrValue(doc.DocumentElement, "ИдИсхДокум");
                orig = findOriginalDocument(id);
                if (orig == null)
                    throw new FTSExceptionWithCode("Не обнаружен исходный документ по идентификатору " + id, "99");
                // The link is saved before the signature check, so it remains even when that check
                // rejects the message.
                document.relatedDocId = document.relatedOriginalDocId = orig.Id;
                document.update();
                RennefenLogger.info("Привязали к исходному " + orig.filename);
                try
                {
                    checkSignature(content);
                }
                catch (FTSExceptionWithCode)
                {
                    throw;  //otherwise, it will be treated as an ordinary exception code 03
                }
                catch (Exception ex)
                {
                    throw new FTSExceptionWithCode("Ошибка проверки ЭЦП: " + ex.Message, "03");
                }
                string decision = XmlUtil.getAttrValue(doc.DocumentElement, "Решение");
                string reason = XmlUtil.getAttrValue(doc.DocumentElement, "Причина");
                string decisionDate = TextUtils.convertYMD2DMY(XmlUtil.getAttrValue(doc.DocumentElement, "ДатаРеш"));
                // Only the value "2" counts as acceptance; any other value, such as "1" or an
                // empty attribute, takes the rejection branch and also records the reason in the
                // original's history.
                ok = decision == "2";

                XmlNode xnd = document.getDocumentXmlNode();
                document.addXmlDocHeader(xnd, "Решение", decision, true);
                document.addXmlDocHeader(xnd, "Причина", reason, true);
                document.addXmlDocHeader(xnd, "ДатаРеш", decisionDate, true);
                document.updateDocContentXML(xnd.OwnerDocument);

                if (ok)
                {
                    orig.updateDocExtState("EOD_UU");
                    orig.addDocHistoryItem("INFO", "MAIL", "Получено уведомление об приеме, документ ПРИНЯТ", document.Id);
                }
                else
                {
                    orig.updateDocExtState("EOD_ERROR");
                    orig.addDocHistoryItem("WARN", "MAIL", "Получено уведомление об отказе, документ ОТВЕРГНУТ", document.Id);
                    orig.addDocHistoryItem("WARN", "MAIL", reason);
                }

                //дублируем заголовки в исходный документ
                xnd = orig.getDocumentXmlNode();
                orig.addXmlDocHeader(xnd, "Решение", decision, true);
                orig.addXmlDocHeader(xnd, "Причина", reason, true);
                orig.addXmlDocHeader(xnd, "ДатаРеш", decisionDate, true);
                orig.updateDocContentXML(xnd.OwnerDocument);
            } //try main block
            catch (FTSExceptionWithCode ex)
            {
                // Catching only the coded exception lets control continue to the receipt below, so
                // a receipt is produced both on success and on a coded error; its Результат header
                // is "0" only while errMsg stays empty.
                errCode = ex.ErrorCode;
                errMsg = ex.Message;
            }
            //в квитанции id нашего решения - document.Id - чтобы связать квитанцию с решением
            //а id исходного сообщения - отдельно
            confirmationId = createConfirmation();
            //квитанция не может создаться без решения, но решение может создаться без квитанции (если входной параметр - не решение)
            if (orig != null && confirmationId != 0)
            {
                orig.addDocHistoryItem("INFO", "MAIL", "Сформирована квитанция на полученное решение", confirmationId);
            }
        }

        /// <summary>
        /// Builds the receipt XML through FTSKvitGenerator and stores it as a new outgoing service
        /// document "КвитанцияНаРешение" from the local organization to the decision's sender,
        /// named "K" plus the decision's file name, e.g. "KED1.xml" for "ED1.xml". relatedDocId
        /// points at the decision, and relatedOriginalDocId copies the decision's own link, which
        /// processExtra sets only when the original was found.
        /// </summary>
        private int createConfirmation()
        {
            //генерация xml
            XmlDocument doc = FTSKvitGenerator.generateKvit("ED", document.filename, edSize, errCode, errMsg);
            byte[] xmlKvit = XmlUtil.getXmlByteArray(doc, Encoding.UTF8, false);
            //доки
            CourierDocument d = new CourierDocument(engine.getDBConnection(), engine);
            d.init("ФТСБГ", "КвитанцияНаРешение", "", "K" + document.filename, "Квитанция на решение", engine.LocalOrganization.Id, document.sender.Id, "CRYPTED");
            XmlNode xnd = d.getDocumentXmlNode();
            d.addXmlDocHeader(xnd, "Результат", errMsg == "" ? "0" : "1", true);
            if (errMsg != "")
                d.addXmlDocHeader(xnd, "Ошибка", errMsg, true);
            d.isIncoming = false;
            d.isServiceMessage = true;
            d.transferDate = DateTime.Now;
            d.relatedOriginalDocId = document.relatedOriginalDocId;
            d.relatedDocId = document.Id;
            // The file is written under the id returned by insert, so insert has to come first;
            // the same id is returned so processExtra can log the receipt in the original's
            // history.
            int id = d.insert();
            d.updateDocContentXML(xnd.OwnerDocument);
            engine.Filestore.writeFile(id, d.filename, xmlKvit);
            return id;
        }

        protected override String generateDescriptionForIncoming()
        {
            return "Решение ФТС";
        }

        /// <summary>
        /// Check the signature of the incoming BG doc and refresh all the SIGNATURES table (so, save all - used for both incoming B incoming-related docs)
        /// </summary>
        /// <param name="content"></param>
        protected virtual void checkSignature(byte[] content)
        {
            // Code "02" only when the message had no ".sign" entry and this plugin demands one;
            // with isSignatureNeeded false a missing signature just leaves no signature record.
            if (signature == null && isSignatureNeeded)
                throw new FTSExceptionWithCode("Не обнаружен файл подписи!", "02");
            //!!delete ALL signatures from the current doc and its UUxml !!
            document.deleteAllSignatures();
            //!!the main content of the doc is not changed, so we can just shove it into UUxml!!
            document.updateDocContentXML(document.generateXmlHeaders());
            if (signature != null)
            {
                //save the new signature
                CourierSignature s = new CourierSignature();
                s.DocId = document.Id;
                s.File = signature;
                SignedCms sCms = null;
                // The detached signature is verified against the content bytes; an exception from
                // it becomes code "03" in the caller. The signer certificate is taken as the first
                // one in the CMS message.
                CryptUtils.checkDetachedSignature(content, signature, out sCms);
                //try to find cert
                String thumbprint = sCms.Certificates[0].Thumbprint;
                CourierCert cert = document.sender.getCertificateByThumbprint(thumbprint);
                X509Certificate2 c = sCms.Certificates[0];
                // handleUnknownCertificate gets a chance to resolve a certificate not registered
                // for the sender; if it still yields null, the signature is stored with zero
                // rights.
                if (cert == null && isHandlingUnknownCertificatesAllowed)
                {
                    //здесь, если сертификат опознан, то пользователю не будет задано ни единого вопроса
                    cert = handleUnknownCertificate(c, document.sender);
                }
                if (cert == null)
                {
                    document.addDocHistoryItem("WARN", "MAIL", "Сертификат ЭП " + thumbprint + " под файлом " + document.filename + " не зарегистрирован за контрагентом " + document.sender.Name + "]!");
                    if (!engine.checkCertificate(c, true))
                        document.addDocHistoryItem("WARN", "MAIL", "Сертификат ЭП " + thumbprint + " под файлом " + document.filename + " просрочен, данный факт игнорирован пользователем!");
                    s.Flags = 0;
                    s.FIO = CryptUtils.getCommonName(c);    //ручками вытаскиваем CN
                }
                else
                {
                    if (cert.IsRevoked)
                        throw new FTSExceptionWithCode("Сертификат " + thumbprint + " более не числится за организацией (отозван)", "03");
                    if (!engine.checkCertificate(cert, true))
                        document.addDocHistoryItem("WARN", "MAIL", "Сертификат ЭП " + thumbprint + " под файлом " + document.filename + " просрочен, данный факт игнорирован пользователем!");
                    s.Flags = cert.SignRights;
                    s.FIO = cert.OwnerFIO;
                }
                s.insert();
                // The signature row is inserted before this check, so a certificate without
                // rights, including each unregistered one whose Flags were set to 0, is recorded
                // and then rejected with code "03".
                if (s.Flags == 0)
                {
                    throw new FTSExceptionWithCode("Ошибка в полномочиях сертификата подписи", "03");
                }
            } //signature != null
        }

        //ищем исходный документ, по ID, указанному в решении, по уже привязанному к только что созданному "решению" отправителю 
        private CourierDocument findOriginalDocument(string idDoc)
        {
            CourierDocument d = null;
            // The decision's recipient is our organization, matched here as the sender of the
            // original, which must still be in state SENT and carry the GUID given in the
            // decision.
            d = CourierDocument.get<CourierDocument>("DOC_SENDER_ABN_ID=@param2 AND DOC_STATE='SENT' AND DOC_GUID=@param1", new object[] { idDoc, document.recipient.Id });
            return d;
        }

    }
}
