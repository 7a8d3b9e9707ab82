/*
 * Adds a default version of "5.00" on top of MNSXMLFile401, for both file and byte-array input.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using org.xml.sax;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class MNSXMLFile50 : MNSXMLFile401
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 158, 107, 107
		})]
		public MNSXMLFile50(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(filename, shortName, mnsFormatCache)
		{
			// This is only a default: processStartElement replaces version with the ВерсФорм
			// attribute once Файл is read.
			version = "5.00";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 163, 107, 107
		})]
		public MNSXMLFile50(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(content, shortName, mnsFormatCache)
		{
			version = "5.00";
		}
	}
}
