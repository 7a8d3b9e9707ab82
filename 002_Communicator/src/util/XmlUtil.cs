/*
 * Static helpers for building, reading, serializing and checking System.Xml documents. Attribute
 * and node helpers read or create values on XmlNode trees. `forceXPath` and `AppendNode` together
 * create missing element paths. `CopyNode` and `RenameNode` move elements between documents.
 * Serialization helpers write through XmlWriter into a MemoryStream, defaulting to Windows-1251,
 * and return bytes or text. Loading helpers switch off external resolution, and some also switch
 * off namespace processing. The XSD helpers collect every validation problem as format error
 * objects instead of stopping at the first one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MelveLin.util
{

    /// <summary>
    /// Утилита для работы с XML документами
    /// </summary>
    public class XmlUtil
    {

        /// <summary>
        /// Returns "" for a null node or a missing attribute. Returns null if the lookup throws,
        /// for example when the node type has no attribute collection.
        /// </summary>
        public static string getAttrValue(XmlNode node, string attrName)
        {
            if (node == null)
                return "";
            try
            {
                XmlAttribute attr = node.Attributes[attrName];
                if (attr == null)
                    return "";
                return attr.Value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null node yields "", not `defaultValue`; only a missing attribute returns
        /// `defaultValue`. There is no try/catch here, so a node without an attribute collection
        /// throws.
        /// </summary>
        public static string getAttrValue(XmlNode node, string attrName, string defaultValue)
        {
            if (node == null)
                return "";
            XmlAttribute attr = node.Attributes[attrName];
            if (attr == null)
                return defaultValue;
            return attr.Value;
        }

        /// <summary>
        /// Получить целочисленное значение атрибута xml-документа
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attrName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int getIntAttrValue(XmlNode node, string attrName, int defaultValue)
        {
            // Both a missing attribute and an unparsable value end in the catch and fall back to
            // the default. For example, "42" gives 42, while "abc" or no attribute gives
            // `defaultValue`.
            if (node == null)
                return defaultValue;
            XmlAttribute attr = node.Attributes[attrName];
            int value = defaultValue;
            try
            {
                value = Int32.Parse(node.Attributes[attrName].Value);
            }
            catch (Exception) { }
            return value;
        }

        public static void setAttrValue(XmlNode node, string attrName, string attrValue)
        {
            // XmlAttributeCollection.Append replaces an existing attribute of the same name, so
            // this sets the value rather than duplicating it.
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(attrName);
            attr.Value = attrValue;
            node.Attributes.Append(attr);
        }

        public static void setAttrValue(XmlNode node, string attrPrefix, string attrName, string attrValue)
        {
            // The prefixed attribute is created with an empty namespace URI.
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(attrPrefix, attrName, "");
            attr.Value = attrValue;
            node.Attributes.Append(attr);
        }

        /// <summary>
        /// Записать переданное значение в атрибут требуемой ноды,<br/>
        /// если оно не является пустой строкой или null
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        public static void setAttrValueIfNull(XmlNode node, string attrName, string attrValue)
        {
            // Despite the name, the attribute is written only when the value is neither null nor
            // empty, and it then replaces any existing one.
            if (string.IsNullOrEmpty(attrValue))
                return;
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(attrName);
            attr.Value = attrValue;
            node.Attributes.Append(attr);
        }

        /// <summary>
        /// Соединить два XPath-выражения. Из-за символов '/' запись
        /// типа path1 + path2 некорректна
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static string combineXPath(string path1, string path2)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(path1);
            // `path2` must be non-empty, since its first character is read. "a/b" and "c" give
            // "a/b/c", while "a" and "/c" give "a/c".
            if (path2[0] != '/')
                sb.Append("/");
            sb.Append(path2);
            return sb.ToString();
        }


        public static XmlNode forceXPath(XmlNode parent, string xpath)
        {
            // Both '/' and '\' separate steps, and empty steps from leading or doubled separators
            // are skipped. "/root/a\\b" therefore walks root, a, b.
            string[] tags = xpath.Split("/\\".ToCharArray());
            XmlNode node = parent;
            foreach (string tag in tags)
            {
                if (tag == "")
                    continue;
                // Each step reuses the first direct child with that exact name and creates it only
                // if absent, so repeated calls return the same node.
                XmlNode existNode = getFirstSubnodeByTag(node, tag);
                if (existNode != null)
                    node = existNode;
                else
                    node = AppendNode(node, tag);
            }
            // The deepest node of the path, existing or newly created.
            return node;
        }


        public static string getXmlString(XmlDocument xml, Encoding encoding)
        {
            return getXmlString(xml, encoding, false);
        }

        public static byte[] getXmlByteArray(XmlDocument xml, Encoding encoding = null, bool makeIndents = false)
        {
            // Windows-1251 is used when no encoding is given, and the XML declaration names the
            // chosen encoding.
            if (encoding == null)
                encoding = Encoding.GetEncoding(1251);
            MemoryStream ms = new MemoryStream();
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Encoding = encoding;
            if (makeIndents)
            {
                ws.Indent = true;
                ws.IndentChars = " ";
            }
            XmlWriter w = XmlWriter.Create(ms, ws);
            xml.WriteTo(w);
            // Flushing pushes the writer's buffered output into the MemoryStream before its bytes
            // are taken.
            w.Flush();
            ms.Position = 0;
            return ms.ToArray();
        }

        /// <summary>
        /// Serializes to bytes with the given encoding, then decodes them back with the same
        /// encoding, so the text keeps a declaration naming that encoding.
        /// </summary>
        public static string getXmlString(XmlDocument xml, Encoding encoding, bool makeIndents)
        {
            MemoryStream ms = new MemoryStream();
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Encoding = encoding;
            if (makeIndents)
            {
                ws.Indent = true;
                ws.IndentChars = " ";
            }
            XmlWriter w = XmlWriter.Create(ms, ws);
            xml.WriteTo(w);
            w.Flush();
            // Rewinds the stream so the reader starts at the first written byte instead of the
            // end.
            ms.Position = 0;
            StreamReader sr = new StreamReader(ms, encoding);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Добавить дочерний узел <see cref="node"/> с именем <see cref="nodeName"/>
        /// , с текстом <see cref="value"/> (если значение передано).<br />
        /// Возвращает добавленный узел
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeName"></param>
        /// <param name="value"></param>
        /// <returns></returns>

        public static XmlElement AppendNode(XmlNode node, string nodeName, string value = null)
        {
            XmlElement newNode = null;
            // A document has no OwnerDocument, so it creates its child (the root) directly.
            if (node is XmlDocument)
                newNode = (node as XmlDocument).CreateElement(nodeName);
            else
            {
                // A "prefix:name" gives an element with that prefix and an empty namespace URI.
                // For example, "ds:Sig" has prefix "ds" and local name "Sig".
                int pos = nodeName.IndexOf(":");
                if (pos > 0)
                {
                    newNode = node.OwnerDocument.CreateElement(nodeName.Substring(0, pos), nodeName.Substring(pos + 1), "");
                }
                else newNode = node.OwnerDocument.CreateElement(nodeName, node.NamespaceURI);
            }
            node.AppendChild(newNode);
            // With a null value the element is left empty; an empty string still sets InnerText.
            if (value != null)
                newNode.InnerText = value;
            return newNode;
        }

        /// <summary>
        /// Получить первый подузел по имени
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>

        public static XmlNode getFirstSubnodeByTag(XmlNode node, string nodeName)
        {
            // Searches direct children only, comparing the qualified Name exactly and
            // case-sensitively.
            foreach (XmlNode cNode in node.ChildNodes)
                if (cNode.Name == nodeName)
                    return cNode;
            return null;
        }

        public static List<XmlNode> getSubnodesByTag(XmlNode node, string nodeName)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (XmlNode cNode in node.ChildNodes)
                if (cNode.Name == nodeName)
                    nodes.Add(cNode);
            return nodes;
        }

        /// <summary>
        /// Получить первый подузел, вне зависимости от его имени
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static XmlNode getFirstSubnode(XmlNode node)
        {
            // Skips text, whitespace and comment nodes and returns the first element child, or
            // null.
            foreach (XmlNode cNode in node.ChildNodes)
                if (cNode.NodeType == XmlNodeType.Element)
                    return cNode;
            return null;
        }

        public static byte[] saveIn1251(XmlDocument xmlDoc)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // Writes an indented document with its XML declaration, encoded in Windows-1251.
            settings.Indent = true;
            settings.OmitXmlDeclaration = false;
            settings.Encoding = Encoding.GetEncoding(1251);
            MemoryStream stream = new MemoryStream();
            XmlWriter w = XmlWriter.Create(stream, settings);
            xmlDoc.WriteTo(w);
            w.Flush();
            return stream.ToArray();
        }

        public static XmlDocument loadFromBytes(byte[] bytes)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities. The
            // encoding is taken from the bytes' BOM or declaration.
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(bytes));
            return doc;
        }

        /// <summary>
        /// Сериализовать объект в массив байтов с учетом атрибутов XML-сериализации объекта<br />
        /// в формате Windows-1251
        /// </summary>
        /// <param name="obj">объект с атрибутами XML-сериализации, который нужно сериализовать</param>

        public static byte[] serialize(object obj)
        {
            // The serializer is built for the runtime type, so members of a derived type are
            // included.
            XmlSerializer ser = new XmlSerializer(obj.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.GetEncoding(1251);
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;
            MemoryStream stream = new MemoryStream();
            XmlWriter w = XmlWriter.Create(stream, settings);
            ser.Serialize(w, obj);
            w.Flush();
            return stream.ToArray();
        }

        public static string serializeToXmlString(object obj)
        {
            XmlSerializer ser = new XmlSerializer(obj.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.GetEncoding(1251);
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;
            MemoryStream stream = new MemoryStream();
            XmlWriter w = XmlWriter.Create(stream, settings);
            ser.Serialize(w, obj);
            w.Flush();
            // Rewinds before decoding the same Windows-1251 bytes back into a string.
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(1251));
            return sr.ReadToEnd();
        }


        /// <summary>
        /// Десериализовать объект из массива байтов с учетом атрибутов XmlSerializationObject<br />
        /// (в кодировке Windows-1251)
        /// </summary>
        /// <typeparam name="T">класс с атрибутами сериализации</typeparam>
        /// <param name="data">массив байтов, в кодировке Windows-1251</param>
        /// <returns></returns>

        public static T deserialize<T>(byte[] data)
        {
            // The reader detects the encoding from the bytes' BOM or XML declaration.
            XmlSerializer ser = new XmlSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(data);
            return (T)ser.Deserialize(ms);
        }

        public static bool isXml(byte[] data)
        {
            // Only data starting with "<?" counts. A document with a BOM, leading whitespace or no
            // declaration returns false.
            return data.Length > 2 && data[0] == '<' && data[1] == '?';
        }

        /// <summary>
        /// Экранирование спец. символов XML для корректного отображения
        /// </summary>
        /// <param name="s">Строка с текстом, в которой нужно дэбранировать спец. символы XML</param>
        /// <returns>строка без спец. символов</returns>
        public static string escapeXml(string s)
        {
            // '&' is replaced first so the entities added by the later replacements are not
            // escaped again. "<a&b>" becomes "&lt;a&amp;b&gt;".
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// Переименовать XML-узел
        /// </summary>
        /// <param name="node"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static XmlNode RenameNode(XmlNode node, string newName)
        {
            // Only elements can be renamed; any other node type gives null.
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement oldElem = (XmlElement)node;
                // Создаем новый элемент с новым именем, переносим в него контент
                XmlElement newElem = node.OwnerDocument.CreateElement(newName);
                // Child content is copied by re-parsing its markup text.
                newElem.InnerXml = oldElem.InnerXml;
                // Переносим атрибуты
                while (oldElem.HasAttributes)
                {
                    // Removing each attribute from the old element shrinks its collection, which
                    // ends the loop.
                    newElem.SetAttributeNode(oldElem.RemoveAttributeNode(oldElem.Attributes[0]));
                }
                // Заменяем старый элемент новым
                if (oldElem.ParentNode != null)
                    oldElem.ParentNode.ReplaceChild(newElem, oldElem);
                return newElem;
            }
            return null;
        }

        /// <summary>
        /// Скопировать узел node1 в подузел parentNode
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public static XmlNode CopyNode(XmlNode node1, XmlNode parentNode)
        {
            return CopyNode(node1, node1.Name, parentNode);
        }

        /// <summary>
        /// Скопировать узел node1 в подузел parentNode
        /// </summary>
        /// <param name="node1"></param>
        /// <param name="newNodeName"></param>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        public static XmlNode CopyNode(XmlNode node1, string newNodeName, XmlNode parentNode)
        {
            XmlDocument doc1 = node1.OwnerDocument;
            // The target document is the parent itself when the parent is a document.
            XmlDocument doc2 = parentNode is XmlDocument ? parentNode as XmlDocument : parentNode.OwnerDocument;
            // ImportNode makes a deep copy owned by the target document, which is required before
            // appending there.
            XmlNode newNode = doc2.ImportNode(node1, true);
            // The rename happens only when the requested name differs from the copied Name,
            // including its prefix.
            if (newNodeName != newNode.Name)
                newNode = RenameNode(newNode, newNodeName);
            parentNode.AppendChild(newNode);
            return newNode;
        }

        /**
         * Получить "внутренный текст" - содержимое первого тэга <nodeName>
         */
        public static string getNodeInnerText(XmlDocument xml, string nodeName)
        {
            // GetElementsByTagName searches all descendants in document order by qualified name,
            // and only the first match is used.
            XmlNodeList nl = xml.GetElementsByTagName(nodeName);
            if (nl == null || nl.Count == 0 || nl[0].InnerText == null) return "";
            return nl[0].InnerText;
        }

        public static int getNodeInnerInt(XmlDocument xml, string nodeName, int defaultValue = 0)
        {
            XmlNodeList nl = xml.GetElementsByTagName(nodeName);
            if (nl == null || nl.Count == 0 || nl[0].InnerText == null) return defaultValue;
            try
            {
                // Text that is not an integer falls through the catch to the default.
                return int.Parse(nl[0].InnerText);
            }
            catch { }
            return defaultValue;
        }

        public static bool isNodeExist(XmlDocument xml, string nodeName)
        {
            XmlNodeList nl = xml.GetElementsByTagName(nodeName);
            return !(nl == null || nl.Count == 0);
        }

        public static string escapeSpecialChars(string s)
        {
            // Converts form-feed characters into CRLF line breaks.
            return s.Replace("\x0C", "\r\n");
        }

        /// <summary>
        /// Загрузить XML-документ из файла без учёта пространств имён
        /// </summary>
        /// <param name="filename">Полное имя файла</param>
        /// <returns></returns>
        public static XmlDocument loadNoNamespace(string filename)
        {
            // The file stream is closed when loading finishes, since the document holds no
            // reference to it.
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                return loadNoNamespace(stream);
        }

        public static XmlDocument loadNoNamespace(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                // With namespace processing off, "prefix:name" is kept as a plain name and xmlns
                // attributes are treated as ordinary attributes.
                reader.Namespaces = false;
                reader.XmlResolver = null;
                doc.Load(reader);
            }
            return doc;
        }

        /// <summary>
        /// Удалить пространства имён из содержимого XML-файла и сохранить его в Windows-1251
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] removeXmlNamespace(byte[] content)
        {
            using (MemoryStream ms = new MemoryStream(content))
            {
                XmlDocument doc = loadNoNamespace(ms);
                XmlDocument doc2 = new XmlDocument();
                // The root is copied under its LocalName into a fresh document, and that document
                // is saved as indented Windows-1251.
                CopyNode(doc.DocumentElement, doc.DocumentElement.LocalName, doc2);
                return XmlUtil.saveIn1251(doc2);
            }
        }

        public static void removeAttr(XmlNode node, string attrName)
        {
            // The existence check makes removing an absent attribute a no-op.
            if (node.Attributes[attrName] != null)
                node.Attributes.Remove(node.Attributes[attrName]);
        }

        /// <summary>
        /// Быстро считать кодировку XML-файла
        /// </summary>
        /// <param name="content">содержимое XML-файла</param>
        /// <returns></returns>
        public static Encoding getXmlEncodingFast(byte[] content)
        {
            using (MemoryStream ms = new MemoryStream(content))
            using (XmlTextReader xtr = new XmlTextReader(ms))
            {
                xtr.XmlResolver = null;
                // MoveToContent reads only up to the first content node, so the rest of the
                // document is not parsed. Encoding then reflects the BOM or the declaration.
                xtr.MoveToContent();
                return xtr.Encoding;
            }
        }

        public static int getCurrentLineNum(XmlReader reader)
        {
            // Returns -1 when the reader offers no line information.
            if (reader is XmlTextReader)
                return (reader as XmlTextReader).LineNumber;
            else if (reader is IXmlLineInfo)
                return (reader as IXmlLineInfo).LineNumber;
            return -1;
        }

        public static int getCurrentLinePos(XmlReader reader)
        {
            if (reader is XmlTextReader)
                return (reader as XmlTextReader).LinePosition;
            else if (reader is IXmlLineInfo)
                return (reader as IXmlLineInfo).LinePosition;
            return -1;
        }

        /// <summary>
        /// Скопировать атрибуты узла srcNode в узел destNode
        /// </summary>
        /// <param name="srcNode"></param>
        /// <param name="destNode"></param>
        public static void copyAttrs(XmlNode srcNode, XmlNode destNode, HashSet<string> attrNames = null)
        {
            foreach (XmlAttribute a in srcNode.Attributes)
            {
                // With a name set, only attributes listed in it are copied. Each copy replaces a
                // same-named attribute on the destination.
                if (attrNames != null && !attrNames.Contains(a.Name))
                    continue;
                setAttrValue(destNode, a.Name, a.Value);
            }
        }

        /// <summary>
        /// Проверка XML по XSD-схеме: список ошибок "строка:позиция: текст" (пустой, если ошибок нет)
        /// </summary>
        public static List<string> xsdCheck(Stream xml, string xsdFile, string targetNamespace = null)
        {
            // Each error becomes "line:column: description", and the list is empty when the
            // document is valid.
            return getErrorsAsStringList(xsdCheck1(xml, xsdFile, targetNamespace));
        }

        public static List<com.rennefen.mns.formatchecker.intf.IMNSFormatError> xsdCheck1(byte[] content, string xsdFile)
        {
            // A null target namespace makes the schema set use the schema's own targetNamespace.
            return xsdCheck1(new MemoryStream(content), xsdFile, null);
        }

        /// <summary>
        /// Проверка XML по XSD-схеме: ошибки в виде ошибок формата (строка, позиция, описание)
        /// </summary>
        public static List<com.rennefen.mns.formatchecker.intf.IMNSFormatError> xsdCheck1(Stream xml, string xsdFile, string targetNamespace)
        {
            var errors = new List<com.rennefen.mns.formatchecker.intf.IMNSFormatError>();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            // предупреждение "нет схемы для элемента" (чужое пространство имен) - тоже ошибка
            settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
            using (XmlReader xsd = XmlReader.Create(xsdFile))
                settings.Schemas.Add(targetNamespace, xsd);
            // Validation errors and warnings are collected through this handler, so reading
            // continues past them and all of them are reported.
            settings.ValidationEventHandler += (s, e) => errors.Add(new com.rennefen.mns.formatchecker.MNSFormatError("",
                com.rennefen.mns.formatchecker.MNSFormatError.WRONG_VALUE, e.Message, e.Exception.LineNumber, e.Exception.LinePosition));
            try
            {
                // The loop only drives the validating reader; the content read is discarded.
                using (XmlReader r = XmlReader.Create(xml, settings))
                    while (r.Read()) { }
            }
            catch (XmlException ex)
            {
                // A well-formedness error stops reading, so it is the last error in the list.
                errors.Add(new com.rennefen.mns.formatchecker.MNSFormatError("", com.rennefen.mns.formatchecker.MNSFormatError.WRONG_STRUCT, ex.Message, ex.LineNumber, ex.LinePosition));
            }
            return errors;
        }

        public static List<string> getErrorsAsStringList(List<com.rennefen.mns.formatchecker.intf.IMNSFormatError> errors)
        {
            return errors.ConvertAll(e => e.getErrorLine() + ":" + e.getErrorCol() + ": " + e.getErrorDesc());
        }

        /// <summary>
        /// Дочерние узлы с заданным локальным именем (без учета пространства имен)
        /// </summary>
        public static List<XmlNode> getSubnodesByLocalName(XmlNode node, string localName)
        {
            // Compares LocalName, so the prefix and namespace of the children are ignored.
            List<XmlNode> res = new List<XmlNode>();
            foreach (XmlNode n in node.ChildNodes)
                if (n.LocalName == localName) res.Add(n);
            return res;
        }

        /// <summary>
        /// Текст первого узла с заданным именем или значение по умолчанию, если узла нет
        /// </summary>
        public static string getNodeInnerText(XmlDocument xml, string nodeName, string defaultValue)
        {
            XmlNodeList nodes = xml.GetElementsByTagName(nodeName);
            // An existing but empty node returns "", and `defaultValue` is used only when no node
            // matches.
            return nodes.Count > 0 ? nodes[0].InnerText : defaultValue;
        }

        public static byte[] getXmlByteArray(XmlDocument xml, Encoding encoding, bool makeIndents, string indentChars)
        {
            MemoryStream ms = new MemoryStream();
            // Disposing the writer flushes it before ToArray, and a null encoding falls back to
            // Windows-1251.
            using (XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = encoding ?? Encoding.GetEncoding(1251), Indent = makeIndents, IndentChars = indentChars }))
                xml.WriteTo(w);
            return ms.ToArray();
        }

    }
}
