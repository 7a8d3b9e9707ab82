/*
 * A text field on a document form that keeps its value in Text. setValue and readFromXML trim the
 * value, pass it through the ReadAndFormatValue hook and store it; getValue reads it back, trimmed
 * when TrimTextValue is set. Internal saving goes through writeToXML under XmlTagName. External
 * output goes through writeToExternalXML, where a GenerateExternalXml handler can take over before
 * the default attribute or element is written. init must run before the live red highlighting and
 * the tooltip work; check runs checkField and then CustomCheck for full validation.
 */
using System.ComponentModel;
using System;
using System.Drawing;
using Courier.NET.GUI;
using System.Windows.Forms;
using System.Drawing.Design;
using Courier.NET.engine;
using System.Xml;
using MelveLin.util;
using System.Xml.Schema;
using CourierNETLib.GUI;
using CourierNETLib.VisualComponents;

namespace Courier.NET.VisualComponents {
	/// <summary>
	/// Представляет TextBox, на который могут быть положены компоненты Курьера.
	/// </summary>
	public class CourierTextBox : TextBox, ICourierVisualComponent, ICourierFormatOnReadComponent {
		
		/// <summary>
		/// Created in init when still null, otherwise refreshed there. Refreshed again by the
		/// Description and Required setters once it exists, and released through the form in
		/// Dispose.
		/// </summary>
		public ToolTip TooltipBaloon = null;
		/// <summary>
		/// Static, so it is shared by every instance.
		/// </summary>
		public static Color NOT_REQUIRED_BGCOLOR = Color.AntiqueWhite;
		
		protected string xmlTagName;
		/// <summary>
		/// Fixed to White, not taken from the designer's BackColor. Setting Required to true
		/// restores this colour.
		/// </summary>
		protected Color OrigBackColor = Color.White;
		protected bool required = false;
		
		private string checkPattern;
		protected string description;
		
		public CourierTextBox() {
		}

		#region ICourierVisualComponent

		public ICourierDocumentBaseForm form { get; set; }
		
		/// <summary>
		/// Инициализация компонента в контексте формы.
		/// </summary>
		/// <param name="form"></param>
		public void init(ICourierDocumentBaseForm form) {
			this.form = form;
			TextChanged += new EventHandler(CourierTextBox_TextChanged);
			// Only the non-required case changes colour here; a required box keeps its current
			// BackColor.
			if (!Required) BackColor = NOT_REQUIRED_BGCOLOR;
			if (TooltipBaloon == null) TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
            else VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
		}

		void CourierTextBox_TextChanged(object sender, EventArgs e) {
			// Live highlighting runs for a box with no parent or a parent of any other type.
			// Inside a CourierLabeledEdit it is not triggered from here.
			if (Parent == null || !(Parent is CourierLabeledEdit)) checkValueWithHighlight();
		}

		/// <summary>
		/// Выполняет проверку значения по Regexp и выделяет его красным, если проверка не пройдена
		/// </summary>
		public void checkValueWithHighlight() {
			// && binds tighter than ||, so this reads as (no pattern and no CustomCheck) or empty
			// text. An empty field is therefore never painted red here; only check() reports
			// emptiness.
			if (string.IsNullOrEmpty(CheckPattern) && CustomCheck==null || Text.Length==0) {
				ForeColor = MelveLin.GUI.CustomColorPalette.MainForeColor;
				return;
			}			
			string errormsg;
			bool res = VisualComponentUtils.checkField(this, out errormsg, false);
			// CustomCheck runs only when checkField passed. errormsg is dropped because the result
			// is shown only through the colour.
			if (res && CustomCheck != null) res = CustomCheck(this, out errormsg);
			ForeColor = res ? MelveLin.GUI.CustomColorPalette.MainForeColor : Color.Red;
		}
		#endregion

