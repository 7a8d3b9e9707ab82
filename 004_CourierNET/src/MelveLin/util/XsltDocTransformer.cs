using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.DB;
using MelveLin.engine;
using MelveLin.GUI;

namespace MelveLin.util
{
    /// <summary>
    /// Печатная форма документа: XML документа через шаблон forms/&lt;тип&gt;_&lt;код&gt;.xslt (или forms/&lt;тип&gt;.xslt);
    /// без шаблона - сам XML.
    /// </summary>
    public static class XsltDocTransformer
    {
        static string findXslt(CourierDocument doc)
        {
            foreach (string name in new[] { doc.docType + "_" + doc.Code, doc.docType })
            {
                string path = Path.Combine(Application.StartupPath, "forms", name + ".xslt");
                if (File.Exists(path)) return path;
            }
            return null;
        }

        public static string transformDocumentToString(string xml, CourierDocument doc, bool forPreview)
        {
            string xslt = findXslt(doc);
            if (xslt == null) return xml;
            var t = new System.Xml.Xsl.XslCompiledTransform();
            t.Load(xslt);
            var doc1 = new XmlDocument();
            doc1.LoadXml(xml);
            var sw = new StringWriter();
            t.Transform(doc1, null, sw);
            return sw.ToString();
        }

        /// <summary>Показывает документ: в области просмотра (forPreview) или во внешней программе</summary>
        public static void transformDocument(string xml, CourierDocument doc, bool forPreview)
        {
            string text = transformDocumentToString(xml, doc, forPreview);
            byte[] content = Encoding.UTF8.GetBytes(text);
            bool html = findXslt(doc) != null;
            if (forPreview && html && GenericArmGUI.getInstance() != null) GenericArmGUI.getInstance().showDocumentAsHtml(doc, content);
            else GenericArmEngine.viewInShell("doc" + doc.Id + (html ? ".htm" : ".xml"), content);
        }
    }
}
