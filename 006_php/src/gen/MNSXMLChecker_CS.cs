/*
 * Validates string field values against named masks: each class sets its mask code and usually a
 * readable description in its constructor, and overrides check to return true or false. On
 * rejection a message is usually left in errorMsg. TMaskChecker.check runs a fixed loop:
 * checkLength first, then isSymbolAllowed for each position. KMaskChecker, T1MaskChecker and
 * T2MaskChecker change only those hooks. The fraction and identifier checkers split a value into
 * parts and hand the parts to other checkers, passing on or prefixing their messages.
 */
namespace com.rennefen.mns.formatchecker.standardmask
{
	
	
	public class DMaskChecker:com.rennefen.mns.formatchecker.mask.DateMaskChecker
	{
		/// <summary>
		/// Passes the date pattern and lower and upper bound dates to the base date checker, which
		/// does the parsing and range test.
		/// </summary>
		public DMaskChecker():base("dd.MM.yyyy", new java.util.GregorianCalendar(1900, 1, 1).getTime(), new java.util.GregorianCalendar(3000, 1, 1).getTime())
		{
			this.mask = "D(10)";
			maskDescription = "Корректная дата в формате ДД.ММ.ГГГГ, в диапазоне 01.01.1900 - 01.01.3000";
		}
		public override bool check(string val)
		{
			// Length is tested before parsing, so a value such as "1.1.2000" fails here even if
			// the base parser would accept it.
			if (val.Length != 10)
			{
				errorMsg = "Неверная длина строки";
				return false;
			}
			if (base.check(val))
			{
				return true;
			}
			// An all-zero date is accepted after the base check fails, so errorMsg may still hold
			// the base message even though the result is true.
			if (System.String.Equals(val, "00.00.0000"))
			{
				return true;
			}
			return false;
		}
	}
	
	public class EMaskChecker:com.rennefen.mns.formatchecker.mask.EmptyMaskChecker
	{
		public EMaskChecker()
		{
			this.mask = "E(0)";
		}
		public override bool check(string val)
		{
			// Clears any earlier message, because the same instance may be reused for many values.
			errorMsg = "";
			if (val.Length != 0)
			{
				errorMsg = "Данное значение должно быть пустым";
				return false;
			}
			return true;
		}
	}
	
	public class I1MaskChecker:com.rennefen.mns.formatchecker.mask.PayerIdentifierChecker
	{
		internal java.util.GregorianCalendar cal1;
		internal java.util.GregorianCalendar cal2;
		internal java.text.SimpleDateFormat sdf;
		internal int length;
		public I1MaskChecker()
		{
			cal1 = new java.util.GregorianCalendar(2000, 1, 1);
			cal2 = null;
			sdf = new java.text.SimpleDateFormat("yyyyMMddHHmmss");
			this.mask = new java.lang.StringBuilder().append("I1(").append(length).append(")").toString();
			maskDescription = "[ИНН]**[КПП][ГГГГММДДЧЧММСС]";
		}
		/// <summary>
		/// A 35-character value is split at index 21: the first 21 characters go to the
		/// payer-identifier base check and the last 14 must be a timestamp in the sdf pattern.
		/// </summary>
		public override bool check(string val)
		{
			if (val.Length != 35)
			{
				errorMsg = "Неверная длина (должна быть 35)";
				return false;
			}
			System.String substring = val.Substring(0, 21);
			if (!base.check(substring))
			{
				return false;
			}
			System.String substring1 = val.Substring(21);
			try
			{
				java.util.Date date = sdf.parse(substring1);
				// Formatting the parsed date and comparing it with the input rejects values that
				// parse only through rollover, for example a day 30 in February that would become
				// a March date.
				if (!System.String.Equals(substring1, sdf.format(date)))
				{
					errorMsg = "Ошибка в части, определяющей момент создания документа";
					return false;
				}
				// cal2 is rebuilt on every call as the current time plus one day, so the upper
				// bound moves with the clock.
				cal2 = new java.util.GregorianCalendar();
				cal2.add(java.util.Calendar.DATE, 1);
				if (cal2.before(date) || cal1.after(date))
				{
					errorMsg = new java.lang.StringBuilder().append("Ошибка в части, определяющей момент создания документа: \'").append(substring1).append("\' выходит за допустимые границы").toString();
					return false;
				}
			}
			catch (System.Exception)
			{
				errorMsg = "Ошибка в части, определяющей момент создания документа";
				return false;
			}
			return true;
		}
	}
	
