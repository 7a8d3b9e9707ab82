/*
 * Rebuilds an XML document from a stream while a plugin drops or keeps repeated elements, and it
 * counts how many were kept. filterXmlStream reads node by node and copies each element and its
 * attributes under the current node. It calls closeTag when an element ends, and closeTag asks an
 * IXMLFilterPlugin whether to remove that element. filterXmlStream1 hands each filterable element
 * to an IXMLFilterPlugin2 as raw outer XML and lets the plugin decide what to append. Both throw
 * ExceptionNds once the kept count passes maxFilterTags. With mainDocNode given, the content is
 * merged into that node's existing document.
 */
using System;
using System.Xml;
using System.IO;
using Courier.NET.engine;
using MelveLin.util;
using Courier.NET.GUI;

namespace Courier.NET.Utils {
    public class XmlTagFilterUtil {

        /// <summary>
        /// Used only to name the file in the too-many-elements error message.
        /// </summary>
        private string filename;

        public XmlTagFilterUtil() {            
            // Read from the "ндс2015" settings section with a default of 200; a non-numeric value
            // makes Int32.Parse throw in the constructor.
            string maxTagsS = CourierEngine.Instance.getSetting("ндс2015", "maxFilterTags", "200");
            maxFilterTags = Int32.Parse(maxTagsS);
        }

        /// <summary>
        /// Counters for the last run: TagsCount counts filterable elements seen and
        /// FilteredTagsCount counts those kept; only the filterXmlTags overloads reset them.
        /// </summary>
        public int TagsCount = 0;
        public int FilteredTagsCount = 0;

        public int maxFilterTags { get; set; }

        public void setMaxFilterTags(int i) {
            maxFilterTags = i;
        }

        public void setFilename(string s) {
            filename = s;
        }

        /// <summary>
        /// Формирует структуру XML документа, фильтруя теги нужного типа через плагины интерфеса IXMLFilterPlugin.
        /// </summary>
        /// <param name="filename">Имя XML документа на диске</param>
        /// <returns></returns>
        public XmlDocument filterXmlTags(string filename, IXMLFilterPlugin filter, XmlNode mainDocNode = null) {
            // Stored before parsing so the limit error names this file.
            this.filename = filename;
            TagsCount = 0;            
            FilteredTagsCount = 0;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                return filterXmlStream(fs, filter, mainDocNode);
            }
        }

