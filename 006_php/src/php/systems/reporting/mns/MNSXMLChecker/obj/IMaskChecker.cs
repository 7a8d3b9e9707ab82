/*
 * Tests strings against a mask, either by the boolean check or by the string-returning checkValue.
 */
namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMaskChecker
	{
		string getMask();

		string checkValue(string str);

		bool check(string str);

		string getErrorMessage();
	}
}
