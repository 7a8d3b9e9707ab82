/*
 * MNSXMLFile50 variant whose per-document element is ИнфПок. It puts that tag in documentTagName,
 * adds it to importantRequisites and turns on isPeriodCheckedByCurrrentDate.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using org.xml.sax;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class KNDInfPokFile : MNSXMLFile50
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 159, 107, 103, 107, 114
		})]
		public KNDInfPokFile(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(filename, shortName, mnsFormatCache)
		{
			isPeriodCheckedByCurrrentDate = true;
			documentTagName = "ИнфПок";
			importantRequisites.add(documentTagName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 167, 107, 103, 107, 114
		})]
		public KNDInfPokFile(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(content, shortName, mnsFormatCache)
		{
			isPeriodCheckedByCurrrentDate = true;
			documentTagName = "ИнфПок";
			importantRequisites.add(documentTagName);
		}

		/// <summary>
		/// Empty override, so the check that MNSXMLFile401 makes at the end of Файл, comparing
		/// КолДок with the counted ИнфПок elements, does not run for these files.
		/// </summary>
		protected internal override void processEndElement(string parent, string sName, string value)
		{
		}
	}
}
