/*
 * Holds the header of one document in a checked file: id, date, KND code, correction number,
 * reporting year and period, and payer details. setDocParams fills most of these from a start
 * element's attributes. When the first attribute name is empty it tries a second one, and it falls
 * back to the current date or year. It then calls setDocPeriod, which turns the period code into a
 * period number, a period type and a readable period string. The year must be set before the
 * period, because setDocPeriod(Attributes) reads it back through getPeriodYear.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using java.lang;
using java.text;
using java.util;
using org.xml.sax;
using com.rennefen.mns.formatchecker.util;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class MNSXML40DocHeader : Object
	{
		protected internal string periodYear;

		/// <summary>
		/// Raw period code as read; it becomes "34" when the code is empty.
		/// </summary>
		protected internal string periodCodeFormatXML;

		protected internal string knd;

		protected internal string formatVersion;

		protected internal string idDoc;

		protected internal Date docDate;

		/// <summary>
		/// Stored as the read number plus one, so a read value of 0 gives 1.
		/// </summary>
		protected internal int corrNum;

		/// <summary>
		/// Readable period text; it holds a placeholder until setDocPeriod replaces it.
		/// </summary>
		protected internal string period;

		protected internal int periodNum;

		/// <summary>
		/// Period number and type derived from the code by setDocPeriod; type 99 marks codes
		/// outside the known groups.
		/// </summary>
		protected internal int periodType;

		protected internal string payerINN;

		protected internal string payerKPP;

		protected internal string payerName;

		/// <summary>
		/// Parses ДатаДок in day.month.year form; each header has its own instance.
		/// </summary>
		protected internal SimpleDateFormat sdf;

		public const int XML_STUPID_CUSTOM_TYPE = 99;
		[LineNumberTable(new byte[]
		{
			31, 232, 9, 203, 203, 203, 199, 199,
			203, 199, 203, 199, 235, 69, 203, 139,
			139, 240, 71
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MNSXML40DocHeader()
		{
			knd = "";
			formatVersion = "";
			idDoc = "";
			docDate = null;
			corrNum = 1;
			period = "Неизвестный период";
			periodNum = 1;
			periodCodeFormatXML = "34";
			periodType = 1;
			periodYear = "";
			payerINN = "";
			payerKPP = "";
			payerName = "";
			sdf = new SimpleDateFormat("dd.MM.yyyy");
		}

		[LineNumberTable(new byte[]
		{
			160, 156, 223, 28, 229, 61, 97, 171,
			108, 113, 140, 103, 108, 119, 107, 102,
			144, 136, 159, 2, 103, 108, 114, 105,
			103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void setDocParams(Attributes attrs)
		{

			try
			{
				// A ДатаДок that does not parse falls back to the current date, so docDate is not
				// left null.
				setDocDate(sdf.parse(MNSXMLFile.getAttrValueSafe(attrs, "ДатаДок")));
			}
			catch (Exception)
			{
				setDocDate(new Date());
			}
			// KND comes from КНД, or from Индекс when КНД is null or empty.
			string str = MNSXMLFile.getAttrValueSafe(attrs, "КНД");
			if (str == null || String.instancehelper_isEmpty(str))
			{
				str = MNSXMLFile.getAttrValueSafe(attrs, "Индекс");
			}

			setKND(str);
			string str2 = MNSXMLFile.getAttrValueSafe(attrs, "ГодПериодОтч");
			if (String.instancehelper_length(str2) == 0)
			{
				str2 = MNSXMLFile.getAttrValueSafe(attrs, "ОтчетГод");
			}

			// When neither year attribute is non-empty, the year defaults to last year: a run in
			// year N gives N-1. KND 1176004 is the exception and takes N. Field 1 is
			// Calendar.YEAR.
			if (String.instancehelper_length(str2) == 0)
			{
				GregorianCalendar gregorianCalendar = new GregorianCalendar();
				if (!String.instancehelper_equals(str, "1176004"))
				{
					gregorianCalendar.add(1, -1);
				}

				str2 = new StringBuilder().append("").append(gregorianCalendar.get(1)).ToString();
			}

			setPeriodYear(str2);
			// ВидДок is tried first and НомКорр only when ВидДок reads as 0; for example, ВидДок
			// reading 0 and НомКорр=2 give corrNum 3.
			int num = MNSXMLFile.getAttrIntValueSafe(attrs, "ВидДок");
			if (num == 0)
			{
				num = MNSXMLFile.getAttrIntValueSafe(attrs, "НомКорр");
			}

			setCorrNum(num + 1);
			// This must come after setPeriodYear, because the period is built from the stored
			// year.
			setDocPeriod(attrs);
		}

		public virtual int getPeriodNum()
		{
			return periodNum;
		}

		public virtual void setCorrNum(int corrNum)
		{
			this.corrNum = corrNum;
		}

		public virtual void setPayerINN(string payerINN)
		{
			this.payerINN = payerINN;
		}

		public virtual void setPayerKPP(string payerKPP)
		{
			this.payerKPP = payerKPP;
		}

		public virtual int getPeriodType()
		{
			return periodType;
		}

		public virtual string getKND()
		{
			return knd;
		}
		[LineNumberTable(new byte[]
		{
			38, 232, 2, 203, 203, 203, 199, 199,
			203, 199, 203, 199, 235, 69, 203, 139,
			139, 240, 78, 103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MNSXML40DocHeader(string idDoc)
		{
			knd = "";
			formatVersion = "";
			this.idDoc = "";
			docDate = null;
			corrNum = 1;
			period = "Неизвестный период";
			periodNum = 1;
			periodCodeFormatXML = "34";
			periodType = 1;
			periodYear = "";
			payerINN = "";
			payerKPP = "";
			payerName = "";
			sdf = new SimpleDateFormat("dd.MM.yyyy");
			this.idDoc = idDoc;
		}

		public virtual void setDocDate(Date docDate)
		{
			this.docDate = docDate;
		}

		public virtual void setKND(string knd)
		{
			this.knd = knd;
		}

		public virtual void setPeriodYear(string periodYear)
		{
			this.periodYear = periodYear;
		}
		[LineNumberTable(new byte[]
		{
			160, 223, 108, 119, 109
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void setDocPeriod(Attributes attrs)
		{
			string str = MNSXMLFile.getAttrValueSafe(attrs, "ПериодОтч");
			if (String.instancehelper_length(str) == 0)
			{
				str = MNSXMLFile.getAttrValueSafe(attrs, "Период");
			}

			setDocPeriod(str, getPeriodYear());
		}

		public virtual void setPeriod(string period)
		{
			this.period = period;
		}

		public virtual void setPeriodNum(int periodNum)
		{
			this.periodNum = periodNum;
		}

		public virtual void setPeriodType(int periodType)
		{
			this.periodType = periodType;
		}

		public virtual string getPeriodYear()
		{
			return periodYear;
		}
		[LineNumberTable(new byte[]
		{
			160, 184, 103, 103, 118, 98, 191, 12,
			5, 97, 159, 15, 112, 103, 108, 111,
			116, 108, 112, 101, 116, 103, 127, 6,
			103, 108, 112, 103, 108, 112, 103, 173,
			103, 168, 118, 118, 110
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void setDocPeriod(string per, string year)
		{
			// period briefly holds the year; it is replaced at the end of this method.
			setPeriod(year);
			periodCodeFormatXML = per;
			if (String.instancehelper_isEmpty(per))
			{
				periodCodeFormatXML = "34";
			}

			int num = 0;

			try
			{
				// An unparsable code such as "AB" prints a message to standard error and leaves
				// num at 0. That later lands in the type-99 branch with periodNum 0.
				num = Integer.parseInt(periodCodeFormatXML);
			}
			catch (Exception)
			{
				java.lang.System.err.println(new StringBuilder().append("Ошибка парсинга кода периода отчетности '").append(per).append("'")
					.ToString());
			}
			// Mapping: "34" gives number 1, type 0. 1 to 12 give that number, type 1. 21 to 24
			// give 1 to 4, type 3 ("22" gives 2). "30" or "31" give 1, type 6. "32" gives 2, type
			// 6. "33" gives 1, type 9.
			if (String.instancehelper_equals(periodCodeFormatXML, "34"))
			{
				setPeriodNum(1);
				setPeriodType(0);
			}
			else if (num >= 1 && num <= 12)
			{
				setPeriodNum((num <= 0) ? 1 : num);
				setPeriodType(1);
			}
			else if (num >= 21 && num <= 24)
			{
				int num2 = num - 20;
				setPeriodNum((num2 <= 0) ? 1 : num2);
				setPeriodType(3);
			}
			else if (String.instancehelper_equals(per, "30") || String.instancehelper_equals(per, "31"))
			{
				// These tests compare the raw string, so "030" parses to 30 but falls through to
				// type 99 with number 30.
				setPeriodNum(1);
				setPeriodType(6);
			}
			else if (String.instancehelper_equals(per, "32"))
			{
				setPeriodNum(2);
				setPeriodType(6);
			}
			else if (String.instancehelper_equals(per, "33"))
			{
				setPeriodNum(1);
				setPeriodType(9);
			}
			else
			{
				setPeriodNum(num);
				setPeriodType(XML_STUPID_CUSTOM_TYPE);
			}

			Integer @object = new Integer(getPeriodNum());
			string text = @object.ToString();
			Integer integer = new Integer(getPeriodType());
			string text2 = integer.ToString();
			// The number and type are passed to MNSPeriodHelper as decimal strings together with
			// the year.
			setPeriod(MNSPeriodHelper.getReadablePeriod(text, text2, year));
		}

		public virtual Date getDocDate()
		{
			return docDate;
		}

		public virtual string getPeriod()
		{
			return period;
		}

		public virtual string getPayerINN()
		{
			return payerINN;
		}

		public virtual string getPayerKPP()
		{
			return payerKPP;
		}

		public virtual int getCorrNum()
		{
			return corrNum;
		}

		public virtual string getIdDoc()
		{
			return idDoc;
		}

		public virtual void setIdDoc(string idDoc)
		{
			this.idDoc = idDoc;
		}

		public virtual string getFormatVersion()
		{
			return formatVersion;
		}

		public virtual void setFormatVersion(string formatVersion)
		{
			this.formatVersion = formatVersion;
		}

		public virtual string getPayerName()
		{
			return payerName;
		}

		public virtual void setPayerName(string payerName)
		{
			this.payerName = payerName;
		}

		public virtual string getPeriodCodeFormatXML()
		{
			return periodCodeFormatXML;
		}
	}
}
