/*
 * Reuses OGRNChecker's control-digit check for 15-character values, whose prefix is divided by 13,
 * and changes only the mask label.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using java.lang;
using java.math;
using java.util;

namespace com.rennefen.mns.formatchecker.mask
{
	public class OGRNIPChecker : OGRNChecker
	{
		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			162,
			107,
			107
		})]
		public OGRNIPChecker() : base(15, false)
		{
			this.mask = "Корректный ОГРНИП";
		}
	}
}
