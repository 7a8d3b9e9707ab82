// Stand-in for GostCryptography: GostEncryptedXml (an XML-Enc document with GOST algorithms) over the framework's
// EncryptedXml, and GostKeyExchange, which decodes the DER GostR3410-KeyTransport structure (RFC 4490):
// SEQUENCE { SEQUENCE { encryptedKey OCTET STRING, [0] maskKey OPTIONAL, macKey OCTET STRING },
// [0] IMPLICIT SEQUENCE { encryptionParamSet OID, [0] IMPLICIT SubjectPublicKeyInfo OPTIONAL, ukm OCTET STRING } }.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace GostCryptography.Xml
{
    public class GostEncryptedXml : EncryptedXml
    {
        /// <summary>
        /// This stub only hands the document to the framework's EncryptedXml and adds no GOST
        /// algorithms, unlike GostCryptography's class, which handles GOST encryption and key
        /// transport.
        /// </summary>
        public GostEncryptedXml(XmlDocument document) : base(document) { }
    }
}

namespace GostCryptography.Cryptography
{
    /// <summary>Метка пространства имен: программа импортирует его, но ни одного его типа не вызывает.</summary>
    public static class GostCryptographyNamespace { }
}

namespace GostCryptography.Asn1.Common
{
    /// <summary>Зашифрованный сессионный ключ ГОСТ 28147 с его имитовставкой и UKM.</summary>
    public sealed class GostKeyExchangeInfo
    {
        public string EncryptionParamSet;
        public byte[] EncryptedKey;
        public byte[] Mac;
        public byte[] Ukm;
    }

    /// <summary>Параметры ГОСТ Р 34.10 с эфемерным открытым ключом отправителя.</summary>
    public sealed class GostKeyExchangeParameters
    {
        public string DigestParamSet;
        public string PublicKeyParamSet;
        public string EncryptionParamSet;
        public byte[] PublicKey;
    }

    public sealed class GostKeyExchange
    {
        public GostKeyExchangeInfo SessionEncryptedKey;
        public GostKeyExchangeParameters TransportParameters;

        public void Decode(byte[] data)
        {
            try
            {
                List<Der> transport = Der.Read(data, 0, data.Length)[0].Children(data);
                List<Der> key = transport[0].Children(data);
                List<Der> tp = transport[1].Children(data);
                SessionEncryptedKey = new GostKeyExchangeInfo
                {
                    EncryptedKey = key[0].Value(data),
                    Mac = key[key.Count - 1].Value(data),
                    EncryptionParamSet = tp[0].Oid(data),
                    Ukm = tp[tp.Count - 1].Value(data)
                };
                TransportParameters = new GostKeyExchangeParameters();
                if (tp.Count < 3 || tp[1].Tag != 0xA0) return;
                List<Der> pki = tp[1].Children(data);                      // algorithm, subjectPublicKey
                List<Der> pars = pki[0].Children(data)[1].Children(data);  // publicKeyParamSet, digestParamSet, [encryptionParamSet]
                TransportParameters.PublicKeyParamSet = pars[0].Oid(data);
                TransportParameters.DigestParamSet = pars[1].Oid(data);
                TransportParameters.EncryptionParamSet = pars.Count > 2 ? pars[2].Oid(data) : null;
                byte[] bits = pki[1].Value(data);                           // BIT STRING: unused-bits byte, OCTET STRING
                TransportParameters.PublicKey = Der.Read(bits, 1, bits.Length - 1)[0].Value(bits);
            }
            catch (Exception ex) when (!(ex is CryptographicException))
            {
                throw new CryptographicException("Ошибка разбора GostR3410-KeyTransport: " + ex.Message, ex);
            }
        }

        /// <summary>Элемент DER: тег и границы содержимого.</summary>
        struct Der
        {
            public int Tag, Start, Length;

            public static List<Der> Read(byte[] b, int pos, int count)
            {
                List<Der> list = new List<Der>();
                for (int end = pos + count; pos < end; )
                {
                    Der d = new Der { Tag = b[pos++] };
                    int len = b[pos++];
                    if (len > 0x80)
                    {
                        int n = len & 0x7F;
                        for (len = 0; n > 0; n--) len = (len << 8) | b[pos++];
                    }
                    d.Start = pos; d.Length = len;
                    if (pos + len > end) throw new CryptographicException("Неверная длина элемента DER");
                    pos += len;
                    list.Add(d);
                }
                return list;
            }

            public List<Der> Children(byte[] b) { return Read(b, Start, Length); }

            public byte[] Value(byte[] b)
            {
                byte[] v = new byte[Length];
                Array.Copy(b, Start, v, 0, Length);
                return v;
            }

            public string Oid(byte[] b)
            {
                StringBuilder sb = new StringBuilder((b[Start] / 40) + "." + (b[Start] % 40));
                long arc = 0;
                for (int i = Start + 1; i < Start + Length; i++)
                {
                    arc = arc * 128 + (b[i] & 0x7F);
                    if ((b[i] & 0x80) == 0) { sb.Append('.').Append(arc); arc = 0; }
                }
                return sb.ToString();
            }
        }
    }
}
