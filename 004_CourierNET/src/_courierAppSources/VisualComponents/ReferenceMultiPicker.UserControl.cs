/*
 * Multi-select counterpart of ReferencePicker. The text box itself holds the chosen reference keys
 * joined with ";", and that text is saved, validated and exported as is, with no separate key
 * field. The choose button opens a multiple-choice dialog seeded with the keys in the box and
 * writes the chosen keys back in sorted order. The info button looks up each key and shows its
 * value. init must run to attach the tooltip, the icons and the text-change handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Courier.NET.GUI;

namespace Courier.NET.VisualComponents
{
    public class ReferenceMultiPicker : UserControl, ICourierVisualComponent
    {
        protected String xmlTagName;

        /// <summary>
        /// Separator between keys in the text box. Splitting treats each of its characters as a
        /// delimiter; joining uses the whole string.
        /// </summary>
        private const String SEPARATOR = ";";

        //это необходимо для реализации "навязывания" доп. проверки значения.
        //вызывается ПОСЛЕ основных проверок
        public event CheckFieldEventHandler CustomCheck;

        public ToolTip TooltipBaloon = null;
        protected Color OrigBackColor = Color.White;

        //события вызываются по сигнализации первичного TextBox-а
        [Browsable(true)]
        public event EventHandler TextChanged;
        [Browsable(true)]
        public event EventHandler RefButtonClick;

        #region GUI properties
        [Category("Курьер")]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public string XmlTagName
        {
            get
            {
                // Example: with Name "multi1" and ExternalXMLField "codes", an unset tag name
                // yields "multi1_codes".
                return String.IsNullOrWhiteSpace(xmlTagName) ? (this.Name + "_" + ExternalXMLField) : xmlTagName;
            }
            set
            {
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
        [Description("Полное описание поля для подсказки")]
        public String ToolTipText { get; set; }
        #endregion

        #region ICourierVisualComponent onLoad
        /// <summary>
        /// Saves the joined key list exactly as it appears in the box. There is no value attribute,
        /// because no display text exists apart from the keys.
        /// </summary>
        public System.Xml.XmlNode writeToXML(System.Xml.XmlNode parent)
        {
            System.Xml.XmlNode node = VisualComponentUtils.createComponentXmlNode(this, parent);
            node.InnerText = textBox.Text;

            if (this.IsDocHeader)
                MelveLin.util.XmlUtil.setAttrValue(node, "header", "true");
            return node;
        }

        public void readFromXML(System.Xml.XmlNode node)
        {
            // Restores the text directly; no reference lookup runs, so unknown keys are only
            // revealed through the info button.
            textBox.Text = node.InnerText;
        }

        public ICourierDocumentBaseForm form { get; set; }

        /// <summary>
        /// Besides the tooltip, this attaches the icons of both buttons and the text-change handler
        /// that drives validation.
        /// </summary>
        public void init(ICourierDocumentBaseForm form)
        {
            this.form = form;

            if (TooltipBaloon == null)
                TooltipBaloon = VisualComponentUtils.generateTooltipForComponent(this, textBox);
            else
                VisualComponentUtils.updateToolTipForComponent(this, textBox, TooltipBaloon);

            // Icon errors are swallowed; if one throws, the tab settings after it are skipped.
            try
            {
                chooseButton.Image = MelveLin.GUI.GenericArmGUI.iconsCache.getIcon("kaddressbook.png");
                infoButton.Image = MelveLin.GUI.GenericArmGUI.iconsCache.getIcon("info.png");

                // избегаем возвращения фокуса в поле по всяким фоновым таймерам
                textBox.TabIndex = 0;
                chooseButton.TabStop = false;
            }
            catch
            {
            }
            // Text set before this subscription does not raise TextChanged or run validation.
            textBox.TextChanged += new EventHandler(textBox_TextChanged);
        }

        /// <summary>
        /// Unlike the single picker, this handler does no key parsing, because the text already is
        /// the key list.
        /// </summary>
        protected virtual void textBox_TextChanged(object sender, EventArgs e)
        {
            if (this.TextChanged != null)
                TextChanged(this, null);

            // Если не задан паттерн для проверки - ничего не делаем
            if (String.IsNullOrEmpty(this.CheckPattern) || this.Text.Length == 0)
                return;
            //выполняем проверку, но только по строке
            //если прошла - закрашиваем нормальным цветом, иначе - КРАСНЫМ.
            String errorMessage;            
            // CustomCheck runs only when checkField returns true, and its result replaces
            // checkField's.
            bool isError = VisualComponentUtils.checkField(this, out errorMessage);

            if (isError && CustomCheck != null)
                isError = CustomCheck(this, out errorMessage);

            this.ForeColor = isError ? MelveLin.GUI.CustomColorPalette.MainForeColor : Color.Red;
        }

        /// <summary>
        /// The value is the raw joined key list, e.g. "A1;B2", never null.
        /// </summary>
        public String getValue()
        {
            String val = textBox.Text;
            return val == null ? "" : val;
        }
        /// <summary>
        /// After init, this assignment raises TextChanged and reruns the pattern check.
        /// </summary>
        public void setValue(String value)
        {
            textBox.Text = value;
        }

        #endregion
        #region GUI properties (designer category)
        //Обязательное ли поле
        protected bool required = false;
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
                this.required = value;

                // Required fields keep OrigBackColor, while optional ones take the shared
                // not-required color.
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

        private void textBox_MouseLeave(object sender, EventArgs e)
        {
            this.OnMouseLeave(e);
        }

        private void textBox_MouseHover(object sender, EventArgs e)
        {
            this.OnMouseHover(e);
        }

        #endregion

        public ReferenceMultiPicker()
        {
            InitializeComponent();
        }

        private void chooseButton_Click(object sender, EventArgs e)
        {
            // A subscriber fully replaces the built-in dialog and receives the button as sender.
            if (RefButtonClick != null)
            {
                //это работает аналогично "переопределению"
                //но если уж встроено в проект, то назад через перегрузку события
                //не получится вернуться, а придется копировать функционал
                RefButtonClick(sender, e);                
            }
            else
                selectFromReference(null, null);
        }

        /// <summary>
        /// Unlike the single picker, exceptions from setting the category are not caught here.
        /// afterChoose sees the whole selected list and can veto it by returning false, which also
        /// skips the modified-reference refresh.
        /// </summary>
        public virtual void selectFromReference(Action<ReferenceForm> beforeChoose, Func<List<DB.CourierRefEntry>, bool> afterChoose)
        {
            using (ReferenceForm reference = new ReferenceForm())
            {
                reference.Engine = engine.CourierEngine.Instance;
                reference.CategoryName = this.ReferenceCategory;
                reference.Filter = this.SelectCriteria;
                if (beforeChoose != null)
                    beforeChoose(reference);

                // The current keys become the preselection. Empty pieces are dropped and
                // duplicates collapse in the set, so "A1;;B2;A1" seeds {A1, B2}.
                var selected = reference.showSelectMiltipleDialog(new HashSet<String>(textBox.Text.Split(SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)));
                if (selected != null && reference.DialogResult == DialogResult.OK)
                {
                    if (afterChoose != null) 
                        if (!afterChoose(selected)) 
                            return;

                    List<String> keys = new List<string>();
                    foreach (DB.CourierRefEntry rf in selected)
                    {
                        keys.Add(rf.Key);
                    }
                    // Sorting makes the stored text independent of the order in which entries were
                    // picked.
                    keys.Sort();

                    textBox.Text = MelveLin.util.TextUtils.getCommaSeparatedList(keys, false, SEPARATOR);
                    textBox.ForeColor = this.ForeColor;
                }

                // Runs whether or not a selection was accepted, so reference edits made in the
                // dialog reach other components of the form that use this category.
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
        public event CourierTextBox.GenerateXMLEventHandler GenerateExternalXml;

        /// <summary>
        /// A GenerateExternalXml handler returning a node replaces the default output; null falls
        /// back to it.
        /// </summary>
        public System.Xml.XmlNode writeToExternalXML(System.Xml.XmlNode parent)
        {
            if (GenerateExternalXml != null)
            {
                System.Xml.XmlNode result = GenerateExternalXml(this, parent);
                if (result != null)
                    return result;
            }
            return this.writeToExternalXML1(parent);
        }

        /// <summary>
        /// The whole joined key list goes out as one attribute or one element, not as one node per
        /// key. The method returns parent unless a new element is appended.
        /// </summary>
        public System.Xml.XmlNode writeToExternalXML1(System.Xml.XmlNode parent)
        {
            if (String.IsNullOrEmpty(ExternalXMLField))
                return parent;

            if (IsExternalXMLAttr)  // атрибут уровня формы в целом
            {
                if (this.ExternalXMLWriteEmpty || getValue() != "")
                    MelveLin.util.XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());

                return parent;
            }
            else
            {
                if (this.ExternalXMLWriteEmpty || getValue() != "")
                {
                    System.Xml.XmlElement newNode = MelveLin.util.XmlUtil.AppendNode(parent, ExternalXMLField);
                    newNode.InnerText = getValue();
                    return newNode;
                }
                else
                    return parent;
            }
        }

        /// <summary>
        /// Disabled fields always pass, and checkField must succeed before CustomCheck gets the
        /// final word.
        /// </summary>
        public bool check(out String errorMessage)
        {
            errorMessage = "";
            if (!this.Enabled)
                return true;

            if (!VisualComponentUtils.checkField(this, out errorMessage, true))
                return false;

            if (this.CustomCheck != null)
                return this.CustomCheck(this, out errorMessage);

            return true;
        }

        /// <summary>
        /// Pins the info button 3 px from the right, with the choose button just left of it.
        /// Example: width 185 and buttons 27 give info at 155, choose at 125 and a box 120 wide.
        /// </summary>
        private void ReferencePicker_FontChanged(object sender, EventArgs e)
        {
            infoButton.Left = Width - infoButton.Width - 3;
            chooseButton.Left = Width - infoButton.Width - chooseButton.Width - 6;
            textBox.Width = Width - infoButton.Width - chooseButton.Width - 11;
        }

        /// <summary>
        /// Builds one message with a "key - value" line per key in the box.
        /// </summary>
        private void infoButton_Click(object sender, EventArgs e)
        {
            List<String> keys = new List<String>(textBox.Text.Split(SEPARATOR.ToCharArray()));
            StringBuilder msg = new StringBuilder();
            foreach (String key in keys)
            {
                try
                {
                    // Each key is looked up on its own, so one bad key does not stop the rest of
                    // the list.
                    msg.AppendLine(key + " - " + engine.CourierEngine.Instance.Reference.get(key, this.ReferenceCategory).Value);
                }
                catch
                {
                    // Any lookup exception for this key is shown as a not-found marker on its
                    // line.
                    msg.AppendLine(key + " - [КОД НЕ НАЙДЕН В СПРАВОЧНИКЕ]");
                }
            }
            CourierGUI.Instance.showMessage("Выбранные значения: \r\n" + msg);
        }

        /// <summary>
        /// Explicit interface member that forwards to the control's own Enabled.
        /// </summary>
        bool ICourierVisualComponent.Enabled
        {
            get
            {
                return this.Enabled;
            }
            set
            {
                this.Enabled = value;
            }
        }

        #endregion

        #region Component Designer generated code

        public System.Windows.Forms.Button chooseButton;
        public System.Windows.Forms.TextBox textBox;
        public System.Windows.Forms.Button infoButton;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Errors while releasing the tooltip are swallowed so base.Dispose still runs.
            try
            {
                if (TooltipBaloon != null)
                    VisualComponentUtils.disposeOfToolTip(form, TooltipBaloon);
            }
            catch
            {
            }

            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chooseButton = new System.Windows.Forms.Button();
            this.textBox = new System.Windows.Forms.TextBox();
            this.infoButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chooseButton
            // 
            this.chooseButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.chooseButton.Location = new System.Drawing.Point(131, 0);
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
            this.textBox.Size = new System.Drawing.Size(128, 20);
            this.textBox.TabIndex = 2;
            // 
            // infoButton
            // 
            this.infoButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.infoButton.Location = new System.Drawing.Point(158, 0);
            this.infoButton.Margin = new System.Windows.Forms.Padding(0);
            this.infoButton.Name = "infoButton";
            this.infoButton.Size = new System.Drawing.Size(27, 23);
            this.infoButton.TabIndex = 3;
            this.infoButton.UseVisualStyleBackColor = true;
            this.infoButton.Click += new System.EventHandler(this.infoButton_Click);
            // 
            // ReferenceMultiPicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.infoButton);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.chooseButton);
            this.Name = "ReferenceMultiPicker";
            this.Size = new System.Drawing.Size(185, 26);
            this.FontChanged += new System.EventHandler(this.ReferencePicker_FontChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