	public class I2MaskChecker:com.rennefen.mns.formatchecker.mask.PayerIdentifierChecker
	{
		internal java.util.GregorianCalendar cal;
		internal int length;
		public I2MaskChecker(int length)
		{
			cal = null;
			this.length = length;
			this.mask = new java.lang.StringBuilder().append("I2(").append(length).append(")").toString();
			maskDescription = "[ИНН]**[КПП][год][номер]";
		}
		/// <summary>
		/// Layout is 21 identifier characters, a four-digit year at index 21, then a document
		/// number filling the rest up to length.
		/// </summary>
		public override bool check(string val)
		{
			if (val.Length != length)
			{
				errorMsg = new java.lang.StringBuilder().append("Неверная длина (должна быть ").append(length).append(")").toString();
				return false;
			}
			System.String substring = val.Substring(0, 21);
			if (!base.check(substring))
			{
				return false;
			}
			System.String substring1 = val.Substring(21, 4);
			try
			{
				// cal.get(1) reads Calendar.YEAR, so the year must lie between 2000 and the
				// current year inclusive.
				int intValue = java.lang.Integer.parseInt(substring1);
				cal = new java.util.GregorianCalendar();
				if (intValue < 2000 || intValue > cal.get(1))
				{
					errorMsg = new java.lang.StringBuilder().append("Ошибка в части, определяемой годом: год \'").append(substring1).append("\' выходит за допустимые рамки").toString();
					return false;
				}
			}
			catch (System.Exception)
			{
				errorMsg = "Ошибка в части, определяющей год";
				return false;
			}
			System.String substring2 = val.Substring(25);
			try
			{
				// The number is parsed only to check it; if length is exactly 25 the remainder is
				// empty, parseLong throws and the number error is set.
				java.lang.Long.parseLong(substring2);
			}
			catch (System.Exception)
			{
				errorMsg = "Ошибка в номере документа (предположительно, нецифровой символ)";
				return false;
			}
			return true;
		}
	}
	
	public class I3MaskChecker:com.rennefen.mns.formatchecker.mask.INNChecker
	{
		/// <summary>
		/// These small checkers only choose a fixed length for an inherited identifier checker and
		/// set the matching mask code.
		/// </summary>
		public I3MaskChecker():base(10, true)
		{
			this.mask = "I3(10)";
		}
	}
	
	public class I4MaskChecker:com.rennefen.mns.formatchecker.mask.KPPChecker
	{
		public I4MaskChecker()
		{
			this.mask = "I4(9)";
		}
	}
	
	public class I5MaskChecker:com.rennefen.mns.formatchecker.mask.INNChecker
	{
		public I5MaskChecker():base(12, true)
		{
			this.mask = "I5(12)";
		}
	}
	
	public class I6MaskChecker:com.rennefen.mns.formatchecker.mask.OGRNChecker
	{
		public I6MaskChecker():base(13, false)
		{
			this.mask = "I6(13)";
		}
	}
	
	public class I7MaskChecker:com.rennefen.mns.formatchecker.mask.OGRNIPChecker
	{
		public I7MaskChecker()
		{
			this.mask = "I7(15)";
		}
	}
	
	public class TMaskChecker:com.rennefen.mns.formatchecker.mask.AbstractMaskChecker
	{
		internal int maxLen;
		/// <summary>
		/// Empty strings fail here, so a T mask never accepts an empty value; T1MaskChecker
		/// overrides this to allow it.
		/// </summary>
		protected internal virtual bool checkLength(int len)
		{
			if (len == 0)
			{
				errorMsg = "Пустая строка в качестве значения не допускается";
				return false;
			}
			if (len > maxLen)
			{
				errorMsg = new java.lang.StringBuilder().append("Длина строки (").append(len).append(") больше допустимого значения (").append(maxLen).append(")").toString();
				return false;
			}
			return true;
		}
		/// <summary>
		/// Rules are applied in order, and the first match wins. Cyrillic capitals and Ё pass.
		/// Lowercase Latin, CR, LF and anything above code 127 (which covers lowercase Cyrillic)
		/// fail. A space fails only at position 0. Any other ASCII character passes.
		/// </summary>
		protected internal virtual bool isSymbolAllowed(char c, int num)
		{
			int i = c;
			if (1040 <= i && i <= 1071)
			{
				return true;
			}
			if (97 <= i && i <= 122)
			{
				return false;
			}
			if (1025 == i)
			{
				return true;
			}
			if (13 == i || 10 == i || i > 127)
			{
				return false;
			}
			if (num == 0 && 32 == i)
			{
				return false;
			}
			return true;
		}
		public TMaskChecker()
		{
			maxLen = 0;
		}
		public TMaskChecker(int maxLen)
		{
			this.maxLen = 0;
			this.maxLen = maxLen;
			this.mask = new java.lang.StringBuilder().append("T(").append(maxLen).append(")").toString();
			maskDescription = new java.lang.StringBuilder().append("Произвольный текст в верхнем регистре, без пробелов в начале строки, не более ").append(maxLen).append(" символов в длину").toString();
		}
		public override bool check(string val)
		{
			errorMsg = "";
			int length = val.Length;
			if (!checkLength(length))
			{
				return false;
			}
			// Positions in messages are one-based: in "АБ c", 'c' is at index 3 and is reported as
			// position 4.
			for (int i = 0; i < length; i++)
			{
				int charAt = val[i];
				if (!isSymbolAllowed((char) charAt, i))
				{
					errorMsg = new java.lang.StringBuilder().append("Недопустимый символ \'").append((char) charAt).append("\' в позиции ").append(i + 1).toString();
					return false;
				}
			}
			return true;
		}
	}
	
