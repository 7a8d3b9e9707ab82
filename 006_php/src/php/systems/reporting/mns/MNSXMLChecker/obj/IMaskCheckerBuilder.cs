/*
 * Builds an IMaskChecker from a string; building may throw a Java Exception.
 */
using IKVM.Attributes;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMaskCheckerBuilder
	{
		[Throws(new string[] { "java.lang.Exception" })]
		IMaskChecker buildChecker(string str);
	}
}
