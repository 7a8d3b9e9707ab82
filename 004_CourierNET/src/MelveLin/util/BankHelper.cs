using System.Linq;

namespace MelveLin.util
{
    /// <summary>
    /// Проверка номеров банковских счетов по БИК (ключевание по Положению ЦБ РФ: веса 7,1,3 по 23 разрядам, сумма кратна 10).
    /// Возвращает пустую строку, если номер верен, иначе текст ошибки.
    /// </summary>
    public static class BankHelper
    {
        static string check(string account, string prefix, string what)
        {
            if (string.IsNullOrEmpty(account) || account.Length != 20 || !account.All(char.IsDigit))
                return what + " должен состоять из 20 цифр";
            string s = prefix + account;
            int sum = 0;
            for (int i = 0; i < s.Length; i++)
                sum += (s[i] - '0') * new[] { 7, 1, 3 }[i % 3] % 10;
            return sum % 10 == 0 ? "" : what + " не соответствует БИК (неверный контрольный разряд)";
        }

        /// <summary>Корреспондентский счет: ключуется с "0" и 5-6 разрядами БИК</summary>
        public static string checkBankCorrAccountNum(string account, string bik)
        {
            if (string.IsNullOrEmpty(bik) || bik.Length != 9)
                return "БИК должен состоять из 9 цифр";
            return check(account, "0" + bik.Substring(4, 2), "Корреспондентский счет");
        }

        /// <summary>Расчетный счет: ключуется с тремя последними разрядами БИК</summary>
        public static string checkBankAccountNum(string account, string bik)
        {
            if (string.IsNullOrEmpty(bik) || bik.Length != 9)
                return "БИК должен состоять из 9 цифр";
            return check(account, bik.Substring(6), "Расчетный счет");
        }
    }
}
