// Stand-in for the certification centre's reissue portal on loopback (setting OnlineService/ReissueCertServiceURL,
// client Courier.NET.Services.ReissueCertPortalUtil). PostCertRequest takes the request file (multipart field "file",
// XML certificateReissueRequest), checks it (ИНН, contact, signedRequest: CMS signed with the certificate being reissued,
// whose thumbprint is in thumb) and answers <Result><GUID/></Result> or <Result><Error/></Result>.
// GetIssuedCert (header GUID) answers in windows-1251 "[ERROR][NOTREADY]..." for an accepted request (the centre has not
// issued it yet) and "[ERROR][FATAL]..." for an unknown one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace StubServers
{
    public class ReissuePortal : LoopbackHttpServer
    {
        /// <summary>Принятые запросы: GUID - файл запроса</summary>
        public readonly Dictionary<string, XmlDocument> Requests = new Dictionary<string, XmlDocument>();

        public void Start(int port)
        {
            Start(port, "/reissuecert/");
        }

        protected override byte[] answer(HttpListenerContext ctx)
        {
            if (ctx.Request.Url.AbsolutePath.EndsWith("/CertRequest/PostCertRequest"))
                return Encoding.UTF8.GetBytes(post(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd()));
            string guid = ctx.Request.Headers["GUID"];
            return Encoding.GetEncoding(1251).GetBytes(guid != null && Requests.ContainsKey(guid)
                ? "[ERROR][NOTREADY]Запрос " + guid + " принят, сертификат Удостоверяющим Центром еще не изготовлен"
                : "[ERROR][FATAL]Запрос " + guid + " не найден");
        }

        string post(string body)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                Match m = Regex.Match(body, "\r\n\r\n(.*)\r\n--", RegexOptions.Singleline);
                doc.LoadXml(m.Groups[1].Value);
                string error = check(doc);
                if (error != null) return "<Result><Error>" + SecurityElement.Escape(error) + "</Error></Result>";
            }
            catch (Exception ex)
            {
                return "<Result><Error>Запрос не разобран: " + SecurityElement.Escape(ex.Message) + "</Error></Result>";
            }
            string guid = Guid.NewGuid().ToString();
            lock (Requests) Requests[guid] = doc;
            return "<Result><GUID>" + guid + "</GUID></Result>";
        }

        static string check(XmlDocument doc)
        {
            Func<string, string> get = n => doc.DocumentElement[n]?.InnerText ?? "";
            if (doc.DocumentElement.Name != "certificateReissueRequest") return "Неверный формат запроса: " + doc.DocumentElement.Name;
            if (!Regex.IsMatch(get("inn"), @"^\d{10}(\d{2})?$")) return "Неверный ИНН: " + get("inn");
            if (get("contactFio") == "" || get("contactPhone") == "") return "Не указано контактное лицо или его телефон";
            SignedCms cms = new SignedCms();
            cms.Decode(Convert.FromBase64String(get("signedRequest")));
            cms.CheckSignature(true);
            string signer = cms.SignerInfos[0].Certificate.Thumbprint;
            if (!signer.Equals(get("thumb"), StringComparison.OrdinalIgnoreCase))
                return "Запрос подписан сертификатом " + signer + ", а не перевыпускаемым " + get("thumb");
            return null;
        }
    }
}
