using System.Text;

namespace Courier.NET.engine
{
    /// <summary>
    /// интерфейс плагина для формирования документа
    /// </summary>
    public interface IExportDocPlugin
    {
        /// <summary>
        /// Returns the exported text; getExternalEncoding gives the encoding for writing it out.
        /// </summary>
        string exportToExchangeFormat();

        /// <summary>
        /// Возвращает кодировку, в которой записан выгружаемый файл
        /// </summary>
        /// <returns></returns>
        Encoding getExternalEncoding();
    }
}
