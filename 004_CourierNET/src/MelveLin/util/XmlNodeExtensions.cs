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
    }
}
