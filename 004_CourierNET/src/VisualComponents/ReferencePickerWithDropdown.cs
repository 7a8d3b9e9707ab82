/*
 * Edits a reference-book value through a combo box and a picker button, keeping the chosen key in
 * selectedKey apart from the text shown. A key comes in through readFromXML or setValue, which
 * look up its display text in CourierEngine.Instance.Reference. It can then be changed by typing,
 * by picking from a dropdown of entries whose key starts with the typed text, or by picking in the
 * ReferenceForm dialog. writeToXML saves the key together with the display text,
 * writeToExternalXML writes getValue() according to the external-format properties, and check runs
 * the field rules. init must follow construction to attach validation, the key handler and the
 * tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Courier.NET.GUI;
using MelveLin.GUI;
using Courier.NET.DB;
using Courier.NET.engine;
using MelveLin.util;

namespace Courier.NET.VisualComponents
{
    public class ReferencePickerWithDropdown : UserControl, ICourierVisualComponent
    {
        /// <summary>
        /// Reference key that is serialized. It can differ from the combo text, which may hold the
        /// entry's value instead.
        /// </summary>
        private string selectedKey;
        /// <summary>
        /// Display text last set from a resolved entry. While the combo text equals it, text
        /// handlers keep selectedKey. Once the text differs, the text itself becomes the key.
        /// </summary>
        private string shownText;
        public Button chooseButton;
        public ComboBox textBox;
        private IContainer components = null;

        [Browsable(true)]
        public new event EventHandler TextChanged;

        protected string xmlTagName;

        [Category("Курьер")]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName
        {
            get {
                // Falls back to Name plus the external field, e.g. Name "cityPicker" and
                // ExternalXMLField "City" give "cityPicker_City".
                return String.IsNullOrWhiteSpace(xmlTagName) ? this.Name+"_"+ExternalXMLField : xmlTagName;
            }

            set
            {
                xmlTagName = value;

            }
        }


        [Category("Курьер")]
        [Description("Паттерн RegExp для проверки значения")]
        public string CheckPattern
        {
            get;
            set;
        }

        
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
        [DefaultValue(false)]
        [Description("Выводить ключ как текстовое представление")]
        public bool UseKeyAsValueText { get; set; }

        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]
        public string ToolTipText
        {
            get; set;
        }
        public ToolTip TooltipBaloon = null;

        public XmlNode writeToXML(XmlNode parent)
        {
            XmlNode c  = VisualComponentUtils.createComponentXmlNode(this, parent);

            // The key goes into the node text. When the visible value differs, as with key "123"
            // shown as "Moscow", the display text is added as a "value" attribute.
            c.InnerText = selectedKey;

            if (selectedKey != getValue())
                XmlUtil.setAttrValueIfNull(c, "value", getValue());

            if (IsDocHeader)
                XmlUtil.setAttrValue(c, "header", "true");
            return c;
        }

        public void readFromXML(XmlNode node)
        {
            selectedKey = node.InnerText;
            setTextByKey();
        }

        /// <summary>
        /// With UseKeyAsValueText the key itself is shown. Otherwise the entry is looked up in
        /// ReferenceCategory. Any lookup exception, such as an unknown key, leaves the raw key
        /// visible in red.
        /// </summary>
        public void setTextByKey() {
            if (UseKeyAsValueText)
            {
                textBox.Text = selectedKey;
                return;
            }
            try
            {
                CourierRefEntry e = CourierEngine.Instance.Reference.get(selectedKey, ReferenceCategory);

                // shownText is assigned before textBox.Text, so textBox_TextChanged_1 sees
                // matching text and does not overwrite selectedKey with the display value.
                textBox.Text = shownText = e.Value;
                textBox.ForeColor = this.ForeColor;
            }
            catch
            {
                textBox.Text = selectedKey;
                textBox.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// ссылка на родительскую форму
        /// </summary>
        public ICourierDocumentBaseForm form { get; set; }

        public void init(ICourierDocumentBaseForm form)
        {
            // Each call creates or refreshes the tooltip and attaches the handlers below.
            // Exceptions while loading the icon or wiring keys are swallowed, but the TextChanged
            // handler is attached regardless.
            this.form = form;
            if (TooltipBaloon==null)
                TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this, textBox);
            else
                VisualComponentUtils.updateToolTipForComponent(this, textBox, TooltipBaloon);
            try
            {
                chooseButton.Image = (Image)GenericArmGUI.iconsCache.getIcon("kaddressbook.png", 16);
                 
                textBox.KeyUp += new KeyEventHandler(OnTextBoxKeyUp);
                textBox.TabIndex = 0;
                chooseButton.TabStop = false;
            }
            catch { }
            // Attached after the designer's textBox_TextChanged_1, so the tab-stripping and key
            // update run before this validation handler.
            textBox.TextChanged += new EventHandler(textBox_TextChanged);
        }

        protected virtual  void textBox_TextChanged(object sender, EventArgs e)
        {
            // Forwards the inner combo's change as this control's TextChanged, with null event
            // args.
            if (TextChanged != null) TextChanged(this, null);
            if (string.IsNullOrEmpty(CheckPattern) || this.Text.Length == 0) return;
            string message;
            bool t = VisualComponentUtils.checkField(this, out message, false);
            if (t && CustomCheck!=null)
                 t= CustomCheck(this, out message);

            this.ForeColor = t ? CustomColorPalette.MainForeColor : Color.Red;

        }

        public string getValue( )
        {
            // Returns the key or the visible text, depending on UseKeyAsValueText. It never
            // returns null; an unset value yields "".
            string t = UseKeyAsValueText ? selectedKey : textBox.Text;
            if (t == null) t = "";
            return t;
        }

        public void setValue(string value)
        {
            selectedKey = value;
            setTextByKey();
        }

        [Category("Курьер")]
        [Description("Обязано ли поле иметь непустое значение")]
        public bool Required
        {
            get { return required; }
            set {
                required = value;
                // Required fields keep OrigBackColor; optional ones get the shared not-required
                // colour. The tooltip is refreshed only after init has created it.
                textBox.BackColor = required ? OrigBackColor : CourierTextBox.NOT_REQUIRED_BGCOLOR;
                if (TooltipBaloon != null) VisualComponentUtils.updateToolTipForComponent(this, textBox, TooltipBaloon);

             }
            
        }
        protected Color OrigBackColor = Color.White;
        protected bool required = false;

        [Category("Курьер")]
        [Description("Имя категории справочника")]
        public string ReferenceCategory { get; set; }

        [Category("Курьер")]
        [Description("Доп. SQL-фильтр для отбора записей из справочника")]
        public string SelectCriteria { get; set; }

        private void textBox_MouseLeave(Object sender, EventArgs e)
        {
            this.OnMouseLeave(e);
        }

        private void textBox_MouseHover(Object sender, EventArgs e)
        {
            this.OnMouseHover(e);
        }


        public string SelectedKey { get { return selectedKey; } }

        public ReferencePickerWithDropdown()
        {
            InitializeComponent();
        }

        private void chooseButton_Click(object sender, EventArgs e)
        {
            using (ReferenceForm referenceForm = new ReferenceForm())
            {
                referenceForm.Engine = CourierEngine.Instance;
                referenceForm.CategoryName = ReferenceCategory;
                referenceForm.SelectedKey = selectedKey;
                referenceForm.Filter = SelectCriteria;

                CourierRefEntry picked = referenceForm.showSelectSingleDialog();
                // Changes apply only when an entry was returned and the dialog closed with OK.
                // Cancelling keeps the previous key and text.
                if (picked != null && referenceForm.DialogResult == DialogResult.OK)
                {
                    selectedKey = picked.Key;
                    // shownText is assigned before the combo text, so the following TextChanged
                    // keeps picked.Key as the selected key.
                    textBox.Text = shownText = UseKeyAsValueText ? picked.Key : picked.Value;
                    textBox.ForeColor = this.ForeColor;
                }
            }
        }

        [Category("Курьер")]
        [Description("Выводить ли поле как атрибут, а не тэг, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool IsExternalXMLAttr
        {
            get;
            set;
        }

        [Category("Курьер")]
        [Description("Имя тэга, при ВНЕШНЕЙ сериализации (по формату)")]
        public string ExternalXMLField
        {
            get;
            set;
        }


        [Category("Курьер")]
        [Description("Выводить ли в файл пустое значение, при ВНЕШНЕЙ сериализации (по формату)")]
        public bool ExternalXMLWriteEmpty
        {
            get;
            set;
        }

        public XmlNode writeToExternalXML(XmlNode parent)
        {
            // With no external field name nothing is written and the parent is returned. Attribute
            // mode also returns the parent. Element mode returns the new child element.
            if (string.IsNullOrEmpty(ExternalXMLField))
                return parent;
            if (IsExternalXMLAttr)
            {
                if (ExternalXMLWriteEmpty || getValue()!="")
                    XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());
                return parent;
            }
            if (ExternalXMLWriteEmpty || getValue() != "")
            {
                XmlElement e = XmlUtil.AppendNode(parent, ExternalXMLField);
                e.InnerText = getValue();
                return e;
            }
            else
                return parent;
        }

        public bool check(out string errorMessage)
        {
            errorMessage = "";
            // A disabled field always passes. Otherwise the generic rules run first, and
            // CustomCheck runs only if they succeed.
            if (!Enabled) // компонент выключен?
                return true;
            if (!VisualComponentUtils.checkField(this, out errorMessage, true))
                return false;
            if (CustomCheck != null)
                return CustomCheck(this, out errorMessage);
            return true;

        }

        public event CheckFieldEventHandler CustomCheck;



        protected virtual void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            // For optional fields, Delete or Backspace asks for confirmation and then clears the
            // key through setValue("").
            if ((!Required) && (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back))
                if (GenericArmGUI.getInstance().showWarningDlg("Очистить значение необязательного справочного поля "+Description+"?"))
                    setValue("");
            if (e.KeyCode == Keys.Down)
            {
                // Opening the list raises DropDown, which rebuilds the items from the current
                // text.
                textBox.DroppedDown = true;
            }


        }

        bool ICourierVisualComponent.Enabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }



        /// <summary>
        /// Entries are loaded once, on the first non-empty dropdown, and reused afterwards. Later
        /// changes to ReferenceCategory or SelectCriteria do not reload them.
        /// </summary>
        List<CourierRefEntry> entries = null;

        private void textBox_DropDown(object sender, EventArgs e)
        {
            textBox.Items.Clear();
            // With empty text the list stays empty and no lookup is made.
            if (textBox.Text == "") return;
            if (entries == null)
                   entries= CourierEngine.Instance.Reference.getAllEntries(ReferenceCategory, SelectCriteria);

            List<string> l = new List<string>();
            string st;
            foreach (CourierRefEntry e1 in entries)
            {
                
                // Items are formatted as "key\t value" and filtered by prefix, so the typed text
                // matches keys: "12" matches "123\t Moscow".
                st= e1.Key + "\t "+e1.Value;
                if (st.StartsWith(textBox.Text))
                    l.Add(st);
            }
            textBox.Items.Clear();
            textBox.Items.AddRange(l.ToArray());
        }



        private string fixText(string s)
        {
            if (s == null) return "";
            string result = s;

            // Cuts everything from the first tab, e.g. "123\t Moscow" gives "123". A tab at
            // position 0 is left in place.
            if (result.IndexOf("\t") > 0)
            {
                result = result.Substring(0, result.IndexOf("\t"));
            }
            return result;
        }

        private void textBox_Leave(object sender, EventArgs e)
        {
            textBox.Text = fixText(textBox.Text);
            // Text that no longer equals the resolved display text is taken as a typed key.
            if (textBox.Text != shownText)
                selectedKey = textBox.Text;
        }

        private void textBox_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                // With no selection, SelectedIndex is -1, the indexer throws, and the catch leaves
                // the key unchanged. Otherwise the item is replaced by its bare key, so the combo
                // shows the key.
                string noid = fixText((string)textBox.Items[textBox.SelectedIndex]);
                textBox.Items[textBox.SelectedIndex] = noid;
                selectedKey = noid;
                textBox.ForeColor = this.ForeColor;
            }
            catch
            {
                
            }

        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down && !textBox.DroppedDown)
            {
                // Clears stale items before the arrow's default handling, so it has nothing to
                // step through. OnTextBoxKeyUp then opens and refills the list.
                textBox.Items.Clear();
            }
        }

        private void textBox_TextChanged_1(object sender, EventArgs e)
        {
            // Setting the stripped text raises TextChanged again; on that pass fixText changes
            // nothing, so the recursion stops.
            textBox.Text = fixText(textBox.Text);
            if (textBox.Text != shownText)
            {
                selectedKey = textBox.Text;
                // Clearing shownText means later edits count as typed keys until a lookup or pick
                // sets it again.
                shownText = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer wiring made at construction. These handlers are attached before those added by
        /// init, so they run first on shared events.
        /// </summary>
        private void InitializeComponent()
        {
            this.chooseButton = new Button();
            this.textBox = new ComboBox();
            this.SuspendLayout();
            // 
            // chooseButton
            // 
            this.chooseButton.Anchor = AnchorStyles.Right;
            this.chooseButton.Location = new Point(155, 1);
            this.chooseButton.Margin = new Padding(0);
            this.chooseButton.Name = "chooseButton";
            this.chooseButton.Size = new Size(27, 23);
            this.chooseButton.TabIndex = 1;
            this.chooseButton.UseVisualStyleBackColor = true;
            this.chooseButton.Click += new EventHandler(this.chooseButton_Click);
            // 
            // textBox
            // 
            this.textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.textBox.DropDownHeight = 300;
            this.textBox.DropDownWidth = 500;
            this.textBox.IntegralHeight = false;
            this.textBox.Location = new Point(3, 3);
            this.textBox.Margin = new Padding(0);
            this.textBox.MaxDropDownItems = 20;
            this.textBox.Name = "textBox";
            this.textBox.Size = new Size(146, 21);
            this.textBox.TabIndex = 2;
            this.textBox.DropDown += new EventHandler(this.textBox_DropDown);
            this.textBox.DropDownClosed += new EventHandler(this.textBox_DropDownClosed);
            this.textBox.TextChanged += new EventHandler(this.textBox_TextChanged_1);
            this.textBox.KeyDown += new KeyEventHandler(this.textBox_KeyDown);
            this.textBox.Leave += new EventHandler(this.textBox_Leave);
            // 
            // ReferencePickerWithDropdown
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.chooseButton);
            this.Name = "ReferencePickerWithDropdown";
            this.Size = new Size(185, 26);
            this.ResumeLayout(false);
        }

    }
}
