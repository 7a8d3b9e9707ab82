/*
 * Creates a bank guarantee document from FTSBGForm and is offered only to FTS client abonents. The
 * steps run in order. beforeDocumentEdit puts a new GUID in the form label. beforeDocumentInserted
 * copies that GUID to the document, switches the file name to .xml and builds the description.
 * afterDocumentInserted then generates the transport XML and writes it to the file store.
 */
using System;
using System.IO;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.VisualComponents;
using CourierPluginBank.forms;
using CourierPluginBank.util;
using MelveLin.util;

namespace CourierPluginBank.plugins
{
    /// <summary>
    /// Создание банковской гарантии (ФТСБГ Гарантия) в форме FTSBGForm: файл - XML для ФТС (BankGarantXmlGenerator),
    /// идентификатор документооборота - ИдДокум гарантии (по нему ФТС ссылается на гарантию в решении)
    /// </summary>
    [CourierDocPlugin]
    public class CreateFTSBGDocPlugin : DefaultCreateDocPlugin
    {
        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "Гарантия";
            docDescription = "Банковская гарантия";
        }

        public override bool isAvailableForAbonent(CourierAbonent abn)
        {
            return abn.type == CourierAbonent.ABN_TYPE_FTS_CLIENT;
        }

        protected override int getRecipientId(CourierDocumentBaseForm form)
        {
            // Looks for a customs (ФТС) abonent that is neither blocked nor deleted; if none
            // exists, the base class recipient is used instead.
            CourierAbonent fts = AGenericDBRecord.get<CourierAbonent>("ABN_TYPE='ФТС' AND ABN_BLOCKED=0 AND ABN_DELETED=0", new object[0]);
            return fts == null ? base.getRecipientId(form) : fts.Id;
        }

        // новая гарантия получает свой идентификатор (как и при заполнении из шаблона)
        protected override void beforeDocumentEdit(CourierDocumentBaseForm form)
        {
            ((FTSBGForm)form).IdDocumLabel.Text = TextUtils.getGUIDWithDases(Guid.NewGuid().ToString());
        }

        protected override void beforeDocumentInserted(CourierDocumentBaseForm form)
        {
            FTSBGForm f = (FTSBGForm)form;
            // Must run before insertion so that the stored document gets the identifier the form
            // showed and the XML carries.
            document.GUID = f.IdDocumLabel.Text;
            // Whatever extension the chosen file had is replaced with .xml to match the content
            // written after insertion.
            document.filename = Path.ChangeExtension(document.filename, ".xml");
            form.Description = "Уведомление о выдаче банковской гарантии №" + f.GarantNumEdit.getValue()
                + " от " + f.IssueDate.getValue() + " на сумму " + f.GarantSumEdit.getValue();
        }

        protected override void afterDocumentInserted(CourierDocumentBaseForm form)
        {
            // Runs only after insertion because the file store is keyed by document.Id; the XML is
            // serialized as UTF-8.
            byte[] xml = XmlUtil.getXmlByteArray(generateXMLForTransport(form), System.Text.Encoding.UTF8, true);
            engine.Filestore.writeFile(document.Id, document.filename, xml);
        }

        public override System.Xml.XmlDocument generateXMLForTransport(CourierDocumentBaseForm form)
        {
            return new BankGarantXmlGenerator((FTSBGForm)form, document).generateXMLForTransport();
        }
    }
}
