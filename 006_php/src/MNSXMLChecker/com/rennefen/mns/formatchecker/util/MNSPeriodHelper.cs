/*
 * Converts tax period codes (a period number, a period type and a year) into calendar boundaries
 * and Russian-language labels. getPeriodStart and getPeriodEnd each map the same inputs to a month
 * on their own and return a Date; getReadablePeriod builds display text from string inputs. No
 * state is shared between the methods, so they can be called in any order.
 */
using java.lang;
using java.util;

namespace com.rennefen.mns.formatchecker.util
{
	/// <summary>
	/// All members are static and the class holds no fields, so an instance carries no state.
	/// </summary>
	public class MNSPeriodHelper : Object
	{
		/// <summary>
		/// Prepends one "0" per loop pass until the length reaches len, e.g. ("7", 2) gives "07"; a
		/// string already at or above len is returned unchanged.
		/// </summary>
		public static string addLeadingZeros(string val, int len)
		{
			while (String.instancehelper_length(val) < len)
			{
				val = new StringBuilder().append("0").append(val).toString();
			}
			return val;
		}

		/// <summary>
		/// Returns the first day of the period's starting month; the day is always 1 and only the
		/// month varies with the codes.
		/// </summary>
		public static Date getPeriodStart(int perNum, int perType, int perYear)
		{
			int day = 1;
			// A period number of 0 is handled the same as 1.
			if (perNum == 0)
			{
				perNum = 1;
			}
			// Types not listed in the switch, such as 0 or 9, keep January as the start.
			int month = 1;
			switch (perType)
			{
			case 1:
				month = perNum;
				break;
			case 3:
				// Quarter n starts at month 3(n-1)+1, e.g. quarter 2 gives month 4, April.
				month = (perNum - 1) * 3 + 1;
				break;
			case 6:
				month = 1;
				break;
			case 99:
				// These ranges are checked independently; four blocks of twelve codes each map
				// onto months 1 to 12 by subtracting an offset, e.g. code 40 minus 34 gives June.
				if (perNum <= 12)
				{
					month = perNum;
				}
				if (perNum >= 35 && perNum <= 46)
				{
					month = perNum - 34;
				}
				if (perNum >= 57 && perNum <= 68)
				{
					month = perNum - 56;
				}
				if (perNum >= 71 && perNum <= 82)
				{
					month = perNum - 70;
				}
				// This switch runs after the range checks, so its cases override them; codes
				// matching no rule keep January.
				switch (perNum)
				{
				case 26:
					month = 4;
					break;
				case 27:
					month = 7;
					break;
				case 28:
					month = 10;
					break;
				case 54:
					month = 4;
					break;
				case 55:
					month = 7;
					break;
				case 56:
					month = 10;
					break;
				case 83:
					month = 1;
					break;
				case 84:
					month = 4;
					break;
				case 85:
					month = 7;
					break;
				case 86:
					month = 10;
					break;
				}
				break;
			}
			// Clamps overlarge month numbers, e.g. type 1 with number 15, to December.
			if (month > 12)
			{
				month = 12;
			}
			// GregorianCalendar months are zero-based, hence month - 1.
			Date result = new GregorianCalendar(perYear, month - 1, day).getTime();
			return result;
		}

