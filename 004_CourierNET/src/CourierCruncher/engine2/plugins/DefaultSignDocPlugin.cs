/*
 * Default signing plugin: signs a document's main file, and optionally additional files and
 * attachments, with a user certificate, stores each signature as a database row, and checks
 * existing signatures. Signature roles are bit flags; the flags of all stored signatures are OR-ed
 * together and compared against the required and permitted flags to decide whether a document is
 * fully signed and whether a certificate may sign it. sign runs a fixed sequence: the
 * beforeDocSigning hook, the document state check, getting the private certificate, reading the
 * main content, signing the main file, then additional files, and on failure removes that
 * certificate's signatures for the document. Checking fetches the signed content through
 * getSignedContentStream and tells XML signatures from CMS signatures by their first byte.
 */
using MelveLin;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET;
using Courier.NET.DB;
using Courier.NET.GUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Courier.NET.engine
{
    public partial class DefaultSignDocPlugin : GenericDocPlugin, ISignDocPlugin
    {
        //из сертификата, которым подписываем/проверяем подпись
        public const int RUK_SIGN_FLAGS = 0x0001;
        /// <summary>
        /// Each role is a distinct bit so several roles combine with OR, e.g. RUK | BUH = 0x0003.
        /// </summary>
        public const int BUH_SIGN_FLAGS = 0x0002;
        public const int RESPONSIBLE_PERSON_SIGN_FLAGS = 0x0004;
        public const int RESPONDENT_FLAGS = 0x0080;
        public const int SF_FLAGS = 0x0400;
        /// <summary>
        /// Instance field, so a subclass can require another combination without overriding
        /// getRequiredSignRights.
        /// </summary>
        public int DEFAULT_REQUIRED_SIGN_FLAGS = RUK_SIGN_FLAGS;

        //по умолчанию считаем, что текущий документ - это документ, с которым осуществляется работа
        protected string mainDocFileName = null;

        public void setMainFileName(string fname)
        {
            mainDocFileName = fname;
        }

        /// <summary>
        /// Refreshed by isCertSuitable with the OR of the document's current signature flags.
        /// </summary>
        protected int docSignFlags = 0x0000;
        /// <summary>
        /// When true, a missing main file is generated from the document's exchange XML instead of
        /// raising an error.
        /// </summary>
        protected bool signDocContentXmlAsMainDocContent = false;

        public virtual bool checkSignaturesSet()
        {
            // True only when every required bit is present among the stored signatures, e.g.
            // required 0x0003 against existing 0x0001 gives 0x0001, so false.
            return (getRequiredSignRights() & getSignatureFlags()) == getRequiredSignRights();
        }

        protected virtual int getRequiredSignRights()
        {
            return DEFAULT_REQUIRED_SIGN_FLAGS;
        }

        public virtual void checkSignatures()
        {
            List<CourierSignature> signatures = document.getSignatures();
            // The main file is read once and the same bytes are passed to every signature check.
            byte[] content = engine.Filestore.readFile(document.Id, document.filename, true);
            foreach (CourierSignature sert in signatures)
                checkSignature(content, sert);
        }

        public int getSignatureFlags()
        {
            List<CourierSignature> signatures = document.getSignatures();
            int res = 0;
            // With no signatures the result is 0, which satisfies a requirement only if no flags
            // are required.
            foreach (CourierSignature sert in signatures)
                res |= sert.Flags;
            return res;
        }

        protected virtual bool checkDocStateBeforeSigning()
        {
            if (mainDocFileName == null)
                mainDocFileName = document.filename;

            if (document.state.Equals("DRAFT"))
            {
                //Если документ черновик(не прошел УФЛК), спрашиваем подтверждения
                if (!engine.getGUI().showWarningDlg(getNoFLKWarningMsg()))
                    return false;

                // Signing a draft is allowed after confirmation but leaves a warning entry in the
                // document history.
                document.addDocHistoryItem("WARN", "SIGN", "Подпись документа, не прошедшего ФЛК");
            }

            if (document.state.Equals("DRAFT") || document.state.Equals("CHECKED"))
            {
                IExchangeDocPlugin exporter = CourierEngine.Instance.PluginsManager.getExchangeDocPlugin(document);
                // Drafts and checked documents are first prepared by the exchange plugin; if that
                // fails, signing stops.
                if (!exporter.prepareToSign())
                    return false;
            }
            return true;
        }

        protected X509Certificate2 getPrivateCert(CourierCert courierCert)
        {
            // The certificate must be in the current user's personal store; if it is missing, the
            // user may install it from the bytes stored with the Courier certificate, after which
            // the store is searched again.
            X509Certificate2 cert = CryptUtils.getCertFromStore(courierCert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
            if (cert == null)
            {
                if (!engine.getGUI().showWarningDlg("Сертификат \"" + courierCert.OwnerFIO + ", отпечаток " + courierCert.Thumbprint + " не установлен в хранилище \"Личные\".\r\n Установить его?"))
                {
                    return null;
                }
                try
                {
                    CryptUtils.addCertToX509StoreMY(CryptUtils.getCertFromBytes(courierCert.CertFile));
                }
                catch (Exception ex)
                {
                    engine.getGUI().showErrorMessage("Ошибка добавления сертификата в хранилище", ex);
                    return null;
                }
                cert = CryptUtils.getCertFromStore(courierCert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
                if (cert == null)
                {
                    engine.getGUI().showErrorMessage(String.Format("Не найден сертификат {0}, {1} в личном хранилище.", courierCert.OwnerFIO, courierCert.Thumbprint));
                    return null;
                }
            }
            // A certificate without an associated private key cannot sign, so it is bound to the
            // key media and reloaded from the store.
            if (!cert.HasPrivateKey)
            {
                if (!CryptUtils.bindCertToKeyMedia(CryptUtils.getCertFromBytes(courierCert.CertFile), true))
                {
                    engine.getGUI().showErrorMessage("Ошибка привязки ключевого носителя - убедитесь, что носитель вставлен (обратите внимание, есть ли признаки его активности в момент привязки)");
                    return null;
                }
                //Перечитаем сертификат
                cert = CryptUtils.getCertFromStore(courierCert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
            }

            // Suitability is checked only after installation and binding, so the user may go
            // through those steps and still be refused here.
            if (!isCertSuitable(courierCert))
                return null;

            return cert;
        }

        public virtual bool sign(CourierCert courierCert)
        {
            // The hook runs before the state check, so it runs even when signing is refused
            // afterwards.
            beforeDocSigning();
            if (!checkDocStateBeforeSigning())
                return false;

            X509Certificate2 cert = getPrivateCert(courierCert);
            if (cert == null)
                return false;

            Byte[] docBytes = getMainDocContent();
            try
            {
                // The main file is signed with a null attachment id; additional files follow only
                // if that succeeds.
                signFile(courierCert, cert, docBytes, null);
                signAdditionalFiles(courierCert, cert);
            }
            catch (Exception ex)
            {
                CourierGUI.Instance.showErrorMessage("Ошибка подписи", ex);
                // A failure removes every signature this certificate made on the document,
                // including the main-file signature stored just before, so no partial set remains.
                DBHelper.execute("DELETE FROM DOC_SIGNATURES WHERE DS_DOC_ID=@param1 AND DS_CERT_THUMB=@param2", document.Id, cert.Thumbprint);
                return false;
            }
            document.addDocHistoryItem("INFO", "SIGN", "Подпись документа сертификатом " + courierCert.OwnerFIO + ", отпечаток " + cert.Thumbprint);
            return true;
        }

        protected virtual void beforeDocSigning()
        {
            //пустой по умолчанию обработчик!
        }

        protected virtual String getNoFLKWarningMsg()
        {
            return "Документ " + document.filename + ", по всей видимости, не прошел ФЛК и имеет ошибки. Вы действительно хотите его подписать?";
        }

        protected virtual Byte[] getMainDocContent()
        {
            ICourierFilestore fs = CourierEngine.Instance.getFileStore();
            Byte[] docBytes = null;
            // The third argument passes the opposite of signDocContentXmlAsMainDocContent to the
            // file store.
            docBytes = fs.readFile(document.Id, mainDocFileName, !signDocContentXmlAsMainDocContent);

            if (docBytes == null)
            {
                if (signDocContentXmlAsMainDocContent)
                {
                    IExportDocPlugin expPlugin = engine.PluginsManager.getExportDocPlugin(document);
                    String xml = expPlugin.exportToExchangeFormat();
                    // The generated XML is encoded in the export plugin's external encoding and
                    // saved under document.filename so later reads find it.
                    docBytes = expPlugin.getExternalEncoding().GetBytes(xml);

                    fs.writeFile(document.Id, document.filename, docBytes);
                }
                else
                {
                    throw new Exception("Не найден в файловом архиве основной документ пакета - " + mainDocFileName +
                        "!\r\nОбычно это связано с ручной правкой БД или файлового хранилища. Если документ первичный - удалите его в корзину и пересоздайте с нуля.");
                }
            }
            return docBytes;
        }

        protected virtual bool isCertSuitable(CourierCert courierCert)
        {
            CourierGUI cg = this.engine.getGUI();
            // Three outcomes: no rights at all, no overlap with the flags this document type
            // allows, or rights already fully covered by existing signatures, which needs user
            // confirmation.
            if (courierCert.SignRights == 0)
            {
                cg.showWarningMessage("Сертификат " + courierCert.OwnerFIO + " не имеет полномочий подписи - подписывать им документ бессмысленно." +
                    "\r\nВозможно, Вы не задали полномочия ЭП для него: зайдите в Настройки->Мои данные (пользователь).");
                return false;
            }
            else if ((permittedSignFlags & courierCert.SignRights) == 0)
            {
                cg.showWarningMessage("Сертификат " + courierCert.OwnerFIO + " имеет флаги полномочий [" + cg.getSignRightsString(courierCert.SignRights) +
                "], которые неприменимы для данного типа документа.\r\nОжидались ЭП с полномочиями [" + cg.getSignRightsString(permittedSignFlags) + "].");
                return false;
            }
            else
            {
                docSignFlags = getSignatureFlags();
                // OR-ing leaves docSignFlags unchanged only when the certificate adds no new role,
                // e.g. existing 0x0003 with rights 0x0001 asks, while rights 0x0004 gives 0x0007
                // and passes.
                if ((courierCert.SignRights | docSignFlags) == docSignFlags)
                {
                    return cg.showWarningDlg("Сертификат " + courierCert.OwnerFIO + " имеет флаги полномочий [" + cg.getSignRightsString(courierCert.SignRights) +
                        "], которые уже имеются у данного документа.\r\nВы действительно хотите подписать им документ?");
                }
                else
                    return true;
            }
        }

        protected virtual byte[] signFile(byte[] docContent, X509Certificate2 cert)
        {
            System.Security.Cryptography.Pkcs.SignedCms signedCms = null;
            // When the Cryptography/AlertBeforeSign setting is on, each of the three low-level
            // signing overloads shows the certificate before signing.
            if (this.engine.getBoolSetting("Cryptography", "AlertBeforeSign", false))
            {
                CourierGUI.Instance.showMessage("Подпись сертификатом " + cert.FriendlyName + " " + cert.Thumbprint);
            }

            // The out SignedCms is discarded; only the encoded signature bytes are returned.
            return CryptUtils.sign(docContent, cert, out signedCms, true);
        }

        protected virtual byte[] signFile(String filename, X509Certificate2 cert)
        {
            if (this.engine.getBoolSetting("Cryptography", "AlertBeforeSign", false))
            {
                CourierGUI.Instance.showMessage("Подпись сертификатом " + cert.FriendlyName + " " + cert.Thumbprint);
            }
            return CryptUtils.signFile(filename, cert);
        }

        protected virtual byte[] signFile(System.IO.Stream stream, X509Certificate2 cert)
        {
            if (engine.getBoolSetting("Cryptography", "AlertBeforeSign", false))
            {
                CourierGUI.Instance.showMessage("Подпись сертификатом " + cert.FriendlyName + " " + cert.Thumbprint);
            }
            return CryptUtils.signFile(stream, cert);
        }


        /// <summary>
        /// These overloads pair a low-level signing call with addSignature, so every signed file
        /// becomes a stored signature row.
        /// </summary>
        protected virtual void signFile(CourierCert courierCert, X509Certificate2 cert, byte[] docContent, int? attId)
        {
            byte[] sign = signFile(docContent, cert);
            addSignature(courierCert, sign, attId);
        }

        protected virtual void signFile(CourierCert courierCert, X509Certificate2 cert, System.IO.Stream stream, int? attId)
        {
            byte[] sign = signFile(stream, cert);
            addSignature(courierCert, sign, attId);
        }

        protected virtual void signFile(CourierCert courierCert, X509Certificate2 cert, String filename, int? attId)
        {
            byte[] sign = signFile(filename, cert);
            addSignature(courierCert, sign, attId);
        }

        protected virtual void addSignature(CourierCert courierCert, byte[] signData, int? attId)
        {
            // The flags stored are the certificate's sign rights, which getSignatureFlags later
            // OR-s together; a null attId marks the main document.
            CourierSignature signature = new CourierSignature(engine.getDBConnection())
            {
                Flags = courierCert.SignRights,
                File = signData,
                CertThumbprint = courierCert.Thumbprint,
                DocId = document.Id,
                AttId = attId,
                FIO = courierCert.OwnerFIO
            };
            signature.insert();
        }

        protected virtual void signAdditionalFiles(CourierCert courierCert, X509Certificate2 cert)
        {
        }

        protected virtual void signAttachments(CourierCert courierCert, X509Certificate2 cert, List<CourierAttachment> attachments)
        {
            foreach (CourierAttachment att in attachments)
            {
                //Открываем потоком только файлы размером больше 64М
                int streamMemoryLimit = this.engine.getIntSetting("Debug", "StreamMemoryLimit", 64 * 1024 * 1024);
                // Larger attachments are signed from a stream behind a progress form instead of
                // being loaded into memory.
                if (att.Size > streamMemoryLimit)
                {
                    CourierGUI.showProgressForm("Подпись вложения " + att.FileName);
                    using (System.IO.Stream sin = att.getFileStream())
                    {
                        RennefenLogger.info("Подписываем потоково файл " + att.FileName);
                        signFile(courierCert, cert, sin, att.Id);
                    }
                    CourierGUI.hideProgressForm();
                }
                else
                {
                    signFile(courierCert, cert, att.getFile(), att.Id);
                }
                RennefenLogger.infoDevMode("Подписали вложение " + att.FileName + " " + courierCert.OwnerFIO);
            }
        }

        public bool unsign()
        {
            // Removes all signatures of the document regardless of certificate and always reports
            // success.
            DBHelper.execute("DELETE FROM DOC_SIGNATURES WHERE DS_DOC_ID=@param1", document.Id);
            return true;
        }

        public virtual void checkAndShowDocSignatures()
        {
            CheckSignaturesForm frm = new CheckSignaturesForm();

            frm.ShowAndCheck(document);
        }

        public virtual System.IO.Stream getSignedContentStream(CourierSignature sign)
        {
            // A related document id means the signature covers another document's file; otherwise
            // the file is read from this signature's own document by the name derived from its
            // ids.
            if (sign.RelatedDocId.HasValue)
            {
                //значит, подписано вложение
                if (sign.AttId.HasValue)
                {
                    //Дык, нельзя просто взять и проверить подпись по id вложения!!!! в БД сказано, что id не равны у разных документов
                    //Equals(attId) не проходят. Очевидно, что должны быть проверены главные файлы с одинаковыми именами!!!!!
                    //Поэтому считаем, что если "AttId" <>null - это файл пакета! Ибо try-catch не работает, т.к. отсутствует файл аттача с нужным номером.
                    List<CourierAttachment> atts = CourierDocument.select<CourierAttachment>("select * from DOC_ATTACHMENTS att \r\n                        where ATT_DOC_ID=@param1 \r\n                        and att.ATT_FILENAME in\r\n                            (select ATT_FILENAME from DOC_ATTACHMENTS\r\n                            att1 where att1.ATT_ID=@param2)", sign.RelatedDocId, sign.AttId);


                    // No attachment with a matching name yields null, which
                    // checkSignatureAndVerboseCert turns into an error.
                    if (atts.Count == 0)
                        return null;

                    return atts[0].getFileStream();
                }
                else
                    return new System.IO.MemoryStream(CourierEngine.Instance.getFileStore().readFile(sign.RelatedDocId.Value, sign.AttId));
            }
            else
            {
                String filename = CourierSimpleFileStore.getDBFileName(sign.DocId, sign.AttId);
                return CourierEngine.Instance.getFileStore().readStream(sign.DocId, filename, true);
            }
        }

        public virtual byte[] getSignatureContent(CourierSignature sign)
        {
            return sign.File;
        }

        public virtual X509Certificate2 checkSignatureAndVerboseCert(CourierSignature sign, bool checkCertValidity)
        {
            X509Certificate2 cert = null;
            byte[] signContent = getSignatureContent(sign);

            using (System.IO.Stream docContentStream = getSignedContentStream(sign))
            {

                if (docContentStream == null)
                    throw new Exception("Не удалось получить содержимое документа для проверки");

                // The first byte decides the format: "<" means an XML signature, anything else is
                // decoded as CMS.
                if (signContent[0] == '<')
                {
                    //Linux генерирует внешний XML-формат подписи!, читается только первый байт
                    //Поэтому проверяем по тегам
                    SignedXmlCryptUtil.XmlSignatureData signData = SignedXmlCryptUtil.checkSignature(docContentStream, signContent, true);

                    // The first check consumed the stream, so the retry with the other mode opens
                    // a fresh content stream.
                    if (!signData.IsCorrect)
                    {
                        using (System.IO.Stream docContentStream2 = getSignedContentStream(sign))
                        {
                            signData = SignedXmlCryptUtil.checkSignature(docContentStream2, signContent, false);
                        }
                    }

                    cert = signData.cert;
                    if (!signData.IsCorrect)
                        throw new Exception(signData.errMsg);
                }
                else
                {
                    System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms();
                    // Decode the CMS message.
                    signedCms.Decode(signContent);
                    // A detached signature is checked against the content stream; an attached one
                    // is checked with the content copied into memory.
                    if (signedCms.Detached)
                        CryptUtils.checkDetachedSignStream(docContentStream, signContent);
                    else
                    {
                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        ZipUtils.copyStream(docContentStream, ms);
                        CryptUtils.checkSignature(ms.ToArray(), signContent, out signedCms);
                    }

                    // The certificate returned is the first signer's; other signers are not
                    // reported.
                    cert = signedCms.SignerInfos[0].Certificate;
                }
            }

            // Certificate validity is checked only on request, after the signature itself has been
            // verified.
            if (checkCertValidity)
                ((CourierEngine)CourierEngine.Instance).checkCertificate(cert, false);

            return cert;
        }
    }
}
