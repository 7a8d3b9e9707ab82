// Stand-in for the agencies' receiving complexes behind their SOED mailboxes (PFR, FNS, Rosstat, FSS): a container mailed
// to an agency's mailbox (zip with packageDescription.xml, as MelveLin.transport.UniFormatContainer writes it) is answered
// to its sender with a receipt (подтверждениеПолучения) and a protocol (протокол) of the same exchange, each signed with
// the agency's certificate; the protocol is positive when every document of the container came encrypted and signed.
// The client's own receipts of the agency's answers (transaction type ending in "Квитанция") are not answered.
// The started stand-in (Program.cs) reads the agencies from <mailRoot>/agencies/<mailbox>.pfx (PKCS#12 without password).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace StubServers
{
    public partial class SoedServer
    {
        /// <summary>Ящики органов и сертификаты (с закрытым ключом), которыми подписываются их ответы</summary>
        public readonly Dictionary<string, X509Certificate2> Agencies = new Dictionary<string, X509Certificate2>();

        /// <summary>Органы из файлов &lt;mailRoot&gt;/agencies/&lt;ящик&gt;.pfx</summary>
        public void LoadAgencies()
        {
            string dir = Path.Combine(MailRoot, "agencies");
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, "*.pfx"))
                    Agencies[Path.GetFileNameWithoutExtension(f)] = new X509Certificate2(f, "", X509KeyStorageFlags.Exportable);
        }

        void answer(string agency, string sender, string message)
        {
            X509Certificate2 cert;
            if (!Agencies.TryGetValue(agency, out cert))
                return;
            int split = message.IndexOf("\r\n\r\n");
            Match file = Regex.Match(message, "filename=\"?([^\"\r\n;]+)");
            XmlDocument desc = new XmlDocument();
            try
            {
                byte[] zip = Convert.FromBase64String(Regex.Replace(message.Substring(split + 4), @"\s", ""));
                using (ZipArchive a = new ZipArchive(new MemoryStream(zip)))
                    desc.Load(a.GetEntry("packageDescription.xml").Open());
            }
            catch (Exception) { return; } // не контейнер: письмо остается в ящике без ответа
            XmlElement root = desc.DocumentElement;
            if (root.GetAttribute("типТранзакции").EndsWith("Квитанция"))
                return; // квитанция клиента на ответ органа
            List<XmlElement> docs = root.GetElementsByTagName("документ").Cast<XmlElement>().ToList();
            string errors = string.Concat(docs.Where(d => d.GetAttribute("зашифрован") != "true" || d.GetElementsByTagName("подпись").Count == 0)
                .Select(d => "<ошибка>Документ " + d.GetAttribute("исходноеИмяФайла") + " не зашифрован или не подписан</ошибка>"));
            string received = DateTime.Now.ToString("s");
            mail(agency, sender, cert, root, "подтверждениеПолучения", "подтверждение",
                "<подтверждение><имяФайла>" + file.Groups[1].Value + "</имяФайла><датаВремяПолучения>" + received + "</датаВремяПолучения></подтверждение>");
            mail(agency, sender, cert, root, "протокол", "протокол",
                "<протокол><являетсяПоложительным>" + (errors == "" && docs.Count > 0 ? "true" : "false") + "</являетсяПоложительным><документов>" + docs.Count + "</документов>" + errors + "</протокол>");
        }

        // Ответный контейнер (описание и один подписанный документ), письмом в ящик отправителя
        void mail(string agency, string sender, X509Certificate2 cert, XmlElement sent, string transaction, string docType, string xml)
        {
            byte[] content = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
            SignedCms cms = new SignedCms(new ContentInfo(content), true);
            cms.ComputeSignature(new CmsSigner(cert));
            string guid = Guid.NewGuid().ToString("N"), name = transaction + "_" + guid;
            XmlDocument d = new XmlDocument();
            XmlElement root = (XmlElement)d.AppendChild(d.CreateElement("ТрансИнф"));
            root.SetAttribute("версФорм", "1.0");
            root.SetAttribute("типДокументооборота", sent.GetAttribute("типДокументооборота"));
            root.SetAttribute("типТранзакции", transaction);
            root.SetAttribute("идентификаторДокументооборота", sent.GetAttribute("идентификаторДокументооборота"));
            foreach (string[] p in new[] { new[] { "отправитель", "получатель" }, new[] { "получатель", "отправитель" } })
            {
                XmlElement from = sent[p[1]], e = (XmlElement)root.AppendChild(d.CreateElement(p[0]));
                e.SetAttribute("идентификаторСубъекта", from == null ? "" : from.GetAttribute("идентификаторСубъекта"));
            }
            XmlElement doc = (XmlElement)root.AppendChild(d.CreateElement("документ"));
            doc.SetAttribute("идентификаторДокумента", guid);
            doc.SetAttribute("типДокумента", docType);
            doc.SetAttribute("типСодержимого", "xml");
            doc.SetAttribute("исходноеИмяФайла", name + ".xml");
            ((XmlElement)doc.AppendChild(d.CreateElement("содержимое"))).SetAttribute("имяФайла", guid + ".bin");
            ((XmlElement)doc.AppendChild(d.CreateElement("подпись"))).SetAttribute("имяФайла", guid + ".sig");
            MemoryStream zip = new MemoryStream();
            using (ZipArchive a = new ZipArchive(zip, ZipArchiveMode.Create, true))
                foreach (var f in new Dictionary<string, byte[]> { { "packageDescription.xml", Encoding.UTF8.GetBytes(d.OuterXml) }, { guid + ".bin", content }, { guid + ".sig", cms.Encode() } })
                    using (Stream s = a.CreateEntry(f.Key).Open())
                        s.Write(f.Value, 0, f.Value.Length);
            string msg = "From: <" + agency + ">\r\nTo: <" + sender + ">\r\nSubject: " + transaction + "\r\nMIME-Version: 1.0\r\n"
                + "Content-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"" + name + ".zip\"\r\nContent-Transfer-Encoding: base64\r\n\r\n"
                + Convert.ToBase64String(zip.ToArray(), Base64FormattingOptions.InsertLineBreaks) + "\r\n";
            deliver(sender, DateTime.UtcNow.Ticks + "_" + Interlocked.Increment(ref delivered) + ".eml", msg);
        }
    }
}
