/*
 * Represents one row of the ABONENTS table and the operations built on it: loading and saving its
 * columns, keeping extra properties as XML under an extInfo root, finding the abonent's
 * certificates and users, and syncing registration data through a portal client. Portal replies
 * arrive as XML, and addOrUpdateAbonent(XmlDocument) finds or creates the local record, copies
 * fields and certificates, and can tell its caller to fetch again with certificate bodies. Static
 * state is shared by every instance: the lazily loaded list of local abonent types from a config
 * file and the autoAbnRegLog list of change notes. License download, checking and database sync,
 * and per-abonent action locks in ABN_BLOCKINGS, are handled here too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Xml;
using MelveLin.DB;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.engine;
using MelveLin.network;
using Courier.NET.GUI;
using Courier.NET.updates;
using Courier.NET.Utils;
using CourierLicenseChecker;
using CourierNETLib.DB;
using CourierNETLib.GUI;
using CourierNETLib.updates;
using CourierNETLib.Utils;
using CourierPluginNalogPFR.standard_plugins.nalog534.Documents;
using MelveLin.engine;

namespace Courier.NET.DB
{
    /// <summary>
    /// Records are filled either from a reader or from a field dictionary; the parsed extended-info
    /// XML is cached in extInfoXml, and that cache is dropped whenever extendedInfo is assigned, on
    /// refresh and on getById.
    /// </summary>
    public class CourierAbonent : ACourierDBRecord, IGenericArmAbonent
    {
        public const string TABLE_NAME = "ABONENTS";
        public const string PK = "ABN_ID";
        /// <summary>
        /// Column names; the same strings serve as parameter names in fillInsertParameters and as
        /// keys into dbFields in read, so all three uses must stay in step.
        /// </summary>
        public const string ABN_NAME = "ABN_NAME";
        public const string ABN_EMAIL = "ABN_EMAIL";
        public const string ABN_IDENTIFIER = "ABN_IDENTIFIER";
        public const string ABN_CODE = "ABN_CODE";
        public const string ABN_TYPE = "ABN_TYPE";
        public const string ABN_PARENT_ABN_ID = "ABN_PARENT_ABN_ID";
        public const string ABN_BLOCKED = "ABN_BLOCKED";
        public const string ABN_DELETED = "ABN_DELETED";
        public const string ABN_CARD_ID = "ABN_CARD_ID";
        public const string ABN_EXT_INFO = "ABN_EXT_INFO";
        /// <summary>
        /// Root element name of the extended-info XML; every XPath in getExtProperty starts with
        /// /extInfo/, and createAbnExInfo builds a document holding only this element.
        /// </summary>
        public const string EXT_INFO_ROOT_NODE = "extInfo";

        //типы абонентов
        public const string ABN_TYPE_NO = "НО";
        /// <summary>
        /// Values stored in the ABN_TYPE column; most checks compare them with == (exact,
        /// case-sensitive), while isPFRAbonent ignores case.
        /// </summary>
        public const string ABN_TYPE_NP = "НП";
        public const string ABN_TYPE_SOED = "СОЭД";
        public const string ABN_TYPE_ADMIN = "Администратор";
        public const string ABN_TYPE_UDC = "УДЦ";
        public const string ABN_TYPE_PREDST_LICO = "ПредстЛицо";
        public const string ABN_TYPE_UDOSTOVERITEL = "Удостоверитель";
        public const string ABN_TYPE_DOVERITEL = "Доверитель";

        /// <summary>
        /// Client and server type values; createSpecialAbonent picks a subclass for some client
        /// types and the base class for every other value.
        /// </summary>
        public const string ABN_TYPE_SVERKA_CLIENT = "СверкаКлиент";
        public const string ABN_TYPE_SVERKA_CONTRAGENT = "СверкаКонтрагент";
        public const string ABN_TYPE_SVERKA_SERVER = "СверкаСервер";
        public const string ABN_TYPE_ALCO_CLIENT = "АлкоКлиент";
        public const string ABN_TYPE_ALCO_SERVER = "АлкоСервер";
        public const string ABN_TYPE_FTS_CLIENT = "ФТСКлиент";
        public const string ABN_TYPE_FTS_SERVER = "ФТС";
        public const string ABN_TYPE_BANK_ROSSII_CLIENT = "КлиентБР";
        public const string ABN_TYPE_BANK_ROSSII_SERVER = "ПБР";
        public const string ABN_TYPE_CZN_CLIENT = "КлиентЦЗН";
        public const string ABN_TYPE_CZN_SERVER = "ЦЗН";
        public const string ABN_TYPE_PFR = "ПФР";
        public const string ABN_TYPE_FSS = "ФСС";
        public const string ABN_TYPE_ROSSTAT = "Росстат";
        public const string ABN_TYPE_CSCP = "Сервер CSCP";
        public const string ABN_TYPE_PFR_CLIENT = "Страхователь";
        public const string ABN_TYPE_RS_CLIENT = "Респондент";
        public const string ABN_TYPE_SF_CLIENT = "КлиентСФ";
        public const string ABN_TYPE_FSS_CLIENT = "КлиентФСС";
        public const string ABN_TYPE_SF_CONTRAGENT = "КонтрагентСФ";
        public const string ABN_TYPE_SF_SERVER = "СерверСФ";
        public const string ABN_TYPE_NOTARY = "Нотариат";
        public const string ABN_TYPE_EGRN = "ЕГРН";


        public static HashSet<string> UpToDateRegInfoContragents = new HashSet<string>();
        /// <summary>
        /// Shared by all instances: logAbnChanges, certificate import and route import append
        /// readable notes here, and updateLocalAbonentInfo clears it before a run and prints it
        /// afterward.
        /// </summary>
        public static List<String> autoAbnRegLog = new List<string>();

        /// <summary>
        /// Maps a local abonent type to the type name sent to the portal; updateLocalAbonentInfo
        /// gives up when the type is absent, while checkAbonentCertsOnServer falls back to the
        /// local type.
        /// </summary>
        public static  Dictionary<string, string> serverSideAbnTypes = new Dictionary<string, string>
            {
                  {ABN_TYPE_NP, "Налогоплательщик"}
                , {ABN_TYPE_RS_CLIENT, "Респондент"}
                , {ABN_TYPE_PFR_CLIENT, "Страхователь"}
                , {ABN_TYPE_SVERKA_CLIENT, ABN_TYPE_SVERKA_CLIENT}
            };

        /// <summary>
        /// When null, getInsertQuery and getUpdateQuery generate the statement from the column list
        /// on each call.
        /// </summary>
        protected static String insertQuery = null;
        protected static String updateQuery = null;
        /// <summary>
        /// Filled lazily by loadLocalAbnTypes from the config file; null means not loaded yet, and
        /// once assigned it is not reloaded, even when reading failed part-way.
        /// </summary>
        private static List<string> LocalAbnTypes = null;

        private string name;
        /// <summary>
        /// Null for a root abonent; written as DBNull in fillInsertParameters and followed by
        /// getParentAbonent and by the recursive tree updates.
        /// </summary>
        public Int32? parentAbnId;

        /// <summary>
        /// Raw extended-info XML text as stored in ABN_EXT_INFO; may be null or empty until
        /// getExtInfoXml fills it with an empty root.
        /// </summary>
        private String _extendedInfo = null;

        private const string ABONENT_TREE_CTE = @"with AbonentTree (id, parentId) as
                      (
	                    select ABN_ID, ABN_PARENT_ABN_ID 
                        from " + TABLE_NAME + @" where ABN_ID = @startId
	                    union all
	                    select ABN_ID, ABN_PARENT_ABN_ID 
                        from " + TABLE_NAME + @" a 
                        join AbonentTree t on a.ABN_PARENT_ABN_ID = t.id
                      )";


        /// <summary>
        /// Binds the record to a connection that getParentAbonent, the recursive updates and
        /// createSpecialAbonent reuse.
        /// </summary>
        public CourierAbonent(DbConnection connection)
            : base(connection)
        {
        }

        public CourierAbonent()
        {
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String email { get; set; }
        public String subjectIdentifier { get; set; }
        public String code { get; set; }
        public String type { get; set; }

        /// <summary>
        /// The DefaultValue attribute only describes a default to designers; the property itself
        /// starts as null, and abonents created from portal data set it to an empty string.
        /// </summary>
        [DefaultValue("")]
        public String CardId { get; set; }

        /// <summary>
        /// Assigning always drops the parsed extInfoXml cache, so the next getExtInfoXml re-parses
        /// the new text; edits made to the cached document persist only once its markup is written
        /// back here.
        /// </summary>
        public string extendedInfo {
            get { return _extendedInfo; }
            set { _extendedInfo = value; this.extInfoXml = null; }
        }

        /// <summary>
        /// The base class reports both the encryption and the signing certificate as used;
        /// subclasses may override either method.
        /// </summary>
        public virtual bool isCryptoCertUsed()
        {
            return true;
        }

        public virtual bool isSignCertUsed()
        {
            return true;
        }

        /// <summary>
        /// Loads the parent into a new instance on the same connection; a root abonent gives null.
        /// </summary>
        public CourierAbonent getParentAbonent() {
            if (parentAbnId == null) {
                return null;
            }
            CourierAbonent abn = new CourierAbonent(connection);
            abn.getById((int)parentAbnId);
            return abn;
        }

        /// <summary>
        /// Base abonents offer no contragents; subclasses can override to supply a list.
        /// </summary>
        public virtual List<CourierAbonent> getAvailableContragents() {
            return new List<CourierAbonent>();
        }

        public bool isDeleted { get; set; }

        public bool isBlocked { get; set; }

        public override string getTableName()
        {
            return TABLE_NAME;
        }

        public override string getPKName()
        {
            return PK;
        }

        /// <summary>
        /// Each listed column receives a parameter of the same name, so this list must match the
        /// parameters added in fillInsertParameters.
        /// </summary>
        public override string getInsertQuery()
        {
            return insertQuery != null ? insertQuery : generateInsertStatement(ABN_NAME
                + "," + ABN_EMAIL
                + "," + ABN_IDENTIFIER
                + "," + ABN_CODE
                + "," + ABN_TYPE
                + "," + ABN_PARENT_ABN_ID
                + "," + ABN_CARD_ID
                + "," + ABN_DELETED
                + "," + ABN_BLOCKED
                + "," + ABN_EXT_INFO
            );
        }

        /// <summary>
        /// The update writes the same ten columns as the insert, filled by the same parameters.
        /// </summary>
        public override string getUpdateQuery()
        {
            return updateQuery != null ? updateQuery : generateUpdateStatement(ABN_NAME
                + "," + ABN_EMAIL
                + "," + ABN_IDENTIFIER
                + "," + ABN_CODE
                + "," + ABN_TYPE
                + "," + ABN_PARENT_ABN_ID
                + "," + ABN_CARD_ID
                + "," + ABN_DELETED
                + "," + ABN_BLOCKED
                + "," + ABN_EXT_INFO
            );
        }

        /// <summary>
        /// The base reader fills dbFields first, and the dictionary overload then maps it, so both
        /// loading paths share one mapping.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            base.read(reader);
            read(dbFields);
        }

        /// <summary>
        /// Non-nullable columns are cast directly and throw on DBNull; the identifier and card id
        /// go through getNullableStrValue, and ABN_EXT_INFO through ToString, so DBNull becomes an
        /// empty string. Assigning extendedInfo last also clears any cached XML.
        /// </summary>
        public void read(Dictionary<string, Object> dbFields) {
            id = (int)dbFields[getPKName()];
            name = (string)dbFields[ABN_NAME];
            email = (string)dbFields[ABN_EMAIL];
            subjectIdentifier = getNullableStrValue(dbFields, ABN_IDENTIFIER);
            code = (string)dbFields[ABN_CODE];
            type = (string)dbFields[ABN_TYPE];
            CardId = getNullableStrValue(dbFields, ABN_CARD_ID);
            // A DBNull parent becomes null; any other value is unboxed to int?.
            parentAbnId = dbFields[ABN_PARENT_ABN_ID] != DBNull.Value ? (int?)dbFields[ABN_PARENT_ABN_ID] : null;
            isDeleted = (bool)dbFields[ABN_DELETED];
            isBlocked = (bool)dbFields[ABN_BLOCKED];
            extendedInfo = dbFields[ABN_EXT_INFO].ToString();
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, ABN_NAME, name);
            DBHelper.addWithValue(cmd, ABN_EMAIL, email);
            DBHelper.addWithValue(cmd, ABN_IDENTIFIER, subjectIdentifier);
            DBHelper.addWithValue(cmd, ABN_CODE, code);
            DBHelper.addWithValue(cmd, ABN_TYPE, type);
            // A null parent is passed explicitly as DBNull.Value so the column receives SQL NULL.
            if (parentAbnId == null) DBHelper.addWithValue(cmd, ABN_PARENT_ABN_ID, DBNull.Value); else DBHelper.addWithValue(cmd, ABN_PARENT_ABN_ID, parentAbnId);
            DBHelper.addWithValue(cmd, ABN_CARD_ID, CardId);
            DBHelper.addWithValue(cmd, ABN_DELETED, isDeleted);
            DBHelper.addWithValue(cmd, ABN_BLOCKED, isBlocked);
            DBHelper.addWithValue(cmd, ABN_EXT_INFO, extendedInfo);
        }

        /// <summary>
        /// On SQL Server the flag is written for the whole subtree in one statement; with any other
        /// provider (the comment names SQLCE) only this record is changed through update(), and
        /// children keep their flag.
        /// </summary>
        public void setDeletedRecursive(Boolean delete) {
            if (!(DBHelper.dbFactory is SqlClientFactory)) { //SQLCE
                isDeleted = delete;
                update();
                return;
            }
            // The flag is spliced in as a literal 1 or 0, while the start id is bound to @startId
            // inside the CTE.
            string sql = ABONENT_TREE_CTE 
                + string.Format(@"update " + TABLE_NAME + @" set ABN_DELETED = {0} 
                                where ABN_ID in (select id from AbonentTree)", delete ? "1" : "0");
            DbCommand cmd = connection.CreateCommand();
            cmd.CommandText = sql; 
            DBHelper.addWithValue(cmd, "startId", Id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Compares ignoring case; a null type throws.
        /// </summary>
        public bool isPFRAbonent() {
            return type.Equals(ABN_TYPE_PFR_CLIENT, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same shape as setDeletedRecursive, but the literal comes from the database adapter's
        /// SQLTRUE or SQLFALSE.
        /// </summary>
        public void setBlockedRecursive(bool block) {
            if (!(DBHelper.dbFactory is SqlClientFactory)) { //SQLCE
                isBlocked = block;
                update();
                return;
            }
            string sql = ABONENT_TREE_CTE
                + string.Format(@"update " + TABLE_NAME + @" set ABN_BLOCKED = {0} 
                                where ABN_ID in (select id from AbonentTree)", block ? 
                                CourierEngine.Instance.dbAdapter.SQLTRUE : CourierEngine.Instance.dbAdapter.SQLFALSE);
            DbCommand cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            DBHelper.addWithValue(cmd, "startId", Id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Matches the current user's valid encryption certificates from the database against the
        /// personal certificate store by thumbprint, lets CryptUtils choose one, records its
        /// thumbprint in LastChosenCertForDecrypt and returns the database record with the same
        /// thumbprint, compared ignoring case. Returns null, with cert left null, when no store
        /// certificate matches or none is chosen.
        /// </summary>
        public CourierCert chooseCryptCertForSignFromMY(out X509Certificate2 cert)
        {
            cert = null;
            var certs = getMyCertificatesForCrypting();
            var thumbs = certs.Select(p => p.Thumbprint).ToArray();
            X509Certificate2Collection certsX509 = CryptUtils.findCertsByThumbInMY(thumbs, false);
            if (certsX509.Count == 0)
                return null;
            certsX509 = CryptUtils.chooseCertForDecryption(certsX509, "");
            if (certsX509.Count == 0)
                return null;
            cert = certsX509[0];
            CryptUtils.LastChosenCertForDecrypt = cert.Thumbprint;
            return certs.Where(p => p.Thumbprint.Equals(certsX509[0].Thumbprint, StringComparison.OrdinalIgnoreCase)).First();
        }

        /// <summary>
        /// Overload that discards the chosen X509Certificate2.
        /// </summary>
        public CourierCert chooseCryptCertForSignFromMY()
        {
            X509Certificate2 cert;
            return chooseCryptCertForSignFromMY(out cert);
        }
        
        /// <summary>
        /// Database filters: certificates of users of this abonent logged in as the current user,
        /// marked for encryption, inside their validity window and not revoked, newest start first.
        /// Each is then passed to checkCertificate and kept only if that does not throw; failures
        /// are logged as warnings.
        /// </summary>
        public List<CourierCert> getMyCertificatesForCrypting()
        {
            // The abonent id is formatted into the text, while the login is bound as @param1 by
            // getAll.
            string query = string.Format(@"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID={0} AND USER_LOGIN=@param1)
                and CERT_CRYPT_FLAG = 1 and getdate() between CERT_START_DATE and CERT_END_DATE and CERT_REVOKE_DATE IS NULL ORDER BY CERT_START_DATE DESC", id);
            List<CourierCert> certs = getAll<CourierCert>(query, "", CourierEngine.Instance.User.login);
            List<CourierCert> ret = new List<CourierCert>();
            foreach (CourierCert cert in certs) {
                try
                {
                    CourierEngine.Instance.checkCertificate(cert, false);
                    ret.Add(cert);
                }
                catch (Exception ex)
                {
                    RennefenLogger.warn("Сертификат контрагента " + cert.OwnerFIO + " " + cert.Thumbprint + " нельзя использовать для шифрования, т.к. он не прошел проверку: " + ex.Message);
                }
            }
            return ret;
        }

        //Ищет подходящие сертификаты, привязанные к точке
        public List<CourierCert> getCertificatesForCrypting()
        {
            // For a local abonent the current login's certificates are tried first; when there are
            // none, or the abonent is not local, every user of the abonent is queried and that
            // list goes through filterValidCerts. The result can be empty but not null.
            List<CourierCert> res = null;
            if (isLocal()) {
                string query = @"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID=@param1 and USER_LOGIN=@param2)
                and CERT_CRYPT_FLAG = 1 and getdate() between CERT_START_DATE and CERT_END_DATE 
                and CERT_REVOKE_DATE IS NULL ORDER BY CERT_START_DATE DESC";
                res = getAll<CourierCert>(query, "", id, CourierEngine.Instance.User.login);
            }
            if (res == null || res.Count == 0)
            {
                string query = @"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID=@param1)
                and CERT_CRYPT_FLAG = 1 and getdate() between CERT_START_DATE and CERT_END_DATE 
                and CERT_REVOKE_DATE IS NULL ORDER BY CERT_START_DATE DESC";
                List<CourierCert> all = getAll<CourierCert>(query, "", id);
                res = filterValidCerts(all);
            }
            return res;
        }

        /// <summary>
        /// Returns a new list of the certificates for which checkCertificate did not throw, keeping
        /// input order and so the newest-first order from the queries.
        /// </summary>
        static List<CourierCert> filterValidCerts(List<CourierCert> res)
        {
            List<CourierCert> ret = new List<CourierCert>();
            foreach (CourierCert cert in res)
            {
                try
                {
                    CourierEngine.Instance.checkCertificate(cert, false);
                    ret.Add(cert);
                }
                catch (Exception ex)
                {
                    RennefenLogger.warn("Сертификат контрагента " + cert.OwnerFIO + " " + cert.Thumbprint + " нельзя использовать для шифрования, т.к. он не прошел проверку: " + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// No purpose flag is required and no checkCertificate runs here; getXmlRegInfo uses this
        /// list to export every currently valid, unrevoked certificate.
        /// </summary>
        public List<CourierCert> getActiveCertificates()
        {
            string query = string.Format(@"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID={0})
                and getdate() between CERT_START_DATE and CERT_END_DATE and CERT_REVOKE_DATE IS NULL ORDER BY CERT_START_DATE DESC", id);
            List<CourierCert> res = getAll<CourierCert>(query);
            return res;
        }

        public List<CourierCert> getCertificatesForSigning()
        {
            return getCertificatesForSigning(0, true);
        }

        public List<CourierCert> getMyCertificatesForSigning()
        {
            return getMyCertificatesForSigning(0, true);
        }

        /// <summary>
        /// Keeps certificates with any sign right; requredSignRights 0 accepts all, otherwise a
        /// certificate passes when it shares at least one bit. Example: required 3 with rights 2
        /// gives 3 &amp; 2 = 2, kept; rights 4 gives 0, skipped. validateCerts false skips
        /// checkCertificate, as the portal import does.
        /// </summary>
        public List<CourierCert> getCertificatesForSigning(int requredSignRights, bool validateCerts)
        {
            string query = string.Format(@"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID={0})
                and CERT_SIGN_RIGHTS > 0 and getdate() between CERT_START_DATE and CERT_END_DATE and CERT_REVOKE_DATE IS NULL", id);
            List<CourierCert> certs = getAll<CourierCert>(query);
            List<CourierCert> ret = new List<CourierCert>();
            foreach (CourierCert cert in certs)
            {
                try
                {
                    if (requredSignRights != 0 && (requredSignRights & cert.SignRights) == 0)
                    {
                        continue;
                    }
                    if (validateCerts)
                        CourierEngine.Instance.checkCertificate(cert, false);
                    ret.Add(cert);
                }
                catch (Exception ex)
                {
                    RennefenLogger.warn("Сертификат контрагента " + cert.OwnerFIO + " " + cert.Thumbprint + " нельзя использовать для шифрования, т.к. он не прошел проверку: " + ex.Message);
                }
            }
            return ret;
        }
        
        public List<CourierCert> getMyCertificatesForSigning(int requredSignRights, bool validateCerts)
        {
            string sharedUser = Courier.NET.engine.CourierEngine.Instance.getBoolSetting("Cryptography", "ShareUserCerts", false) ? "" : "AND USER_LOGIN=@param1";
            string query = string.Format(@"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID={0} {1})
                and CERT_SIGN_RIGHTS > 0 and getdate() between CERT_START_DATE and CERT_END_DATE and CERT_REVOKE_DATE IS NULL", id, sharedUser);
            List<CourierCert> certs = getAll<CourierCert>(query, "", CourierEngine.Instance.User.login);
            List<CourierCert> ret = new List<CourierCert>();
            foreach (CourierCert cert in certs)
            {
                try
                {
                    if (requredSignRights != 0 && (requredSignRights & cert.SignRights) == 0)
                    {
                        continue;
                    }
                    if (validateCerts)
                        CourierEngine.Instance.checkCertificate(cert, false);
                    ret.Add(cert);
                }
                catch (Exception ex)
                {
                    RennefenLogger.warn("Сертификат контрагента " + cert.OwnerFIO + " " + cert.Thumbprint + " нельзя использовать для шифрования, т.к. он не прошел проверку: " + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Converts each valid encryption certificate's stored bytes into an X509Certificate2; a
        /// certificate that fails the check or the conversion is logged and left out.
        /// </summary>
        public X509Certificate2Collection getX509CertificatesForCrypting()
        {
            string query = string.Format(@"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID={0})
                and CERT_CRYPT_FLAG = 1 and getdate() between CERT_START_DATE and CERT_END_DATE and CERT_REVOKE_DATE IS NULL ORDER BY CERT_START_DATE DESC", id);
            List<CourierCert> certs = getAll<CourierCert>(query);
            X509Certificate2Collection ret = new X509Certificate2Collection();
            foreach (CourierCert cert in certs) {
                try
                {
                    CourierEngine.Instance.checkCertificate(cert, false);
                    ret.Add(CryptUtils.getCertFromBytes(cert.CertFile));
                }
                catch (Exception ex)
                {
                    RennefenLogger.warn("Сертификат контрагента " + cert.OwnerFIO + " " + cert.Thumbprint + " нельзя использовать для шифрования, т.к. он не прошел проверку: " + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first match or null; several rows can match because every user of the
        /// abonent is searched.
        /// </summary>
        public CourierCert getCertificateByThumbprint(string thumb)
        {
            List<CourierCert> certs = getCertificatesByThumbprint(thumb);
            if (certs.Count == 0)
                return null;
            return certs[0];
        }

        /// <summary>
        /// The thumbprint is compared with CERT_SIGN_STAMP under the database's collation, with no
        /// date or revocation filter.
        /// </summary>
        public List<CourierCert> getCertificatesByThumbprint(string thumb)
        {
            string query = string.Format(@"CERT_USER_ID in (select USER_ID from USERS where USER_ABN_ID={0})
                and CERT_SIGN_STAMP=@param1", id);
            List<CourierCert> res = getAll<CourierCert>(query, "", thumb);
            return res;
        }

        /// <summary>
        /// Parsed form of extendedInfo; null means not parsed yet. Cleared by the extendedInfo
        /// setter, refresh and getById.
        /// </summary>
        XmlDocument extInfoXml = null;
        
        /// <summary>
        /// Reloads the row by id; the XML cache is cleared inside getById and again afterward.
        /// </summary>
        public override void refresh()
        {
            getById(id);
            extInfoXml = null;
        }

        /// <summary>
        /// propName is appended to /extInfo/ as an XPath, so it can be a nested path: ExtInfo/OGRN
        /// selects /extInfo/ExtInfo/OGRN. Returns the node text, or an empty string when the
        /// extended info is empty or the node is missing; malformed XML makes getExtInfoXml throw.
        /// </summary>
        public string getExtProperty(string propName)
        {
            if (String.IsNullOrEmpty(extendedInfo))
                return "";
            getExtInfoXml();
            XmlNode node = extInfoXml.SelectSingleNode("/extInfo/" + propName);
            if (node != null)
                return node.InnerText;
            return "";
        }

        /// <summary>
        /// Same lookup, returning the node's inner markup or, with getOuterXml, the node including
        /// its own tags.
        /// </summary>
        public string getExtPropertyXml(string propName, bool getOuterXml = false)
        {
            if (String.IsNullOrEmpty(extendedInfo))
                return "";
            getExtInfoXml();
            XmlNode node = extInfoXml.SelectSingleNode("/extInfo/" + propName);
            if (node != null)
                return getOuterXml ? node.OuterXml : node.InnerXml;
            return "";
        }

        /// <summary>
        /// Static variant for raw field dictionaries; it parses the XML on every call and caches
        /// nothing.
        /// </summary>
        public static string getExtProperty(Dictionary<string, Object> dbFields, string propName)
        {
            String extInfo = dbFields[ABN_EXT_INFO].ToString();
            if (String.IsNullOrEmpty(extInfo))
                return "";
            XmlDocument extInfoXml = new XmlDocument();
            extInfoXml.LoadXml(extInfo);
            XmlNode node = extInfoXml.SelectSingleNode("/extInfo/" + propName);
            if (node != null)
                return node.InnerText;
            return "";
        }

        /// <summary>
        /// For blank text an empty extInfo document is created and its markup written to
        /// extendedInfo; that assignment clears the cache, so the document is then parsed again
        /// from the stored text. The cached instance is returned, so edits to it persist only after
        /// being copied back into extendedInfo.
        /// </summary>
        public XmlDocument getExtInfoXml() {
            if (extInfoXml == null) {
                if (String.IsNullOrWhiteSpace(extendedInfo)) {
                    extInfoXml = createAbnExInfo();
                    extendedInfo = extInfoXml.InnerXml;
                }
                extInfoXml = new XmlDocument();
                extInfoXml.LoadXml(extendedInfo);
            }
            return extInfoXml;
        }

        /// <summary>
        /// Looks for the first element anywhere in the document whose tag equals propName; a slash
        /// path such as ExtInfo/OGRN never equals a tag name, so it goes to getOrAppendExtInfoNode.
        /// The document is serialized back into extendedInfo and, by default, saved with update().
        /// Returns false when the try block throws and true otherwise, including when the root is
        /// missing and nothing changed; parse errors in getExtInfoXml are not caught.
        /// </summary>
        public bool setExtInfoProperty(string propName, string value, bool updateInDB = true)
        {
            XmlDocument xml = getExtInfoXml();            
            try
            {
                XmlNode xnRoot = xml.GetElementsByTagName(EXT_INFO_ROOT_NODE)[0];
                if (xnRoot != null)
                {
                    // GetElementsByTagName searches the whole tree, so a same-named element nested
                    // anywhere is updated in place of a direct child of the root.
                    XmlNode xnSet = xml.GetElementsByTagName(propName)[0];
                    if (xnSet == null)
                    {
                        xnSet = getOrAppendExtInfoNode(xnRoot, propName);
                    }
                    xnSet.InnerText = value;
                    extendedInfo = xml.InnerXml;
                    if (updateInDB)
                        update();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same lookup as setExtInfoProperty, but the value is assigned as InnerXml, so it must be
        /// well-formed markup or the call returns false.
        /// </summary>
        public bool setExtInfoPropertyXml(string propName, string innerXml, bool updateInDB = true) {
            XmlDocument xml = getExtInfoXml();
            try {
                XmlNode xnRoot = xml.GetElementsByTagName(EXT_INFO_ROOT_NODE)[0];
                if (xnRoot != null) {
                    XmlNode xnSet = xml.GetElementsByTagName(propName)[0];
                    if (xnSet == null) {
                        xnSet = getOrAppendExtInfoNode(xnRoot, propName);
                    }
                    xnSet.InnerXml = innerXml;
                    extendedInfo = xml.InnerXml;
                    if (updateInDB)
                        update();
                }
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// For ExtInfo/OGRN the tokens are ExtInfo and OGRN, the parent path is extInfo/ExtInfo,
        /// and when that element exists OGRN is found or appended beneath it. When the parent path
        /// does not exist, the search and the append run under the given node with the full slash
        /// path as the name. The parent path is resolved from the owner document.
        /// </summary>
        private static XmlNode getOrAppendExtInfoNode(XmlNode node, string propName) {
            if (propName.Contains("/")) {
                //пытаемся найти родителя переданным путем, например ExtInfo/OGRN, в этом случае родителем для добавления
                //будет нода ExtInfo, а не сам extInfo
                string[] tokens = propName.Split(new char[] { '/' });
                string shortProp = tokens[tokens.Length - 1];
                string nodePath = EXT_INFO_ROOT_NODE;
                for (int i = 0; i < tokens.Length - 1; i++)
                    nodePath += "/" + tokens[i];
                XmlNode parentNode = node.OwnerDocument.SelectSingleNode(nodePath);
                if (parentNode != null) {
                    node = parentNode;
                    propName = shortProp;
                }
            }
            // An existing child is returned, so repeated calls do not add duplicates.
            XmlNode child = node.SelectSingleNode(propName);
            if (child == null) {
                child = XmlUtil.AppendNode(node, propName);
            }
            return child;
        }

        /// <summary>
        /// Produces a document holding only an empty extInfo root element.
        /// </summary>
        public XmlDocument createAbnExInfo() {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement(EXT_INFO_ROOT_NODE);
            doc.AppendChild(element);
            return doc;
        }

        /// <summary>
        /// Clears the extended info and its parsed cache before loading, so values of a previously
        /// loaded row do not remain after the reload.
        /// </summary>
        public override bool getById(int id)
        {
            extendedInfo = null;
            extInfoXml = null;
            return base.getById(id);
        }

        public virtual CourierAbonent getMailServer()
        {
            int dogPos = email.IndexOf('@');
            if (dogPos < 0)
                throw new Exception("У абонента " + name + " не задан email, либо он некорректен (отсутствует домен), из-за чего невозможно получить данные Сервера Обмена!");
            string domain = email.Substring(dogPos);
            CourierAbonent ret = null;
            if (subjectIdentifier.Length > 4)
            {
                ret = get<CourierAbonent>("ABN_EMAIL like @param1 and ABN_TYPE='" + ABN_TYPE_SOED
                    + "' AND ABN_CODE=@param2 AND ABN_DELETED=0 AND ABN_BLOCKED=0 ", "%" + domain, subjectIdentifier.Substring(0, 3));
            }
            if (ret == null)
                ret = get<CourierAbonent>("ABN_EMAIL = @param1 and ABN_TYPE='" + ABN_TYPE_SOED+"' AND ABN_DELETED=0 AND ABN_BLOCKED=0 ", "postserver" + domain);
            if (ret == null)
            {
                throw new Exception("Для абонента c email \"" + email + "\" отсутствует почтовый сервер, поэтому его невозможно открыть на редактирование."
                    + "  Создайте абонента типа " + ABN_TYPE_SOED + " с доменным именем \"" + domain + "\", соответствующим данному абоненту.");
            }
            return ret;
        }

        /// <summary>
        /// Only local abonents are asked: the dialog repeats until a non-empty login not used by
        /// any row in USERS, for any abonent, is entered. Cancelling, or a non-local abonent,
        /// yields user plus the id, so id 42 gives user42, with no uniqueness check.
        /// </summary>
        public string getDefaultUserLogin()
        {
            if (isLocal())
            {
                using (SimpleEnterTextForm frm = new SimpleEnterTextForm())
                {
                    frm.Text = "Введите логин нового пользователя";
                    while (true)
                    {
                        if (frm.ShowDialog() != DialogResult.OK)
                            return "user" + id;
                        string text = frm.textBox1.Text.Trim();
                        if (String.IsNullOrEmpty(text))
                        {
                            GenericArmGUI.getInstance().showWarningMessage("Логин не должен быть пустой строкой!");
                            continue;
                        }
                        int cnt = DBHelper.executeScalar<int>("SELECT COUNT(*) FROM USERS WHERE USER_LOGIN=@param1", text);
                        if (cnt == 0)
                            return text;
                        GenericArmGUI.getInstance().showWarningMessage("Такой логин уже существует!");
                    }
                }
            }
            return "user" + id;
        }

        /// <summary>
        /// Asks for or derives a login, then creates the user with that login.
        /// </summary>
        public CourierUser createDefaultUser(bool withNoRights)
        {
            return createDefaultUser(getDefaultUserLogin(), withNoRights);
        }

        /// <summary>
        /// Remote abonents get the role without rights, local ones the ordinary user role.
        /// </summary>
        public CourierUser createDefaultUser(string login)
        {
            return createDefaultUser(login, !isLocal());
        }

        /// <summary>
        /// Needs a saved abonent, since Id becomes the user's abonent id; addOrUpdateAbonent
        /// inserts first for that reason. Local abonents get a CourierUser and others a
        /// CourierRemoteUser; the role comes from getDefaultUserRole.
        /// </summary>
        public CourierUser createDefaultUser(string login, bool withNoRights)
        {
            CourierUser user = isLocal() ? new CourierUser() : new CourierRemoteUser();
            user.abnId = Id;
            user.name = "Первичный пользователь";
            user.login = login;
            user.position = "пользователь";
            user.userRoleId = getDefaultUserRole(withNoRights).Id;
            user.insert();
            return user;
        }

        /// <summary>
        /// Returns the shared list itself, so a caller that modifies it changes what isLocal
        /// reports.
        /// </summary>
        public List<string> getLocalAbnTypes()
        {
            if (LocalAbnTypes == null)
                loadLocalAbnTypes();
            return LocalAbnTypes;
        }

        /// <summary>
        /// Re-reads the config file on every call and returns the comma-separated relatedTypes of
        /// the first AbnType element whose name equals this type; entries are not trimmed. Any
        /// failure, such as a missing file or attribute, yields an empty list.
        /// </summary>
        public List<string> getRelatedContragentTypes() {
            List<string> ret = new List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Application.StartupPath + "/config/" + getLocalAbnTypesFilename()); 
                XmlNodeList nodes = doc.GetElementsByTagName("AbnType");
                foreach (XmlNode n in nodes)
                {
                    if (XmlUtil.getAttrValue(n, "name") == type) {
                        string[] rels = XmlUtil.getAttrValue(n, "relatedTypes").Split(",".ToCharArray());
                        ret.AddRange(rels);
                        break;
                    }
                }
            }
            catch {
                
            }
            return ret;
        }

        /// <summary>
        /// The CZNParams/Mode setting defaults to CZNClient; only the exact value CZN selects the
        /// other file.
        /// </summary>
        public static string getLocalAbnTypesFilename() {
            string czn = CourierEngine.Instance.getSetting("CZNParams", "Mode", "CZNClient");
            if ("CZN" == czn) {
                return "LocalAbnTypes_CZN.xml"; //Если БД ЦЗН, то подгружаем специальный для неё xml
            }
            return "LocalAbnTypes.xml";
        }

        /// <summary>
        /// The list is created and assigned to the shared field before the file is read, so after a
        /// read error the field keeps whatever names were added and is not loaded again. Each
        /// AbnType element contributes its name attribute, in document order.
        /// </summary>
        private static void loadLocalAbnTypes()
        {
            try
            {
                lock (Courier.NET.engine.CourierEngine.Instance)
                {
                    LocalAbnTypes = new List<string>();

                    XmlDocument doc = new XmlDocument(); 
                    doc.Load(Application.StartupPath + "/config/" + getLocalAbnTypesFilename()); 
                    XmlNodeList nodes = doc.GetElementsByTagName("AbnType");
                    foreach (XmlNode n in nodes)
                    {
                        LocalAbnTypes.Add(XmlUtil.getAttrValue(n, "name"));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Case-sensitive membership test against the configured names; an empty list makes every
        /// abonent non-local, which changes user classes and default roles elsewhere in this class.
        /// </summary>
        public bool isLocal()
        {
            if (LocalAbnTypes == null)
                loadLocalAbnTypes();
            return LocalAbnTypes.Contains(type);
        }

        /// <summary>
        /// Static form for a type string, used where no instance exists, as in the portal import.
        /// </summary>
        public static bool isAbnTypeLocal(String abnType)
        {
            if (LocalAbnTypes == null)
                loadLocalAbnTypes();
            return LocalAbnTypes.Contains(abnType);
        }

        /// <summary>
        /// Builds a quoted, comma-separated list for an SQL IN clause: names A and B give 'A','B',
        /// with the trailing comma removed. An empty configuration gives an empty string.
        /// </summary>
        public static string getLocalTypes()
        {
            if (LocalAbnTypes == null)
                loadLocalAbnTypes();
            StringBuilder sb = new StringBuilder();
            foreach (string s in LocalAbnTypes)
            {
                sb.Append("'" + s + "',");
            }
            string ret = sb.ToString();
            if (ret.EndsWith(",")) 
                ret = ret.Substring(0, ret.Length - 1);
            return ret;
        }

        /// <summary>
        /// Finds the role by name and creates it with an empty description when absent, so a role
        /// with an Id is returned either way.
        /// </summary>
        public CourierUserRole getDefaultUserRole(bool withNoRights)
        {
            string roleName = withNoRights ? "Без прав" : "Пользователь";
            CourierUserRole ur = get<CourierUserRole>("ROLE_NAME=@param1", roleName);
            if (ur == null)
            {
                CourierUserRole tmp = new CourierUserRole();
                tmp.Name = roleName;
                tmp.description = "";
                tmp.insert();
                return tmp;
            }
            else
                return ur;
        }

        /// <summary>
        /// Non-local abonents get a user without rights when one has to be created.
        /// </summary>
        public CourierUser getDefaultUser()
        {
            return getDefaultUser(!isLocal());
        }

        /// <summary>
        /// With isActive only non-deleted users match, and the order reduces to the highest USER_ID
        /// first, the newest. Without it deleted users sort ahead of active ones before the id
        /// ordering. Returns null when nothing matches.
        /// </summary>
        public CourierUser getUserByLogin(string login, bool isActive = true)
        {
            string activeWhere = isActive ? " AND USER_DELETED=0" : "";
            List<CourierUser> lst = getAll<CourierUser>("USER_ABN_ID=@param1 AND USER_LOGIN=@param2 " + activeWhere, "USER_DELETED DESC, USER_ID DESC", Id, login); //берем последнего созданного пользователя
            return lst.Count == 0 ? null : lst[0];
        }

        /// <summary>
        /// Same ordering rules, matching USER_NAME instead of the login.
        /// </summary>
        public CourierUser getUserByName(string name, bool isActive = true)
        {
            string activeWhere = isActive ? " AND USER_DELETED=0" : "";
            List<CourierUser> lst = getAll<CourierUser>("USER_ABN_ID=@param1 AND USER_NAME=@param2 " + activeWhere, "USER_DELETED DESC, USER_ID DESC", Id, name); //берем последнего созданного пользователя
            return lst.Count == 0 ? null : lst[0];
        }

        /// <summary>
        /// The given login is used only if no user exists yet.
        /// </summary>
        public CourierUser getDefaultUser(string login)
        {
            return getDefaultUser(login, !isLocal());
        }

        /// <summary>
        /// Remote abonents, and local ones that already have a user, get the lowest-id user.
        /// Otherwise the user is asked whether to clone a user of another organization; declining,
        /// choosing no login, or a login that cannot be loaded for the chosen abonent all fall back
        /// to creating a default user with ordinary rights. A clone may also copy that user's
        /// certificates.
        /// </summary>
        public CourierUser getDefaultUserWithCreateCloneOption()
        {
            if (!isLocal())
                return getDefaultUser();
            CourierUser ret = get<CourierUser>("USER_ABN_ID=@param1 ORDER BY USER_ID ASC", Id);
            if (ret != null)
                return ret;
            GenericArmGUI gui = GenericArmGUI.getInstance();
            if (!gui.showConfirmDlg("Создать пользователя по умолчанию на основе данных уже имеющегося в БД (клон)?"))
            {
                return getDefaultUser(false);
            }

            using (ChooseOrgLoginForm frm = new ChooseOrgLoginForm())
            {
                String login = frm.chooseLogin();
                if (String.IsNullOrEmpty(login))
                    return getDefaultUser(false);
                CourierUser userToClone = new CourierUser();
                if (!userToClone.getByLogin(login, frm.choosenAbnId))
                    return getDefaultUser(false);

                GenericArmGUI gui2 = GenericArmGUI.getInstance();
                bool needCloneCerts = gui2.showConfirmDlg("Клонировать также сертификаты пользователя " + userToClone.name 
                    + " (с учетом флага шифрования и полномочий подписи)?\r\nПри клонировании сертификатов ОБЯЗАТЕЛЬНО убедитесь, что все флаги и полномочия им проставлены правильно.");
                return createUserClone(userToClone, needCloneCerts);
            }
        }

        /// <summary>
        /// ORs the Flag of every configured sign right that applies to this type; two suitable
        /// rights with flags 1 and 128 give 129. Used to mask the rights of cloned certificates.
        /// </summary>
        public int getAllowedCertFlags() {
            int ret = 0;
            foreach (var right in CourierEngine.Instance.SignRights.SignRights) {                
                if (right.isSuitableForAbnType(this.type))
                {
                    ret |= right.Flag;
                }
            }
            return ret;
        }

        /// <summary>
        /// The KPP comes from the extended-info element of that name and is empty when missing.
        /// </summary>
        public AbonentInfo getAbonentInfo()
        {
            string KPP = getExtProperty("КПП");
            return new AbonentInfo(Name, code, KPP);
        }

        /// <summary>
        /// Copies the user, then, when asked, each certificate of the source user whose end date is
        /// not yet past. Each copy gets the new user's id and its sign rights masked by
        /// getAllowedCertFlags, so rights not allowed for this type drop out: rights 129 with
        /// allowed flags 1 become 1. The loaded certificate objects are changed and inserted again.
        /// </summary>
        public CourierUser createUserClone(CourierUser userToClone, bool withCerts = false)
        {
            CourierUser ret = createUserCloneWithoutCerts(userToClone);
            if (!withCerts)
                return ret;
            //клонируем сертификаты
            List<CourierCert> certs = getAll<CourierCert>("CERT_USER_ID=@param1", "CERT_ID", userToClone.Id);
            foreach (CourierCert cert in certs)
            {
                if (cert.EndDate >= DateTime.Now) //только действующие
                {
                    cert.UserId = ret.Id;
                    cert.SignRights = cert.SignRights & getAllowedCertFlags(); //их надо перенормировать, иначе можно сделать плагинам жарко! :)
                    cert.insert();
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds an Абонент element whose attributes are this record's loaded columns, skipping
        /// nulls and names ending in _ID; ABN_CARD_ID also ends in _ID, so it is named explicitly
        /// to keep it. Under Сертификаты each active certificate becomes a Сертификат element with
        /// its columns as attributes, except CERT_FILE, whose bytes become the element text in
        /// Base64. Needs dbFields, so the record must have been read from the database.
        /// </summary>
        public XmlDocument getXmlRegInfo() {
            XmlDocument docReg = new XmlDocument();
            XmlElement abnNode = XmlUtil.AppendNode(docReg, "Абонент");
            foreach (KeyValuePair<string, Object> kvp in dbFields)
            {
                if ((kvp.Value != null && kvp.Value != DBNull.Value && !kvp.Key.EndsWith("_ID")) || kvp.Key == ABN_CARD_ID)
                    XmlUtil.setAttrValue(abnNode, kvp.Key, kvp.Value.ToString());
            }
            List<CourierCert> certs = getActiveCertificates();
            XmlElement certsNode = XmlUtil.AppendNode(abnNode, "Сертификаты");
            foreach (CourierCert cert in certs)
            {
                XmlElement certNode = XmlUtil.AppendNode(certsNode, "Сертификат");
                foreach (KeyValuePair<string, Object> kvp in cert.dbFields)
                {
                    if (kvp.Value != null && kvp.Value != DBNull.Value && !kvp.Key.EndsWith("_ID") && kvp.Key != "CERT_FILE")
                        XmlUtil.setAttrValue(certNode, kvp.Key, kvp.Value.ToString());
                }
                certNode.InnerText = Convert.ToBase64String(cert.CertFile);
            }
            return docReg;
        }

        /// <summary>
        /// Serializes the registration XML and signs it; without an explicit certificate the first
        /// one from getCertificatesForCrypting is used, and an empty list throws. The signing
        /// certificate is taken from the current user's personal store by thumbprint, so it must be
        /// installed there. The SignedCms out value is not used.
        /// </summary>
        public byte[] getXmlRegInfoPackage(CourierCert certToSign = null) {            
            byte[] data = XmlUtil.getXmlByteArray(getXmlRegInfo(), null, false, " ");

            SignedCms signedCms;
            if (certToSign == null) {
                List<CourierCert> certs = getCertificatesForCrypting();
                if (certs.Count == 0) {
                    throw new Exception("Не обнаружено ни одного сертификата шифрования");
                }
                certToSign = certs[0];
            }
            return CryptUtils.sign(data, CryptUtils.getCertFromStore(certToSign.Thumbprint, StoreName.My, StoreLocation.CurrentUser), out signedCms, false);
        }

        /// <summary>
        /// Copies name, login, position and role, but neither deletion state nor certificates, and
        /// inserts the user under this abonent.
        /// </summary>
        protected CourierUser createUserCloneWithoutCerts(CourierUser userToClone)
        {
            CourierUser ret = new CourierUser();
            ret.abnId = Id;
            ret.name = userToClone.name;
            ret.login = userToClone.login;
            ret.position = userToClone.position;
            ret.userRoleId = userToClone.userRoleId;
            ret.insert();
            return ret;
        }

        /// <summary>
        /// Returns the user with the lowest id, creating one with a login from getDefaultUserLogin,
        /// which may prompt, when the abonent has none.
        /// </summary>
        public CourierUser getDefaultUser(bool withNoRights)
        {
            CourierUser ret = get<CourierUser>("USER_ABN_ID=@param1 ORDER BY USER_ID ASC", Id);
            if (ret == null)
                return createDefaultUser(withNoRights);
            return ret;
        }

        public CourierUser getDefaultUser(string login, bool withNoRights)
        {
            CourierUser ret = get<CourierUser>("USER_ABN_ID=@param1 ORDER BY USER_ID ASC", Id);
            if (ret == null)
                return createDefaultUser(login, withNoRights);
            return ret;
        }

        public override string ToString()
        {
            return name + " (" + code + ")";
        }

        /// <summary>
        /// Soft delete: the row stays and only ABN_DELETED is set on this record;
        /// setDeletedRecursive covers the subtree.
        /// </summary>
        public override bool delete()
        {
            isDeleted = true;
            return update();
        }

        /// <summary>
        /// Maps a type to the sign-right mask callers pass to getCertificatesForSigning:
        /// ABN_TYPE_NP needs 3, ABN_TYPE_RS_CLIENT 128, ABN_TYPE_SF_CLIENT 1024 and every other
        /// type 1, using exact string comparison.
        /// </summary>
        public static int getRequiredSignRights(CourierAbonent abn) {
            int signRight = 1;
            if (abn.type == ABN_TYPE_NP)
                signRight = 3;
            else if (abn.type == ABN_TYPE_RS_CLIENT)
                signRight = 128;
            else if (abn.type == ABN_TYPE_SF_CLIENT)
                signRight = 1024;
            return signRight;
        }
        
        /// <summary>
        /// Signs the registration package, writes a copy to the temp folder named with the id, and
        /// posts it. An ERROR root shows an error and returns false. Otherwise a success attribute
        /// other than true, ignoring case, or any text in the reply is shown as a warning, but true
        /// is still returned with that text in warning. Exceptions are shown and give false; the
        /// progress form is hidden on every path.
        /// </summary>
        public bool addOrUpdateAbonentOnServer(SOEDHttpPortalClient client, out string warning) {
            warning = "";
            try
            {
                byte[] signedData = getXmlRegInfoPackage();
                RennefenLogger.info("Отправляем регистрацию на портал...");
                File.WriteAllBytes(GenericArmEngine.TempPath + "/reginfoSigned_" + Id + ".pkcs7", signedData);
                GenericArmGUI.showProgressForm("Отправка регистрационной информации на портал...", -1);
                XmlDocument doc = client.sendRegInfo(signedData);
                GenericArmGUI.hideProgressForm();
                if (doc.DocumentElement.Name == "ERROR")
                {
                    CourierGUI.Instance.showErrorMessage("Не удалось создать или обновить учетную запись абонента на сервере: " + doc.DocumentElement.InnerText);
                    return false;
                }
                string success = XmlUtil.getAttrValue(doc.DocumentElement, "success");
                warning = doc.DocumentElement.InnerText;
                if (success.ToLower() != "true" || !String.IsNullOrEmpty(warning))
                {
                    CourierGUI.Instance.showWarningMessage("Регистрация абонента на портале прошла со следующими замечаниями:\r\n" + warning);
                }
                else
                    CourierGUI.Instance.showMessage("Создание/обновление учетной записи на портале прошло успешно!");
                return true;
            }
            catch (Exception ex)
            {
                CourierGUI.Instance.showErrorMessage("Ошибка регистрации абонента на портале", ex);
            }
            finally
            {
                GenericArmGUI.hideProgressForm();
            }
            return false;
        }

        /// <summary>
        /// Overload that discards the error details.
        /// </summary>
        public static CourierAbonent addOrUpdateAbonent(SOEDHttpPortalClient client, 
            string subjectIdentifier, string abnTypePortal, string abnTypeKO, CourierAbonent abnToChange = null)
        {
            string errorMsg = "", errorType = "";
            return addOrUpdateAbonent(client, subjectIdentifier, abnTypePortal, abnTypeKO, out errorMsg, out errorType, abnToChange);
        }

        /// <summary>
        /// With lazyAskCerts the first request omits certificate bodies, and a second one with
        /// bodies is sent only when the import meets a certificate it does not have. With
        /// lazyAskCerts false needCerts starts true, so the body-less request is skipped and only
        /// the full one is sent. An ERROR reply fills errorMsg and the ErrorType attribute, shows a
        /// warning and returns null.
        /// </summary>
        public static CourierAbonent addOrUpdateAbonent(SOEDHttpPortalClient client, 
            string subjectIdentifier, string abnTypePortal, string abnTypeKO, out string errorMsg, out string errorType, 
            CourierAbonent abnToChange = null, bool lazyAskCerts = true)
        {
            errorMsg = "";
            errorType = "";
            bool needCerts = !lazyAskCerts;
            CourierAbonent retAbn = null;
            XmlDocument doc;

            if (lazyAskCerts)
            {
                doc = client.getRegInfo(subjectIdentifier, abnTypePortal, false);
                if (doc.DocumentElement.Name == "ERROR")
                {
                    errorMsg = doc.DocumentElement.InnerText;
                    errorType = XmlUtil.getAttrValue(doc.DocumentElement, "ErrorType");
                    CourierGUI.Instance.showWarningMessage("Не удалось получить информацию о контрагенте с сервера: " + errorMsg);
                    return null;
                }
                // needCerts is set by the import when it met an unknown certificate without a
                // body.
                retAbn = addOrUpdateAbonent(doc, abnTypeKO, out needCerts, abnToChange);
            }
            
            if (needCerts)
            {
                RennefenLogger.info("Запрашиваем и сертификаты...");
                doc = client.getRegInfo(subjectIdentifier, abnTypePortal, true);
                if (doc.DocumentElement.Name == "ERROR")
                {
                    errorMsg = doc.DocumentElement.InnerText;
                    errorType = XmlUtil.getAttrValue(doc.DocumentElement, "ErrorType");
                    CourierGUI.Instance.showWarningMessage("Не удалось получить информацию о сертификатах контрагента с сервера: " + errorMsg);
                    return null;
                }
                retAbn = addOrUpdateAbonent(doc, abnTypeKO, out needCerts, abnToChange);
            }
            return retAbn;
        }


        /// <summary>
        /// Looks a contragent up by INN and KPP. An ERROR whose ErrorType is ABN_NOT_FOUND is
        /// non-fatal; supressNotFoundWarning hides only that case, while fatal errors always warn.
        /// When the import asks for certificate bodies, a second request by subject identifier is
        /// made and imported again.
        /// </summary>
        public static CourierAbonent addOrUpdateContragent(SOEDHttpPortalClient client, string inn, string kpp, string abnTypePortal, string abnTypeKO, out bool isErrorFatal, bool supressNotFoundWarning = false)
        {
            isErrorFatal = false;
            XmlDocument doc = client.getContragentInfo(abnTypePortal, inn, kpp);
            if (doc.DocumentElement.Name == "ERROR")
            {
                isErrorFatal = XmlUtil.getAttrValue(doc.DocumentElement, "ErrorType") != "ABN_NOT_FOUND";
                if (!supressNotFoundWarning || isErrorFatal)
                    CourierGUI.Instance.showWarningMessage("Не удалось получить информацию о контрагенте с сервера: " + doc.DocumentElement.InnerText);
                return null;
            }
            bool needCerts = false;
            CourierAbonent abn = addOrUpdateAbonent(doc, abnTypeKO, out needCerts);
            if (needCerts)
            {
                RennefenLogger.info("Запрашиваем и сертификаты...");
                doc = client.getRegInfo(abn.subjectIdentifier, abnTypePortal, true);
                if (doc.DocumentElement.Name == "ERROR")
                {
                    CourierGUI.Instance.showWarningMessage("Не удалось получить информацию о контрагенте с сервера: " + doc.DocumentElement.InnerText);
                    return null;
                }
                abn = addOrUpdateAbonent(doc, abnTypeKO, out needCerts);
            }
            return abn;
        }

        //needCertInfo - получены не все сертификаты, нужно запробосить их
        public static CourierAbonent addOrUpdateAbonent(XmlDocument regXml, string abnType, out bool isCertInfoNeeded, CourierAbonent abnToChange = null)                       
        {
            //если не передан abnToChange, то ищем по ключевым параметрам, если не нашли, создаем новый
            isCertInfoNeeded = false;
            // Whether the target type is local decides how a suspended account is handled below: a
            // message for local abonents, the blocked flag for remote ones.
            bool isLocal = isAbnTypeLocal(abnType);
            // The reply must have a REGINFO root; anything else shows a warning and returns null.
            if (regXml.DocumentElement == null || regXml.DocumentElement.Name != "REGINFO")
            {
                CourierGUI.Instance.showWarningMessage("В xml-файле регистрационных данных не обнаружен корневой тэг REGINFO! Скорее всего, документ не является файлом регистрационных данных.");
                return null;
            }
            XmlNode abnReg = regXml.DocumentElement;
            string code = XmlUtil.getAttrValue(abnReg, ABN_CODE);
            string subjIdent = XmlUtil.getAttrValue(abnReg, "ABN_SUBJECT_IDENTIFIER");
            //типы СОЭД и НО нельзя использовать для идентификации, т.к. там указаны реквизиты головной организации
            string email = XmlUtil.getAttrValue(abnReg, "ABN_MAIL");
            CourierAbonent abn = abnToChange;
            if (abn == null)
            {
                // A match must also be not deleted; when none is found a new record is built, so a
                // deleted abonent with the same keys is not revived.
                if (abnType != ABN_TYPE_NO && abnType != ABN_TYPE_SOED)
                {
                    RennefenLogger.info("Пытаемся найти по коду, типу и идентификатору...");
                    abn = CourierAbonent.get<CourierAbonent>("ABN_CODE = @param1 AND ABN_TYPE=@param2 AND ABN_IDENTIFIER = @param3 AND ABN_DELETED=0", code, abnType, subjIdent);
                }
                else
                {
                    RennefenLogger.info("Пытаемся найти по коду, типу и емейлу...");
                    abn = CourierAbonent.get<CourierAbonent>("ABN_CODE = @param1 AND ABN_TYPE=@param2 AND ABN_EMAIL = @param3 AND ABN_DELETED=0", code, abnType, email);

                }
            }
            if (abn == null)
            {
                RennefenLogger.info("Не обнаружили абонента, создаем...");
                // New records start with an empty CardId and Id 0, which triggers the insert
                // further down.
                abn = new CourierAbonent();
                abn.CardId = "";
                abn.email = email;
                abn.subjectIdentifier = subjIdent;
                abn.type = abnType;
            }   
            // Non-local records are wrapped in CourierRemoteAbonent, so the rest of the import
            // runs with that class's behaviour.
            if (!abn.isLocal())
            {
                abn = new CourierRemoteAbonent(abn);
            }
            // Each change is logged to autoAbnRegLog before the field is overwritten, so the log
            // holds the old and the new value.
            logAbnChanges("Наименование организации", abn.Name, XmlUtil.getAttrValue(abnReg, ABN_NAME));
            abn.Name = XmlUtil.getAttrValue(abnReg, ABN_NAME);
            logAbnChanges("Код", abn.code, XmlUtil.getAttrValue(abnReg, ABN_CODE));
            abn.code = XmlUtil.getAttrValue(abnReg, ABN_CODE);
            //Принудительное обновление табельного номера больше не делаем, иначе перезатрется номер, введенный в Настройках
            //Табельный номер используется ТОЛЬКО для обмена, все, что ему нужно, переходит в OGRN
            abn.email = email;
            // The ABN_KPP attribute is stored under a different extended-info key for each type;
            // setExtInfoProperty runs with its default updateInDB, so each call also runs
            // update().
            string kpp = XmlUtil.getAttrValue(abnReg, "ABN_KPP");
            string ogrn = XmlUtil.getAttrValue(abnReg, "ABN_OGRN");
            if (abn.type == ABN_TYPE_PFR_CLIENT)
            {
                logAbnChanges("Код Участка ПФР", abn.getExtProperty("КодУчасткаПФР"), kpp);
                abn.setExtInfoProperty("КодУчасткаПФР", kpp);
            }
            else if (abn.type == ABN_TYPE_RS_CLIENT)
            {
                logAbnChanges("Код ТОГС", abn.getExtProperty("РосстатКодОГС"), kpp);
                abn.setExtInfoProperty("РосстатКодОГС", kpp);
            }
            else if (abn.type == ABN_TYPE_NP)
            {
                if (!String.IsNullOrEmpty(ogrn))
                {
                    logAbnChanges("ОГРН", abn.getExtProperty("ExtInfo/OGRN"), ogrn);
                    // ExtInfo/OGRN is a nested path, placed under an ExtInfo element when one
                    // exists; an empty OGRN leaves the stored value untouched.
                    abn.setExtInfoProperty("ExtInfo/OGRN", ogrn);
                }
            }
            else if (abn.type == ABN_TYPE_SVERKA_CLIENT || abn.type == ABN_TYPE_SVERKA_CONTRAGENT)
            {
                string innUP = XmlUtil.getAttrValue(abnReg, "ABN_INNUP");
                logAbnChanges("ИНН УП", abn.getExtProperty("ИННУП"), innUP);
                abn.setExtInfoProperty("ИННУП", innUP);
                // ABN_IS_ACCREP equal to 1 becomes the text True in РежимУП; for the log the
                // stored text is compared with True, so any other spelling counts as a change.
                bool isAccRep = XmlUtil.getAttrValue(abnReg, "ABN_IS_ACCREP") == "1";
                logAbnChanges("Режим УП", abn.getExtProperty("РежимУП")=="True", isAccRep);
                abn.setExtInfoProperty("РежимУП", isAccRep.ToString());
                logAbnChanges("КПП", abn.getExtProperty("КПП"), kpp);
                abn.setExtInfoProperty("КПП", kpp);
            }
            // canOpen is true when ABN_SUSPENDED is 1; for remote abonents it maps straight onto
            // isBlocked, setting or clearing it.
            bool canOpen = XmlUtil.getAttrValue(abnReg, "ABN_SUSPENDED") == "1";
            if (isLocal)
            {
                if (canOpen)
                {
                    CourierGUI.Instance.showMessage("Обслуживание учетной записи [" + abn.code + "] '" + abn.name + "' приостановлено по причине:\r\n" + XmlUtil.getAttrValue(abnReg, "ABN_SUSPENDREASON"));
                }
            }
            else
            {
                abn.isBlocked = canOpen;
            }
            // The insert comes before certificate handling so the default user, created without
            // rights, and the certificates can refer to the new Id.
            if (abn.Id == 0)
            {
                RennefenLogger.info("Вносим абонента в БД...");
                abn.insert();
                RennefenLogger.info("Создаем дефолтного юзера...");
                abn.createDefaultUser(true);
            }    
            //insert абонента сделан раньше, чтобы id было уже проставлено перед созданием дефолтного юзера, получением сертификатов и т.д.
            XmlNode certsListNode = regXml.GetElementsByTagName("CERTIFICATES")[0];
            HashSet<string> regInfoCertThumbprints = new HashSet<string>();
            List<CourierCert> curCerts = abn.getCertificatesForSigning(0, false);
            // Each CERTIFICATES child is matched by thumbprint. An unknown certificate without a
            // body stops the loop and sets isCertInfoNeeded, so the caller can fetch again with
            // bodies; a body is decoded from Base64 and added with no rights and no default flags.
            // Rights, crypt flag and revocation are then always taken from the portal, overwriting
            // local values.
            foreach (XmlNode certInfo in certsListNode.ChildNodes)
            {
                string certThumb = XmlUtil.getAttrValue(certInfo, "ASG_SIGN_STAMP");
                RennefenLogger.info("Сертификат " + certThumb);
                CourierCert cert = abn.getCertificateByThumbprint(certThumb);
                if (cert == null)
                {
                    if (string.IsNullOrWhiteSpace(certInfo.InnerText)) {
                        isCertInfoNeeded = true;
                        RennefenLogger.info("Не обнаружили тела сертификата - выходим для перезапроса данных!");
                        break;
                    }
                    CourierUser user = abn.getDefaultUser();
                    X509Certificate2 cer = new X509Certificate2(Convert.FromBase64String(certInfo.InnerText));
                    RennefenLogger.info("Устанавливаем сертификат...");
                    cert = abn.appendNewCert(cer, false, 0, false);
                    autoAbnRegLog.Add("Добавили сертификат с отпечатком " + cert.Thumbprint + " на имя " + cert.OwnerFIO);
                }
                // The portal sign type goes through fixSignRights, which can move bit 1 to a
                // type-specific bit; a non-numeric value throws.
                cert.SignRights = fixSignRights(abn, Int32.Parse(XmlUtil.getAttrValue(certInfo, "ASG_SIGN_TYPE")));
                cert.IsForEncryption = XmlUtil.getAttrValue(certInfo, "ASG_CRYPT_FLAG") == "1";				
                string revokeDateStr = XmlUtil.getAttrValue(certInfo, "ASG_REVOKED");//22.09.2015 8:32:03
                // An empty ASG_REVOKED clears the local revocation date; a value is parsed with
                // the fixed pattern under en-US culture, and any other layout throws.
                cert.RevokeDate = !String.IsNullOrEmpty(revokeDateStr) ? (DateTime?)DateTime.ParseExact(revokeDateStr, "dd.MM.yyyy H:mm:ss", System.Globalization.CultureInfo.GetCultureInfo("En-US")) : null;
                if (cert.RevokeDate != null) {
                    RennefenLogger.info(string.Format("Сертификат {0} помечен на портале как отозванный {1}, метим у себя...", cert.Thumbprint, cert.RevokeDate));
                }
                cert.update();
                try
                {
                    regInfoCertThumbprints.Add(certThumb.ToLower());
                }
                catch
                {
                }
            }

            // Returning here skips the routes, the final update and the refresh timestamp, so the
            // import is completed only by the repeated call with certificate bodies.
            if (isCertInfoNeeded) {
                return abn; //идем на повтор после обновления сертификатов
            }
            //записываем маршруты
            if (abn.type == ABN_TYPE_NP)
                updateAbonentRoutes(regXml, abn);
            // Saves the accumulated changes, including routes written into extendedInfo, then
            // records when this contragent was last refreshed.
            abn.update();
            CourierEngine.setContragentInfoUpdateTime(abn);
            return abn;
        }

        /// <summary>
        /// Renders both values as Да or Нет before comparing them.
        /// </summary>
        private static void logAbnChanges(string propertyReadableName, bool oldValue, bool value)
        {
            string oldStr = oldValue ? "Да" : "Нет";
            string curStr = value ? "Да" : "Нет";
            logAbnChanges(propertyReadableName, oldStr, curStr);
        }

        /// <summary>
        /// Nothing is logged when both values are empty, so null and an empty string count as
        /// equal; any other difference, including case, adds one line.
        /// </summary>
        private static void logAbnChanges(string propertyReadableName, string oldValue, string value)
        {
            if (String.IsNullOrEmpty(oldValue) && String.IsNullOrEmpty(value))
                return;
            if (oldValue != value)
            {
                autoAbnRegLog.Add("Обновлено значение поля [" + propertyReadableName + "] с \""
                    + oldValue + "\" на \"" + value + "\"");
            }
        }

        /// <summary>
        /// Merges ROUTE children of the first ROUTES element into the МаршрутыПредставления table,
        /// each as a Row with a tax-code Cell and a KPP Cell. Existing pairs come from
        /// CourierAbonentNP.readTaxCodesAndKPP and are keyed as code_kpp, so code A with KPP B
        /// becomes A_B and is skipped when present. A missing SUBA_KPP counts as an empty string.
        /// The document goes into extendedInfo but is not saved; the caller's update() saves it.
        /// </summary>
        private static void updateAbonentRoutes(XmlDocument regXml, CourierAbonent abn)
        {
            //записываем маршруты
            XmlNodeList nl = regXml.GetElementsByTagName("ROUTES");
            if (nl == null || nl.Count == 0)
                return;
            XmlDocument doc = abn.getExtInfoXml();
            XmlNodeList extNl = doc.GetElementsByTagName("МаршрутыПредставления");
            XmlNode routesNode;
            if (extNl.Count == 0)
            {
                // The routes element is created under the extInfo root when absent.
                routesNode = XmlUtil.AppendNode(doc.GetElementsByTagName(EXT_INFO_ROOT_NODE)[0], "МаршрутыПредставления");
            }
            else
            {
                routesNode = extNl[0];
            }
            List<Tuple<string, string>> currRoutes = CourierAbonentNP.readTaxCodesAndKPP(routesNode);
            HashSet<string> currRoutesHash = new HashSet<string>();                
                
                //читаем текущие маршруты
            foreach (Tuple<string, string> tup in currRoutes) {
                currRoutesHash.Add(tup.Item1 + "_" + tup.Item2);
            }
            foreach (XmlNode nRoute in nl[0].ChildNodes)
            {
                if (nRoute.Name != "ROUTE")
                    continue;
                string SUBA_TAXCODE = XmlUtil.getAttrValue(nRoute, "SUBA_TAXCODE");
                string SUBA_KPP = XmlUtil.getAttrValue(nRoute, "SUBA_KPP", "");

                if (currRoutesHash.Contains(SUBA_TAXCODE + "_" + SUBA_KPP)) {
                    continue;
                }
                XmlElement cellElem = XmlUtil.AppendNode(routesNode, "Row");
                XmlUtil.AppendNode(cellElem, "Cell", SUBA_TAXCODE);
                XmlUtil.AppendNode(cellElem, "Cell", SUBA_KPP);
                String log = "Добавили абоненту маршрут " + SUBA_TAXCODE + "=>" + SUBA_KPP;
                RennefenLogger.infoDevMode(log);
                autoAbnRegLog.Add("Добавили абоненту маршрут " + SUBA_TAXCODE + "=>" + SUBA_KPP);
            }
            abn.extendedInfo = doc.InnerXml;
        }

        /// <summary>
        /// When every bit of bitOld is set, clears them and sets bitNew; ^ binds tighter than |, so
        /// this is (flags ^ bitOld) | bitNew. Flags 3 with bitOld 1 and bitNew 512 give 2 | 512 =
        /// 514, while flags 2 come back unchanged.
        /// </summary>
        private static int fixFlag(int flags, int bitOld, int bitNew) {
            if ((flags & bitOld) == bitOld) {
                flags = flags ^ bitOld | bitNew;
            }
            return flags;
        }

        /// <summary>
        /// The ABN_TYPE_ROSSTAT check stands alone and the rest form one else-if chain; the types
        /// are distinct, so at most one mapping applies. Each moves bit 1 to the bit given for that
        /// type and leaves other bits as they are.
        /// </summary>
        private static int fixSignRights(CourierAbonent abn, int flags)
        {
            if (abn.type == ABN_TYPE_ROSSTAT)
            {
                flags = fixFlag(flags, 1, 512);
            }
            if (abn.type == ABN_TYPE_RS_CLIENT)
            {
                flags = fixFlag(flags, 1, 128);
            }
            else if (abn.type == ABN_TYPE_CSCP)
            {
                flags = fixFlag(flags, 1, 256);
            }
            else if (abn.type == ABN_TYPE_UDC)
            {
                flags = fixFlag(flags, 1, 16);
            }
            else if (abn.type == ABN_TYPE_PFR)
            {
                flags = fixFlag(flags, 1, 8);
            }
            return flags;
        }

        /// <summary>
        /// Fills owner fields from the parsed subject: name through ASN1Parser, company from O,
        /// position from T or else OU, email from E. The certificate starts on the default user,
        /// which may create one. For a local abonent with more than one active user, an exact
        /// USER_NAME match wins; otherwise the user may confirm the current login, and if that is
        /// declined or not found, picks from a list, where cancelling keeps the default user.
        /// </summary>
        public CourierCert appendNewCert(X509Certificate2 cert, bool cryptFlag, int signRights, bool addDefaultFlagsIfNone = true, bool addOrgInfo = false)
        {
            String orgInfo = "";
            
            if (addOrgInfo)
            {
                orgInfo = " в организации [" + code + " " + type + " " + Name + "]";
            }

            Dictionary<string, string> map = ASN1Parser.parse(cert.Subject);
            CourierCert newCert = new CourierCert(CourierEngine.Instance.getDBConnection());
            newCert.OwnerFIO = ASN1Parser.getName(map);                    
            newCert.OwnerCompany = CollectionUtils.getMapValue(map, "O");
            string ownerPos = CollectionUtils.getMapValue(map, "T"); //Title в сертификате - это должность
            if (string.IsNullOrEmpty(ownerPos))
                ownerPos = CollectionUtils.getMapValue(map, "OU");
            newCert.OwnerPosition = ownerPos;
            newCert.OwnerEmail = CollectionUtils.getMapValue(map, "E");
            newCert.UserId = getDefaultUser().Id;
            if (isLocal()) {
                List<CourierUser> myUsers = getAll<CourierUser>("USER_ABN_ID=@param1 AND USER_DELETED=0", "USER_NAME", Id);
                if (myUsers.Count > 1) {
                    //запрашиваем, на кого поставить сертификат
                    CourierUser myChosenUser = get<CourierUser>("USER_ABN_ID=@param1 AND USER_NAME=@param2 AND USER_DELETED=0", Id, newCert.OwnerFIO);
                    if (myChosenUser != null) {
                        //полное совпадение по ФИО на очевидного пользователя
                        newCert.UserId = myChosenUser.Id;
                    } else {
                        
                        if (CourierGUI.Instance.showConfirmDlgYesNo("Установить сертификат на имя " + newCert.OwnerFIO 
                            + " для пользователя с Вашим логином (" + CourierEngine.Instance.User.login + ")" 
                            + orgInfo + "?\r\n(Ответьте 'нет', если хотите указать другого)")) {
                            
                            myChosenUser = get<CourierUser>("USER_ABN_ID=@param1 AND USER_LOGIN=@param2 AND USER_DELETED=0", Id, CourierEngine.Instance.User.login);
                            if (myChosenUser != null) {
                                newCert.UserId = myChosenUser.Id;
                            } else
                            {
                                CourierGUI.Instance.showWarningMessage("Пользователь с указанным логином за данной организацией не закреплен.");
                            }
                        }
                    }
                    if (myChosenUser == null) {
                        SelectListItemForm frm = new SelectListItemForm();
                        frm.Text = "Укажите пользователя, которому принадлежит сертификат на имя " + newCert.OwnerFIO + orgInfo;
                        using (frm) {
                            frm.fillColumns(new string[] { "Логин", "ФИО" });
                            foreach (CourierUser user in myUsers) {
                                ListViewItem lvi = new ListViewItem(user.login);
                                lvi.SubItems.Add(user.name);
                                lvi.Tag = user;
                                frm.list.Items.Add(lvi);
                            }
                            CourierUser chosenUser = frm.selectItem() as CourierUser;
                            if (chosenUser != null) {
                                newCert.UserId = chosenUser.Id;
                            } else {
                                CourierGUI.Instance.showWarningMessage("Сертификат будет закреплен за пользователем по умолчанию " + getDefaultUser().login);
                            }
                        }
                    }
                }
            }
            // Dates are parsed from the certificate's local-time strings with the current culture;
            // raw bytes and thumbprint are stored as given.
            newCert.IsForEncryption = cryptFlag;
            newCert.SignRights = signRights;

            RennefenLogger.infoDevMode("Срок действия с " + cert.GetEffectiveDateString() + " по " + cert.GetExpirationDateString() + " ");
            newCert.StartDate = DateTime.Parse(cert.GetEffectiveDateString());
            newCert.EndDate = DateTime.Parse(cert.GetExpirationDateString());
            newCert.CertFile = cert.RawData;
            newCert.Thumbprint = cert.Thumbprint;
            // Default flags are added only when there are no sign rights, no crypt flag and
            // addDefaultFlagsIfNone is true; the portal import passes false, so its certificates
            // stay flagless until their rights are set.
            if ((signRights == 0 && !cryptFlag) & addDefaultFlagsIfNone)
                EditUserForm.addDefaultCertFlags(newCert, this);
            newCert.insert();
            return newCert;
        }

        /// <summary>
        /// Overload that discards the error details.
        /// </summary>
        public static CourierAbonent updateContragentInfoIfNecessary(SOEDHttpPortalClient client, CourierAbonent abn, string abnTypePortal, out bool isUpdated) {
            string errorMsg = "", errorType = "";
            return updateContragentInfoIfNecessary(client, abn, abnTypePortal, out isUpdated, out errorMsg, out errorType);
        }

        /// <summary>
        /// Refreshes from the portal only when the engine reports this contragent's info as stale.
        /// isUpdated is then true even if the refresh failed, and the result is the refreshed
        /// abonent or null; otherwise the input comes back unchanged.
        /// </summary>
        public static CourierAbonent updateContragentInfoIfNecessary(SOEDHttpPortalClient client, CourierAbonent abn, string abnTypePortal, out bool isUpdated, out string errorMsg, out string errorType) {
            errorMsg = "";
            errorType = "";
            isUpdated = false;
            if (!CourierEngine.isContragentInfoUpToDate(abn))
            {
                abn = addOrUpdateAbonent(client, abn.subjectIdentifier, abnTypePortal, abn.type, out errorMsg, out errorType);
                isUpdated = true;
            }
            return abn;
        }

        /// <summary>
        /// True unless AutoCheckMail holds false in any letter case; a missing element reads as an
        /// empty string and so means true.
        /// </summary>
        public virtual bool isAutoMailCheck()
        {
            return !this.getExtProperty("AutoCheckMail").ToLower().Equals("false");
        }

        /// <summary>
        /// Base abonents skip license checking; onSwitchAbonent runs the check only when an
        /// override returns true.
        /// </summary>
        public virtual bool isLicenseCheckNeeded()
        {
            return false;
        }

        /// <summary>
        /// A license matches when both type and code are equal, compared exactly.
        /// </summary>
        public virtual bool checkLicense(LicenseInfo li)
        {
            return this.type == li.AbnType && this.code == li.AbnCode;
        }
        
        /// <summary>
        /// Picks a subclass by exact type, otherwise the base class, then copies the data: from
        /// dbFields when the source has them, else by reloading by Id, which needs a saved record.
        /// The new object shares the source's connection.
        /// </summary>
        public static CourierAbonent createSpecialAbonent(CourierAbonent abn) {
            CourierAbonent ret = null;
            if (abn.type == ABN_TYPE_NP) {
                ret = new CourierAbonentNP(abn.connection);
            } else if (abn.type == ABN_TYPE_PFR_CLIENT) {
                ret = new CourierAbonentStrahovatel(abn.connection);
            } else if (abn.type == ABN_TYPE_RS_CLIENT) {
                ret = new CourierAbonentRespondent(abn.connection);
            } else if (abn.type == ABN_TYPE_FSS_CLIENT) {
                ret = new CourierAbonentFSSClient(abn.connection);
            } else if (abn.type == ABN_TYPE_ALCO_CLIENT) {
                ret = new CourierAbonentEGAIS(abn.connection);
            } else if (abn.type == ABN_TYPE_SVERKA_CLIENT) {
                ret = new CourierAbonentSverka(abn.connection);
            } else if (abn.type == ABN_TYPE_SF_CLIENT) {
                ret = new CourierAbonentSF(abn.connection);
            } else if (abn.type == ABN_TYPE_FTS_CLIENT) {
                ret = new CourierAbonentFTS(abn.connection);
            } else if (abn.type == ABN_TYPE_BANK_ROSSII_CLIENT) {
                ret = new CourierAbonentBankRosClient(abn.connection);
            } else if (abn.type == ABN_TYPE_CZN_CLIENT) {
                ret = new CourierAbonentCZNClient(abn.connection);
            } else if (abn.type == ABN_TYPE_CZN_SERVER) {
                ret = new CourierAbonentCZNServer(abn.connection);
            }
            if (ret == null)
                ret = new CourierAbonent(abn.connection);

            if (abn.dbFields != null)
                ret.read(abn.dbFields);
            else
                ret.getById(abn.Id);
            return ret;
        }

        /// <summary>
        /// Resets license state first: clears the NO_LICENSE warning, hides the license item when
        /// the main form is a CourierNETMainForm and drops currentLicense. Alerts are checked next,
        /// and the license check runs only when an override asks for it.
        /// </summary>
        public virtual void onSwitchAbonent()
        {
            CourierGUI cgui = CourierGUI.Instance;
            cgui.clearGenericWarning("NO_LICENSE");
            CourierEngine eng = CourierEngine.Instance;
            CourierNETMainForm frm = GenericArmGUI.mainForm as CourierNETMainForm;
            if (frm != null)
                frm.licenseInfoItem.Visible = false;
            eng.currentLicense = null;
            NewsCheckThread.checkForAlerts(false);            
            if (isLicenseCheckNeeded()) {
                loadAndCheckAbnLicense();
            }
        }

        /// <summary>
        /// Counts files in the Licenses folder before and after downloading the archive to report
        /// how many arrived; 5 before and 7 after gives 2, and TextUtils inflects the words for
        /// that count. A failed download shows the error and returns false; otherwise the result of
        /// loadAndCheckAbnLicense is returned.
        /// </summary>
        public bool loadLicenses()
        {
            string error = "";
            OnlineLicenseLoader res = new OnlineLicenseLoader();
            DirectoryInfo licDirInfo = new DirectoryInfo(Application.StartupPath + "/Licenses");
            int lastLicCount = licDirInfo.GetFiles().Length;
            if (!res.loadLicenseArchive(CourierEngine.Instance.LocalOrganization, out error)) {
                CourierGUI.Instance.showWarningMessage(error);
                return false;    
            }
            int newLicCount = licDirInfo.GetFiles().Length;
            int delta = newLicCount - lastLicCount;
            if (delta > 0) {
                CourierGUI.Instance.showMessage(TextUtils.getWordFlexyForNumber(delta, "Получен", "а ", "ы ", "ы ") + delta
                    + " " + TextUtils.getWordFlexyForNumber(delta, "нов", "ая", "ые", "ых") + " "
                    + TextUtils.getWordFlexyForNumber(delta, "лицензи", "я", "и", "й") + (delta > 1 ? "\r\nСейчас они будут проверены." : "\r\nСейчас она будет проверена."));
            } else {
                CourierGUI.Instance.showMessage("Новых лицензий (отсутствовавших локально) на сервере не обнаружено!");               
            }
            return loadAndCheckAbnLicense();
        }

        /// <summary>
        /// Syncs licenses between folder and database, then checks for a license valid now. When
        /// there is none, the user may download licenses and, if they still fail, request a trial
        /// after entering contacts; cancelling the contact form returns false at once, skipping the
        /// final sync and warnings. Afterward the folder is synced again, the license item shown
        /// when a current license exists, and the NO_LICENSE warning set or cleared.
        /// </summary>
        public bool loadAndCheckAbnLicense()
        {            
            CourierGUI gui = CourierGUI.Instance;
            CourierNETMainForm frm = GenericArmGUI.mainForm as CourierNETMainForm;
            CourierEngine eng = CourierEngine.Instance;
            synchroniseLicenses();
            DateTime? licExpires = null;
            OnlineLicenseLoader loader = new OnlineLicenseLoader();
            bool licOk = LicenseTesterPKI.checkLicense(this, DateTime.Now, out licExpires);
            string err = "";
            if (!licOk)
            {
                if (gui.showWarningDlg("Для данной учетной записи (ИНН " + CardId + ") нет действующей лицензии на ПК \"" + GenericArmEngine.ProductName + "\".\r\nОбратиться за получением лицензии (требуется доступ в Интернет)?"))
                {
                    if (loader.loadLicenseArchive(eng.LocalOrganization, out err))
                    {
                        licOk = LicenseTesterPKI.checkLicense(this, DateTime.Now, out licExpires);
                        if (licOk)
                        {
                            gui.showMessage("Лицензии успешно загружены!");
                        }
                        else
                        {
                            err = "Загруженные лицензии не прошли проверку (возможно, срок действия истек или еще не наступил, либо проблемы с криптографией) - обратитесь в службу технической поддержки!";
                        }
                    }
                    if (!licOk)
                    {
                        // Errors are sorted by message prefix: network failures and server errors
                        // each get a hint, and any other message leads to the purchase and trial
                        // offer.
                        if (err.StartsWith(OnlineLicenseLoader.FATAL_ERR_MSG))
                        {
                            gui.showErrorMessage(err + "\r\n(проверьте подключение к сети и настройки прокси)");
                        }
                        else if (err.StartsWith(OnlineLicenseLoader.SERVER_ERROR_MSG))
                        {
                            gui.showErrorMessage(err + "\r\n(обратитесь в Центр поддержки клиентов - возможно, на сервере проводятся регламентные работы)");
                        }
                        else
                        {
                            if (gui.showWarningDlg(err + "\r\nВы можете запросить счет на приобретение лицензии, а также получить временную на 7 дней.\r\n"
                                 + "Временная лицензия будет создана автоматически и предоставлена Вам сразу после ввода контактной информации.\r\n\r\n"
                                 + "Запросить счет?"))
                            {
                                using (ContactDataForm frmc = new ContactDataForm())
                                {
                                    if (frmc.ShowDialog() != DialogResult.OK)
                                        return false;
                                    string contact = (frmc.FIOEdit.Text + " " + frmc.PhoneEdit.Text + " " + frmc.EmailEdit.Text).Trim();
                                    if (loader.getTrialLicense(eng.LocalOrganization, contact, out err))
                                    {
                                        licOk = LicenseTesterPKI.checkLicense(this, DateTime.Now, out licExpires);
                                        if (!licOk)
                                        {
                                            err = "Пробная лицензия не прошла проверку (возможно, проблемы с криптографией на клиентском месте, обратитесь в Центр поддержки клиентов)!";
                                        }
                                        else
                                        {
                                            if (eng.currentLicense != null)
                                                eng.currentLicense.showLicenseInfo();
                                        }
                                    }
                                    else
                                    {
                                        if (err.StartsWith(OnlineLicenseLoader.FATAL_ERR_MSG))
                                        {
                                            gui.showErrorMessage(err + "\r\n(проверьте подключение к сети и настройки прокси)");
                                        }
                                        else if (err.StartsWith(OnlineLicenseLoader.SERVER_ERROR_MSG))
                                        {
                                            gui.showErrorMessage(err + "\r\n(обратитесь в Центр поддержки клиентов - возможно, на сервере проводятся регламентные работы)");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            synchroniseLicenses();
            if (frm != null)
                frm.licenseInfoItem.Visible = eng.currentLicense != null;
            if (licOk)
            {
                // Warns when the current license ends within a month and no license covers the
                // date two months ahead; a license ending in three weeks with no successor
                // triggers it, while a successor valid by then suppresses it.
                if (CourierEngine.Instance.currentLicense.To.Date.AddMonths(-1).CompareTo(DateTime.Now.Date) < 0
                    && !LicenseTesterPKI.checkLicense(this, DateTime.Now.AddMonths(2), out licExpires))
                {
                    gui.addGenericWarning("NO_LICENSE", "Срок действия Вашей лицензии истекает " 
                        + CourierEngine.Instance.currentLicense.To.ToString("dd.MM.yyyy") + ". Постарайтесь обновить лицензию до истечения этого срока ({получите новую с лицензионного сервера|#cc_load_new_license} или обратитесь в {Центр поддержки клиентов|#cc_action_HELP ONLINE license.htm})");
                }
                else
                {
                    if (licOk)
                        gui.clearGenericWarning("NO_LICENSE");
                }
            }
            else
            {
                // Without a license both a dialog and a persistent warning are shown; the warning
                // text carries action links in braces for the GUI.
                if (err != "")
                    err += "\r\n";
                gui.showErrorMessage(err 
                    + "Пожалуйста, обратитесь в Центр поддержки клиентов по вопросу приобретения новой лицензии. До её получения функции импорта и создания документов будут отключены.");
                gui.addGenericWarning("NO_LICENSE",
                    "Отсутствует активная лицензия, функционал будет ограничен. Пожалуйста, {получите новую с лицензионного сервера|#cc_load_licenses} или обратитесь в {Центр поддержки клиентов|#cc_action_HELP ONLINE license.htm}");                
            }
            return licOk;
        }

        //Обеспечиваем появление в базе всех активных лицензий, имеющихся в локальном каталоге лицензий
        //Распределенные таблицы до SP1 не поддерживают триггеры, поэтому делаем такую синхронизацию, которая вроде бы и не нужна
        public void synchroniseLicenses()
        {
            // Skipped for SQLCE. First each active license in the local folder whose file name is
            // not yet in the table and whose signature verifies is inserted; then each unexpired
            // table license whose name contains _type_code and is absent from the folder is
            // written there. Any exception is logged as a warning and ends the sync.
            if (CourierEngine.Instance.dbProv == "SQLCE")
                return;
            try
            {
                List<Courier.NET.Utils.LicenseInfo> licenses = LicenseTesterPKI.findActiveLicenses(this, DateTime.Now);
                RennefenLogger.infoDevMode("Подходящих лицензий в локальном каталоге: " + licenses.Count());
                foreach (Courier.NET.Utils.LicenseInfo li in licenses)
                {
                    if (get<CourierClientLicense>("CL_FILENAME=@param1", Path.GetFileName(li.FileName)) != null)
                        continue;
                    if (!LicenseTesterPKI.checkLicenseSignature(li.FileName))
                    {
                        RennefenLogger.infoDevMode("Лицензия " + Path.GetFileName(li.FileName) + " не прошла проверку, в базу не кладем!");
                        continue;
                    }
                    CourierClientLicense cl = new CourierClientLicense
                    {
                        Connection = connection,
                        RegStart = li.From,
                        RegEnd = li.To,
                        FileName = Path.GetFileName(li.FileName),
                        LicenseFile = File.ReadAllBytes(li.FileName)
                    };
                    cl.insertNoReturns();
                    RennefenLogger.infoDevMode("Загрузили лицензию в таблицу: " + li.FileName);
                }

                // [_] matches a literal underscore in the LIKE pattern: type X and code Y give
                // %[_]X[_]Y%, matching file names containing _X_Y.
                List<CourierClientLicense> dbLics = getAll<CourierClientLicense>("CL_END>(getDate()) AND CL_FILENAME LIKE @param1",
                    "CL_ID", "%[_]" + type + "[_]" + code + "%");
                RennefenLogger.infoDevMode("В базе нашли лицензий: " + dbLics.Count());
                String licPath = Application.StartupPath + "/Licenses/";
                foreach (CourierClientLicense cl in dbLics)
                {
                    if (File.Exists(licPath + cl.FileName))
                        continue;
                    RennefenLogger.infoDevMode("Выгрузили в каталог лицензий " + cl.FileName);
                    File.WriteAllBytes(licPath + cl.FileName, cl.LicenseFile);
                }
            }
            catch (Exception ex)
            {
                RennefenLogger.warn("Ошибка синхронизации лицензий (некритично): " + ex.Message);
            }
        }

        /// <summary>
        /// The base class returns the given contragent unchanged; overrides may refresh it.
        /// </summary>
        public virtual CourierAbonent updateContragentInfo(SOEDHttpPortalClient client, CourierAbonent ca)
        {
            return ca;
        }

        /// <summary>
        /// An empty URL makes updateLocalAbonentInfo return false and checkAbonentCertsOnServer
        /// return without doing anything.
        /// </summary>
        public virtual string getWebPortalUrl() {
            return "";
        }

        /// <summary>
        /// Needs a portal type mapping and a portal URL, else returns false. Passes this record as
        /// the abonent to change and lazyAskCerts false, so one request with certificate bodies is
        /// made. On success the record is reloaded, the GUI refreshed when it is the local
        /// organization, and the collected change notes shown unless silentIfOK. Exceptions are
        /// shown and give false.
        /// </summary>
        public virtual bool updateLocalAbonentInfo(bool silentIfOK = false) {
            CourierEngine eng = CourierEngine.Instance;
            CourierAbonent.autoAbnRegLog.Clear();

            string urlPortal = this.getWebPortalUrl();
            string abnTypePortalreal;
            if (!CourierAbonent.serverSideAbnTypes.TryGetValue(this.type, out abnTypePortalreal))
                return false;
            if (String.IsNullOrEmpty(urlPortal))
                return false;
            try
            {
                SOEDHttpPortalClient client = new SOEDHttpPortalClient();
                client.Url = urlPortal;
                UpdatesLoader.setProxySettings();

                string errorMsg, errorType;
                CourierAbonent retAbn = CourierAbonent.addOrUpdateAbonent(client, this.subjectIdentifier, abnTypePortalreal, this.type,
                    out errorMsg, out errorType, this, false);
                if (retAbn != null)
                {
                    this.refresh();
                    if (retAbn.Id == eng.LocalOrganization.Id)
                        eng.refreshCurrentOrganizationInGUI();
                    string success = "Информация о локальном абоненте успешно обновлена!" + (CourierAbonent.autoAbnRegLog.Count > 0 ? "\r\n" : "") + TextUtils.getCommaSeparatedList(CourierAbonent.autoAbnRegLog, false, "\r\n");
                    if (!silentIfOK)
                        CourierGUI.Instance.showMessage(success);
                }
                return retAbn != null;
            }
            catch (Exception ex)
            {
                CourierGUI.Instance.showErrorMessage("Не удалось обновить данные локальной организации [" + type + "][" + code + "]" + name, ex);
                return false;
            }
        }

        //used to lock specific operations for single users
        public bool tryLockAction(string actionTagName, out CourierAbnScopeBlocking existingBlock)
        {
            // Single-user databases always succeed. Otherwise a row is inserted into
            // ABN_BLOCKINGS, and one affected row means the lock was taken; any other count
            // fetches the current lock into existingBlock, while an exception returns false with
            // existingBlock left null.
            existingBlock = null;
            CourierEngine eng = CourierEngine.Instance;
            if (!eng.dbAdapter.isMultiUser)
                return true;
            RennefenLogger.infoDevMode("Пытаемся установить блокировку на действие " + actionTagName);

            try
            {
                if (DBHelper.execute("INSERT INTO ABN_BLOCKINGS (ABLK_ABN_ID, ABLK_USER_ID, ABLK_TIME, ABLK_OPERATION) VALUES(@param1, @param2, getdate(), @param3)",
                    Id, eng.User.Id, actionTagName) == 1)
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
        /// Reads the first blocking row for this abonent, of any operation, and adds the holder's
        /// login and name; gives null in single-user mode or when no row exists.
        /// </summary>
        public CourierAbnScopeBlocking queryLockState()
        {
            CourierEngine eng = CourierEngine.Instance;
            if (!eng.dbAdapter.isMultiUser)
                return null;

            List<Dictionary<string, object>> dbFields = DBHelper.executeQuery("SELECT * FROM ABN_BLOCKINGS WHERE ABLK_ABN_ID=@param1", Id);
            if (dbFields.Count == 0)
                return null;
            CourierAbnScopeBlocking blocking = new CourierAbnScopeBlocking();
            Dictionary<string, object> fields = dbFields[0];
            blocking.abnId = (int)fields["ABLK_ABN_ID"];
            blocking.userId = (int)fields["ABLK_USER_ID"];
            blocking.time = (DateTime)fields["ABLK_TIME"];
            blocking.operation = (string)fields["ABLK_OPERATION"];
            CourierUser user = get<CourierUser>("USER_ID=@param1", blocking.userId);
            blocking.userLogin = user.login;
            blocking.userName = user.name;
            return blocking;
        }

        //used to lock specific operations for single users
        public bool unlockAction(string actionName, bool forceUnlock)
        {
            // forceUnlock removes the operation's lock whoever holds it; otherwise only a lock
            // held by the current user is removed. Returns true when a row went away, and always
            // true in single-user mode.
            CourierEngine eng = CourierEngine.Instance;
            if (!eng.dbAdapter.isMultiUser)
                return true;
            RennefenLogger.infoDevMode("Пытаемся снять блокировку на действие " + actionName);
            if (forceUnlock)
                return DBHelper.execute("DELETE FROM ABN_BLOCKINGS WHERE ABLK_ABN_ID=@param1 AND ABLK_OPERATION=@param2", Id, actionName) > 0;
            return DBHelper.execute("DELETE FROM ABN_BLOCKINGS WHERE ABLK_ABN_ID=@param1 AND ABLK_USER_ID=@param2 AND ABLK_OPERATION=@param3", Id, eng.User.Id, actionName) > 0;
        }

        /// <summary>
        /// Groups with an empty GRP_ABN_TYPE apply to every type.
        /// </summary>
        public List<CourierUserGroup> getAvailableUserGroups()
        {
            return getAll<CourierUserGroup>("GRP_ABN_TYPE='' OR GRP_ABN_TYPE=@param1", "GRP_ID", type);
        }

        /// <summary>
        /// Read from the Пароль extended-info element; empty when absent.
        /// </summary>
        public virtual string getPassword() {
            return getExtProperty("Пароль");
        }

        /// <summary>
        /// Read from the NBOParams settings, with a built-in default when unset.
        /// </summary>
        public virtual string getTelegramBot() {
            return CourierEngine.Instance.getSetting("NBOParams", "TelegramBot", "RennefenKOFNSbot");
        }
        /// <summary>
        /// Fills the sysinfo.htm template, read as Windows-1251, with the card id, code,
        /// identifier, name and type of the engine's local organization, whichever abonent it is
        /// called on, and turns the TEMPLATE comment markers into template tags.
        /// </summary>
        public virtual string generateContactInfo() {
            CourierAbonent abn = CourierEngine.Instance.LocalOrganization;
            StreamReader reader = new StreamReader(Application.StartupPath + "/html/sysinfo.htm", Encoding.GetEncoding(1251));
            StringBuilder sb = new StringBuilder(reader.ReadToEnd());
            sb.Replace("<!-- ACCOUNTINFO -->", "<p class=\"header\">Данные клиента</p><p><b>ИНН:</b> " + abn.CardId +
                   "<br/><b>Код абонента:</b> " + abn.code +
                   "<br/><b>Идентификатор:</b> " + abn.subjectIdentifier +
                   "<br/><b>Наименование:</b> " + abn.Name +
                   "<br/><b>Тип УЗ:</b> " + abn.type +
                   "</p>");
            sb.Replace("<!-- TEMPLATE -->", "<template>");
            sb.Replace("<!-- /TEMPLATE -->", "</template>");
            String body = sb.ToString();
            reader.Close();
            return body;
        }

        //проверяет и при необходимости отправляет сертификаты, полностью отсутствующие на сервере
        public void checkAbonentCertsOnServer()
        {
            // The portal URL comes from the specialized subclass, and without one nothing happens.
            // The portal type falls back to the local type, and a missing or ERROR reply is logged
            // and ignored.
            CourierAbonent ca = CourierAbonent.createSpecialAbonent(this);
            SOEDHttpPortalClient client = new SOEDHttpPortalClient();
            client.Url = ca.getWebPortalUrl();
            if (String.IsNullOrEmpty(client.Url))
                return;
            UpdatesLoader.setProxySettings();
            string online2AbnType;
            if (!serverSideAbnTypes.TryGetValue(this.type, out online2AbnType))
                online2AbnType = this.type;
            XmlDocument docRegInfo = client.getRegInfo(this.subjectIdentifier, online2AbnType, false);
            if (docRegInfo == null || docRegInfo.DocumentElement.Name == "ERROR")
            {
                RennefenLogger.warn("Не обнаружили на сервере абонента " + this.type + " " + this.subjectIdentifier);
                return; //Что-то не то с сервером - скорее всего его нет для такого абонента - не мешаем работать!
            }
            // Only portal certificates with a nonzero ASG_SIGN_TYPE count as registered;
            // thumbprints are upper-cased on both sides before comparing.
            HashSet<string> regInfoCertThumbprints = new HashSet<string>();
            XmlNode certsListNode = null;
            XmlNodeList xnl = docRegInfo.GetElementsByTagName("CERTIFICATES");
            if (xnl != null && xnl.Count > 0)
                certsListNode = xnl[0];
            List<CourierCert> notPresentInCert = new List<CourierCert>();
            if (certsListNode != null)
            {
                foreach (XmlNode certInfo in certsListNode)
                {
                    string certThumb = XmlUtil.getAttrValue(certInfo, "ASG_SIGN_STAMP");
                    int signRights = Int32.Parse(XmlUtil.getAttrValue(certInfo, "ASG_SIGN_TYPE"));
                    if (signRights != 0)
                    {
                        regInfoCertThumbprints.Add(certThumb.ToUpper());
                    }
                }
            }
            //сертификат, который мы пытаемся добавить, НЕ зарегистрирован в системе - формируем регистрационное письмо для добавления сертификата!
            List<CourierCert> certs = this.getCertificatesForSigning();
            // Each validated local signing certificate missing from that set loses its sign rights
            // and crypt flag, and the change is saved before the user is asked anything.
            string send3CertsText = "";
            foreach (CourierCert cert in certs)
            {
                if (!regInfoCertThumbprints.Contains(cert.Thumbprint.ToUpper()))
                {
                    send3CertsText += cert.OwnerFIO + " " + cert.Thumbprint + "\r\n";
                    notPresentInCert.Add(cert);
                    cert.SignRights = 0;
                    cert.IsForEncryption = false;
                    cert.update();
                }
            }
            // When any were found, the user may send them with contact details: the HTML report,
            // with the stylesheet inlined when it can be read, is attached as diaginfo.htm next to
            // one .cer file per certificate.
            if (notPresentInCert.Count > 0)
            {
                send3CertsText = "Сертификат, который Вы хотите добавить, не зарегистрирован в системе:\r\n" + send3CertsText + "\r\n"
                                                                                                                                                  + "Флаги полномочий не будут установлены.\r\n"
                                                                                                                                                  + "Для регистрации (обновления) данных просим заполнить форму и оплатить Счет (будет направлен на указанный Вами e-mail).\r\n"
                                                                                                                                                  + "Отправить письмо с сертификатом для регистрации в системе?";
                if (CourierGUI.Instance.showWarningDlgYesNo(send3CertsText))
                {
                    using (ContactDataForm frm = new ContactDataForm())
                    {
                        frm.label3.Text = "";
                        // Phone and email are made mandatory on this form.
                        frm.PhoneEdit.Required = frm.EmailEdit.Required = true;

                        if (frm.ShowDialog() == DialogResult.OK)
                        {
                            string pageBody = generateContactInfo();
                            string orgInfo = (frm.FIOEdit.Text + " " + frm.PhoneEdit.Text + " " + frm.EmailEdit.Text).Trim();
                            // Contact text passes through HTMLHelper.filterHTML before it is
                            // placed into the page.
                            pageBody = pageBody.Replace("<!-- CONTACTINFO -->", "<p><b>Контакты:</b> " + HTMLHelper.filterHTML(orgInfo) + "</p>");
                            try
                            {
                                string style = File.ReadAllText(Application.StartupPath + "/html/style2.css");
                                pageBody = pageBody.Replace("/* STYLE */", style);
                            }
                            catch
                            {
                            }
                            List<MemoryFile> attach = new List<MemoryFile>();
                            foreach (CourierCert cc in notPresentInCert)
                            {
                                attach.Add(new MemoryFile(cc.Thumbprint + ".cer", cc.CertFile));
                            }
                            attach.Add(new MemoryFile(Path.GetFileName("diaginfo.htm"), Encoding.GetEncoding(1251).GetBytes(pageBody)));
                            SupportDiagMailUtil.sendReport("Новые сертификаты клиента. ИНН: " + CardId, attach);
                        }
                    }
                }
            }            
            //добавлять сертификаты, появившиеся на сервере и не загруженные в Курьер в таком порядке не стоит, т.к. мы сюда можем попасть не выяснив 
            //точно, что у абонента изменились данные типа КПП, ОГРН - обновление по одним только сертификатам не является признаком такого изменения,
            //но будет вызывать обновление всего контрагента и перерасход трафика на запросы сертификатов.
        }
    }
}
