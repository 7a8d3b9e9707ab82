/*
 * Validates a code whose last digit is a control digit computed from the digits before it with
 * cycling weights. check first handles the empty case according to allowEmpty. It then calls
 * calcSum(val), which runs a weighted sum starting at weight 1; if the result mod 11 is 10, it
 * repeats the sum starting at weight 3. The last character is parsed separately and compared with
 * that result. Any non-digit ends up as a message in errorMsg instead of an exception.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;

namespace com.rennefen.mns.formatchecker.mask
{
	public class OKATOChecker : AbstractMaskChecker
	{
		protected internal bool allowEmpty;

		/// <summary>
		/// Multiplies each digit except the last by a weight that starts at shift and rises by one,
		/// wrapping from 10 back to 1, and returns the sum mod 11. For example, with shift 1 and
		/// value "457", the digits 4 and 5 give 4*1 + 5*2 = 14, which yields 3.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			170,
			98,
			105,
			98,
			137,
			113,
			103,
			100,
			223,
			10,
			229,
			61,
			97,
			255,
			30,
			57,
			233,
			75
		}), Throws(new string[]
		{
			"java.lang.Exception"
		})]
		protected internal virtual int calcSum(string val, int shift)
		{
			int weight = shift;
			int digitCount = java.lang.String.instancehelper_length(val) - 1;
			int sum = 0;
			for (int i = 0; i < digitCount; i++)
			{
				try
				{
					int digit = Integer.parseInt(java.lang.String.instancehelper_substring(val, i, i + 1));
					sum += digit * weight;
					weight++;
					if (weight > 10)
					{
						weight = 1;
					}
				}
				catch (System.Exception ex)
				{
					if (ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.Unused) == null)
					{
						throw;
					}

					// A non-digit is rethrown as a java.lang.Exception that names the character
					// and its 1-based position. check copies that message into errorMsg.
					string message = "Недопустимый символ '" + java.lang.String.instancehelper_charAt(val, i) + "' в позиции " + (i + 1);
					throw new Exception(message);
				}
			}
			return sum % 11;
		}

		/// <summary>
		/// A result of 10 is not a single digit, so the sum is redone with weights starting at 3.
		/// If that also gives 10, the control digit is 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			188,
			105,
			113,
			106
		}), Throws(new string[]
		{
			"java.lang.Exception"
		})]
		protected internal virtual int calcSum(string val)
		{
			int sum = this.calcSum(val, 1);
			if (sum == 10)
			{
				sum = this.calcSum(val, 3);
			}
			if (sum == 10)
			{
				sum = 0;
			}
			return sum;
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			137,
			131,
			232,
			57,
			231,
			72,
			107,
			103
		})]
		public OKATOChecker(bool allowEmpty) : base()
		{
			this.allowEmpty = false;
			this.mask = "ОКАТО";
			this.allowEmpty = allowEmpty;
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			9,
			107,
			107,
			109,
			107,
			130,
			128,
			223,
			10,
			229,
			61,
			97,
			108,
			130,
			128,
			223,
			20,
			229,
			61,
			97,
			107,
			130,
			103,
			107,
			130
		})]
		public override bool check(string val)
		{
			// Clearing errorMsg first stops a message from an earlier failed call from surviving a
			// value that passes.
			this.errorMsg = "";
			bool result;
			if (java.lang.String.instancehelper_length(val) == 0)
			{
				if (this.allowEmpty)
				{
					result = true;
				}
				else
				{
					this.errorMsg = "Значение не должно быть пустым";
					result = false;
				}
			}
			else
			{
				int exact;
				try
				{
					exact = this.calcSum(val);
				}
				catch (System.Exception ex)
				{
					Exception ex2 = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
					if (ex2 == null)
					{
						throw;
					}

					this.errorMsg = Throwable.instancehelper_getMessage(ex2);
					return false;
				}
				int controlDigit;
				try
				{
					// The last character alone is the control digit, which is why calcSum left it
					// out of the sum.
					controlDigit = Integer.parseInt(java.lang.String.instancehelper_substring(val, java.lang.String.instancehelper_length(val) - 1));
				}
				catch (System.Exception ex5)
				{
					if (ByteCodeHelper.MapException<Exception>(ex5, ByteCodeHelper.MapFlags.Unused) == null)
					{
						throw;
					}

					this.errorMsg = "Значение контрольного разряда (последний символ) не является числом";
					return false;
				}
				if (controlDigit != exact)
				{
					this.errorMsg = "Ошибка в контрольном разряде";
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}
	}
}
