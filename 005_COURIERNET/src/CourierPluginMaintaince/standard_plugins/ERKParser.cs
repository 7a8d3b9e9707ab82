using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Courier.NET.DB;
using MelveLin.util;

namespace CourierPluginMaintaince.standard_plugins
{
    /// <summary>
    /// Разбор единой регистрационной карты (KO_*.xml) для импорта учетных записей (ERKImportPlugin).
    /// Описания формата карты среди исходников нет; читается такая разметка:
    /// корень с атрибутами ИдКарты, НаимОрг, Партнер; элементы Абонент (Тип, Код, Идентификатор, Email, Наим, внутри -
    /// ДопСведения с доп. сведениями организации) и в них Сертификат (Шифрование 1/0, Полномочия - флаги подписи;
    /// текст - сертификат в base64).
    /// </summary>
    public class ERKParser
    {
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
            cardId = XmlUtil.getAttrValue(root, "ИдКарты");
            abnName = XmlUtil.getAttrValue(root, "НаимОрг");
            dealer = XmlUtil.getAttrValue(root, "Партнер");
            foreach (XmlElement a in root.GetElementsByTagName("Абонент"))
            {
                CourierAbonent abn = new CourierAbonent
                {
                    type = XmlUtil.getAttrValue(a, "Тип"),
                    code = XmlUtil.getAttrValue(a, "Код"),
                    subjectIdentifier = XmlUtil.getAttrValue(a, "Идентификатор"),
                    email = XmlUtil.getAttrValue(a, "Email"),
                    Name = XmlUtil.getAttrValue(a, "Наим", abnName)
                };
                XmlNode ext = a.SelectSingleNode("ДопСведения");
                if (ext != null) abn.extendedInfo = ext.InnerXml;
                var data = new List<CertData>();
                foreach (XmlElement c in a.GetElementsByTagName("Сертификат"))
                {
                    CourierCert cert = readCert(Convert.FromBase64String(c.InnerText.Trim()));
                    if (!certs.ContainsKey(cert.Thumbprint)) certs[cert.Thumbprint] = cert;
                    data.Add(new CertData { cert = cert, cryptFlag = XmlUtil.getAttrValue(c, "Шифрование") == "1",
                        signRights = int.Parse(XmlUtil.getAttrValue(c, "Полномочия", "0")) });
                }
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
                OwnerCompany = ASN1Parser.getCompany(subj), OwnerPosition = ASN1Parser.getCustomOidValue(subj, "T")
            };
        }
    }
}
