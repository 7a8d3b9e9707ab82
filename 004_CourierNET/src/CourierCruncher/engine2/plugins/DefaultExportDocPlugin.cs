/*
 * Default export plugin: returns the document's own content XML unchanged as the exchange format
 * and declares code page 1251 as its external encoding.
 */
using Courier.NET.GUI;
using System.Text;

namespace Courier.NET.engine
{
    public class DefaultExportDocPlugin : GenericDocPlugin, IExportDocPlugin
    {
        public string exportToExchangeFormat()
        {
            return document.getDocContentXML();
        }

        public System.Text.Encoding getExternalEncoding()
        {
            return System.Text.Encoding.GetEncoding(1251);
        }
    }
}
