/*
 * Reads a tax report XML as a forward-only stream and takes header values from element attributes
 * in document order. It stops at the first taxpayer element, so the rest of a large file is not
 * read.
 */
using System.IO;
using System.Xml;

namespace MelveLin.mns
{
    /// <summary>
    /// Заголовок XML-файла отчетности ФНС: версия формата (Файл/@ВерсФорм), КНД и код налогового органа
    /// (Документ/@КНД, @КодНО), ИНН и КПП налогоплательщика (НПЮЛ/@ИННЮЛ, @КПП или НПФЛ/@ИННФЛ).
    /// Читается только начало файла - до сведений о налогоплательщике.
    /// </summary>
    public class MNSXmlFileHeaderInfo
    {
        /// <summary>каталог описаний форматов (XDesc)</summary>
        public string XDescDir { get; private set; }
        public string Version { get; private set; }
        public string KND { get; private set; }
        public string TaxCode { get; private set; }
        public string INN { get; private set; }
        public string KPP { get; private set; }

        public MNSXmlFileHeaderInfo(string xdescDir)
        {
            XDescDir = xdescDir;
        }

        public void parse(string filename)
        {
            using (FileStream fs = File.OpenRead(filename))
                parse(fs);
        }

        public void parse(string filename, byte[] content)
        {
            parse(new MemoryStream(content));
        }

        void parse(Stream s)
        {
            // Cleared first so values from an earlier file never remain; a missing attribute also
            // leaves "".
            Version = KND = TaxCode = INN = KPP = "";
            // DTDs are ignored, not processed.
            using (XmlReader r = XmlReader.Create(s, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                while (r.Read())
                {
                    if (r.NodeType != XmlNodeType.Element)
                        continue;
                    // Elements match by local name, whatever their namespace prefix.
                    if (r.LocalName == "Файл")
                        Version = r.GetAttribute("ВерсФорм") ?? "";
                    else if (r.LocalName == "Документ")
                    {
                        KND = r.GetAttribute("КНД") ?? "";
                        TaxCode = r.GetAttribute("КодНО") ?? "";
                    }
                    else if (r.LocalName == "НПЮЛ" || r.LocalName == "НПФЛ")
                    {
                        // An organisation's INN is preferred, and ИННФЛ is used for a person. If
                        // neither taxpayer element appears, the whole file is read and INN and KPP
                        // stay "".
                        INN = r.GetAttribute("ИННЮЛ") ?? r.GetAttribute("ИННФЛ") ?? "";
                        KPP = r.GetAttribute("КПП") ?? "";
                        // Returning here disposes the reader and stops reading.
                        return;
                    }
                }
        }
    }
}
