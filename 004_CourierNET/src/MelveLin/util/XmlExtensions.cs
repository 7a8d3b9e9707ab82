/*
 * Lets code call XmlUtil helpers as extension methods on nodes and documents; each method only
 * forwards its arguments.
 */
using System.Text;
using System.Xml;

namespace MelveLin.util
{
    /// <summary>Методы XmlUtil в виде методов расширения узлов и документов</summary>
    public static class XmlExtensions
    {
        public static XmlElement AppendNode(this XmlNode node, string nodeName, string value = null)
        {
            return XmlUtil.AppendNode(node, nodeName, value);
        }

        public static void setAttrValue(this XmlNode node, string attrName, string attrValue)
        {
            XmlUtil.setAttrValue(node, attrName, attrValue);
        }

        /// <summary>
        /// A null encoding and makeIndents false are passed to XmlUtil unchanged, so its own
        /// defaults decide the output.
        /// </summary>
        public static byte[] getXmlByteArray(this XmlDocument xml, Encoding encoding = null, bool makeIndents = false)
        {
            return XmlUtil.getXmlByteArray(xml, encoding, makeIndents);
        }
    }
}
