/*
 * Collects positioned errors, warnings and fatal errors, system errors and diagnostics, and
 * answers isDocumentCorrect.
 */
namespace com.rennefen.mns.xmlchecker
{
	public interface MNSXMLCheckerLoggerIntf
	{
		void logError(int i1, int i2, string str);

		void logWarning(int i1, int i2, string str);

		void logFatalError(int i1, int i2, string str);

		void logSystemError(string str);

		bool isDocumentCorrect();

		void addDiagMsg(string str);
	}
}
