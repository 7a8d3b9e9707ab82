/*
 * Checks an address given as comma-separated elements. At the first failed rule it returns false
 * and leaves a Russian message in errorMsg. The rules cover the number of elements, the length of
 * the country code, the range of the region code, extra limits for regions 77 and 78, and whether
 * region 00 fits the country code. ExtendedMNSRequisite uses it for the "Address" template through
 * checkValue.
 */
using System;
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker.mask;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker.standardmask
{
    public class AddressChecker : AbstractMaskChecker
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 163, 102 })]
        public AddressChecker()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[]
        {
            159, 173, 107, 105, 109, 107, 130, 109, 108, 107,
            130, 127, 31, 109, 108, 107, 162, 104, 113, 127, 11, 255,
            23, 69, 229, 61, 97, 107, 130, 127, 1, 119, 107, 130,
            159, 23, 107, 130, 118, 107, 98, 118, 107, 162
        })]
        public override bool check(string val)
        {
            // Cleared first, so a message from an earlier call on the same instance cannot linger.
            errorMsg = "";
            // The value is split with CommaListMaskChecker.splitByComma, passing 10. Any result
            // other than exactly 10 elements fails.
            java.util.List list = CommaListMaskChecker.splitByComma(val, 10);
            if (list.size() != 10)
            {
                errorMsg = "Количество элементов списка не равно 10";
                return false;
            }
            string text = (string)list.get(0);
            if (java.lang.String.instancehelper_length(text) != 3)
            {
                errorMsg = "Длина элемента Код Страны должна быть равна 3";
                return false;
            }
            // num is 1 when the country element is "643" or "999". It decides the region 00 rules
            // at the end.
            int num = ((java.lang.String.instancehelper_equals((string)list.get(0), "643") || java.lang.String.instancehelper_equals((string)list.get(0), "999")) ? 1 : 0);
            string text2 = (string)list.get(2);
            if (java.lang.String.instancehelper_length(text2) != 2)
            {
                errorMsg = "Длина элемента Код Региона должна быть равна 2";
                return false;
            }
            try
            {
                // Parsing happens after the length test. "-1" parses and then fails the 0..89
                // range with the "does not exist" message, while "1a" throws and gets the
                // two-digit message.
                int num2 = java.lang.Integer.parseInt(text2);
                if (num2 < 0 || num2 > 89)
                {
                    errorMsg = new java.lang.StringBuilder().append("Региона с кодом '").append(text2).append("' не существует")
                        .toString();
                    return false;
                }
            }
            catch (java.lang.Exception)
            {
                errorMsg = "Код региона должен являться двузначным числом";
                return false;
            }
            // For regions 77 and 78, the district element (index 3) must be empty, and the city
            // element (index 4) must not equal "МОСКВА" or "САНКТ-ПЕТЕРБУРГ", compared
            // case-sensitively.
            if (java.lang.String.instancehelper_equals(text2, "77") || java.lang.String.instancehelper_equals(text2, "78"))
            {
                if (java.lang.String.instancehelper_length((string)list.get(3)) > 0)
                {
                    errorMsg = "Если код региона равен 77 или 78, то поле 'Район' должно быть пустым";
                    return false;
                }
                if (java.lang.String.instancehelper_equals((string)list.get(4), "МОСКВА") || java.lang.String.instancehelper_equals((string)list.get(4), "САНКТ-ПЕТЕРБУРГ"))
                {
                    errorMsg = "Если код региона равен 77 или 78, то поле 'Город' заполняется лишь для городов в составе субъектов";
                    return false;
                }
            }
            // Examples: country "643" with region "00" fails here. Country "112" with region "50"
            // fails at the next test. Country "999" with region "50" passes both tests.
            if (num != 0 && java.lang.String.instancehelper_equals(text2, "00"))
            {
                errorMsg = "Для адреса РФ код региона не может быть 00";
                return false;
            }
            if (num == 0 && !java.lang.String.instancehelper_equals(text2, "00"))
            {
                errorMsg = "Для адреса вне РФ код региона должен быть 00";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns fixed text instead of the inherited mask field, which stays empty for this
        /// class.
        /// </summary>
        public override string getMask()
        {
            return "[Валидный адрес в РФ]";
        }
    }
}
