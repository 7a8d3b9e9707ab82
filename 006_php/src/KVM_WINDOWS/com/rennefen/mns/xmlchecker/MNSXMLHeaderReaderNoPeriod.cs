/*
 * Header reader that sets isPeriodForcedTo99 and replaces period detection with fixed values, so
 * the document's own attributes are never read for its period.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using java.lang;
using java.util;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class MNSXMLHeaderReaderNoPeriod : MNSXMLHeaderReader
	{
		[LineNumberTable(new byte[] { 159, 165, 105, 103 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MNSXMLHeaderReaderNoPeriod(com.rennefen.mns.formatchecker.MNSFormatCache formatCache)
			: base(formatCache)
		{
			isPeriodForcedTo99 = true;
		}

		[LineNumberTable(new byte[] 
		{
			159, 172, 107, 107, 127, 11, 107
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[IKVM.Attributes.Throws(new string[]
		{
			"java.lang.RuntimeException"
		})]
		protected internal override void defineDocPeriod(MNSXML40DocHeader doc)
		{
			// start and end both become the current moment, periodYear becomes the current
			// calendar year as a string (field 1 is Calendar.YEAR), and periodCode becomes "99".
			start = new Date();
			end = new Date();
			periodYear = new StringBuilder().append(new GregorianCalendar().get(1)).append("").ToString();
			periodCode = "99";
		}
	}
}
