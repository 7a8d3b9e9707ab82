/*
 * Maps several database tables to record classes built on a shared base record type, plus a small
 * helper that reads lists through them. Each record class names its table, primary key and
 * columns, builds its insert and update SQL from a comma-separated column list, copies a reader
 * row into its fields in read, and binds its fields as same-named parameters in
 * fillInsertParameters. The attachment record also works with the engine's file store: deleting
 * removes the stored file before any rows. Inserting first clears older rows for the same document
 * and file name, together with their signatures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using Courier.NET.engine;
using MelveLin.util;
using MelveLin.DB;
using System.Text;

namespace Courier.NET.DB
{
    /// <summary>
    /// One DOC_ATTACHMENTS row per file attached to a document; the bytes live in the engine's file
    /// store, addressed by DocId and FileName, while the row holds metadata and its id links
    /// signatures.
    /// </summary>
    public class CourierAttachment : ACourierDBRecord
    {
        public const string TABLE_NAME = "DOC_ATTACHMENTS";
        public const string PK         = "ATT_ID";

        public const string ATT_DOC_ID   = "ATT_DOC_ID";
        public const string ATT_FILENAME = "ATT_FILENAME";
        public const string ATT_SIZE     = "ATT_SIZE";
        public const string ATT_GUID     = "ATT_GUID";
        public const string ATT_DOC_TYPE = "ATT_DOC_TYPE";

        public const string DEFAULT_ATT_TYPE = "Вложение";

        public int DocId { get; set; }
        public string FileName { get; set; }
        public string attDocType { get; set; }
        public long Size { get; set; }
        public string GUID { get; set; }

        public CourierAttachment()
        {
            GUID = TextUtils.getGUIDNoDashes();
            attDocType = DEFAULT_ATT_TYPE;
        }
        /// <summary>
        /// Same defaults as the parameterless constructor, a fresh dash-free GUID and the default
        /// type, plus binding the given connection.
        /// </summary>
        public CourierAttachment(DbConnection conn)
        {
            connection = conn;
            GUID = TextUtils.getGUIDNoDashes();
            attDocType = DEFAULT_ATT_TYPE;
        }

        public override string getTableName() { return TABLE_NAME; }
        public override string getPKName() { return PK; }

        /// <summary>
        /// Keep this column list, the one in getUpdateQuery and the parameters in
        /// fillInsertParameters in step when adding or removing a column.
        /// </summary>
        public override string getInsertQuery()
        {
            return generateInsertStatement(ATT_DOC_ID + "," + ATT_FILENAME + "," + ATT_SIZE + "," + ATT_GUID + "," + ATT_DOC_TYPE);
        }
        public override string getUpdateQuery()
        {
            return generateUpdateStatement(ATT_DOC_ID + "," + ATT_FILENAME + "," + ATT_SIZE + "," + ATT_GUID + "," + ATT_DOC_TYPE);
        }

        /// <summary>
        /// The id and doc id casts expect non-NULL integer columns.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            id       = (int)reader[PK];
            DocId    = (int)reader[ATT_DOC_ID];
            FileName = reader[ATT_FILENAME].ToString();
            // The size column may arrive boxed as either long or int; unboxing a boxed int as long
            // throws InvalidCastException, so the catch retries as int and widens it to long.
            try
            {
                Size = (long)reader[ATT_SIZE];
            }
            catch
            {
                Size = (int)reader[ATT_SIZE];
            }
            GUID       = reader[ATT_GUID].ToString();
            attDocType = reader[ATT_DOC_TYPE].ToString();
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, ATT_DOC_ID, DocId);
            DBHelper.addWithValue(cmd, ATT_FILENAME, FileName);
            DBHelper.addWithValue(cmd, ATT_SIZE, Size);
            DBHelper.addWithValue(cmd, ATT_GUID, GUID);
            DBHelper.addWithValue(cmd, ATT_DOC_TYPE, attDocType);
        }

        /// <summary>
        /// getFile, getFileToTmp and getFileStream all ask the engine's file store for the same
        /// DocId and FileName pair, passing true as the third argument; they differ only in
        /// returning bytes, a temporary file path or a stream.
        /// </summary>
        public byte[] getFile()
        {
            ICourierFilestore fs = CourierEngine.Instance.getFileStore();
            return fs.readFile(DocId, FileName, true);
        }

        public string getFileToTmp()
        {
            ICourierFilestore fs = CourierEngine.Instance.getFileStore();
            return fs.readFileToTmp(DocId, FileName, true);
        }        

        public System.IO.Stream getFileStream()
        {
            ICourierFilestore fs = CourierEngine.Instance.getFileStore();
            return fs.readStream(DocId, FileName, true);
        }

        /// <summary>
        /// The stored file goes first, and rows are touched only if that succeeds, so a failed file
        /// delete returns false after a warning and leaves the row and its signatures intact.
        /// Signatures pointing at this attachment's id are removed before the attachment row
        /// itself.
        /// </summary>
        public override bool delete()
        {
            if (CourierEngine.Instance.Filestore.deleteFile(DocId, FileName))
            {
                DBHelper.execute("DELETE FROM DOC_SIGNATURES WHERE DS_ATT_ID=@param1", Id);
                base.delete(); 
                return true;
            }
            else
            {
                RennefenLogger.warn("Не удалось удалить вложение - скорее всего, недостаток полномочий!");
                return false;
            }
        }

        /// <summary>
        /// Both insert paths clear older attachments with the same DocId and FileName first, so
        /// re-attaching a file under an existing name replaces the old row instead of adding a
        /// second one.
        /// </summary>
        public override bool insertNoReturns()
        {
            deleteOldDuplicateAtt();
            return base.insertNoReturns();
        }

        public override int insert()
        {
            deleteOldDuplicateAtt();
            return base.insert();
        }

        /// <summary>
        /// Counts matches first, so the deletes and log lines run only when something exists.
        /// Signatures go before attachments because the signature delete finds its targets through
        /// a subquery on DOC_ATTACHMENTS; reversed, that subquery would match nothing and the
        /// signatures would stay. Only rows are deleted, not stored files. Example: document 7
        /// holds "a.pdf" twice with 3 signatures in total; the count is 2, the first delete removes
        /// 3 signatures, the second removes 2 attachments.
        /// </summary>
        private void deleteOldDuplicateAtt()
        {
            int recsAffec = DBHelper.executeScalar<int>("SELECT COUNT(*) FROM DOC_ATTACHMENTS WHERE ATT_DOC_ID=@param1 AND ATT_FILENAME=@param2", DocId, FileName);
            if (recsAffec > 0)
            {
                recsAffec = DBHelper.execute("DELETE FROM DOC_SIGNATURES WHERE DS_DOC_ID=@param1 AND DS_ATT_ID IN (SELECT ATT_ID FROM DOC_ATTACHMENTS WHERE ATT_DOC_ID=@param1 AND ATT_FILENAME=@param2)", DocId, FileName);
                RennefenLogger.info("Удалено старых ЭП под аттачментом "+ FileName + ": " +  recsAffec.ToString());
                recsAffec = DBHelper.execute("DELETE FROM DOC_ATTACHMENTS WHERE ATT_DOC_ID=@param1 AND ATT_FILENAME=@param2", DocId, FileName);
                RennefenLogger.info("Удалено старых аттачментов с именем " + FileName + ": " + recsAffec.ToString());
            }
        }

        /// <summary>
        /// Signatures whose DS_ATT_ID equals this attachment's id.
        /// </summary>
        public List<CourierSignature> getSignatures()
        {
            return getAll<CourierSignature>("DS_ATT_ID=@param1", "", Id);
        }

        /// <summary>
        /// Builds and loads a new document object by DocId on every call; nothing is cached here.
        /// </summary>
        public CourierDocument getDocument()
        {
            CourierDocument doc = new CourierDocument();
            doc.getById(DocId);
            return doc;
        }
    }

    /// <summary>
    /// A DOC_BLOCKINGS row recording which user blocks which document, when, and for which
    /// operation; userLogin and userName are not columns of this table and are filled only by read.
    /// </summary>
    public class CourierBlocking : ACourierDBRecord, IGenericDocBlocking
    {
        public const string TABLE_NAME = "DOC_BLOCKINGS";
        public const string PK = "BLK_ID";

        public const string BLK_DOC_ID = "BLK_DOC_ID";
        public const string BLK_USER_ID = "BLK_USER_ID";
        public const string BLK_TIME = "BLK_TIME";
        public const string BLK_OPERATION = "BLK_OPERATION";

        /// <summary>
        /// Static, so shared by all instances of the class; nothing here assigns them, and while
        /// they are null each getter regenerates its statement on every call.
        /// </summary>
        protected static string insertQuery = null;
        protected static string updateQuery = null;


        public CourierBlocking(DbConnection connection) : base(connection) { }
        public CourierBlocking() : base() { }

        /// <summary>
        /// Declared with new to hide the inherited Id with a settable property over the same id
        /// field.
        /// </summary>
        public new int Id { get { return id; } set { id = value; } }
        public int docId { get; set; }
        public int userId { get; set; }
        public string userLogin { get; set; }
        public string userName { get; set; }
        public DateTime time { get; set; }
        public string operation { get; set; }

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        public override string getInsertQuery()
        {
            return insertQuery == null ? generateInsertStatement(BLK_DOC_ID + "," + BLK_USER_ID + "," + BLK_TIME + "," + BLK_OPERATION) : insertQuery;
        }
        public override string getUpdateQuery()
        {
            return updateQuery == null ? generateUpdateStatement(BLK_DOC_ID + "," + BLK_USER_ID + "," + BLK_TIME + "," + BLK_OPERATION) : updateQuery;
        }

        /// <summary>
        /// The row is copied into dbFields first and the typed fields are cast from it; the casts
        /// expect non-NULL values in all four columns.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            dbFields = new Dictionary<string, object>();
            recordToHashMap(reader, dbFields);
            id = (int)reader[PK];
            docId = (int)dbFields[BLK_DOC_ID];
            userId = (int)dbFields[BLK_USER_ID];
            time = (DateTime)dbFields[BLK_TIME];
            operation = (string)dbFields[BLK_OPERATION];

            //из связаной таблицы
            CourierUser user = get<CourierUser>("USER_ID=@param1", userId);
            // Login and name come from the user row fetched just above by USER_ID, so every read
            // costs one extra lookup and relies on that lookup finding the user.
            userLogin = user.login;
            userName = user.name;
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, BLK_DOC_ID, docId);
            DBHelper.addWithValue(cmd, BLK_USER_ID, userId);
            DBHelper.addWithValue(cmd, BLK_TIME, time);
            DBHelper.addWithValue(cmd, BLK_OPERATION, operation);
        }
    }


    /**
     * тут хранится стал и фингерпринт сертификата операциониста, которым он должен подписывать документы
     */
    public class CourierCert : ACourierDBRecord
    {
        /// <summary>
        /// Table of certificates tied to users: thumbprint, encryption flag, signing rights, owner
        /// details, validity dates, revocation date and the certificate file.
        /// </summary>
        public const string TABLE_NAME = "CERTIFICATES";
        public const string PK = "CERT_ID";

        public const string CERT_USER_ID = "CERT_USER_ID";
        public const string CERT_SIGN_STAMP = "CERT_SIGN_STAMP";
        public const string CERT_CRYPT_FLAG = "CERT_CRYPT_FLAG";
        public const string CERT_SIGN_RIGHTS = "CERT_SIGN_RIGHTS";
        public const string CERT_SIGN_FIO = "CERT_SIGN_FIO";
        public const string CERT_START_DATE = "CERT_START_DATE";
        public const string CERT_END_DATE = "CERT_END_DATE";
        public const string CERT_COMPANY = "CERT_COMPANY";
        public const string CERT_EMAIL = "CERT_EMAIL";
        public const string CERT_POSITION = "CERT_POSITION";
        public const string CERT_FILE = "CERT_FILE";
        public const string CERT_REVOKE_DATE = "CERT_REVOKE_DATE";

        private int userId;
        private string thumbprint;		// Отпечаток. заменяет стал
        private bool isForEncryption;
        private int signRights;
        private string ownerFIO;
        private DateTime? startDate;
        private DateTime? endDate;
        private string ownerCompany;
        private string ownerEmail;
        private string ownerPosition;
        private DateTime? revokeDate;
        /// <summary>
        /// Raw certificate bytes; read keeps at most 16384 of them.
        /// </summary>
        private byte[] certFile;
        protected static string insertQuery = null;
        protected static string updateQuery = null;


        public CourierCert(DbConnection connection) : base(connection) { }
        public CourierCert() : base() { }

        public int UserId { get { return userId; } set { userId = value; } }
        public string Thumbprint { get { return thumbprint; } set { thumbprint = value; } }
        public bool IsForEncryption { get { return isForEncryption; } set { isForEncryption = value; } }
        public int SignRights { get { return signRights; } set { signRights = value; } }
        public string OwnerFIO { get { return ownerFIO; } set { ownerFIO = value; } }
        public string OwnerCompany { get { return ownerCompany; } set { ownerCompany = value; } }
        public string OwnerEmail { get { return ownerEmail; } set { ownerEmail = value; } }
        public string OwnerPosition { get { return ownerPosition; } set { ownerPosition = value; } }
        public DateTime? StartDate { get { return startDate; } set { startDate = value; } }
        public DateTime? EndDate { get { return endDate; } set { endDate = value; } }
        /// <summary>
        /// True only when a revocation date is set and is not after now. Example: revoked yesterday
        /// gives true, a revocation date of tomorrow gives false, no date gives false.
        /// </summary>
        public bool IsRevoked { get { return revokeDate.HasValue && !(revokeDate.Value.CompareTo(DateTime.Now) > 0); } }
        public DateTime? RevokeDate{ get { return revokeDate; } set { revokeDate = value; } }
        public byte[] CertFile { get { return certFile; } set { certFile = value; } }

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        public override string getInsertQuery()
        {
            // Twelve columns; update uses the same list, and fillInsertParameters binds the same
            // twelve names.
            return insertQuery == null ? generateInsertStatement(CERT_USER_ID + "," + CERT_SIGN_STAMP + "," + CERT_CRYPT_FLAG + "," + CERT_SIGN_RIGHTS + "," + CERT_SIGN_FIO + "," + CERT_START_DATE + "," + CERT_END_DATE + "," + CERT_COMPANY + "," + CERT_EMAIL + "," + CERT_POSITION+ "," + CERT_FILE + "," + CERT_REVOKE_DATE) : insertQuery;
        }
        public override string getUpdateQuery()
        {
            return updateQuery == null ? generateUpdateStatement(CERT_USER_ID + "," + CERT_SIGN_STAMP + "," + CERT_CRYPT_FLAG + "," + CERT_SIGN_RIGHTS + "," + CERT_SIGN_FIO + "," + CERT_START_DATE + "," + CERT_END_DATE + "," + CERT_COMPANY + "," + CERT_EMAIL + "," + CERT_POSITION+ "," + CERT_FILE + "," + CERT_REVOKE_DATE) : updateQuery;
        }

        public override void read(DbDataReader reader)
        {
            dbFields = new Dictionary<string, object>();
            recordToHashMap(reader, dbFields);
            id = (int)reader[PK];
            // getNullableIntValue can yield null, and casting a null int? to int throws
            // InvalidOperationException, so a row without a user id cannot be read.
            userId = (int) getNullableIntValue(dbFields, CERT_USER_ID);
            thumbprint = getNullableStrValue(dbFields, CERT_SIGN_STAMP);
            isForEncryption = (bool)dbFields[CERT_CRYPT_FLAG];
            signRights = (int)dbFields[CERT_SIGN_RIGHTS];
            ownerFIO = getNullableStrValue(dbFields, CERT_SIGN_FIO);
            // Cast directly although the fields are nullable, so a NULL start or end date makes
            // these casts throw.
            startDate = (DateTime) dbFields[CERT_START_DATE];
            endDate = (DateTime) dbFields[CERT_END_DATE];
            ownerCompany = getNullableStrValue(dbFields, CERT_COMPANY);
            ownerEmail = getNullableStrValue(dbFields, CERT_EMAIL);
            ownerPosition = getNullableStrValue(dbFields,CERT_POSITION);
            // читаем файл одним блоком до 16 КБ
            byte[] buf = new byte[16384];
            // GetBytes fills the 16 KB buffer and returns how many bytes it copied, and certFile
            // gets exactly that length. Example: a 1200-byte certificate gives filled = 1200 and a
            // 1200-byte array; a longer blob is cut to its first 16384 bytes. A NULL column leaves
            // certFile null.
            int ordinal = reader.GetOrdinal(CERT_FILE);
            certFile = null;
            if (!reader.IsDBNull(ordinal))
            {
                long filled = reader.GetBytes(ordinal, 0, buf, 0, buf.Length);
                certFile = new byte[filled];
                Array.Copy(buf, certFile, filled);
            }
            // Read through the reader rather than dbFields, so a NULL revocation date stays null
            // instead of failing a cast.
            revokeDate = getNullableDateTimeValue(reader, CERT_REVOKE_DATE);
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, CERT_USER_ID, userId);
            DBHelper.addWithValue(cmd, CERT_SIGN_STAMP, thumbprint);
            DBHelper.addWithValue(cmd, CERT_CRYPT_FLAG, isForEncryption);
            DBHelper.addWithValue(cmd, CERT_SIGN_RIGHTS, signRights);
            DBHelper.addWithValue(cmd, CERT_SIGN_FIO, ownerFIO);
            DBHelper.addWithValue(cmd, CERT_START_DATE, startDate);
            DBHelper.addWithValue(cmd, CERT_END_DATE, endDate);
            // Company and email are cut to 255 characters and position to 64, with null passed
            // through unchanged. Example: a 300-character company name is stored as its first 255
            // characters.
            DBHelper.addWithValue(cmd, CERT_COMPANY, ownerCompany == null ? null : ownerCompany.Substring(0, Math.Min(ownerCompany.Length, 255)));
            DBHelper.addWithValue(cmd, CERT_EMAIL, ownerEmail == null ? null : ownerEmail.Substring(0, Math.Min(ownerEmail.Length, 255)));
            DBHelper.addWithValue(cmd, CERT_POSITION, ownerPosition == null ? null : ownerPosition.Substring(0, Math.Min(ownerPosition.Length, 64)));
            DBHelper.addWithValue(cmd, CERT_FILE, certFile);
            // With no revocation date the parameter is bound explicitly to DBNull.Value, so the
            // column is written as NULL.
            if (revokeDate.HasValue)  DBHelper.addWithValue(cmd, CERT_REVOKE_DATE, revokeDate);
            else DBHelper.addWithValue(cmd, CERT_REVOKE_DATE, DBNull.Value);
        }
    }

    /// <summary>
    /// Reads lists of roles and certificates and a per-role user count over the engine's
    /// connection.
    /// </summary>
    public class CourierDB
    {
        private CourierEngine engine = null;
        private CourierUserRole rolesDAO = null;
        private CourierCert certDAO = null;

        /// <summary>
        /// The two record instances serve only to open readers; each row read afterwards gets its
        /// own new instance.
        /// </summary>
        public CourierDB(CourierEngine engine)
        {
            this.engine = engine;
            rolesDAO = new CourierUserRole(engine.getDBConnection());
            certDAO = new CourierCert(engine.getDBConnection());
        }

        /// <summary>
        /// Each row becomes a new role record bound to the engine connection. The using block
        /// disposes the reader, and an empty table gives an empty list.
        /// </summary>
        public List<CourierUserRole> getAllUserRoles()
        {
            List<CourierUserRole> res = new List<CourierUserRole>();
            using (DbDataReader reader = rolesDAO.getAll())
            {
                while (reader.Read())
                {
                    CourierUserRole dbRecord = new CourierUserRole(engine.getDBConnection());
                    dbRecord.read(reader);
                    res.Add(dbRecord);
                }
                return res;
            }
        }

        /// <summary>
        /// The user id is an int formatted into the filter text, so the filter holds only digits
        /// and an optional sign.
        /// </summary>
        public List<CourierCert> getUserCertificates(int userId)
        {
            List<CourierCert> res = new List<CourierCert>();
            using (DbDataReader reader = certDAO.getAll(String.Format("CERT_USER_ID={0}", userId)))
            {
                while (reader.Read())
                {
                    CourierCert dbRecord = new CourierCert(engine.getDBConnection());
                    dbRecord.read(reader);
                    res.Add(dbRecord);
                }
                return res;
            }
        }
        
        /// <summary>
        /// Binds roleId as a named parameter; COUNT(*) comes back boxed as int, hence the direct
        /// cast.
        /// </summary>
        public int getRoleUserCount(int roleId)
        {
            DbConnection conn = engine.getDBConnection();
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = "select count(*) from USERS where USER_ROLE_ID = @roleId";
            DBHelper.addWithValue(cmd, "roleId", roleId);
            return (int) cmd.ExecuteScalar();
        }
    }

    //
    // Доп. таблица для хранения только XML-контента документов
    // Используется для оптимизации производительности - чтобы при чтении списка документов
    // не вытаскивать xml-контент документов
    //
    class CourierDocContent : ACourierDBRecord
    {
        public const string TABLE_NAME = "DOC_CONTENT";
        public const string PK = "DC_ID";

        public const string DC_DOC_ID = "DC_DOC_ID";
        public const string DC_XML = "DC_XML";
        private int docId;
        private string xml;
        protected static string insertQuery = null;
        protected static string updateQuery = null;
        
        /// <summary>
        /// Both constructors defer to the base type.
        /// </summary>
        public CourierDocContent(DbConnection connection) : base(connection) { }
        public CourierDocContent() : base() { }

        public int DocId { get { return docId; } set { docId = value; } }
        public string Xml { get { return xml; } set { xml = value; } }

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        public override string getInsertQuery()
        {
            return insertQuery == null ? generateInsertStatement(DC_DOC_ID + "," + DC_XML) : insertQuery;
        }
        public override string getUpdateQuery()
        {
            return updateQuery == null ? generateUpdateStatement(DC_DOC_ID + "," + DC_XML ) : updateQuery;
        }

        /// <summary>
        /// The casts expect non-NULL values; a NULL DC_XML makes the string cast throw.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            id = (int)reader[PK];
            docId = (int)reader[DC_DOC_ID];
            xml = (string)reader[DC_XML];
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, DC_DOC_ID, docId);
            DBHelper.addWithValue(cmd, DC_XML, xml);
        }

        /// <summary>
        /// Lets callers set the protected id directly, for example to target an existing row.
        /// </summary>
        public void setId(int id) { this.id = id; }

    }

    /// <summary>
    /// Name and value pairs stored per document in DOC_HEADERS.
    /// </summary>
    public class CourierDocHeaders : ACourierDBRecord
    {
        protected static string insertQuery = null;
        protected static string updateQuery = null;

        /// <summary>
        /// These are static fields rather than constants, so they can be reassigned at runtime and
        /// every instance sees the change.
        /// </summary>
        public static string TABLE_NAME = "DOC_HEADERS";
        public static string PK = "HEADER_ID";

        public static string HEADER_DOC_ID = "HEADER_DOC_ID";
        public static string HEADER_NAME = "HEADER_NAME";
        public static string HEADER_VALUE = "HEADER_VALUE";

        /// <summary>
        /// Values longer than this are truncated in fillInsertParameters.
        /// </summary>
        public static int MAX_HEADER_VAL_LEN = 255;

        public int docId;
        public string headerName;
        public string headerValue;

        public CourierDocHeaders(DbConnection connection) : base(connection) { }
        /// <summary>
        /// Unlike the other parameterless constructors here, this one binds the engine's current
        /// connection itself.
        /// </summary>
        public CourierDocHeaders() : base() {
            connection = CourierEngine.Instance.getDBConnection();
        }

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        public override string getInsertQuery()
        {
            return insertQuery == null ? generateInsertStatement(HEADER_DOC_ID + "," + HEADER_NAME + "," + HEADER_VALUE) : insertQuery;
        }
        public override string getUpdateQuery()
        {
            return updateQuery == null ? generateUpdateStatement(HEADER_DOC_ID + "," + HEADER_NAME + "," + HEADER_VALUE) : updateQuery;
        }

        /// <summary>
        /// The casts expect all four columns to be non-NULL.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            id = (int)reader[PK];
            docId = (int)reader[HEADER_DOC_ID];
            headerName = (string)reader[HEADER_NAME];
            headerValue = (string)reader[HEADER_VALUE];
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, HEADER_DOC_ID, docId);
            DBHelper.addWithValue(cmd, HEADER_NAME, headerName);
            // Truncates the field itself, so after insert or update headerValue stays shortened.
            // Example: a 300-character value becomes its first 255 characters.
            if (headerValue != null && headerValue.Length > MAX_HEADER_VAL_LEN) headerValue = headerValue.Substring(0, MAX_HEADER_VAL_LEN);
            DBHelper.addWithValue(cmd, HEADER_VALUE, headerValue);
        }
    }

    /// <summary>
    /// DOC_HISTORY events per document: optional related document, type, alert level, comment and
    /// acting user.
    /// </summary>
    public class CourierDocHistory : ACourierDBRecord
    {
        public const string TABLE_NAME = "DOC_HISTORY";
        public const string PK = "DH_ID";

        public const string DH_DOC_ID = "DH_DOC_ID";
        public const string DH_REL_DOC_ID = "DH_REL_DOC_ID";        
        public const string DH_DATE = "DH_DATE";
        public const string DH_TYPE = "DH_TYPE";
        public const string DH_COMMENT = "DH_COMMENT";
        public const string DH_ALERT_LEVEL = "DH_ALERT_LEVEL";
        public const string DH_USER_ID = "DH_USER_ID";
        /// <summary>
        /// Comments longer than this are truncated in fillInsertParameters.
        /// </summary>
        public const int MAX_COMMENT_LEN = 4000;


        /// <summary>
        /// Values meant for alertLevel.
        /// </summary>
        public const string ALERT_LEVEL_INFO = "INFO";
        public const string ALERT_LEVEL_WARNING = "WARN";
        public const string ALERT_LEVEL_ERROR = "ERROR";

        protected static string insertQuery = null;
        protected static string updateQuery = null;

        public int docId;
        public int? relDocId;
        public DateTime date;
        public string type;
        public string comment;
        public string alertLevel;
        public int userId;
        /// <summary>
        /// Static cache of users by id, shared by every history record and never cleared in this
        /// class.
        /// </summary>
        protected static Dictionary<int, CourierUser> users = new Dictionary<int, CourierUser>();
        public CourierUser user = null;

        public CourierDocHistory() { }
        public CourierDocHistory(DbConnection connection) : base(connection) { }

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        /// <summary>
        /// DH_DATE is not in the column list, so the date field is read from rows but never written
        /// by insert or update.
        /// </summary>
        public override string getInsertQuery()
        {
            return insertQuery == null ? generateInsertStatement(DH_DOC_ID + "," + DH_REL_DOC_ID + "," + DH_TYPE + "," + DH_ALERT_LEVEL + "," + DH_COMMENT + "," + DH_USER_ID) : insertQuery;
        }
        public override string getUpdateQuery()
        {
            return updateQuery == null ? generateUpdateStatement(DH_DOC_ID + "," + DH_REL_DOC_ID + "," + DH_TYPE + "," + DH_ALERT_LEVEL + "," + DH_COMMENT + "," + DH_USER_ID) : updateQuery;
        }

        /// <summary>
        /// relDocId goes through the nullable helper and may be null; the other casts expect
        /// non-NULL columns.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            dbFields = new Dictionary<string, object>();
            recordToHashMap(reader, dbFields);
            id = (int)dbFields[PK];
            docId = (int)dbFields[DH_DOC_ID];
            relDocId = getNullableIntValue(dbFields, DH_REL_DOC_ID);
            date = (DateTime)dbFields[DH_DATE];
            type = (string)dbFields[DH_TYPE];
            alertLevel = (string)dbFields[DH_ALERT_LEVEL];
            comment = (string)dbFields[DH_COMMENT];
            userId = (int)dbFields[DH_USER_ID];
            
            user = null;
            // On a cache miss the user is read from this same reader row, so the row must carry
            // the user's columns beside the history columns. Later rows with the same userId reuse
            // the cached object.
            if (!users.TryGetValue(userId, out user))
            {
                user = new CourierUser(connection);
                user.read(reader);
                users.Add(userId, user);
            }
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, DH_DOC_ID, docId);
            DBHelper.addWithValue(cmd, DH_REL_DOC_ID, relDocId);
            // A null type or alert level is stored as an empty string.
            DBHelper.addWithValue(cmd, DH_TYPE, type ?? "");
            DBHelper.addWithValue(cmd, DH_ALERT_LEVEL, alertLevel ?? "");
            // Shortens the field in place to 4000 characters, and a null comment is stored as an
            // empty string.
            if (comment != null && comment.Length > MAX_COMMENT_LEN) comment = comment.Substring(0, MAX_COMMENT_LEN);
            DBHelper.addWithValue(cmd, DH_COMMENT, comment ?? "");
            DBHelper.addWithValue(cmd, DH_USER_ID, userId);
        }
    }

}
