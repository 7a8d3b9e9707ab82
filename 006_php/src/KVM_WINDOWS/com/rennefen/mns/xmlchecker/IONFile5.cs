/*
 * Checks format-5 files, taking the version straight from the ВерсФорм attribute instead of from a
 * schema lookup and choosing the XSD by that version. Only the root Файл element is examined: it
 * supplies ИдФайл, ВерсФорм and ТипИнф and drives the file-name check. End elements are ignored
 * and checkDocPeriod always passes. As a result, no document count or period checks run for these
 * files.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using java.lang;
using org.xml.sax;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class IONFile5 : MNSXMLFile50
	{
		public string typeInfo;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 163, 235, 60, 235, 69
		})]
		public IONFile5(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(filename, shortName, mnsFormatCache)
		{
			typeInfo = "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 168, 235, 55, 235, 74
		})]
		public IONFile5(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(content, shortName, mnsFormatCache)
		{
			typeInfo = "";
		}

		/// <summary>
		/// Returns the raw ВерсФорм value that processStartElement stored, so the result is
		/// meaningful only after Файл has been seen; it never reports failure.
		/// </summary>
		protected internal override bool guessFormatVersion()
		{
			version = versionAttr;
			return true;
		}

		[LineNumberTable(new byte[]
		{
			159, 181, 112, 108, 113, 108, 113, 127,
			11, 223, 18, 117, 112, 117, 171
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal override void processStartElement(string sName, Attributes attrs)
		{
			if (String.instancehelper_equals(sName, "Файл"))
			{
				string attrValueSafe = getAttrValueSafe(attrs, "ИдФайл");
				version = getAttrValueSafe(attrs, "ВерсФорм");
				versionAttr = version;
				typeInfo = getAttrValueSafe(attrs, "ТипИнф");
				// The comparison ignores case: ИдФайл "abc" matches a short name of "ABC.xml". A
				// mismatch is logged and processing goes on.
				if (!String.instancehelper_equalsIgnoreCase(shortName, new StringBuilder().append(attrValueSafe).append(".xml")
				.ToString()))
				{
					errorLogger.logError(0, 0, new StringBuilder().append("Значение ИдФайл [")
						.append(attrValueSafe)
						.append("] должно совпадать с именем файла без расширения!")
						.ToString());
				}

				// Only 5.01 and 5.02 pick a schema; any other version leaves schemaFileName
				// unchanged.
				if (String.instancehelper_equals(version, "5.01"))
				{
					schemaFileName = "IU_ZAPR_1_851_01_05_01_01.xsd";
				}
				else if (String.instancehelper_equals(version, "5.02"))
				{
					schemaFileName = "IU_ZAPR_1_851_01_05_02_01.xsd";
				}
			}
		}

		protected internal override void processEndElement(string parent, string sName, string value)
		{
		}

		public override bool checkDocPeriod(MNSXML40DocHeader dh)
		{
			return true;
		}
	}
}
