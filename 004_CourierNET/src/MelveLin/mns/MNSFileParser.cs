using com.rennefen.mns.formatchecker;
using com.rennefen.mns.xmlchecker;

namespace MelveLin.mns
{
    /// <summary>
    /// Проверщик файлов отчетности ФНС для Courier.NET: держит описания форматов из каталога XDesc
    /// (сроки действия по lifespan.xml и XSD-схемы) для проверки MNSXMLChecker.
    /// </summary>
    public class MNSFileParser
    {
        /// <summary>Версия внешней библиотеки проверки по схематрону (VSAX).</summary>
        public enum VSAXVersion { VSAX3, VSAX4 }

        /// <summary>Проверять ли XML-файлы внешней библиотекой VSAX (настройка NOFormat/UseVSAX).</summary>
        public static bool UseVSAX = false;
        public static VSAXVersion VSAXDllVersion = VSAXVersion.VSAX4;
        /// <summary>Каталог справочника адресов КЛАДР (настройка NOFormat/KLADRDir).</summary>
        public static string KladrDir = "KLADR";

        protected MNSFormatCache formatCache;
        protected XSDSchemaCache xsdCache;

        public MNSFileParser(string xDescFolder)
        {
            formatCache = new MNSFormatCache(xDescFolder);
            formatCache.loadLifespan();
            xsdCache = new XSDSchemaCache(xDescFolder);
        }
    }
}
