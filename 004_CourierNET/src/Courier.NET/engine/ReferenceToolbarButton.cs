using System;

namespace Courier.NET.engine
{
    /// <summary>
    /// Дополнительная кнопка панели справочника, которую задаёт плагин справочника (IReferencePlugin.CustomButtons).
    /// </summary>
    public class ReferenceToolbarButton
    {
        public string Text { get; set; }
        public Action<ReferenceForm> Click { get; set; }
    }
}
