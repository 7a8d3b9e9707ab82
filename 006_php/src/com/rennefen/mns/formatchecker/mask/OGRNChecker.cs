/*
 * Checks the control digit of a registration number after the inherited NumMaskChecker check
 * passes. Every character except the last is read as a BigInteger and divided by 11, or by 13 when
 * the value has 15 or more characters. A remainder above 9 is cut to its last digit and then
 * compared with the final digit. Empty values pass, and the two all-ones strings are rejected
 * outright. Parse failures become an error message rather than an exception. The default
 * constructor fixes length 13, and OGRNIPChecker reuses the check with 15.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;
using java.math;

namespace com.rennefen.mns.formatchecker.mask
{
	public class OGRNChecker : NumMaskChecker
	{
		/// <summary>
		/// The divisors are BigInteger because the prefix of 12 or 14 digits is too large for int
		/// arithmetic.
		/// </summary>
		internal BigInteger eleven;

		internal BigInteger thirteen;

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			167,
			235,
			56,
			112,
			240,
			72,
			107
		})]
		public OGRNChecker() : this(13, false)
		{
		}
		/// <summary>
		/// Length and allowEmpty go to NumMaskChecker. The divisor fields are built here, so
		/// subclasses that call this constructor get them too.
		/// </summary>
		public OGRNChecker(int length, bool allowEmpty) : base(length, allowEmpty)
		{
			this.eleven = new BigInteger("11");
			this.thirteen = new BigInteger("13");
			this.mask = "Корректный ОГРН";
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			1,
			110,
			103,
			104,
			159,
			1,
			107,
			162,
			117,
			116,
			127,
			6,
			104,
			142,
			117,
			114,
			127,
			14,
			97,
			107
		})]
		public override bool check(string val)
		{
			bool result;
			if (!base.check(val))
			{
				result = false;
			}
			else
			{
				int length = java.lang.String.instancehelper_length(val);
				// An empty value that survived the base check is accepted without any
				// control-digit arithmetic.
				if (length == 0)
				{
					result = true;
				}
				else if (java.lang.String.instancehelper_equals(val, "1111111111111") || java.lang.String.instancehelper_equals(val, "111111111111111"))
				{
					this.errorMsg = "Не должен состоять только из нулей или единиц";
					result = false;
				}
				else
				{
					try
					{
						BigInteger number = new BigInteger(java.lang.String.instancehelper_substring(val, 0, length - 1));
						Integer controlDigit = new Integer(java.lang.String.instancehelper_substring(val, length - 1));
						// For 13 characters, the first 12 digits are taken mod 11, and a remainder
						// of 10 becomes 0 below, so the last digit must then be 0. For 15
						// characters, mod 13 remainders 10, 11 and 12 become 0, 1 and 2.
						int remainder = number.remainder((length >= 15) ? this.thirteen : this.eleven).intValue();
						if (remainder > 9)
						{
							remainder %= 10;
						}

						bool matches = remainder == controlDigit.intValue();
						if (!matches)
						{
							this.errorMsg = "Ошибка в контрольном разряде";
						}

						result = matches;
					}
					catch (System.Exception ex)
					{
						// A non-digit character makes the BigInteger or Integer parse fail, which
						// is reported as a calculation error. Exceptions that do not map to
						// java.lang.Exception propagate.
						if (ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.Unused) == null)
						{
							throw;
						}

						this.errorMsg = "Ошибка вычисления контрольного разряда";
						result = false;
					}
				}
			}
			return result;
		}
	}
}
