using System;
using MelveLin.util;
using MelveLin.engine;
using System.Data.Common;
using System.Data.SqlClient;
using Courier.NET.engine;
using System.Security.Cryptography.X509Certificates;

namespace Courier.NET.DB
{
    /// <summary>
    /// Сущность "Электронная подпись"
    /// </summary>
    public class CourierSignature : ACourierDBRecord
    {
        public const string TABLE_NAME = "DOC_SIGNATURES";
        /// <summary>
        /// Конструктор
        /// </summary>
        public CourierSignature(DbConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Конструктор без подключения
        /// </summary>
        public CourierSignature() { /*nop*/ }

        /// <summary>
        /// Ссылка на документ
        /// </summary>
        public int DocId { get; set; }

        /// <summary>
        /// Ссылка на связанный документ (например, сопровод или Уведомление о доставке)
        /// </summary>
        public int? RelatedDocId { get; set; }

        /// <summary>
        /// Ссылка на приложение
        /// </summary>
        public int? AttId { get; set; }

        /// <summary>
        /// Отпечаток сертификата, которым подписывали документ
        /// </summary>
        public string CertThumbprint { get; set; }

        /// <summary>
        /// ФИО владельца сертификата
        /// </summary>
        public string FIO { get; set; }

        /// <summary>
        /// Прочие флаги (изменяются плагинами шлюза перед записью в БД, например)
        /// </summary>
        public int Flags { get; set; }

        /// <summary>
        /// Файл с откреплённой подписью
        /// </summary>
        public byte[] File { get; set; }


        /// <summary>
        /// These names are both columns and insert/update parameter names. The insert, update and
        /// read lists must stay in step.
        /// </summary>
        public const string PK = "DS_ID";
        public const string DS_DOC_ID = "DS_DOC_ID";
        public const string DS_REL_DOC_ID = "DS_REL_DOC_ID";
        public const string DS_ATT_ID = "DS_ATT_ID";
        public const string DS_CERT_THUMB = "DS_CERT_THUMB";
        public const string DS_FIO = "DS_FIO";
        public const string DS_FLAGS = "DS_FLAGS";
        public const string DS_FILE = "DS_FILE";

        /// <summary>
        /// ID записи
        /// </summary>
        public override string getPKName() { return PK; }
        /// <summary>
        /// Таблица БД
        /// </summary>
        public override string getTableName() { return TABLE_NAME; }

        /// <summary>
        /// Заполнение элемента по данным ResultSet
        /// </summary>
        /// <param name="reader">ResultSet</param>
        public override void read(DbDataReader reader)
        {
            // The key, document id, flags and file are cast directly, so NULL in those columns
            // throws InvalidCastException. The thumbprint and name become empty strings on NULL.
            id = (int)reader[PK];
            DocId = (int)reader[DS_DOC_ID];
            RelatedDocId = getNullableIntValue(reader, DS_REL_DOC_ID);
            AttId = getNullableIntValue(reader, DS_ATT_ID);
            CertThumbprint = reader[DS_CERT_THUMB].ToString();
            FIO = reader[DS_FIO].ToString();
            Flags = (int)reader[DS_FLAGS];
            File = (byte[])reader[DS_FILE];
        }

        /// <summary>
        /// Получает инструкцию INSERT с маркерами SQL вместо значений полей
        /// </summary>
        /// <returns>инструкция как строка</returns>
        public override string getInsertQuery()
        {
            // The same column order is used in insert and update.
            return generateInsertStatement(DS_DOC_ID + "," + DS_REL_DOC_ID + "," + DS_ATT_ID + "," +
                DS_CERT_THUMB + "," + DS_FIO + "," + DS_FLAGS + "," + DS_FILE);
        }

        /// <summary>
        /// Получает инструкцию UPDATE с маркерами SQL вместо значений полей
        /// </summary>
        /// <returns>инструкция как строка</returns>
        public override string getUpdateQuery()
        {
            return generateUpdateStatement(DS_DOC_ID + "," + DS_REL_DOC_ID + "," + DS_ATT_ID + "," +
                DS_CERT_THUMB + "," + DS_FIO + "," + DS_FLAGS + "," + DS_FILE);
        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, DS_DOC_ID, DocId);
            DBHelper.addWithValue(cmd, DS_REL_DOC_ID, RelatedDocId);
            DBHelper.addWithValue(cmd, DS_ATT_ID, AttId);
            DBHelper.addWithValue(cmd, DS_CERT_THUMB, CertThumbprint);
            DBHelper.addWithValue(cmd, DS_FIO, FIO);
            DBHelper.addWithValue(cmd, DS_FLAGS, Flags);
            DBHelper.addWithValue(cmd, DS_FILE, File);
        }

        /// <summary>
        /// Проверка подписи по месту (при приеме документа на клиенте
        /// плагином DefaultSignDocPlugin).
        /// </summary>
        /// <returns>Сертификат прилагается</returns>
        public X509Certificate2 check()
        {
            // Also checks that the certificate is valid.
            return check(true);
        }

        public X509Certificate2 check(bool checkCertValidity)
        {
            // The signed document must exist, and its sign plugin must be a DefaultSignDocPlugin.
            // The "as" cast yields null for any other plugin type.
            CourierDocument doc = get<CourierDocument>("DOC_ID=@param1", this.DocId);
            DefaultSignDocPlugin signPlugin = CourierEngine.Instance.PluginsManager.getSignDocPlugin(doc)
                as DefaultSignDocPlugin;
            return signPlugin.checkSignatureAndVerboseCert(this, checkCertValidity);
        }

        /// <summary>
        /// Инициализирует класс с данными - для вставки связи в БД
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="relDocId"></param>
        /// <param name="attId"></param>
        /// <param name="cert"></param>
        /// <param name="file"></param>
        public void init(int docId, int? relDocId, int? attId, CourierCert cert, byte[] file)
        {
            DocId = docId;
            RelatedDocId = relDocId;
            AttId = attId;
            // The name, thumbprint and flags come from the certificate. Flags start as its signing
            // rights.
            FIO = cert.OwnerFIO;
            CertThumbprint = cert.Thumbprint;
            Flags = cert.SignRights;
            File = file;
        }

        public void init(int docId, int? relDocId, int? attId, X509Certificate2 cert, int flags, byte[] file)
        {
            DocId = docId;
            RelatedDocId = relDocId;
            AttId = attId;
            // The owner name is parsed from the certificate subject. Flags are given by the caller
            // rather than taken from the certificate.
            var userInfo = MelveLin.util.ASN1Parser.parse(cert.Subject);
            FIO = MelveLin.util.ASN1Parser.getName(userInfo);
            CertThumbprint = cert.Thumbprint;
            Flags = flags;
            File = file;
        }
    }
}
