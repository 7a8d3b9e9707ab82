/*
 * Wraps a condition script whose text getCondition returns. Each evaluation, whether boolean,
 * string or complex run, takes a Rhino Context and scope from the caller.
 */
using org.mozilla.javascript;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMNSConditionScript
	{
		string getCondition();

		bool evaluateCondition(Context c, Scriptable s);

		bool isComplex();

		void runComplexScript(Context c, Scriptable s);

		string evaluateString(Context c, Scriptable s);

		void setComplex(bool b);
	}
}
