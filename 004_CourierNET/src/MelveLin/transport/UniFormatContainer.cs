/*
 * Builds outgoing containers and parses incoming ones. For sending, the first constructor sets the
 * header, addDocument adds documents, signAllDocs and compressAllDocs prepare them, and
 * createContainer writes the description and all files into one zip. For receiving, the second
 * constructor unzips the content, reads the description, and fills Docs with documents whose
 * transport bytes and signatures come from the zip entries named there. Archive problems and
 * missing listed files are raised as Exception534 with an error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using MelveLin.mns.Format534;
using MelveLin.util;

namespace MelveLin.transport
{
    /// <summary>
    /// Транспортный контейнер документооборота: zip-архив с описанием packageDescription.xml (корень ТрансИнф:
    /// тип документооборота и транзакции, идентификатор, участники, документы с файлами содержимого и ЭП)
    /// и файлами документов и подписей.
    /// </summary>
    public class UniFormatContainer
    {
        public const string DESCRIPTION_FILE = "packageDescription.xml";
        public const string DESCRIPTION_SIGN_FILE = "packageDescription.sig";

        /// <summary>программа-отправитель, записывается в описание</summary>
        public static string ProgramVersionLocal { get; set; }

        public string FileName { get; private set; }
        public string ExchangeId { get; private set; }
        public string ExchangeType { get; private set; }
        public string TransactionType { get; private set; }
        public UniFormatAbonent Sender { get; private set; }
        public UniFormatAbonent Recipient { get; private set; }
        public UniFormatAbonent SpecOperator { get; set; }
        public List<UniFormDocument> Docs { get; private set; }
        /// <summary>подпись описания (если была), в прочитанном контейнере</summary>
        public byte[] DescriptionSignature { get; private set; }

        /// <summary>
        /// Header of an outgoing container; documents are added later through addDocument.
        /// </summary>
        public UniFormatContainer(UniFormatAbonent sender, UniFormatAbonent recipient, string exchangeId, string exchangeType, string transactionType)
        {
            Sender = sender;
            Recipient = recipient;
            ExchangeId = exchangeId;
            ExchangeType = exchangeType;
            TransactionType = transactionType;
            FileName = "";
            Docs = new List<UniFormDocument>();
        }

        /// <summary>разбор полученного контейнера</summary>
        public UniFormatContainer(string filename, byte[] content)
        {
            // The name serves only in FileName and in error messages.
            FileName = filename;
            Docs = new List<UniFormDocument>();
            Dictionary<string, byte[]> files;
            try
            {
                // Entry names are compared ignoring case, so "PackageDescription.XML" still counts
                // as the description. Two entries that differ only in case make ToDictionary
                // throw, and that is reported like any other unzip failure.
                files = ZipUtils.unzipToMemory(new MemoryStream(content)).ToDictionary(f => f.FileName, f => f.Content, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                // Any unzip failure becomes Exception534, with the original exception kept as
                // inner.
                throw new Exception534("Файл " + filename + " не является транспортным контейнером: " + ex.Message, "0100000000", ex);
            }
            if (!files.ContainsKey(DESCRIPTION_FILE))
                throw new Exception534("В контейнере " + filename + " нет описания " + DESCRIPTION_FILE, "0100000000");
            byte[] descSign;
            // The description signature is optional and only kept for callers; nothing checks it
            // here.
            if (files.TryGetValue(DESCRIPTION_SIGN_FILE, out descSign))
                DescriptionSignature = descSign;

            XmlDocument xml = new XmlDocument();
            xml.Load(new MemoryStream(files[DESCRIPTION_FILE]));
            XmlElement root = xml.DocumentElement;
            ExchangeType = root.GetAttribute("типДокументооборота");
            TransactionType = root.GetAttribute("типТранзакции");
            ExchangeId = root.GetAttribute("идентификаторДокументооборота");
            // Each participant is read from a direct child of the root; an absent one stays null.
            Sender = readAbonent(root, "отправитель");
            Recipient = readAbonent(root, "получатель");
            SpecOperator = readAbonent(root, "спецоператор");

            // GetElementsByTagName finds document elements at any depth, in document order.
            foreach (XmlElement d in root.GetElementsByTagName("документ"))
            {
                UniFormDocument doc = new UniFormDocument();
                doc.DocGUID = d.GetAttribute("идентификаторДокумента");
                doc.DocType = d.GetAttribute("типДокумента");
                doc.DocContentType = d.GetAttribute("типСодержимого");
                doc.OriginalDocFileName = d.GetAttribute("исходноеИмяФайла");
                // Only the exact text "true" sets a flag. The flags are set before
                // TransportContent, so the bytes go to the matching slot, for example an encrypted
                // document's bytes into DocCryptedContent.
                doc.Compressed = d.GetAttribute("сжат") == "true";
                doc.Crypted = d.GetAttribute("зашифрован") == "true";
                // A document without a content element keeps null arrays but is still added.
                XmlElement c = d["содержимое"];
                if (c != null)
                {
                    doc.DocFileName = c.GetAttribute("имяФайла");
                    doc.TransportContent = getFile(files, doc.DocFileName);
                }
                // Each listed signature file must exist in the archive, or getFile throws.
                foreach (XmlElement s in d.GetElementsByTagName("подпись"))
                    doc.SignList.Add(new DigitalSignInfo(s.GetAttribute("имяФайла"), getFile(files, s.GetAttribute("имяФайла")), s.GetAttribute("роль")));
                Docs.Add(doc);
            }
        }

        byte[] getFile(Dictionary<string, byte[]> files, string name)
        {
            byte[] data;
            // A file named in the description but absent from the zip aborts the whole read.
            if (!files.TryGetValue(name, out data))
                throw new Exception534("В контейнере " + FileName + " нет файла " + name + ", указанного в описании", "0100000000");
            return data;
        }

        static UniFormatAbonent readAbonent(XmlElement root, string tag)
        {
            XmlElement e = root[tag];
            return e == null ? null : new UniFormatAbonent(e.GetAttribute("идентификаторСубъекта"), e.GetAttribute("роль"));
        }

        public void addDocument(UniFormDocument doc)
        {
            Docs.Add(doc);
        }

        /// <summary>отделённая ЭП под исходным содержимым каждого документа</summary>
        public void signAllDocs(X509Certificate2 cert, string role)
        {
            // Signatures cover DocContent, the uncompressed bytes, and compress keeps DocContent,
            // so this works before or after compressAllDocs. Documents without content, such as
            // ones read in encrypted form, are skipped.
            foreach (UniFormDocument doc in Docs)
            {
                if (doc.DocContent == null)
                    continue;
                SignedCms signedCms;
                // Each call adds one more signature file per document, numbered by
                // appendSignature.
                doc.appendSignature(CryptUtils.sign(doc.DocContent, cert, out signedCms, true), role);
            }
        }

        public void compressAllDocs()
        {
            foreach (UniFormDocument doc in Docs)
                if (doc.DocContent != null && !doc.Compressed && !doc.Crypted)
                    doc.compress();
        }

        /// <summary>формирует zip-контейнер; signCert - если задан, описание подписывается</summary>
        public byte[] createContainer(X509Certificate2 signCert)
        {
            XmlDocument xml = new XmlDocument();
            // The declared UTF-8 matches the encoding used for the description bytes below.
            xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement root = xml.CreateElement("ТрансИнф");
            xml.AppendChild(root);
            root.SetAttribute("версФорм", "1.0");
            root.SetAttribute("типДокументооборота", ExchangeType);
            root.SetAttribute("типТранзакции", TransactionType);
            root.SetAttribute("идентификаторДокументооборота", ExchangeId);
            // A missing program version is written as an empty attribute.
            root.SetAttribute("версПрог", ProgramVersionLocal ?? "");
            // writeAbonent skips null participants, so a container without a special operator has
            // no element for it.
            writeAbonent(root, "отправитель", Sender);
            writeAbonent(root, "получатель", Recipient);
            writeAbonent(root, "спецоператор", SpecOperator);

            List<MemoryFile> files = new List<MemoryFile>();
            foreach (UniFormDocument doc in Docs)
            {
                XmlElement d = xml.CreateElement("документ");
                root.AppendChild(d);
                d.SetAttribute("идентификаторДокумента", doc.DocGUID);
                d.SetAttribute("типДокумента", doc.DocType);
                d.SetAttribute("типСодержимого", doc.DocContentType);
                d.SetAttribute("исходноеИмяФайла", doc.OriginalDocFileName ?? "");
                d.SetAttribute("сжат", doc.Compressed ? "true" : "false");
                d.SetAttribute("зашифрован", doc.Crypted ? "true" : "false");
                // A document with no file name or no transport bytes is described without a
                // content element and adds no file.
                if (!string.IsNullOrEmpty(doc.DocFileName) && doc.TransportContent != null)
                {
                    XmlElement c = xml.CreateElement("содержимое");
                    c.SetAttribute("имяФайла", doc.DocFileName);
                    d.AppendChild(c);
                    files.Add(new MemoryFile(doc.DocFileName, doc.TransportContent));
                }
                foreach (DigitalSignInfo s in doc.SignList)
                {
                    XmlElement se = xml.CreateElement("подпись");
                    se.SetAttribute("имяФайла", s.FileName);
                    se.SetAttribute("роль", s.Role ?? "");
                    d.AppendChild(se);
                    files.Add(new MemoryFile(s.FileName, s.SignData));
                }
            }

            // The signature is computed over exactly these bytes, which are also what goes into
            // the archive, so the description must not be serialised again between signing and
            // zipping.
            byte[] desc = Encoding.UTF8.GetBytes(xml.OuterXml);
            // Inserting at 0 and then 1 puts the description and its signature first in the
            // archive, ahead of the document files.
            files.Insert(0, new MemoryFile(DESCRIPTION_FILE, desc));
            if (signCert != null)
            {
                SignedCms signedCms;
                files.Insert(1, new MemoryFile(DESCRIPTION_SIGN_FILE, CryptUtils.sign(desc, signCert, out signedCms, true)));
            }
            return ZipUtils.zipToMemory(files, 9);
        }

        static void writeAbonent(XmlElement root, string tag, UniFormatAbonent abn)
        {
            if (abn == null)
                return;
            // root.OwnerDocument creates the element in the same document as the root.
            XmlElement e = root.OwnerDocument.CreateElement(tag);
            e.SetAttribute("идентификаторСубъекта", abn.subjectIdentifier);
            // A null role is written as an empty attribute.
            e.SetAttribute("роль", abn.role ?? "");
            root.AppendChild(e);
        }
    }
}
