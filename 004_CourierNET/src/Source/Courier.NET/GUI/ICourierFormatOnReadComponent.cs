using CourierNETLib.VisualComponents;

namespace CourierNETLib.GUI
{
    /// <summary>
    /// компонент, форматирующий значение при чтении из XML
    /// </summary>
    public interface ICourierFormatOnReadComponent
    {
        /// <summary>
        /// Handlers receive the value read from XML and return the formatted text.
        /// </summary>
        event ReadAndFormatValueEventHandler ReadAndFormatValue;
    }
}
