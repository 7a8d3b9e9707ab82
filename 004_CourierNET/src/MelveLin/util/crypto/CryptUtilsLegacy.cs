using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace MelveLin.util.crypto
{
    /// <summary>
    /// Прежний интерфейс криптографии: ключ абонента (subjKey - отпечаток сертификата в "Личные"), операции над
    /// массивами байт (pathName - каталог временных файлов прежней реализации, не нужен); выполняет их через CryptUtils (CMS).
    /// </summary>
    public class CryptUtilsLegacy
    {
        protected string subjKey;
        protected string certName;

        public CryptUtilsLegacy(string subjKey, string certName, string pathName)
        {
            this.subjKey = subjKey;
            this.certName = certName;
        }

        /// <summary>шифрование на сертификаты получателей (отпечатки; ищутся в "Личные" и "Другие пользователи")</summary>
        public byte[] cryptFile(byte[] content, params string[] rcptThumbprints)
        {
            X509Certificate2Collection certs = new X509Certificate2Collection();
            foreach (string thumb in rcptThumbprints)
            {
                X509Certificate2 cert = CryptUtils.getCertFromStore(thumb, StoreName.My, StoreLocation.CurrentUser)
                    ?? CryptUtils.getCertFromStore(thumb, StoreName.AddressBook, StoreLocation.CurrentUser);
                if (cert != null)
                    certs.Add(cert);
                else
                    RennefenLogger.warn("Сертификат получателя " + thumb + " не найден в хранилищах, пропущен");
            }
            return CryptUtils.encrypt(content, certs);
        }

        /// <summary>расшифровка ключом абонента (pin - не используется: ключ в хранилище ключей)</summary>
        public byte[] decryptFile(byte[] data, string pin)
        {
            EnvelopedCms cms;
            return CryptUtils.decrypt(data, new X509Certificate2Collection(getOwnCert()), out cms);
        }

        /// <summary>присоединённая подпись сертификатом с отпечатком thumbprint</summary>
        public byte[] signFile(byte[] content, string thumbprint)
        {
            SignedCms cms;
            return CryptUtils.sign(content, CryptUtils.getCertFromStore(thumbprint, StoreName.My, StoreLocation.CurrentUser), out cms, false);
        }

        /// <summary>проверка подписи под content; неверная подпись - CryptographicException</summary>
        public bool verifySignature(byte[] content, byte[] signature)
        {
            SignedCms cms;
            CryptUtils.checkSignature(content, signature, out cms);
            return true;
        }

        X509Certificate2 getOwnCert()
        {
            X509Certificate2 cert = CryptUtils.getCertFromStore(subjKey, StoreName.My, StoreLocation.CurrentUser);
            if (cert == null)
                throw new CryptographicException("Сертификат " + certName + " не найден в хранилище \"Личные\"");
            return cert;
        }
    }
}
