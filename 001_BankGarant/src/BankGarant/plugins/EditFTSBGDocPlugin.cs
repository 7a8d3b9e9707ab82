/*
 * Lets a user view and edit the bank guarantee notification document of type "ФТСБГ"/"Гарантия".
 * Viewing renders the stored file through a Saxon XSL stylesheet loaded from the application's xml
 * folder. Editing chooses between the structured form editor and a raw XML editor, depending on
 * whether the stored content carries the form's marker element and was not imported. After a form
 * edit, afterEdit rebuilds the document description from form fields and overwrites the stored
 * file with XML from a BankGarantXmlGenerator, which createGenerator supplies and a subclass may
 * replace.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.VisualComponents;
using MelveLin.util;
using MelveLin.GUI;
using System.Xml;
using CourierPluginBank.util;
using CourierPluginBank.forms;
using MelveLin.engine;

namespace CourierPluginBank.plugins
{
    [CourierDocPlugin]
    public class EditFTSBGDocPlugin : DefaultEditDocPlugin
    {
        /// <summary>
        /// Name of an element whose presence anywhere in the document XML shows the content was
        /// built from the form template; edit falls back to the raw editor when it is absent.
        /// </summary>
        protected String markerTagForEditor;

        /// <summary>
        /// Общая инициализация
        /// </summary>
        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "Гарантия";
            markerTagForEditor = "НомерГарант";
            directEditWarningMsg = "Прямое редактирование документов формализованной отчетности КАТЕГОРИЧЕСКИ НЕ РЕКОМЕНДУЕТСЯ!\r\n" +
               "Помните, что ручное редактирование некоторых параметров (обычно, атрибуты корневого тэга) НЕ ДОПУСКАЕТСЯ, так как приведет к практически гарантированному отказу в приеме документа.";
        }

        public override void view()
        {
            // The stylesheet is read from disk on every call, so a missing file under the startup
            // path's xml folder surfaces here as an exception from File.ReadAllBytes.
            String xsltPath = "ФТСБГ_Гарантия.xsl.saxon";
            byte[] content = document.getFile();
            byte[] xslt = File.ReadAllBytes(Application.StartupPath + "/xml/" + xsltPath);
            GenericArmGUI.getInstance().showWithSaxon(document, content, xslt, true);
        }

        /// <summary>
        /// Static counterpart of view for callers without a plugin instance; passing content
        /// renders those bytes instead of the stored file, with the document still supplied to the
        /// viewer.
        /// </summary>
        public static void showBG(CourierDocument document, byte[] content = null)
        {
            if (content == null)
                content = document.getFile();
            String xsltPath = "ФТСБГ_Гарантия.xsl.saxon";
            byte[] xslt = File.ReadAllBytes(Application.StartupPath + "/xml/" + xsltPath);
            GenericArmGUI.getInstance().showWithSaxon(document, content, xslt, true);
        }

        /// <summary>
        /// Переопределяем реакцию на редактирование для корректной работы с УВЕДОМЛЕНИЕМ О ГАРАНТИИ
        /// </summary>
        /// <returns></returns>
        public override bool edit()
        {

            //определяем, находится ли данный документ в формате на основе шаблона Словаря или является загруженным
            XmlDocument doc = new XmlDocument();
            String content = document.getDocContentXML();
            doc.LoadXml(content);
            XmlNodeList list = doc.DocumentElement.GetElementsByTagName("Документ");
            XmlNode docnode = list[0];
            // Either condition routes to the raw editor: no marker element means the content was
            // not built from the form template, and Источник="IMPORTED" on the first Документ
            // element marks a loaded file even if it happens to contain the marker.
            if (doc.GetElementsByTagName(markerTagForEditor).Count == 0 || XmlUtil.getAttrValue(docnode, "Источник") == "IMPORTED")
            {
                //если описание шаблона Словаря не встретилось, то открываем стандартный Отладчик
                return editDocument(XmlUtil.getXmlEncodingFast(document.getDocContent()));
            }
            return base.edit();
        }

        public override XmlDocument generateXMLForTransport(CourierDocumentBaseForm form)
        {
            BankGarantXmlGenerator genned = createGenerator(form as FTSBGForm);
            return genned.generateXMLForTransport();
        }

        protected virtual BankGarantXmlGenerator createGenerator(FTSBGForm form)
        {
            return new BankGarantXmlGenerator(form, document);
        }

        protected override void afterEdit(CourierDocumentBaseForm form, XmlNode docnode)
        {
            FTSBGForm f = form as FTSBGForm;
            document.description = "Уведомление о выдаче банковской гарантии №" + f.GarantNumEdit.getValue()
                + " от " + f.IssueDate.getValue() + " на сумму " + f.GarantSumEdit.getValue();

            // The form's values, not the previously stored bytes, become the new file content; it
            // is written as UTF-8 under the same document id and file name, replacing what was
            // stored there.
            engine.Filestore.writeFile(document.Id, document.filename, XmlUtil.getXmlByteArray(generateXMLForTransport(form), System.Text.Encoding.UTF8, true));
        }
    }
}
