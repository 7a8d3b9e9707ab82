using System;
using System.Text;
using CourierNETLib.Properties;

namespace MelveLin.GUI
{
    /// <summary>
    /// Пароли, хранимые в настройках (пароль БД, пароли прокси): хранятся в замаскированном виде с префиксом "`".
    /// </summary>
    public static class DBLoginForm
    {
        private const string PREFIX = "`";
        /// <summary>
        /// The key repeats cyclically over the data. Applying xor twice restores the input, so one
        /// function both masks and unmasks.
        /// </summary>
        private static readonly byte[] key = Encoding.ASCII.GetBytes("MelveLin.GUI.DBLoginForm");

        private static byte[] xor(byte[] data)
        {
            // The array is changed in place.
            for (int i = 0; i < data.Length; i++) data[i] ^= key[i % key.Length];
            return data;
        }

        /// <summary>Маскирует пароль для сохранения в настройках.</summary>
        public static string hidePassword(string pwd)
        {
            return String.IsNullOrEmpty(pwd) ? "" : PREFIX + Convert.ToBase64String(xor(Encoding.UTF8.GetBytes(pwd)));
        }

        /// <summary>Пароль из замаскированного значения настроек (незамаскированное возвращается как есть).</summary>
        public static string revealPassword(string stored)
        {
            // A value without the prefix is returned unchanged, so plain stored passwords keep
            // working. null gives "".
            if (String.IsNullOrEmpty(stored) || !stored.StartsWith(PREFIX)) return stored ?? "";
            try { return Encoding.UTF8.GetString(xor(Convert.FromBase64String(stored.Substring(PREFIX.Length)))); }
            catch (FormatException) { return ""; }
        }

        /// <summary>Маскирует открытый пароль и раскрывает замаскированный.</summary>
        public static string ProxyPasswordScrambling(string pwd)
        {
            // A plain password that itself starts with "`" is taken as masked and gets revealed
            // instead.
            return pwd != null && pwd.StartsWith(PREFIX) ? revealPassword(pwd) : hidePassword(pwd);
        }

        /// <summary>Забывает сохраненный пароль БД: при следующем входе он будет запрошен.</summary>
        public static void clearPasswordInSettings()
        {
            Settings.Default.DBPWD = "";
            Settings.Default.RememberPassword = false;
            Settings.Default.Save();
        }
    }
}
