/*
 * Checks a four-digit year. The inherited NMaskChecker check, set up with 4, must pass first. The
 * value is then parsed and accepted only if it lies between 1900 and 3000. When the range test or
 * parsing fails, a Russian message is stored in errorMsg.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;

namespace com.rennefen.mns.formatchecker.standardmask
{
	public class D4MaskChecker : NMaskChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			162,
			105,
			107,
			107
		})]
		public D4MaskChecker() : base(4)
		{
			this.mask = "D(4)";
			this.maskDescription = "Год, в формате ГГГГ, в диапазоне от 1900 до 3000";
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			169,
			142,
			103,
			127,
			42,
			191,
			11,
			5,
			97,
			139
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
				try
				{
					int year = Integer.parseInt(val);
					// Both bounds are inclusive, so 1900 and 3000 pass. 1899 and 3001 fail with
					// the range message.
					if (year >= 1900 && year <= 3000)
					{
						result = true;
						return result;
					}
					this.errorMsg = "Год должен находиться в диапазоне 1900..3000";
				}
				catch (System.Exception ex)
				{
					// Only exceptions that map to java.lang.Exception become the "not a number"
					// message, such as the one parseInt throws for "19a0". Any other exception is
					// rethrown.
					if (ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.Unused) == null)
					{
						throw;
					}
					this.errorMsg = "Значение не является числом";
				}
				result = false;
			}
			return result;
		}
	}
}
