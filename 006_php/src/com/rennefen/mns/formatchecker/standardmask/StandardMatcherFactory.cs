/*
 * Turns a mask string into the matching checker object by testing prefixes and exact strings in a
 * fixed order. "N(" masks are split further into plain, slash and dotted forms. "T(", "T1(",
 * "T2(", "K(" and "I2(" take the number read from the parentheses by getNumericArgument. A fixed
 * list of exact masks, such as "D(4)", maps to checkers with no arguments. Any other mask, or one
 * with a missing parenthesis, raises a java.lang.Exception, and a non-numeric argument fails in
 * Integer.parseInt.
 */
using System.Runtime.CompilerServices;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.mask;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;

namespace com.rennefen.mns.formatchecker.standardmask
{
	public class StandardMatcherFactory : Object
	{
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			176,
			96,
			112,
			105,
			103,
			145,
			145,
			108,
			105,
			106,
			114,
			101,
			106,
			106,
			127,
			1,
			109,
			105,
			109,
			105,
			107,
			131,
			117,
			113,
			112,
			113,
			112,
			113,
			112,
			107,
			112,
			107,
			112,
			107,
			112,
			113,
			112,
			107,
			112,
			113,
			112,
			107,
			112,
			107,
			112,
			107,
			112,
			107,
			112,
			139,
			159,
			16
		}), Throws(new string[]
		{
			"java.lang.Exception"
		})]
		public static IMaskChecker getChecker(string mask)
		{
			AbstractMaskChecker result;
			if (java.lang.String.instancehelper_startsWith(mask, "N("))
			{
				// 46 is '.', which separates the integer digit count from the fractional one.
				int dotPos = java.lang.String.instancehelper_indexOf(mask, 46);
				// With neither '.' nor '/', there is a single count, so "N(5)" gives
				// NMaskChecker(5).
				if (dotPos < 0 && java.lang.String.instancehelper_indexOf(mask, "/") < 0)
				{
					result = new NMaskChecker(StandardMatcherFactory.getNumericArgument(mask));
				}
				else if (java.lang.String.instancehelper_indexOf(mask, "/") >= 0)
				{
					// The slash branch wins even if a '.' is present. Each side needs its own
					// parentheses: "N(5)/(2)" splits into "N(5)" and "(2)", giving
					// NSlashNChecker(5, 2).
					dotPos = java.lang.String.instancehelper_indexOf(mask, "/");
					string msk_N = java.lang.String.instancehelper_substring(mask, 0, dotPos);
					string msk_Div = java.lang.String.instancehelper_substring(mask, dotPos + 1);
					result = new NSlashNChecker(StandardMatcherFactory.getNumericArgument(msk_N), StandardMatcherFactory.getNumericArgument(msk_Div));
				}
				else
				{
					// 40 and 41 are '(' and ')'. For example, "N(10.2)" reads "10" between '(' and
					// '.' and "2" between '.' and ')', giving NMaskChecker(10, 2).
					int openPos = java.lang.String.instancehelper_indexOf(mask, 40);
					int closePos = java.lang.String.instancehelper_indexOf(mask, 41);
					if (openPos < 0 || closePos < 0)
					{
						string message = "Ошибка парсинга длины маски";
						throw new Exception(message);
					}
					string s = java.lang.String.instancehelper_substring(mask, openPos + 1, dotPos);
					int exact = Integer.parseInt(s);
					string s2 = java.lang.String.instancehelper_substring(mask, dotPos + 1, closePos);
					int frac = Integer.parseInt(s2);
					return new NMaskChecker(exact, frac);
				}
			}
			else if (java.lang.String.instancehelper_startsWith(mask, "T("))
			{
				result = new TMaskChecker(StandardMatcherFactory.getNumericArgument(mask));
			}
			else if (java.lang.String.instancehelper_startsWith(mask, "T1("))
			{
				result = new T1MaskChecker(StandardMatcherFactory.getNumericArgument(mask));
			}
			else if (java.lang.String.instancehelper_startsWith(mask, "T2("))
			{
				result = new T2MaskChecker(StandardMatcherFactory.getNumericArgument(mask));
			}
			else if (java.lang.String.instancehelper_equals(mask, "E(0)"))
			{
				result = new EMaskChecker();
			}
			else if (java.lang.String.instancehelper_equals(mask, "D(10)"))
			{
				result = new DMaskChecker();
			}
			else if (java.lang.String.instancehelper_equals(mask, "D(4)"))
			{
				result = new D4MaskChecker();
			}
			else if (java.lang.String.instancehelper_startsWith(mask, "K("))
			{
				result = new KMaskChecker(StandardMatcherFactory.getNumericArgument(mask));
			}
			else if (java.lang.String.instancehelper_equals(mask, "I1(35)"))
			{
				result = new I1MaskChecker();
			}
			else if (java.lang.String.instancehelper_startsWith(mask, "I2("))
			{
				result = new I2MaskChecker(StandardMatcherFactory.getNumericArgument(mask));
			}
			else if (java.lang.String.instancehelper_equals(mask, "I3(10)"))
			{
				result = new I3MaskChecker();
			}
			else if (java.lang.String.instancehelper_equals(mask, "I4(9)"))
			{
				result = new I4MaskChecker();
			}
			else if (java.lang.String.instancehelper_equals(mask, "I5(12)"))
			{
				result = new I5MaskChecker();
			}
			else if (java.lang.String.instancehelper_equals(mask, "I6(13)"))
			{
				result = new I6MaskChecker();
			}
			else
			{
				// Anything not matched above must be exactly "I7(15)"; otherwise the mask is
				// reported as unknown.
				if (!java.lang.String.instancehelper_equals(mask, "I7(15)"))
				{
					string message2 = "Неизвестный тип маски '" + mask + "'";
					throw new Exception(message2);
				}
				result = new I7MaskChecker();
			}
			return result;
		}

		/// <summary>
		/// Reads the integer between the first '(' and the first ')', so "T(255)" gives 255. It
		/// throws if either parenthesis is missing, and parseInt throws on non-digits or on an
		/// empty "()".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining), Throws(new string[]
		{
			"java.lang.Exception"
		}), LineNumberTable(new byte[]
		{
			159,
			167,
			105,
			105,
			126,
			107,
			103
		})]
		protected internal static int getNumericArgument(string mask)
		{
			int openPos = java.lang.String.instancehelper_indexOf(mask, 40);
			int closePos = java.lang.String.instancehelper_indexOf(mask, 41);
			if (openPos < 0 || closePos < 0)
			{
				string message = "Ошибка парсинга длины маски";
				throw new Exception(message);
			}
			string s = java.lang.String.instancehelper_substring(mask, openPos + 1, closePos);
			int result = Integer.parseInt(s);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			163,
			102
		})]
		public StandardMatcherFactory()
		{
		}
	}
}
