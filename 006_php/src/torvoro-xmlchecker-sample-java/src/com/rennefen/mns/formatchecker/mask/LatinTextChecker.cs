/*
 * Scans the upper-cased value and fails on the first character whose code falls in 1040–1071,
 * reporting that character and its 1-based position; every other character, including punctuation
 * and spaces, passes.
 */
using java.lang;
using IKVM.Attributes;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.formatchecker.mask
{
	public class LatinTextChecker : AbstractMaskChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 162, 104, 107
		})]
		public LatinTextChecker()
		{
			this.mask = "Латинские буквы и цифры";
		}

		[LineNumberTable(new byte[]
		{
			159, 173, 107, 103, 104, 105, 104, 118,
			127, 19, 226, 60, 230, 71
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool check(string val)
		{
			this.errorMsg = "";
			int length = String.instancehelper_length(val);
			// Upper-casing first means that lower-case characters whose upper-case form lies in
			// that range are caught too.
			val = String.instancehelper_toUpperCase(val);
			for (int i = 0; i < length; i++)
			{
				int ch = String.instancehelper_charAt(val, i);
				if (ch >= 1040 && ch <= 1071)
				{
					StringBuilder text = new StringBuilder().append("Недопустимый символ '").append((char)ch);
					this.errorMsg = text.append("' в позиции ").append(i + 1).toString();
					return false;
				}
			}
			return true;
		}
	}
}
