/*
 * Reads the product version strings of two cryptographic service providers from fixed
 * HKEY_LOCAL_MACHINE keys. An empty string means the key or value is missing, or that reading
 * failed.
 */
using System;
using Microsoft.Win32;

namespace MelveLin.Utils
{
    /// <summary>
    /// Версии установленных криптопровайдеров (CryptoPro CSP, ViPNet CSP) по реестру; пустая строка - не установлен.
    /// </summary>
    public static class CSPInfoUtil
    {
        private static string readVersion(string keyName, string valueName)
        {
            try
            {
                // using disposes the key. A null key means the path does not exist, and a missing
                // value falls back to the supplied empty default.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                    return key == null ? "" : Convert.ToString(key.GetValue(valueName, ""));
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string getCryptoProVersionFromRegistry()
        {
            return readVersion(@"SOFTWARE\Crypto Pro\Settings", "ProductVersion");
        }

        public static string getVipNetVersion()
        {
            return readVersion(@"SOFTWARE\InfoTeCS\ViPNet CSP", "Version");
        }
    }
}
