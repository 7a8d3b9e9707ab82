/*
 * A CheckBox that takes part in document forms through ICourierVisualComponent, with its value
 * always the string "1" or "0". That value is the text of its own node in the form's internal XML.
 * When ExternalXMLField is set, it also goes to the external XML as an attribute or a child
 * element. init stores the owning form and creates the tooltip, which Dispose later releases
 * through the same form. Validation passes for a disabled box and otherwise rests entirely on the
 * optional CustomCheck handler; CheckPattern and Required are not read by this class.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.GUI;
using MelveLin.util;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Флажок Курьера: значение "1"/"0" во внутреннем XML формы и во внешнем XML (тэг или атрибут, xs:boolean).
    /// </summary>
    public class CourierCheckBox : CheckBox, ICourierVisualComponent
    {
        /// <summary>
        /// Created in init. Dispose releases it only when set, so a box that was never initialized
        /// skips that step.
        /// </summary>
        public ToolTip TooltipBaloon = null;

        public ICourierDocumentBaseForm form { get; set; }

        public void init(ICourierDocumentBaseForm form)
        {
            this.form = form;
            TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Паттерн RegExp для проверки значения")]
        public string CheckPattern { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Browsable(false)]
        public bool DontCheckEmpty { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Добавлять ли значение в таблицу DocHeaders")]
        public bool IsDocHeader { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Краткое описание поля")]
        public string Description { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Полное описание поля для подсказки")]
        public string ToolTipText { get; set; }

        /// <summary>у флажка значение есть всегда ("0" тоже значение): обязательность проверкой не требует отметки</summary>
        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Обязано ли поле иметь непустое значение")]
        public bool Required { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool IsExternalXMLAttr { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool ExternalXMLWriteEmpty { get; set; }

        public string getValue()
        {
            return Checked ? "1" : "0";
        }

        public void setValue(string value)
        {
            value = (value ?? "").Trim();
            // After trimming, "1" or "true" in any letter case checks the box. Anything else
            // unchecks it, including null, empty and "0": " TRUE " checks, "yes" unchecks.
            Checked = value == "1" || value.ToLower() == "true";
        }

        public XmlNode writeToXML(XmlNode parent)
        {
            XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);
            node.InnerText = getValue();
            // The header attribute, marking the value for the DocHeaders table, is added only when
            // IsDocHeader is set.
            if (IsDocHeader) XmlUtil.setAttrValue(node, "header", "true");
            return node;
        }

        public void readFromXML(XmlNode node)
        {
            // Only the inner text is read back; the header attribute is ignored on load.
            setValue(node.InnerText);
        }

        public XmlNode writeToExternalXML(XmlNode parent)
        {
            // Without an external field name nothing is written, and the parent is returned
            // unchanged.
            if (string.IsNullOrEmpty(ExternalXMLField)) return parent;
            if (IsExternalXMLAttr)
            {
                // In attribute mode the value goes onto the parent, which is returned. Element
                // mode returns the new child instead.
                XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());
                return parent;
            }
            XmlElement node = XmlUtil.AppendNode(parent, ExternalXMLField);
            node.InnerText = getValue();
            return node;
        }

        public bool check(out string errorMessage)
        {
            errorMessage = "";
            // A disabled box always passes, leaving errorMessage empty.
            if (!Enabled) return true;
            // With several handlers subscribed, the return value and message come from the last
            // one invoked.
            return CustomCheck == null || CustomCheck(this, out errorMessage);
        }

        public event CheckFieldEventHandler CustomCheck;

        protected override void Dispose(bool disposing)
        {
            if (TooltipBaloon != null) VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
            base.Dispose(disposing);
        }
    }
}
