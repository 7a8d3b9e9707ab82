/*
 * Implements IMaskChecker as a pass-through. check accepts every value, and getErrorMessage and
 * getMask both return empty strings.
 */
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker.intf;
using IKVM.Attributes;
using java.lang;

namespace com.rennefen.mns.formatchecker.mask
{
	[Implements(new string[]
	{
		"com.rennefen.mns.formatchecker.intf.IMaskChecker"
	})]
	public class TextMaskChecker : AbstractMaskChecker, IMaskChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(15)]
		public TextMaskChecker()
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
