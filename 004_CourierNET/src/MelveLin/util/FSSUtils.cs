/*
 * Builds outgoing containers for the SFR and opens its answers. prepareContainer signs the data
 * with the sender's certificate, keeping the content inside the signature, and then encrypts the
 * result for the SFR certificate. receiveAnswer reverses these steps: it decrypts with the user's
 * own certificate, requires every signer to be the SFR certificate and unzips the signed content.
 * Both methods find the SFR certificate by thumbprint through fssCert.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace MelveLin.util
{
    /// <summary>
    /// Контейнер для СФР: файлы в zip, подписанные отправителем (CMS) и зашифрованные на сертификат СФР (отпечаток из настроек FSS/Cert).
    /// </summary>
    public static class FSSUtils
    {
        static X509Certificate2 fssCert(string thumbprint)
        {
            // The "Other People" store (AddressBook) is searched before the personal store, both
            // for the current user.
            X509Certificate2 cert = CryptUtils.getCertFromStore(thumbprint, StoreName.AddressBook, StoreLocation.CurrentUser)
                ?? CryptUtils.getCertFromStore(thumbprint, StoreName.My, StoreLocation.CurrentUser);
            if (cert == null) throw new FileNotFoundException("Не найден сертификат СФР " + thumbprint);
            return cert;
        }

        public static byte[] prepareContainer(byte[] file, X509Certificate2 cert, string fssCertThumbprint)
        {
            SignedCms cms;
            // false goes into the argument that StreamSignHelper fills with its detached flag, so
            // this signature carries the content that receiveAnswer later reads from ContentInfo.
            byte[] signed = CryptUtils.sign(file, cert, out cms, false);
            return CryptUtils.encrypt(signed, new X509Certificate2Collection(fssCert(fssCertThumbprint)));
        }

        /// <summary>Ответ СФР: расшифровка своим сертификатом, проверка подписи, распаковка</summary>
        public static List<MemoryFile> receiveAnswer(byte[] encrypted, string myThumbprint, string fssCertThumbprint)
        {
            EnvelopedCms env;
            byte[] signed = CryptUtils.decrypt(encrypted, CryptUtils.findCertsByThumbInMY(new[] { myThumbprint }, false), out env);
            SignedCms cms = new SignedCms();
            cms.Decode(signed);
            // true checks only the signature values and not the certificate chain; the signer is
            // instead pinned by thumbprint below.
            cms.CheckSignature(true);
            X509Certificate2 expected = fssCert(fssCertThumbprint);
            // Case is ignored when thumbprints are compared. A signer with no embedded certificate
            // is rejected in the same way as a foreign one.
            foreach (SignerInfo si in cms.SignerInfos)
                if (si.Certificate == null || !string.Equals(si.Certificate.Thumbprint, expected.Thumbprint, System.StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Ответ подписан не сертификатом СФР " + fssCertThumbprint);
            return ZipUtils.unzipToMemory(new MemoryStream(cms.ContentInfo.Content));
        }

        public static WebResponse sendMultipartHTTPPost(string fileName, string url, byte[] file)
        {
            return FNSPortalUtil.sendMultipartHTTPPost((HttpWebRequest)WebRequest.Create(url), fileName, file);
        }
    }
}
