/*
 * Holds string constants that name the elements and attributes in the XML settings file, grouped
 * into update service, cryptography and connection settings.
 */
namespace CourierPluginMaintaince
{
    /// <summary>
    /// Вспомогательный класс с набором констант, необходимых при сохранении данных в XML-файле параметров
    /// </summary>
    public class SettingsConstant
    {
        // Службы обновлений
        public const string UpdateServiceNode = "OnlineService";
        public const string CheckUpdateAttribute = "CheckUpdate";
        public const string SupportSiteAttribute = "UpdatesURL";
        public const string SupportSertificateAttribute = "SupportCertificate";

        // Настройки криптографии
        public const string SecuritySettingsNode = "Cryptography";
        public const string CheckCertChainAttribute = "CheckCertChain";
        public const string CheckToCRLAttribute = "CheckCRL";
        public const string CheckToCRLOnlineAttribute = "CheckCRLOnline";
        public const string CertificateCheckBefore = "CheckCertExpirationBefore";

        // Настройки соединения
        public const string NetworkSettingsNode = ("/Settings/Connection");
        /// <summary>
        /// The connection node constant above is an absolute XPath-style path from the Settings
        /// root. The update and cryptography node constants are bare element names instead, so the
        /// two kinds are looked up differently.
        /// </summary>
        public const string ProxyTypeAttribute = "ProxyType";
        public const string ProxyHostAttribute = "ProxyHost";
        public const string ProxyPortAttribute = "ProxyPort";
        public const string RASEntryAttribute = "RASEntry";
    }
}
