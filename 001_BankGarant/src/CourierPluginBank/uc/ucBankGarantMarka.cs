/*
 * Builds the tab's controls in code rather than in a designer. Each text field and date picker is
 * bound to an XML attribute through ExternalXMLField with IsExternalXMLAttr set. Dates are read
 * and written in yyyy-MM-dd form, and the obligation name field is disabled so only code can set
 * it.
 */
using System.Drawing;
using System.Windows.Forms;
using Courier.NET.VisualComponents;

namespace CourierPluginBank.uc
{
    /// <summary>
    /// Вкладка сведений об акцизных марках гарантии (СведенияМарки): срок исполнения обязательства (@СрокОбязат)
    /// и реквизиты обязательства (РеквОбязат: @НаимОбязат, @НомОбязат, @ДатаОбязат).
    /// Наименование обязательства подставляет FTSBGForm по коду вида обязательства.
    /// </summary>
    public class ucBankGarantMarka : CourierUserControl
    {
        public CourierLabeledEdit ObyazNameEdit;
        public CourierLabeledEdit NomObyazEdit;
        public CourierDatePicker DataObyazPicker;
        public CourierDatePicker SrokObyazPicker;
        private CourierGroupBox ReqBox;

        public ucBankGarantMarka()
        {
            SrokObyazPicker = datePicker("СрокОбязат", "Срок исполнения обязательства", new Point(6, 20));
            Label srokLabel = new Label { Text = "Срок исполнения обязательства", Location = new Point(6, 3), AutoSize = true };

            // The group box has its own XML field, so the three controls placed inside it belong
            // under РеквОбязат and not at the level of the tab.
            ReqBox = new CourierGroupBox { Text = "Реквизиты обязательства", ExternalXMLField = "РеквОбязат", Location = new Point(3, 46), Size = new Size(760, 62) };
            ObyazNameEdit = edit("НаимОбязат", "Наименование обязательства", new Point(6, 16), 500, false);
            ObyazNameEdit.Enabled = false;
            // Of the text fields, only the number is marked required; the name is not, and the
            // date pickers set no Required flag.
            NomObyazEdit = edit("НомОбязат", "Номер", new Point(512, 16), 120, true);
            DataObyazPicker = datePicker("ДатаОбязат", "Дата обязательства", new Point(640, 32));
            ReqBox.Controls.AddRange(new Control[] { ObyazNameEdit, NomObyazEdit, DataObyazPicker });

            Controls.AddRange(new Control[] { srokLabel, SrokObyazPicker, ReqBox });
            Size = new Size(770, 112);
        }

        /// <summary>
        /// Builds an attribute-bound text field; the label text also serves as its description, and
        /// the height is fixed at 40.
        /// </summary>
        static CourierLabeledEdit edit(string field, string label, Point location, int width, bool required)
        {
            return new CourierLabeledEdit
            {
                ExternalXMLField = field, IsExternalXMLAttr = true, LabelText = label, Description = label,
                Required = required, Location = location, Size = new Size(width, 40)
            };
        }

        /// <summary>
        /// Builds an attribute-bound date picker with short display format and a fixed 95 by 20
        /// size.
        /// </summary>
        static CourierDatePicker datePicker(string field, string description, Point location)
        {
            return new CourierDatePicker
            {
                ExternalXMLField = field, IsExternalXMLAttr = true, ExternalXMLDateFormat = "yyyy-MM-dd", Description = description,
                Format = DateTimePickerFormat.Short, Location = location, Size = new Size(95, 20)
            };
        }
    }
}
