using System;

using System.Windows.Forms;
using System.Xml;

using System.Drawing;
using Courier.NET.GUI;
using MelveLin.util;
using System.Globalization;

namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Класс компонента Курьера для работы с датой.
    /// </summary>
    public class CourierDatePicker : DateTimePicker, ICourierVisualComponent
    {
        /// <summary>
        /// Тултип, который выводится при ошибке поля.
        /// </summary>
        public ToolTip TooltipBaloon = null;

        /// <summary>
        /// Задний цвет поля.
        /// </summary>
        protected Color OrigBackColor = Color.White;
        
        /// <summary>
        /// Обязательное ли это поле.
        /// </summary>
        protected bool required = false;

        /// <summary>
        /// Имя XML-тэга для ВНУТРЕННЕЙ сериализации.
        /// [Опциональное]
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName
        {
            get
            {
                return String.IsNullOrWhiteSpace(xmlTagName) ?
                    this.Name + "_" + ExternalXMLField : xmlTagName;
            }
            set
            {
                xmlTagName = value;
            }
        }
        protected string xmlTagName;

        /// <summary>
        /// Регулярное выражение для проверки значения.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Паттерн RegExp для проверки значения")]
        public string CheckPattern { get; set; }

        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки)")]
        public bool IsDocHeader { get; set; }

        /// <summary>
        /// Игнорировать ли проверку на пустоту этого компонента.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Browsable(false)]
        public bool DontCheckEmpty { get; set; }

        /// <summary>
        /// Краткое описание поля - выводится как метка перед полем на форме.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Краткое описание поля")]
        public string Description { get; set; }

        /// <summary>
        /// Описание для подсказки по полю.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Полное описание поля для подсказки")]
        public string ToolTipText { get; set; }

        /// <summary>
        /// Записывает значение в XML-дерево внутри родительского тэга с возвращением созданного.
        /// Значение не кодируется, вызывающий код должен позаботиться об этом сам!
        /// </summary>
        /// <param name="parent">Родительский элемент</param>
        public XmlNode writeToXML(XmlNode parent)
        {
            XmlNode me = VisualComponentUtils.createComponentXmlNode(this, parent);
            // An unchecked optional date writes empty inner text. readFromXML reads that back as
            // unchecked.
            if (Checked || !ShowCheckBox)
                me.InnerText = dateToInnerFormat(Value);
            if (IsDocHeader)
                XmlUtil.setAttrValue(me, "header", "true");
            return me;
        }

        /// <summary>
        /// Устанавливает значение на основе XML-тэга.
        /// </summary>
        /// <param name="node">Исходный элемент.</param>
        public void readFromXML(XmlNode node)
        {
            String value = node.InnerText;
            bool isEmpty = String.IsNullOrEmpty(value);
            // The checkbox state follows whether the stored text is empty.
            if (ShowCheckBox)
                Checked = !isEmpty;
            // dateFromInnerFormat already turns bad text into the current time. This catch covers
            // Value rejecting a date outside MinDate/MaxDate, which leaves the old value.
            try
            {
                if (!isEmpty)
                    this.Value = dateFromInnerFormat(node.InnerText);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ссылка на форму, где расположен компонент.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public ICourierDocumentBaseForm form { get; set; }

        /// <summary>
        /// Реализация инициализации компонента.
        /// </summary>
        /// <param name="form">Форма документа.</param>
        public void init(ICourierDocumentBaseForm form)
        {
            this.form = form;
            // A required date has no checkbox, so it always holds a value.
            ShowCheckBox = !required;
            if (TooltipBaloon == null)
                TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
            else
                VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
        }

        /// <summary>
        /// Вытаскивает значение компонента.
        /// </summary>
        /// <returns>Строковое значение.</returns>
        public string getValue()
        {
            // An optional date left unchecked counts as empty for serialization and checks.
            if (ShowCheckBox && !Checked)
                return "";
            return dateToInnerFormat(Value, Format); 
        }
        /// <summary>
        /// Проставляет значение в компонент.
        /// </summary>
        /// <param name="value">Значение.</param>
        public void setValue(string value)
        {
            try 
            {
                // This parses with the current culture, not the fixed inner format. Any text that
                // fails, including null or empty, leaves the current time and clears the checkbox.
                Value = DateTime.Parse(value);
                if (ShowCheckBox)
                    Checked = true;
            }
            catch 
            {
                Value = DateTime.Now;
                if (ShowCheckBox)
                    Checked = false;
            }
        }

        /// <summary>
        /// Нужно ли задавать значение для этого поля.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Обязано ли поле иметь непустое значение")]
        public bool Required
        {
            get { return required; }
            set
            {
                required = value;
                // Without a checkbox the date must count as filled, so Checked is forced on.
                ShowCheckBox = !required;
                if (!ShowCheckBox)
                    Checked = true;
                BackColor = Required ? OrigBackColor : CourierTextBox.NOT_REQUIRED_BGCOLOR;
                if (TooltipBaloon != null)
                    VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
            }
        }

        public string dateToInnerFormat(DateTime date)
        {
            return dateToInnerFormat(date, Format);
        }
        static private string dateToInnerFormat(DateTime date, DateTimePickerFormat Format)
        {
            // A fixed culture keeps the ':' time separator and Gregorian digits the same on every
            // machine, so saved text reads back anywhere.
            IFormatProvider format = CultureInfo.GetCultureInfo("en-US");
            if (Format == DateTimePickerFormat.Time)
            {
                // Time mode stores only the time, for example "14:05:09". Reading it back puts
                // that time on the current date.
                return date.ToString("HH:mm:ss", format);
            }
            else
            {
                // Date mode stores two-digit day and month and a four-digit year, separated by
                // dots.
                return date.ToString("dd.MM.yyyy", format);
            }
        }

        public DateTime dateFromInnerFormat(string date)
        {
            return dateFromInnerFormat(date, Format);
        }
        static private DateTime dateFromInnerFormat(string date, DateTimePickerFormat Format)
        {
            try
            {
                IFormatProvider format = CultureInfo.GetCultureInfo("en-US");
                if (Format == DateTimePickerFormat.Time)
                {
                    return DateTime.ParseExact(date, "HH:mm:ss", format);
                }
                else
                {
                    return DateTime.ParseExact(date, "dd.MM.yyyy", format);
                }
            }
            catch (Exception)
            {
                // Any parse failure gives the current time, so callers cannot tell bad text from a
                // real current value.
                return DateTime.Now;
            }
        }
        /// <summary>
        /// Является ли поле атрибутом, а не тэгом, при внешней сериализации.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool IsExternalXMLAttr { get; set; }

        /// <summary>
        /// Имя поля при внешней сериализации.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField { get; set; }

        /// <summary>
        /// Формат даты при внешней сериализации.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Формат даты внешней сериализации, если отличается от dd.MM.yyyy")]
        public string ExternalXMLDateFormat { get; set; }

        /// <summary>
        /// Выводить ли поле, если значение не выставлено.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool ExternalXMLWriteEmpty { get; set; }

        /// <summary>
        /// Делегат обработчика события генерации XML.
        /// </summary>
        public delegate XmlNode GenerateXMLEventHandler(object sender, XmlNode parent);

        /// <summary>
        /// Какое-то событие перед генерацией тэга во внешней сериализации.
        /// </summary>
        [System.ComponentModel.Category("Курьер")]
        public event GenerateXMLEventHandler GenerateExternalXml;

        [System.ComponentModel.Category("Курьер")]
        [System.ComponentModel.Description("Поскольку компонент календаря не может менять цвет, эта метка будет моргать при ошибке вместо него")]
        public Label TitleLabel { get; set; }

        /// <summary>
        /// Записывает значение в XLM-дерево для внешней сериализации.
        /// </summary>
        /// <param name="parent">Куда вставлять информацию.</param>
        /// <returns>То, во что записывать значения.</returns>
        public XmlNode writeToExternalXML(XmlNode parent)
        {
            if (GenerateExternalXml != null)
            {
                XmlNode node = GenerateExternalXml(this, parent);
                if (node != null)
                    return node;
            }
            return writeToExternalXML1(parent);
        }

        public XmlNode writeToExternalXML1(XmlNode parent)
        {
            if (string.IsNullOrEmpty(ExternalXMLField))
                return parent;
            else
            {
                string value = getValue();
                // ExternalXMLDateFormat applies only to a non-empty value. It formats Value with
                // the current culture, in both time and date modes.
                if (value != "" && !string.IsNullOrEmpty(ExternalXMLDateFormat))
                {
                    value = Value.ToString(ExternalXMLDateFormat);
                }
                if (IsExternalXMLAttr)
                {
                    // Attribute output always returns parent, whether or not anything was written.
                    if (ExternalXMLWriteEmpty || value != "")
                        XmlUtil.setAttrValue(parent, ExternalXMLField, value);
                    return parent;
                }
                else
                {
                    if (ExternalXMLWriteEmpty || value != "")
                    {
                        XmlElement node = XmlUtil.AppendNode(parent, ExternalXMLField);
                        node.InnerText = value;
                        return node;
                    }
                    else
                        return parent;
                }
            }
        }

        /// <summary>
        /// Кастомный обработчик события проверки.
        /// Применяется для доп. проверок в формах.
        /// </summary>
        public event CheckFieldEventHandler CustomCheck;

        /// <summary>
        /// Проверить правильность поля.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке, если что-то не так.</param>
        /// <returns>Корректность проверки.</returns>
        public bool check(out string errorMessage)
        {
            errorMessage = "";
            if (!Enabled)
                return true;
            // The Required setter and init both hide the checkbox for required fields. This
            // catches a checkbox shown again by other code and left unticked.
            if (Required && ShowCheckBox && !Checked)
            {
                errorMessage = "Данное поле обязательно к заполнению (Вы должны вручную выставить флажок)";
                return false;
            }
            if (!VisualComponentUtils.checkField(this, out errorMessage, true))
                return false;
            if (CustomCheck != null)
                return CustomCheck(this, out errorMessage);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Tooltip cleanup errors are ignored so base.Dispose always runs.
                if (TooltipBaloon != null)
                    VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
            }
            catch
            {
            }
            base.Dispose(disposing);
        }
    }
}
