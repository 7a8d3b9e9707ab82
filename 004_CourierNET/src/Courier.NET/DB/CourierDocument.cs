/*
 * Maps one row of the DOCS table to a document object and manages everything attached to that row:
 * XML content in DOC_CONTENT, extracted headers in DOC_HEADERS, the body and attachments in the
 * engine's file store, signatures, history, the access group and multi-user locks in
 * DOC_BLOCKINGS. Rows come in through read or getById and go out through insert and update, which
 * use the column list from getFieldsForQuery and the parameters from fillInsertParameters. Type
 * info (doctype, code, version) is loaded lazily from DOC_TYPES through typeId. The three-argument
 * getDocType also creates a DOC_TYPES row when no match exists. Most update methods run their
 * statement first and only then copy the new value into the object. A new record needs insert
 * before any method that writes by Id, because insert also points the relation ids at the new row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Data.Common;
using System.IO;
using Courier.NET.engine;
using MelveLin.util;
using MelveLin.GUI;
using MelveLin.engine;
using MelveLin.DB;

namespace Courier.NET.DB
{
    /// <summary>
    /// Базовый класс для всех классов, взаимодействующих с системой электронного документооборота.
    /// </summary>
    public class CourierDocument : ACourierDBRecord, IGenericArmDocument
    {
        //статусы документа (свойство 'state')
        public const String DOCSTATE_DRAFT = "DRAFT";
        public const String DOCSTATE_CHECKED = "CHECKED";
        public const String DOCSTATE_SIGNED = "SIGNED";
        public const String DOCSTATE_CRYPTED = "CRYPTED";
        public const String DOCSTATE_SENT = "SENT";
        /// <summary>Документ передается в синхронном режиме</summary>
        public const String DOCSTATE_SIGNING = "SIGNING";
        /// <summary>Документ сохранен в FTP-папке</summary>
        public const String DOCSTATE_STORED = "STORED";
        /// <summary>Ошибка при отправке документа</summary>
        public const String DOCSTATE_SEND_BLOCKED = "SEND_BLOCKED";
        /// <summary>Документ был получен</summary>
        public const String DOCSTATE_RECEIVED = "RECEIVED";
        /// <summary>Документ был обработан</summary>
        public const String DOCSTATE_PROCESSED = "PROCESSED";
        /// <summary>Документ требует ответа</summary>
        public const String DOCSTATE_ANSWERED = "ANSWERED";
        /// <summary>Документ был получен с ошибкой</summary>
        public const String DOCSTATE_PROCESSING_ERROR = "PROCESSING_ERROR";

        // доп. статусы документа (свойство 'ext_state')
        // отправитель
        public const String DOCSTATE_EXT_CONFIRMED = "CONFIRMED";
        public const String DOCSTATE_EXT_DELIVERED = "DELIVERED";
        public const String DOCSTATE_EXT_REGISTERED = "REGISTERED";
        public const String DOCSTATE_EXT_ACCEPTED = "ACCEPTED";
        public const String DOCSTATE_EXT_ACCEPTED_WITH_CORRECTIONS = "ACCEPTED_WITH_CORR";
        public const String DOCSTATE_EXT_FINISHED = "FINISHED";
        public const String DOCSTATE_EXT_CANCELLED = "CANCELLED";
        public const String DOCSTATE_EXT_REJECTED = "REJECTED";
        public const String DOCSTATE_EXT_ANSWER = "ANSWER";
        public const String DOCSTATE_EXT_ANSWER_CREATED = "ANSWER_CREATED";
        public const String DOCSTATE_EXT_ANSWER_SENT = "ANSWER_SENT";
        public const String DOCSTATE_EXT_ANSWER_REJECTED = "ANSWER_REJECTED";
        public const String DOCSTATE_EXT_CLIENT_DECISION_PENDING = "PENDING";
        public const String DOCSTATE_EXT_EOD_OK = "EOD_OK";
        public const String DOCSTATE_EXT_EOD_ERROR = "EOD_ERROR";
        public const String DOCSTATE_EXT_EOD_UU = "EOD_UU";
        public const String DOCSTATE_EXT_ERROR = "ERROR";
        // получатель
        public const String DOCSTATE_EXT_UNREAD = "UNREAD";
        public const String DOCSTATE_EXT_PROTOCOL_RECEIVED = "PROTOCOL";
        public const String DOCSTATE_EXT_VYPISKA_RECEIVED = "VYPISKA_RCVD";
        public const String DOCSTATE_EXT_WITHDRAWN = "WITHDRAW";
        public const String DOCSTATE_EXT_NOFLK = "NOFLK";
        public const String DOCSTATE_EXT_REVOKED = "REVOKED";

        //статус-псевдонимы
        public const String DOCSTATE_DELETED = "DELETED";
        public const String DOCSTATE_HISTORY = "HISTORY";

        //типы документов
        public const String DOCTYPE_PLAINTEXT = "PLAINTEXT";
        public const int DOCTYPE_ID_PLAINTEXT = 1;
        public const String DOCTYPE_UNKNOWN = "UNKNOWN";
        public const int DOCTYPE_ID_UNKNOWN = 9999999;

        #region Технологические константы

        // имя таблицы
        public const String TABLE_NAME = "DOCS";
        // имя первичного ключа таблицы
        public const String PK = "DOC_ID";
        // имена колонок таблицы
        public const String DOC_REL_DOC_ID = "DOC_REL_DOC_ID";
        public const String DOC_ORIG_REL_DOC_ID = "DOC_ORIG_REL_DOC_ID";
        public const String DOC_FILENAME = "DOC_FILENAME";
        public const String DOC_DESCRIPTION = "DOC_DESCRIPTION";
        public const String DOC_CREATE_DATE = "DOC_CREATE_DATE";
        public const String DOC_LAST_EDITED_DATE = "DOC_LAST_EDITED_DATE";
        public const String DOC_SIGN_DATE = "DOC_SIGN_DATE";
        public const String DOC_TRANSFER_DATE = "DOC_TRANSFER_DATE";
        public const String DOC_SENDER_ABN_ID = "DOC_SENDER_ABN_ID";
        public const String DOC_RECIPIENT_ABN_ID = "DOC_RECIPIENT_ABN_ID";
        public const String DOC_CONFIRM_DATE = "DOC_CONFIRM_DATE";
        public const String DOC_STATE = "DOC_STATE";
        public const String DOC_EXT_STATE = "DOC_EXT_STATE";
        public const String DOC_ARCHIVED = "DOC_ARCHIVED";
        public const String DOC_PURGED = "DOC_PURGED";
        public const String DOC_TYPE_ID = "DOC_TYPE_ID";
        public const String DOC_INCOMING = "DOC_INCOMING";
        public const String DOC_HAS_ATTACHMENT = "DOC_HAS_ATTACHMENT";
        public const String DOC_GUID = "DOC_GUID";
        public const String DOC_SERVICE_MSG = "DOC_SERVICE_MSG";
        public const String DOC_GROUP_ID = "DOC_GROUP_ID";
        public const String MAIL_CONTAINER_NAME = "MailAttachmentName";

        public const String UPT_SERVICE_DOC = "UtpDoc";

        #endregion Технологические константы

        #region Протектед-свойства

        /// <summary>
        /// Экземпляр движка
        /// </summary>
        private CourierEngine engine;
        // Id абонентов - полей состояния
        public int senderAbnId;
        public int receiverAbnId;
        // Id типа документа, указывается как ссылка на таблицу DOC_TYPES
        public int typeId;
        // Id строки с контентом документа
        protected int docContentId;
        /// <summary>
        /// insert generates a dash-free GUID when this is null, and Clone always gives the copy a
        /// fresh one.
        /// </summary>
        public String GUID;

        /// <summary>
        /// init sets 1. setDocGroup and setDocGroupForAllChain change it and write it to the
        /// database directly.
        /// </summary>
        public int groupId;

        /// <summary>Заголовки, выведенные дял данного документа на основе XML-кода</summary>
        public Dictionary<String, String> headers = new Dictionary<string, string>();

        /// <summary>
        /// Tag of the element whose attributes and marked children updateDocHeaders(XmlDocument)
        /// turns into headers. It is protected so a subclass can point it at another element.
        /// </summary>
        protected String docHeadersNodeTag = "Документ";

        /// <summary>
        /// Limit that insert applies to description. The description setter applies its own fixed
        /// 255-character limit whatever this field holds.
        /// </summary>
        public int MAX_DESC_LEN = 255;

        /// <summary>
        /// Query для вставки записей
        /// </summary>
        protected static String insertQuery = null;

        /// <summary>
        /// Query для обновления записей
        /// </summary>
        protected static String updateQuery = null;

        #endregion Протектед-свойства

        #region Параметры инициализации

        /// <summary>
        /// Id, указывающее на копию данного документа; для собственно оригинальных документов - равно этому ID
        /// </summary>
        public Int32? relatedDocId { get; set; }
        /// <summary>
        /// Id, указывающее на документ-"основу"; для основанных документов - равно relatedDocId 
        ///  предыдущего в цепочке документа в цепочке документов, для "основных" документов - равно ID документа; 
        /// </summary>
        public Int32? relatedOriginalDocId { get; set; }
        /// <summary>
        /// Имя файла, которым документ сохранен в системе
        /// </summary>
        public String filename { get; set; }

        /// <summary>
        /// Reading calls getDocType, which fetches type info from DOC_TYPES when doctype is empty.
        /// Writing only stores the string and leaves typeId unchanged; setDocType or the Code
        /// setter recompute typeId.
        /// </summary>
        public String docType
        {
            get => getDocType();
            set
            {
                doctype = value;
            }
        }

        protected String doctype = null;
        private String _description = "";

        /// <summary>
        /// Описание документа
        /// </summary>
        public String description
        {
            get
            {
                return _description;
            }
            set
            {
                // A null value passes through, because the null-conditional Length is null and the
                // comparison is false. A 300-character value keeps its first 255 characters.
                String toAssign = value;
                if (toAssign?.Length > 255)
                    toAssign = value.Substring(0, 255);
                _description = toAssign;
            }
        }

        /// <summary>
        /// Код документа по классификатору (обязательно)
        /// </summary>
        protected String code = "";
        /// <summary>
        /// The getter loads type info only when both code and doctype are empty, because getDocType
        /// fills code as a side effect. With doctype set and code empty it returns the empty code
        /// without a lookup.
        /// </summary>
        public String Code
        {
            get
            {
                if (string.IsNullOrEmpty(code) && string.IsNullOrEmpty(doctype))
                    getDocType();
                return code;
            }
            set
            {
                code = value;
                // Uses the doctype and version fields as they are now, so set those first. The
                // lookup may insert a new DOC_TYPES row.
                typeId = getDocType(doctype, code, version);
            }
        }

        /// <summary>
        /// True when the engine's local organization is either party of the document, compared by
        /// abonent id.
        /// </summary>
        public bool isForLocalOrg()
        {
            int localAbnId = CourierEngine.Instance.LocalOrganization.Id;
            return localAbnId == senderAbnId || localAbnId == receiverAbnId;
        }

        /// <summary>
        /// Версия документа по классификатору (необязательно)
        /// </summary>
        public String version { get; set; }

        /// <summary>
        /// Статус документа (исходящего или входящего)
        /// </summary>
        public String state { get; set; }

        /// <summary>
        /// Дополнительный статус документа (исходящего или входящего)
        /// </summary>
        public String extState { get; set; }

        /// <summary>
        /// Признак входящего документа
        /// </summary>
        public bool isIncoming { get; set; }

        /// <summary>
        /// Признак наличия приложений у документа
        /// </summary>
        public bool hasAttachments { get; set; }

        /// <summary>
        /// Compares against the DELETED alias that deleteWithDependencies stores when full removal
        /// fails.
        /// </summary>
        public bool isDeleted
        {
            get
            {
                return state.Equals(DOCSTATE_DELETED);
            }
        }

        public int PriorityGroup { get; set; }

        #endregion Параметры инициализации

        #region Технологические дефолтные поля

        public DateTime? createDate = null;
        public DateTime? lastEditedDate = null;
        /// <summary>Дата подписания документа</summary>
        public DateTime? signDate = null;

        /// <summary>
        /// Дата обработки/передачи/получения
        /// </summary>
        public DateTime? transferDate = null;
        /// <summary>Дата подтверждения (при обработке/передачи/получении)</summary>
        public DateTime? confirmDate = null;
        /// <summary>
        /// Stored flags written by fillInsertParameters and read back by read.
        /// deleteWithDependencies sets isPurged on its fallback path.
        /// </summary>
        public bool isArchived = false;
        public bool isPurged = false;
        public bool isServiceMessage = false;

        #endregion Технологические дефолтные поля

        /// <summary>
        /// The base is built without a connection here. Methods that use the connection field, such
        /// as getDocTypeInternal and the state updates, depend on what the base provides in that
        /// case.
        /// </summary>
        public CourierDocument()
        {
            engine = CourierEngine.Instance;
            init();
        }

        /// <summary>
        /// Resets the text properties to empty strings and the group to 1. Ids, dates and typeId
        /// are left as they are.
        /// </summary>
        protected void init()
        {
            filename = "";
            description = "";
            version = "";
            state = "";
            extState = "";
            code = "";
            groupId = 1;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the headers dictionary, plugin and cached
        /// sender and recipient with the original. The copy gets a new GUID, a creation time of
        /// now, and cleared extended state and transfer and confirm dates. Row id, state and typeId
        /// are copied unchanged.
        /// </summary>
        public CourierDocument Clone(bool keepRelatedDocIds = false)
        {
            CourierDocument clone = (CourierDocument)this.MemberwiseClone();

            clone.extState = "";
            clone.confirmDate = null;
            clone.transferDate = null;
            clone.createDate = DateTime.Now;

            clone.GUID = TextUtils.getGUIDNoDashes();
            // Without keepRelatedDocIds the copy starts a chain of its own: insert then calls
            // updateSelfRelations, which sets both relation ids to the copy's new id.
            if (!keepRelatedDocIds)
            {
                clone.relatedDocId = null;
                clone.relatedOriginalDocId = null;
            }

            return clone;
        }

        /// <summary>
        /// Used when the caller supplies the connection and engine instead of the singleton.
        /// </summary>
        public CourierDocument(DbConnection connection, CourierEngine engine)
            : base(connection)
        {
            this.engine = engine;
            init();
        }

        public CourierEngine Engine
        {
            get
            {
                return engine;
            }
            set
            {
                engine = value;
            }
        }

        #region SQL-запросы

        /// <summary>
        /// Lists 21 columns, leaving out the DOC_ID primary key. fillInsertParameters adds one
        /// parameter for each of the same 21 names.
        /// </summary>
        protected string getFieldsForQuery()
        {
            return DOC_REL_DOC_ID +
                    "," + DOC_ORIG_REL_DOC_ID +
                    "," + DOC_FILENAME +
                    "," + DOC_DESCRIPTION +
                    "," + DOC_CREATE_DATE +
                    "," + DOC_LAST_EDITED_DATE +
                    "," + DOC_SIGN_DATE +
                    "," + DOC_TRANSFER_DATE +
                    "," + DOC_SENDER_ABN_ID +
                    "," + DOC_RECIPIENT_ABN_ID +
                    "," + DOC_CONFIRM_DATE +
                    "," + DOC_STATE +
                    "," + DOC_EXT_STATE +
                    "," + DOC_ARCHIVED +
                    "," + DOC_PURGED +
                    "," + DOC_TYPE_ID +
                    "," + DOC_INCOMING +
                    "," + DOC_HAS_ATTACHMENT +
                    "," + DOC_GUID +
                    "," + DOC_SERVICE_MSG +
                    "," + DOC_GROUP_ID;
        }

        /// <summary>
        /// Returns the static cached statement when one has been assigned; otherwise builds it from
        /// the column list.
        /// </summary>
        public override string getInsertQuery()
        {
            return insertQuery != null ? insertQuery : generateInsertStatement(getFieldsForQuery());
        }

        public override string getUpdateQuery()
        {
            return updateQuery != null ? updateQuery : generateUpdateStatement(getFieldsForQuery());
        }

        #endregion SQL-запросы

        #region Стандартные методы ACourierDBRecord

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        public override void read(DbDataReader reader)
        {
            read(reader, null);
        }

        /// <summary>
        /// Fills dbFields from the current reader row, limited to columnNames when given. Every
        /// column read below through the indexer must be in dbFields. The direct casts unbox to
        /// Int32 or Boolean, so those columns must be non-null in the row, or the cast throws.
        /// </summary>
        public override void read(DbDataReader reader, string[] columnNames)
        {
            dbFields = new Dictionary<String, Object>();

            if (columnNames != null)
                recordToHashMap(reader, (Dictionary<String, Object>)dbFields, columnNames);
            else
                recordToHashMap(reader, (Dictionary<String, Object>)dbFields);

            // The description setter runs on the value read below, so a longer stored description
            // comes back capped at 255 characters.
            id = (Int32)((Dictionary<String, Object>)dbFields)[PK];
            relatedDocId = getNullableIntValue((Dictionary<String, Object>)dbFields, DOC_REL_DOC_ID);
            relatedOriginalDocId = getNullableIntValue((Dictionary<String, Object>)dbFields, DOC_ORIG_REL_DOC_ID);
            filename = ((Dictionary<String, Object>)dbFields)[DOC_FILENAME] as String;
            description = ((Dictionary<String, Object>)dbFields)[DOC_DESCRIPTION] as String;
            createDate = getNullableDateTimeValue((Dictionary<String, Object>)dbFields, DOC_CREATE_DATE);
            lastEditedDate = getNullableDateTimeValue((Dictionary<String, Object>)dbFields, DOC_LAST_EDITED_DATE);
            signDate = getNullableDateTimeValue((Dictionary<String, Object>)dbFields, DOC_SIGN_DATE);
            transferDate = getNullableDateTimeValue((Dictionary<String, Object>)dbFields, DOC_TRANSFER_DATE);
            senderAbnId = (Int32)((Dictionary<String, Object>)dbFields)[DOC_SENDER_ABN_ID];
            receiverAbnId = (Int32)((Dictionary<String, Object>)dbFields)[DOC_RECIPIENT_ABN_ID];
            confirmDate = getNullableDateTimeValue((Dictionary<String, Object>)dbFields, DOC_CONFIRM_DATE);
            state = ((Dictionary<String, Object>)dbFields)[DOC_STATE] as String;
            extState = ((Dictionary<String, Object>)dbFields)[DOC_EXT_STATE] as String;
            isArchived = (Boolean)((Dictionary<String, Object>)dbFields)[DOC_ARCHIVED];
            isPurged = (Boolean)((Dictionary<String, Object>)dbFields)[DOC_PURGED];
            typeId = (Int32)((Dictionary<String, Object>)dbFields)[DOC_TYPE_ID];
            hasAttachments = (Boolean)((Dictionary<String, Object>)dbFields)[DOC_HAS_ATTACHMENT];
            GUID = getNullableStrValue((Dictionary<String, Object>)dbFields, DOC_GUID);
            isServiceMessage = (Boolean)((Dictionary<String, Object>)dbFields)[DOC_SERVICE_MSG];
            isIncoming = (Boolean)((Dictionary<String, Object>)dbFields)[DOC_INCOMING];
            groupId = (Int32)((Dictionary<String, Object>)dbFields)[DOC_GROUP_ID];

            // Any exception from reading these three values is ignored. When the row lacks them,
            // doctype, code and version keep their earlier values, and getDocType loads them from
            // DOC_TYPES later.
            try
            {
                doctype = getNullableStrValue((Dictionary<String, Object>)dbFields, "DT_TYPE");
                code = getNullableStrValue((Dictionary<String, Object>)dbFields, "DT_CODE");
                version = getNullableStrValue((Dictionary<String, Object>)dbFields, "DT_VERSION");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each parameter is named after its column. Nullable ids and dates are passed as they are,
        /// so a null relation id goes to the database as the parameter's null value.
        /// </summary>
        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, DOC_REL_DOC_ID, relatedDocId);
            DBHelper.addWithValue(cmd, DOC_ORIG_REL_DOC_ID, relatedOriginalDocId);
            DBHelper.addWithValue(cmd, DOC_FILENAME, filename);
            DBHelper.addWithValue(cmd, DOC_DESCRIPTION, description);
            DBHelper.addWithValue(cmd, DOC_CREATE_DATE, createDate);
            DBHelper.addWithValue(cmd, DOC_LAST_EDITED_DATE, lastEditedDate);
            DBHelper.addWithValue(cmd, DOC_SIGN_DATE, signDate);
            DBHelper.addWithValue(cmd, DOC_TRANSFER_DATE, transferDate);
            DBHelper.addWithValue(cmd, DOC_SENDER_ABN_ID, senderAbnId);
            DBHelper.addWithValue(cmd, DOC_RECIPIENT_ABN_ID, receiverAbnId);
            DBHelper.addWithValue(cmd, DOC_CONFIRM_DATE, confirmDate);
            DBHelper.addWithValue(cmd, DOC_STATE, state);
            DBHelper.addWithValue(cmd, DOC_EXT_STATE, extState);
            DBHelper.addWithValue(cmd, DOC_ARCHIVED, isArchived);
            DBHelper.addWithValue(cmd, DOC_PURGED, isPurged);
            DBHelper.addWithValue(cmd, DOC_TYPE_ID, typeId);
            DBHelper.addWithValue(cmd, DOC_INCOMING, isIncoming);
            DBHelper.addWithValue(cmd, DOC_HAS_ATTACHMENT, hasAttachments);
            DBHelper.addWithValue(cmd, DOC_GUID, GUID);
            DBHelper.addWithValue(cmd, DOC_SERVICE_MSG, isServiceMessage);
            DBHelper.addWithValue(cmd, DOC_GROUP_ID, groupId);
        }

        /// <summary>
        /// After a successful load, type info is always taken from DOC_TYPES by typeId, replacing
        /// anything read.
        /// </summary>
        public override bool getById(int id)
        {
            bool res = base.getById(id);
            if (res)
                getDocTypeInternal();
            return res;
        }

        #endregion Стандартные методы ACourierDBRecord

        #region Методы для работы с контентом и опознания документа

        /// <summary>
        /// Takes the first DOC_CONTENT row for this id and remembers its row id in docContentId.
        /// When there is no row or its XML is empty, it returns a skeleton from generateXmlHeaders
        /// with an empty document node, serialized with the adapter's XML encoding. The skeleton is
        /// not saved.
        /// </summary>
        public String getDocContentXML()
        {
            CourierDocContent content = new CourierDocContent();
            String xml = null;
            using (DbDataReader reader = content.getAll("DC_DOC_ID=" + this.id.ToString(), null))
            {
                if (reader.Read())
                {
                    content.read(reader);
                    xml = content.Xml;
                    docContentId = content.Id;
                }
                reader.Close();
            }

            if (string.IsNullOrEmpty(xml))
                xml = XmlUtil.getXmlString(generateXmlHeaders(), engine.dbAdapter.XMLColumnEncoding);

            return xml;
        }

        /// <summary>
        /// Lazy getter behind docType: returns the cached string, or loads all three type fields by
        /// typeId when it is empty.
        /// </summary>
        String getDocType()
        {
            if (!string.IsNullOrEmpty(doctype))
                return doctype;
            else
            {
                getDocTypeInternal();
                return doctype;
            }
        }

        /// <summary>
        /// Получение doctype, code и version из БД
        /// </summary>
        void getDocTypeInternal()
        {
            CourierDocumentType docType = new CourierDocumentType(connection);
            docType.getById(typeId);
            doctype = docType.DocType;
            code = docType.Code;
            version = docType.Version;
        }

        public void setDocType(String docType, String code)
        {
            setDocType(docType, code, "");
        }

        /// <summary>
        /// Sets the three type fields and resolves typeId, creating a DOC_TYPES row when none
        /// matches.
        /// </summary>
        public void setDocType(String docType, String code, String version)
        {
            doctype = docType;
            this.code = code;
            this.version = version;
            typeId = getDocType(docType, code, version);
        }

        /// <summary>
        /// Throws when no group has that id; otherwise delegates to the overload that takes a
        /// group.
        /// </summary>
        public void setDocGroup(int groupId)
        {
            CourierUserGroup group = CourierUserGroup.getById<CourierUserGroup>(groupId);
            if (group == null)
                throw new Exception("Не обнаружена группа с Id=" + groupId.ToString());
            setDocGroup(group);
        }

        /// <summary>
        /// Writes DOC_GROUP_ID by this.Id at once, so the document must already be inserted. Also
        /// records a history entry with the group name.
        /// </summary>
        public void setDocGroup(CourierUserGroup group)
        {
            groupId = group.Id;
            DBHelper.execute("UPDATE DOCS SET DOC_GROUP_ID=@param1 WHERE DOC_ID=@param2", group.Id, this.Id);
            addDocHistoryItem("INFO", "SET_GROUP", "Изменена группа доступа на " + group.Name);
        }

        /// <summary>
        /// Updates every row whose DOC_ORIG_REL_DOC_ID equals this id, which covers the document
        /// itself once updateSelfRelations has run. It is meant for the chain's original document.
        /// Only this object's groupId changes in memory, and the returned number comes from the
        /// UPDATE.
        /// </summary>
        public int setDocGroupForAllChain(CourierUserGroup group)
        {
            groupId = group.Id;
            int res = DBHelper.execute("UPDATE DOCS SET DOC_GROUP_ID=@param1 WHERE DOC_ORIG_REL_DOC_ID=@param2", group.Id, this.Id);
            addDocHistoryItem("INFO", "SET_GROUP", "Изменена группа доступа на " + group.Name + " для всей цепочки");
            return res;
        }

        public CourierUserGroup getDocGroup()
        {
            return CourierUserGroup.getById<CourierUserGroup>(this.groupId);
        }

        /// <summary>
        /// Reads the body from the file store by document id and file name.
        /// </summary>
        public byte[] getDocContent()
        {
            ICourierFilestore filestore = CourierEngine.Instance.getFileStore();
            return filestore.readFile(this.id, this.filename, true);
        }

        /// <summary>
        /// Обновляет(сохраняет) содержимое документа
        /// </summary>
        /// <param name="xml">XML-представление документа</param>
        /// <returns>TRUE - если все прошло успешно</returns>
        public bool updateDocContentXML(String xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            updateDocHeaders(doc);

            if (DBHelper.execute("UPDATE DOC_CONTENT SET DC_XML=@param1 WHERE DC_DOC_ID=@param2", xml, this.Id) > 0)
                return true;
            else
                return insertDocContentXML(xml);
        }

        /// <summary>
        /// Serializes with the adapter's XML encoding before storing, so the stored text uses the
        /// same encoding as the skeleton from getDocContentXML.
        /// </summary>
        public bool updateDocContentXML(XmlDocument xml)
        {
            string xmlString = XmlUtil.getXmlString(xml, engine.dbAdapter.XMLColumnEncoding);
            updateDocHeaders(xml);

            if (DBHelper.execute("UPDATE DOC_CONTENT SET DC_XML=@param1 WHERE DC_DOC_ID=@param2", xmlString, this.Id) > 0)
                return true;
            else
                return insertDocContentXML(xmlString);
        }

        /// <summary>
        /// Changes only DOC_STATE. DOC_LAST_EDITED_DATE is left alone, so isDocStateChanged in
        /// another instance still sees a date match and compares only the state values.
        /// </summary>
        public void updateDocState(String state)
        {
            DbCommand cmd = DBHelper.createCommand("UPDATE DOCS SET DOC_STATE=@state WHERE DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "state", state);
            DBHelper.addWithValue(cmd, "id", this.id);
            cmd.ExecuteNonQuery();
            this.state = state;
        }

        public void updateDocStateAndLastEditedDate(string state)
        {
            // The timestamp is set in memory first and the same value is sent to the database.
            // This lets a later isDocStateChanged match the row by exact equality.
            lastEditedDate = DateTime.Now;
            DbCommand cmd = DBHelper.createCommand("UPDATE DOCS SET DOC_STATE=@state, DOC_LAST_EDITED_DATE=@lasteditDate WHERE DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "state", state);
            DBHelper.addWithValue(cmd, "lasteditDate", lastEditedDate);
            DBHelper.addWithValue(cmd, "id", this.id);
            cmd.ExecuteNonQuery();
            this.state = state;
        }

        public void updateDocExtState(String newExtState)
        {
            var cmd = DBHelper.createCommand("UPDATE DOCS SET DOC_EXT_STATE=@state WHERE DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "state", newExtState);
            DBHelper.addWithValue(cmd, "id", this.id);
            // Logged before the assignment, so the message shows the old and new extended state.
            RennefenLogger.infoDevMode("Изменяем расширенный статус " + filename + " с " + extState + " на " + newExtState);
            cmd.ExecuteNonQuery();
            this.extState = newExtState;
        }

        /// <summary>
        /// stateFunc maps an extended state to a priority. Example with DELIVERED=1 and ACCEPTED=2:
        /// current ACCEPTED and new DELIVERED gives 1 &lt; 2, so nothing is written and the result
        /// is false. Equal priorities are written only when changeIfPriorityEqual is true. An
        /// identical string returns false before stateFunc is called. The result is true only when
        /// updateDocExtState ran.
        /// </summary>
        public bool updateExtStateByPriority(string newExtState, Func<string, int> stateFunc, bool changeIfPriorityEqual = true)
        {
            if(newExtState == extState)
                return false;
            else if (stateFunc(newExtState) < stateFunc(this.extState))
            {
                RennefenLogger.infoDevMode("Не обновляем расширенный статус " + extState + " на " + newExtState + " по причине более низкого приоритета");
                return false;
            }
            else if (!changeIfPriorityEqual && stateFunc(newExtState) == stateFunc(this.extState))
            {
                RennefenLogger.infoDevMode("Не обновляем расширенный статус " + extState + " на " + newExtState + " по причине равного приоритета");
                return false;
            }
            else
            {
                RennefenLogger.infoDevMode("Обновляем расширенный статус " + extState + " на " + newExtState);
                updateDocExtState(newExtState);
                return true;
            }
        }

        /// <summary>
        /// Does nothing unless the UNREAD prefix is present. "UNREAD" becomes an empty string, and
        /// "UNREAD DELIVERED" becomes "DELIVERED" by keeping the text after the first space. The
        /// result is stored in DOC_EXT_STATE.
        /// </summary>
        public void setRead()
        {
            if (extState == null || !extState.StartsWith(DOCSTATE_EXT_UNREAD))
                return;
            if (extState == DOCSTATE_EXT_UNREAD)
            {
                extState = "";
            }
            else
            {
                extState = extState.Substring(extState.IndexOf(" ") + 1);
            }
            DbCommand cmd = DBHelper.createCommand("UPDATE DOCS SET DOC_EXT_STATE=@state WHERE DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "state", extState);
            DBHelper.addWithValue(cmd, "id", this.id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Puts UNREAD in front of the current extended state. "DELIVERED" becomes "UNREAD
        /// DELIVERED"; an empty or null state gives just "UNREAD" after Trim. When the prefix is
        /// already there, nothing is written.
        /// </summary>
        public void setUnread()
        {
            if (extState != null && extState.StartsWith(DOCSTATE_EXT_UNREAD))
                return;

            extState = (DOCSTATE_EXT_UNREAD + " " + extState).Trim();
            DbCommand cmd = DBHelper.createCommand("UPDATE DOCS SET DOC_EXT_STATE=@state WHERE DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "state", extState);
            DBHelper.addWithValue(cmd, "id", this.id);
            cmd.ExecuteNonQuery();
        }

        public bool isUnread()
        {
            if (extState == null)
                return false;
            return extState.StartsWith(DOCSTATE_EXT_UNREAD);
        }

        /// <summary>
        /// Writes both values in one statement, then mirrors them in memory.
        /// </summary>
        public void updateDocState(String state, string extState)
        {
            DbCommand cmd = DBHelper.createCommand("UPDATE DOCS SET DOC_STATE=@state, DOC_EXT_STATE=@extstate WHERE DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "state", state);
            DBHelper.addWithValue(cmd, "extstate", extState);
            DBHelper.addWithValue(cmd, "id", this.id);
            cmd.ExecuteNonQuery();
            this.state = state;
            this.extState = extState;
        }

        /// <summary>
        /// Filters only by DS_DOC_ID, so signature rows that point at attachments of this document
        /// are removed as well.
        /// </summary>
        public void deleteAllSignatures()
        {
            DBHelper.execute("DELETE FROM DOC_SIGNATURES WHERE DS_DOC_ID=@param1", this.Id);
        }

        /// <summary>
        /// Deletes each attachment through its own delete method, then clears the flag in memory
        /// and in DOCS.
        /// </summary>
        public void deleteAllAttachments()
        {
            List<CourierAttachment> atts = getAttachments();
            foreach (CourierAttachment att in atts)
            {
                att.delete();
            }
            hasAttachments = false;
            DBHelper.execute("UPDATE DOCS SET DOC_HAS_ATTACHMENT=0 WHERE DOC_ID=@param1", this.Id);
        }

        /// <summary>
        /// Removes signatures, returns to DRAFT with no extended state or sign date, and writes the
        /// whole row with update.
        /// </summary>
        public void unsign()
        {
            deleteAllSignatures();
            state = DOCSTATE_DRAFT;
            extState = "";
            signDate = null;
            update();
        }

        /// <summary>
        /// True when at least one signature row of this document has the given certificate
        /// thumbprint.
        /// </summary>
        public bool isDocSignedByCert(string thumb)
        {
            return DBHelper.executeScalar<int>("SELECT COUNT(DS_ID) FROM DOC_SIGNATURES WHERE DS_DOC_ID=@param1 AND DS_CERT_THUMB=@param2", Id, thumb) > 0;
        }

        /// <summary>
        /// dateField goes into the statement text as a column name, such as DOC_SIGN_DATE, and is
        /// set to the adapter's SQLDATE expression. The matching DateTime field of this object is
        /// not changed and keeps its old value until the row is read again.
        /// </summary>
        public void updateDocStateWithDate(String state, String dateField)
        {
            DbCommand cmd = DBHelper.createCommand("UPDATE DOCS SET DOC_STATE=@state, " + dateField + "=" + engine.dbAdapter.SQLDATE + " WHERE DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "state", state);
            DBHelper.addWithValue(cmd, "id", this.id);
            cmd.ExecuteNonQuery();
            this.state = state;
        }

        /// <summary>
        /// The content row is built before parsing, but it is inserted only after the XML parses
        /// and the headers are rewritten.
        /// </summary>
        public bool insertDocContentXML(String xml)
        {
            CourierDocContent content = new CourierDocContent();
            content.DocId = this.Id;
            content.Xml = xml;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            updateDocHeaders(doc);

            return content.insertNoReturns();
        }

        public bool insertDocContentXML(XmlDocument xml)
        {
            CourierDocContent content = new CourierDocContent();
            content.DocId = this.Id;
            content.Xml = XmlUtil.getXmlString(xml, engine.dbAdapter.XMLColumnEncoding);
            updateDocHeaders(xml);
            return content.insertNoReturns();
        }

        /// <summary>
        /// Replaces all DOC_HEADERS rows of the document with the current headers dictionary.
        /// Entries whose value is null or empty are skipped, so they vanish from the table. Returns
        /// true whenever no statement throws.
        /// </summary>
        public bool updateDocHeaders()
        {
            DbCommand cmd = DBHelper.createCommand("DELETE FROM DOC_HEADERS WHERE HEADER_DOC_ID=@id", connection);
            DBHelper.addWithValue(cmd, "id", this.id);
            cmd.ExecuteNonQuery();

            foreach (string headerName in headers.Keys)
            {
                string headerValue = headers[headerName] as string;
                if (string.IsNullOrEmpty(headerValue))
                {
                    continue;
                }
                CourierDocHeaders header = new CourierDocHeaders(connection);
                header.docId = this.id;
                header.headerName = headerName;
                header.headerValue = headerValue;
                header.insertNoReturns();
            }
            return true;
        }

        /// <summary>
        /// Плагин, обеспечивающий специфическое поведение данного документа при обработке/вызову диалоговых окон и т.п.
        /// </summary>
        protected IDocumentPlugin plugin = null;

        /// <summary>
        /// Returns the cached plugin or asks the engine's PluginsManager for one. A newly fetched
        /// plugin gets the engine before it is cached and returned.
        /// </summary>
        public IDocumentPlugin getDocPlugin()
        {
            if (this.plugin != null)
                return this.plugin;
            else
            {
                plugin = (IDocumentPlugin)engine.PluginsManager.getDocPlugin(this);
                plugin.setEngine(engine);
                return this.plugin;
            }
        }

        /// <summary>
        /// Сбрасывает плагин - вызывается при полной перезагрузке плагинов
        /// </summary>
        public void resetDocPlugin()
        {
            plugin = null;
            //при перезагрузке плагинов старые плаги не должны существовать
            GC.Collect();
        }

        /// <summary>
        ///Устанавливает достпуность единичного действия с документом в зависимости от плагина
        /// </summary>
        /// <param name="action">устанавливаемое действие с документом</param>
        public void setActionAvailability(GenericArmAction action)
        {
            if (this.plugin == null)
                this.getDocPlugin();

            if (!action.ActionVisible)
                action.ActionVisible = plugin.isActionVisible(action.ActionTagName);
            if (!action.ActionEnabled)
            {
                bool smartEnable = !action.IsAvailableInLocalOrgOnly() || this.isForLocalOrg();
                action.ActionEnabled = smartEnable && plugin.isActionEnabled(action.ActionTagName);
            }
            if (!action.ActionAdvertised)
                action.ActionAdvertised = plugin.isActionAdvertised(action.ActionTagName);
        }

        #endregion Методы для работы с контентом и опознания документа

        #region Сервисные методы

        public XmlDocument generateXmlHeaders()
        {
            return generateXmlHeaders(null);
        }

        /// <summary>
        /// Builds a new message document with sender and recipient nodes taken from DOC_ABONENT
        /// lookups, an info node with file and type attributes, and a document node. When docnode
        /// is given, its inner XML is copied into that node. The type attributes come from the
        /// fields directly, so type info that has not been loaded is not fetched here. A null
        /// createDate gives an empty date string.
        /// </summary>
        public XmlDocument generateXmlHeaders(XmlNode docnode)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode nd = doc.CreateElement("Сообщение");
            doc.AppendChild(nd);
            // получатель/отправитель
            CourierAbonent abn = new CourierAbonent(connection);
            abn.getById(senderAbnId);
            XmlNode nd2 = doc.CreateElement("Отправитель");
            nd.AppendChild(nd2);
            XmlUtil.setAttrValue(nd2, "Email", abn.email);
            XmlUtil.setAttrValue(nd2, "Код", abn.code);
            XmlUtil.setAttrValue(nd2, "Наименование", abn.Name);
            CourierAbonent abn2 = new CourierAbonent(connection);
            abn2.getById(receiverAbnId);
            nd2 = doc.CreateElement("Получатель");
            XmlUtil.setAttrValue(nd2, "Email", abn2.email);
            XmlUtil.setAttrValue(nd2, "Код", abn2.code);
            XmlUtil.setAttrValue(nd2, "Наименование", abn2.Name);
            nd.AppendChild(nd2);
            //информаия о файле
            nd2 = doc.CreateElement("Инфо");
            nd.AppendChild(nd2);
            XmlUtil.setAttrValue(nd2, "ИмяФайла", filename);
            XmlUtil.setAttrValue(nd2, "Описание", description);
            XmlUtil.setAttrValue(nd2, "Тип", doctype);
            XmlUtil.setAttrValue(nd2, "Код", code);
            XmlUtil.setAttrValue(nd2, "Версия", version);
            XmlUtil.setAttrValue(nd2, "Дата", createDate.ToString());
            nd2 = doc.CreateElement("Документ");
            nd.AppendChild(nd2);
            if (docnode != null)
            {
                nd2.InnerXml = docnode.InnerXml;
            }
            return doc;
        }

        /// <summary>
        /// Null code and version become empty strings before matching; doctype is not changed. When
        /// several DOC_TYPES rows match, max(dt_id) picks the highest id. When none matches, a row
        /// is inserted with the description "doctype code version" and its id from insert is
        /// returned. Example: ("X", "A", null) looks for version "" and, if absent, creates a type
        /// described "X A ".
        /// </summary>
        public int getDocType(String doctype, String code, String version)
        {
            if (code == null) code = "";
            if (version == null) version = "";
            DbCommand cmd = DBHelper.createCommand("SELECT max(dt_id) FROM " +
                " DOC_TYPES WHERE DT_TYPE=@dt AND DT_CODE=@code AND DT_VERSION=@version", connection);
            DBHelper.addWithValue(cmd, "dt", doctype);
            DBHelper.addWithValue(cmd, "code", code);
            DBHelper.addWithValue(cmd, "version", version);
            Object res = cmd.ExecuteScalar();
            if (res == null || res == DBNull.Value)
            {
                CourierDocumentType dType = new CourierDocumentType(connection);
                dType.Code = code;
                dType.DocType = doctype;
                dType.Version = version;
                dType.Description = doctype + " " + code + " " + version;
                return dType.insert();
            }
            else
                return (int)res;
        }

        /// <summary>
        /// Fills an outgoing document in memory with a creation time of now and a resolved typeId.
        /// Nothing is written to DOCS until insert.
        /// </summary>
        public void init(String doctype, String code, String version, String filename, String description,
            int senderId, int recipientId, String state)
        {
            this.doctype = doctype;
            this.code = code;
            this.version = version;
            this.filename = filename;
            this.description = description;
            senderAbnId = senderId;
            receiverAbnId = recipientId;
            this.state = state;
            typeId = getDocType(doctype, code, version);
            createDate = DateTime.Now;
            isIncoming = false;
        }

        /// <summary>
        /// Fills only the relation ids that are still null, with the document's own id. A new
        /// document with id 57 and both ids null ends with both set to 57, while a clone that kept
        /// its ids is left unchanged.
        /// </summary>
        public void updateSelfRelations()
        {
            if (relatedDocId != null && relatedOriginalDocId != null)
                return;
            if (relatedDocId == null)
                relatedDocId = id;
            if (relatedOriginalDocId == null)
                relatedOriginalDocId = id;
            DbCommand cmd = DBHelper.createCommand("UPDATE " + TABLE_NAME + " SET " + DOC_REL_DOC_ID +
                "=@relatedDocId, " + DOC_ORIG_REL_DOC_ID + "=@relatedOriginalDocId WHERE " + getPKName() + "=@id", connection);
            DBHelper.addWithValue(cmd, "id", this.id);
            DBHelper.addWithValue(cmd, "relatedDocId", relatedDocId);
            DBHelper.addWithValue(cmd, "relatedOriginalDocId", relatedOriginalDocId);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                //нам в любом случае, скорее всего, надо бы получить id, так что ошибки значения не имеют...
            }
        }

        /// <summary>
        /// Order matters: the GUID and typeId must exist before the row is written, and
        /// updateSelfRelations needs the new id. It runs only when the base insert returns a
        /// positive result.
        /// </summary>
        public override int insert()
        {
            if (GUID == null)
                GUID = TextUtils.getGUIDNoDashes();
            if (typeId == 0)
                typeId = getDocType(doctype, code, version);
            if (description != null && description.Length > MAX_DESC_LEN)
                description = description.Substring(0, MAX_DESC_LEN);
            int res = base.insert();
            if (res > 0)
                updateSelfRelations();
            return res;
        }

        /// <summary>
        /// With includeRelated, signatures linked through DS_REL_DOC_ID to this id are also
        /// returned. Attachment signatures (non-null DS_ATT_ID) are left out unless
        /// includeAttSignatures is set. Results are ordered by DS_ID.
        /// </summary>
        public List<CourierSignature> getSignatures(bool includeRelated = false, bool includeAttSignatures = false)
        {
            string sql = includeRelated ? "(DS_DOC_ID = " + this.id + " OR DS_REL_DOC_ID=@param1)" : "DS_DOC_ID = @param1";
            if (!includeAttSignatures)
                sql += " and DS_ATT_ID is null";
            return CourierSignature.getAll<CourierSignature>(sql, "DS_ID", id);
        }

        protected CourierAbonent _sender = null;
        /// <summary>
        /// The getter loads the abonent on first access through getSender and caches it. The setter
        /// lets a caller supply one instead.
        /// </summary>
        public CourierAbonent sender
        {
            get 
            {
                if (_sender != null)
                    return _sender;
                return getSender();
            }
            set
            {
                _sender = value;
            }
        }

        /// <summary>
        /// Always reads the abonent again through the engine's connection and replaces the cached
        /// value, even when one is already cached.
        /// </summary>
        public CourierAbonent getSender()
        {
            CourierAbonent res = new CourierAbonent(Engine.getDBConnection());
            res.getById(senderAbnId);
            this.sender = res;
            return res;
        }

        protected CourierAbonent _recipient = null;
        public CourierAbonent recipient
        {
            get
            {
                if (_recipient != null)
                    return _recipient;
                return getRecipient();
            }
            set
            {
                _recipient = value;
            }
        }

        public CourierAbonent getRecipient()
        {
            CourierAbonent res = new CourierAbonent(Engine.getDBConnection());
            res.getById(receiverAbnId);
            this.recipient = res;
            return res;
        }

        /// <summary>
        /// Returns the other party: the sender for incoming documents, the recipient otherwise. The
        /// row is read again on every call.
        /// </summary>
        public CourierAbonent getContragent()
        {
            return this.isIncoming ? getSender() : getRecipient();
        }

        public byte[] getFile()
        {
            return getDocContent();
        }

        /// <summary>
        /// Stream form of getDocContent, with the same file store key.
        /// </summary>
        public Stream getStream()
        {
            ICourierFilestore filestore = CourierEngine.Instance.getFileStore();
            return filestore.readStream(this.id, this.filename, true);
        }

        public List<CourierAttachment> getAttachments()
        {
            return CourierAttachment.getAll<CourierAttachment>("ATT_DOC_ID=@param1", "", id);
        }

        public List<CourierAttachment> getAttachments(String attType)
        {
            return CourierAttachment.getAll<CourierAttachment>("ATT_DOC_ID=@param1 AND ATT_DOC_TYPE=@param2", "", id, attType);
        }

        public int attachFile(String filename, String attdoctype)
        {
            return attachFile(filename, attdoctype, null);
        }

        /// <summary>
        /// Checks in this order: a non-empty file name, a name different from the main file
        /// ignoring case, no existing attachment with that name on this document, and a non-empty
        /// file. The attachment row is inserted before the file is copied and deleted again when
        /// copying throws. A progress form is shown for files over 1048576 bytes, and
        /// hideProgressForm runs in every case. The document flag is written with a full update
        /// only the first time.
        /// </summary>
        public int attachFile(String filename, String attDocType, string guid)
        {
            CourierAttachment newAtt = new CourierAttachment(CourierEngine.Instance.getDBConnection());
            newAtt.FileName = Path.GetFileName(filename);
            if (newAtt.FileName == "")
                throw new Exception("Вы не можете добавить вложение с пустым именем!");
            if (newAtt.FileName.Equals(this.filename, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Вы не можете добавлять вложение с именем, как у основного файла!");
            var list = CourierAttachment.getAll<CourierAttachment>("ATT_DOC_ID=" + id.ToString() + " AND ATT_FILENAME=@param1", "ATT_ID", newAtt.FileName);
            if (list.Count > 0)
                throw new Exception("Вы не можете повторно добавить вложение с именем " + newAtt.FileName);
            newAtt.DocId = this.Id;
            newAtt.Size = new FileInfo(filename).Length;
            if (newAtt.Size == 0)
                throw new Exception("Файл " + newAtt.FileName + " пуст (имеет нулевую длину)!");
            newAtt.attDocType = attDocType;
            if (guid != null)
                newAtt.GUID = guid;
            int attId = newAtt.insert();
            if (newAtt.Size > 1048576)
                GenericArmGUI.showProgressForm("Добавление вложения " + newAtt.FileName, -1);
            ICourierFilestore filestore = CourierEngine.Instance.getFileStore();
            try
            {
                filestore.writeFileFromFS(this.Id, newAtt.FileName, filename);
            }
            catch
            {
                newAtt.delete();
                throw;
            }
            finally
            {
                GenericArmGUI.hideProgressForm();
            }
            if (!this.hasAttachments)
            {
                this.hasAttachments = true;
                this.update();
            }
            return attId;
        }

        public int attachFile(String filename, byte[] content, String attdoctype, bool setAttFlag)
        {
            return attachFile(filename, content, attdoctype, null, setAttFlag);
        }

        /// <summary>
        /// Same name checks as the disk overload, but the content length is not checked, so empty
        /// content is accepted. setAttFlag controls whether hasAttachments is raised and written.
        /// The non-short-circuit &amp; evaluates both operands, which gives the same result here
        /// because both are bools.
        /// </summary>
        public int attachFile(String filename, byte[] content, String attDocType, string guid, bool setAttFlag)
        {
            CourierAttachment newAtt = new CourierAttachment(CourierEngine.Instance.getDBConnection());
            newAtt.FileName = Path.GetFileName(filename);
            if (newAtt.FileName == "")
                throw new Exception("Вы не можете добавить вложение с пустым именем!");
            if (newAtt.FileName.Equals(this.filename, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Вы не можете добавлять вложение с именем, как у основного файла!");
            var list = CourierAttachment.getAll<CourierAttachment>("ATT_DOC_ID=" + id.ToString() + " AND ATT_FILENAME=@param1", "ATT_ID", newAtt.FileName);
            if (list.Count > 0)
                throw new Exception("Вы не можете повторно добавить вложение с именем " + newAtt.FileName);
            newAtt.DocId = this.Id;
            newAtt.Size = content.Length;
            newAtt.attDocType = attDocType;
            if (guid != null)
                newAtt.GUID = guid;
            int attId = newAtt.insert();
            ICourierFilestore filestore = CourierEngine.Instance.getFileStore();
            filestore.writeFile(this.Id, newAtt.FileName, content);
            if (!this.hasAttachments & setAttFlag)
            {
                this.hasAttachments = true;
                this.update();
            }
            return attId;
        }

        /// <summary>
        /// Получение истории изменений документов
        /// </summary>
        /// <returns></returns>
        public List<CourierDocHistory> getDocHistory()
        {
            return CourierDocHistory.select<CourierDocHistory>("SELECT * FROM DOC_HISTORY, USERS" +
                   " WHERE DH_DOC_ID=" + this.id.ToString() +
                   " AND DH_USER_ID=USER_ID" +
                   " ORDER BY DH_ID ASC");
        }

        /// <summary>
        /// Добавление нового события по документу в историю
        /// </summary>
        public bool addDocHistoryItem(string alertLevel, string action, string comment)
        {
            return addDocHistoryItem(alertLevel, action, comment, null);
        }

        /// <summary>
        /// Logs the event first, then cuts the comment to 4000 characters and stores it with the
        /// engine's current user. An insert failure is shown as a GUI error and returns false
        /// instead of throwing.
        /// </summary>
        public bool addDocHistoryItem(string alertLevel, string action, String comment, int? relDocId)
        {
            RennefenLogger.info(alertLevel + " - " + action + " - " + filename + " - " + comment);

            if (comment != null && comment.Length > 4000)
            {
                comment = comment.Substring(0, 4000);
            }

            try
            {
                CourierDocHistory docHistoryItem = new CourierDocHistory(connection);
                docHistoryItem.alertLevel = alertLevel;
                docHistoryItem.type = action;
                docHistoryItem.comment = comment;
                docHistoryItem.userId = engine.User.Id;
                docHistoryItem.docId = this.id;
                docHistoryItem.relDocId = relDocId;

                return docHistoryItem.insertNoReturns();
            }
            catch (Exception e)
            {
                engine.getGUI().showErrorMessage("Ошибка добавления записи в журнал", e);
                return false;
            }
        }

        #endregion Сервисные методы

        #region Обходы документа

        /// <summary>
        /// Обновляет заголовки документа, связанные с ним.
        /// </summary>
        /// <param name="xml"></param>
        protected void updateDocHeaders(XmlDocument xml)
        {
            headers = new Dictionary<string, string>();
            XmlNodeList list = xml.GetElementsByTagName(docHeadersNodeTag);
            if (list != null && list.Count > 0)
            {
                XmlNode header = list[0];
                foreach (XmlAttribute a in header.Attributes)
                {
                    headers[a.Name] = a.Value;
                }
                var subnodes = header.ChildNodes;
                foreach (XmlNode n in subnodes)
                {
                    if (n.Attributes == null)
                    {
                        break;
                    }
                    if (n.Attributes["header"] != null)
                    {
                        headers[n.Name] = n.InnerText;
                    }
                }
            }
            updateDocHeaders();
        }

        /// <summary>
        /// Reuses the first existing child with that tag or appends one. isMainHeader adds the
        /// "header" attribute, which makes updateDocHeaders(XmlDocument) pick the node up as a
        /// header.
        /// </summary>
        public XmlNode addXmlDocHeader(XmlNode docnode, string name, string value, bool isMainHeader)
        {
            List<XmlNode> list = XmlUtil.getSubnodesByTag(docnode, name);
            XmlNode node = list.Count > 0 ? list[0] : XmlUtil.AppendNode(docnode, name, null);
            if (isMainHeader)
                node.Attributes.Append(docnode.OwnerDocument.CreateAttribute("header"));
            node.InnerText = value;
            return node;
        }

        /// <summary>
        /// Removes every direct child found with that tag, not just the first.
        /// </summary>
        public void removeXmlDocHeader(XmlNode docnode, string name)
        {
            List<XmlNode> list = XmlUtil.getSubnodesByTag(docnode, name);
            foreach (XmlNode node in list)
                node.ParentNode.RemoveChild(node);
        }

        public string getXmlDocHeader(XmlNode docnode, string name)
        {
            return getXmlDocHeader(docnode, name, "");
        }

        public string getXmlDocHeader(XmlNode docnode, string name, String defValue)
        {
            return getXmlDocHeaderStatic(docnode, name, defValue);
        }

        /// <summary>
        /// Статическая версия метода для сокращения кода в Документах
        /// </summary>
        public static string getXmlDocHeaderStatic(XmlNode docnode, string name, String defValue = "")
        {
            XmlNodeList list = docnode.OwnerDocument.GetElementsByTagName(name);
            return list.Count > 0 ? list[0].InnerText : XmlUtil.getAttrValue(docnode, name, defValue);
        }

        /// <summary>
        /// Uses the fixed tag "Документ" rather than docHeadersNodeTag. Returns null when the
        /// document has no such element.
        /// </summary>
        public XmlNode getDocumentXmlNode(XmlDocument xml)
        {
            XmlNodeList subnodes = xml.DocumentElement.GetElementsByTagName("Документ");
            if (subnodes.Count < 1)
                return null;
            return subnodes[0];
        }

        /// <summary>
        /// Parses the stored content, or the generated skeleton when none is stored, which always
        /// contains the node.
        /// </summary>
        public XmlNode getDocumentXmlNode()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(getDocContentXML());
            XmlNodeList subnodes = doc.DocumentElement.GetElementsByTagName("Документ");
            if (subnodes.Count < 1)
                return null;
            return subnodes[0];
        }

        /// <summary>
        /// Adds the document node's attributes to the existing headers dictionary without clearing
        /// it first and without writing to the database.
        /// </summary>
        public void loadHeadersXml()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(getDocContentXML());
            XmlNode root = getDocumentXmlNode(doc);
            foreach (XmlAttribute a in root.Attributes)
            {
                headers[a.Name] = a.Value;
            }
        }

        /// <summary>
        /// Content, headers, history and signatures are deleted outside the try, so an error there
        /// propagates. Attachments, the stored body and the DOCS row are deleted inside it, and an
        /// error in the body deletion is ignored. Any other failure in that block keeps the row and
        /// marks it purged and DELETED through update.
        /// </summary>
        public void deleteWithDependencies()
        {
            RennefenLogger.info("Удаляем XML-контент документа...");
            DBHelper.execute("delete from DOC_CONTENT where DC_DOC_ID=@param1", this.Id);
            RennefenLogger.info("Удаляем заголовки документа...");
            DBHelper.execute("delete from DOC_HEADERS where HEADER_DOC_ID=@param1", this.Id);
            RennefenLogger.info("Удаляем историю документа...");
            DBHelper.execute("delete from DOC_HISTORY where DH_DOC_ID=@param1", this.Id);
            RennefenLogger.info("Удаляем подписи документа...");
            DBHelper.execute("delete from DOC_SIGNATURES where DS_DOC_ID=@param1", this.Id);
            try
            {
                foreach (CourierAttachment att in getAttachments())
                {
                    RennefenLogger.info("Удаляем вложение " + att.FileName);
                    att.delete();
                }
                RennefenLogger.info("Удаляем из хранилища тело документа");
                try
                {
                    engine.Filestore.deleteFile(this.Id, filename);
                }
                catch
                {
                }
                RennefenLogger.info("Удаляем запись из таблицы DOCS");
                DBHelper.execute("delete from DOCS where DOC_ID=@param1", this.Id);
            }
            catch (Exception)
            {
                RennefenLogger.warn("Не смогли полноценно удалить файл - метим как PURGED!");
                isPurged = true;
                state = DOCSTATE_DELETED;
                update();
            }
        }

        #endregion Обходы документа

        #region Хидеры

        /// <summary>
        /// Inserts or updates the single DOC_HEADERS row for this document and name. The value is
        /// truncated to MAX_HEADER_VAL_LEN.
        /// </summary>
        public void setHeader(String name, String value)
        {
            CourierDocHeaders header = CourierDocHeaders.get<CourierDocHeaders>(
                "HEADER_DOC_ID=@param1 and HEADER_NAME=@param2", id, name);
            bool dbExists = true;
            if (header == null)
            {
                header = new CourierDocHeaders();
                dbExists = false;
            }
            header.docId = this.Id;
            header.headerName = name;
            header.headerValue = TextUtils.truncate(value, CourierDocHeaders.MAX_HEADER_VAL_LEN);
            if (dbExists)
                header.update();
            else
                header.insert();
        }

        /// <summary>
        /// Returns an empty string when the header is missing, the same as for a stored empty
        /// value.
        /// </summary>
        public String getHeader(String name)
        {
            CourierDocHeaders header = CourierDocHeaders.get<CourierDocHeaders>(
                "HEADER_DOC_ID=@param1 and HEADER_NAME=@param2", id, name);
            if (header != null)
                return header.headerValue;
            else
                return "";
        }

        /// <summary>
        /// Reads DOC_HEADERS, not the headers field. Rows are ordered by HEADER_ID, so with
        /// duplicate names the later row's value wins.
        /// </summary>
        public Dictionary<String, String> getHeaders()
        {
            List<CourierDocHeaders> headers = CourierDocHeaders.getAll<CourierDocHeaders>(
                "HEADER_DOC_ID=@param1", "HEADER_ID", id);
            Dictionary<String, String> res = new Dictionary<String, String>();
            foreach (var header in headers)
            {
                res[header.headerName] = header.headerValue;
            }
            return res;
        }

        /// <summary>
        /// Returns true when no header with that name exists; otherwise returns the result of the
        /// delete.
        /// </summary>
        public bool removeHeader(String name)
        {
            CourierDocHeaders header = CourierDocHeaders.get<CourierDocHeaders>(
                "HEADER_DOC_ID=@param1 and HEADER_NAME=@param2", id, name);
            if (header != null)
            {
                return header.delete();
            }
            return true;
        }

        #endregion Хидеры

        #region Блокировки

        /// <summary>
        /// Reads the file stored under the document's file name plus ".zip". It is virtual so
        /// subclasses can supply other exchange content.
        /// </summary>
        public virtual byte[] getContentForExchange()
        {
            return CourierEngine.Instance.Filestore.readFile(id, filename + ".zip", true);
        }

        /// <summary>
        /// In single-user mode locking always succeeds. Otherwise a lock row stamped with the
        /// server time is inserted, and success means exactly one affected row. On any other count
        /// the current lock is returned through existingBlock. An exception returns false with
        /// existingBlock left null.
        /// </summary>
        public bool tryLockDocument(String actionName, out IGenericDocBlocking existingBlock)
        {
            existingBlock = null;
            if (!engine.dbAdapter.isMultiUser)
                return true;
            try
            {
                RennefenLogger.infoDevMode("Пытаемся установить блокировку с документа " + Id.ToString() + " " + filename);
                int idRes = DBHelper.execute("INSERT INTO DOC_BLOCKINGS (BLK_DOC_ID, BLK_USER_ID, BLK_TIME, BLK_OPERATION) VALUES(@param1, @param2, getdate(), @param3)", Id, engine.User.Id, actionName);
                if (idRes == 1)
                    return true;
                existingBlock = queryLockState();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Возвращает блокировку документа, если она есть, или NULL, если блокировки нет или нет соединения с БД
        /// </summary>
        /// <returns></returns>
        public IGenericDocBlocking queryLockState()
        {
            if (!engine.dbAdapter.isMultiUser)
                return null;

            List<Dictionary<String, Object>> results = DBHelper.executeQuery("SELECT * FROM DOC_BLOCKINGS WHERE BLK_DOC_ID=@param1", Id);
            if (results.Count == 0)
                return null;
            GenericDocBlocking res = new GenericDocBlocking();
            var dict = results[0];
            res.docId = (Int32)dict["BLK_DOC_ID"];
            res.userId = (Int32)dict["BLK_USER_ID"];
            res.time = (DateTime)dict["BLK_TIME"];
            res.operation = (String)dict["BLK_OPERATION"];
            CourierUser user = CourierUser.get<CourierUser>("USER_ID=@param1", res.userId);
            res.userLogin = user.login;
            res.userName = user.name;
            return res;
        }

        /// <summary>
        /// forceUnlock removes any lock on the document; otherwise only the current user's lock is
        /// removed. The result is true when a row was deleted, and always true in single-user mode.
        /// </summary>
        public bool unlockDocument(bool forceUnlock)
        {
            if (!engine.dbAdapter.isMultiUser)
                return true;
            RennefenLogger.infoDevMode("Пытаемся снять блокировку с документа " + Id.ToString() + " " + filename);
            if (forceUnlock)
            {
                return DBHelper.execute("DELETE FROM DOC_BLOCKINGS WHERE BLK_DOC_ID=@param1", Id) > 0;
            }
            else
            {
                return DBHelper.execute("DELETE FROM DOC_BLOCKINGS WHERE BLK_DOC_ID=@param1 AND BLK_USER_ID=@param2", Id, engine.User.Id) > 0;
            }
        }

        /// <summary>
        /// Проверяет, не поменяли ли состояние документы в других формах.
        /// </summary>
        /// <returns></returns>
        public bool isDocStateChanged()
        {
            if (!engine.dbAdapter.isMultiUser)
                return false;
            if (lastEditedDate == null)
            {
                return DBHelper.executeScalar<int>("SELECT COUNT(*) FROM DOCS WHERE DOC_ID=@param1 AND DOC_STATE=@param2 AND DOC_EXT_STATE=@param3 AND DOC_LAST_EDITED_DATE IS NULL", Id, state, extState) == 0;
            }
            else
            {
                return DBHelper.executeScalar<int>("SELECT COUNT(*) FROM DOCS WHERE DOC_ID=@param1 AND DOC_STATE=@param2 AND DOC_EXT_STATE=@param3 AND DOC_LAST_EDITED_DATE=@param4", Id, state, extState, lastEditedDate) == 0;
            }
        }

        #endregion Блокировки

        public CourierUserGroup selectGroupForPrimaryDocument(bool allowCommonAccessGroups = false, bool autoSelectMostSuitable = false)
        {
            // The log line reads docType and Code through their lazy getters, so type info is
            // loaded here before the raw fields are passed to isDocAllowedInGroup below.
            RennefenLogger.infoDevMode("Выбираем группу для документа " + docType + " " + Code + " " + version + "...");

            List<CourierUserGroup> groups = engine.User.getUserGroups();

            List<Tuple<CourierUserGroup, int>> groupsWithScores = new List<Tuple<CourierUserGroup, int>>();

            foreach (CourierUserGroup group in groups)
            {
                var mark = 0;
                // A group qualifies when it allows this type, with a score from
                // isDocAllowedInGroup. With allowCommonAccessGroups, a group with no allowed-type
                // list also qualifies, keeping whatever score the call put in mark.
                if (group.isDocAllowedInGroup(doctype, code, version, out mark) || (allowCommonAccessGroups && group.AllowedGroupDocTypes.Count == 0))
                {
                    groupsWithScores.Add(new Tuple<CourierUserGroup, int>(group, mark));
                    RennefenLogger.infoDevMode("Добавили подходящую группу " + group.Name + " с score=" + mark.ToString());
                }
            }
            // сортируем в порядке убывания "оценки" группы
            groupsWithScores.Sort((Tuple<CourierUserGroup, int> p1, Tuple<CourierUserGroup, int> p2) => p2.Item2.CompareTo(p1.Item2));
            // Returns null when no group fits. With one group, autoSelectMostSuitable, or an auto
            // script running, the highest score is taken without asking. Otherwise the user picks
            // from a dialog listed in score order, and a cancelled dialog returns null.
            if (groupsWithScores.Count == 0)
            {
                RennefenLogger.infoDevMode("Не нашли подходящей группы!");
                return null;
            }
            else if (groupsWithScores.Count == 1 || autoSelectMostSuitable || AutoScripterSettings.IsAutoScriptRunning)
            {
                RennefenLogger.infoDevMode("Выбрали " + (autoSelectMostSuitable ? "автоматом" : "единственную") + " подходящую группу: " + groupsWithScores[0].Item1.Name);
                return groupsWithScores[0].Item1;
            }
            else
            {
                using (SelectListItemForm form = new SelectListItemForm())
                {
                    form.Text = "Выберите группу доступа для " + filename;
                    form.fillColumns(new String[] { "Наименование" });
                    foreach (Tuple<CourierUserGroup, int> tup in groupsWithScores)
                    {
                        var item = new ListViewItem(tup.Item1.Name);
                        item.Tag = tup.Item1;
                        form.list.Items.Add(item);
                    }
                    CourierUserGroup res = form.selectItem() as CourierUserGroup;
                    RennefenLogger.infoDevMode(res == null ? "Клиент отказался от выбора!" : "Выбрали " + res.Name);
                    return res;
                }
            }
        }

        /// <summary>
        /// Explicit interface members that expose the record's id and field dictionary to code that
        /// works through IGenericArmDocument.
        /// </summary>
        int IGenericArmDocument.Id => this.Id;

        Dictionary<string, object> IGenericArmDocument.dbFields { get => this.dbFields; set => this.dbFields = value; }
    }
}
