/*
 * Base receive path for incoming messages of type "ФТСБГ". processIncoming unpacks the zip
 * container, picks out the document file and an optional detached signature by name, stores the
 * file, then calls the processExtra hook before setting the description and marking the document
 * PROCESSED/UNREAD. Subclasses put their parsing in processExtra and
 * generateDescriptionForIncoming, and use the signature and ok fields shared with this class. Any
 * exception from unpacking or from the hook ends as PROCESSING_ERROR with a history entry and a
 * false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using MelveLin.engine;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using Courier.NET.VisualComponents;

namespace CourierPluginBank.plugins
{
    [CourierDocPlugin]
    public class ExchangeFTSBGDocPlugin : GenericExchangeDocPlugin
    {
        /// <summary>
        /// Off here; a subclass turns it on to make a missing signature file an error in its own
        /// check.
        /// </summary>
        protected Boolean isSignatureNeeded = false;
        private ICourierFilestore filestore;
        protected Boolean ok;
        /// <summary>
        /// Reset and refilled on each processIncoming call, so it holds only the signature of the
        /// message being processed.
        /// </summary>
        protected byte[] signature = null;

        /// <summary>
        /// Общая инициализация
        /// </summary>
        protected override void init()
        {
            base.init();
            docType = "ФТСБГ";
            code = "Гарантия";
        }

        public override X509Certificate2Collection getRecipientCerts(byte[] content) { return new X509Certificate2Collection(); } // обмен с ФТС без шифрования
        public override String generateMsgSubject() { return "ФТС: " + document.filename; }

        public override Boolean prepareToSend(X509Certificate2Collection rcptCerts)
        {
            return true;
        }

        public override Boolean processIncoming(byte[] content)
        {
            try
            {
                RennefenLogger.info("Разбор архива-контейнера в файловом хранилище " + document.filename + ".zip");
                List<MemoryFile> l = ZipUtils.unzipToMemory(new MemoryStream(content));
                content = null; //!!assert, файл должен присутствовать в архиве, как и подпись
                signature = null;
                foreach (MemoryFile f in l)
                {
                    if (f.FileName.Equals(document.filename, StringComparison.OrdinalIgnoreCase))
                        content = f.Content;
                    // The signature is matched by the content file's base name plus ".sign": for
                    // "BG1.xml" the archive entry "BG1.sign" is taken, case ignored. When several
                    // entries match, the last one wins.
                    if (f.FileName.Equals(Path.GetFileNameWithoutExtension(document.filename) + ".sign", StringComparison.OrdinalIgnoreCase))
                        signature = f.Content;
                }
                if (content == null)
                    throw new Exception("Не обнаружен файл содержимого документа!");
                filestore = CourierEngine.Instance.getFileStore();
                filestore.writeFile(document.Id, document.filename, content);
                // The file is already written at this point, so if the hook throws, the stored
                // content stays while the state becomes PROCESSING_ERROR.
                processExtra(content);
                document.description = generateDescriptionForIncoming();
                document.update();
                document.updateDocState("PROCESSED", "UNREAD");
                document.addDocHistoryItem("INFO", "MAIL", "Сообщение принято");
                return true;
            }
            catch (Exception ex)
            {
                document.updateDocState("PROCESSING_ERROR");
                document.addDocHistoryItem("ERROR", "MAIL", ex.Message);
                errorMsgForIncoming += ex.Message + "\r\n";
                RennefenLogger.error("Ошибка обработки сообщения", ex);
                return false;
            }
        }

        protected virtual String generateDescriptionForIncoming()
        {
            return document.description;
        }

        protected virtual void processExtra(byte[] content)
        {

        }
    }
}
