/*
 * One found error: code, text, line, column, requisite and a settable critical flag.
 */
namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMNSFormatError
	{
		string getErrorCode();

		string getErrorDesc();

		int getErrorLine();

		int getErrorCol();

		string getRequisite();

		bool isCrytical();

		void setCritical(bool b);
	}
}
