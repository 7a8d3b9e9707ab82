using System.Linq;

namespace MelveLin.util
{
    /// <summary>
    /// Проверка налоговых реквизитов по длине и контрольным разрядам. Возвращает текст ошибки или "" при верном значении.
    /// </summary>
    public static class TaxHelper
    {
        static bool digits(string s, params int[] lengths) { return s != null && lengths.Contains(s.Length) && s.All(char.IsDigit); }

        static int ctl(string s, int[] weights, int mod)
        {
            int sum = 0;
            for (int i = 0; i < weights.Length; i++) sum += (s[i] - '0') * weights[i];
            return sum % mod % 10;
        }

        public static string checkINN(string inn)
        {
            if (!digits(inn, 10, 12)) return "ИНН должен состоять из 10 или 12 цифр";
            if (inn.Length == 10)
                return ctl(inn, new[] { 2, 4, 10, 3, 5, 9, 4, 6, 8 }, 11) == inn[9] - '0' ? "" : "Неверное контрольное число ИНН";
            bool ok = ctl(inn, new[] { 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 }, 11) == inn[10] - '0'
                && ctl(inn, new[] { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 }, 11) == inn[11] - '0';
            return ok ? "" : "Неверное контрольное число ИНН";
        }

        /// <summary>КПП: 9 знаков, 5-6 - цифры или заглавные латинские буквы; emptyAllowed - пустое значение допустимо</summary>
        public static string checkKPP(string kpp, bool emptyAllowed)
        {
            if (string.IsNullOrEmpty(kpp)) return emptyAllowed ? "" : "КПП не указан";
            bool ok = kpp.Length == 9 && kpp.Select((c, i) => i == 4 || i == 5 ? char.IsDigit(c) || (c >= 'A' && c <= 'Z') : char.IsDigit(c)).All(b => b);
            return ok ? "" : "КПП должен состоять из 9 знаков (5-6 - цифры или заглавные латинские буквы)";
        }

        public static string checkOGRN(string ogrn)
        {
            if (!digits(ogrn, 13, 15)) return "ОГРН должен состоять из 13 (15 для ИП) цифр";
            int n = ogrn.Length - 1;
            long rest = long.Parse(ogrn.Substring(0, n)) % (n == 12 ? 11 : 13) % 10;
            return rest == ogrn[n] - '0' ? "" : "Неверное контрольное число ОГРН";
        }

        public static string checkBIK(string bik)
        {
            return digits(bik, 9) && bik.StartsWith("04") ? "" : "БИК должен состоять из 9 цифр и начинаться с 04";
        }

        public static string checkSnils(string snils)
        {
            string s = (snils ?? "").Replace("-", "").Replace(" ", "");
            if (!digits(s, 11)) return "СНИЛС должен состоять из 11 цифр";
            int sum = 0;
            for (int i = 0; i < 9; i++) sum += (s[i] - '0') * (9 - i);
            int c = sum < 100 ? sum : sum % 101 == 100 ? 0 : sum % 101;
            return c == int.Parse(s.Substring(9)) ? "" : "Неверное контрольное число СНИЛС";
        }

        /// <summary>ОКПО: 8 (организации) или 10 (ИП) цифр с контрольным разрядом</summary>
        public static string checkOKPO(string okpo)
        {
            string err = checkOKPOLessStrict(okpo);
            if (err != "") return err;
            int n = okpo.Length - 1, c = 0;
            for (int shift = 0; shift <= 2 && (shift == 0 || c == 10); shift += 2)
            {
                int sum = 0;
                for (int i = 0; i < n; i++) sum += (okpo[i] - '0') * ((i + shift) % 10 + 1);
                c = sum % 11;
            }
            return c % 10 == okpo[n] - '0' ? "" : "Неверное контрольное число ОКПО";
        }

        public static string checkOKPOLessStrict(string okpo)
        {
            return digits(okpo, 8, 10) ? "" : "ОКПО должен состоять из 8 или 10 цифр";
        }
    }
}
