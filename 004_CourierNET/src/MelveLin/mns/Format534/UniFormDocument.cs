/*
 * Holds one document of a transport container with its signatures, and moves its bytes between the
 * stages plain, gzip-compressed and CMS-encrypted. compress and encrypt go forward, decrypt and
 * decompress go back. The Compressed and Crypted flags tell which byte array holds the current
 * transport form, and TransportContent reads and writes through the same flags. Content types map
 * to and from file extensions through one table, and Exception534 carries the error code that
 * reading a container reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using MelveLin.util;

namespace MelveLin.mns.Format534
{
    /// <summary>участник документооборота в транспортном контейнере (отправитель, получатель, спецоператор)</summary>
    public class UniFormatAbonent
    {
        public string subjectIdentifier = "";
        public string role = "";

        public UniFormatAbonent() { }

        public UniFormatAbonent(string subjectIdentifier, string role)
        {
            this.subjectIdentifier = subjectIdentifier;
            this.role = role;
        }
    }

    /// <summary>ЭП под документом контейнера: имя файла подписи, подпись CMS, роль подписанта</summary>
    public class DigitalSignInfo
    {
        public string FileName { get; set; }
        public byte[] SignData { get; set; }
        public string Role { get; set; }

        public DigitalSignInfo(string fileName, byte[] signData, string role)
        {
            FileName = fileName;
            SignData = signData;
            Role = role;
        }
    }

    /// <summary>ошибка обработки контейнера с кодом ошибки для извещения</summary>
    public class Exception534 : Exception
    {
        /// <summary>
        /// Error code reported alongside the message.
        /// </summary>
        public string Code { get; private set; }

        public Exception534(string message, string code) : this(message, code, null) { }

        public Exception534(string message, string code, Exception inner) : base(message, inner)
        {
            Code = code;
        }
    }

    /// <summary>
    /// документ транспортного контейнера: содержимое (DocContent), сжатое (DocZippedContent, gzip),
    /// зашифрованное (CMS EnvelopedCms), и ЭП под исходным содержимым
    /// </summary>
    public class UniFormDocument
    {
        public string DocFileName { get; set; }
        public string OriginalDocFileName { get; set; }
        public string DocType { get; set; }
        public string DocGUID { get; set; }
        public string DocContentType { get; set; }
        public byte[] DocContent { get; set; }
        public byte[] DocZippedContent { get; set; }
        public byte[] DocCryptedContent { get; set; }
        public bool Compressed { get; set; }
        public bool Crypted { get; set; }
        public List<DigitalSignInfo> SignList { get; private set; }
        /// <summary>флаги полномочий проверенных ЭП под документом</summary>
        public int SignRightFlags { get; set; }

        /// <summary>
        /// Lookups ignore case; several extensions share one type, so the reverse mapping is not
        /// one to one.
        /// </summary>
        static readonly Dictionary<string, string> contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "xml", "xml" }, { "pdf", "pdf" }, { "txt", "text" }, { "htm", "html" }, { "html", "html" }, { "doc", "doc" }, { "docx", "docx" },
            { "xls", "xls" }, { "xlsx", "xlsx" }, { "rtf", "rtf" }, { "jpg", "jpeg" }, { "jpeg", "jpeg" }, { "png", "png" }, { "tif", "tiff" },
            { "tiff", "tiff" }, { "zip", "zip" }
        };

        public UniFormDocument()
        {
            DocFileName = "";
            OriginalDocFileName = "";
            DocType = "";
            DocGUID = "";
            DocContentType = "xml";
            SignList = new List<DigitalSignInfo>();
        }

        public void setDocContentTypeByFilename(string filename)
        {
            // A null name counts as empty. "Report.TIF" gives "TIF", which is found as "tiff"; a
            // name without a known extension gives "bin".
            string ext = Path.GetExtension(filename ?? "").TrimStart('.');
            string type;
            DocContentType = contentTypes.TryGetValue(ext, out type) ? type : "bin";
        }

        public string guessFileExtByContentType()
        {
            // Returns the first key met whose value matches, so for html, jpeg and tiff either of
            // the two extensions may come back; "text" gives "txt", and "bin" or any unknown type
            // gives "bin".
            foreach (KeyValuePair<string, string> kv in contentTypes)
                if (kv.Value.Equals(DocContentType, StringComparison.OrdinalIgnoreCase))
                    return kv.Key;
            return "bin";
        }

        public string guessOriginalFileName()
        {
            // Without a stored original name, GUID "g1" with type "pdf" gives "g1.pdf".
            return string.IsNullOrEmpty(OriginalDocFileName) ? DocGUID + "." + guessFileExtByContentType() : OriginalDocFileName;
        }

        public void appendSignature(byte[] sign, string role)
        {
            // With DocFileName "report.xml" and one signature already listed, the new file is
            // "report_2.sig"; with no file name the GUID is the base.
            string baseName = string.IsNullOrEmpty(DocFileName) ? DocGUID : Path.GetFileNameWithoutExtension(DocFileName);
            SignList.Add(new DigitalSignInfo(baseName + "_" + (SignList.Count + 1) + ".sig", sign, role));
        }

        public void compress()
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen keeps ms usable after the gzip stream is disposed, and disposing writes
            // the gzip trailer, so ToArray must come after the using block. DocContent is kept, so
            // it can still be signed afterwards.
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true))
                gz.Write(DocContent, 0, DocContent.Length);
            DocZippedContent = ms.ToArray();
            Compressed = true;
        }

        /// <summary>
        /// Expands the zipped bytes back into DocContent and drops the compressed copy.
        /// </summary>
        public void decompress()
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(new MemoryStream(DocZippedContent), CompressionMode.Decompress))
                gz.CopyTo(ms);
            DocContent = ms.ToArray();
            DocZippedContent = null;
            Compressed = false;
        }

        public void encrypt(X509Certificate2Collection rcptCerts)
        {
            // Encrypts the compressed bytes when compress ran first, so the usual order is
            // compress, then encrypt.
            DocCryptedContent = CryptUtils.encrypt(Compressed ? DocZippedContent : DocContent, rcptCerts);
            Crypted = true;
        }

        public void decrypt(X509Certificate2Collection certs)
        {
            EnvelopedCms cms;
            byte[] plain = CryptUtils.decrypt(DocCryptedContent, certs, out cms);
            // Compressed must already match the container description; the decrypted bytes then
            // land in the zipped slot and still need decompress.
            if (Compressed)
                DocZippedContent = plain;
            else
                DocContent = plain;
            DocCryptedContent = null;
            Crypted = false;
        }

        /// <summary>содержимое в том виде, в котором оно лежит в контейнере</summary>
        public byte[] TransportContent
        {
            // Encryption wins over compression: a compressed and encrypted document yields
            // DocCryptedContent.
            get { return Crypted ? DocCryptedContent : Compressed ? DocZippedContent : DocContent; }
            set
            {
                // The flags must be set before this setter, since they decide which array receives
                // the bytes.
                if (Crypted) DocCryptedContent = value;
                else if (Compressed) DocZippedContent = value;
                else DocContent = value;
            }
        }
    }
}
