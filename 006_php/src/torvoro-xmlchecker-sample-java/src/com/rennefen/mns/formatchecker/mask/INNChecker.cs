/*
 * Validates a digit string in three steps: an optional length rule, rejection of a few all-zero
 * and all-one strings, and check-digit verification for 10- and 12-character values. The
 * constructor takes the expected length (10, 12, or 0 for either) and picks the mask label from
 * it. check applies the steps in that order and reports success exactly when no error message was
 * set.
 */
using java.lang;
using IKVM.Attributes;
using IKVM.Runtime;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.formatchecker.mask
{
	public class INNChecker : AbstractMaskChecker
	{
		private int length;

		private bool checkLength;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 136, 67, 232, 55, 231, 74, 103,
			103, 120, 120, 118, 127, 1
		})]
		public INNChecker(int length, bool checkLength)
		{
			this.length = 0;
			this.length = length;
			this.checkLength = checkLength;
			if (length == 10)
			{
				this.mask = "Корректный ИННЮЛ";
				return;
			}
			if (length == 12)
			{
				this.mask = "Корректный ИННФЛ";
				return;
			}
			if (length == 0)
			{
				this.mask = "Корректный ИННЮЛ или ИННФЛ";
				return;
			}
			this.mask = new StringBuilder().append("ИНН длиной ").append(length).toString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 182, 107, 103, 107, 191, 38, 107,
			130, 124, 114, 127, 17, 107, 162, 127,
			15, 127, 20, 223, 25, 109, 99, 108,
			125, 12, 200, 112, 112, 123, 105, 139,
			114, 99, 108, 125, 12, 200, 112, 112,
			99, 108, 125, 12, 200, 112, 112, 123,
			123, 114, 255, 11, 69, 5, 97, 171
		})]
		public override bool check(string val)
		{
			this.errorMsg = "";
			int valLength = String.instancehelper_length(val);
			if (this.checkLength)
			{
				// Length 10 needs 10 characters, 12 needs 12, and 0 accepts either; any other
				// configured length passes this step.
				if ((valLength != 10 && this.length == 10) || (valLength != 12 && this.length == 12) || (valLength != 10 && valLength != 12 && this.length == 0))
				{
					this.errorMsg = "Неверная длина реквизита";
					return false;
				}
			}
			else if (this.length != 10 && this.length != 12)
			{
				// Without the length rule, a configured length other than 10 or 12 accepts every
				// value with no further checks.
				return true;
			}
			// Twelve zeros that reach this point pass outright, while ten zeros and ten or twelve
			// ones are rejected before the checksum.
			if (String.instancehelper_equals(val, "000000000000"))
			{
				return true;
			}
			if (String.instancehelper_equals(val, "0000000000") || String.instancehelper_equals(val, "1111111111") || String.instancehelper_equals(val, "111111111111"))
			{
				this.errorMsg = "Не должен состоять только из нулей или единиц";
				return false;
			}
			byte[] weights10 = new byte[]
			{
				2,
				4,
				10,
				3,
				5,
				9,
				4,
				6,
				8
			};
			byte[] weights12First = new byte[]
			{
				7,
				2,
				4,
				10,
				3,
				5,
				9,
				4,
				6,
				8
			};
			byte[] weights12Second = new byte[]
			{
				3,
				7,
				2,
				4,
				10,
				3,
				5,
				9,
				4,
				6,
				8
			};
			try
			{
				// The checksum follows the value's actual length rather than the configured one,
				// and values of any other length skip it and pass.
				if (String.instancehelper_length(val) == 10)
				{
					int sum = 0;
					for (int i = 0; i < 9; i++)
					{
						int digit = new Integer(String.instancehelper_substring(val, i, i + 1)).intValue();
						sum += digit * (int)weights10[i];
					}
					// Each weighted digit sum is reduced mod 11 and then mod 10, so a remainder of
					// 10 requires a control digit of 0: a sum of 120 gives 120 mod 11 = 10, then
					// 0.
					sum = sum % 11;
					sum = sum % 10;
					int controlDigit = new Integer(String.instancehelper_substring(val, 9, 10)).intValue();
					if (controlDigit != sum)
					{
						this.errorMsg = "Ошибка в контрольном разряде";
					}
				}
				else if (String.instancehelper_length(val) == 12)
				{
					int firstSum = 0;
					for (int i = 0; i < 10; i++)
					{
						int digit = new Integer(String.instancehelper_substring(val, i, i + 1)).intValue();
						firstSum += digit * (int)weights12First[i];
					}
					firstSum = firstSum % 11;
					firstSum = firstSum % 10;
					int secondSum = 0;
					// The second control digit is computed over the first eleven characters, so it
					// also covers the first control digit.
					for (int i = 0; i < 11; i++)
					{
						int digit = new Integer(String.instancehelper_substring(val, i, i + 1)).intValue();
						secondSum += digit * (int)weights12Second[i];
					}
					secondSum = secondSum % 11;
					secondSum = secondSum % 10;
					int firstControlDigit = new Integer(String.instancehelper_substring(val, 10, 11)).intValue();
					int secondControlDigit = new Integer(String.instancehelper_substring(val, 11, 12)).intValue();
					if (firstControlDigit != firstSum || secondControlDigit != secondSum)
					{
						this.errorMsg = "Ошибка в контрольном разряде";
					}
				}
			}
			catch (System.Exception ex)
			{
				// A non-digit character makes the Integer constructor throw NumberFormatException,
				// which ends up here as a checksum error; exceptions not mapping to
				// java.lang.Exception are rethrown.
				if (ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.Unused) == null)
				{
					throw;
				}
				this.errorMsg = "Ошибка в ИНН, невозможно вычислить контрольный разряд";
			}
			return String.instancehelper_length(this.errorMsg) == 0;
		}
	}
}
