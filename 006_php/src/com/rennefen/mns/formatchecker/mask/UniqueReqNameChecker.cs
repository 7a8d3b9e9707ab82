/*
 * Lets check succeed once per instance. The first call sets occured and passes whatever the value,
 * and every later call fails with a message that the attribute may be used only once.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;

namespace com.rennefen.mns.formatchecker.mask
{
	public class UniqueReqNameChecker : AbstractMaskChecker
	{
		internal bool occured;

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			159,
			8,
			167
		})]
		public UniqueReqNameChecker()
		{
			this.occured = false;
		}

		public override bool check(string val)
		{
			bool result;
			if (this.occured)
			{
				this.errorMsg = "Данный реквизит может быть использован только один раз.";
				result = false;
			}
			else
			{
				this.occured = true;
				result = true;
			}
			return result;
		}
	}
}
