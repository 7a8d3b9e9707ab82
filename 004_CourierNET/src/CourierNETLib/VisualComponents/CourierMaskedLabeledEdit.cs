/*
 * Builds the same labelled field as CourierLabeledEdit around a CourierMaskedTextBox, so input
 * follows an edit mask set through Mask. Layout, forwarding of properties, highlighting on edit,
 * XML input and output and the check chain work as in the unmasked control. The one difference for
 * data is EmptyMaskedValue: getValue reports text equal to it as "", and since writeToExternalXML1
 * reads through getValue, such a field counts as empty in external output. Internal XML is written
 * by the inner box from its raw Text, so it keeps the masked text unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using MelveLin.GUI;
using MelveLin.util;
using Courier.NET.GUI;
using CourierNETLib.GUI;
using CourierNETLib.VisualComponents;

namespace Courier.NET.VisualComponents
{
    /*
     * CourierMaskedLabeledEdit
     * Реализация на курьере "Label+Text": для ввода/вывода значения с подписью 
     * возможен вывод подписи как сверху, так и снизу
     */

    public class CourierMaskedLabeledEdit : UserControl, ICourierVisualComponent, ICourierFormatOnReadComponent
    {

        /// <summary>
        /// A separate enum from CourierLabeledEdit.ControlsOrientation with the same values;
        /// Horizontal puts the label left of the box, Vertical above it.
        /// </summary>
        public enum ControlsOrientation { Horizontal = 0, Vertical = 1 }

        /// <summary>
        /// Hides Control.TextChanged; raised from textBox_TextChanged with this control as sender.
        /// </summary>
        [Browsable(true)]
        public new event EventHandler TextChanged;

        #region контрол

        /// <summary>
        /// Text that getValue maps to "", compared after the optional trim. For example, if set to
        /// "(   )" and the box text is exactly "(   )", getValue returns ""; with TrimTextValue the
        /// value must match the trimmed form. The default "" leaves values unchanged.
        /// </summary>
        public string EmptyMaskedValue { get; set; } = "";

        /// <summary>
        /// Form passed with TooltipBaloon to VisualComponentUtils.disposeOfToolTip in Dispose.
        /// </summary>
        public ICourierDocumentBaseForm form { set; get; }
        /// <summary>
        /// Disposed in Dispose when not null; not assigned anywhere in this class.
        /// </summary>
        public ToolTip TooltipBaloon = null;

        [Browsable(true)]
        public Label label = new Label();
        [Browsable(true)]
        public CourierMaskedTextBox textBox = new CourierMaskedTextBox();

        /// <summary>
        /// Backing field for Orientation; set it through the property so the layout follows.
        /// </summary>
        private ControlsOrientation orientation = ControlsOrientation.Horizontal;
        /// <summary>
        /// Backing field for Required; the setter also forwards it to the masked box.
        /// </summary>
        protected Boolean required = false;

        public CourierMaskedLabeledEdit()
            : base()
        {
            // Default size; the auto-sized label width is subtracted from this width in horizontal
            // layout.
            Width = 150;
            Height = 50;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // The right anchor lets the box stretch as the control is resized.
            textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            Padding p = textBox.Margin;
            p.Top = 0;
            p.Right = 0;
            p.Bottom = 0;

            Controls.Add(textBox);
            Controls.Add(label);

            // Initial layout with an empty label; LabelText and LabelFont rerun it once the label
            // has its real size.
            refreshControlsPosition();

            // Every edit of the masked box now passes through textBox_TextChanged.
            textBox.TextChanged += new EventHandler(textBox_TextChanged);
            textBox.TabIndex = 0;
        }

        /// <summary>
        /// Forwarded to the box, so the red error colour affects only the input text, not the
        /// label.
        /// </summary>
        public override Color ForeColor
        {
            get { return textBox.ForeColor; }
            set { textBox.ForeColor = value; }
        }

        /// <summary>
        /// Raw box text, without trimming or the EmptyMaskedValue rule that getValue applies.
        /// </summary>
        public override String Text
        {
            get
            {
                return textBox.Text;
            }
            set
            {
                textBox.Text = value;
            }
        }
        /// <summary>
        /// Mask of the inner box; virtual so subclasses can supply or adjust it.
        /// </summary>
        public virtual string Mask
        {
            get
            {
                return textBox.Mask;
            }
            set
            {
                textBox.Mask = value;
            }

        }

        /// <summary>
        /// Hides the base ReadOnly and forwards to the masked box.
        /// </summary>
        public new Boolean ReadOnly
        {
            get
            {
                return textBox.ReadOnly;
            }
            set
            {
                textBox.ReadOnly = value;
            }
        }

        /// <summary>
        /// Highlight first, then notify subscribers; virtual so subclasses can change the reaction.
        /// </summary>
        protected virtual void textBox_TextChanged(Object sender, EventArgs e)
        {
            checkValueWithHighlight();
            if (TextChanged != null) TextChanged(this, null);
        }

        /// <summary>
        /// Same colouring rules as in CourierLabeledEdit: main colour when there is nothing to
        /// check or Text is empty, red when checkField or CustomCheck rejects the value.
        /// </summary>
        public void checkValueWithHighlight()
        {
            if (string.IsNullOrEmpty(CheckPattern) &&
                 CustomCheck == null)
            {
                ForeColor = CustomColorPalette.MainForeColor; return;
            }

            // This looks at raw Text, not at getValue, so a box whose text equals EmptyMaskedValue
            // is still checked here.
            if (Text.Length == 0)
            {
                ForeColor = CustomColorPalette.MainForeColor; return;
            };

            String errorMessage;
            var result = VisualComponentUtils.checkField(this, out errorMessage, false);
            if (result && CustomCheck != null)
                result = CustomCheck(this, out errorMessage);

            if (result)
                ForeColor = CustomColorPalette.MainForeColor;
            else
                ForeColor = Color.Red;
        }

        /// <summary>
        /// Example: Width 150 with a label 60 wide places the box at Left 60 with Width 85
        /// horizontally; vertically it goes below the label at label.Height + 1 with Width 145.
        /// </summary>
        protected void refreshControlsPosition()
        {
            if (orientation == ControlsOrientation.Horizontal)
            {
                label.Top = 3;
                label.Left = 0;

                textBox.Top = 0;
                textBox.Left = label.Width;
                textBox.Width = Width - label.Width - 5;
            }
            else
            {
                label.Top = 0;
                label.Left = 0;

                textBox.Top = label.Height + 1;
                textBox.Left = 0;
                textBox.Width = Width - 5;
            }
        }

        [Category("Курьер")]
        [Description("Метка слева или сверху")]
        public ControlsOrientation Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                orientation = value;
                // The two orientations place the box differently, so the layout is recomputed.
                refreshControlsPosition();
            }
        }

        public int MaxTextLength
        {
            get
            {
                return textBox.MaxLength;
            }
            set
            {
                textBox.MaxLength = value;
            }
        }
        [Category("Курьер")]
        [Description("Текст метки")]
        public String LabelText
        {
            get
            {
                return label.Text;
            }
            set
            {
                label.Text = value;
                // Label text changes the auto-sized label width, so the box is moved and resized.
                refreshControlsPosition();
            }
        }

        [Category("Курьер")]
        [Description("Шрифт метки")]
        public Font LabelFont
        {
            get
            {
                return label.Font;
            }
            set
            {
                label.Font = value;
                // A new label font changes the label size, so the layout is recomputed.
                refreshControlsPosition();
            }
        }

        [Category("Курьер")]
        [Description("Цвет метки")]
        public Color LabelColor
        {
            get
            {
                return label.ForeColor;
            }
            set
            {
                label.ForeColor = value;
            }
        }

        [Category("Курьер")]
        [Description("Имя XML-тэга для ВНУТРЕННЕЙ сериализации. Обязано быть уникальным в пределах формы!")]
        public String XmlTagName
        {
            get
            {
                return textBox.XmlTagName;
            }
            set
            {
                textBox.XmlTagName = value;
            }
        }

        [Category("Курьер")]
        [Description("Паттерн RegExp для проверки значения")]
        public String CheckPattern
        {
            get
            {
                return textBox.CheckPattern;
            }
            set
            {
                textBox.CheckPattern = value;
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
        public Boolean IsDocHeader
        {
            get { return textBox.IsDocHeader; }
            set { textBox.IsDocHeader = value; }
        }

        [Category("Курьер")]
        [Description("Полное описание поля для подсказки")]
        public String ToolTipText
        {
            get
            {
                return textBox.ToolTipText;
            }
            set
            {
                textBox.ToolTipText = value;
            }
        }

        public XmlNode writeToXML(XmlNode parent)
        {
            // Trims the visible text itself before the box serialises it, so the internal XML and
            // the screen agree.
            if (TrimTextValue)
                textBox.Text = textBox.Text.Trim();

            // The box writes its raw Text, so an EmptyMaskedValue text is stored as is, not as "".
            return textBox.writeToXML(parent);
        }

        public void readFromXML(XmlNode node)
        {
            // Loads the stored text into the box, then lets ReadAndFormatValue, if set, rewrite it
            // through textBox.setValue.
            textBox.readFromXML(node);
            if (ReadAndFormatValue != null)
                textBox.setValue(ReadAndFormatValue(this, textBox.Text));
        }

        public void init(ICourierDocumentBaseForm form)
        {
            // Only the inner box is initialised with the form.
            textBox.init(form);
        }

        [Category("Курьер")]
        [Description("Краткое описание поля")]
        public String Description
        {
            get
            {
                return textBox.Description;
            }
            set
            {
                textBox.Description = value;
            }
        }

        public string getValue()
        {
            // Example: TrimTextValue on, EmptyMaskedValue "-", box text " - " becomes "-", matches
            // and returns ""; any exception also yields "".
            try
            {
                var value = textBox.Text;
                if (TrimTextValue)
                    value = value.Trim();
                if (value == EmptyMaskedValue)
                {
                    value = "";
                }
                return value;
            }
            catch
            {
                return "";
            }
        }

        public void setValue(string value)
        {
            // Null becomes "" before ReadAndFormatValue sees it.
            if (string.IsNullOrEmpty(value))
                value = "";

            if (ReadAndFormatValue != null)
                value = ReadAndFormatValue(this, value);

            textBox.setValue(value);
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
                // Kept here and forwarded to the masked box.
                required = value;
                textBox.Required = required;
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

        /// <summary>
        /// Optional replacement for the default external output; null from the handler falls back
        /// to writeToExternalXML1.
        /// </summary>
        public event GenerateXMLEventHandler GenerateExternalXml;

        public delegate XmlNode GenerateXMLEventHandler(object sender, XmlNode parent);

        public event ReadAndFormatValueEventHandler ReadAndFormatValue;

        public XmlNode writeToExternalXML(XmlNode parent)
        {
            if (GenerateExternalXml != null)
            {
                var newNode = GenerateExternalXml(this, parent);
                if (newNode != null) return newNode;
            }
            return writeToExternalXML1(parent);
        }

        public XmlNode writeToExternalXML1(XmlNode parent)
        {
            // No ExternalXMLField means nothing is written and parent is returned.
            if (string.IsNullOrEmpty(ExternalXMLField))
                return parent;

            if (IsExternalXMLAttr)
            {
                // Because getValue maps EmptyMaskedValue to "", a blank masked field is left out
                // unless ExternalXMLWriteEmpty is set.
                if (ExternalXMLWriteEmpty || getValue() != "")
                    MelveLin.util.XmlUtil.setAttrValue(parent, ExternalXMLField, getValue());
                return parent;
            }
            else
            {
                // Element mode returns the new child; with nothing to write it returns parent.
                if (ExternalXMLWriteEmpty || getValue() != "")
                {
                    var newNode = MelveLin.util.XmlUtil.AppendNode(parent, ExternalXMLField);
                    newNode.InnerText = getValue();
                    return newNode;
                }
                else return parent;
            }
        }

        public event CheckFieldEventHandler CustomCheck;

        /// <summary>
        /// A disabled field passes with an empty message; otherwise checkField must pass, and then
        /// CustomCheck, if set, gives the final result.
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
        #endregion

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
    }
}