		#region Свойства
		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
		public string XmlTagName {
			get {
				// With no explicit tag name it falls back to Name, "_" and ExternalXMLField. For
				// example, Name "tb1" and ExternalXMLField "Code" give "tb1_Code"; a null
				// ExternalXMLField gives "tb1_".
				return string.IsNullOrWhiteSpace(xmlTagName)? Name + "_" + ExternalXMLField:xmlTagName;
			}
			set {
				xmlTagName = value;
			}
		}

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
		[Description("Паттерн RegExp для проверки значения")]
		public string CheckPattern {
			get { return checkPattern; }
			// Assigning a pattern re-evaluates the highlight at once against the current Text.
			set { checkPattern = value; checkValueWithHighlight(); }
		}

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
        [Description("Убирать хвостовые и лидирующие пробелы")]
        public bool TrimTextValue {
            get;
            set;
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME), Browsable(false)]
        public bool DontCheckEmpty {
            get;
            set;
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
        [Description("Добавлять ли значение в таблицу DocHeaders (нужно для вывода в списках, фильтрации и сортировки)")]
        public bool IsDocHeader {
            get;
            set;
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
        [Description("Используется для запоминания значения в настройках программы (Properties)")]
        public string DefaultProperty {
            get;
            set;
        }

        [Category(CourierAcceptableProps.CATEGORY_NAME)]
		[Description("Краткое описание поля")]
		public string Description {
			get { return description; }
			set { 
				description = value;
                // The tooltip is refreshed only once it exists, which is after init.
                if (TooltipBaloon != null) VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
			}
		}			
		
		[Category(CourierAcceptableProps.CATEGORY_NAME)]
		[Description("Полное описание поля для подсказки")]
		public string ToolTipText {
			get;
			set;
		}
		#endregion
		
		#region Сериализация/десериализация XML
			public XmlNode writeToXML(XmlNode parent) {
                XmlNode node =VisualComponentUtils.createComponentXmlNode(this, parent);
                // Trimming is applied to Text itself, so saving also changes what the user sees.
                if (TrimTextValue) this.Text = this.Text.Trim();
                node.InnerText = this.Text;
                // The "header" attribute is added only when IsDocHeader is set; otherwise the node
                // carries just the text.
                if (IsDocHeader) XmlUtil.setAttrValue(node, "header", "true");
                return node;
			}		

			public void readFromXML(XmlNode node) {				
				string value = node.InnerText;
                // Loading goes through setValue, so trimming and the ReadAndFormatValue hook apply
                // to stored values too.
                setValue(value);
			}		

		#endregion
	
		#region IValue
				
		public string getValue() {
			try {
                return (TrimTextValue ? Text.Trim() : Text);
			} catch {	
				// If reading Text throws, the value is reported as empty.
				return "";
			}
		}

		/// <summary>
		/// Устанавливает значение компонента
		/// </summary>
		/// <param name="value"></param>
		public void setValue(string value) {
			// Null becomes "", so Trim and the hook never receive null.
			if (string.IsNullOrEmpty(value)) value = "";
			if (TrimTextValue) value = value.Trim();
			// The hook gets the already trimmed value, and its return value becomes Text. With
			// several subscribers, only the last one's result is used.
			if (ReadAndFormatValue != null) value = ReadAndFormatValue(this, value);
			Text = value;
		}
		#endregion
		#region Свойства
		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Обязано ли поле иметь непустое значение")]
		public bool Required {
			get {
				return required;
			}
			set {
				required = value;
				// Toggling Required switches between the fixed original colour and the pale
				// not-required colour.
				BackColor = Required ? OrigBackColor : NOT_REQUIRED_BGCOLOR;
                if (TooltipBaloon != null) VisualComponentUtils.updateToolTipForComponent(this, this, TooltipBaloon);
			}
		}
		#endregion

		#region ExternalXML
		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool IsExternalXMLAttr {
			get;
			set;
		}
		
		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField {
			get;
			set;
		}

		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
		public bool ExternalXMLWriteEmpty {
			get;
			set;
		}


		public delegate XmlNode GenerateXMLEventHandler(object sender, XmlNode parent);
		
		/// <summary>Событие предназначено для формирования выходного XML-файла, нередко по специальным правилам</summary>
		public event GenerateXMLEventHandler GenerateExternalXml;
		
		public event ReadAndFormatValueEventHandler ReadAndFormatValue;

        public XmlNode writeToExternalXML(XmlNode parent) {
			if (GenerateExternalXml != null) {
				// A handler takes over external output by returning a non-null node. Returning
				// null falls back to the default writer.
				XmlNode newparent = GenerateExternalXml(this, parent);
				if (newparent != null) return newparent;
			}
			return writeToExternalXML1(parent);
		}

        /// <summary>
        /// Example with ExternalXMLField "Code" and value "42": in attribute mode the parent gets
        /// Code="42" and is returned; otherwise &lt;Code&gt;42&lt;/Code&gt; is appended and the new
        /// element is returned. An empty value with ExternalXMLWriteEmpty off writes nothing and
        /// returns the parent, as does an empty field name.
        /// </summary>
        public XmlNode writeToExternalXML1(XmlNode parent) {
			// parent - узел формы
            if (string.IsNullOrEmpty(ExternalXMLField)) return parent;
            if (IsExternalXMLAttr) {
                if (ExternalXMLWriteEmpty || getValue()!="") XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());
                return parent;
            } else {
				if (ExternalXMLWriteEmpty || getValue()!="") {
					XmlElement node = XmlUtil.AppendNode(parent, ExternalXMLField);
					node.InnerText = getValue();
					return node;
				} else return parent;
            }
        }
		#endregion  ExternalXML

		#region VisualComponent Validation		

		/// <summary>
		/// Валидация компонента.
		/// </summary>
		/// <param name="errorMessage">Возвращает сообщение об ошибке, если она имеется. Если ошибки нет, то пустую строку.</param>
		/// <returns>Возвращает истина если проблем нет. Иначе Ложь, если есть проблемы.</returns>
		public bool check(out string errorMessage) {
			errorMessage = "";
			// A disabled field always passes, with an empty message.
			if (!Enabled) return true;
			
            if (!VisualComponentUtils.checkField(this, out errorMessage, true)) return false;
            // CustomCheck runs only after the built-in check passes, and its result is final.
            if (CustomCheck != null) return CustomCheck(this, out errorMessage);
            return true;
		}

		public event CheckFieldEventHandler CustomCheck;
		#endregion

		/// <summary>
		/// Подставляет сохранённое в настройках программы значение, если поле пустое
		/// </summary>
		protected override void OnCreateControl() {
			base.OnCreateControl();
			// Skipped in the designer so the saved setting is not put into the form layout.
			if (DesignMode) return;
			// The stored setting fills only an empty box, so text assigned before the control is
			// created wins. Any exception from the lookup is swallowed and the box stays as it
			// was.
			if (!string.IsNullOrEmpty(DefaultProperty) && string.IsNullOrEmpty(Text)) {
				try {
					Text = CourierEngine.Instance.Properties[DefaultProperty];
				} catch { }
			}
		}

		protected override void Dispose(bool disposing) {
			try {
				// Errors while releasing the tooltip are swallowed so base.Dispose still runs.
				if (TooltipBaloon != null) VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
			} catch { }
			base.Dispose(disposing);
		}
	}
}
