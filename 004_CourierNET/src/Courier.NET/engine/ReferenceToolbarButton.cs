using System;

namespace Courier.NET.engine
{
    /// <summary>
    /// Дополнительная кнопка окна справочника от плагина справочника (IReferencePlugin.CustomButtons):
    /// надпись и действие над окном справочника.
    /// </summary>
    public class ReferenceToolbarButton
    {
        public string Text { get; set; }
        public Action<ReferenceForm> Click { get; set; }
    }
}
