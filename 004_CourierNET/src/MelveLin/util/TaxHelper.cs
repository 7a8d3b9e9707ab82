using System.Linq;
using System.Text.RegularExpressions;

namespace MelveLin.util
{
    /// <summary>
    /// Проверки налоговых и учетных реквизитов (ИНН, КПП, ОГРН, ОКПО, БИК, СНИЛС) по длине, формату и контрольным разрядам.
    /// Каждая проверка возвращает пустую строку, если значение верно, иначе текст ошибки.
    /// </summary>
    public static class TaxHelper
    {
        static int weighted(string s, int[] weights)
        {
            int sum = 0;
            for (int i = 0; i < weights.Length; i++)
                sum += (s[i] - '0') * weights[i];
            return sum;
        }

        static bool digits(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(char.IsDigit);
        }

        public static string checkINN(string inn)
        {
            if (!digits(inn) || (inn.Length != 10 && inn.Length != 12))
                return "ИНН должен состоять из 10 или 12 цифр";
            if (inn.Length == 10)
                return weighted(inn, new[] { 2, 4, 10, 3, 5, 9, 4, 6, 8 }) % 11 % 10 == inn[9] - '0' ? "" : "Неверное контрольное число ИНН";
            bool ok = weighted(inn, new[] { 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 }) % 11 % 10 == inn[10] - '0'
                && weighted(inn, new[] { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 }) % 11 % 10 == inn[11] - '0';
            return ok ? "" : "Неверное контрольное число ИНН";
        }

        public static string checkKPP(string kpp, bool allowEmpty)
        {
            if (string.IsNullOrEmpty(kpp))
                return allowEmpty ? "" : "КПП не заполнен";
            return Regex.IsMatch(kpp, @"^\d{4}[\dA-Z]{2}\d{3}$") ? "" : "КПП должен состоять из 9 знаков: 4 цифры, 2 цифры или заглавные латинские буквы, 3 цифры";
        }

        /// <summary>ОГРН (13 цифр) или ОГРНИП (15 цифр): остаток от деления числа без последней цифры на 11 (13 для ОГРНИП), его последняя цифра - контрольная</summary>
        public static string checkOGRN(string ogrn, bool allowEmpty = true, bool allowOGRNIP = true)
        {
            if (string.IsNullOrEmpty(ogrn))
                return allowEmpty ? "" : "ОГРН не заполнен";
            if (!digits(ogrn) || (ogrn.Length != 13 && !(allowOGRNIP && ogrn.Length == 15)))
                return allowOGRNIP ? "ОГРН должен состоять из 13 цифр (ОГРНИП - из 15)" : "ОГРН должен состоять из 13 цифр";
            long num = long.Parse(ogrn.Substring(0, ogrn.Length - 1));
            long check = num % (ogrn.Length == 13 ? 11 : 13) % 10;
            return check == ogrn[ogrn.Length - 1] - '0' ? "" : "Неверное контрольное число ОГРН";
        }

        static bool okpoCheckDigit(string okpo)
        {
            int n = okpo.Length - 1;
            for (int start = 1; start <= 3; start += 2)
            {
                int sum = 0;
                for (int i = 0; i < n; i++)
                    sum += (okpo[i] - '0') * ((start + i - 1) % 10 + 1);
                int rest = sum % 11;
                if (rest < 10)
                    return rest == okpo[n] - '0';
            }
            return okpo[n] == '0';
        }

        /// <summary>ОКПО: 8 цифр (юр. лица) или 10 (ИП) с контрольным разрядом</summary>
        public static string checkOKPO(string okpo)
        {
            if (!digits(okpo) || (okpo.Length != 8 && okpo.Length != 10))
                return "ОКПО должен состоять из 8 или 10 цифр";
            return okpoCheckDigit(okpo) ? "" : "Неверное контрольное число ОКПО";
        }

        /// <summary>ОКПО без проверки контрольного разряда (обособленные подразделения: до 14 цифр)</summary>
        public static string checkOKPOLessStrict(string okpo)
        {
            return digits(okpo) && okpo.Length >= 8 && okpo.Length <= 14 ? "" : "ОКПО должен состоять из 8-14 цифр";
        }

        public static string checkBIK(string bik)
        {
            return digits(bik) && bik.Length == 9 ? "" : "БИК должен состоять из 9 цифр";
        }

        /// <summary>СНИЛС (11 цифр, допускаются дефисы и пробелы): контрольное число - сумма цифр номера с весами 9..1 по модулю 101 (100 - это 00)</summary>
        public static string checkSnils(string snils)
        {
            string s = (snils ?? "").Replace("-", "").Replace(" ", "");
            if (!digits(s) || s.Length != 11)
                return "СНИЛС должен состоять из 11 цифр";
            if (string.CompareOrdinal(s.Substring(0, 9), "001001998") <= 0)
                return "";
            int sum = weighted(s, new[] { 9, 8, 7, 6, 5, 4, 3, 2, 1 }) % 101 % 100;
            return sum == int.Parse(s.Substring(9)) ? "" : "Неверное контрольное число СНИЛС";
        }
    }
}
