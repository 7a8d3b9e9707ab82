/*
 * Extends MaskedTextBox into a Courier form field that keeps its own check pattern, required flag,
 * description and tooltip. It serialises Text both to internal XML under XmlTagName and to an
 * external layout driven by ExternalXMLField. init must be called with the owning form: it hooks
 * self-highlighting on edits, sets the non-required background and creates or refreshes the
 * tooltip. CourierMaskedLabeledEdit forwards its field properties to an instance of this class.
 * When it is created at run time with empty Text, it can prefill itself from the CourierEngine
 * property named by DefaultProperty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using MelveLin.util;
using Courier.NET.engine;
using Courier.NET.GUI;

namespace Courier.NET.VisualComponents
{
    public class CourierMaskedTextBox : MaskedTextBox, ICourierVisualComponent
    {
        /// <summary>
        /// Set by init and passed to disposeOfToolTip in Dispose.
        /// </summary>
        public ICourierDocumentBaseForm form { set; get; }

        /// <summary>
        /// Created by init when still null, otherwise refreshed there; disposed in Dispose.
        /// </summary>
        public ToolTip TooltipBaloon = null;
        protected String xmlTagName;
        /// <summary>
        /// Background restored when Required is switched on; non-required fields get
        /// CourierTextBox.NOT_REQUIRED_BGCOLOR instead.
        /// </summary>
        protected System.Drawing.Color OrigBackColor = Color.White;
        private String checkPattern;
        protected Boolean required = false;
        protected String description;

        public void init(ICourierDocumentBaseForm form)
        {
            this.form = form;
            // Each call to init adds another handler, so highlighting runs once per call made.
            this.TextChanged += new EventHandler(CourierTextBox_TextChanged);

            // Only the non-required colour is set here; a required box keeps its current
            // background.
            if (!this.Required)
                this.BackColor = CourierTextBox.NOT_REQUIRED_BGCOLOR;

            if (this.TooltipBaloon == null)
                this.TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
            else
                VisualComponentUtils.updateToolTipForComponent(this, this, this.TooltipBaloon);
        }

        /// <summary>
        /// Inside a CourierLabeledEdit the parent does the highlighting; with no parent or any
        /// other parent type, including CourierMaskedLabeledEdit, the box highlights itself.
        /// </summary>
        void CourierTextBox_TextChanged(object sender, EventArgs e)
        {
            if (this.Parent == null || !(this.Parent is CourierLabeledEdit))
                checkValueWithHighlight();
        }

        /// <summary>
        /// Main colour when there is nothing to check or Text is empty; red when checkField (called
        /// with false) or CustomCheck rejects the value, CustomCheck being asked only after
        /// checkField passes.
        /// </summary>
        public void checkValueWithHighlight()
        {
            if (string.IsNullOrEmpty(CheckPattern) &&
               CustomCheck == null)
            {
                this.ForeColor = MelveLin.GUI.CustomColorPalette.MainForeColor; return;
            }

            if (Text.Length == 0)
            {
                ForeColor = MelveLin.GUI.CustomColorPalette.MainForeColor; return;
            };

            String errorMessage;
            var result = VisualComponentUtils.checkField(this, out errorMessage, false);
            if (result && CustomCheck != null)
                result = CustomCheck(this, out errorMessage);

            if (result)
                this.ForeColor = MelveLin.GUI.CustomColorPalette.MainForeColor;
            else
                this.ForeColor = Color.Red;
        }

        [Category("Курьер")]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public String XmlTagName
        {
            get
            {
                // A blank name is derived as Name + "_" + ExternalXMLField, for example
                // "dateEdit_Date"; with ExternalXMLField null it becomes "dateEdit_".
                return string.IsNullOrWhiteSpace(xmlTagName)? this.Name + "_" + ExternalXMLField: xmlTagName;
            }
            set
            {
                xmlTagName = value;
            }
        }

        [Category("Курьер")]
        [Description("Паттерн RegExp для проверки значения")]
        public String CheckPattern
        {
            get
            {
                return checkPattern;
            }
            set
            {
                checkPattern = value;
                // Recolours at once so the new pattern applies to the current text.
                checkValueWithHighlight();
            }
        }

        [Category("Курьер")]
        [Description("Убирать хвостовые и лидирующие пробелы")]
        public Boolean TrimTextValue { get; set; }

        [Category("Курьер")]
        [Browsable(false)]
        public Boolean DontCheckEmpty { get; set; }

        // добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки) 
        [Category("Курьер")]
        [Description("Добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки)")]
        public Boolean IsDocHeader { get; set; }

        [Category("Курьер")]
        [Description("Используется для запоминания значения в настройках программы (Properties)")]
        public string DefaultProperty { get; set; }

        [Category("Курьер")]
        [Description("Краткое описание поля")]
        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                // The tooltip is refreshed only after init has created it.
                if (TooltipBaloon != null)
                    VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
            }
        }

        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]
        public String ToolTipText { get; set; }

        public XmlNode writeToXML(XmlNode parent)
        {
            // The helper builds the node; trimming happens before InnerText is set, so the stored
            // text and the box match.
            XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);

            if (TrimTextValue)
                this.Text = this.Text.Trim();

            node.InnerText = Text;
            if (IsDocHeader)
                XmlUtil.setAttrValue(node, "header", "true");
            return node;
        }

        public void readFromXML(XmlNode node)
        {
            // Sets Text straight from the node, without trimming.
            this.Text = node.InnerText;
        }

        public string getValue()
        {
            // Only the returned value is trimmed; any exception gives "".
            try
            {
                if (TrimTextValue)
                    return this.Text.Trim();
                return this.Text;
            }
            catch
            {
                return "";
            }
        }

        public void setValue(string value)
        {
            // Null or empty clears the box; the trim then applies to whatever was stored.
            if (!string.IsNullOrEmpty(value))
                this.Text = value;
            else this.Text = "";

            if (TrimTextValue)
                this.Text = this.Text.Trim();
        }

        [Category("Курьер")]
        [Description("Обязано ли поле иметь непустое значение")]
        public bool Required
        {
            get
            {
                return required;
            }
            set
            {
                required = value;
                // Required fields use OrigBackColor (white unless changed), the others
                // NOT_REQUIRED_BGCOLOR; the tooltip is refreshed once it exists.
                this.BackColor = this.Required ? this.OrigBackColor : CourierTextBox.NOT_REQUIRED_BGCOLOR;
                if (TooltipBaloon != null)
                    VisualComponentUtils.updateToolTipForComponent(this, this, this.TooltipBaloon);
            }
        }

        [Category("Курьер")]
        [Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
        public Boolean IsExternalXMLAttr { get; set; }

        [Category("Курьер")]
        [Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }

        [Category("Курьер")]
        [Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
        public Boolean ExternalXMLWriteEmpty { get; set; }

        public event GenerateXMLEventHandler GenerateExternalXml;

        public event CheckFieldEventHandler CustomCheck;

        public delegate XmlNode GenerateXMLEventHandler(object sender, XmlNode parent);

        /// <summary>
        /// A handler that returns a node replaces the default output; no handler or a null result
        /// uses writeToExternalXML1.
        /// </summary>
        public XmlNode writeToExternalXML(XmlNode parent)
        {
            if (GenerateExternalXml != null)
            {
                var newNode = GenerateExternalXml(this, parent);
                if (newNode != null) return newNode;
            }
            return writeToExternalXML1(parent);
        }

        protected XmlNode writeToExternalXML1(XmlNode parent)
        {
            // Without ExternalXMLField nothing is written and parent is returned.
            if (String.IsNullOrEmpty(ExternalXMLField))
                return parent;

            if (IsExternalXMLAttr)
            {
                // Attribute mode writes the value onto parent, an empty one only with
                // ExternalXMLWriteEmpty, and returns parent.
                if (ExternalXMLWriteEmpty || getValue() != "")
                    XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());
                return parent;
            }
            else
            {
                // Element mode appends a child holding the value and returns it; an empty value
                // without ExternalXMLWriteEmpty adds nothing.
                if (ExternalXMLWriteEmpty ||
                    getValue() != "")
                {
                    var newNode = XmlUtil.AppendNode(parent, ExternalXMLField);
                    newNode.InnerText = getValue();
                    return newNode;
                }
                else return parent;
            }
        }

        /// <summary>
        /// A disabled box passes with an empty message; otherwise checkField must pass and
        /// CustomCheck, if set, decides the rest.
        /// </summary>
        public bool check(out String errorMessage)
        {
            errorMessage = "";
            if (!this.Enabled)
                return true;

            if (!VisualComponentUtils.checkField(this, out errorMessage, true))
                return false;

            if (CustomCheck != null)
                return CustomCheck(this, out errorMessage);

            return true;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // At design time no engine properties are read.
            if (DesignMode) return;

            // Prefill only when a key is set and the user or the XML has not already filled the
            // box.
            if (!string.IsNullOrEmpty(this.DefaultProperty) &&
                string.IsNullOrEmpty(this.Text))
            {
                // Any exception from the property lookup is ignored and Text stays empty.
                try
                {
                    this.Text = CourierEngine.Instance.Properties[this.DefaultProperty];
                }
                catch { }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Errors from tooltip cleanup are swallowed so base.Dispose always runs.
                if (this.TooltipBaloon != null)
                    VisualComponentUtils.disposeOfToolTip(form, this.TooltipBaloon);
            }
            catch { }
            base.Dispose(disposing);
        }

        #region ICourierVisualComponent Members


        /// <summary>
        /// Maps the interface member onto Control.Enabled, which check tests.
        /// </summary>
        bool ICourierVisualComponent.Enabled
        {
            get => this.Enabled;
            set => this.Enabled = value;
        }

        #endregion

        public CourierMaskedTextBox()
            : base()
        {
        }
    }
}
