using System.Text.RegularExpressions;

namespace MelveLin.util
{
    /// <summary>
    /// Проверки значений полей по регулярным выражениям: сумма, рег. номер в ПФР, адрес электронной почты.
    /// </summary>
    public static class RegExHelper
    {
        /// <summary>сумма: до totalDigits цифр, из них до 2 после точки (123.45 или 678), при allowSign - со знаком минус</summary>
        public static bool IsValidCurrency(string value, int totalDigits, bool allowSign)
        {
            if (value == null) return false;
            Match m = Regex.Match(value, allowSign ? @"^-?(\d+)(\.(\d{1,2}))?$" : @"^(\d+)(\.(\d{1,2}))?$");
            return m.Success && m.Groups[1].Length + m.Groups[3].Length <= totalDigits;
        }

        /// <summary>регистрационный номер страхователя в ПФР: XXX-XXX-XXXXXX</summary>
        public static bool IsValidPFRNum(string value)
        {
            return value != null && Regex.IsMatch(value, @"^\d{3}-\d{3}-\d{6}$");
        }

        public static bool IsValidEmail(string value)
        {
            return value != null && Regex.IsMatch(value, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }
    }
}
