/*
 * Verifies XMLDSig signatures, either embedded or detached over a separate content stream, and
 * decrypts XML-Enc elements with a certificate's RSA key. Both checks find the signature and its
 * certificate through load and return an XmlSignatureData instead of throwing: any exception
 * becomes errMsg with IsCorrect false. The detached check first compares the content hash with the
 * reference digest, then verifies the canonical SignedInfo against the certificate's public key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace MelveLin.util
{
    /// <summary>
    /// Подписи XMLDSig (встроенные и внешние - над отдельным файлом документа) и расшифровка XML-Enc сертификатом
    /// </summary>
    public static class SignedXmlCryptUtil
    {
        /// <summary>результат проверки XML-подписи</summary>
        public class XmlSignatureData
        {
            public bool IsCorrect { get; set; }
            public X509Certificate2 cert { get; set; }
            public string errMsg { get; set; }
        }

        /// <summary>проверка подписи, встроенной в документ</summary>
        public static XmlSignatureData checkSignature(XmlDocument doc)
        {
            XmlSignatureData res = new XmlSignatureData();
            try
            {
                SignedXml sx = load(doc, res);
                // With a certificate, CheckSignature(cert, true) checks only the signature against
                // that key and builds no chain; without one, SignedXml uses the key found in
                // KeyInfo.
                res.IsCorrect = res.cert != null ? sx.CheckSignature(res.cert, true) : sx.CheckSignature();
                if (!res.IsCorrect)
                    res.errMsg = "Подпись XML неверна";
            }
            catch (Exception ex)
            {
                res.errMsg = "Ошибка проверки подписи XML: " + ex.Message;
            }
            return res;
        }

        /// <summary>
        /// проверка внешней XML-подписи signXml под содержимым content: хэш ссылки сверяется с хэшем содержимого
        /// как есть (rawContent) либо его канонического XML, затем проверяется подпись SignedInfo
        /// </summary>
        public static XmlSignatureData checkSignature(Stream content, byte[] signXml, bool rawContent)
        {
            XmlSignatureData res = new XmlSignatureData();
            try
            {
                // PreserveWhitespace keeps the signed bytes as they are; dropping whitespace would
                // change the canonical SignedInfo and fail the check.
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(new MemoryStream(signXml));
                SignedXml sx = load(doc, res);
                // Only the first reference is checked, and its target is taken to be content
                // rather than resolved from its URI.
                Reference r = (Reference)sx.SignedInfo.References[0];
                // rawContent hashes the bytes as given; otherwise content is first turned into
                // inclusive C14N XML, which normalizes attribute order and quoting.
                byte[] data = rawContent ? CryptUtils.readAll(content) : canonical(new XmlDsigC14NTransform(), content);
                using (HashAlgorithm h = (HashAlgorithm)CryptoConfig.CreateFromName(r.DigestMethod))
                    if (!h.ComputeHash(data).SequenceEqual(r.DigestValue))
                    {
                        res.errMsg = "Хэш документа не совпадает с подписанным (документ изменен после подписания)";
                        return res;
                    }
                XmlDocument si = new XmlDocument { PreserveWhitespace = true };
                // SignedInfo is reloaded as a document of its own so that the canonicalization
                // method it names can run on it alone.
                si.LoadXml(sx.SignedInfo.GetXml().OuterXml);
                SignatureDescription desc = (SignatureDescription)CryptoConfig.CreateFromName(sx.SignedInfo.SignatureMethod);
                byte[] siBytes = canonical(sx.SignedInfo.CanonicalizationMethodObject, si);
                using (HashAlgorithm h = desc.CreateDigest())
                    res.IsCorrect = desc.CreateDeformatter(res.cert.GetRSAPublicKey()).VerifySignature(h.ComputeHash(siBytes), sx.SignatureValue);
                if (!res.IsCorrect)
                    res.errMsg = "Подпись XML неверна";
            }
            catch (Exception ex)
            {
                res.errMsg = "Ошибка проверки подписи XML: " + ex.Message;
            }
            return res;
        }

        static SignedXml load(XmlDocument doc, XmlSignatureData res)
        {
            // Only the first Signature element in the XMLDSig namespace is used; a missing one
            // throws, and both callers report it through errMsg.
            XmlElement sig = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
            if (sig == null)
                throw new CryptographicException("В документе нет подписи XML");
            SignedXml sx = new SignedXml(doc);
            sx.LoadXml(sig);
            // Only the first certificate of the first X509Data clause is kept; if there is none,
            // res.cert stays null.
            KeyInfoX509Data x509 = sx.KeyInfo.OfType<KeyInfoX509Data>().FirstOrDefault();
            if (x509 != null && x509.Certificates.Count > 0)
                res.cert = new X509Certificate2((X509Certificate)x509.Certificates[0]);
            return sx;
        }

        static byte[] canonical(Transform t, object input)
        {
            t.LoadInput(input);
            MemoryStream ms = new MemoryStream();
            ((Stream)t.GetOutput(typeof(Stream))).CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>расшифровка всех элементов EncryptedData ключом сертификата (ключ сессии - в EncryptedKey)</summary>
        public static string DecryptXml(string xml, X509Certificate2 cert)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            EncryptedXml exml = new EncryptedXml(doc);
            // ToList takes a snapshot because ReplaceData swaps elements out of the live node list
            // during the loop.
            foreach (XmlElement el in doc.GetElementsByTagName("EncryptedData", EncryptedXml.XmlEncNamespaceUrl).OfType<XmlElement>().ToList())
            {
                EncryptedData ed = new EncryptedData();
                ed.LoadXml(el);
                EncryptedKey ek = ed.KeyInfo.OfType<KeyInfoEncryptedKey>().First().EncryptedKey;
                // The content cipher is TripleDES for the 3DES URI and AES for any other algorithm
                // URI; the key length follows from the unwrapped key.
                SymmetricAlgorithm alg = ed.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncTripleDESUrl ? (SymmetricAlgorithm)TripleDES.Create() : Aes.Create();
                // The session key is unwrapped with the certificate's RSA private key, using OAEP
                // only when the key transport URI is RSA-OAEP and PKCS#1 v1.5 otherwise.
                alg.Key = EncryptedXml.DecryptKey(ek.CipherData.CipherValue, cert.GetRSAPrivateKey(), ek.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);
                exml.ReplaceData(el, exml.DecryptData(ed, alg));
            }
            return doc.OuterXml;
        }
    }
}
