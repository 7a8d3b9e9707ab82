/*
 * Extends MNSXMLFile50 with an empty typeInfo string and turns on isPeriodCheckedByCurrrentDate;
 * the file-name and byte-array constructors set the same state once the base constructor has run.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using org.xml.sax;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class INSCHETFile : MNSXMLFile50
	{
		public string typeInfo;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 161, 235, 60, 235, 69, 103
		})]
		public INSCHETFile(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(filename, shortName, mnsFormatCache)
		{
			typeInfo = "";
			// This is assigned after the base constructor returns, so it replaces any value the
			// base chain gave it.
			isPeriodCheckedByCurrrentDate = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 167, 235, 54, 235, 75, 103
		})]
		public INSCHETFile(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(content, shortName, mnsFormatCache)
		{
			typeInfo = "";
			isPeriodCheckedByCurrrentDate = true;
		}
	}
}
