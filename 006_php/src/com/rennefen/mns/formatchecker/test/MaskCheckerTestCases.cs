/*
 * Test run that checks each case element of an XML file. Its mask is trimmed and looked up in the
 * format cache, and the value is checked against it. Each result is printed to standard output,
 * any mismatch with the expected outcome to standard error, and the total number of mismatches at
 * the end.
 */
using System.Xml;
using com.rennefen.mns.formatchecker.intf;

namespace com.rennefen.mns.formatchecker.test
{
	/// <summary>
	/// Прогон проверок масок по файлу testmask*.xml: &lt;case mask="N(3)" value="12" ok="true"/&gt;.
	/// Результат каждого случая выводится в System.out, расхождения - в System.err.
	/// </summary>
	public class MaskCheckerTestCases
	{
		protected internal string fileName;
		protected internal MNSFormatCache formatCache;

		public MaskCheckerTestCases(string fileName, MNSFormatCache formatCache)
		{
			this.fileName = fileName;
			this.formatCache = formatCache;
		}

		public virtual void test()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			int failed = 0;
			// Only direct case children of the root are read.
			foreach (XmlElement c in doc.DocumentElement.SelectNodes("case"))
			{
				string mask = c.GetAttribute("mask"), value = c.GetAttribute("value");
				IMaskChecker checker = formatCache.getCheckerForMask(com.rennefen.mns.formatchecker.mask.MaskCheckerBuilder.trimMask(mask));
				// An unknown mask counts as a failed check, so it agrees with a case marked
				// ok="false".
				string error = checker == null ? "маска не распознана" : checker.checkValue(value);
				bool ok = error == null;
				java.lang.System.@out.println(mask + " '" + value + "': " + (ok ? "OK" : error));
				// Only the exact text false expects failure; a missing ok attribute reads as an
				// empty string and so expects success.
				if (ok != (c.GetAttribute("ok") != "false"))
				{
					failed++;
					java.lang.System.err.println("Неверный результат проверки маски " + mask + " для '" + value + "'");
				}
			}
			java.lang.System.@out.println("Расхождений: " + failed);
		}
	}
}
