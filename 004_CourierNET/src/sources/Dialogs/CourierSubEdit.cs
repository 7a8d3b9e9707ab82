/*
 * A field holding a nested sub-document as XML under the root element of innerXMLDoc. It shows a
 * summary in InfoLabel and edits the sub-document in a separate form created by class name.
 * setValue and readFromXML replace the root's content and refresh the label. EditSubForm loads the
 * form in new or edit mode, shows it as a dialog and, on OK, saves its XML back. check and
 * refreshAfterReferenceUpdate also load the form without showing it, wrapping the work in
 * BeforeEdit, BeforeFormShown and AfterEdit. The form is cached in subEditForm and dropped
 * whenever setValue replaces the value.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using MelveLin.GUI;
using Courier.NET.engine;
using System.IO;
using MelveLin.util;
using Courier.NET.GUI;
using System.Xml.XPath;
using System.ComponentModel;
using System.Text;

namespace Courier.NET.VisualComponents {
	/// <summary>
	/// Компонент для сабдокументов
	/// </summary>
	public partial class CourierSubEdit : UserControl, ICourierVisualComponent {
		/// <summary>
		/// Для внутренней сериализации
		/// </summary>
		protected XmlDocument innerXMLDoc = new XmlDocument();

		/// <summary>Возникает ПЕРЕД открытием формы сабэдита</summary>
		public event EventHandler BeforeFormShown;

		public ToolTip TooltipBaloon = null;
	
		public CourierSubEdit() {
			InitializeComponent();
			// Every method here reads or writes DocumentElement, replacing only its inner XML, so
			// this root element must exist before any of them run.
			innerXMLDoc.AppendChild(innerXMLDoc.CreateElement("Документ"));						
			if (!DesignMode) {
				try {
					// If the icon cannot be loaded, the button keeps only its text.
					button1.Image = (Image)GenericArmGUI.iconsCache.getIcon("edit.png", 16);
				}
				catch { }			
			}
		}
				
		/// <summary>
		/// Created lazily by loadSubEditForm and reused. setValue resets it to null so the next
		/// load builds a fresh form.
		/// </summary>
		public CourierDocumentBaseForm subEditForm;

		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
		public string XmlTagName {
			get {
				// Same fallback rule as the text field. Name "se1" with ExternalXMLField "Org"
				// gives "se1_Org".
				return string.IsNullOrWhiteSpace(xmlTagName)? Name + "_" + ExternalXMLField:xmlTagName;
			}
			set {
				xmlTagName = value;
			}
		}
		protected string xmlTagName;

		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Полное имя класса формы для редактирования вложенной информации")]
		public string SubEditForm {
			get;
			set;
		}

		[Category(CourierAcceptableProps.CATEGORY_NAME), Description("Шаблон вывода краткой информации")]
		public string[] InfoLabelTemplate {
			get;
			set;
		}

		[Category(CourierAcceptableProps.CATEGORY_NAME)]
		[Description("Паттерн RegExp для проверки значения")]
		public string CheckPattern {
			get;
			set;
		}

        [Category(CourierAcceptableProps.CATEGORY_NAME),Browsable(false)]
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
		[Description("Краткое описание поля")]
		public string Description {
			get;
			set;
		}			

		[Category(CourierAcceptableProps.CATEGORY_NAME)]
		[Description("Полное описание поля для подсказки")]
		public string ToolTipText {
			get;
			set;
		}		
		public XmlNode writeToXML(XmlNode parent) {
			XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);
			// Only the root's children are copied, so the root element itself never appears in the
			// saved node.
			node.InnerXml = innerXMLDoc.DocumentElement.InnerXml;
			return node;
		}		


		public void readFromXML(XmlNode node) {
			string txt = node.InnerXml;
			try {
				// Malformed XML is ignored here, and the label is refreshed regardless.
				innerXMLDoc.DocumentElement.InnerXml = txt;
			} catch (Exception) {
			}
			updateInfoLabel();
		}		

		/// <summary>
		/// Обновляет информационный Label
		/// </summary>
		public virtual void updateInfoLabel() {
            // A handler replaces the default summary entirely and must set the label text itself.
            if (OwnerDrawText != null) {
                OwnerDrawText.Invoke(this, null);
            } else {
                string labelText = "";
                if (InfoLabelTemplate != null) {
                    // Each template line gets a CRLF. The trailing break is removed by the Trim in
                    // getInfoLabelText.
                    foreach (string line in InfoLabelTemplate) labelText += line + "\r\n";
                }

                // The document is serialised to bytes because getInfoLabelText builds its own
                // XPathDocument from a stream.
                byte[] buf = XmlUtil.getXmlByteArray(innerXMLDoc, Encoding.GetEncoding(1251), false, " ");
                labelText = getInfoLabelText(labelText, buf);
                InfoLabel.Text = labelText;
            }
		}

		/// <summary>
		/// Replaces each "{$path}" with the first node matching "Документ/path", preferring its
		/// value attribute over its inner XML. For "Org: {$Org/Name}" with &lt;Name
		/// value="A"&gt;x&lt;/Name&gt;, the result is "Org: A". No match gives "". An unclosed "{$"
		/// stops scanning and leaves the rest as is.
		/// </summary>
		public static string getInfoLabelText(string infoLabelTemplate, byte[] XmlContent) {
			XPathDocument xpathDoc = new XPathDocument(new MemoryStream(XmlContent));
			int pos = 0; // указывает на начало подстроки "{$"
			while (true) {
				pos = infoLabelTemplate.IndexOf("{$", pos);
				if (pos < 0) break;
				else {
					int endpos = infoLabelTemplate.IndexOf("}", pos + 2);
					if (endpos < 0) break;
					string xpath = infoLabelTemplate.Substring(pos + 2, endpos - pos - 2);
					string colstr = infoLabelTemplate.Substring(pos, endpos - pos + 1);

					string colvalue = "";
					XPathNavigator nav = xpathDoc.CreateNavigator();
					XPathNodeIterator newnodes = nav.Select("Документ/" + xpath);
					if (newnodes.MoveNext()) {
						colvalue = newnodes.Current.InnerXml;
						string attb = newnodes.Current.GetAttribute("value", "");
						if (!string.IsNullOrEmpty(attb)) colvalue = attb;
					}					
					// Replace substitutes every copy of the same placeholder at once, so later
					// copies are already resolved when scanning reaches them.
					infoLabelTemplate = infoLabelTemplate.Replace(colstr, colvalue);
					// Moving past the inserted text keeps a value that itself contains "{$" from
					// being expanded again.
					pos += colvalue.Length;
				}
			}
			return infoLabelTemplate.Trim();
		}
		#region ICourierVisualComponent
		public ICourierDocumentBaseForm form { get; set; }

		public void init(ICourierDocumentBaseForm form) {
			this.form = form;
            // A new tooltip is generated on each init call.
            TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this);
		}
		#endregion

		/// <summary>Прототипный метод - вызывается перед тем как активировать сабдокумент</summary>
		protected virtual void BeforeEdit() { }
		/// <summary>Прототипный метод - вызывается после того как сабдокумент деактивирован</summary>
		protected virtual void AfterEdit() { }

		public void loadSubEditForm(CourierDocumentBaseForm.FormEditMode editMode = CourierDocumentBaseForm.FormEditMode.OTHER) {
			if (subEditForm == null) {
                // The form is created and initialised only on the first call. Later calls reuse
                // it.
                subEditForm = (CourierDocumentBaseForm)CourierEngine.Instance.PluginsManager.getDocFormPlugin(SubEditForm, null, null);
                subEditForm.EditMode = editMode;
                subEditForm.init(CourierEngine.Instance);
			}
			// The mode is set on every call, and the form is reloaded from innerXMLDoc so it
			// always shows the current value.
			subEditForm.EditMode = editMode;
			subEditForm.loadFromXML(innerXMLDoc.DocumentElement);
		}

		#region IValue
		public string getValue() {
			// The value is the root's inner XML; it is "" when there is no sub-document.
			return innerXMLDoc.DocumentElement.InnerXml;
		}

		/// <summary>
		/// Устанавливает значение компонента
		/// </summary>
		/// <param name="value"></param>
		public void setValue(string value) {
			if (value != null) {
				try {
					innerXMLDoc.DocumentElement.InnerXml = value;
				} catch {
					// Invalid XML clears the value instead of keeping the old one.
					innerXMLDoc.DocumentElement.InnerXml = "";
				}
			} else innerXMLDoc.DocumentElement.InnerXml = "";
			subEditForm = null; // Форсируем загрузку
			updateInfoLabel();
		}		
		#endregion    
        
		[Category(CourierAcceptableProps.CATEGORY_NAME)]
		[Description("Обязано ли поле иметь непустое значение")]
		public bool Required {
			get;
			set;
		}	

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

        public XmlNode writeToExternalXML(XmlNode parent) {
			if (GenerateExternalXml != null) {
				XmlNode newparent = GenerateExternalXml(this, parent);
				if (newparent != null) return newparent;
			}
            return writeToExternalXML1(parent);
        }

        /// <summary>
        /// Unlike the text field, element mode writes the element even for an empty value.
        /// ExternalXMLWriteEmpty affects only attribute mode.
        /// </summary>
        protected virtual XmlNode writeToExternalXML1(XmlNode parent) {
            // parent - узел формы
            if (string.IsNullOrEmpty(ExternalXMLField)) return parent;
            if (IsExternalXMLAttr) {
                if (ExternalXMLWriteEmpty || getValue()!="") XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());
                return parent;
            } else {                
                XmlElement node = XmlUtil.AppendNode(parent, ExternalXMLField);
                node.InnerText = getValue();
                return node;
            }
        }
		#endregion  ExternalXML

		#region Проверки

		#region VisualComponent Validation
		/// <summary>
		/// Валидация компонента.
		/// </summary>
		/// <param name="errorMessage">Возвращает сообщение об ошибке, если она имеется. Если ошибки нет, то пустую строку.</param>
		/// <returns>Возвращает истина если проблем нет. Иначе Ложь, если есть проблемы.</returns>
		public bool check(out string errorMessage) {
			errorMessage = "";
			if (!Enabled) return true;

            if (!VisualComponentUtils.checkField(this, out errorMessage, true)) return false;
			// The sub-form is validated only after the field's own check passes, and CustomCheck
			// runs last.
			if (!checkSubForm(out errorMessage)){
				return false;
			}
            if (CustomCheck != null) return CustomCheck(this, out errorMessage);
            return true;
		}

		protected virtual bool checkSubForm(out string errorMessage) {
            errorMessage = "";
            // Validation loads the form in OTHER mode without showing it. A failure adds this
            // control to VisualComponentUtils.ControlsWithErrors.
            loadSubEditForm();
			BeforeEdit();
            if (BeforeFormShown != null) BeforeFormShown(this, null);
            bool res = subEditForm.checkAndShowErrors(out errorMessage);
            if (res == false) VisualComponentUtils.ControlsWithErrors.Add(this);
			AfterEdit();
            return res;
		}
	
		public void refreshAfterReferenceUpdate(string refCategory) {
			// The sub-form is loaded with the current value so the reference refresh acts on
			// up-to-date data.
			loadSubEditForm();
			BeforeEdit();
            if (BeforeFormShown != null) BeforeFormShown(this, null);
            VisualComponentUtils.refreshAfterReferenceUpdate(subEditForm, refCategory);
			AfterEdit();
		}

		public event CheckFieldEventHandler CustomCheck;
        #endregion VisualComponent Validation
		#endregion


		private void button1_Click(object sender, EventArgs e) {
			EditSubForm();
		}
		
		public bool EditSubForm() {
			// An empty value opens the form in NEW_DOC mode; any stored content opens it in
			// EDIT_DOC mode.
			loadSubEditForm(string.IsNullOrEmpty(getValue())? CourierDocumentBaseForm.FormEditMode.NEW_DOC : CourierDocumentBaseForm.FormEditMode.EDIT_DOC);
			BeforeEdit();
            if (BeforeFormShown != null) BeforeFormShown(this, null);
            if (subEditForm.ShowDialog() == DialogResult.OK) {
                // AfterEdit and the save run only on OK. Cancelling leaves innerXMLDoc untouched
                // and returns false.
                AfterEdit();
                // The root is emptied first so the saved content replaces the old content instead
                // of being added to it.
                innerXMLDoc.DocumentElement.InnerXml = "";
				subEditForm.saveToXML(innerXMLDoc.DocumentElement);
				updateInfoLabel();
				// A reference change made in the sub-form is passed to the enclosing document
				// form, which is then refreshed as a whole.
				if (subEditForm.IsReferenceModified) {
					if (ParentForm is CourierDocumentBaseForm) (ParentForm as CourierDocumentBaseForm).IsReferenceModified = true;
					VisualComponentUtils.refreshAfterReferenceUpdate(ParentForm, "");
				}
                return true;
            } else return false;
		}


        #region Событие на OwnerDraw

        /// <summary>Событие для собственной отрисовки информационного текста</summary>
        public event EventHandler OwnerDrawText;

        #endregion Событие на OwnerDraw
    }
}
