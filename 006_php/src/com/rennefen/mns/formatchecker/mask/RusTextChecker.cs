/*
 * Rejects any value containing a Latin letter. The input is upper-cased, and the first character
 * in 'A'..'Z' is reported with its 1-based position. Every other character passes, and an empty
 * value passes too.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;

namespace com.rennefen.mns.formatchecker.mask
{
	public class RusTextChecker : AbstractMaskChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			162,
			104,
			107
		})]
		public RusTextChecker() : base()
		{
			this.mask = "Русский текст (буквы, цифры, дефис, слэш, пробел)";
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			173,
			107,
			103,
			104,
			105,
			104,
			112,
			127,
			19,
			226,
			60,
			230,
			71
		})]
		public override bool check(string val)
		{
			this.errorMsg = "";
			int length = java.lang.String.instancehelper_length(val);
			// Upper-casing first lets a single range test (65..90, 'A'..'Z') catch lower-case
			// letters as well. The error message shows the upper-cased letter.
			val = java.lang.String.instancehelper_toUpperCase(val);
			for (int i = 0; i < length; i++)
			{
				int ch = java.lang.String.instancehelper_charAt(val, i);
				if (ch >= 65 && ch <= 90)
				{
					this.errorMsg = "Недопустимый символ '" + (char)ch + "' в позиции " + (i + 1);
					return false;
				}
			}
			return true;
		}
	}
}