		/// <summary>
		/// Returns the last day of the period's ending month, except for the type 99 codes handled
		/// before the month mapping.
		/// </summary>
		public static Date getPeriodEnd(int perNum, int perType, int perYear)
		{
			if (perNum == 0)
			{
				perNum = 1;
			}
			// Types outside the switch end in December.
			int month = 12;
			switch (perType)
			{
			case 0:
				month = 12;
				break;
			case 1:
				month = perNum;
				break;
			case 3:
				// Quarter n ends at month 3n, e.g. quarter 2 ends in June.
				month = perNum * 3;
				break;
			case 6:
				month = 6;
				break;
			case 9:
				month = 9;
				break;
			case 99:
				// These three codes ignore the year and return the current moment.
				if (perNum == 50 || perNum == 95 || perNum == 96)
				{
					Date result = new Date();
					return result;
				}
				// Code 99 returns the earlier of 31 December of perYear and the current moment.
				if (perNum == 99)
				{
					GregorianCalendar calendar = new GregorianCalendar(perYear, 11, 31);
					GregorianCalendar now = new GregorianCalendar();
					if (calendar.before(now))
					{
						return calendar.getTime();
					}
					return now.getTime();
				}
				// Same range-to-month offsets as in getPeriodStart, followed by a switch whose
				// cases override them; codes matching neither keep December.
				if (perNum <= 12)
				{
					month = perNum;
				}
				if (perNum >= 35 && perNum <= 46)
				{
					month = perNum - 34;
				}
				if (perNum >= 57 && perNum <= 68)
				{
					month = perNum - 56;
				}
				if (perNum >= 71 && perNum <= 82)
				{
					month = perNum - 70;
				}
				switch (perNum)
				{
				case 13:
					month = 3;
					break;
				case 14:
					month = 6;
					break;
				case 15:
					month = 9;
					break;
				case 16:
					month = 12;
					break;
				case 17:
					month = 6;
					break;
				case 18:
					month = 9;
					break;
				case 20:
					month = 3;
					break;
				case 21:
					month = 3;
					break;
				case 22:
					month = 6;
					break;
				case 23:
					month = 9;
					break;
				case 24:
					month = 12;
					break;
				case 25:
					month = 3;
					break;
				case 26:
					month = 6;
					break;
				case 27:
					month = 9;
					break;
				case 28:
					month = 12;
					break;
				case 31:
					month = 6;
					break;
				case 33:
					month = 9;
					break;
				case 47:
					month = 6;
					break;
				case 48:
					month = 9;
					break;
				case 51:
					month = 3;
					break;
				case 52:
					month = 6;
					break;
				case 53:
					month = 9;
					break;
				case 54:
					month = 6;
					break;
				case 55:
					month = 9;
					break;
				case 56:
					month = 12;
					break;
				case 83:
					month = 3;
					break;
				case 84:
					month = 6;
					break;
				case 85:
					month = 9;
					break;
				case 86:
					month = 12;
					break;
				case 91:
					month = 3;
					break;
				case 92:
					month = 6;
					break;
				case 93:
					month = 9;
					break;
				}
				break;
			}
			// Caps the month at December; a month below 1 is passed through unchanged.
			if (month > 12)
			{
				month = 12;
			}
			// Finds the last day of the month by taking the 1st, adding a month and stepping back
			// a day, so month lengths and leap years come from the calendar, e.g. February in a
			// leap year yields the 29th.
			GregorianCalendar calendar2 = new GregorianCalendar(perYear, month - 1, 1);
			calendar2.add(Calendar.MONTH, 1);
			calendar2.add(Calendar.DATE, -1);
			return calendar2.getTime();
		}