	public class KMaskChecker:com.rennefen.mns.formatchecker.standardmask.TMaskChecker
	{
		/// <summary>
		/// The implicit TMaskChecker() call sets maxLen to 0 first; the assignment here replaces it
		/// with len.
		/// </summary>
		public KMaskChecker(int len)
		{
			maxLen = len;
			this.mask = new java.lang.StringBuilder().append("K(").append(len).append(")").toString();
			maskDescription = new java.lang.StringBuilder().append("Значение из справочника, длиной до ").append(len).append(" символов").toString();
		}
		/// <summary>
		/// Only carriage return and line feed are rejected; every other character passes. Emptiness
		/// and length are still enforced by the inherited checkLength.
		/// </summary>
		protected internal override bool isSymbolAllowed(char c, int num)
		{
			int i = c;
			if (13 == i || 10 == i)
			{
				return false;
			}
			if (i <= 127)
			{
				return true;
			}
			if (1040 <= i && i <= 1071)
			{
				return true;
			}
			if (1072 <= i && i <= 1103)
			{
				return true;
			}
			return true;
		}
	}
	
	public class NSlashNChecker:com.rennefen.mns.formatchecker.mask.AbstractMaskChecker
	{
		protected internal int maxLen1;
		protected internal NMaskChecker mask1;
		protected internal int maxLen2;
		protected internal NMaskChecker mask2;
		public NSlashNChecker(int maxLen1, int maxLen2)
		{
			this.maxLen1 = maxLen1;
			mask1 = new NMaskChecker(maxLen1);
			this.maxLen2 = maxLen2;
			mask2 = new NMaskChecker(maxLen2);
			this.mask = new java.lang.StringBuilder().append("N(").append(maxLen1).append(")/N(").append(maxLen2).append(")").toString();
			maskDescription = new java.lang.StringBuilder().append("Рациональная дробь, макс. длина числителя ").append(maxLen1).append(" символов, знаменателя - ").append(maxLen2).append(", знаменатель не может быть нулем").toString();
		}
		/// <summary>
		/// Splits at the first slash, so "12/3/4" gives numerator "12" and denominator "3/4", and
		/// the denominator is then checked by mask2.
		/// </summary>
		public override bool check(string val)
		{
			int pos = val.IndexOf('/');
			if (pos < 0)
			{
				errorMsg = "Не обнаружена дробная черта";
				return false;
			}
			if (pos == 0)
			{
				errorMsg = "Числитель не должен быть пустым";
				return false;
			}
			if (pos == val.Length - 1)
			{
				errorMsg = "Знаменатель не должен быть пустым";
				return false;
			}
			System.String substring = val.Substring(0, pos);
			System.String substring1 = val.Substring(pos + 1);
			// Only the exact string "0" is caught here; a value like "00" is left to the numeric
			// checker.
			if (System.String.Equals(substring1, "0"))
			{
				errorMsg = "Знаменатель не должен быть равен нулю";
				return false;
			}
			if (!mask1.check(substring))
			{
				errorMsg = new java.lang.StringBuilder().append("Ошибка в числителе: ").append(mask1.getErrorMessage()).toString();
				return false;
			}
			if (!mask2.check(substring1))
			{
				errorMsg = new java.lang.StringBuilder().append("Ошибка в знаменателе: ").append(mask2.getErrorMessage()).toString();
				return false;
			}
			return true;
		}
	}
	
