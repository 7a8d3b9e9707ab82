/*
 * Validates forms of the 2xx layout on top of the shared GenericMNSFormChecker logic and adds a
 * payer map supplied by the caller. The reporting period comes from the form header as explicit
 * start and end dates. It must cover whole calendar months that form a single month, a quarter,
 * six or nine months, or a year. Requisite lookups search four maps in a fixed order, so a name
 * present in several maps resolves to the first match. getPayerInfo here builds no payer object
 * and returns null.
 */
namespace com.rennefen.mns.formatchecker.v20x
{
	using System;

	[global::IKVM.Attributes.Implements(new string[] {"com.rennefen.mns.formatchecker.intf.IMNSFormChecker"})]
	public class MNSForm2xxChecker : com.rennefen.mns.formatchecker.GenericMNSFormChecker, com.rennefen.mns.formatchecker.intf.IMNSFormChecker
	{
		// Payer requisites given by the caller. getReqValue consults them after the form header
		// and before the file header.
		[global::IKVM.Attributes.Signature("Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;")]
		protected internal com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap payerInfo;

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{159, 177, 107, 104})]
		[global::IKVM.Attributes.Signature("(Lcom/rennefen/mns/formatchecker/intf/IMNSFormatChecker;Lcom/rennefen/mns/formatchecker/util/MNSDocByteArrayReader;Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;)V")]
		public MNSForm2xxChecker(com.rennefen.mns.formatchecker.intf.IMNSFormatChecker checker, com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader reader, com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap fileHeaderInfo, com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap payerInfo) : 
			base(checker, reader, fileHeaderInfo)
		{
			this.payerInfo = payerInfo;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(42)]
		protected internal override bool prizFOtchFound(string firstLine)
		{
			// Case-insensitive prefix test, so a first line that starts with the ПризФОтч: marker
			// in any letter case matches.
			return com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader.startsWithIgnoreCase(firstLine, "ПризФОтч:");
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.Throws(new string[] {"java.lang.Exception"})]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{159, 189, 107, 118, 118, 96, 128, 104, 223, 13, 229, 61, 98, 113, 154, 116, 103, 104, 103, 105, 110, 191, 32, 105, 110, 191, 32, 105, 108, 108, 105, 159, 11, 191, 32, 127, 10, 191, 32, 112, 191, 32})]
		protected internal override void checkFormPeriod(com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema)
		{
			// Both dates must follow the day.month.four-digit-year pattern, e.g. 01.04.2021.
			global::java.text.SimpleDateFormat simpleDateFormat = new global::java.text.SimpleDateFormat("dd.MM.yyyy");
			string text = (string)this.formHeaderInfo.get("НачПериодОтч");
			string text2 = (string)this.formHeaderInfo.get("КонПериодОтч");
			global::java.util.Date date;
			global::java.util.Date date2;
			// Only parsing is wrapped here. A parse failure is rethrown as a plain exception whose
			// message carries the parser's text.
			try
			{
				date = ((global::java.text.DateFormat)simpleDateFormat).parse(text);
				date2 = ((global::java.text.DateFormat)simpleDateFormat).parse(text2);
			}
			catch (global::java.lang.Exception ex)
			{
				string message = new global::java.lang.StringBuilder().append("Общая ошибка определения периода отчетности (НачПериодОтч/КонПериодОтч): ").append(global::java.lang.Throwable.instancehelper_getMessage((global::System.Exception)ex)).toString();
				throw new global::java.lang.Exception(message);
			}
			// The shared period check runs before the month-boundary checks below, so its own
			// exceptions surface first and unwrapped.
			com.rennefen.mns.formatchecker.GenericMNSFormChecker.checkFormatPeriodCommon(date, date2, schema, this.checker.getSchemaCache());
			global::java.util.GregorianCalendar gregorianCalendar = new global::java.util.GregorianCalendar();
			((global::java.util.Calendar)gregorianCalendar).setTime(date);
			global::java.util.GregorianCalendar gregorianCalendar2 = new global::java.util.GregorianCalendar();
			((global::java.util.Calendar)gregorianCalendar2).setTime(date2);
			// Calendar field 5 is the day of the month, so the start must fall on day 1.
			if (((global::java.util.Calendar)gregorianCalendar).get(5) != 1)
			{
				string message = new global::java.lang.StringBuilder().append("Отчетный период '").append(text).append("..").append(text2).append("' должен начинаться с первого числа месяца").toString();
				throw new global::java.lang.Exception(message);
			}
			((global::java.util.Calendar)gregorianCalendar2).add(5, 1);
			// The end date was moved forward one day just above, and landing on day 1 proves it
			// was the month's last day. For example, 30.06 becomes 01.07 and passes, while 29.06
			// becomes 30.06 and fails. The day is then stepped back so that the month read below
			// is the original one.
			if (((global::java.util.Calendar)gregorianCalendar2).get(5) != 1)
			{
				string message = new global::java.lang.StringBuilder().append("Отчетный период '").append(text).append("..").append(text2).append("' должен заканчиваться последним числом месяца").toString();
				throw new global::java.lang.Exception(message);
			}
			((global::java.util.Calendar)gregorianCalendar2).add(5, -1);
			// Field 2 is the zero-based month, hence the +1. Only months are compared, not years,
			// so the span is end month minus start month plus one. For example,
			// 01.04.2021..31.03.2022 gives 3-4+1=0 and falls to the default case.
			int num = ((global::java.util.Calendar)gregorianCalendar).get(2) + 1;
			int num2 = ((global::java.util.Calendar)gregorianCalendar2).get(2) + 1;
			switch (num2 - num + 1)
			{
			case 1:
			case 3:
			case 6:
			case 9:
			case 12:
				// A three-month span must start in January, April, July or October. For example,
				// 01.04..30.06 gives months 4..6 and passes, while 01.02..30.04 is rejected.
				if (num2 - num + 1 == 3 && num != 1 && num != 4 && num != 7 && num != 10)
				{
					string message = new global::java.lang.StringBuilder().append("Отчетный период '").append(text).append("..").append(text2).append("' имеет некорректное начало для квартала").toString();
					throw new global::java.lang.Exception(message);
				}
				// Spans of 6, 9 or 12 months must start in January. A single month passes with no
				// further check.
				if (num2 - num + 1 >= 6 && num != 1)
				{
					string message = new global::java.lang.StringBuilder().append("Отчетный период '").append(text).append("..").append(text2).append("' этого типа должен начинатся с первого января").toString();
					throw new global::java.lang.Exception(message);
				}
				break;
			default:
			{
				string message = new global::java.lang.StringBuilder().append("Отчетный период '").append(text).append("..").append(text2).append("' не является ни месяцом, ни кварталом, ни иным допустимым промежутком").toString();
				throw new global::java.lang.Exception(message);
			}
			}
		}

		protected internal override bool checkFIOReqs()
		{
			// Returns true unconditionally.
			return true;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{54, 114, 104, 114, 104, 114, 104, 114})]
		public override string getReqValue(string reqName)
		{
			// Lookup order is important requisites, form header, payer map, then file header. The
			// first non-null value wins, and null is returned when none of the four maps holds the
			// name.
			string text = (string)this.importantRequisites.get(reqName);
			if (text != null)
			{
				return text;
			}
			text = (string)this.formHeaderInfo.get(reqName);
			if (text != null)
			{
				return text;
			}
			text = (string)this.payerInfo.get(reqName);
			if (text != null)
			{
				return text;
			}
			text = (string)this.fileHeaderInfo.get(reqName);
			return text;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{70, 111})]
		public override com.rennefen.mns.formatchecker.doc.SimpleMNSPayer getPayerInfo()
		{
			// No payer object is built: a notice goes to standard error and null is returned, so
			// callers must handle a null result.
			global::java.lang.System.err.println("Метод getPayerInfo() в этом классе не должен вызываться!");
			return null;
		}
	}
}