		public static string getReadablePeriod(string percode, string pertype, string peryear)
		{
			// This fallback is built before the empty-code substitution below, so it shows the
			// code exactly as passed in. Type 99 codes absent from the inner switch keep it.
			string result = new StringBuilder().append("Период не распознан (код ").append(percode).append(")").toString();
			// An empty code is replaced with "1" for the parsing below.
			if (String.instancehelper_length(percode) == 0)
			{
				percode = "1";
			}
			int num = 0;
			// A pertype that fails to parse leaves num at 0, so it is labelled as a whole year.
			try
			{
				num = new Integer(pertype).intValue();
			}
			catch (Exception)
			{
			}
			switch (num)
			{
			case 0:
				result = new StringBuilder().append(peryear).append("г.").toString();
				break;
			case 1:
				// Month-type labels pad the code to two digits, e.g. "3" becomes "03." followed by
				// the year.
				result = new StringBuilder().append(MNSPeriodHelper.addLeadingZeros(percode, 2)).append(".").append(peryear).append("г.").toString();
				break;
			case 3:
			{
				string text = "Неизвестный ";
				// Unlike pertype, the code is parsed without a catch here and in the half-year and
				// type 99 branches, so a non-numeric code throws out of this method.
				int num2 = new Integer(percode).intValue();
				// Quarters 1 to 4 become Roman numerals; any other number keeps the "unknown"
				// prefix.
				switch (num2)
				{
				case 1:
					text = "I";
					break;
				case 2:
					text = "II";
					break;
				case 3:
					text = "III";
					break;
				case 4:
					text = "IV";
					break;
				}
				result = new StringBuilder().append(text).append(" кв. ").append(peryear).append("г.").toString();
				break;
			}
			case 6:
			{
				// The exact string "02" is rewritten to "1" before parsing.
				if (String.instancehelper_equals(percode, "02"))
				{
					percode = "1";
				}
				int num3 = new Integer(percode).intValue();
				if (num3 == 1 || num3 == 2)
				{
					// The label is built from the code string, not the parsed number.
					result = new StringBuilder().append(percode).append("-е п/г ").append(peryear).append("г.").toString();
				}
				else
				{
					result = new StringBuilder().append("Неизвестное п/г ").append(peryear).append("г.").toString();
				}
				break;
			}
			case 9:
				result = new StringBuilder().append("9 мес. ").append(peryear).append("г.").toString();
				break;
			case 99:
			{
				// Each listed code maps to its own fixed phrase followed by the year.
				int num3 = new Integer(percode).intValue();
				switch (num3)
				{
				case 35:
					result = new StringBuilder().append("1 месяц ").append(peryear).append("г.").toString();
					break;
				case 36:
					result = new StringBuilder().append("2 месяца ").append(peryear).append("г.").toString();
					break;
				case 37:
					result = new StringBuilder().append("3 месяца ").append(peryear).append("г.").toString();
					break;
				case 38:
					result = new StringBuilder().append("4 месяца ").append(peryear).append("г.").toString();
					break;
				case 39:
					result = new StringBuilder().append("5 месяцев ").append(peryear).append("г.").toString();
					break;
				case 40:
					result = new StringBuilder().append("6 месяцев ").append(peryear).append("г.").toString();
					break;
				case 41:
					result = new StringBuilder().append("7 месяцев ").append(peryear).append("г.").toString();
					break;
				case 42:
					result = new StringBuilder().append("8 месяцев ").append(peryear).append("г.").toString();
					break;
				case 43:
					result = new StringBuilder().append("9 месяцев ").append(peryear).append("г.").toString();
					break;
				case 44:
					result = new StringBuilder().append("10 месяцев ").append(peryear).append("г.").toString();
					break;
				case 45:
					result = new StringBuilder().append("11 месяцев ").append(peryear).append("г.").toString();
					break;
				case 46:
					result = new StringBuilder().append(peryear).append("г.").toString();
					break;
				case 50:
					result = new StringBuilder().append("последний налоговый период при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 51:
					result = new StringBuilder().append("1 квартал при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 52:
					result = new StringBuilder().append("полугодие при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 53:
					result = new StringBuilder().append("9 месяцев при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 54:
					result = new StringBuilder().append("2 квартал при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 55:
					result = new StringBuilder().append("3 квартал при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 56:
					result = new StringBuilder().append("4 квартал при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 90:
					result = new StringBuilder().append("год при реорганизации (ликвидации) организации (ликвидационная отчетность) ").append(peryear).append("г.").toString();
					break;
				case 91:
					result = new StringBuilder().append("1 квартал при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 92:
					result = new StringBuilder().append("полугодие при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 93:
					result = new StringBuilder().append("9 месяцев при реорганизации (ликвидации) организации ").append(peryear).append("г.").toString();
					break;
				case 94:
					result = new StringBuilder().append("год при реорганизации (ликвидации) организации (промежуточная отчетность) ").append(peryear).append("г.").toString();
					break;
				case 95:
					result = new StringBuilder().append("Последний налоговый период при переходе на иной режим налогобложения ").append(peryear).append("г.").toString();
					break;
				case 96:
					result = new StringBuilder().append("Последний налоговый период при прекращении предпринимательской деятельности ").append(peryear).append("г.").toString();
					break;
				case 99:
					result = new StringBuilder().append("Иной период ").append(peryear).append("г.").toString();
					break;
				}
				break;
			}
			default:
				// Covers any period type besides 0, 1, 3, 6, 9 and 99, including the code and year
				// in the text.
				result = new StringBuilder().append("Неизвестный период (код ").append(percode).append(") ").append(peryear).append("г.").toString();
				break;
			}
			return result;
		}

		public MNSPeriodHelper()
		{
		}
	}
}
