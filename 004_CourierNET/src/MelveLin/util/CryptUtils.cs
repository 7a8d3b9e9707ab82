/*
 * Finds certificates in the X509 stores and under Mono attaches their private keys from the Mono
 * key-pair files. It uses them to sign and verify CMS messages and to encrypt and decrypt
 * enveloped CMS. getCertFromStore is the single lookup that the binding, search and decryption
 * helpers build on; when a store certificate has no key, attachKeyPair matches a key file by RSA
 * modulus. Signing and encryption first pass checkCertForUse. Decryption selection shares the
 * static LastChosenCertForDecrypt, IsDecryptCertManualChoiceNeeded and ignoreMyStoreOnDecrypt
 * properties, which callers set before calling chooseCertForDecryption and decrypt.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace MelveLin.util
{
    /// <summary>
    /// Подпись, проверка подписи, шифрование и расшифровка (CMS: SignedCms, EnvelopedCms) сертификатами из хранилищ X509.
    /// Алгоритмы - те, что у ключа сертификата (ГОСТ-провайдера нет, тестовые сертификаты - RSA).
    /// Ключевой носитель под Mono - хранилище ключевых пар Mono (~/.config/.mono/keypairs), куда ключи кладёт
    /// "certmgr -add -c -p пароль My файл.p12": сертификат из хранилища получает закрытый ключ с тем же модулем.
    /// </summary>
    public static class CryptUtils
    {
        public static bool FixContainerPinPrompt { get; set; }
        /// <summary>расшифровывать только переданными сертификатами, без поиска в хранилище "Личные"</summary>
        public static bool ignoreMyStoreOnDecrypt { get; set; }
        /// <summary>при нескольких сертификатах расшифровки спрашивать пользователя</summary>
        public static bool IsDecryptCertManualChoiceNeeded { get; set; }
        /// <summary>отпечаток сертификата, выбранного для расшифровки в текущем сеансе обработки</summary>
        public static string LastChosenCertForDecrypt { get; set; } = "";

        /// <summary>
        /// Null or empty input returns null instead of reaching the constructor, which would throw
        /// on it.
        /// </summary>
        public static X509Certificate2 getCertFromBytes(byte[] certFile)
        {
            if (certFile == null || certFile.Length == 0)
                return null;
            return new X509Certificate2(certFile);
        }

        /// <summary>
        /// SimpleName of the subject, not the issuer, because the second argument is false.
        /// </summary>
        public static string getCommonName(X509Certificate2 cert)
        {
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }

        /// <summary>
        /// Uppercase hex, two characters per byte of the 16-byte hash, so 32 characters; a byte
        /// 0x0A becomes "0A".
        /// </summary>
        public static string calcMD5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("X2")));
        }

        #region Хранилища

        /// <summary>сертификат по отпечатку из хранилища (с закрытым ключом, если он есть), null - если нет</summary>
        public static X509Certificate2 getCertFromStore(string thumbprint, StoreName storeName, StoreLocation location)
        {
            // Returns null without opening a store when no thumbprint is given.
            if (string.IsNullOrEmpty(thumbprint))
                return null;
            X509Store store = new X509Store(storeName, location);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // Spaces are removed so that a thumbprint copied with grouping spaces still
                // matches; validOnly is false, so expired certificates are found too.
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint.Replace(" ", ""), false);
                if (found.Count == 0)
                    return null;
                // Only the first match is used; it is returned as is if the store already links it
                // to a key, otherwise a key-pair file is looked up.
                return found[0].HasPrivateKey ? found[0] : attachKeyPair(found[0]);
            }
            finally
            {
                // The store is closed in finally, so it is also closed on the early returns and on
                // exceptions.
                store.Close();
            }
        }

        /// <summary>
        /// Mono не связывает сертификаты хранилища с их ключами: ищем ключевую пару с тем же модулем
        /// </summary>
        static X509Certificate2 attachKeyPair(X509Certificate2 cert)
        {
            // On Mono, ApplicationData resolves under ~/.config, which gives the keypairs
            // directory named in the class summary.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
            // Non-RSA certificates have no RSA public key and come back unchanged.
            RSA pub = cert.GetRSAPublicKey();
            if (pub == null || !Directory.Exists(dir))
                return cert;
            // The modulus is compared as base64 because that is how the Modulus element of an
            // RSAKeyValue XML file stores it.
            string modulus = Convert.ToBase64String(pub.ExportParameters(false).Modulus);
            // Files are tried in turn, and the first whose key attaches successfully wins.
            foreach (string file in Directory.GetFiles(dir, "*.xml"))
            {
                try
                {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(file);
                    XmlNode keyValue = xml.SelectSingleNode("//RSAKeyValue");
                    if (keyValue == null || keyValue["Modulus"] == null || keyValue["Modulus"].InnerText != modulus)
                        continue;
                    RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                    // FromXmlString also loads the private parameters that the file holds, which
                    // ExportParameters(true) then returns.
                    key.FromXmlString(keyValue.OuterXml);
                    // The key goes through MinimalRSAParameters so that its private integers are
                    // exported without leading zero bytes.
                    X509Certificate2 withKey = cert.CopyWithPrivateKey(new MinimalRSAParameters(key.ExportParameters(true)));
                    if (withKey.HasPrivateKey)
                        return withKey;
                    // A matching modulus whose key does not attach is only logged, and the search
                    // moves on to the next file.
                    RennefenLogger.warn("Ключ сертификата " + cert.Thumbprint + " не удалось присоединить к сертификату");
                }
                catch (Exception ex)
                {
                    // An unreadable or malformed file is logged and skipped rather than ending the
                    // search.
                    RennefenLogger.warn("Ошибка чтения ключевой пары " + Path.GetFileName(file), ex);
                }
            }
            // With no match the certificate comes back without a key; callers decide what that
            // means by checking HasPrivateKey.
            return cert;
        }

        /// <summary>
        /// ключ для CopyWithPrivateKey: Mono передает его BoringSSL в PKCS#8, а тот не принимает целое с ведущим нулевым байтом,
        /// какие дает ExportParameters (D, DP, DQ, InverseQ дополнены до полной длины)
        /// </summary>
        class MinimalRSAParameters : RSA
        {
            /// <summary>
            /// Holds the parameters exactly as exported; trimming happens only on the way out.
            /// </summary>
            readonly RSAParameters p;

            public MinimalRSAParameters(RSAParameters p)
            {
                this.p = p;
                // The key size comes from the modulus length: a 256-byte modulus gives 2048 bits.
                KeySizeValue = p.Modulus.Length * 8;
            }

            /// <summary>
            /// Strips leading zero bytes but always keeps at least one byte: {0,0,5} becomes {5},
            /// and {0} stays {0}.
            /// </summary>
            static byte[] trim(byte[] b)
            {
                int i = 0;
                while (i < b.Length - 1 && b[i] == 0) i++;
                return b.Skip(i).ToArray();
            }

            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                // Modulus and Exponent are passed through untrimmed; only the private parts are
                // shortened.
                RSAParameters r = new RSAParameters { Modulus = p.Modulus, Exponent = p.Exponent };
                if (includePrivateParameters)
                {
                    r.D = trim(p.D); r.P = trim(p.P); r.Q = trim(p.Q);
                    r.DP = trim(p.DP); r.DQ = trim(p.DQ); r.InverseQ = trim(p.InverseQ);
                }
                return r;
            }

            public override void ImportParameters(RSAParameters parameters)
            {
                // The wrapper only exports the key it was built with; importing another key is
                // rejected.
                throw new NotSupportedException();
            }
        }

        public static void addCertToX509Store(X509Certificate2 cert, StoreName storeName, StoreLocation location)
        {
            X509Store store = new X509Store(storeName, location);
            // ReadWrite is required for Add; the store is closed in finally even if Add throws.
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(cert);
            }
            finally
            {
                store.Close();
            }
        }

        public static void addCertToX509StoreMY(X509Certificate2 cert)
        {
            addCertToX509Store(cert, StoreName.My, StoreLocation.CurrentUser);
        }

        /// <summary>
        /// привязка сертификата к ключевому носителю: сертификат ставится в "Личные", true - если найден его закрытый ключ
        /// </summary>
        public static bool bindCertToKeyMedia(X509Certificate2 cert, bool showErrors)
        {
            // The certificate is added only if it is absent, and is then read back so that
            // getCertFromStore can attach a key file.
            if (getCertFromStore(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser) == null)
                addCertToX509StoreMY(cert);
            X509Certificate2 bound = getCertFromStore(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
            // The result is true only when the store copy has a private key; showErrors changes
            // only the logging, never the result.
            if (bound != null && bound.HasPrivateKey)
                return true;
            if (showErrors)
                RennefenLogger.warn("Не найден закрытый ключ сертификата " + getCommonName(cert) + " " + cert.Thumbprint);
            return false;
        }

        public static X509Certificate2Collection findCertsByThumbInMY(string[] thumbprints, bool validOnly)
        {
            X509Certificate2Collection ret = new X509Certificate2Collection();
            // Thumbprints missing from the store are skipped silently, and the found certificates
            // keep the input order.
            foreach (string thumb in thumbprints)
            {
                X509Certificate2 cert = getCertFromStore(thumb, StoreName.My, StoreLocation.CurrentUser);
                if (cert != null && (!validOnly || isCertValidNow(cert)))
                    ret.Add(cert);
            }
            return ret;
        }

        /// <summary>
        /// выбор сертификата расшифровки: единственный, выбранный ранее в этом сеансе, либо все (расшифровка найдёт подходящий);
        /// если требуется ручной выбор - стандартный диалог выбора сертификата
        /// </summary>
        public static X509Certificate2Collection chooseCertForDecryption(X509Certificate2Collection certs, string message)
        {
            // With zero or one certificate there is nothing to choose, so the collection is
            // returned as is.
            if (certs.Count <= 1)
                return certs;
            // A certificate chosen earlier in the session wins, even when manual choice is on;
            // thumbprints are compared ignoring case.
            foreach (X509Certificate2 c in certs)
                if (c.Thumbprint.Equals(LastChosenCertForDecrypt, StringComparison.OrdinalIgnoreCase))
                    return new X509Certificate2Collection(c);
            // Without manual choice all certificates are returned, and decrypt then picks the one
            // the message is addressed to.
            if (!IsDecryptCertManualChoiceNeeded)
                return certs;
            return X509Certificate2UI.SelectFromCollection(certs, "Выбор сертификата для расшифровки", message, X509SelectionFlag.SingleSelection);
        }

        public static void showCertInfo(string thumbprint, byte[] certFile)
        {
            // The store copy is preferred because it may carry the private key; the bytes are the
            // fallback.
            X509Certificate2 cert = getCertFromStore(thumbprint, StoreName.My, StoreLocation.CurrentUser) ?? getCertFromBytes(certFile);
            MessageBox.Show(cert.ToString(true) + "\r\nЗакрытый ключ: " + (cert.HasPrivateKey ? "есть" : "нет"), "Сертификат " + getCommonName(cert));
        }

        #endregion

        #region Проверки сертификата

        public static bool isCertValidNow(X509Certificate2 cert)
        {
            // Both ends are inclusive, and both sides are compared in local time.
            return cert.NotBefore <= DateTime.Now && DateTime.Now <= cert.NotAfter;
        }

        /// <summary>
        /// сертификат пригоден для операции: срок действия и назначение ключа (если расширение KeyUsage есть)
        /// </summary>
        static void checkCertForUse(X509Certificate2 cert, X509KeyUsageFlags usage, string operation)
        {
            // An expired or not-yet-valid certificate is rejected before the key usage is looked
            // at.
            if (!isCertValidNow(cert))
                throw new CryptographicException("Сертификат " + getCommonName(cert) + " (" + cert.Thumbprint + ") недействителен: срок действия с " +
                    cert.NotBefore.ToShortDateString() + " по " + cert.NotAfter.ToShortDateString());
            X509KeyUsageExtension ku = cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
            // Without a KeyUsage extension any use is allowed; with one, at least one of the
            // requested flags must be set, for example DigitalSignature or NonRepudiation for
            // signing.
            if (ku != null && (ku.KeyUsages & usage) == 0)
                throw new CryptographicException("Сертификат " + getCommonName(cert) + " (" + cert.Thumbprint + ") не предназначен для " + operation);
        }

        #endregion

        #region Подпись

        /// <summary>подпись CMS (detached - отделённая); signedCms - сформированное сообщение</summary>
        public static byte[] sign(byte[] data, X509Certificate2 cert, out SignedCms signedCms, bool detached)
        {
            // Checks run in this order: no certificate, no private key, then validity and usage.
            // Each throws before any CMS is built.
            if (cert == null)
                throw new CryptographicException("Не задан сертификат подписи");
            if (!cert.HasPrivateKey)
                throw new CryptographicException("Сертификат " + getCommonName(cert) + " (" + cert.Thumbprint + ") не связан с закрытым ключом");
            checkCertForUse(cert, X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, "подписи");
            // When detached is true, the data is hashed but left out of the encoded message.
            signedCms = new SignedCms(new ContentInfo(data), detached);
            CmsSigner signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert);
            // Only the signer's own certificate is embedded, not its chain.
            signer.IncludeOption = X509IncludeOption.EndCertOnly;
            // The signing time is added as a signed attribute, so it is covered by the signature.
            signer.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Now));
            signedCms.ComputeSignature(signer);
            // The DER encoding is returned, while signedCms lets the caller inspect the message
            // that was built.
            return signedCms.Encode();
        }

        /// <summary>отделённая подпись файла</summary>
        public static byte[] signFile(string filename, X509Certificate2 cert)
        {
            SignedCms signedCms;
            // The whole file is read into memory and signed detached.
            return sign(File.ReadAllBytes(filename), cert, out signedCms, true);
        }

        public static byte[] signFile(Stream stream, X509Certificate2 cert)
        {
            SignedCms signedCms;
            // The stream is read from its current position to the end.
            return sign(readAll(stream), cert, out signedCms, true);
        }

        /// <summary>
        /// проверка подписи (отделённой или присоединённой) под content; при ошибке - CryptographicException.
        /// Для присоединённой подписи подписанное содержимое должно совпадать с content.
        /// </summary>
        public static void checkSignature(byte[] content, byte[] signature, out SignedCms signedCms)
        {
            signedCms = new SignedCms();
            // The signature is first decoded without content, to find out whether the content is
            // embedded.
            signedCms.Decode(signature);
            // Mono не выставляет Detached при разборе: отделённую подпись узнаём по отсутствию содержимого
            if (signedCms.Detached || signedCms.ContentInfo.Content.Length == 0)
            {
                // Decoding is redone with the supplied content, and signedCms is replaced by the
                // object that checkDetachedSignature builds.
                checkDetachedSignature(content, signature, out signedCms);
                return;
            }
            // true means only the signature values are checked; certificate chain and validity are
            // not.
            signedCms.CheckSignature(true);
            // A null content skips the comparison, so an attached signature is then checked on its
            // own.
            if (content != null && !content.SequenceEqual(signedCms.ContentInfo.Content))
                throw new CryptographicException("Подписанное содержимое не совпадает с документом");
        }

        public static void checkDetachedSignature(byte[] content, byte[] signature, out SignedCms signedCms)
        {
            // For a detached signature the content must be set on the SignedCms before Decode, or
            // there is nothing to check against.
            signedCms = new SignedCms(new ContentInfo(content), true);
            signedCms.Decode(signature);
            signedCms.CheckSignature(true);
        }

        public static void checkDetachedSignStream(Stream content, byte[] signature)
        {
            SignedCms signedCms;
            checkDetachedSignature(readAll(content), signature, out signedCms);
        }

        internal static byte[] readAll(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            // Copies from the stream's current position to its end.
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        #endregion

        #region Шифрование

        /// <summary>шифрование CMS (EnvelopedCms) для сертификатов получателей</summary>
        public static byte[] encrypt(byte[] data, X509Certificate2Collection rcptCerts)
        {
            // A null or empty recipient list is rejected before any certificate is checked.
            if (rcptCerts == null || rcptCerts.Count == 0)
                throw new CryptographicException("Не заданы сертификаты получателей для шифрования");
            // Every recipient must pass, and the first one that fails aborts the whole encryption.
            foreach (X509Certificate2 cert in rcptCerts)
                checkCertForUse(cert, X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyAgreement, "шифрования");
            EnvelopedCms cms = new EnvelopedCms(new ContentInfo(data));
            // Recipients are identified by issuer and serial number, which is the form isRecipient
            // looks for when decrypting.
            cms.Encrypt(new CmsRecipientCollection(SubjectIdentifierType.IssuerAndSerialNumber, rcptCerts));
            return cms.Encode();
        }

        /// <summary>
        /// расшифровка одним из сертификатов certs (с закрытым ключом); если ни один не подошёл и хранилище не исключено -
        /// поиск ключа в хранилище "Личные"
        /// </summary>
        public static byte[] decrypt(byte[] data, X509Certificate2Collection certs, out EnvelopedCms cms)
        {
            cms = new EnvelopedCms();
            cms.Decode(data);
            // The first certificate that has a key and matches a recipient is used; if its Decrypt
            // throws, the exception propagates and no other certificate is tried.
            foreach (X509Certificate2 cert in certs)
            {
                if (!cert.HasPrivateKey || !isRecipient(cms, cert))
                    continue;
                cms.Decrypt(new X509Certificate2Collection(cert));
                return cms.ContentInfo.Content;
            }
            // When the store is excluded, the error lists the message's recipients so the user can
            // see which certificate is needed.
            if (ignoreMyStoreOnDecrypt)
                throw new CryptographicException("Сообщение зашифровано не на сертификаты текущего пользователя:\r\n" + verboseInfoForEncryptedContainer(cms));
            // certs is passed to Decrypt as the extra store, alongside its own search of the
            // personal store.
            cms.Decrypt(certs);
            return cms.ContentInfo.Content;
        }

        static bool isRecipient(EnvelopedCms cms, X509Certificate2 cert)
        {
            foreach (RecipientInfo ri in cms.RecipientInfos)
            {
                // Only recipients given by issuer and serial number are considered. Of those, only
                // the serial number is compared, ignoring case.
                X509IssuerSerial? issuerSerial = ri.RecipientIdentifier.Value as X509IssuerSerial?;
                if (issuerSerial != null && issuerSerial.Value.SerialNumber.Equals(cert.SerialNumber, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>описание получателей зашифрованного сообщения</summary>
        public static string verboseInfoForEncryptedContainer(EnvelopedCms cms)
        {
            // The text starts with the content encryption algorithm, by friendly name and OID
            // value.
            StringBuilder sb = new StringBuilder("Алгоритм шифрования: " + cms.ContentEncryptionAlgorithm.Oid.FriendlyName + " (" +
                cms.ContentEncryptionAlgorithm.Oid.Value + ")\r\n");
            foreach (RecipientInfo ri in cms.RecipientInfos)
            {
                object id = ri.RecipientIdentifier.Value;
                // Issuer-and-serial recipients are spelled out in full; any other identifier is
                // written with Convert.ToString.
                sb.AppendLine("Получатель: " + (id is X509IssuerSerial ? "издатель " + ((X509IssuerSerial)id).IssuerName +
                    ", серийный номер " + ((X509IssuerSerial)id).SerialNumber : Convert.ToString(id)));
            }
            return sb.ToString();
        }

        #endregion
    }
}
