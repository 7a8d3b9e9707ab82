using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.GUI;
using MelveLin.util;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Флажок формы документа: внутренняя сериализация true/false, внешняя (по формату) - 1/0, как у CourierRadioButton.
    /// </summary>
    public class CourierCheckBox : CheckBox, ICourierVisualComponent
    {
        private string xmlTagName;
        private ToolTip tooltip;

        public ICourierDocumentBaseForm form { get; set; }
        [Category("Курьер")]
        public string XmlTagName
        {
            get { return string.IsNullOrWhiteSpace(xmlTagName) ? Name + "_" + ExternalXMLField : xmlTagName; }
            set { xmlTagName = value; }
        }
        [Category("Курьер")] public string CheckPattern { get; set; }
        [Category("Курьер")] public bool DontCheckEmpty { get; set; }
        [Category("Курьер")] public bool IsDocHeader { get; set; }
        [Category("Курьер")] public string Description { get; set; }
        [Category("Курьер")] public string ToolTipText { get; set; }
        [Category("Курьер")] public bool Required { get; set; }
        [Category("Курьер")] public bool IsExternalXMLAttr { get; set; }
        [Category("Курьер")] public string ExternalXMLField { get; set; }
        [Category("Курьер")] public bool ExternalXMLWriteEmpty { get; set; }

        public event CheckFieldEventHandler CustomCheck;

        public void init(ICourierDocumentBaseForm form)
        {
            this.form = form;
            if (tooltip == null) tooltip = VisualComponentUtils.generateTooltipForComponent(this);
            else VisualComponentUtils.updateToolTipForComponent(this, this, tooltip);
        }

        public XmlNode writeToXML(XmlNode parent)
        {
            XmlNode me = VisualComponentUtils.createComponentXmlNode(this, parent);
            me.InnerText = Checked ? "true" : "false";
            if (IsDocHeader) XmlUtil.setAttrValue(me, "header", "true");
            return me;
        }

        public void readFromXML(XmlNode node)
        {
            bool b;
            if (bool.TryParse(node.InnerText, out b)) Checked = b;
        }

        public string getValue() { return Checked.ToString(); }

        public void setValue(string value) { Checked = "true".Equals(value, StringComparison.InvariantCultureIgnoreCase); }

        public XmlNode writeToExternalXML(XmlNode parent)
        {
            if (string.IsNullOrEmpty(ExternalXMLField)) return parent;
            string text = Checked ? "1" : "0";
            if (!IsExternalXMLAttr) return XmlUtil.AppendNode(parent, ExternalXMLField, text);
            if (ExternalXMLWriteEmpty || Checked) XmlUtil.setAttrValue(parent, ExternalXMLField, text);
            return parent;
        }

        public bool check(out string errorMessage)
        {
            errorMessage = "";
            return CustomCheck == null || CustomCheck(this, out errorMessage);
        }

        protected override void Dispose(bool disposing)
        {
            if (tooltip != null && form != null) VisualComponentUtils.disposeOfToolTip(form, tooltip);
            base.Dispose(disposing);
        }
    }
}
