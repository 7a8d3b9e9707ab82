using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using MelveLin.engine;

namespace MelveLin.util
{
    /// <summary>
    /// Печатная форма документа: XML документа через шаблон forms/&lt;тип&gt;_&lt;код&gt;.xslt (или forms/&lt;тип&gt;.xslt),
    /// либо файл документа через шаблон просмотра плагина xml/&lt;тип&gt;_&lt;код&gt;.xsl.saxon.
    /// </summary>
    public static class XsltDocTransformer
    {
        static string findXslt(CourierDocument doc)
        {
            foreach (string name in new[] { "forms/" + doc.docType + "_" + doc.Code + ".xslt", "forms/" + doc.docType + ".xslt", "xml/" + doc.docType + "_" + doc.Code + ".xsl.saxon" })
            {
                string path = Path.Combine(Application.StartupPath, name);
                if (File.Exists(path)) return path;
            }
            return null;
        }

        static byte[] transform(string xslt, string xml, CourierDocument doc)
        {
            var html = new MemoryStream();
            using (XmlReader r = xslt.EndsWith(".saxon") ? XmlReader.Create(new MemoryStream(doc.getFile())) : XmlReader.Create(new StringReader(xml)))
                XsltUtils.load(File.ReadAllBytes(xslt)).Transform(r, null, html);
            return html.ToArray();
        }

        /// <summary>HTML документа для области просмотра; без шаблона - null (область просмотра покажет html/preview_error.htm)</summary>
        public static string transformDocumentToString(string xml, CourierDocument doc, bool forPreview)
        {
            string xslt = findXslt(doc);
            return xslt == null ? null : Encoding.UTF8.GetString(transform(xslt, xml, doc));
        }

        /// <summary>Пишет &lt;TempPath&gt;/preview.htm, который показывает CourierGUI.previewDocument; без шаблона файл не пишется</summary>
        public static void transformDocument(string xml, CourierDocument doc, bool forPreview)
        {
            string xslt = findXslt(doc);
            if (xslt != null) File.WriteAllBytes(Path.Combine(GenericArmEngine.TempPath, "preview.htm"), transform(xslt, xml, doc));
        }
    }
}
