using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CourierMailboxWatcher.util;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Security.Cryptography;

namespace MelveLin.util
{

    /// <summary>
    /// Вспомогательные функции для работы со строками
    /// </summary>
    public class TextUtils
    {
        /// <summary>
        /// The same delimiter set is written out as the default of selectFragment.
        /// </summary>
        private const string STANDARD_DELIMS = " \t\r\n!?.,:;\"'|";

        public static readonly string[] Months = new string[] 
		{
			"Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", 
			"Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь"
		};

        public static CultureInfo provider = CultureInfo.GetCultureInfo("ru-RU"); // Используется культура отличная 
        // от текущей, чтобы даты отображались на русском в независимости от текущего языка интерфейса
        static CultureInfo ruru = CultureInfo.CurrentUICulture;


        /// <summary>
        /// Получить текст без дефисов и фигурных скобок вокруг него
        /// </summary>
        /// <returns></returns>
        public static string getGUIDNoDashes()
        {
            // The default GUID text is 36 characters; removing the four dashes leaves 32 hex
            // digits.
            string g = Guid.NewGuid().ToString();
            return g.Replace("-", "");
        }

        /// <summary>
        /// Получить текст без дефисов и фигурных скобок вокруг него
        /// </summary>
        /// <param name="guidWithDashes"></param>
        /// <returns></returns>
        public static string getGUIDNoDashes(string guidWithDashes)
        {
            if (guidWithDashes == null)
                return "";
            return guidWithDashes.Replace("-", "");
        }

        /// <summary>
        /// Расставить недостающие дефисы в GUID
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static string getGUIDWithDases(string guid)
        {
            // Only 32-character input gets dashes. The positions 8, 13, 18 and 23 already count
            // the dashes inserted before, giving groups of 8-4-4-4-12.
            if (guid == null || guid.Length != 32)
                return guid;
            return guid.Insert(8, "-").Insert(13, "-").Insert(18, "-").Insert(23, "-");
        }

        /// <summary>
        /// Получить слово с нужным окончанием в зависимости от числительного перед ним.<br/> 
        /// Например: "1 документ", "2 документа", "5 документов"
        /// </summary>
        /// <param name="n">число перед словом</param>
        /// <param name="stem">основа слова</param>
        /// <param name="nominalSingleEnding">окончание слова для единственного числа в именительном падеже (например, пустое для слова "документ")</param>
        /// <param name="generativeSingleEnding">окончание для родительного единственного (например, "а" для слова "документ")</param>
        /// <param name="pluralEnding">окончание для множественного (например, "ов" для слова "документ")</param>
        /// <returns></returns>
        public static string getWordFlexyForNumber(int n, string stem, string nominalSingleEnding, string generativeSingleEnding, string pluralEnding)
        {
            // The choice is made on the last digits of the decimal text. For example, 21 gives the
            // nominative singular, 22 the genitive singular, and 11, 12, 111 and 25 the plural. A
            // negative number such as -1 follows the same digit rules.
            string pluralEnding2 = pluralEnding;  // по умолчанию (числа на 0, 5-9, 11-14)
            // применяется форма множественного числа
            string s = n.ToString();
            // Endings in "11" are excluded first, so 11 and 111 fall through to the plural while 1
            // and 101 take the singular.
            if (!s.EndsWith("11") && s.EndsWith("1"))
                /* одного пароля, одного документа, но 11 паролей/документов */
                pluralEnding2 = nominalSingleEnding;
            else if (s.EndsWith("12") || s.EndsWith("13") || s.EndsWith("14"))
                /* 12-14 документов, паролей  (но 2,3,4 документа) */
                pluralEnding2 = pluralEnding;
            else if (s.EndsWith("2") || s.EndsWith("3") || s.EndsWith("4"))
                pluralEnding2 = generativeSingleEnding;
            return stem + pluralEnding2;
        }

        /// <summary>
        /// Сгенерировать строку количества документов и их склонения, например:<br />
        /// 1 документ<br />
        /// 2 документа<br />
        /// 5 документов<br />
        /// 22 документа
        /// </summary>
        public static string verboseDocNum(int num)
        {
            return num.ToString() + " " + getWordFlexyForNumber(num, "документ", "", "а", "ов");
        }

