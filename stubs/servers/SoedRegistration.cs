// Stand-in for the SOED HTTP portal's registration calls: Registration/SendRegInfo takes an abonent's signed registration
// (attached CMS over the "Абонент" XML of CourierAbonent.getXmlRegInfo), checks the signature and keeps it as REGINFO in
// <mailRoot>/reginfo/<portal type>_<subject identifier>.xml; Registration/GetRegInfo and GetContragentInfo answer from these files.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Xml;

namespace StubServers
{
    public partial class SoedServer
    {
        public string RegInfoDir { get { return Path.Combine(MailRoot, "reginfo"); } }

        string registration(string action, HttpListenerRequest req)
        {
            XmlDocument doc;
            string type = req.QueryString["AbnType"], kpp = req.QueryString["KPP"] ?? "";
            if (action == "SendRegInfo")
            {
                MemoryStream ms = new MemoryStream();
                req.InputStream.CopyTo(ms);
                try { doc = storeRegInfo(ms.ToArray()); }
                catch (XmlException ex) { doc = error("BAD_REGINFO", "Неверный XML регистрационной информации: " + ex.Message); }
            }
            else if (action == "GetRegInfo")
                doc = findRegInfo(type, r => r.GetAttribute("ABN_SUBJECT_IDENTIFIER") == req.QueryString["SubjectIdentifier"], req.QueryString["WithCertificates"] == "true");
            else if (action == "GetContragentInfo")
                doc = findRegInfo(type, r => r.GetAttribute("ABN_INN") == req.QueryString["INN"] && (kpp == "" || r.GetAttribute("ABN_KPP") == kpp), false);
            else
                doc = error("UNKNOWN_REQUEST", "Неизвестный запрос " + action);
            return doc.DocumentElement.OuterXml;
        }

        static XmlDocument error(string type, string text)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement e = (XmlElement)doc.AppendChild(doc.CreateElement("ERROR"));
            e.SetAttribute("ErrorType", type);
            e.InnerText = text;
            return doc;
        }

        // Регистрация абонента данного типа портала, подходящая под условие; тела сертификатов - по запросу
        XmlDocument findRegInfo(string type, Func<XmlElement, bool> match, bool withCerts)
        {
            foreach (string f in Directory.Exists(RegInfoDir) ? Directory.GetFiles(RegInfoDir, type + "_*.xml") : new string[0])
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(f);
                if (!match(doc.DocumentElement)) continue;
                if (!withCerts)
                    foreach (XmlElement c in doc.GetElementsByTagName("CERTIFICATE")) c.InnerText = "";
                return doc;
            }
            return error("ABN_NOT_FOUND", "Абонент типа " + type + " не найден на портале");
        }

        XmlDocument storeRegInfo(byte[] signedData)
        {
            SignedCms cms = new SignedCms();
            try
            {
                cms.Decode(signedData);
                cms.CheckSignature(true);
            }
            catch (CryptographicException ex)
            {
                return error("BAD_SIGNATURE", "Подпись регистрационной информации не прошла проверку: " + ex.Message);
            }
            XmlDocument sent = new XmlDocument();
            sent.Load(new MemoryStream(cms.ContentInfo.Content));
            XmlElement a = sent.DocumentElement;
            // типы КО и портала различаются только у НП (CourierAbonent.serverSideAbnTypes)
            string type = a.GetAttribute("ABN_TYPE") == "НП" ? "Налогоплательщик" : a.GetAttribute("ABN_TYPE"), subj = a.GetAttribute("ABN_IDENTIFIER");
            if (subj == "")
                return error("NO_SUBJECT_IDENTIFIER", "В регистрационной информации нет идентификатора абонента");
            XmlDocument ext = new XmlDocument();
            if (a.GetAttribute("ABN_EXT_INFO") != "") ext.LoadXml(a.GetAttribute("ABN_EXT_INFO"));
            Func<string, string> extProp = n => ext.DocumentElement == null || ext.SelectSingleNode("/extInfo/" + n) == null ? "" : ext.SelectSingleNode("/extInfo/" + n).InnerText;

            XmlDocument reg = new XmlDocument();
            XmlElement r = (XmlElement)reg.AppendChild(reg.CreateElement("REGINFO"));
            r.SetAttribute("ABN_CODE", a.GetAttribute("ABN_CODE"));
            r.SetAttribute("ABN_NAME", a.GetAttribute("ABN_NAME"));
            r.SetAttribute("ABN_SUBJECT_IDENTIFIER", subj);
            r.SetAttribute("ABN_MAIL", a.GetAttribute("ABN_EMAIL"));
            r.SetAttribute("ABN_INN", a.GetAttribute("ABN_CARD_ID"));
            // ABN_KPP клиент читает как код участка ПФР у страхователя и код ТОГС у респондента
            r.SetAttribute("ABN_KPP", extProp(type == "Страхователь" ? "КодУчасткаПФР" : type == "Респондент" ? "РосстатКодОГС" : "КПП"));
            r.SetAttribute("ABN_OGRN", extProp("ExtInfo/OGRN"));
            XmlElement certs = (XmlElement)r.AppendChild(reg.CreateElement("CERTIFICATES"));
            foreach (XmlElement c in a.GetElementsByTagName("Сертификат"))
            {
                XmlElement rc = (XmlElement)certs.AppendChild(reg.CreateElement("CERTIFICATE"));
                rc.SetAttribute("ASG_SIGN_STAMP", c.GetAttribute("CERT_SIGN_STAMP"));
                rc.SetAttribute("ASG_SIGN_TYPE", c.GetAttribute("CERT_SIGN_RIGHTS") == "" ? "0" : c.GetAttribute("CERT_SIGN_RIGHTS"));
                rc.SetAttribute("ASG_CRYPT_FLAG", c.GetAttribute("CERT_CRYPT_FLAG") == "1" || c.GetAttribute("CERT_CRYPT_FLAG") == "True" ? "1" : "0");
                if (c.GetAttribute("CERT_REVOKE_DATE") != "")
                    rc.SetAttribute("ASG_REVOKED", DateTime.Parse(c.GetAttribute("CERT_REVOKE_DATE")).ToString("dd.MM.yyyy H:mm:ss"));
                rc.InnerText = c.InnerText;
            }

            // Менять регистрацию может только владелец одного из ее сертификатов (для новой - из присланных)
            string file = Path.Combine(RegInfoDir, type + "_" + subj + ".xml"), signer = cms.SignerInfos[0].Certificate.Thumbprint;
            XmlDocument holder = reg;
            if (File.Exists(file)) { holder = new XmlDocument(); holder.Load(file); }
            if (!holder.GetElementsByTagName("CERTIFICATE").Cast<XmlElement>().Any(c => string.Equals(c.GetAttribute("ASG_SIGN_STAMP"), signer, StringComparison.OrdinalIgnoreCase)))
                return error("ACCESS_DENIED", "Регистрация подписана сертификатом " + signer + ", который не зарегистрирован за абонентом " + subj);
            Directory.CreateDirectory(RegInfoDir);
            reg.Save(file);
            XmlDocument ok = new XmlDocument();
            ((XmlElement)ok.AppendChild(ok.CreateElement("RESULT"))).SetAttribute("success", "true");
            return ok;
        }
    }
}
