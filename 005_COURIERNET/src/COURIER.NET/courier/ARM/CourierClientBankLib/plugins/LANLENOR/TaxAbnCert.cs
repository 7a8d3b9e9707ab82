using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MelveLin.util;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.GUI;


namespace CourierPluginMaintaince.LANLENOR
{
    /// <summary>
    /// Класс описывает парe: сертификат - ключ.
    /// </summary>
    public class TaxAbnCert
    {
        /// <summary>
        /// Набор сертификатов для формирования расшифрованного варианта сертификата
        /// </summary>
        /// <param name="certContent"></param>
        /// <param name="cryptFlag"></param>
        /// <param name="signFlags"></param>
        /// <param name="keyStamp"></param>
        public TaxAbnCert(string certContent, bool cryptFlag, int signFlags, string keyStamp)
        {
            // The text is converted as ASCII, so characters outside ASCII become '?'. The
            // certificate content must therefore be a text encoding of the certificate.
            Blob = Encoding.ASCII.GetBytes(certContent);
            ThumbInCard = keyStamp;
            this.cryptFlag = cryptFlag;
            this.signFlags = signFlags;
            // Parsing runs last and fills every derived property. A blob that X509Certificate2
            // cannot read throws here, so the object is never created.
            parseCertFromBlob(Blob);
        }
        /// <summary>
        /// Набор данных для формирования расшифрованного варианта сертификата
        /// </summary>
        /// <param name="certByte"></param>
        /// <param name="cryptFlag"></param>
        /// <param name="signFlags"></param>
        /// <param name="keyStamp"></param>
        public TaxAbnCert(byte[] certByte, bool cryptFlag, int signFlags, string keyStamp)
        {
            Blob = certByte;
            ThumbInCard = keyStamp;
            this.cryptFlag = cryptFlag;
            this.signFlags = signFlags;
            // The array is kept by reference, and parsing fills every derived property. A blob
            // that cannot be read throws here.
            parseCertFromBlob(Blob);
        }
        /// <summary>
        /// Данные сертификата
        /// </summary>
        public bool cryptFlag { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public int signFlags { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public byte[] Blob { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public X509Certificate2 Certificate { get; set; }
        /// <summary>
        /// Данные сертификата
        /// </summary>
        public Dictionary<string, string> SubjectData { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public String Thumb { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public string FIO { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public DateTime NotBefore { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public DateTime NotAfter { get; set; }

        /// <summary>
        /// Данные сертификата
        /// </summary>
        public string ThumbInCard { get; set; }
        protected SqlConnection conn = null;
        protected SqlTransaction transaction = null;
        /// <summary>
        /// Вспомогательный метод получения данных из словаря сертификата
        /// </summary>
        /// <param name="key">Ключ для выборки</param>
        /// <returns></returns>
        protected string getSubjData(String key)
        {
            string value = "";
            try
            {
                // A missing key, or a null SubjectData, throws. The exception is swallowed and the
                // result falls back to "".
                value = SubjectData[key];
            }
            catch (Exception)
            {
            }
            // A stored null value also becomes "", so callers never receive null.
            if (value == null) value = "";
            return value;
        }
        /// <summary>
        /// Парсинг сертификата
        /// </summary>
        /// <param name="blob">Бинарное содержимое сертификата</param>
        /// <returns>Раскодированное содержимое сертификата</returns>
        public X509Certificate2 parseCertFromBlob(byte[] blob)
        {
            Certificate = new X509Certificate2(blob);
            SubjectData = ASN1Parser.parse(Certificate.Subject);
            FIO = ASN1Parser.getName(SubjectData);
            Email = ASN1Parser.getEmail(SubjectData);
            Position = ASN1Parser.getTitle(SubjectData);
            Company = ASN1Parser.getCompany(SubjectData);
            NotBefore = Certificate.NotBefore;
            NotAfter = Certificate.NotAfter;
            // This is the SHA-1 hash of the certificate as an uppercase hex string. It is not
            // compared with ThumbInCard here.
            Thumb = Certificate.GetCertHashString();
            return Certificate;
        }
    }
}