        /// <summary>
        /// Сгенерировать строку количества файлов и их склонения, например:<br />
        /// 1 файл<br />
        /// 2 файла<br />
        /// 5 файлов<br />
        /// 22 файла
        /// </summary>
        public static string verboseFileNum(int num)
        {
            return num.ToString() + " " + getWordFlexyForNumber(num, "файл", "", "а", "ов");
        }

        /// <summary>
        /// Сгенерировать строку количества писем и их склонения, например:<br />
        /// 1 сообщение<br />
        /// 2 сообщения<br />
        /// 5 сообщений<br />
        /// 22 сообщения
        /// </summary>
        public static string verboseMsgNum(int num)
        {
            return num.ToString() + " " + getWordFlexyForNumber(num, "сообщени", "е", "я", "й");
        }

        public static string verboseUpdateNum(int num)
        {
            return num.ToString() + " " + getWordFlexyForNumber(num, "обновлени", "е", "я", "й");
        }

        /// <summary>
        /// Сгенерировать строу Х байт/Х Кб/Х Мб в зависимости от размера файла
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string verboseFileSize(long num)
        {
            // Each unit starts at ten of the smaller one: 10239 gives "10239 байт" and 10240 gives
            // "10КБ". The decimal separator follows the current culture, and only the byte form
            // has a space before the unit.
            long oneKb = 1024;
            long oneMb = 1024 * oneKb;
            long oneGb = 1024 * oneMb;
            if (num < 10 * oneKb)
                return num.ToString() + " байт";
            if (num < 10 * oneMb)
                return ((double)num / 1024).ToString("0.#") + "КБ";
            if (num < 10 * oneGb)
                return ((double)num / (double)oneMb).ToString("0.#") + "МБ";
            return ((double)num / (double)oneGb).ToString("0.#") + "ГБ";
        }

        /// <summary>
        /// Если строка пустая, вернуть null
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string nullIfEmpty(string str)
        {
            // Only an exact empty string becomes null; whitespace and null pass through unchanged.
            if (str == "")
                return null;
            return str;
        }

        /// <summary>
        /// Получить массив байтов, соответствующий заданному массиву hex-символов
        /// </summary>
        /// <param name="strInput">входная строка, должна содержать чётное количество hex-символов</param>
        /// <returns>массив байтов</returns>
        public static byte[] HexStringToByteArray(String strInput)
        {

            // Non-hex characters are dropped first, so "0a-ff" gives {0x0A, 0xFF}. With an odd
            // digit count the last digit is ignored: "ABC" gives {0xAB}. Null input throws.
            int numberChars = 0;
            StringBuilder sbHexChars = new StringBuilder(strInput.Length);

            strInput = strInput.ToUpper();

            // 1. remove all non-hex characters 
            for (int iLoop = 0; iLoop < strInput.Length; iLoop++)
            {
                char ch = strInput[iLoop];
                if ((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'F'))
                {
                    sbHexChars.Append(ch);
                }
            }

            strInput = sbHexChars.ToString();

            // 2. convert array of input chars to output bytes
            numberChars = strInput.Length;
            byte[] bytes = new byte[numberChars / 2];
            for (int iLoop = 0; iLoop < numberChars - 1; iLoop = iLoop + 2)
            {
                long lHex = Convert.ToInt32(strInput.Substring(iLoop, 2), 16);
                bytes[iLoop / 2] = Convert.ToByte(lHex);
            }

            return bytes;
        }