        public XmlDocument filterXmlTags1(string filename, IXMLFilterPlugin2 filter, XmlNode mainDocNode = null)
        {
            this.filename = filename;
            TagsCount = 0;
            FilteredTagsCount = 0;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                return filterXmlStream1(fs, filter, filename, mainDocNode);
            }
        }

        /// <summary>
        /// Does not set filename, so a limit error here names whichever file was used last, or
        /// none.
        /// </summary>
        public XmlDocument filterXmlTags(byte[] content, IXMLFilterPlugin filter, XmlNode mainDocNode = null) {
            TagsCount = 0;            
            FilteredTagsCount = 0;
            using (MemoryStream fs = new MemoryStream(content)) {
                return filterXmlStream(fs, filter, mainDocNode);
            }
        }

        /// <summary>
        /// Формирует структуру XML документа, фильтруя теги нужного типа через плагины интерфеса IXMLFilterPlugin
        /// </summary>
        /// <param name="fs">Потоковый доступ к XML документу</param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public XmlDocument filterXmlStream(Stream fs, IXMLFilterPlugin filter, XmlNode mainDocNode = null) {
            // When merging, doc is the owner document of mainDocNode, and new elements start under
            // mainDocNode itself.
            bool mainNodeUsed = mainDocNode != null;
            XmlDocument doc = mainDocNode == null ? new XmlDocument() : mainDocNode.OwnerDocument;
            XmlNode currNode = null;
            if (mainDocNode != null) currNode = mainDocNode;

            XmlReader reader = XmlReader.Create(fs);
            while (reader.Read()) {

                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        string name = reader.Name;
                        // если используем существующий файл info.xml, то для файла приложения будет привязан главный узел документа
                        if (mainNodeUsed) {
                            // In merge mode, the "Файл" element is not copied; its children go
                            // directly under the existing root element.
                            if (name == "Файл") {
                                currNode = doc.DocumentElement;
                                break;
                            }
                            // "Документ" is mapped onto mainDocNode and, like "Файл", is not
                            // copied; the end tags of both still call closeTag, which moves to the
                            // parent of the mapped node.
                            if (name == "Документ") {
                                currNode = mainDocNode;
                                while (reader.MoveToNextAttribute()) // read the attributes.
                                {
                                    // Only attributes that mainDocNode lacks or has empty are
                                    // filled from the stream; existing values win.
                                    if (XmlUtil.getAttrValue(currNode, reader.Name, "") == "")
                                        XmlUtil.setAttrValue(currNode, reader.Name, reader.Value);
                                }
                                break;
                            }
                        }

                        //добавляем новый тэг в дерево в зависимости контекста, определяемого текущим узлом
                        if (currNode == null) {
                            currNode = XmlUtil.AppendNode(doc, name);
                        } else {
                            currNode = XmlUtil.AppendNode(currNode, name);
                        }
                        // Captured before attributes are visited, because on an attribute node
                        // IsEmptyElement is always false.
                        bool isempty = reader.IsEmptyElement;
                        while (reader.MoveToNextAttribute()) {
                            XmlUtil.setAttrValue(currNode, reader.Name, reader.Value);
                        }
                        // Self-closing elements produce no EndElement, so they are closed here at
                        // once; otherwise the next element would nest inside them.
                        if (isempty) {
                            currNode = closeTag(filter, currNode);
                        }
                        break;

                    case XmlNodeType.Text:
                        // добавляем текст к текущему тэгу
                        currNode.InnerText += reader.Value;
                        break;

                    case XmlNodeType.EndElement:
                        // когда закрывается тэг, переходим на уровень выше и устанавливаем текущим соответствующий тэг
                        currNode = closeTag(filter, currNode);
                        break;
                }
            }
            return doc;
        }

        /// <summary>
        /// Формирует структуру XML документа, фильтруя теги нужного типа через плагины интерфеса IXMLFilterPlugin
        /// </summary>
        /// <param name="fs">Потоковый доступ к XML документу</param>
        /// <param name="filter"></param>
        /// <param name="fn"></param>
        /// <returns></returns>
        public XmlDocument filterXmlStream1(Stream fs, IXMLFilterPlugin2 filter, string fn, XmlNode mainDocNode = null) {
            RennefenLogger.info("Фильтрация через IXMLFilterPlugin2");
            this.filename = fn;
            bool mainNodeUsed = mainDocNode != null;
            XmlDocument doc = mainDocNode == null ? new XmlDocument() : mainDocNode.OwnerDocument;
            XmlNode currNode = null;
            if (mainDocNode != null) currNode = mainDocNode;
            XmlReader reader = XmlReader.Create(fs);
            bool outerread = false;
            // ReadOuterXml already leaves the reader on the node after the consumed element, so
            // outerread skips one Read() and that node is still processed.
            while (outerread || reader.Read()) {
                outerread = false;

                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        string name = reader.Name;
                        // если используем существующий файл info.xml, то для файла приложения будет привязан главный узел документа
                        if (mainNodeUsed) {
                            if (name == "Файл") {
                                currNode = doc.DocumentElement;
                                break;
                            }
                            if (name == "Документ") {
                                currNode = mainDocNode;
                                while (reader.MoveToNextAttribute()) // read the attributes.
                                {
                                    if (XmlUtil.getAttrValue(currNode, reader.Name, "") == "")
                                        XmlUtil.setAttrValue(currNode, reader.Name, reader.Value);
                                }
                                break;
                            }
                        }
                        // Filterable elements are decided by name only; at the top level, where
                        // there is no current node, they are copied like any other element.
                        if (filter.isTagFilterable(name) && currNode != null) {
                            string xml = reader.ReadOuterXml();
                            outerread = true;
                            TagsCount++;
                            // The plugin receives the whole element as a string and returns the
                            // appended node, or null if it dropped it; only non-null results count
                            // as kept.
                            XmlNode n = filter.appendIfTagNeeded(currNode, xml);
                            if (n != null) {
                                FilteredTagsCount++;
                                // The check comes right after each kept element, so with the
                                // default limit of 200, the 201st kept element throws.
                                if (FilteredTagsCount > maxFilterTags) {
                                    string err = string.Format("Слишком много данных для визуализации в файле приложения <{0}>. Количество отображаемых повторяющихся элементов в файле не может быть больше {1} (согласно текущим настройкам). Уменьшите количество отображаемых данных с помощью фильтра.", Path.GetFileName(filename), maxFilterTags);
                                    RennefenLogger.info(err);
                                    throw new ExceptionNds(err);
                                }
                            }
                        } else {
                            //добавляем новый тэг в дерево в зависимости контекста, определяемого текущим узлом
                            XmlElement n = XmlUtil.AppendNode(currNode == null ? doc : currNode, name);
                            bool isempty = reader.IsEmptyElement;
                            while (reader.MoveToNextAttribute()) {
                                XmlUtil.setAttrValue(n, reader.Name, reader.Value);
                            }
                            // Empty elements are attached but not entered, since no EndElement
                            // will follow to step back out.
                            if (!isempty) {
                                currNode = n;
                            }
                        }
                        break;

                    case XmlNodeType.Text:
                        // добавляем текст к текущему тэгу
                        currNode.InnerText += reader.Value;
                        break;

                    // Moves up one level; the null check keeps a stray end tag from failing before
                    // any element exists.
                    case XmlNodeType.EndElement:
                        // когда закрывается тэг, переходим на уровень выше и устанавливаем текущим соответствующий тэг
                        if (currNode != null)
                            currNode = currNode.ParentNode;
                        break;
                }
            }
            return doc;
        }

        private XmlNode closeTag(IXMLFilterPlugin filter, XmlNode currNode) {
            // The parent is taken before RemoveChild, since a removed node no longer has one.
            XmlNode parent = currNode.ParentNode;
            // A null filter keeps every element, so the method then just copies the XML.
            if (filter != null && filter.isTagFilterable(currNode)) {
                TagsCount++;
                if (!filter.isTagNeeded(currNode)) {
                    parent.RemoveChild(currNode);
                } else {
                    FilteredTagsCount++;
                }

                // Dropped elements do not raise FilteredTagsCount, so only kept elements can
                // trigger the limit.
                if (FilteredTagsCount > maxFilterTags) {
                    string err = string.Format("Слишком много данных для визуализации в файле приложения <{0}>. Количество отображаемых повторяющихся элементов в файле не может быть больше {1} (согласно текущим настройкам). Уменьшите количество отображаемых данных с помощью фильтра.", Path.GetFileName(filename), maxFilterTags);
                    RennefenLogger.info(err);
                    throw new ExceptionNds(err);
                }
            }
            currNode = parent;
            return currNode;
        }
    }
}
