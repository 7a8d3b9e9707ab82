/*
 * Builds outgoing transport containers and processes incoming ones for a document-exchange plugin,
 * working on the base class's current document and engine. On send, prepareToSend checks the
 * recipient certificates and calls prepareContainer, which packs the main file, its signatures and
 * the attachments, each compressed and then encrypted; the serialized container is size-checked
 * and written to the file store under the document's file name plus ".zip". On receipt,
 * processIncoming links the message to an earlier document by exchange identifier and inherits or
 * picks an access group. For each packed document it decrypts, decompresses, stores it as main
 * document or attachment, and verifies and records its signatures. It then may build a signed,
 * encrypted confirmation, writes the exchange identifier into the document XML and updates the
 * states of the incoming and earlier documents; instance fields carry state across these calls,
 * and processIncoming resets only errorMsgForIncoming at its start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Courier.NET.engine;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.GUI;
using System.Xml;
using MelveLin.transport;
using MelveLin.GUI;
using MelveLin.mns.Format534;

namespace Courier.NET.engine
{
    /// <summary>
    ///  Класс - платформа некоего шаблонного плагина, который определяет, как фильтровать и готовить к отправке исходящие и принимать входящие
    /// </summary>
    public class DefaultExchangeDocPlugin : GenericExchangeDocPlugin
    {
        /// <summary>
        /// Не удалось обработать (документ принадлежит другой группе доступа)
        /// </summary>
        public const string NO_RIGHTS_TO_PROCESS_MSG = "Не удалось обработать (документ принадлежит другой группе доступа)";

         //   Содержимое основного документа
        protected byte[] mainDocContent = null;
        /// <summary>
        /// Main packed document of the incoming container, set together with mainDocContent once
        /// the main document has been processed; mainDocContent holds its decrypted, decompressed
        /// bytes and is later parsed as XML by addExchangeIdAttribute and updateOriginalDocState.
        /// </summary>
        protected UniFormDocument mainUniDocument = null;

  

        /// <summary>
        /// Transaction type values compared against container.TransactionType and document.Code;
        /// TRANSTYPE_ACK_SUFFIX is appended to the incoming transaction type to form the
        /// confirmation's code, e.g. a "протокол" message gets a confirmation coded
        /// "протоколКвитанция".
        /// </summary>
        public const string TRANSTYPE_PROTOCOL = "протокол";
        public const string TRANSTYPE_TRANS_KVIT = "транспортнаяКвитанция";
        public const string TRANSTYPE_CONFIRMATION = "подтверждениеПолучения";
        public const string TRANSTYPE_ACK_SUFFIX = "Квитанция";
        public const string TRANSTYPE_ERROR = "уведомлениеОбОшибке";


        // сертификат шифрования сотрудника в случае отправки входящего
        protected X509Certificate2 userCryptCert = null;
        /// <summary>
        /// Id of the earlier document this incoming message answers, found in processIncoming by
        /// exchange identifier; null when nothing is found.
        /// </summary>
        protected int? originalDocId = null;
        /// <summary>
        /// Outcome of the answer as judged in updateOriginalDocState; it starts true, only the
        /// protocol and error branches change it, and it picks INFO or WARN for the history entry
        /// on the earlier document.
        /// </summary>
        protected bool isMsgPositive = true;
        /// <summary>
        /// Loaded from originalDocId; when set, the incoming document inherits its group and chain
        /// ids, and the history entry for a generated confirmation goes to it instead of the
        /// incoming document.
        /// </summary>
        protected CourierDocument originalDocument = null;

        /// <summary>
        /// When true, createConfirmation copies the received files into the confirmation container
        /// so they are signed back by the local user.
        /// </summary>
        protected bool IsContrSignatureInConfNeeded = true;

        /// <summary>
        /// Decryption certificates built on first need in processIncomingUniDoc and reused for
        /// every later encrypted document handled by this instance.
        /// </summary>
        protected X509Certificate2Collection certsToDecrypt = null;

 
    
        /// <summary>
        /// Not supported here; prepareToSend receives the recipient certificates as its argument
        /// instead.
        /// </summary>
        public override X509Certificate2Collection getRecipientCerts(byte[] content)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks up a size limit in megabytes in the SizeLimits settings, from the most specific
        /// key to the most general, and returns it in bytes. For docType "A", Code "B" and
        /// limitType "MainDocSize" the keys tried are "A_B_MainDocSizeMB", then "A_MainDocSizeMB",
        /// then "MainDocSizeMB"; a 0 at one level falls through to the next, and only the last
        /// lookup defaults to 2047.
        /// </summary>
        protected long getSizeLimit(string limitType)
        {
            string OID = document.docType + "_"+document.Code+"_" + limitType + "MB";
            int maxSize = engine.getIntSetting("SizeLimits", OID, 0);

            if (maxSize == 0)
            {
                OID = document.docType + "_" + limitType + "MB";
                maxSize = engine.getIntSetting("SizeLimits", OID, 0);
            }

            if (maxSize == 0)
            {
                OID = limitType + "MB";
                maxSize = engine.getIntSetting("SizeLimits", OID, 2047);
            }
            
            // The cast to long comes before the multiplications so settings above 2047 MB do not
            // overflow 32-bit arithmetic; a setting of 5 gives 5 * 1024 * 1024 = 5242880 bytes.
            return (long)maxSize * 1024 * 1024;
        }

        /// <summary>
        /// Throws a warning-level RegularExceptionWithMessage when the main file exceeds its limit;
        /// a size exactly equal to the limit passes. The file name in the message is shortened to
        /// 32 characters.
        /// </summary>
        protected virtual void checkMainDocSize(string filename, long size)
        {
            long maxSize = getSizeLimit("MainDocSize");
            if (size > maxSize)
            {
                throw new RegularExceptionWithMessage("Размер документа " + TextUtils.truncateFileName(filename, 32) + 
                    " " + TextUtils.verboseFileSize(size) + " превышает установленный лимит " + TextUtils.verboseFileSize(maxSize) + ".", "WARN");
            }
        }

        /// <summary>
        /// Decides what is passed to createContainer: userCryptCert in prepareToSend and the user's
        /// store certificate in createConfirmation when true, null when false.
        /// </summary>
        public bool addPackDescSignature = false;
   
        /// <summary>
        /// Same check as checkMainDocSize, against the AttDocSize limit and for one attachment.
        /// </summary>
        protected virtual void checkAttSize(string filename, long size)
        {
            long maxSize = getSizeLimit("AttDocSize");
            if (size > maxSize)
            {
                throw new RegularExceptionWithMessage("Размер вложения " + TextUtils.truncateFileName(filename, 32) +
                    " " + TextUtils.verboseFileSize(size) + " превышает установленный лимит " + TextUtils.verboseFileSize(maxSize) + ".", "WARN");
            }
        }

        /// <summary>
        /// Checks one compressed file inside the container against the CompressedDocSize limit.
        /// </summary>
        protected virtual void checkCompressedContentSize(string filename, long size)
        {
            long maxSize = getSizeLimit("CompressedDocSize");
            if (size > maxSize)
            {
                throw new RegularExceptionWithMessage("Размер сжатого файла " + TextUtils.truncateFileName(filename, 32) +
                    " " + TextUtils.verboseFileSize(size) + " в контейнере превышает установленный лимит " + TextUtils.verboseFileSize(maxSize) + ".", "WARN");
            }
        }

        /// <summary>
        /// Checks the whole serialized container; prepareToSend calls it before writing, so an
        /// oversized container throws before anything reaches the file store.
        /// </summary>
        protected virtual void checkContainerSize(long size)
        {
            long maxSize = getSizeLimit("ContainerSize");
            if (size > maxSize)
            {
                throw new RegularExceptionWithMessage("Размер сформированного контейнера " +
                    TextUtils.verboseFileSize(size) + " превышает установленный лимит " + TextUtils.verboseFileSize(maxSize) + ".", "WARN");
            }

        }

        /// <summary>
        /// Sender's abonent record, loaded from document.senderAbnId in processIncoming.
        /// </summary>
        protected CourierAbonent remoteAbn = null;

        /// <summary>
        /// Role name passed to signAllDocs when the confirmation's documents are signed.
        /// </summary>
        protected string defaultSignatureRole = "абонент";

        /// <summary>
        /// подготавливает документ и файл данных для отправки
        /// </summary>
        /// <param name="rcptCerts">СЕРТИФИКАТЫ ПОЛУЧАТЕЛЕЙ ДЛЯ ШИФРОВАНИЯ ИСХОДЯЩЕГО ДОКУМЕНТА</param>
        /// <returns>сформированный контейнер для отправки</returns>
        public virtual UniFormatContainer prepareContainer(X509Certificate2Collection rcptCerts)
        {
            // формируем стандартный контейнер для отправки обычного документа получателю

            UniFormatAbonent senderAbn = new UniFormatAbonent(); senderAbn.subjectIdentifier = document.getSender().subjectIdentifier;
            // Only the subject identifiers of sender and recipient are carried; the document GUID
            // goes in the slot where createConfirmationContainer passes container.ExchangeId, so
            // it serves as the exchange identifier.
            UniFormatAbonent rcptAbn = new UniFormatAbonent(); rcptAbn.subjectIdentifier = document.getRecipient().subjectIdentifier;

            UniFormatContainer container = new UniFormatContainer(senderAbn, rcptAbn, document.GUID, "", "");
            CourierAbonent specOp = engine.LocalOrganization.getMailServer();
            // A special operator is added only when the local organisation's mail server exists
            // and has a three-character subject identifier; any other length leaves the container
            // without one.
            if (specOp != null && specOp.subjectIdentifier.Length == 3)
                container.SpecOperator = new UniFormatAbonent(specOp.subjectIdentifier, "спецоператор");

            UniFormDocument uniMainDoc = new UniFormDocument();
            // The packed file gets a fresh random name with a .bin extension while the real name
            // travels in OriginalDocFileName; a second fresh GUID identifies the packed document
            // itself.
            uniMainDoc.DocFileName = TextUtils.getGUIDNoDashes() + ".bin";
            uniMainDoc.OriginalDocFileName = document.filename;
            uniMainDoc.DocContent = document.getFile();
            uniMainDoc.DocType = document.docType;
            uniMainDoc.DocGUID = TextUtils.getGUIDNoDashes();

            // прикладываем ЭЦП под документом
            List<CourierSignature> sigList = document.getSignatures(false, false);
            // Signatures are attached before compression and encryption, each as a raw signature
            // file with an empty second argument.
            foreach (CourierSignature sign in sigList)
                uniMainDoc.appendSignature(sign.File, "");

            // Content is compressed before it is encrypted; processIncomingUniDoc reverses this on
            // receipt by decrypting first and decompressing second.
            uniMainDoc.compress();
            uniMainDoc.encrypt(rcptCerts);
            container.addDocument(uniMainDoc);

            // прикладываем вложения
            foreach (CourierAttachment doc in document.getAttachments())
            {
                // Attachments are packed like the main file, with the fixed document type
                // "Вложение" and a content type derived from the file name; no signatures are
                // appended to them here.
                UniFormDocument uniAttDoc = new UniFormDocument();
                uniAttDoc.OriginalDocFileName = doc.FileName;
                uniAttDoc.DocGUID = TextUtils.getGUIDNoDashes();
                uniAttDoc.DocType = "Вложение";
                uniAttDoc.setDocContentTypeByFilename(doc.FileName);
                
                uniAttDoc.DocFileName = TextUtils.getGUIDNoDashes() + ".bin";
                uniAttDoc.DocContent = doc.getFile();
                uniAttDoc.compress();

                uniAttDoc.encrypt(rcptCerts);
                container.addDocument(uniAttDoc);
            }

            return container;
        }


        /// <summary>
        /// Готовит контейнер документа и его вложений к отправке 
        /// </summary>
        /// <param name="rcptCerts">сертификаты получателя для шифрования вложений</param>
        /// <returns>успешен ли процесс</returns>
        public override bool prepareToSend(X509Certificate2Collection rcptCerts)
        {
            //бросаем ошибку, если все сертификаты не найдены
            if (rcptCerts.Count == 0)
                throw new Exception("Не найдено ни одного действующего сертификата шифрования для получателя!");

            // prepareContainer is overridable; a subclass returning null makes prepareToSend
            // report failure without writing anything.
            UniFormatContainer container = prepareContainer(rcptCerts);
            if (container == null)
                return false;

            ICourierFilestore fs = CourierEngine.Instance.getFileStore();

            // The container is serialized once and the same bytes are size-checked and stored.
            byte[] containerBytes = container.createContainer(addPackDescSignature ? userCryptCert : null);
            checkContainerSize(containerBytes.Length);

            // A progress window is shown only for containers over 10 * 1024 * 1024 = 10485760
            // bytes, e.g. a 12 MB container shows it and an 8 MB one does not; the same flag
            // decides whether it is hidden again.
            bool showHideProgress = containerBytes.Length > (10 * 1024 * 1024);
            if (showHideProgress)
                GenericArmGUI.showProgressForm("Сохранение в БД транспортного контейнера", -1);

            // Stored under the document's id as its file name plus ".zip"; createConfirmation uses
            // the same naming for confirmations.
            fs.writeFile(document.Id, document.filename + ".zip", containerBytes);

            if ( showHideProgress) 
                GenericArmGUI.hideProgressForm();

            // History gets one summary entry plus one entry per recipient certificate.
            addCryptOperationToHistory(rcptCerts, "Документ подготовлен к отправке", "Сертификат получателя");

            return true;
        }

        /// <summary>
        /// Writes a CRYPT history entry with the comment, then one per certificate combining desc,
        /// the name parsed from the certificate subject and the thumbprint.
        /// </summary>
        protected void addCryptOperationToHistory(X509Certificate2Collection certs, string comment, string desc)
        {
            document.addDocHistoryItem("INFO", "CRYPT", comment);
            foreach (X509Certificate2 c in certs)
            {
                Dictionary<string, string> subj = ASN1Parser.parse(c.Subject);
                document.addDocHistoryItem("INFO", "CRYPT", desc + ": " + ASN1Parser.getName(subj) + ", " + c.Thumbprint);
            }

        }

     
        #region Обработка входящих документов



        /// <summary>
        /// Записать основной документ
        /// </summary>
        /// <param name="uniDoc">Документ</param>

        protected string mainDocGuessedName = "";
        /// <summary>
        /// Writes the main file to the file store under the incoming document's id, and renames the
        /// document record only when the container supplied a real name that differs from the
        /// current one; a guessed name never replaces the document's file name.
        /// </summary>
        protected virtual void deployMainDocument(UniFormDocument uniDoc)
        {
            // A name guessed by the packed document is used only when the container gives none;
            // the chosen name is kept in mainDocGuessedName.
            mainDocGuessedName = string.IsNullOrEmpty(uniDoc.OriginalDocFileName) ? uniDoc.guessOriginalFileName() : uniDoc.OriginalDocFileName;
            engine.Filestore.writeFile(document.Id, mainDocGuessedName, uniDoc.DocContent);

            //если первоначальное имя файла косвенным способом определено как документ, то меняем его
            if (document.filename != uniDoc.OriginalDocFileName && string.IsNullOrEmpty(uniDoc.OriginalDocFileName) == false)
            {
                // update persists the new name at once.
                document.filename = uniDoc.OriginalDocFileName;
                document.update();
            }
        }

        /// <summary>
        /// Maps each stored packed document to the attachment id it received; a repeated key is
        /// ignored in deployAttachment, so the first id recorded for a packed document stays.
        /// </summary>
        protected Dictionary<UniFormDocument, int> AttDocMap = new Dictionary<UniFormDocument, int>();
        /// <summary>
        /// Записать вложение к текущему основному документу
        /// </summary>
        /// <param name="attDoc">Вложение</param>
        /// <returns>Идентификатор вложения</returns>
        protected virtual int? deployAttachment(UniFormDocument attDoc)
        {
            // Without an original name, a fresh GUID plus an extension guessed from the content
            // type is used; the name is then shortened if it is longer than 150 characters.
            string attFilename = attDoc.OriginalDocFileName;
            if (string.IsNullOrEmpty(attFilename))
                attFilename = TextUtils.getGUIDNoDashes() + "." + attDoc.guessFileExtByContentType();
            attFilename = fixLongAttName(attFilename);

            // Documents without content are not stored and yield null; processIncomingUniDoc
            // checks content before calling, so from there this return is not reached.
            if (attDoc.DocContent == null)
                return null;
            
            int attID = 0;
            {
                //вставляем файл вложения в базу
                try
                {
                    // isDocShownAsAttachment decides whether the file is listed as a normal
                    // attachment or among unrecognised documents.
                    attID = document.attachFile(attFilename, attDoc.DocContent, attDoc.DocType, attDoc.DocGUID, isDocShownAsAttachment(attDoc));
                }
                catch (Exception ex)
                {
                    // Only the duplicate-attachment error is recovered from, recognised by its
                    // message text; any other failure is wrapped with the file name and rethrown.
                    if (ex.Message.Contains("Вы не можете повторно добавить вложение"))
                    {
                        GenericArmGUI.getInstance().showWarningMessage("Произошла ошибка при добавлении вложения из входящего сообщения:\r\n" +
                               ex.Message + "\r\nОбычно это связано с дубликатами вложений, что является ошибкой ОТПРАВЛЯЮЩЕЙ СТОРОНЫ.\r\n" +
                               "Проблемному документу будет сгенерировано новое уникальное имя.", null);

                        // The retry name inserts a dash and the first four characters of a fresh
                        // GUID before the extension, e.g. "report.pdf" becomes something like
                        // "report-3f9a.pdf"; a second failure here is not caught.
                        string backupName = Path.GetFileNameWithoutExtension(attFilename)+"-"+ TextUtils.getGUIDNoDashes().Substring(0, 4) + Path.GetExtension(attFilename);
                        attID = document.attachFile(backupName, attDoc.DocContent, attDoc.DocType, attDoc.DocGUID, isDocShownAsAttachment(attDoc));
                    }
                    else
                        throw new Exception("Ошибка добавления вложения " + attFilename, ex);
                }
            }
            try
            {
                // Add throws when the packed document is already a key; that exception is
                // swallowed so the returned id is still used.
                AttDocMap.Add(attDoc, attID);
            }
            catch { }

            return attID;


        }

        /// <summary>
        /// Warns the user and shortens names longer than 150 characters: the part before the
        /// extension is cut to 145 characters and the extension kept, so a 200-character name
        /// ending in ".pdf" becomes 145 + 4 = 149 characters. Null and shorter names come back
        /// unchanged.
        /// </summary>
        public static string fixLongAttName(string attname)
        {

            if (attname != null && attname.Length > 150)
            {
                GenericArmGUI.getInstance().showWarningMessage("Имя вложения " + attname + " может превысить возможности файловой системы и будет усечено до разумной длины", null);
                attname = Path.GetFileNameWithoutExtension(attname).Substring(0, 145) + Path.GetExtension(attname);
            }

            return attname;
        }


        /// <summary>
        /// Определяет, является ли документ обычным вложением (если false, то попадает в список нераспознанных документов)
        /// </summary>
        /// <param name="attDoc"></param>
        /// <returns></returns>
        protected virtual bool isDocShownAsAttachment(UniFormDocument attDoc)
        {
            // Only the type "описание", compared without regard to case, is kept out of the normal
            // attachment list.
            return !attDoc.DocType.Equals("описание", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Записывает ЭЦП
        /// </summary>
        /// <param name="signature">ЭЦП</param>
        /// <param name="attId">Идентификатор вложения</param>
        /// <param name="relDocId">Идентификатор документа</param>
        public virtual void deploySignature(CourierSignature signature, int? attId, int? relDocId)
        {
            // Binds the signature to the incoming document, to the attachment it covers (null for
            // the main file) and, for answers to files sent earlier, to the earlier document, then
            // inserts it.
            signature.DocId = document.Id;
            signature.AttId = attId;
            signature.RelatedDocId = relDocId;
            signature.insert();
        }

        /// <summary>
        /// Проверяет подпись подписанного ранее и отправленного (сообщения или составного документа)
        /// и создает для нее запись.
        /// </summary>
        /// <param name="uniDoc">Унифоматный документ, к которому относится подпись</param>
        /// <param name="signInfo">Информация о подписи (для проверки переданы путь к файлу с подоченной подписью, подписанный документ в файле)</param>
        /// <returns>Запись, созданная для подписи без внесения в БД</returns>
        public virtual CourierSignature checkSignature(UniFormDocument uniDoc, DigitalSignInfo signInfo)
        {
            // Content comes from the packed document when present; otherwise it is read from the
            // file store of document.relatedDocId, by GUID when there is no original name and by
            // name otherwise, and a null result throws. relatedDocId must already be set, which
            // processIncoming does before any packed document is processed.
            byte[] docBytes = null;

            //если содержимое документа не искали, то найдем его
            if ( uniDoc.DocContent == null )
            {
                //если нет имени файла, то ищем с ID 
                if (string.IsNullOrEmpty(uniDoc.OriginalDocFileName))
                    docBytes = engine.Filestore.readFile(document.relatedDocId.Value, uniDoc.DocGUID, true);
                else
                    docBytes = engine.Filestore.readFile(document.relatedDocId.Value, uniDoc.OriginalDocFileName, true);
                   
            }
            //а если содержимое было найдено, то используем его
            else
                docBytes = uniDoc.DocContent;

            //если не нашли нигде содержимого проверяемого документа, то сообщаем об ошибке
            if (docBytes == null)
                throw new Exception("Не удалось обнаружить содержимое документа " + uniDoc.OriginalDocFileName + " " + uniDoc.DocGUID  +
                    " для его сверки с ЭП!");

            // The second constructor argument marks the signature as detached, so docBytes
            // supplies the signed content and signInfo.SignData carries only the signature.
            System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms(
                new System.Security.Cryptography.Pkcs.ContentInfo(docBytes), true);

            signedCms.Decode(signInfo.SignData);
            // CheckSignature(true) verifies only the signature value, not the certificate chain;
            // certificate status is judged below through the abonent's registered certificates and
            // checkCertificate.
            signedCms.CheckSignature(true);

            // Only the first signer is looked up and recorded.
            X509Certificate2 cert = signedCms.SignerInfos[0].Certificate;
            string DN = cert.Subject;
            string thumbprint = cert.Thumbprint.ToUpper();

            CourierAbonent abn = getSignerAbnForIncomingDocument(uniDoc);

            // The upper-cased thumbprint is searched among the certificates of the abonent
            // returned by getSignerAbnForIncomingDocument, by default the sender.
            CourierCert caCert = abn.getCertificateByThumbprint(thumbprint);

            CourierSignature result = new CourierSignature(engine.getDBConnection());

            //если у нас идет handling неизвестных сертификатов, то пробуем добавить их у контрагента
            if ( caCert == null && isHandlingUnknownCertificatesAllowed)
            {
                // With handling of unknown certificates enabled, handleUnknownCertificate gets a
                // chance to supply a registered certificate; a null result leaves it unknown.
                caCert = handleUnknownCertificate(cert, abn);
            }

            // An unknown certificate does not fail verification: it is logged as a warning, an
            // outdated certificate adds a second warning, and the record gets flags 0 and the
            // certificate's common name. No rights are added to the packed document, so
            // checkSignFlags later rejects it unless another signature supplies rights.
            if (caCert == null)
            {

                document.addDocHistoryItem("WARN", "MAIL", "Сертификат ЭП " + thumbprint + " под файлом " + uniDoc.OriginalDocFileName + " не зарегистрирован за контрагентом " + abn.Name + " <" + abn.email + "> [" + abn.subjectIdentifier + "]!");

                //проверим валидность сертификата ЭП в плане, что он актуальный - и предупредим, если нет
                if (((MelveLin.engine.GenericArmEngine)engine).checkCertificate(cert, true) == false)
                    document.addDocHistoryItem("WARN", "MAIL", "Сертификат ЭП " + thumbprint + " под файлом " + uniDoc.OriginalDocFileName + " просрочен, данный факт игнорирован пользователем!");
                result.Flags = 0; // флагов нет
                result.FIO = CryptUtils.getCommonName(cert);

            } else
            {
                // A registered but revoked certificate fails verification outright.
                if (caCert.IsRevoked)
                    throw new Exception("Сертификат "+thumbprint + " более не числится за организацией (отозван)");

                //проверим валидность сертификата ЭП в плане, что он актуальный - и предупредим, если нет
                if (engine.checkCertificate(caCert, true) == false)
                    document.addDocHistoryItem("WARN", "MAIL", "Сертификат ЭП " + thumbprint + " под файлом " + uniDoc.OriginalDocFileName + " просрочен, данный факт игнорирован пользователем!");

                // Rights of every registered signer are OR-ed into the packed document, e.g. flags
                // 1 and 2 from two signatures give 3; checkSignFlags tests this combined value.
                uniDoc.SignRightFlags |= caCert.SignRights;
                result.Flags = caCert.SignRights;
                result.FIO = caCert.OwnerFIO;
            }

            // Thumbprint and raw signature are set on both branches; the record is returned
            // without insert, and deploySignature stores it.
            result.CertThumbprint = thumbprint;
            result.File = signInfo.SignData;

            return result;
        }

        /// <summary>
        /// Значение флагов ЭЦП для сертификатов контрагента, добавленных автоматически
        /// </summary>
        /// <returns>Значение флагов ЭЦП для сертификатов контрагента, добавленных автоматически</returns>
        protected virtual int getDefaultRightsForAutoAddedContragentCert()
        {
            return 1;
        }

        
        protected virtual CourierAbonent getSignerAbnForIncomingDocument(UniFormDocument uniDoc)
        {
            // Abonent whose registered certificates checkSignature searches; by default the sender
            // of the incoming document.
            return document.getSender();
        }

        protected virtual string generateConfirmationDescription()
        {
            return "Квитанция на входящее сообщение " + document.filename;
        }

        protected virtual bool isConfMarkedAsServiceMsg()
        {
            // Value given to the confirmation's isServiceMessage flag just before insert; the
            // default keeps it a service message.
            return true;
        }

        /// <summary>
        /// Формирует квитанцию/подтверждение на входящее сообщение
        /// </summary>
        /// <param name="container">Контейнер сообщения</param>
        protected virtual void createConfirmation(UniFormatContainer container)
        {
            RennefenLogger.info("Подготавливаем квитанцию на входящее сообщение...");

            // History of the generated confirmation is written to the earlier document when one
            // was found, otherwise to the incoming one.
            CourierDocument docToSetState = originalDocument == null ? document : originalDocument;

            // создаем документ на отправку
            CourierDocument confirmation = new CourierDocument(engine.getDBConnection(), engine);
            // The confirmation is a new document coded as the transaction type plus
            // TRANSTYPE_ACK_SUFFIX, named "confirmation.xml", with sender and receiver swapped
            // relative to the incoming document.
            confirmation.init(container.ExchangeType, container.TransactionType + TRANSTYPE_ACK_SUFFIX, "", "confirmation.xml", generateConfirmationDescription(), document.receiverAbnId, document.senderAbnId, "CHECKED");

            // The sender's encryption certificates are checked before anything is inserted, so
            // missing certificates fail without creating a confirmation record.
            X509Certificate2Collection rcptCerts = document.getSender().getX509CertificatesForCrypting();
            if (rcptCerts == null || rcptCerts.Count == 0)
                throw new Exception("Не найдено валидных сертификатов шифрования у контрагента для отправки квитанции!");

            // The exchange identifier is set on the confirmation's XML node before insert, and
            // again on the freshly generated headers that are then stored as content.
            XmlUtil.setAttrValue(confirmation.getDocumentXmlNode(), "идентификаторДокументооборота", container.ExchangeId);
            confirmation.GUID = TextUtils.getGUIDNoDashes();
            confirmation.isServiceMessage = true;
            // Links the confirmation to the incoming document and to the same first document of
            // the chain.
            confirmation.relatedDocId = document.Id;
            confirmation.relatedOriginalDocId = document.relatedOriginalDocId;
            confirmation.isServiceMessage = isConfMarkedAsServiceMsg();
            confirmation.insert();

            XmlDocument confHeadersXml = confirmation.generateXmlHeaders();

            // запихиваем ид в корневой элемент
            XmlUtil.setAttrValue(confirmation.getDocumentXmlNode(confHeadersXml), "идентификаторДокументооборота", container.ExchangeId);
            
            confirmation.insertDocContentXML(confHeadersXml);

            // New container with sender and recipient swapped, the same exchange id and type, and
            // the confirmation's code as transaction type.
            UniFormatContainer confContainer =  createConfirmationContainer(container, confirmation);

            // With the flag on, the received files join the container so signAllDocs signs them
            // too.
            if (IsContrSignatureInConfNeeded)
                addOrigDocsToConfirmation(container, confContainer);

            // Signing uses the current user's encryption certificate, both as its database record
            // and as the certificate with the same thumbprint from the current user's personal
            // store.
            CourierCert cryptCert = engine.User.getCryptCert();
            if (cryptCert == null)
                throw new Exception("Этот пользователь не имеет ключа шифрования!");

            X509Certificate2 plugCert = CryptUtils.getCertFromStore(cryptCert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
            // The subclass hook runs before signing so any extra documents are signed as well.
            addExtraDocsToConfirmation(confContainer);
            confContainer.signAllDocs(plugCert, defaultSignatureRole);

            RennefenLogger.infoDevMode("Использовали для подписи сертификат " + plugCert.Thumbprint + " " + plugCert.Subject);

            // Records are written after signing because each one takes SignList[0] of a signed
            // document.
            addConfirmationSignaturesToDB(confirmation, confContainer, cryptCert);

            RennefenLogger.infoDevMode("Вносим в БД информацию о сертификате подписи: CERT_ID=" + cryptCert.Id + " " + cryptCert.Thumbprint + " " + cryptCert.OwnerFIO);
            
            // Compression runs after signing and recording; only documents that ended up
            // compressed with zipped content are encrypted for the sender.
            confContainer.compressAllDocs();
            foreach (UniFormDocument doc in confContainer.Docs)
            {
                if (doc.Compressed && doc.DocZippedContent != null)
                    doc.encrypt(rcptCerts);
            }

            byte[] containerBytes = confContainer.createContainer(addPackDescSignature ? plugCert : null);
            // Stored like an outgoing container, under the confirmation's id with ".zip" appended
            // to its file name.
            engine.Filestore.writeFile(confirmation.Id, confirmation.filename + ".zip", containerBytes);

            // The incoming document becomes CONFIRMED and the confirmation CRYPTED only after the
            // file is written; a failure earlier skips these updates, and processIncoming records
            // it as a warning.
            document.extState = "CONFIRMED";
            document.update();

            confirmation.updateDocState("CRYPTED");
            docToSetState.addDocHistoryItem("INFO", "MAIL", "Сформирована квитанция: " + confirmation.filename, confirmation.Id);
        }

        /// <summary>
        /// Stores one signature record per signed document of the confirmation container. Received
        /// files copied in are linked to the incoming document and to the attachment found there by
        /// their GUID, and are emptied of file name and content; the confirmation's own description
        /// gets a record tied to the confirmation only.
        /// </summary>
        protected virtual void addConfirmationSignaturesToDB(CourierDocument confirmation, UniFormatContainer cont, CourierCert cryptCert)
        {
            foreach (UniFormDocument xmlSign in cont.Docs)
            {
                CourierSignature signature = new CourierSignature(engine.getDBConnection());

                // добавляем только те ЭЦП, что не относятся к описанию квитанции
                if (xmlSign.DocType != TRANSTYPE_CONFIRMATION)
                {
                    xmlSign.DocFileName = "";
                    xmlSign.DocContent = null;

                    // getAttIdByGUID returns null when no attachment of the incoming document has
                    // this GUID.
                    signature.init(confirmation.Id, document.Id, getAttIdByGUID(xmlSign.DocGUID, document.Id), cryptCert, xmlSign.SignList[0].SignData);
                }
                else
                {
                    // это квитанция, которая не является вложением обычно - она быдует как ЭЦП, так что заверяем ответной ЭЦП!
                    signature.init(confirmation.Id, null, null, cryptCert, xmlSign.SignList[0].SignData);
                }
                signature.insert();
            }

        }

        /// <summary>
        /// Adds to the confirmation every packed document of the received container that has a file
        /// name, with its signature list emptied so only the new signatures are packed with it.
        /// </summary>
        public static void addOrigDocsToConfirmation(UniFormatContainer origContainer, UniFormatContainer confContainer)
        {
            foreach (UniFormDocument uniDoc in origContainer.Docs)
            {
                if (string.IsNullOrEmpty(uniDoc.DocFileName) == false) // такое можно делать, только если файловая обработка разрешена (если это ставить всем, то будут дубликаты)
                {
                    uniDoc.SignList.Clear(); // убираем "чужие" подписи во избежание ошибок шифрования!
                    confContainer.Docs.Add(uniDoc);
                }
            }
        }
        /// <summary>
        /// Empty hook for subclasses to add documents before the confirmation is signed.
        /// </summary>
        protected virtual void addExtraDocsToConfirmation(UniFormatContainer cont)
        { 
        
        }
        public virtual UniFormatContainer createConfirmationContainer(UniFormatContainer container, CourierDocument confirmation)
        {
             UniFormatContainer confContainer = new UniFormatContainer(container.Recipient, container.Sender, container.ExchangeId, container.ExchangeType, confirmation.Code);
            
            // Same three-character rule for the special operator as in prepareContainer.
            CourierAbonent specOp = engine.LocalOrganization.getMailServer();
            if (specOp != null && specOp.subjectIdentifier.Length == 3)
                confContainer.SpecOperator = new UniFormatAbonent(specOp.subjectIdentifier, "спецоператор");

            return confContainer;
        }

        /// <summary>
        /// Обрабатывает входящее сообщение контейнера по варианту 
        /// </summary>
        /// <param name="content">Содержимое сообщения</param>
        public override bool processIncoming(byte[] content)
        {
            // Parses the raw bytes into a container, using the document's file name, and continues
            // with the container overload.
            UniFormatContainer container = new UniFormatContainer(document.filename, content); // получаем контейнер из сообщения

            return processIncoming(container);
        }

        private bool isIncomingMainDoc = true;
        /// <summary>
        /// определяет, требуется ли прочитать и внести в БД содержимое (не записывать в файловый архив, это отдельно) документа и/или рассматривать его как основной
        /// </summary>
        /// <param name="uniDoc"></param>
        protected virtual bool isMainIncomingDocument(UniFormDocument uniDoc)
        {
            // The first document asked about becomes the main one; the flag lives on the instance
            // and is not reset in this class, so every later call returns false.
            if (isIncomingMainDoc)
            {
                isIncomingMainDoc = false; // только один основной документ в обычной ЭО
                return true;
            }
            return false;
        }

        protected virtual bool isOrigDocNeeded(UniFormatContainer container)
        {
            // Answers of these four types expect an earlier document: protocol, confirmation, the
            // bare suffix and transport receipt; error notifications and other types are processed
            // without one.
            return container.TransactionType.Equals(TRANSTYPE_CONFIRMATION) || container.TransactionType.Equals(TRANSTYPE_PROTOCOL) || 
                container.TransactionType.Equals(TRANSTYPE_ACK_SUFFIX) || container.TransactionType.Equals(TRANSTYPE_TRANS_KVIT);
        }
      
        /// <summary>
        /// Обработка входящего унифоматного контейнера
        /// </summary>
        /// <param name="container"></param>
        public virtual bool processIncoming(UniFormatContainer container)
        {
            // Clears the error text that the rest of the method appends to.
            errorMsgForIncoming = "";
          
            try
            {
                bool needOrigDoc = isOrigDocNeeded(container);
              
                //пробуем найти оригинальный документ для входящего по идентификатору документооборота - при этом в правильной группе
                RennefenLogger.info("Пытаемся найти исходный по ид-ру " + container.ExchangeId);
                    // The earlier document is searched by exchange identifier with three argument
                    // combinations of getRelatedDocIdByGUID, (true, true), then (true, false),
                    // then (false, true), stopping at the first non-null result; only the first
                    // result is mapped from 0 to null.
                    originalDocId = getRelatedDocIdByGUID(document.Id, container.ExchangeId, true, true); // нашли?
                if (originalDocId == 0) originalDocId = null;
         
                if (originalDocId == null)
                    originalDocId = getRelatedDocIdByGUID(document.Id, container.ExchangeId, true, false); // нашли?
                
                // потом осматриваем всё подряд
                if (originalDocId == null )
                    originalDocId = getRelatedDocIdByGUID(document.Id, container.ExchangeId, false, true); // нашли?
            
                if ( originalDocId != null )
                {
                    RennefenLogger.info("OriginalDocId=" + originalDocId);
                    originalDocument = new CourierDocument(engine.getDBConnection(), engine);
                    originalDocument.getById(originalDocId.Value);
                }

                // A required but missing earlier document makes the method return false with
                // NO_RIGHTS_TO_PROCESS_MSG when user groups are enabled; otherwise the user may
                // continue or cancel, and cancelling throws into the outer catch.
                if (needOrigDoc && originalDocId == null)
                {
                    //такое может происходить, если documents not visible пользователю из-за системы прав - и его нужно пропустить
                    if (engine.isUserGroupModeAllowed())
                    {
                        RennefenLogger.infoDevMode("Пропустили документ, на который не нашли исходного - скорее всего, по причине недостатка прав...");
                        errorMsgForIncoming = NO_RIGHTS_TO_PROCESS_MSG;
                        return false;
                    }

                    if (CourierGUI.Instance.showWarningDlg("Не удалось установить цепочку документооборота для входящего сообщения " + container.FileName +
                        "\r\nОбычно это бывает, если исходный документ был отправлен из другого АРМа, либо ПО переустанавливалось (исходные документы отсутствуют).\r\n" +
                        "Вы можете игнорировать эту ошибку и продолжить обработку сообщения - но в случае, если оно содержит ответные ЭЦП приемного комплекса, то их проверка даст ошибку.",
                        null) == false)
                    {
                        throw new Exception("Не удалось установить цепочку документооборота для входящего сообщения по идентификатору ДО " + container.ExchangeId +
                        " для контейнера " + container.FileName);
                    }
                }

                // An answer joins the earlier document's chain and access group.
                if ( originalDocument != null )
                {
                    document.relatedDocId = originalDocument.Id;
                    document.relatedOriginalDocId = originalDocument.relatedOriginalDocId;
                    document.setDocGroup(originalDocument.groupId);
                    RennefenLogger.info(string.Format("Автоматически установили связанному документу группу GRP_ID= {0} по группе исходного {1}", originalDocument.groupId, originalDocument.filename));
                }
                else
                {
                    // Without an earlier document, the incoming document starts its own chain;
                    // failure to select a group returns false with the no-rights message.
                    document.relatedDocId = document.Id;
                    document.relatedOriginalDocId = document.Id;
                    //исходного документа нет - значит, будем искать первую попавшуюся группу, в которой можно работать входящим документом!
                    try
                    {
                        selectGroupForPrimaryDocument(false, true);
                    }
                    catch
                    {
                        RennefenLogger.infoDevMode("Не нашли подходящей группы... Видимо, нет прав! Оставляем для обработки другим");
                        errorMsgForIncoming = NO_RIGHTS_TO_PROCESS_MSG;
                        return false;
                    }
                    RennefenLogger.info("Автоматически установили первичному входящему документу группу GRP_ID=" + document.groupId);
                }

                // Loaded here, after the group is settled and before any packed document is
                // processed.
                remoteAbn = AGenericDBRecord.get<CourierAbonent>("ABN_ID=@param1", document.senderAbnId);
                document.isServiceMessage = isServiceMessage(container);

                // Stored attachments and signatures of this document are removed first, so
                // processing starts from none.
                document.deleteAllAttachments();
                document.deleteAllSignatures();

                // обрабатываем контейнер

                foreach (UniFormDocument uniDoc in container.Docs)
                {
                    bool isMainDoc = false;
                    try 
                    {
                        // The main document is chosen per packed document in container order;
                        // mainUniDocument and mainDocContent are set only after
                        // processIncomingUniDoc succeeds.
                        isMainDoc = isMainIncomingDocument(uniDoc);
                        processIncomingUniDoc(uniDoc, isMainDoc);
                        
                        if (isMainDoc)
                        {
                            mainUniDocument = uniDoc;
                            mainDocContent = uniDoc.DocContent;
                        }
                        isMainDoc = false;
                    }
                    catch (Exception ex)
                    {
                        // A failure on any packed document stops the loop: the user sees the
                        // error, and the rethrown exception reaches the outer catch, which sets
                        // PROCESSING_ERROR and returns false.
                        document.state = "PROCESSING_ERROR";

                        engine.getGUI().showErrorMessage("Ошибка при приеме сообщения", ex);
                        throw new Exception("Ошибка при приеме сообщения " + container.FileName + ": " + ex.Message, ex);
                    }
                }


                document.state = "PROCESSED";
                // By default only protocol messages get a confirmation; a failure to build it is
                // recorded in history and errorMsgForIncoming, but the message still counts as
                // received.
                if (isConfirmNeeded(container))
                {
                    try
                    {
                        createConfirmation(container);
                        document.state = "ANSWERED";
                    }
                    catch (Exception ex)
                    {
                        document.addDocHistoryItem("WARN", "MAIL", "Не удалось сформировать квитанцию: " + ex.Message);
                        errorMsgForIncoming += "Не удалось сформировать квитанцию/извещение: " + ex.Message + "\r\n";
                        RennefenLogger.error("Ошибка формирования квитанции/извещения", ex);
                    }
                }

                document.description = generateDescriptionForIncoming(container);

                // Must run after the loop because it parses mainDocContent set there.
                addExchangeIdAttribute(container);
                document.update();

                document.updateDocState("PROCESSED", "UNREAD");
                document.addDocHistoryItem("INFO", "MAIL", "Сообщение принято");
                // Skipped when there is no earlier document or when the one found is the incoming
                // document itself.
                if (originalDocument != null && originalDocId != document.Id) // ДЛЯ УВЕДОМЛЕНИЙ ОБ ОШИБКЕ ОРИГИНАЛА НЕТ
                    updateOriginalDocState();


                return true;
            }
            catch (Exception ex)
            {
                // Any failure above ends here: the document is marked PROCESSING_ERROR, the
                // message is logged to history and appended to errorMsgForIncoming, and false is
                // returned rather than an exception.
                document.updateDocState("PROCESSING_ERROR");
                document.addDocHistoryItem("ERROR", "MAIL", ex.Message);

                errorMsgForIncoming += ex.Message + "\r\n";
                RennefenLogger.error("Ошибка обработки сообщения", ex);

                return false;
            }
        }

        /// <summary>
        /// заменяет XML входящего на основной документ и вносит в него идентификатор документооборота
        /// </summary>
        /// <param name="container"></param>
        public virtual void addExchangeIdAttribute(UniFormatContainer container)
        {
            // The identifier is set on the document's XML node and again, through the delegate, on
            // the node that updateDocumentXMLContent rebuilds.
            XmlUtil.setAttrValue(document.getDocumentXmlNode(), "идентификаторДокументооборота", container.ExchangeId);

            // вносим в xml тот же идентификатор и делаем нормальное представление модели
            updateDocumentXMLContent(mainDocContent, delegate(XmlNode docNode) {
                XmlUtil.setAttrValue(docNode, "идентификаторДокументооборота", container.ExchangeId);
            });
        }

        protected virtual void updateDocumentXMLContent(byte[] mainDocContent, Action<XmlNode> extraFunc)
        {
            // Appends the root element of mainDocContent, parsed as XML, as a child of the
            // document's XML node, runs extraFunc on that node and saves the whole owner document;
            // non-XML main content makes Load throw.
            XmlNode rootNode = document.getDocumentXmlNode();
            XmlDocument rootDoc = rootNode.OwnerDocument;
            XmlDocument mainDocXML = new XmlDocument();
            mainDocXML.Load(new MemoryStream(mainDocContent));
            rootNode.AppendChild(rootDoc.ImportNode(mainDocXML.DocumentElement, true));
            extraFunc.Invoke(rootNode);
            document.updateDocContentXML(rootDoc);
        }

   
        protected virtual bool isConfirmNeeded(UniFormatContainer container)
        {
            return container.TransactionType.Equals(TRANSTYPE_PROTOCOL);
        }

        protected virtual string generateDescriptionForIncoming(UniFormatContainer container)
        {
            // E.g. exchange type "X" and transaction type "протокол" give "X протокол".
            return container.ExchangeType + " " + container.TransactionType; 
        }

        
        protected virtual void updateOriginalDocState()
        {
            if (originalDocument == null)
                return;

           

            // обновляем статус оригинального документа в зависимости от типа извещения + не обновляем статус, если он имеет приоритет выше,. чем у входящего
            if (document.Code.Equals(TRANSTYPE_CONFIRMATION))
            {
                // A confirmation of receipt sets DELIVERED and the confirmation date unless the
                // earlier document is already ACCEPTED or REJECTED, which are kept because they
                // rank higher.
                if (originalDocument.extState != "ACCEPTED" && originalDocument.extState != "REJECTED")
                {
                    originalDocument.extState = "DELIVERED";
                    originalDocument.confirmDate = DateTime.Now;
                }
                else
                {
                    originalDocument.addDocHistoryItem("INFO", "MAIL", "Статус не будет изменен, т.к. имеющийся статус имеет более высокий приоритет");
                }

            }
            else if (document.Code.Equals(TRANSTYPE_PROTOCOL))
            {
                XmlDocument mainDocXML = new XmlDocument();
                // For a protocol, the main content is parsed and the first "являетсяПоложительным"
                // element decides: inner text "true" in any case gives ACCEPTED, any other text or
                // no such element gives REJECTED.
                mainDocXML.Load(new MemoryStream(mainDocContent));
                //если не нашли тэг '<являетсяПоложительным>' в форме протокола, то считаем ситуацию отрицательной 
                XmlNodeList protocolTagList = mainDocXML.GetElementsByTagName("являетсяПоложительным");
                if (protocolTagList.Count == 0)
                {
                    isMsgPositive = false; // при ошибке контроля ставим false!
                }
                else
                {

                    isMsgPositive = protocolTagList[0].InnerText.Equals("true", StringComparison.OrdinalIgnoreCase);
                }

                originalDocument.extState = isMsgPositive ? "ACCEPTED" : "REJECTED";
            }
            else if (document.Code.Equals(TRANSTYPE_ERROR))
            {
                isMsgPositive = false;
                originalDocument.extState = "ERROR";
            }

            // Every code reaches this history entry and update, including codes matching no
            // branch, which change no state and leave isMsgPositive at its earlier value.
            originalDocument.addDocHistoryItem(isMsgPositive ? "INFO" : "WARN", "MAIL", "Получено ответное сообщение: " + document.description, document.Id);
            originalDocument.update();
        }

        /// <summary>
        /// Определяет, является ли (по умолчанию - да) вх. сообщение служебным, т.к. относится к промежуточным обменам, таким как квитанции или уведомления о приеме.
        /// </summary>
        protected virtual bool isServiceMessage(UniFormatContainer container)
        {
            return true; // возвращает true для всех транспортных сообщений типа квитанций - потом их нужно переопределять! См. например, шаблон ФНС
        }

        /// <summary>
        /// Обработка входящего УНИФОРМАТного документа	
        /// </summary>
        /// <param name="uniDoc">входящий документ</param>	
        protected virtual void processIncomingUniDoc(UniFormDocument uniDoc, bool isMainDoc)
        {
            //снимаем шифрование с документа, если оно есть
            if (uniDoc.Crypted)
            {
                // Decryption certificates are the user's encryption certificates or, if there are
                // none and the user agrees, the abonent's signing certificates; an empty list
                // after that throws.
                List<CourierCert> cryptCertList = engine.User.getCertificatesForCrypting();
                if (cryptCertList.Count == 0)
                {
                    // попробуем сертификаты из полного списка   (актуально, например, для доступа в ФНС с подставными сертификатами подписи)
               
                    if (GenericArmGUI.getInstance().showWarningDlg("У текущего пользователя нет ни одного сертификата, отмеченного флагом шифрования (используется для расшифровки входящих и технической подписи ответных извещений).\r\nРекомендуем установить этот флажок в настройках. Попытаться использовать при обработке текущего документа для (де)шифрования сертификаты подписи (обычно работает, если сертификат один)?", null))
                    {
                        cryptCertList = engine.User.getAbonent().getCertificatesForSigning();
                    }

                    if ( cryptCertList.Count == 0)
                        throw new Exception534("Не обнаружено ни одного валидного сертификата шифрования у текущего пользователя!", "0100000000");
                }

                // The collection is built once per instance: certificates missing from the current
                // user's personal store or without a private key are skipped, and an empty result
                // throws.
                if (certsToDecrypt == null)
                {
                    X509Certificate2Collection certs = new X509Certificate2Collection();
                    foreach (CourierCert courCert in cryptCertList)
                    {
                        X509Certificate2 cert = CryptUtils.getCertFromStore(courCert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
                        if (cert == null)
                        {
                            RennefenLogger.infoDevMode("Не удалось найти сертификат \"" + courCert.OwnerFIO + " (" + courCert.Thumbprint + ")\" в хранилище сертификатов \"Личные\" текущего пользователя, пропускаем.");
                            continue;
                        }

                        if (cert.HasPrivateKey == false)
                        {
                            continue;
                        }

                        certs.Add(cert);
                    }

                    if (certs.Count == 0)
                    {
                        throw new Exception534("Не обнаружено ни одного валидного сертификата шифрования в хранилище \"Личные\" с привязкой к ключевому носителю!", "0100000000");
                    }
                   
                    certsToDecrypt = certs;
                }

                // Decryption comes before decompression, the reverse of prepareContainer, which
                // compresses first.
                uniDoc.decrypt(certsToDecrypt);
             
            }
            //распаковываем сжатые вложения
            if (uniDoc.Compressed)
                uniDoc.decompress();


            // Both ids stay null for the main file; a stored attachment sets attId; a content-less
            // entry answering an earlier document sets both from that document.
            int? attId = null;
            int? relDocId = null;

            if (isMainDoc)
            {
                processMainDoc(uniDoc);
            }
            else
            {
                //если такой документ - это новый документ - то его нужно записать как вложение (если имеет содержимое)!!
                if (uniDoc.DocContent != null)
                {
                    attId = deployAttachment(uniDoc);
                }
                // или это документ без содержимого, а поэтому искать как вложение после записи в БД не имеет смысла - просто псевдо-документ для проверки ЭЦП
                else if (uniDoc.DocContent == null && originalDocId.HasValue && originalDocId != document.Id)
                {
                    // A packed document without content is a signature-only reference to a file
                    // sent earlier; its bytes are loaded from the earlier document so the answer's
                    // signature can be checked, and a null result throws.
                    byte[] rawContent = getContentOfRelatedDoc(uniDoc, ref attId);
                    if (rawContent == null)
                        throw new Exception534("Не удалось обнаружить содержимое исходного документа в локальном файловом архиве для проверки ЭП по GUID " 
                            + uniDoc.DocGUID + " и имени файла " + uniDoc.OriginalDocFileName, "0100100000");

                    uniDoc.DocContent = rawContent;
                    relDocId = originalDocId;
                }
            }

            //читаем ЭЦП и запись в БД - теперь ЭЦП не во всех случаях приложены к документу? это если нет содержимого, и не удалось найти исходный документ
            foreach (DigitalSignInfo signInfo in uniDoc.SignList)
            {
                try
                {
                    // Each signature is verified and inserted in turn; the first failure is
                    // wrapped with the file, GUID, signature file and role, and aborts processing
                    // of the message.
                    CourierSignature dbSignature = checkSignature(uniDoc, signInfo);
                    deploySignature(dbSignature, attId, relDocId);
                }
                catch (Exception ex)
                {
                    throw new Exception534("Ошибка проверки ЭП под файлом " + uniDoc.DocFileName + " GUID=" + uniDoc.DocGUID + ": "+ signInfo.FileName + " (роль " + signInfo.Role+"): " + ex.Message, 
                        "0100100000", ex);
                }
            }


            // Rights are checked after all signatures, using the flags gathered by checkSignature.
            checkSignFlags(uniDoc, isMainDoc);
        }

        protected virtual byte[] getContentOfRelatedDoc(UniFormDocument uniDoc, ref int? attId)
        {
            RennefenLogger.info("Пытаемся найти исходное содержимое документа для проверки ответной ЭЦП. Файл " + uniDoc.OriginalDocFileName + ", GUID " + uniDoc.DocGUID);

            if (string.IsNullOrEmpty(uniDoc.OriginalDocFileName))
                attId = getAttIdByGUID(uniDoc.DocGUID, originalDocId.Value);
            else
                attId = getAttIdByFileName(uniDoc.OriginalDocFileName, originalDocId.Value);

            //пробуем найти вложение по идентификатору (потомучто не работает по имени...)
            attId = getAttIdByGUID(uniDoc.DocGUID, originalDocId.Value);

            string attFileName = uniDoc.OriginalDocFileName;
            
            // With an attachment found by GUID among the earlier document's attachments, its
            // stored file name is read from DOC_ATTACHMENTS.
            if (attId != null)
            {
                attFileName = DBHelper.executeScalar<string>("SELECT ATT_FILENAME FROM DOC_ATTACHMENTS WHERE ATT_ID=@param1", attId);
                RennefenLogger.info("Обнаружили вложение attId=" + attId + " " + attFileName);
            }

          
            // Если не нашли имя файла во вложениях, то попробуем найти в документе
            if (string.IsNullOrEmpty(attFileName))
                attFileName = findRelatedDocExtra(uniDoc, attId);

            // If neither the attachment nor findRelatedDocExtra yields a name, the earlier
            // document's own file name is used, but only when that document's GUID equals the
            // packed document's GUID; otherwise an error is thrown.
            if (string.IsNullOrEmpty(attFileName))
            {
                attFileName = DBHelper.executeScalar<string>("SELECT DOC_FILENAME FROM DOCS WHERE DOC_ID=@param1 AND DOC_GUID=@param2", originalDocId, uniDoc.DocGUID);
                if (string.IsNullOrEmpty(attFileName))
                {
                    throw new Exception534("Не удалось обнаружить исходный документ для ЭП по GUID " + uniDoc.DocGUID, "0100100000");
                }
                RennefenLogger.info("Обнаружили основной исходный документ " + attFileName);
            }

            // Read from the earlier document's file store under the name found; a null result is
            // handled by the caller.
            byte[] rawContent = engine.Filestore.readFile(originalDocId.Value, attFileName, false);

            return rawContent;
        }

        protected virtual string findRelatedDocExtra(UniFormDocument uniDoc, int? attId)
        {
            // Hook returning an empty name by default, so the lookup falls through to the earlier
            // document itself.
            return "";
        }

        /// <summary>
        /// Обрабатывает основной документ
        /// </summary>
        /// <param name="uniDoc">Документ</param>
        protected virtual void processMainDoc(UniFormDocument uniDoc)
        {
            // устанавливаем имя основного входящего документа, только если действительное имя было получено из транспортного контейнера
            // ("Основной документ" может быть найден и обнаружен по косвенным признакам, в этом случае не заменяем имя файла)
            if (string.IsNullOrEmpty(uniDoc.OriginalDocFileName) == false)
            {

                // The ИмяФайла attribute of /Сообщение/Инфо in the document XML is rewritten only
                // when the container supplied a real name; that node and attribute must exist or
                // the assignment throws.
                XmlDocument xmlRoot = new XmlDocument();
                xmlRoot.LoadXml(document.getDocContentXML());
                XmlNode xmlInfo = xmlRoot.SelectSingleNode("/Сообщение/Инфо");

                xmlInfo.Attributes["ИмяФайла"].Value = uniDoc.OriginalDocFileName;

                document.updateDocContentXML(xmlRoot);
            }
 
            // The file is stored whether or not the name was written.
            deployMainDocument(uniDoc);
           
        }


        #endregion



        protected int? getAttIdByGUID(string guid, int docId)
        {
            // Returns the first matching attachment id of the document, with 0 mapped to null so
            // callers can test HasValue.
            int? noGotAttId = DBHelper.executeScalar<int?>(@"select top(1) ATT_ID from DOC_ATTACHMENTS
                where ATT_DOC_ID=@param1 AND ATT_GUID=@param2", docId, guid);
            return noGotAttId == 0 ? (int?)null : noGotAttId;
        }

        protected int? getAttIdByFileName(string filename, int docId)
        {
            // Same lookup matched by file name, with the same mapping of 0 to null.
            int? noGotAttId = DBHelper.executeScalar<int?>(@"select top(1) ATT_ID from DOC_ATTACHMENTS
                where ATT_DOC_ID=@param1 AND ATT_FILENAME=@param2", docId, filename);
            return noGotAttId == 0 ? (int?)null : noGotAttId;
        }

       
      

        protected virtual void checkSignFlags(UniFormDocument uniDoc, bool isMainDoc)
        {
            // Error notifications and documents of type "описание" are exempt; for the rest, a
            // zero rights value means no registered signer, and the message is rejected.
            if (document.Code.Equals(TRANSTYPE_ERROR))
                return;

            if (uniDoc.DocType == "описание")  // в описании!!!
                return;

            if (uniDoc.SignRightFlags == 0)
                throw new Exception534("Полномочий ЭП (флаги " + uniDoc.SignRightFlags + ") под документом " + 
                    uniDoc.guessOriginalFileName() +" GUID="+uniDoc.DocGUID+" недостаточно!", "0100100008");
        }

        public override string generateMsgSubject()
        {
            // The subject is a fixed prefix followed by the document's file name.
            return "ФНС: " + document.filename;
        }
    }
}
