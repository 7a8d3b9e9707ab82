/*
 * Extends IMNSBasicFormatChecker with the checking entry points: two take a string and one an
 * MNSDocByteArrayReader, and each returns a list of IMNSFormatError. It also gives the Rhino
 * Context and scope that scripts share, and calls that update or fetch format descriptions.
 */
using IKVM.Attributes;
using java.util;
using com.rennefen.mns.formatchecker.util;
using org.mozilla.javascript;

namespace com.rennefen.mns.formatchecker.intf
{
	[Implements(new string[] { "com.rennefen.mns.formatchecker.intf.IMNSBasicFormatChecker" })]
	public interface IMNSFormatChecker : IMNSBasicFormatChecker
	{
		string getxDescFolder();

		Context getJsContext();

		Scriptable getJsScope();

		[Throws(new string[] { "java.lang.Exception" }), Signature("(Ljava/lang/String;)Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
		List checkDocument(string str);

		[Throws(new string[] { "java.lang.Exception" }), Signature("(Ljava/lang/String;)Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
		List checkDocFile(string str);

		// Unlike the two string overloads, this one declares no Java checked exception.
		[Signature("(Lcom/rennefen/mns/formatchecker/util/MNSDocByteArrayReader;)Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMNSFormatError;>;")]
		List checkDocument(MNSDocByteArrayReader mnsdbar);

		[Throws(new string[] { "java.lang.Exception" })]
		void updateFormatDescriptions();

		void fetchFormatDescription(string str1, string str2);
	}
}
