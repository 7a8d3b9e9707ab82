/*
 * Wraps a read-only text box and a choose button into a field that stores one reference key and
 * shows the matching reference entry. The key lives in selectedKey. readFromXML, setValue, the
 * selection dialog and typed edits each set it and then call setTextByKey, which looks the key up
 * in the engine's reference store and shows either the entry value or a TextTemplate rendering.
 * Keys that cannot be resolved are shown as typed, in blue or red. init must run after
 * construction to attach the tooltip, the icon and the key and text handlers. writeToXML saves the
 * key (plus the shown text when it differs), while writeToExternalXML emits getValue() as a tag or
 * an attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Courier.NET.GUI;
using Courier.NET.engine;

namespace Courier.NET.VisualComponents {
	public class ReferencePicker : UserControl, ICourierVisualComponent {
		/// <summary>
		/// Explicit internal tag name; when it is blank, XmlTagName builds a fallback from the
		/// control name.
		/// </summary>
		protected String xmlTagName;
		/// <summary>
		/// Currently chosen reference key, used as the inner text in writeToXML and, with
		/// UseKeyAsValueText, as getValue(). It may be null until first set, and getValue maps that
		/// to an empty string.
		/// </summary>
		private String selectedKey;
		/// <summary>
		/// Backing field for DirectEditMode; textBox_Enter reads it directly to decide whether to
		/// load auto-complete suggestions.
		/// </summary>
		private bool directEditMode = false;
		/// <summary>
		/// True while setTextByKey writes textBox.Text, so textBox_TextChanged does not take that
		/// programmatic text as a custom value and call setTextByKey again.
		/// </summary>
		private bool settingText = false;

		//это необходимо для реализации "навязывания" доп. проверки значения.
		//вызывается ПОСЛЕ основных проверок
		public event CheckFieldEventHandler CustomCheck;

		/// <summary>
		/// Tooltip bound to the text box: created by the first init call, refreshed by later init
		/// calls and by Required changes, and passed to disposeOfToolTip in Dispose.
		/// </summary>
		public ToolTip TooltipBaloon = null;
		protected Color OrigBackColor = Color.White;

		//события вызываются по сигнализации первичного TextBox-а
		[Browsable(true)]
		public event EventHandler TextChanged;
		[Browsable(true)]
		public event EventHandler RefButtonClick;

		/// <summary>
		/// Signature of GenerateExternalXml handlers: return the node written, or null to let the
		/// default external output run.
		/// </summary>
		public delegate System.Xml.XmlNode GenerateXMLEventHandler(object sender, System.Xml.XmlNode parent);

		#region GUI properties
		[Category("Курьер")]
		[Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
		public string XmlTagName {
			get {
				// Example: with Name "refPicker1" and ExternalXMLField "org", an unset tag name
				// yields "refPicker1_org"; with neither set it yields "refPicker1_".
				return String.IsNullOrWhiteSpace(xmlTagName) ? (this.Name + "_" + ExternalXMLField) : xmlTagName;
			}
			set {
				xmlTagName = value;
			}
		}

		[Category("Курьер")]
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
		public String Description { get; set; }

		[Category("Курьер")]
		[DefaultValue(false)]
		[Description("Выводить ключ как текстовое представление")]
		public bool UseKeyAsValueText { get; set; }

		[Category("Курьер")]
		[Description("Выводить текстовое представление заданным форматом")]
		public String TextTemplate { get; set; }

		[Category("Курьер")]
		[DefaultValue(false)]
		[Description("Выводить ключ как текстовое представление")]
		public bool DirectEditMode {
			get {
				return this.directEditMode;
			}
			set {
				this.directEditMode = value;

				// Direct edit makes the box writable. Suggestions are switched on only when custom
				// values are not allowed, and textBox_Enter fills them from the reference.
				textBox.ReadOnly = !this.directEditMode;
				textBox.AutoCompleteMode = this.directEditMode && !this.AllowCustomValue? AutoCompleteMode.Suggest : AutoCompleteMode.None;
				textBox.AutoCompleteSource = this.directEditMode && !this.AllowCustomValue ? AutoCompleteSource.CustomSource : AutoCompleteSource.None;
			}
		}

		[Category("Курьер")]
		[Description("Полное описание поля для подсказки")]
		public String ToolTipText { get; set; }
		#endregion

		#region ICourierVisualComponent onLoad
		/// <summary>
		/// The node body is the key. When the shown text differs from it, for example a
		/// TextTemplate rendering, that text is also put into a value attribute through
		/// setAttrValueIfNull.
		/// </summary>
		public System.Xml.XmlNode writeToXML(System.Xml.XmlNode parent) {

			System.Xml.XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);

			node.InnerText = this.selectedKey;
			// если текст не соответствует выбранному коду, дополнительно сохраняем его в атрибут value
			if (this.selectedKey != this.getValue())
				MelveLin.util.XmlUtil.setAttrValueIfNull(node, "value", this.getValue());

			if (this.IsDocHeader)
				MelveLin.util.XmlUtil.setAttrValue(node, "header", "true");
			return node;
		}

		public void readFromXML(System.Xml.XmlNode node) {
			// Only the key is restored; the shown text is rebuilt from the reference, and a value
			// attribute written by writeToXML is not read here.
			selectedKey = node.InnerText;
			setTextByKey();
		}

		/// <summary>
		/// Outside direct edit mode, a non-empty key is looked up and rendered. Any exception from
		/// the lookup or the template falls into the catch, which shows the raw key. In direct edit
		/// mode, or with an empty key, the key itself is shown unchanged.
		/// </summary>
		public void setTextByKey() {
			this.settingText = true;
			if (!this.DirectEditMode && !String.IsNullOrEmpty(this.selectedKey)) {
				try {
					DB.CourierRefEntry rf = engine.CourierEngine.Instance.Reference.get(this.selectedKey, this.ReferenceCategory);
					textBox.Text = rf.Value;
					// Example: TextTemplate "${Code} - ${Name}" on a category whose key column is
					// Code and which has a Name column shows "42 - Main office" for that entry.
					// Placeholders with unknown titles stay as written.
					if (!String.IsNullOrWhiteSpace(this.TextTemplate)) {
						String text = this.TextTemplate;
						CourierReferenceCategory cat = engine.CourierEngine.Instance.ReferenceCategories.getCategory(this.ReferenceCategory);
						text = text.Replace("${" + cat.Key.Title + "}", rf.getColumnValue(cat.Key.Title));
						foreach (CourierReferenceCategory.ReferenceColumn col in cat.Columns)
							text = text.Replace("${" + col.Title + "}", rf.getColumnValue(col.Title));
						
						textBox.Text = text;
					} else
						textBox.Text = rf.Value;
					textBox.ForeColor = this.ForeColor = MelveLin.GUI.CustomColorPalette.MainForeColor;
				} catch (Exception) {
					// если ничего не найдено - то выдаем текстовое значение
					if (textBox.Text != this.selectedKey)
						textBox.Text = this.selectedKey;
					// но если допустимо не только выбор справочного значения - раскрашиваем синим
					if (this.AllowCustomValue) {
						// Blue marks an accepted free-form value, and red marks a key that should
						// have matched an entry but did not.
						textBox.ForeColor = this.ForeColor = Color.Blue;
					} else {
						textBox.ForeColor = this.ForeColor = Color.Red;
					}
				}
			} else {
				// Comparing first avoids raising TextChanged when the text is already the key.
				if (textBox.Text != this.selectedKey)
					textBox.Text = this.selectedKey;
			}
			this.settingText = false;


		}

		public ICourierDocumentBaseForm form { get; set; }

		public void init(ICourierDocumentBaseForm form) {
			this.form = form;

			if (TooltipBaloon == null)
				TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this, textBox);
			else
				VisualComponentUtils.updateToolTipForComponent(this, textBox, TooltipBaloon);

			// Errors here are swallowed so the control still works. If the icon lookup throws,
			// though, the KeyUp handler and the tab settings below it are skipped.
			try {
				chooseButton.Image = MelveLin.GUI.GenericArmGUI.iconsCache.getIcon("kaddressbook.png");
				textBox.KeyUp += OnTextBoxKeyUp;
				// избегаем возвращения фокуса в поле по всяким фоновым таймерам
				textBox.TabIndex = 0;
				chooseButton.TabStop = false;
			} catch {
			}
			// Because this subscription happens here, text changes made before init neither update
			// selectedKey nor raise TextChanged.
			textBox.TextChanged += new EventHandler(textBox_TextChanged);
		}

		protected virtual void textBox_TextChanged(object sender, EventArgs e) {//здесь будет разбор "выбранных" значений!!!

			// AutoComplete-выбор на основе ключа
			if (textBox.Text.IndexOf("\t") > 0) {
				// Suggestion lines built by textBox_Enter with UseKeyAsValueText look like "key\t
				// (value", and choosing one puts that line into the box. The part before the tab
				// becomes the key, e.g. "042\t (Main office" gives "042", and setTextByKey then
				// replaces the line with the rendered entry. A tab at index 0 does not count.
				selectedKey = textBox.Text.Substring(0, textBox.Text.IndexOf("\t"));
				setTextByKey();
			} 
			// AutoComplete-выбор на основе списка возможных значений
			else {
				// произвольное (введенное вручную) значение
				if (this.AllowCustomValue && !this.settingText) {
					// Typed text becomes the key as is. The settingText check one line up stops
					// this from firing for text written by setTextByKey.
					selectedKey = textBox.Text;
					setTextByKey();
				}
			}

			// Raised on every text change, including ones made by setTextByKey, and before any
			// pattern check.
			if (this.TextChanged != null)
				TextChanged(this, null);

			// Если не задан паттерн для проверки - ничего не делаем
			if (String.IsNullOrEmpty(this.CheckPattern) || this.Text.Length == 0)
				return;
			//выполняем проверку, но только по строке
			//если прошла - закрашиваем нормальным цветом, иначе - КРАСНЫМ.
			String errorMessage;
			// CustomCheck runs only when checkField returns true, and its result then replaces
			// checkField's.
			bool isError = VisualComponentUtils.checkField(this, out errorMessage);

			if (isError && CustomCheck != null)
				isError = CustomCheck(this, out errorMessage);

			this.ForeColor = isError ? MelveLin.GUI.CustomColorPalette.MainForeColor : Color.Red;
		}

		/// <summary>
		/// Returns the key or the shown text depending on UseKeyAsValueText; the result is never
		/// null.
		/// </summary>
		public String getValue() {
			String val = this.UseKeyAsValueText ? this.selectedKey : textBox.Text;
			return val == null ? "" : val;
		}
		/// <summary>
		/// Same path as readFromXML: store the key, then rebuild the shown text from the reference.
		/// </summary>
		public void setValue(String value) {
			selectedKey = value;
			setTextByKey();
		}

		#endregion
		#region GUI properties (designer category)
		//Обязательное ли поле
		protected bool required = false;
		[Category("Курьер")]
		[Description("Обязано ли поле иметь непустое значение")]
		public bool Required {
			get {
				return required;
			}
			set {
				this.required = value;

				// Required fields keep OrigBackColor, while optional ones take the shared
				// not-required color from CourierTextBox.
				this.textBox.BackColor = required ? OrigBackColor : CourierTextBox.NOT_REQUIRED_BGCOLOR;

				// обновить Tooltip для отображения изменений в выделении
				if (TooltipBaloon != null)
					VisualComponentUtils.updateToolTipForComponent(this, textBox, TooltipBaloon);
			}
		}

		[Category("Курьер")]
		[Description("Имя категории справочника")]
		public String ReferenceCategory { get; set; }

		[Category("Курьер")]
		[Description("Доп. SQL-фильтр для отбора записей из справочника")]
		public String SelectCriteria { get; set; }

		[Category("Курьер")]
		[Description("Разрешить вместо справочных вводить произвольные значения")]
		public bool AllowCustomValue { get; set; }

		private void textBox_MouseLeave(object sender, EventArgs e) {
			this.OnMouseLeave(e);
		}

		private void textBox_MouseHover(object sender, EventArgs e) {
			this.OnMouseHover(e);
		}

		public String SelectedKey {
			get {
				return selectedKey;
			}
		}

		#endregion

		public ReferencePicker() {
			InitializeComponent();
		}

		/// <summary>
		/// A RefButtonClick subscriber fully replaces the built-in dialog and receives the button,
		/// not this control, as sender.
		/// </summary>
		private void chooseButton_Click(object sender, EventArgs e) {
			if (RefButtonClick != null) {
				//это работает аналогично "переопределению"
				//но если уж встроено в проект, то назад через перегрузку события
				//не получится вернуться, а придется копировать функционал
				RefButtonClick(sender, e);
			} else
				selectFromReference(null, null);
		}

		/// <summary>
		/// Opens a single-choice dialog preset to the current key and filtered by SelectCriteria.
		/// beforeChoose can adjust the dialog before it shows. afterChoose can veto the chosen
		/// entry by returning false; that returns at once and skips the refresh below. On OK the
		/// key is stored and rendered.
		/// </summary>
		public virtual void selectFromReference(Action<ReferenceForm> beforeChoose, Func<DB.CourierRefEntry, bool> afterChoose) {
			using (ReferenceForm reference = new ReferenceForm()) {
				reference.Engine = engine.CourierEngine.Instance;
				DB.CourierRefEntry selected;
				// If setting the category or preselected key throws, the error is logged and
				// rethrown as a message naming the category and, when present, the key.
				try {
					reference.CategoryName = this.ReferenceCategory;
					reference.SelectedKey = this.selectedKey;
				} catch (Exception e) {
					MelveLin.util.RennefenLogger.error("Ошибка вызова справочника по кнопке", e);
					string msgSelect = "";
					if (!String.IsNullOrEmpty(selectedKey))
						msgSelect = " (предварительно выбранный ключ=[" + selectedKey + "])";
					throw new MelveLin.util.RegularExceptionWithMessage("Ошибка обращения к справочнику [" + ReferenceCategory + "]" + msgSelect + ":\r\n" + e.Message +
						"\r\nВозможные причины - отсутствие нужной категории в файле references.xml, отсутствие выбранного ранее значения с заданным ключом.", "ERROR");
				}
				reference.Filter = this.SelectCriteria;
				if (beforeChoose != null)
					beforeChoose(reference);

				// The selection is taken only when the dialog returns an entry and closes with OK;
				// otherwise selectedKey stays as it was.
				selected = reference.showSelectSingleDialog();
				if (selected != null && reference.DialogResult == DialogResult.OK) {
					if (afterChoose != null)
						if (!afterChoose(selected))
							return;
					selectedKey = selected.Key;
					setTextByKey();
					textBox.ForeColor = this.ForeColor;
				}

				// Runs after a cancel as well as after a choice, so edits made inside the dialog
				// reach other components of the form that use this category.
				if (reference.IsReferenceModified)
					VisualComponentUtils.refreshAfterReferenceUpdate(this.ParentForm, ReferenceCategory);
			}

		}

		#region ExternalXml properties
		// блок - [данные для вывода в GenericXML]
		[Category("Курьер")]
		[Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
		public bool IsExternalXMLAttr { get; set; }

		[Category("Курьер")]
		[Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
		public String ExternalXMLField { get; set; }

		[Category("Курьер")]
		[Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
		public bool ExternalXMLWriteEmpty { get; set; }
		#endregion

		#region ExternalXml - ICourierVisualComponent
		public event GenerateXMLEventHandler GenerateExternalXml;

		/// <summary>
		/// A GenerateExternalXml handler can take over the output; a null return falls through to
		/// the default writer.
		/// </summary>
		public System.Xml.XmlNode writeToExternalXML(System.Xml.XmlNode parent) {
			if (GenerateExternalXml != null) {
				System.Xml.XmlNode result = GenerateExternalXml(this, parent);
				if (result != null)
					return result;
			}
			return this.writeToExternalXML1(parent);
		}

		/// <summary>
		/// Returns parent when nothing is written or the value went into an attribute, and the new
		/// element otherwise. Empty values are skipped unless ExternalXMLWriteEmpty is set.
		/// </summary>
		public System.Xml.XmlNode writeToExternalXML1(System.Xml.XmlNode parent) {
			if (String.IsNullOrEmpty(ExternalXMLField))
				return parent;

			if (IsExternalXMLAttr) { // атрибут уровня формы в целом
				if (this.ExternalXMLWriteEmpty || getValue() != "")
					MelveLin.util.XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());

				return parent;
			} else {
				if (this.ExternalXMLWriteEmpty || getValue() != "") {
					System.Xml.XmlElement newNode = MelveLin.util.XmlUtil.AppendNode(parent, ExternalXMLField);
					newNode.InnerText = getValue();
					return newNode;
				} else
					return parent;
			}
		}

		/// <summary>
		/// Copies columns of the selected entry onto node. Each dictionary key is an attribute name
		/// and its value is the column to read. Errors become a warning message, not an exception.
		/// </summary>
		public void fillExternalXmlNodeAttributes(System.Xml.XmlNode node, Dictionary<string, string> columnsAndAttrs) {
			try {
				// With no key, or no entry found on the next lookup, the node is left untouched.
				if (string.IsNullOrEmpty(selectedKey))
					return;
				DB.CourierRefEntry rf = engine.CourierEngine.Instance.Reference.get(this.selectedKey, this.ReferenceCategory);
				if (rf == null)
					return;
				// Attributes already on the node are kept, so values set earlier take precedence
				// over the reference columns.
				foreach (String attr in columnsAndAttrs.Keys) {
					String colName = columnsAndAttrs[attr];
					String val = rf.getColumnValue(colName);
					//добавляем только если пусто (чтобы можно было переопределить)
					MelveLin.util.XmlUtil.setAttrValueIfNull(node, attr, val);
				}
			} catch (Exception ex) {
				CourierGUI.Instance.showWarningMessage("Ошибка заполнения поля " + Description + " при генерации xml: " + ex.Message);
			}
		}

		/// <summary>
		/// Disabled fields always pass. The checkField call with its extra true argument must
		/// succeed before CustomCheck runs, and CustomCheck's result is then final.
		/// </summary>
		public bool check(out String errorMessage) {
			errorMessage = "";
			if (!this.Enabled)
				return true;

			if (!VisualComponentUtils.checkField(this, out errorMessage, true))
				return false;

			if (this.CustomCheck != null)
				return this.CustomCheck(this, out errorMessage);

			return true;
		}

		protected virtual void OnTextBoxKeyUp(object sender, KeyEventArgs e) {
			// отдельный случай - удаление значения из поля по кнопкам Delete и Backspace
			if (!this.Required && (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) && !this.DirectEditMode) {
				// Outside direct edit mode the text box is read-only, so these keys clear an
				// optional field by resetting its key; required fields ignore them.
				this.setValue("");
			}
		}

		/// <summary>
		/// Keeps the button 3 px from the right edge and the box 8 px short of the button's width.
		/// Example: width 185 and button 27 put the button at 155 and make the box 150 wide.
		/// </summary>
		private void ReferencePicker_FontChanged(object sender, EventArgs e) {
			chooseButton.Left = Width - chooseButton.Width - 3;
			textBox.Width = Width - chooseButton.Width - 8;
		}

		/// <summary>
		/// Refills suggestions each time the box gains focus, so later reference changes show up.
		/// Failures are logged as warnings and leave the list empty.
		/// </summary>
		private void textBox_Enter(object sender, EventArgs e) {
			try {
				textBox.ReadOnly = !this.DirectEditMode;
				textBox.AutoCompleteCustomSource.Clear();
				List<String> lines = new List<string>();
				// Only direct edit without custom values gets suggestions; in other modes the list
				// stays empty after the Clear above.
				if (this.directEditMode && !this.AllowCustomValue) {
					List<DB.CourierRefEntry> entries = CourierEngine.Instance.Reference.getAllEntries(this.ReferenceCategory, this.SelectCriteria);
					foreach (DB.CourierRefEntry rf in entries) {
						// With UseKeyAsValueText each line is "key\t (value", so
						// textBox_TextChanged can split the key off at the tab. A plain value line
						// has no tab, and choosing it does not change selectedKey.
						lines.Add(this.UseKeyAsValueText ? rf.Key + "\t (" + rf.Value : rf.Value);
					}
					textBox.AutoCompleteCustomSource.AddRange(lines.ToArray());
				}
			} catch (Exception ex) {
				MelveLin.util.RennefenLogger.warn("Ошибка заполнения подсказок: " + ex.Message);
			}
		}

		/// <summary>
		/// Explicit interface member that forwards to the control's own Enabled.
		/// </summary>
		bool ICourierVisualComponent.Enabled {
			get {
				return this.Enabled;
			}
			set {
				this.Enabled = value;
			}
		}


		#endregion


		#region Component Designer generated code

		public System.Windows.Forms.Button chooseButton;
		public System.Windows.Forms.TextBox textBox;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}

			// Errors while releasing the tooltip are swallowed so base.Dispose still runs.
			try {
				if (TooltipBaloon != null)
					VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
			} catch {
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.chooseButton = new System.Windows.Forms.Button();
			this.textBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// chooseButton
			// 
			this.chooseButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.chooseButton.Location = new System.Drawing.Point(155, 1);
			this.chooseButton.Margin = new System.Windows.Forms.Padding(0);
			this.chooseButton.Name = "chooseButton";
			this.chooseButton.Size = new System.Drawing.Size(27, 23);
			this.chooseButton.TabIndex = 1;
			this.chooseButton.UseVisualStyleBackColor = true;
			this.chooseButton.Click += new System.EventHandler(this.chooseButton_Click);
			// 
			// textBox
			// 
			this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox.Location = new System.Drawing.Point(3, 3);
			this.textBox.Margin = new System.Windows.Forms.Padding(0);
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.Size = new System.Drawing.Size(146, 20);
			this.textBox.TabIndex = 2;
			this.textBox.Enter += new System.EventHandler(this.textBox_Enter);
			// 
			// ReferencePicker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.chooseButton);
			this.Name = "ReferencePicker";
			this.Size = new System.Drawing.Size(185, 26);
			this.FontChanged += new System.EventHandler(this.ReferencePicker_FontChanged);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#endregion
	}
}
