/*
 * A radio button used as a courier form field. Its internal XML holds "true" or "false" under a
 * node named by XmlTagName. External XML writes "1" or "0" either as an element or as an attribute
 * named ExternalXMLField, unless a GenerateExternalXml handler supplies the node. Validation is
 * delegated entirely to the CustomCheck event. init creates or refreshes a balloon tooltip, and
 * Dispose releases it through the form.
 */
using System;


using System.Xml;
using System.ComponentModel;
using MelveLin.util;
using System.Drawing;
using System.Drawing.Design;

namespace Courier.NET.VisualComponents
{
    [ToolboxBitmapAttribute(typeof(System.Windows.Forms.RadioButton))]
    public class CourierRadioButton : System.Windows.Forms.RadioButton, Courier.NET.GUI.ICourierVisualComponent
    {
        /// <summary>
        /// Backing field for XmlTagName.
        /// </summary>
        protected string xmlTagName;

        public System.Windows.Forms.ToolTip TooltipBaloon = null;
        public CourierRadioButton()
        {}

        public void init(ICourierDocumentBaseForm form)
        {
            this.form = form;
            // The first init creates the tooltip; later calls update the existing one instead of
            // creating another.
            if (TooltipBaloon == null)
                TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
            else
                VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
            
        }
        public ICourierDocumentBaseForm form
        {
            get;
            set;
        }
        [Category("Курьер")]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName 
        { 
            get {
                // When no name is set, the tag is built from Name and ExternalXMLField; for
                // example "rbYes" and "Yes" give "rbYes_Yes", and an empty field gives "rbYes_".
                return string.IsNullOrWhiteSpace(xmlTagName) ? Name + "_" + ExternalXMLField : xmlTagName;
            } 
            set {
                xmlTagName = value;
            }
        }
        
        [Category("Курьер")]
        [Browsable(false)]
        [Description("Паттерн RegExp для проверки значения")]
        public string CheckPattern { get; set; }
        
        [Category("Курьер")]
        [Browsable(false)]        
        public bool DontCheckEmpty { get; set; }

        [Category("Курьер")]
        [Description("Добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки)")]        
        public bool IsDocHeader { get; set; }

        [Category("Курьер")]
        [Description("Краткое описание поля")]
        public string Description { get; set; }

        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]
        public string ToolTipText { get; set; }

        #region Внутренняя сериализация

        /// <summary>
        /// Создание XML-ого узла для текущего контрола
        /// </summary>
        public XmlNode writeToXML(XmlNode parent)
        {
            XmlNode me = VisualComponentUtils.createComponentXmlNode(this, parent);
            // Значение выбранной кнопки
            me.InnerText = Checked ? "true" : "false";
            // The header attribute is written only for fields marked IsDocHeader; otherwise the
            // node carries just the value.
            if( IsDocHeader )
                me.setAttrValue("header", "true");
            return me;
        }

        public void readFromXML(XmlNode node)
        {
            try
            {
                // Boolean.Parse accepts "true" or "false" in any case; text that cannot be parsed,
                // or a failing node, leaves Checked unchanged because the exception is ignored.
                Checked = Boolean.Parse(node.InnerText);
            }
            catch (Exception) { }
        }

        public string getValue()
        {
            // Returns "True" or "False"; setValue compares without case, so these values go back
            // in unchanged.
            return Checked.ToString();
        }


        public void setValue(string value)
        {
            // Any text other than "true" in some case, including "1", unchecks the button.
            Checked = value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion
        #region Внешняя сериализация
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
        /// <summary>
        /// Заполнение внешнего XML-ого тэга значением
        /// </summary>
        /// <param name="parent">Родительский узел для создаваемого тэга</param>
        protected XmlNode writeToExternalXML1(XmlNode parent)
        {
            // With no external field name nothing is written, and the parent is returned.
            if ( string.IsNullOrEmpty( ExternalXMLField ) ) return parent;

            // In attribute mode an unchecked button is written as "0" only when
            // ExternalXMLWriteEmpty is set, and the parent is returned. In element mode a new
            // element is always added, even when it holds "0", and that element is returned.
            if (IsExternalXMLAttr)
            {
                string text = Checked ? "1" : "0";
                if (ExternalXMLWriteEmpty || Checked)
                    parent.setAttrValue(ExternalXMLField, text);
            }
            else
            {
                XmlElement me = parent.AppendNode(ExternalXMLField, (string)null);

                me.InnerText = Checked ? "1" : "0";
                return me;
            }

            return parent;
        }
        public delegate XmlNode GenerateXMLEventHandler(object sender, XmlNode parent);

        public event GenerateXMLEventHandler GenerateExternalXml;

        public XmlNode writeToExternalXML(XmlNode parent)
        {
            // A non-null node from the handler replaces the default output; a null result falls
            // back to writeToExternalXML1.
            if( GenerateExternalXml != null )
            {
                XmlNode node = GenerateExternalXml(this, parent);
                if( node != null ) return node;
            }
            return writeToExternalXML1( parent );
        }
        #endregion


        /// <summary>
        /// Without a CustomCheck handler the field is always valid with an empty message; Required
        /// and CheckPattern are not consulted here.
        /// </summary>
        public bool check(out string errorMessage)
        {
            errorMessage = "";
            if (CustomCheck != null)
                return CustomCheck(this, out errorMessage);
            return true;
        }

        public event CheckFieldEventHandler CustomCheck;
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CourierRadioButton
            // 
            this.ResumeLayout(false);
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The tooltip is released through the form first; failures are ignored so
                // base.Dispose still runs.
                if (TooltipBaloon != null)
                    VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
            }
            catch { }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Explicit interface member that forwards to the control's own Enabled property.
        /// </summary>
        bool Courier.NET.GUI.ICourierVisualComponent.Enabled
        {
            get
            {
                return Enabled;
            }
            set
            {
                Enabled = value;
            }
        }

    }
}
