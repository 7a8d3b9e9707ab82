using System.Text.RegularExpressions;

namespace MelveLin.util
{
    /// <summary>Проверки значений полей по маскам</summary>
    public static class RegExHelper
    {
        public static bool IsValidEmail(string s)
        {
            return s != null && Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>Регистрационный номер в ПФР: 000-000-000000</summary>
        public static bool IsValidPFRNum(string s)
        {
            return s != null && Regex.IsMatch(s, @"^\d{3}-\d{3}-\d{6}$");
        }

        /// <summary>Сумма: до maxDigits цифр целой части, до 2 знаков после точки, со знаком - если allowSign</summary>
        public static bool IsValidCurrency(string s, int maxDigits, bool allowSign)
        {
            return s != null && Regex.IsMatch(s, "^" + (allowSign ? "-?" : "") + @"\d{1," + maxDigits + @"}(\.\d{1,2})?$");
        }
    }
}
