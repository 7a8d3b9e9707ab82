using System.Xml;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Форма редактирования строки таблицы (CourierGridView): строка хранит заполнение формы как XML,
    /// во внешний XML строка пишется полями этой формы.
    /// </summary>
    public class GridRowSubForm : CourierDocumentBaseForm
    {
        /// <summary>заполнить поля из XML строки без показа формы (для выгрузки во внешний XML)</summary>
        public virtual void loadFromXMLNoGUI(XmlNode rowNode)
        {
            VisualComponentUtils.resetControlsValue(this);
            loadFromXML(rowNode);
        }

        /// <summary>записать поля формы во внешний XML строки</summary>
        public virtual void generateXmlForTransport(XmlNode rowNode)
        {
            VisualComponentUtils.writeXMLForTransport(this, rowNode);
        }
    }
}
