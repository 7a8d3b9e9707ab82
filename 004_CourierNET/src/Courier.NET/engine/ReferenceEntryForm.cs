using System.Windows.Forms;
using Courier.NET.DB;

namespace Courier.NET.engine
{
    /// <summary>
    /// Основа дополнительной формы просмотра записи справочника, которую выдаёт плагин справочника
    /// (IReferencePlugin.createReferenceEntryForm); форма работает в контексте движка.
    /// </summary>
    public class ReferenceEntryForm : Form
    {
        /// <summary>показываемая запись справочника</summary>
        public CourierRefEntry Entry { get; set; }

        public CourierEngine Engine { get; set; }
    }
}
