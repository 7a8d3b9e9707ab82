/*
 * Holds the plugin logic shared by document types. It binds to the engine singleton and to a
 * CourierDocument, picks signing certificates, lists recipient abonents, clones document XML and
 * builds state captions. GenericExchangeDocPlugin adds the exchange side: encryption certificate
 * lists, mail headers, lookups of related documents and acceptance of unknown counterparty
 * certificates. setDocument must be called before any method that reads document. A certificate
 * list chosen once is stored in multiDocContext under CHOSEN_CERTS, and later calls on the same
 * context return it again. Subclasses set docType, code, version and the recipient filters in the
 * init hook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using MelveLin.util;
using MelveLin.GUI;
using Courier.NET.DB;
using Courier.NET.GUI;
using MelveLin.engine;
using Courier.NET.engine;
using System.Linq;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker;

namespace Courier.NET.engine
{
    public class GenericDocPlugin : IGenericDocPlugin
    {
        public GenericDocPlugin()
        {
            engine = CourierEngine.Instance as CourierEngine;
            // init is virtual and runs inside this constructor, so an override executes before the
            // subclass constructor body. Values it assigns, such as docType, are ready as soon as
            // construction ends.
            init();
        }

        protected CourierEngine engine;
		protected CourierDocument document;

        /// <summary>
        /// Key in multiDocContext under which chooseCertificate stores the selected certificate
        /// list.
        /// </summary>
        protected const string CHOSEN_CERTS = "CHOSEN_CERTS";

		protected string docType = "";
		protected string code = "";
		protected string version = "";

        /// <summary>
        /// When non-empty, getAvailableRecipients keeps only abonents whose ABN_TYPE equals this
        /// value.
        /// </summary>
        protected string AvailableRecipientType = null;

        /// <summary>
        /// Inserted as SQL text, in parentheses, into the abonent filter and joined with AND.
        /// </summary>
        protected string targetAbonentFilterExtraCondition = null;

        /// <summary>
        /// When true, getAvailableRecipients drops abonents whose email domain does not match the
        /// local organization's email.
        /// </summary>
        protected bool checkRecipientEmailDomain = false;

        /// <summary>
        /// Carries values from one call to the next, at present the chosen certificate list.
        /// getMultiDocContext recreates it if it has been set to null.
        /// </summary>
        public Dictionary<string, object> multiDocContext { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// These two instances share one static state dictionary, defined in
        /// GenericVerboseDocStatePlugin.
        /// </summary>
        private GenericVerboseDocStatePlugin p1 = new GenericVerboseDocStatePlugin();
        private GenericVerboseExtDocStatePlugin p2 = new GenericVerboseExtDocStatePlugin();

        /// <summary>
        /// Bit mask of the signing rights this plugin accepts. chooseCertHandlerCondition ANDs it
        /// with a certificate's SignRights.
        /// </summary>
        public int permittedSignFlags = 7;

        public Dictionary<string, object> extraParams = null;

        public Object ExtraData = null;

        protected virtual void init()
		{
		}
		
		public string getPluginDocType()
		{
			return docType;
		}
		
		public string getPluginCode()
		{
			return code;
		}
		
		public string getPluginVersion()
		{
			return version;
		}
		
		public void setEngine(GenericArmEngine engine)
		{
			// A direct cast, so an engine of any other type throws InvalidCastException.
			this.engine = (CourierEngine)engine;
		}
		
		public GenericArmEngine getEngine()
		{
			return engine;
		}
		
		public void setDocument(IGenericArmDocument document)
		{
			// An object that is not a CourierDocument leaves document null, because the as-cast
			// yields null.
			this.document = document as CourierDocument;
		}
		
		public IGenericArmDocument getDocument()
		{
			return document;
		}


        protected virtual String getErrors(List<IMNSFormatError> errors)
        {
            // A null or empty list gives an empty string, not a header.
            if (errors == null || errors.Count == 0) return "";

            StringBuilder sb = new StringBuilder();
            // Each item is cast to MNSFormatError, so any other IMNSFormatError implementation
            // throws InvalidCastException.
            foreach (MNSFormatError error in errors)
            {
                // The line and column prefix is added only when at least one of them is positive.
                // Errors without a position are just their description.
                if (error.getErrorCol() > 0 || error.getErrorLine() > 0)
                    sb.Append("Ошибка в строке " + error.getErrorLine() + " позиция " + error.getErrorCol() + ": ");
                sb.AppendLine(error.getErrorDesc());
            }

            string ret = sb.ToString();

            // Limits the text to 1024 characters. For example, 30 errors of 50 characters (1500 in
            // total) are cut to the first 1024 characters plus the overflow note.
            if (ret.Length > 1024)
            {
                ret = ret.Substring(0, 1024) + "... (слишком много ошибок)";
            }

            return ret;
        }

        protected virtual bool chooseCertHandlerCondition(List<CourierSignature> signatures, ListViewItem listItem, CourierCert cert)
        {
            // OR of the flags of every existing signature, meaning the rights already covered.
            int signsRights = 0;
            
            foreach (var signature in signatures)
            {
                signsRights |= signature.Flags;
                // A certificate that already signed the document is rejected at once, whatever its
                // rights.
                if (signature.CertThumbprint.Equals(cert.Thumbprint, StringComparison.OrdinalIgnoreCase)) return false;
            }

            // Strikes the item through when every permitted right of this certificate is already
            // covered. For example, mask 7, cert rights 3 and signature flags 1 and 2 give 3&3&7 =
            // 3, which equals 3&7 = 3, so the item is struck but still offered.
            if ((signsRights & cert.SignRights & permittedSignFlags) == (cert.SignRights & permittedSignFlags))
            {
                listItem.Font = new Font(listItem.Font, FontStyle.Strikeout);
            }

            // The certificate is offered if it has any right inside permittedSignFlags. Rights 8
            // with mask 7 give 0, so it is rejected.
            return (permittedSignFlags & cert.SignRights) != 0;
        }

        /// <summary>
        /// Set to true when no certificate is chosen, which tells the caller to stop processing the
        /// remaining documents.
        /// </summary>
        public bool multiDocAbort { get; set; }

        protected virtual CourierCert chooseCertificate(string title)
        {
            bool autoSelected;
            // Uses no load handler and excludes certificates that have already signed the
            // document.
            return chooseCertificate(title, null, out autoSelected);
        }

        protected virtual CourierCert chooseCertificate(string title, LoadCertHandler loadCertHandler, out bool isAutoSelected)
        {
            return chooseCertificate(title, loadCertHandler, true, out isAutoSelected);
        }

        protected virtual CourierCert chooseCertificate(string title, LoadCertHandler loadCertHandler, bool excludeAlreadyUsed, out bool isAutoSelected)
        {
            isAutoSelected = false;
            // Both settings count as true only when their text equals "true", ignoring case.
            // AutoChooseCert defaults to true and ShareUserCerts to false.
            bool autoChooseCert = engine.getSetting("Cryptography", "AutoChooseCert", "true").ToLower() == "true";

            bool shareUserCerts = engine.getSetting("Cryptography", "ShareUserCerts", "false").ToLower() == "true";
            
            multiDocContext = getMultiDocContext();
            
            List<CourierCert> signCerts;
			// A list stored earlier is reused as is: no query, no exclusion and no dialog, and
			// isAutoSelected stays false.
			if (multiDocContext.ContainsKey(CHOSEN_CERTS)){
				signCerts = (List<CourierCert>)multiDocContext[CHOSEN_CERTS];
			} else {
                string conditions;
                // Shared mode takes the certificates of every user in the current user's
                // organization (abnId); otherwise only the current user's. Both filters require a
                // validity period that includes now, no revocation date and non-zero sign rights.
                if (shareUserCerts)
                {
                    RennefenLogger.infoDevMode("Берем все сертификаты по организации...");
                    conditions = "(getdate() between CERT_START_DATE and CERT_END_DATE) and CERT_REVOKE_DATE IS NULL " +
                        " and CERT_SIGN_RIGHTS<>0 and CERT_USER_ID IN (SELECT USER_ID FROM USERS WHERE USER_ABN_ID=@param1)";
                    signCerts = AGenericDBRecord.getAll<CourierCert>(conditions, "", new object[] { engine.User.abnId });
                }
                else
                {
                    conditions = "(getdate() between CERT_START_DATE and CERT_END_DATE) and CERT_REVOKE_DATE IS NULL " +
                        " and CERT_SIGN_RIGHTS<>0 and CERT_USER_ID = @param1";
                    signCerts = AGenericDBRecord.getAll<CourierCert>(conditions, "", new object[] { engine.User.Id });
                }
				
                RennefenLogger.infoDevMode("Найдено сертификатов: " + signCerts.Count);

                var _signCerts = new List<CourierCert>();
                var certWasChecked = new HashSet<string>();
                foreach (CourierCert cert in signCerts)
                {
                    bool addCertToList = true;

                    if (excludeAlreadyUsed)
                    {
                        // getSignatures(false, false) supplies the existing signatures. A
                        // certificate that already signed is dropped, so the same key is not used
                        // to sign twice.
                        foreach (CourierSignature signature in document.getSignatures(false, false))
                        {
                            if (signature.CertThumbprint.Equals(cert.Thumbprint, StringComparison.OrdinalIgnoreCase))
                            {
                                RennefenLogger.infoDevMode("Исключаем сертификат, которым документ уже подписан: " + cert.Thumbprint);
                                addCertToList = false;
                                break;
                            }
                        }
                    }

                    // Thumbprints are compared in upper case, so two rows that differ only in case
                    // count as one certificate. This check comes after the exclusion test, so the
                    // first copy of an excluded certificate also marks its thumbprint as seen.
                    if (!certWasChecked.Add(cert.Thumbprint.ToUpper()))
                    {
                        RennefenLogger.infoDevMode("Пропускаем дубль сертификата " + cert.Thumbprint);
                        continue;
                    }

                    if (addCertToList) _signCerts.Add(cert);
                }

                signCerts = _signCerts;

                // The dialog is skipped only when exactly one certificate is left and auto-choice
                // is on. With zero or several left, the dialog is shown.
                if (signCerts.Count == 1 & autoChooseCert)
                {
                    isAutoSelected = true;
                }
                else
                {
                    var certChooseForm = new ChooseCertForm();
                    certChooseForm.certsToDisplay = signCerts;
                    // The progress form is hidden first so that it does not stay over the modal
                    // chooser.
                    GenericArmGUI.hideProgressForm();
                    signCerts = certChooseForm.chooseCertificates(title, false, loadCertHandler);


                }
			}

			// An empty query result, or a cancelled dialog that returns null or an empty list,
			// aborts the run.
			if(signCerts == null || signCerts.Count == 0){
                multiDocAbort = true;
				return null;
			}

			// The old entry is removed first because Dictionary.Add throws on a duplicate key.
			if(multiDocContext.ContainsKey(CHOSEN_CERTS))
				multiDocContext.Remove(CHOSEN_CERTS);
			multiDocContext.Add(CHOSEN_CERTS, signCerts);

			// Only the first certificate is returned. The full list stays in the context for later
			// calls.
			return signCerts[0];
		}

        protected Dictionary<string, object> getMultiDocContext()
        {
            if (multiDocContext == null) multiDocContext = new Dictionary<string, object>();
            return multiDocContext;
        }

        protected virtual List<CourierAbonent> fillRecipientsList(ComboBox combo)
		{
			List<CourierAbonent> recipients = getAvailableRecipients();
			foreach (CourierAbonent abonent in recipients) {
				// The display text is "code name <email>", with the angle-bracket part left out
				// when the email is empty. The abonent object itself is the item's tag.
				String addText = String.IsNullOrEmpty(abonent.email) ? "" : " <" + abonent.email + ">";
				combo.Items.Add(new TextAndTagItem(abonent.code + " " + abonent.Name+ addText, abonent));
			}

			// Selects the first recipient so the combo box never starts empty when recipients
			// exist.
			if (combo.Items.Count > 0)
				combo.SelectedIndex = 0;

			return recipients;
		}
		
		public virtual List<CourierAbonent> getAvailableRecipients()
		{
			List<CourierAbonent> recipients = new List<CourierAbonent>();

			CourierAbonent abonent = new CourierAbonent(engine.getDBConnection());
            string conditionAbonentType = "";
            List<object> queryParams = new List<object>();

            // @param1 exists only when a type is set, so queryParams is empty otherwise.
            if (!String.IsNullOrEmpty(AvailableRecipientType))
            {
                conditionAbonentType = " AND ABN_TYPE=@param1";
                queryParams.Add(AvailableRecipientType);
            }

            if (targetAbonentFilterExtraCondition != null)
            {
                conditionAbonentType += " AND (" + targetAbonentFilterExtraCondition + ")";
            }

            // Only abonents that are neither deleted nor blocked are read, using the adapter's SQL
            // false literal, and they are sorted by code, then name.
            using (DbDataReader records = abonent.getAll("ABN_DELETED=" + engine.dbAdapter.SQLFALSE +
                " AND ABN_BLOCKED=" + engine.dbAdapter.SQLFALSE + conditionAbonentType, "ABN_CODE, ABN_NAME", queryParams.ToArray()))
			{
				try
				{
					while (records.Read()){
						// Each row gets its own CourierAbonent, because every object in the list
						// must stay independent.
						CourierAbonent abn = new CourierAbonent(engine.getDBConnection());
						abn.read(records);
                        
                        if (checkRecipientEmailDomain)
                        {
                            if (!TextUtils.isEmailDomainMatches(engine.LocalOrganization.email, abn.email)) continue;
                        }

                        recipients.Add(abn);
					}
				}
				catch (Exception exc){
					engine.getGUI().showMessage("Ошибка получения списка абонентов: " + exc.Message);
				}
				records.Close();
			}
			return recipients;
		}

        public virtual List<string> getPluginAliasTypes()
        {
            return null;
        }

        public void setPluginDocTypeToAlias(string alias)
        {
            docType = alias;
        }

        public static bool isFormat534Now()
        {
            return isFormat534Now("");
        }

        public static bool isFormat534Now(string exchangeType)
        {
            string date534str = "";
            // First looks for a setting specific to the exchange type. For example, type "X" reads
            // "Format534DateX"; when that is empty, the general Format534Date is used, which
            // defaults to 01.01.0001.
            date534str = CourierEngine.Instance.getSetting("NOFormat", "Format534Date" + exchangeType, "");
            
            if (String.IsNullOrEmpty(date534str))
                date534str = CourierEngine.Instance.getSetting("NOFormat", "Format534Date", "01.01.0001");
            
            IFormatProvider culture = new System.Globalization.CultureInfo("ru-RU", true);
            // The value must be in dd.MM.yyyy form, or ParseExact throws FormatException.
            DateTime date534from = DateTime.ParseExact(date534str, "dd.MM.yyyy", culture);

            // True only when the current time is strictly later than the start date. With the
            // default date, this is always true.
            bool b = DateTime.Now.CompareTo(date534from) > 0;
            return b;
        }

        public virtual string verboseDocState()
        {
            // p1.init fills the base captions once per process. p2.formatLine adds the extended
            // captions by itself.
            p1.init();
            String state = p1.formatLine(document.state, document);

            // If extState is null or unknown, p2 returns it unchanged, and the IsNullOrEmpty check
            // below adds nothing for null or "". A state of SENT with extState DELIVERED gives
            // both captions, joined by a comma.
            String extState = p2.formatLine(document.extState, document);

            if (!String.IsNullOrEmpty(extState)) state += ", " + extState;

            return state;
        }

        protected virtual void copyDocNodeFromClone(CourierDocument docToClone, XmlNode docnode)
        {
            string xmlContent = docToClone.getDocContentXML();

            XmlDocument oldDoc = new XmlDocument();
            oldDoc.LoadXml(xmlContent);

            // Looks up the source document's root data node in a separate XmlDocument, so the
            // target tree is not touched while reading.
            XmlNode oldDocNode = docToClone.getDocumentXmlNode(oldDoc);

            // An empty source node only triggers a warning. The empty content is still copied
            // below, so the new document keeps its default fill.
            if (oldDocNode.ChildNodes.Count == 0)
            {
                CourierGUI.Instance.showWarningMessage("Предположительно, клонируемый документ не содержит данных, " +
                    "которые можно скопировать (например, он был создан путем импорта).\r\n" +
                    "Создаваемый документ будет заполнен по умолчанию!");
            }

            // Setting InnerXml replaces the target's children but not its attributes, which is why
            // the attributes are copied in a separate loop.
            docnode.InnerXml = oldDocNode.InnerXml;

            /* copy attributes */
            foreach(XmlAttribute attribute in oldDocNode.Attributes){
                // Each source attribute goes through XmlUtil.setAttrValueIfNull together with its
                // name and value.
                XmlUtil.setAttrValueIfNull(docnode, attribute.Name, attribute.Value.ToString());
            }

            /* copy attributes of the element with id "Инфо" */
            try
            {
                // GetElementById finds elements only by attributes declared as IDs. A null result
                // makes the loop throw, and the empty catch skips this step so cloning goes on.
                XmlElement old_document_element = oldDocNode.OwnerDocument.GetElementById("Инфо");
                XmlElement newDocElement = docnode.OwnerDocument.GetElementById("Инфо");
                foreach (XmlAttribute attribute in old_document_element.Attributes)
                {
                    XmlUtil.setAttrValueIfNull(newDocElement, attribute.Name, attribute.Value.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// выбираем группу для документа верхнего уровня
        /// </summary>
        /// <param name="allowCommonAccessGroups"></param>
        /// <param name="autoSelectMostSuitable"></param>
        protected void selectGroupForPrimaryDocument(bool allowCommonAccessGroups = false, bool autoSelectMostSuitable = false)
        {
            // Groups are chosen only when the engine allows user group mode. Otherwise groupId is
            // left as it is.
            if (engine.isUserGroupModeAllowed())
            {
                var group = document.selectGroupForPrimaryDocument(allowCommonAccessGroups, autoSelectMostSuitable);

                // A null group, whether none fits or the user did not choose one, stops the
                // operation with a message flagged WARN.
                if (group == null) throw new RegularExceptionWithMessage("Нет подходящих групп доступа, либо группа не выбрана!", "WARN");

                document.groupId = group.Id;
            }
        }

        #region oneMode related

        public virtual bool isOneWindowMode()
        {
            return CourierEngine.isOneWindowMode();
        }
        
        protected virtual bool isDocGroupAutoSelectable()
        {
            // Reads DocGroups/AutoSelectGroup and defaults to false.
            if (engine.getBoolSetting("DocGroups", "AutoSelectGroup", false)) return true;

            return false;
        }
        #endregion

    }

    /// <summary>
    /// Extends the document plugin with sending and receiving. Subclasses supply the
    /// content-specific steps: recipient certificates from signed content, preparation for sending,
    /// parsing of incoming content and the message subject.
    /// </summary>
    public abstract class GenericExchangeDocPlugin : GenericDocPlugin, IExchangeDocPlugin
    {
        /// <summary>
        /// Filled while incoming content is processed, and returned by getErrorMessageForIncoming.
        /// </summary>
        public string errorMsgForIncoming = "";

        public string errorCodeForIncoming = ""; //код ошибки при обработке сообщения. полезно для обработки уведомлений ФНС (при обработке уведомлений, приходящих по почте)

        public Exception errorException = null;

        /// <summary>
        /// Settings section that holds CRLMode and UDCList for handleUnknownCertificate.
        /// </summary>
        protected string docExchangeExtraSettingsTag = "Mail";

        /// <summary>
        /// Rights given to a certificate that the user accepts in handleUnknownCertificate.
        /// </summary>
        protected int defaultRightsForAutoAddedContragentCert = 1;

        protected bool isHandlingUnknownCertificatesAllowed = false;

        /// <summary>
        /// здесь храним список сертификатов неизвестных контрагентов, которые мы уже обработали (если при отсылке не выполнена
        /// цепочка издателей, а пользователь подтвердил доверие сертификату, то он вполне мог подписать только что созданный документ,
        /// т.е. до формирования документа и пр.
        /// </summary>
        protected static HashSet<string> unknownCertsViewed = new HashSet<string>();

        protected GenericExchangeDocPlugin()
        {
        }

        public abstract X509Certificate2Collection getRecipientCerts(byte[] content);

        public abstract bool prepareToSend(X509Certificate2Collection rcptCerts);

        public abstract bool processIncoming(byte[] content);

        public abstract string generateMsgSubject();

        /// <summary>
        /// подготовка документа к отправке по почте или в другом виде
		/// имея на входе сформированный (но не проверенный и не подписанный) документ, необходимо:
		/// 1) добавить подпись к документу, результат получить в массив байт и передать getRecipientCerts()
		/// 2) получить от getRecipientCerts() список сертификатов нужных получателей и передать его в prepareToSend()
		/// 3) prepareToSend() должен вернуть false в случае какой-либо ошибки или true, если всё получилось удачно
        /// </summary>
        /// <param name="addSenderCerts"></param>
        /// <returns></returns>
		public virtual X509Certificate2Collection calcRecipientCerts(bool addSenderCerts)
        {
            // Works on the document currently bound to this plugin.
            return calcRecipientCerts(addSenderCerts, document);
        }

        protected virtual bool isCertSuitableForCrypting(CourierCert cert)
        {
            return true;
        }

        protected virtual X509Certificate2Collection calcRecipientCerts(bool addSenderCerts, CourierDocument document)
        {
            X509Certificate2Collection ret = new X509Certificate2Collection();
                
            // For an incoming document the counterparty is its sender, so encryption targets come
            // from the sender; for an outgoing one they come from the recipient.
            List<CourierCert> recipientCerts = document.isIncoming ? document.getSender().getCertificatesForCrypting()
                : document.getRecipient().getCertificatesForCrypting();

            // Subclasses can drop certificates through isCertSuitableForCrypting. The base accepts
            // all of them.
            recipientCerts = recipientCerts.Where(c => isCertSuitableForCrypting(c)).ToList();

            foreach (CourierCert recipientCert in recipientCerts)
            {
                X509Certificate2 x509Cert = CryptUtils.getCertFromBytes(recipientCert.CertFile);
                // Stored certificate bytes that CryptUtils cannot turn into a certificate are
                // skipped without error.
                if (x509Cert != null)
                    ret.Add(x509Cert);
            }
            
            if(addSenderCerts){

                // An empty recipient set is an error only on this path. With addSenderCerts false,
                // an empty collection is returned.
                if (ret.Count == 0)
                    throw new Exception("Не найдено ни одного действующего сертификата шифрования получателя!");

                recipientCerts = document.getSender().getCertificatesForCrypting();
                foreach (CourierCert recipientCert in recipientCerts)
                {
                    // The sender's certificates are taken from the current user's personal store
                    // by thumbprint, not from stored bytes. Ones missing from the store are
                    // skipped.
                    X509Certificate2 x509Cert = CryptUtils.getCertFromStore(recipientCert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
                    if (x509Cert != null)
                        ret.Add(x509Cert);
                }
            }

            return ret;
        }

        /// <summary>
        /// должна вызываться после вызова processIncoming() для проверки статуса обработки документа
        /// 
        /// при успешном механизме проверки, но с ошибками валидации - возвращает строку с ошибками для отображения пользователю
        /// </summary>
        /// <returns></returns>
        public string getErrorMessageForIncoming()
        {
            // Holds whatever processIncoming left there, and is empty when no error text was set.
            return errorMsgForIncoming;
        }

		/// <summary>
		/// подготовка документа к подписанию
        /// на основе информации из документа блока данных в потоке, заполняем поля, информацию о необходимых подписях и т. д.
        /// в базе данных индекс документа уже есть, guid ещё нет, дат ещё нет
		/// </summary>
		/// <returns></returns>
		public virtual bool prepareToSign()
		{
			return true;
		}

		public virtual List<string> generateHeaders()
		{
			List<string> headers = new List<string>();

			string messageId = document.GUID;
			// Message-ID is always this document's own GUID.
			headers.Add("Message-ID: " + messageId);

            string xMessageId = setXMessageId(messageId);
			
			headers.Add("X-Message-ID: " + xMessageId);
            
            return headers;
		}

        /// <summary>
        /// Вынесли сюда формирование заголовка для PPAC, т.к. он функционирует только в режиме 2-го типа
        /// и некоторых семействах форматов (не во всех !!!)
        /// 
        /// </summary>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public virtual string setXMessageId(string messageId)
        {
            string xMessageId = messageId;

            // A document that is its own chain root, or that has no original ID, keeps its own
            // GUID. For example, document 42 with original 17 gets the GUID of document 17 as its
            // X-Message-ID.
            int? origId = (document.Id == document.relatedOriginalDocId) ? null : document.relatedOriginalDocId;

            if (origId.HasValue)
            {
                CourierDocument origDoc = new CourierDocument(engine.getDBConnection(), engine);
                // The result of getById is not checked, so if document 17 cannot be read,
                // origDoc.GUID is used as it stands.
                origDoc.getById(origId.Value);
                xMessageId = origDoc.GUID;
            }

            return xMessageId;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="beforeDocId"></param>
        /// <param name="guid"></param>
        /// <param name="outcomingOnly"></param>
        /// <param name="firstOnly">если нужно получить первый документ ОРИГИНАЛЬНЫЙ документ</param>
        /// <returns></returns>
        public int? getRelatedDocIdByGUID(int beforeDocId, string guid, bool outcomingOnly = true, bool firstOnly = true)
        {
            string conditionIncoming = "";
            string conditionFirstOnly = "";

            // When incoming documents are allowed, the local organization may appear as sender or
            // recipient. The OR stays inside the parentheses built below.
            if (!outcomingOnly)
                conditionIncoming = " OR DOC_RECIPIENT_ABN_ID=@param2";

            // Limits matches to chain roots, whose ID equals their original-chain ID.
            if (firstOnly)
                conditionFirstOnly = " AND DOC_ID=DOC_ORIG_REL_DOC_ID";

            // @param1 is the GUID, @param2 the local organization ID and @param3 the upper bound.
            // The earliest matching document with a smaller ID that is not purged or deleted wins.
            string query = "select top(1) DOC_ID from DOCS where DOC_GUID=@param1 AND DOC_ID<@param3 AND "
                               + "(DOC_SENDER_ABN_ID=@param2" + conditionIncoming + ") " + conditionFirstOnly + " AND DOC_PURGED=0 AND DOC_STATE<>'DELETED' order by DOC_ID asc";

            return DBHelper.executeScalar<int?>(query, guid, engine.LocalOrganization.Id, beforeDocId);
        }

        protected virtual int? getRelatedDocIdByGUIDAndPackageName(int originalRelatedDocId, string origPackageFilename)
        {
            // Only outgoing documents sent by the local organization, bound to @param3.
            string conditionSender = " DOC_INCOMING=0 AND DOC_SENDER_ABN_ID=@param3 ";

            // Finds the earliest document in the chain rooted at @param1 whose MailAttachmentName
            // header equals the package file name.
            string query = "select top(1) DOC_ID from DOCS INNER JOIN DOC_HEADERS ON DOC_ID=HEADER_DOC_ID where DOC_ORIG_REL_DOC_ID=@param1 AND HEADER_NAME='MailAttachmentName' "
                               + "AND HEADER_VALUE=@param2 AND " + conditionSender + " AND DOC_PURGED=0 AND DOC_STATE<>'DELETED' order by DOC_ID asc";

            return DBHelper.executeScalar<int?>(query, originalRelatedDocId, origPackageFilename, engine.LocalOrganization.Id);
        }

		/// <summary>
		/// Возвращает документ на который данный документ ссылается.
		/// </summary>
		/// <returns></returns>
		public CourierDocument getRelatedDocument()
		{
            // Returns null both when no link is stored and when the linked row cannot be loaded.
            if (!document.relatedDocId.HasValue) return null;

            CourierDocument relatedDoc = new CourierDocument(engine.getDBConnection(), engine);
            return relatedDoc.getById(document.relatedDocId.Value) ? relatedDoc : null;
		}

		/// <summary>
		/// Ссылка на цепочке документов получаем ориганльный документ. т.е. идем до упора вверх, пока ссылка не укажет на себя
		/// </summary>
		/// <returns></returns>
		public CourierDocument getOrigRelatedDocument()
		{
            // Loads the chain root in one step from the stored original ID, without walking the
            // links.
            if (!document.relatedOriginalDocId.HasValue) return null;
                
            CourierDocument origRelatedDoc = new CourierDocument(engine.getDBConnection(), engine);
            return origRelatedDoc.getById(document.relatedOriginalDocId.Value) ? origRelatedDoc : null;
		}

        /// <summary>
        /// эта функция для того, чтобы определить название подписываемого файла (на случай работы профиля построчного архивирования)
        /// 
        /// если существует подпись под документом (Например: «Подписан.sig », где Подписан - имя передаваемого документа) 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
		public virtual string generateAttachmentName(CourierDocument doc)
		{
			// By default the attachment name is the document's file name. Subclasses override this
			// to use other naming.
			return doc.filename;
		}

        public virtual string getNoticeAfterExchange()
        {
            // An empty string means there is no notice to show.
            return "";
        }
        
        /// <summary>
        /// метод, вызываемый при обнаружении сертификата неизвестного контрагента
        /// 
        /// будет работать только для почтового транспорта, и только в том случае, если не удалось проверить
        /// подлинность сертификата по цепочке издателей, которую задает ТП
        /// 
        /// при нескольких обнаруженных сертификатах этот метод будет вызываться несколько раз СРАЗУ (в принципе,
        /// первый обработанный сертификат может быть заменён следующим: поэтому употребляем memory-cache
        /// 
        /// </summary>
        /// <param name="cert"></param>
        /// <returns>сертификат абонента либо null</returns>
        protected virtual CourierCert handleUnknownCertificate(X509Certificate2 cert, CourierAbonent sender)
        {
            string thumbprint = cert.Thumbprint;

            // The static set is shared by all plugin instances for the life of the process. A
            // thumbprint is recorded before any dialog, so later calls for it return null at once,
            // even if the user accepted it the first time.
            if (unknownCertsViewed.Contains(thumbprint)) return null;
            unknownCertsViewed.Add(thumbprint);

            CourierCert certFromStorage = null;

            // Owner and organization names are taken from the parsed subject and used only in the
            // dialog texts.
            Dictionary < string, string> subject = ASN1Parser.parse(cert.Subject);
            string company = ASN1Parser.getCompany(subject);
            string firstName = ASN1Parser.getName(subject);

            GenericArmGUI gui = GenericArmGUI.getInstance();

            gui.showWarningMessage("Обнаружен незнакомый сертификат подписи под входящим сообщением.\r\n" +
                "Владелец: " + firstName + "\r\nОрганизация: " + company + "\r\n" +
                "Отпечаток: " + cert.Thumbprint + "\r\n\r\n" +
                "Издатель:" + cert.Issuer + "\r\n\r\n" +
                "Просмотрите сведения о владельце и издателе, затем АРМ проверит валидность сертификата по цепочке издателей (УЦ).");

            RennefenLogger.info("Проверяем цепочку издателей...");

            bool isChainTrusted = false;
            bool chainBuildOk = false;

            try
            {
                X509Chain chain = new X509Chain();

                // OFFLINE and ONLINE choose the matching revocation mode; any other value disables
                // revocation checks.
                string crlMode = CourierEngine.Instance.getSetting(docExchangeExtraSettingsTag, "CRLMode").ToUpper();
                chain.ChainPolicy.RevocationMode = crlMode.Equals("OFFLINE") ? X509RevocationMode.Offline :
                    (crlMode.Equals("ONLINE") ? X509RevocationMode.Online : X509RevocationMode.NoCheck);

                // The result of Build is kept but does not end the method. The loop below still
                // runs, because a listed trusted CA can vouch for a chain that did not build.
                chainBuildOk = chain.Build(cert);

                // UDCList is read as comma-separated thumbprints in upper case and compared
                // exactly with each chain element's thumbprint in upper case.
                var UDC_LIST = new List<string>(CourierEngine.Instance.getSetting(docExchangeExtraSettingsTag, "UDCList").ToUpper().Split(','));

                foreach (var element in chain.ChainElements)
                {
                    if (element.Certificate == null)
                        continue;

                    RennefenLogger.info("Элемент цепочки: " + element.Certificate.Thumbprint
                        + " " + element.Certificate.SubjectName.Name
                        + " Статус: " + element.ChainElementStatus.ToString());

                    if (UDC_LIST.Contains(element.Certificate.Thumbprint.ToUpper()))
                    {
                        RennefenLogger.info("Обнаружили в списке доверенных УЦ (заданных ТП)!");
                        isChainTrusted = true;
                        break;
                    }
                }

                // If the chain failed and no listed CA was found, only the user's explicit
                // confirmation can mark the certificate as trusted.
                if (!chainBuildOk && !isChainTrusted)
                {
                    if (!gui.showWarningDlg("Невозможно проверить цепочку подлинности для незнакомого сертификата подписи " + firstName + " отпечаток " + thumbprint + ".\r\n" +
                            "Вы уверены, что доверяете этому сертификату (если не уверены, обратитесь в Центр поддержки клиентов)?"))
                    {
                        RennefenLogger.infoDevMode("возвращаем нулл...");
                        return null;
                    }

                    isChainTrusted = true;
                }
            }
            catch (Exception exc)
            {
                // Any failure while building or reading the chain is shown to the user and rejects
                // the certificate.
                gui.showErrorMessage("Ошибка построения цепочки издателей для сертификата", exc);
                return null;
            }

            // Reached when the chain built but contains no listed CA. The user is asked again, and
            // declining rejects the certificate.
            if (!isChainTrusted)
            {
                if (!gui.showWarningDlg("Для незнакомого сертификата подписи под присланными документами " + firstName + " отпечаток " + cert.Thumbprint +
                    " проведена проверка по цепочке издателей, но среди них не найдены доверенные УЦ для данного типа контрагентов (" + sender.type + ").\r\n" +
                    "Все равно желаете доверять этому сертификату?")) return null;
            }
            

            // Even a trusted certificate is added to the sender only after this confirmation.
            // Declining leaves signatures made with it unaccepted.
            if (!gui.showConfirmDlg("Данный сертификат " + firstName + " отпечаток " + cert.Thumbprint +
                                " не числится за организацией-отправителем: " + sender.Name + ".\r\n" +
                                "Добавить в список сертификатов специалистов данного контрагента" + 
                                    (chainBuildOk ? " (проверка по цепочке издателей пройдена успешно)" : "" )
                                    + "?"))
            {
                gui.showWarningMessage("Сертификат не будет добавлен в список сертификатов отправителя, и подписи, сформированные им, будут считаться юридически ничтожными.\r\n" +
                    "Это, вероятно, приведет к отвержению подписанных им входящих сообщений (ситуация ШТАТНАЯ).");
                return null;
            }
            else
            {
                using (EditAbonentForm f = new EditAbonentForm())
                {
                    f.Abonent = sender;
                    f.Engine = (CourierEngine)CourierEngine.Instance;
                    // Adds the certificate to the sender with the default rights for auto-added
                    // certificates. The form is disposed right away and never shown.
                    f.addCertificate(cert, false, defaultRightsForAutoAddedContragentCert, false);
                }

                gui.showMessage("Сертификат " + firstName + " добавлен - просьба проверить полномочия!");

                // Reads the certificate back from the sender by thumbprint, so the caller gets the
                // stored record, or null if it is not found.
                certFromStorage = sender.getCertificateByThumbprint(cert.Thumbprint);

                return certFromStorage;
            }

        }

        /// <summary>
        /// метод, вызываемый экземпляром класса DocumentExchange после того, как документ
        /// будет успешно отправлен какому-либо получателю (отправителю)
        /// </summary>
        public virtual void afterDocumentSent()
        {

        }
    }


}
