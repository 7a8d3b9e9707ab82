using System.Xml;

namespace MelveLin.util
{
    /// <summary>
    /// Помощники XmlUtil в виде методов расширения узла
    /// </summary>
    public static class XmlNodeExtensions
    {
        /// <summary>Первый дочерний узел с заданным именем или null</summary>
        public static XmlNode getFirstSubnodeByTag(this XmlNode node, string nodeName)
        {
            return XmlUtil.getFirstSubnodeByTag(node, nodeName);
        }

        /// <summary>Добавляет дочерний элемент (со значением) и возвращает его</summary>
        public static XmlElement AppendNode(this XmlNode node, string nodeName, string value = null)
        {
            return XmlUtil.AppendNode(node, nodeName, value);
        }

        public static void setAttrValue(this XmlNode node, string attrName, string attrValue)
        {
            XmlUtil.setAttrValue(node, attrName, attrValue);
        }
    }
}
