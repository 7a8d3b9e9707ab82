/*
 * Gives access to user-scoped settings through one synchronized shared instance; the proxy
 * password is stored per user and defaults to an empty string.
 */
using System.Configuration;

namespace CourierMailboxWatcher.Properties
{
    // Пользовательские настройки утилиты
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HttpProxyPwd
        {
            get { return (string)this["HttpProxyPwd"]; }
            set { this["HttpProxyPwd"] = value; }
        }
    }
}
