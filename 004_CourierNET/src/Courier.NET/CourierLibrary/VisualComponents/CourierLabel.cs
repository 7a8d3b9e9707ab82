/*
 * A label used as a form field whose value is its text. Internal XML stores the text in the
 * component node and adds header="true" when IsDocHeader is set. External output writes the value
 * either as an attribute of the parent or as a new element, unless a GenerateExternalXml handler
 * supplies a node. check skips disabled labels and otherwise runs the shared checkField and then
 * CustomCheck.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using MelveLin.util;
using Courier.NET.GUI;
using System.ComponentModel;

namespace Courier.NET.VisualComponents {
    /**
     * Надпись на форме, отображающая однострочный текст поддерживающая сериализацию/десериализацию
     * а также генерацию по внешнему формату
     */
    public class CourierLabel : Label, ICourierVisualComponent {

        public ICourierDocumentBaseForm form { get; set; }

        protected string xmlTagName;

        #region ICourierVisualComponent Members


        public void init(ICourierDocumentBaseForm form) { //< form - форма документа
            this.form = form;
        }

        [Category("Курьер")]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName {
            // Falls back to Name + "_" + ExternalXMLField when no tag name was set, for example
            // "lblTotal_Sum".
            get {
                return String.IsNullOrWhiteSpace(xmlTagName) ? this.Name + "_" + ExternalXMLField : xmlTagName;
            }
            set {
                this.xmlTagName = value;
            }
        }

        [Category("Курьер")]
        [Description("Паттерн RegExp для проверки значения")]
        public string CheckPattern { get; set; }

        [Category("Курьер")]
        [Description("Убирать хвостовые и лидирующие пробелы")]
        public bool TrimTextValue { get; set; }

        [Category("Курьер")]
        [Browsable(false)]
        public bool DontCheckEmpty { get; set; }

        [Category("Курьер")]
        [Description("Добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки)")]
        public bool IsDocHeader { get; set; }
        [Category("Курьер")]
        [Description("Используется для запоминания значения в настройках программы (Properties)")]
        public string DefaultProperty { get; set; }
        [Category("Курьер")]
        [Description("Краткое описание поля")]
        public string Description { get; set; }
        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]
        public string ToolTipText { get; set; }

        /// <summary>
        /// With TrimTextValue set, saving also trims the displayed Text itself, not just the stored
        /// copy.
        /// </summary>
        public XmlNode writeToXML(XmlNode parent) {
            XmlNode curNode = VisualComponentUtils.createComponentXmlNode(this, parent);
            if (TrimTextValue)
                this.Text = this.Text.Trim();
            curNode.InnerText = this.Text;
            if (IsDocHeader)
                XmlUtil.setAttrValue(curNode, "header", "true");
            return curNode;
        }

        public void readFromXML(XmlNode node) {
            // The text is restored as stored, without trimming.
            this.Text = node.InnerText;
        }

        /// <summary>
        /// Trimming here affects only the returned string; Text keeps its spaces.
        /// </summary>
        public string getValue() {
            try {
                if (TrimTextValue)
                    return this.Text.Trim();
                else
                    return this.Text;
            } catch {
                return ""; //< в таком случае не сработает ни одна проверка на ошибки
            }
        }

        /// <summary>
        /// Null and empty both become "", and trimming is then applied to Text when TrimTextValue
        /// is set.
        /// </summary>
        public void setValue(string value) {
            if (!String.IsNullOrEmpty(value))
                this.Text = value;
            else
                this.Text = "";
            if (TrimTextValue)
                this.Text = this.Text.Trim();
        }

        // булево свойство "обязательное поле"
        [Category("Курьер")]
        [Description("Обязано ли поле иметь непустое значение")]
        public bool Required { get; set; }
        [Category("Курьер")]
        [Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool IsExternalXMLAttr { get; set; }
        [Category("Курьер")]
        [Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }
        [Category("Курьер")]
        [Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool ExternalXMLWriteEmpty { get; set; }


        bool ICourierVisualComponent.Enabled {
            get { return Enabled; }
            set { Enabled = value; }
        }

        #endregion

        public delegate XmlNode GenerateXMLEventHandler(object sender, System.Xml.XmlNode parent);
        public event GenerateXMLEventHandler GenerateExternalXml;

        /// <summary>
        /// A handler that returns a node replaces the default output; null falls back to
        /// writeToExternalXML1.
        /// </summary>
        public XmlNode writeToExternalXML(XmlNode parent) {
            if (GenerateExternalXml != null) {
                XmlNode node = GenerateExternalXml(this, parent);
                if (node != null)
                    return node;
            }
            return writeToExternalXML1(parent);
        }

        public XmlNode writeToExternalXML1(XmlNode parent) {
            // Without an external name nothing is written and parent is returned.
            if (String.IsNullOrEmpty(ExternalXMLField))
                return parent;

            // In attribute mode an empty value is written only when ExternalXMLWriteEmpty is set,
            // and parent is returned.
            if (IsExternalXMLAttr) {
                if (ExternalXMLWriteEmpty || getValue() != "")
                    parent.setAttrValue(ExternalXMLField, getValue());
                return parent;
            }

            // In element mode the element is always added, even for an empty value, and the new
            // element is returned.
            XmlElement node1 = parent.AppendNode(ExternalXMLField);
            node1.InnerText = getValue();
            return node1;
        }

        public bool check(out string errorMessage) {
            errorMessage = "";
            // A disabled label always passes, with an empty message.
            if (!this.Enabled)
                return true;

            if (!VisualComponentUtils.checkField(this, out errorMessage, true))
                return false;

            // The handler's result becomes the result of check, and its message replaces
            // errorMessage.
            if (CustomCheck != null)
                return CustomCheck(this, out errorMessage);

            return true;
        }

        public event CheckFieldEventHandler CustomCheck;

        protected bool required = false;
    }
}
