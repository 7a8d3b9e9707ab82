using System.Windows.Forms;

namespace Courier.NET.engine
{
    /// <summary>
    /// Основа формы просмотра/редактирования записи справочника, которую выдает плагин справочника
    /// (IReferencePlugin.createReferenceEntryForm); форма работает в контексте движка.
    /// </summary>
    public class ReferenceEntryForm : Form
    {
        public CourierEngine Engine { get; set; }
    }
}
