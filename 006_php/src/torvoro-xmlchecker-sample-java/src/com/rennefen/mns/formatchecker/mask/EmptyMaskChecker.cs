/*
 * Accepts only the zero-length string and rejects anything else with a fixed message; the text set
 * in the constructor is what callers get as this checker's mask.
 */
using java.lang;
using IKVM.Attributes;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.formatchecker.mask
{
	public class EmptyMaskChecker : AbstractMaskChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 157, 104, 107
		})]
		public EmptyMaskChecker()
		{
			this.mask = "[пустая строка]";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 167, 107, 107, 107, 130
		})]
		public override bool check(string val)
		{
			this.errorMsg = "";
			if (String.instancehelper_length(val) != 0)
			{
				this.errorMsg = "Данное значение должно быть пустым.";
				return false;
			}
			return true;
		}
	}
}
