/*
 * Reuses NumMaskChecker's checking unchanged, passing fixed constructor arguments and replacing
 * only the mask text reported to callers.
 */
using java.lang;
using IKVM.Attributes;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.formatchecker.mask
{
	public class KBKChecker : NumMaskChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 162, 108, 107
		})]
		public KBKChecker() : base(20, 7, false)
		{
			this.mask = "Корректный КБК";
		}
	}
}
