/*
 * Compiles an XSLT from bytes and applies it to files, with or without parameters.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace MelveLin.util
{
    /// <summary>XSLT-преобразования файлов</summary>
    public static class XsltUtils
    {
        public static XslCompiledTransform load(byte[] xslt)
        {
            var t = new XslCompiledTransform();
            using (var r = XmlReader.Create(new MemoryStream(xslt), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                t.Load(r, new XsltSettings(true, false), new XmlUrlResolver());
            return t;
        }

        public static void transformToFile(string xmlFile, byte[] xslt, string outFile)
        {
            load(xslt).Transform(xmlFile, outFile);
        }

        /// <summary>Преобразование с параметрами (args может быть null)</summary>
        public static void transformCompiledFile(string xmlFile, XsltArgumentList args, byte[] xslt, string outFile)
        {
            // File.Create overwrites outFile, and the XPathDocument is loaded in full before the
            // transform runs.
            using (var w = File.Create(outFile)) load(xslt).Transform(new System.Xml.XPath.XPathDocument(xmlFile), args, w);
        }
    }
}
