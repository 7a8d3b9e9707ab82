/*
 * Turns a registration card XML document into accounts with their certificates, all in the
 * constructor, and leaves the results in public fields. Root attributes give the card ID,
 * organisation name and dealer. Each Абонент element, at any depth, becomes a CourierAbonent whose
 * missing name or card ID falls back to the root values. Each Сертификат element under it is
 * decoded by readCert, paired with its encryption flag and signing rights, and also listed in
 * certs by thumbprint.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Courier.NET.DB;
using MelveLin.util;

namespace CourierPluginMaintaince.standard_plugins
{
    /// <summary>
    /// Разбор единой регистрационной карты (KO_*.xml, схема XDesc/regcard.xsd) для импорта учетных записей (ERKImportPlugin).
    /// Карта - корень с атрибутами ABN_CARD_ID (ИНН клиента), ABN_NAME (организация) и ReissueCertPartner (партнер-дилер)
    /// и учетные записи в том виде, в каком их регистрационные данные выгружает CourierAbonent.getXmlRegInfo:
    /// элементы Абонент с полями ABN_* и Сертификаты/Сертификат с полями CERT_* (CERT_SIGN_RIGHTS, CERT_CRYPT_FLAG)
    /// и телом сертификата в base64.
    /// </summary>
    public class ERKParser
    {
        /// <summary>
        /// One certificate of an account, together with the rights read from that account's
        /// certificate element.
        /// </summary>
        public struct CertData
        {
            public CourierCert cert;
            public int signRights;
            public bool cryptFlag;
        }

        public string cardId, abnName, dealer;
        public Dictionary<CourierAbonent, CertData[]> cards = new Dictionary<CourierAbonent, CertData[]>();
        /// <summary>все сертификаты карты по отпечатку</summary>
        public Dictionary<string, CourierCert> certs = new Dictionary<string, CourierCert>();

        public ERKParser(XmlDocument card)
        {
            XmlElement root = card.DocumentElement;
            cardId = XmlUtil.getAttrValue(root, CourierAbonent.ABN_CARD_ID);
            abnName = XmlUtil.getAttrValue(root, CourierAbonent.ABN_NAME);
            dealer = XmlUtil.getAttrValue(root, "ReissueCertPartner");
            foreach (XmlElement a in root.GetElementsByTagName("Абонент"))
            {
                CourierAbonent abn = new CourierAbonent
                {
                    type = XmlUtil.getAttrValue(a, CourierAbonent.ABN_TYPE),
                    code = XmlUtil.getAttrValue(a, CourierAbonent.ABN_CODE),
                    subjectIdentifier = XmlUtil.getAttrValue(a, CourierAbonent.ABN_IDENTIFIER),
                    email = XmlUtil.getAttrValue(a, CourierAbonent.ABN_EMAIL),
                    Name = XmlUtil.getAttrValue(a, CourierAbonent.ABN_NAME, abnName),
                    CardId = XmlUtil.getAttrValue(a, CourierAbonent.ABN_CARD_ID, cardId),
                    extendedInfo = XmlUtil.getAttrValue(a, CourierAbonent.ABN_EXT_INFO)
                };
                var data = new List<CertData>();
                foreach (XmlElement c in a.GetElementsByTagName("Сертификат"))
                {
                    // Whitespace and line breaks around the base64 body are trimmed first; bad
                    // base64 or certificate bytes throw, and nothing here catches it, so the whole
                    // card fails.
                    CourierCert cert = readCert(Convert.FromBase64String(c.InnerText.Trim()));
                    // The first certificate seen with a thumbprint stays in certs; a repeat on
                    // another account still gets its own CourierCert in that account's CertData.
                    if (!certs.ContainsKey(cert.Thumbprint)) certs[cert.Thumbprint] = cert;
                    string crypt = XmlUtil.getAttrValue(c, CourierCert.CERT_CRYPT_FLAG);
                    // The flag is on for 1 or for true in any letter case; missing signing rights
                    // count as 0, and a non-numeric value makes int.Parse throw.
                    data.Add(new CertData { cert = cert, cryptFlag = crypt == "1" || crypt.ToLower() == "true",
                        signRights = int.Parse(XmlUtil.getAttrValue(c, CourierCert.CERT_SIGN_RIGHTS, "0")) });
                }
                // An account with no certificate elements gets an empty array.
                cards[abn] = data.ToArray();
            }
        }

        static CourierCert readCert(byte[] file)
        {
            X509Certificate2 x = new X509Certificate2(file);
            var subj = ASN1Parser.parse(x.Subject);
            return new CourierCert
            {
                Thumbprint = x.Thumbprint, StartDate = x.NotBefore, EndDate = x.NotAfter, CertFile = file,
                OwnerFIO = ASN1Parser.getName(subj), OwnerEmail = ASN1Parser.getEmail(subj),
                OwnerCompany = ASN1Parser.getCompany(subj), OwnerPosition = ASN1Parser.getTitle(subj)
            };
        }
    }
}