        /// <summary>
        /// Проверить, что домены двух адресов эл. почты совпадают
        /// </summary>
        /// <param name="email1"></param>
        /// <param name="email2"></param>
        /// <returns></returns>
        public static bool isEmailDomainMatches(string email1, string email2)
        {
            if (string.IsNullOrEmpty(email1) || string.IsNullOrEmpty(email2))
                return false;
            int pos1 = email1.IndexOf('@');
            int pos2 = email2.IndexOf('@');
            if (pos1 < 1 || pos2 < 1 || pos1 == email1.Length - 1 || pos2 == email2.Length - 1)
                return false;
            return email1.Substring(pos1 + 1).Equals(email2.Substring(pos2 + 1), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Укоротить строку до заданной длины, оставляя на конце многоточие
        /// </summary>
        /// <param name="s"></param>
        /// <param name="maxLength"></param>
        public static string truncateWithEllipsis(string s, int maxLength)
        {
            // A null string, or maxLength of 3 or less, returns s unchanged. Otherwise, once
            // s.Length reaches maxLength - 3, the result is the first maxLength - 3 characters
            // plus "...".
            if (s == null || s.Length < maxLength - 3 || maxLength <= 3)
                return s;
            return s.Substring(0, maxLength - 3) + "...";
        }

        /// <summary>
        /// Извлечение текста из HTML (без тегов)
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string tryGetBodyTextFromHtml(string html)
        {

            try
            {
                // Lower case is used only to find the tags; the slice is cut from the original
                // html, so the text keeps its case.
                string htmlLower = html.ToLower();
                int from = htmlLower.IndexOf("<body");
                int to = htmlLower.LastIndexOf("</body>") + "</body>".Length;
                if (from >= 0 && to > from)
                {
                    htmlLower = html.Substring(from, to - from);
                    RennefenLogger.infoDevMode("Извлекли BODY...");
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        RennefenLogger.infoDevMode("Пытаемся разобрать HTML как XHTML");
                        XmlDocument docXhtml = new XmlDocument();
                        // Throws when the body slice is not well-formed XML. The inner catch then
                        // returns the slice with its tags still in it.
                        docXhtml.LoadXml(htmlLower);

                        htmlLower = docXhtml.DocumentElement.InnerText;
                        // The element walk is used only when InnerText is empty or whitespace.
                        if (string.IsNullOrWhiteSpace(htmlLower))
                        {
                            extractPlainText(docXhtml.DocumentElement, sb);
                            htmlLower = sb.ToString();
                        }

                        // One pass of each Replace collapses pairs only, so four spaces become
                        // two.
                        htmlLower = htmlLower.Replace("  ", " ").Replace("\r\n\r\n", "\r\n");
                    }
                    catch { }
                }
                return (from >= 0 && to > from) ? htmlLower : html;
            }
            catch { }
            return html;
        }

        /// <summary>
        /// Appends each element's whole InnerText and then recurses into its children, so nested
        /// text is repeated once for each enclosing element. br, div and p end their piece with a
        /// line break.
        /// </summary>
        static void extractPlainText(XmlElement node, StringBuilder sb)
        {
            string name = node.Name.ToLower();
            bool isCloseTag = name == "br" || name == "div" || name == "p";
            RennefenLogger.infoDevMode("Добавляем текст из тэга " + name + ": " + node.InnerText);
            if (isCloseTag) sb.AppendLine(" " + node.InnerText);
            else sb.Append(" " + node.InnerText);
            foreach (XmlNode child in node.ChildNodes)
                if (child is XmlElement)
                    extractPlainText(child as XmlElement, sb);
        }

        /// <summary>
        /// Получить имя файла без пути, сокращая слишком длинное имя многоточием посередине, например<br />
        /// c:\foo\bar.txt => &nbsp;&nbsp;  bar.txt<br />
        /// c:\foo\fofofofofofofofofofofofofofofofo.txt => &nbsp;&nbsp;  fofofofofofofofofofofo...fofofo.txt
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string truncateFileName(string filename, int maxStrLength = 32)
        {
            // The tail keeps 10 characters and "..." adds 3, so the minimum of 16 leaves at least
            // 3 leading characters. A 40-character name with the limit 32 becomes 22 + 3 + 10 = 35
            // characters.
            if (maxStrLength < 16)
                maxStrLength = 16;
            if (filename == null || filename == "")
                return "";
            string s = filename;
            try
            {
                // If GetFileName throws, the whole input string is used as the name.
                s = Path.GetFileName(filename);
            }
            catch { }
            if (s.Length > maxStrLength)
                s = s.Substring(0, maxStrLength - 10) + "..." + s.Substring(s.Length - 10);
            return s;
        }

        public static string getValue(Dictionary<string, string> dic, string key, string defaultValue = "")
        {
            // A null dictionary or a null key throws.
            if (dic.ContainsKey(key))
                return dic[key];
            return defaultValue;
        }

        public static string getCommaSeparatedList(List<string> lst, bool withSpaces = false, string separator = ",")
        {
            if (lst == null)
                return "";
            StringBuilder sb = new StringBuilder();
            string s = separator + (withSpaces ? " " : "");
            for (int i = 0; i < lst.Count; i++)
            {
                string recip = lst[i];
                // A null item is written as the literal text "null".
                sb.Append(recip != null ? recip : "null");
                if (i < lst.Count - 1)
                    sb.Append(s);
            }
            return sb.ToString();
        }

        public static string sortCommaSeparatedList(string list, string separator = ",")
        {
            // Each character of separator splits on its own, and empty entries are dropped. Sort
            // uses current-culture comparison. A null list throws.
            List<string> recips = new List<string>(list.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            recips.Sort();
            return getCommaSeparatedList(recips, false, separator);
        }

        /// <summary>
        /// Сгенерировать пароль заданной длины (строчные латинские и цифры)
        /// </summary>
        public static string generatePassword(int length = 8)
        {
            // 10 random bytes give 16 base64 characters ending in "==". After removing '+', '/'
            // and '=', at most 14 lowercase letters and digits remain, so the password can be
            // shorter than length.
            byte[] rb = new byte[10];
            RandomNumberGenerator random = RandomNumberGenerator.Create();
            random.GetBytes(rb);
            string s = Convert.ToBase64String(rb);
            s = s.ToLower().Replace("/", "").Replace("+", "").Replace("=", "");
            if (s.Length > length)
                s = s.Substring(0, length);
            return s;
        }

        public static string removeLeadingZeros(string number)
        {
            // One zero is always kept: "000" gives "0", and "" stays "".
            while (number.StartsWith("0") && number.Length > 1)
                number = number.Substring(1);
            return number;
        }

        public static string addLeadingZeros(int num, int neededLength)
        {
            // Pads on the left only: (7, 3) gives "007"; longer numbers are not cut.
            string s = num.ToString() ?? "";
            while (s.Length < neededLength)
                s = "0" + s;
            return s;
        }

        public static string truncate(string s, int maxLen)
        {
            // A null s throws, and so does a negative maxLen when s is not empty.
            if (s.Length <= maxLen)
                return s;
            return s.Substring(0, maxLen);
        }

        public static bool containsLine(string line, CompareOptions options, params string[] text)
        {
            bool res = false;
            foreach (string t in text)
            {
                // Searches for line inside each t, using the current UI culture's rules and the
                // given options. An empty list returns false.
                if (ruru.CompareInfo.IndexOf(t, line, options) >= 0)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }


        public static bool containsLine(string line, CompareOptions options, List<string> text)
        {
            bool res = false;
            foreach (string t in text)
            {
                if (ruru.CompareInfo.IndexOf(t, line, options) >= 0)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        public static string selectFragment(string text, int pos, string delimiters = " \t\r\n!?.,:;\"'|")
        {
            // pos may equal text.Length; right is clamped to the last index. The character at pos
            // is never tested as a delimiter. When no neighbour is joined, left equals right and
            // "" is returned, so a one-character word gives "".
            int left = pos, right = pos < text.Length ? pos : text.Length - 1;
            for (int i = pos - 1; i >= 0; i--)
            {
                if (delimiters.Contains(text[i])) break;
                left = i;
            }
            for (int i = pos + 1; i < text.Length; i++)
            {
                if (delimiters.Contains(text[i])) break;
                right = i;
            }
            if (left == right) return "";
            return text.Substring(left, right - left + 1).Trim();
        }

        public static string convertYMD2DMY(string date)
        {
            if (string.IsNullOrEmpty(date))
                return "";
            // Turns "YYYY-MM-DD" into "DD.MM.YYYY". Text of any other shape is returned unchanged.
            if (date.Length != 10 || date[4] != '-' || date[7] != '-') // example: 2015-07-01
                return date;
            return date.Substring(8) + "." + date.Substring(5, 2) + "." + date.Substring(0, 4);

        }
    }

}
