/*
 * Checks one form in a document and gathers what it reads: header maps, KBK and OKATO line lists,
 * requisite values by name, and errors. checkFormat returns the errors found as IMNSFormatError
 * items. doCheck runs a condition script and returns a string.
 */
using IKVM.Attributes;
using java.util;
using com.rennefen.mns.formatchecker.util;

namespace com.rennefen.mns.formatchecker.intf
{
	public interface IMNSFormChecker
	{
		bool evalMandatoryCondition(string str);

		void addKBKToList(int i, string str1, string str2);

		void addOKATOToList(int i, string str1, string str2);

		[Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
		List checkFormat();

		int getCurrentLineNum();

		[Signature("()Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;")]
		CaseInsensitiveHashMap getFormHeaderInfo();

		[Signature("()Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;>;")]
		List getFormHeaders();

		/// <summary>
		/// A list of lists of MNSLineReqValue; the OKATO lists below have the same shape.
		/// </summary>
		[Signature("()Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;")]
		List getKBKLists();

		[Signature("()Ljava/util/List<Ljava/util/List<Lcom/rennefen/mns/formatchecker/util/MNSLineReqValue;>;>;")]
		List getOKATOLists();

		string getCondition(string str);

		[Signature("()Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;")]
		CaseInsensitiveHashMap getImportantRequisites();

		string getReqValue(string str);

		void setReqValue(string str1, string str2);

		void logError(string str);

		string doCheck(IMNSConditionScript imnscs);
	}
}
