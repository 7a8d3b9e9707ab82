/*
 * Builds an HTML information-request page from a list of sent documents, saves it to the temp
 * folder and shows it in a modal viewer. For each sent document, createIs reads its file name,
 * GUID and transfer date, plus a container name from getContainerName, and appends one HTML block.
 * The blocks and a sender line replace the ###docs### and ###from### placeholders in a template
 * read in code page 1251. The result is written to a fixed temp file, which the viewer then loads.
 * The support e-mail and phone in the user message are read from settings when the class is
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.engine;
using MelveLin.GUI;
using Courier.NET.GUI;

namespace Courier.NET.Utils {
    public class ISRequestHelper {
        /// <summary>
        /// Relative to the application startup folder; getAbnTypeRelatedFileName can map it to a
        /// variant for the current subscriber type before it is opened.
        /// </summary>
        private static string BASE_DOCUMENT = "/html/ISRequest.htm";
        /// <summary>
        /// Static initializers run once per process, so later changes to the SupportIS settings
        /// only appear after a restart; an empty default yields an empty address in the message.
        /// </summary>
        private static string emailForMessage = CourierEngine.Instance.getSetting("SupportIS", "Email", "");
        private static string phoneForMessage = CourierEngine.Instance.getSetting("SupportIS", "Phone", "");

        public static void createIs(List<IGenericArmDocument> documents) {
            string from = "От " + CourierEngine.Instance.LocalOrganization.Name + " | " + CourierEngine.Instance.LocalOrganization.code;
            StringBuilder docs = new StringBuilder();

            // Builds one <p> block per qualifying document; if no document qualifies, ###docs###
            // is replaced with an empty string.
            for (int i = 0; i < documents.Count; ++i) {
                // The state must equal "SENT" exactly, case included; every other state is
                // skipped.
                if (documents[i].state != "SENT")
                    continue;
                string fn = documents[i].filename;
                // These casts need DOC_GUID to hold a string and DOC_TRANSFER_DATE to hold a
                // DateTime; anything else, a missing key or a null date throws before any HTML is
                // written.
                string docGUID = (string)documents[i].dbFields["DOC_GUID"];
                string dt = ((DateTime)documents[i].dbFields["DOC_TRANSFER_DATE"]).ToShortDateString();
                // Each sent item must really be a CourierDocument, or the cast throws.
                string cn = getContainerName((CourierDocument)documents[i]);
                
                docs.Append("<p>");
                docs.Append("<span>Имя файла: " + fn + "</span>");
                docs.Append("<ul style=\"border-bottom: 1px solid #000000;\">");
                // The GUID and container lines are left out when blank, but the sending date line
                // is always written.
                if(!String.IsNullOrWhiteSpace(docGUID))
                    docs.Append("<li>Ид-р ДО: " + docGUID + "</li>");
                if(!String.IsNullOrWhiteSpace(cn))
                    docs.Append("<li>Имя транспортного контейнера: " + cn + "</li>");
                docs.Append("<li>Дата отправки: " + dt + "</li>");
                docs.Append("</ul>");
                docs.Append("</p>");
            }

            string content = docs.ToString();

            string path = CourierEngine.Instance.getAbnTypeRelatedFileName(Application.StartupPath + BASE_DOCUMENT);
            // Template and output both use code page 1251, so the Cyrillic text keeps the same
            // encoding through the round trip.
            StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1251));
            var infoFile = new StringBuilder(sr.ReadToEnd());
            infoFile.Replace("###from###", from);
            infoFile.Replace("###docs###", content);
            sr.Close();
            // Always overwrites the same temp file, so each call replaces the previous request.
            StreamWriter sw = new StreamWriter(GenericArmEngine.TempPath + "/IsRequestTmp.htm", false, Encoding.GetEncoding(1251));
            sw.Write(infoFile);
            sw.Close();
            using (var doc = new ViewDocForm()) {
                doc.Text = "Просмотр документа Информационная справка";
                GenericArmGUI.navigate(doc.WebBrowser, "file://" + GenericArmEngine.TempPath + "/IsRequestTmp.htm");
                // The instructions are shown before ShowDialog, so the user sees the message first
                // and then the prepared page.
                CourierEngine.Instance.getGUI()
                                   .showMessage("Файл Информационной справки подготовлен!\r\n" +
                                                "Пожалуйста, ознакомьтесь с ним, подпишите и поставьте печать организации.\r\n" +
                                                "Отправьте подготовленный Запрос на эл. адрес " + emailForMessage + " или по факсу " + phoneForMessage + ".");

                doc.ShowDialog();
            }
        }

        /// <summary>
        /// For a local organization of type "Страхователь", the name is built as
        /// localCode_subjectId_GUID.zip; for any other type, it is read from the MailAttachmentName
        /// header of the document XML.
        /// </summary>
        private static string getContainerName(CourierDocument document) {
            if (CourierEngine.Instance.LocalOrganization.type == "Страхователь")
                return CourierEngine.Instance.LocalOrganization.code + "_" + getSubjectIdentifier(document.getRecipient()) + "_" + document.GUID + ".zip";
            else
                return document.getXmlDocHeader(document.getDocumentXmlNode(), "MailAttachmentName");
        }

        private static string getSubjectIdentifier(CourierAbonent abn) {
            // Recipients of type "УДЦ", matched case-insensitively, supply their subjectIdentifier
            // directly; all others use the first 7 characters of their code, e.g. "1234567890"
            // gives "1234567", and a shorter code throws with the recipient's name and code.
            if (abn.type.Equals("УДЦ", StringComparison.OrdinalIgnoreCase)) return abn.subjectIdentifier;
            else {
                if (abn.code.Length < 7) throw new Exception("Код участка " + abn.Name + " [" + abn.code + "] имеет длину менее 7 символов!");
                return abn.code.Substring(0, 7);
            }            
        }
    }
}
