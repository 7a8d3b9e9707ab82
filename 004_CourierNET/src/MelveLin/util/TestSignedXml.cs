/*
 * Signs a small dated document with the first currently valid personal certificate that has a
 * private key. It then verifies the result through SignedXmlCryptUtil.checkSignature and throws
 * with the reason on any failure.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace MelveLin.util
{
    /// <summary>Самопроверка XML-подписи: пробный документ подписывается выбранным сертификатом и проверяется</summary>
    public static class TestSignedXml
    {
        public static void testSignedXml()
        {
            X509Certificate2 cert = null;
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 c in store.Certificates) if (c.HasPrivateKey && CryptUtils.isCertValidNow(c)) { cert = c; break; }
            store.Close();
            if (cert == null) throw new Exception("Нет действующих сертификатов с закрытым ключом в хранилище \"Личные\"");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Проверка>" + DateTime.Now.ToString("s") + "</Проверка>");
            SignedXml sx = new SignedXml(doc) { SigningKey = cert.PrivateKey };
            // The empty URI refers to the whole document, and the enveloped transform keeps the
            // signature element out of the digest, so appending that element afterwards leaves the
            // hash unchanged.
            Reference r = new Reference("");
            r.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            sx.AddReference(r);
            sx.KeyInfo = new KeyInfo();
            // The certificate is embedded so that checkSignature finds it in KeyInfo and verifies
            // against its key.
            sx.KeyInfo.AddClause(new KeyInfoX509Data(cert));
            sx.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(sx.GetXml(), true));
            var res = SignedXmlCryptUtil.checkSignature(doc);
            if (!res.IsCorrect) throw new Exception(res.errMsg);
            RennefenLogger.info("Проверка XML-подписи сертификатом " + cert.Subject + " пройдена");
        }
    }
}
