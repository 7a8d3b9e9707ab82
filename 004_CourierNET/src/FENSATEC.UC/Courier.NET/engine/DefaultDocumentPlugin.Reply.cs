using System.IO;
using Courier.NET.DB;
using MelveLin.util;

namespace Courier.NET.engine
{
    /// <summary>
    /// Ответы на документ и имена клонов (часть DefaultDocumentPlugin, которой не было среди исходников).
    /// </summary>
    public partial class DefaultDocumentPlugin
    {
        /// <summary>Ответ отправителю: черновик того же типа от текущей организации, связанный с документом</summary>
        protected virtual void performReplyAction()
        {
            CourierDocument reply = createReply();
            reply.insertDocContentXML(reply.generateXmlHeaders());
        }

        /// <summary>Ответ на письмо о ретроконверсии: категория письма - принять или отвергнуть ретроконверсию</summary>
        protected virtual void performReplyRetro(string category)
        {
            CourierDocument reply = createReply();
            var xml = reply.generateXmlHeaders();
            reply.addXmlDocHeader(reply.getDocumentXmlNode(xml), "категорияПисьма", category, true);
            reply.insertDocContentXML(xml);
        }

        CourierDocument createReply()
        {
            CourierDocument reply = new CourierDocument(engine.getDBConnection(), engine);
            reply.init(document.docType, document.Code, document.version, TextUtils.getGUIDNoDashes() + ".xml",
                "Ответ: " + document.description, engine.LocalOrganization.Id, document.senderAbnId, "DRAFT");
            reply.relatedDocId = document.Id;
            reply.relatedOriginalDocId = document.relatedOriginalDocId ?? document.Id;
            reply.insert();
            reply.addDocHistoryItem("INFO", "REPLY", "Ответ на документ " + document.filename);
            GoToFolder = "*";
            return reply;
        }

        protected virtual string generateClonedFileName(CourierDocument clone)
        {
            return TextUtils.getGUIDNoDashes() + Path.GetExtension(document.filename);
        }
    }
}
