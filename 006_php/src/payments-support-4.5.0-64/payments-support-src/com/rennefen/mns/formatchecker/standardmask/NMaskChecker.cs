/*
 * Checks numeric values against N(len) or N(len.fract) masks. It tests total length including sign
 * and dot, the characters allowed at each position, and the number of digits after the dot. check
 * resets the per-call state, then walks the string through isSymbolAllowed, which records whether
 * a digit was seen and where the dot is. check reads those fields afterwards. This state is held
 * in instance fields that persist between calls.
 */
using System;
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker.mask;
using IKVM.Attributes;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker.standardmask
{
    public class NMaskChecker : AbstractMaskChecker
    {
        protected internal int maxLen = 0;

        /// <summary>
        /// Number of digits allowed after the dot. The integer constructor sets it to -1, and
        /// isSymbolAllowed rejects any dot when it is -1 or 0.
        /// </summary>
        protected internal int fract = 0;

        /// <summary>
        /// Index of the dot in the value, or -1 while no dot has been seen.
        /// </summary>
        protected internal int dotPos = 0;

        protected internal bool digitWas = false;

        /// <summary>
        /// Digits always pass, "-" passes only at index 0, and "." passes only once and only when
        /// fract is above 0. Example with N(6.2): "-1.5" passes, "1-5" fails at the "-", and
        /// "1.2.3" fails at the second dot.
        /// </summary>
        protected internal virtual bool isSymbolAllowed(char c, int num)
        {
            int num2 = c;
            if (num2 >= 48 && num2 <= 57)
            {
                digitWas = true;
                return true;
            }
            if (num2 == 45)
            {
                return num == 0;
            }
            if (num2 == 46)
            {
                if (dotPos >= 0)
                {
                    return false;
                }
                if (fract <= 0)
                {
                    return false;
                }
                dotPos = num;
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 170, 104, 103, 103, 127, 11, 159, 11 })]
        public NMaskChecker(int maxLen)
        {
            this.maxLen = maxLen;
            fract = -1;
            mask = new java.lang.StringBuilder().append("N(").append(maxLen).append(")").toString();
            maskDescription = new java.lang.StringBuilder().append("Целое число, длиной не более ").append(maxLen).append(" символов").toString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[] { 159, 182, 104, 103, 103, 127, 27, 159, 27 })]
        public NMaskChecker(int maxLen, int fract)
        {
            this.maxLen = maxLen;
            this.fract = fract;
            mask = new java.lang.StringBuilder().append("N(").append(maxLen).append(".").append(fract).append(")")
                .toString();
            maskDescription = new java.lang.StringBuilder().append("Дробное число, длиной не более ").append(maxLen).append(" символов, и дробной частью ")
                .append(fract)
                .append(" знаков")
                .toString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [LineNumberTable(new byte[]
        {
            159, 191, 107, 103, 103, 103, 108, 107, 130, 105,
            104, 109, 127, 19, 226, 60, 230, 71, 127, 14, 107, 130, 119, 107, 130
        })]
        public override bool check(string val)
        {
            errorMsg = "";
            // Resetting these here keeps each call independent of the one before.
            dotPos = -1;
            digitWas = false;
            int num = java.lang.String.instancehelper_length(val);
            // maxLen counts every character, so "-12.50" has length 6.
            if (num > maxLen)
            {
                errorMsg = "Длина числа больше допустимого значения";
                return false;
            }
            for (int i = 0; i < num; i++)
            {
                int num2 = java.lang.String.instancehelper_charAt(val, i);
                if (!isSymbolAllowed((char)num2, i))
                {
                    // The position in the message is 1-based.
                    errorMsg = new java.lang.StringBuilder().append("Недопустимый символ '").append((char)num2).append("' в позиции ").append(i + 1).toString();
                    return false;
                }
            }
            // The digits after the dot number num - dotPos - 1. Example with N(10.2): "12.345"
            // gives 6 - 2 - 1 = 3, which is more than 2, so it fails; "12.3" passes. Fewer digits
            // than fract are accepted.
            if (fract >= 0 && dotPos >= 0 && fract < num - dotPos - 1)
            {
                errorMsg = "Неверное количество знаков дробной части";
                return false;
            }
            // Rejects values with no digit and no dot, such as "" or "-".
            if (!digitWas && dotPos == -1)
            {
                errorMsg = "Значение не является числом";
                return false;
            }
            return true;
        }
    }
}
