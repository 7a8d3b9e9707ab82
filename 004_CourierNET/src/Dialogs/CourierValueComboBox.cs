using System.Xml;
using MelveLin.util;
using Courier.NET.GUI;

namespace Courier.NET.VisualComponents {
	/// <summary>
	/// Представляет выпадающий список CourierComboBox,
	/// хранящий строковые значения и сохраняющий их в XML (в отличие от CourierComboBox,
	/// который сохраняет порядковый номер выбранного элемента).
	/// </summary>	
	public class CourierValueComboBox : CourierComboBox {
        public override XmlNode writeToXML(XmlNode parent) {
            XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);
			// Stores the selected item's value, or empty text when nothing is selected. Every item
			// must be a TextAndValueItem or the cast throws.
			node.InnerText = SelectedItem != null ? ((TextAndValueItem)SelectedItem).value : "";
            if (IsDocHeader) XmlUtil.setAttrValue(node, "header", "true");
			return node;
		}
		
		public override void readFromXML(XmlNode node) {
            foreach (object item in Items) {
                TextAndValueItem ti = (TextAndValueItem)item;
                // The first matching value wins. If nothing matches, the previous selection stays.
                if (ti.value == node.InnerText) {
                    SelectedItem = ti;
                    break;
                }
            }
		}
	}
}
