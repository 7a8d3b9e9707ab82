/*
 * A named field with a mask checker and a mandatory type. evalMandatoryType and checkValue both
 * consult an IMNSFormChecker, and checkValue may throw.
 */
using IKVM.Attributes;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IRequisite
	{
		string getName();

		string getMask();

		IMaskChecker getMaskChecker();

		int getMandatoryType();

		int evalMandatoryType(IMNSFormChecker imnsfc);

		[Throws(new string[] { "java.lang.Exception" })]
		void checkValue(string str, IMNSFormChecker imnsfc, int i);

		bool isNeededInScript();

		void setNeededInScript(bool b);
	}
}
