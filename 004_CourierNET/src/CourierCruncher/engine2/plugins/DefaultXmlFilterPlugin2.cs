/*
 * Default XML filter plugin: decides which tags are candidates for filtering and copies accepted
 * tag fragments into a new document. Only tags whose name equals filterableTagName are reported as
 * filterable by name; in this class preFilter and isTagNeeded accept everything and the node-based
 * filterability check and filter form are disabled. appendIfTagNeeded parses each fragment into
 * the shared work document, so each call replaces its previous content.
 */
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.DB;
using System;
using System.Windows.Forms;
using System.Xml;

namespace Courier.NET.engine
{
    public class DefaultXmlFilterPlugin2 : GenericDocPlugin, IXMLFilterPlugin2
    {
        /// <summary>
        /// Тег, используемый по умолчанию для фильтрации
        /// </summary>
        public String filterableTagName = "";

        /// <summary>
        /// Reused for every parsed fragment, which keeps nodes from an earlier call from being
        /// valid after the next one.
        /// </summary>
        protected XmlDocument work = new XmlDocument();

        public bool isTagFilterable(string tagName)
        {
            // With the default empty tag name, only an empty name counts as filterable.
            return tagName == filterableTagName;
        }

        protected virtual bool preFilter(string outerXml)
        {
            return true;
        }

        /// <summary>
        /// Разбирает тег и, если он проходит фильтрацию, копирует его в родительский узел.
        /// </summary>
        /// <param name="parentNode">'новый документ'</param>
        /// <param name="outerXml"></param>
        public XmlNode appendIfTagNeeded(XmlNode parentNode, string outerXml)
        {
            // The raw text is checked before parsing so a subclass can reject a fragment without
            // the cost of loading it.
            if (!preFilter(outerXml))
                return null;
            
            
            work.LoadXml(outerXml);

                if (!isTagNeeded(work.DocumentElement))
                    return null;

            // Copies the root element under the same name into parentNode and returns the copy;
            // rejected fragments return null.
            return XmlUtil.CopyNode(work.DocumentElement, work.DocumentElement.Name, parentNode);
        }

        public bool isTagNeeded(XmlNode node)
        {
            return true;
        }

        public bool isTagFilterable(XmlNode node)
        {
            return false;
        }

        public bool showFilterForm()
        {
            return false;
        }
    }
}