	public class T1MaskChecker:com.rennefen.mns.formatchecker.standardmask.TMaskChecker
	{
		public T1MaskChecker(int maxLen)
		{
			this.maxLen = maxLen;
			this.mask = new java.lang.StringBuilder().append("T1(").append(maxLen).append(")").toString();
			maskDescription = new java.lang.StringBuilder().append("Текст (буквы, цифры, пробел, слэш) в верхнем регистре, начинающийся с буквы или цифры, не более ").append(maxLen).append(" символов в длину").toString();
		}
		/// <summary>
		/// Unlike the base rule, an empty value passes; only an overlong one is rejected.
		/// </summary>
		protected internal override bool checkLength(int len)
		{
			if (len > maxLen)
			{
				errorMsg = new java.lang.StringBuilder().append("Длина строки (").append(len).append(") больше допустимого значения (").append(maxLen).append(")").toString();
				return false;
			}
			return true;
		}
		/// <summary>
		/// Digits, Latin capitals and Cyrillic capitals are allowed anywhere. Space, hyphen, slash
		/// and Ё are allowed only after the first character.
		/// </summary>
		protected internal override bool isSymbolAllowed(char c, int num)
		{
			int i = c;
			if (1040 <= i && i <= 1071)
			{
				return true;
			}
			if (48 <= i && i <= 57)
			{
				return true;
			}
			if (65 <= i && i <= 90)
			{
				return true;
			}
			if (num > 0)
			{
				switch (i)
				{
					
					case 32: 
					case 45: 
					case 47: 
					case 1025: 
						return true;
					
				}
			}
			return false;
		}
		/// <summary>
		/// Through the implicit base constructor maxLen stays 0, so only an empty value passes the
		/// length check.
		/// </summary>
		public T1MaskChecker()
		{
		}
		public override bool check(string val)
		{
			errorMsg = "";
			int length = val.Length;
			if (!checkLength(length))
			{
				return false;
			}
			for (int i = 0; i < length; i++)
			{
				int charAt = val[i];
				if (!isSymbolAllowed((char) charAt, i))
				{
					// A lone hyphen fails at position 0 but is still accepted as a whole value.
					// Any other value with a bad character is rejected with that character's
					// position.
					if (System.String.Equals(val, "-"))
					{
						return true;
					}
					errorMsg = new java.lang.StringBuilder().append("Недопустимый символ \'").append((char) charAt).append("\' в позиции ").append(i + 1).toString();
					return false;
				}
			}
			return true;
		}
	}
	
	public class T2MaskChecker:com.rennefen.mns.formatchecker.standardmask.T1MaskChecker
	{
		public T2MaskChecker(int maxLen)
		{
			this.maxLen = maxLen;
			this.mask = new java.lang.StringBuilder().append("T2(").append(maxLen).append(")").toString();
			maskDescription = new java.lang.StringBuilder().append("Текст (буквы, пробел, дефис) в верхнем регистре, начинающийся с буквы, не более ").append(maxLen).append(" символов в длину").toString();
		}
		/// <summary>
		/// Digits and slash are not allowed here. Ё is allowed at any position, including the
		/// first. Check and length rules come from T1MaskChecker, so empty values and a lone hyphen
		/// are accepted.
		/// </summary>
		protected internal override bool isSymbolAllowed(char c, int num)
		{
			int i = c;
			if (1040 <= i && i <= 1071)
			{
				return true;
			}
			if (65 <= i && i <= 90)
			{
				return true;
			}
			if (num > 0)
			{
				if ((32 == i || 45 == i))
				{
					return true;
				}
			}
			if (1025 == i)
			{
				return true;
			}
			return false;
		}
	}
}
namespace com.rennefen.mns.formatchecker.test
{
	
	public class TestMaskCheckers:System.Object
	{
		public TestMaskCheckers()
		{
		}
		/// <summary>
		/// Loads format descriptions from the XDesc folder under the working directory and passes
		/// the first command-line argument to the test cases, so at least one argument is required.
		/// </summary>
		public static void  main(System.String[] args)
		{
			com.rennefen.mns.formatchecker.MNSFormatCache cache = new com.rennefen.mns.formatchecker.MNSFormatCache("./XDesc");
			com.rennefen.mns.formatchecker.test.MaskCheckerTestCases tCase = new com.rennefen.mns.formatchecker.test.MaskCheckerTestCases(args[0], cache);
			tCase.test();
		}
	}
}
