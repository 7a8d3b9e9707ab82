/*
 * Number checker whose check accepts every value, and whose getMask and getErrorMessage both
 * return empty strings regardless of input or earlier calls.
 */
using java.lang;
using IKVM.Attributes;
using com.rennefen.mns.formatchecker.intf;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.formatchecker.mask
{
	[Implements(new string[]
	{
		"com.rennefen.mns.formatchecker.intf.IMaskChecker"
	})]
	public class FloatNumMaskChecker : AbstractMaskChecker, IMaskChecker
	{
		[LineNumberTable(15)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public FloatNumMaskChecker()
		{
		}

		public override bool check(string val)
		{
			return true;
		}

		public override string getErrorMessage()
		{
			return "";
		}

		public override string getMask()
		{
			return "";
		}
	}
}
