/*
 * Rejects values repeated across calls on one instance by remembering each accepted value in a
 * HashSet. When caseSensitive is false, values are lower-cased before lookup and storage, so "Abc"
 * and "ABC" count as the same value.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;
using java.util;

namespace com.rennefen.mns.formatchecker.mask
{
	public class UniqueReqValueChecker : AbstractMaskChecker
	{
		protected internal HashSet occurences;

		protected internal bool caseSensitive;

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			137,
			99,
			232,
			61,
			199,
			107,
			103
		})]
		public UniqueReqValueChecker(bool caseSensitive) : base()
		{
			this.occurences = null;
			this.occurences = new HashSet();
			this.caseSensitive = caseSensitive;
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			169,
			98,
			114,
			113,
			107,
			130,
			109
		})]
		public override bool check(string val)
		{
			string text = val;
			if (!this.caseSensitive)
			{
				text = java.lang.String.instancehelper_toLowerCase(val);
			}
			bool result;
			if (this.occurences.contains(text))
			{
				this.errorMsg = "Значения реквизита не могут повторяться.";
				result = false;
			}
			else
			{
				// Only first occurrences are stored, and the set keeps growing for the life of the
				// instance. A rejected duplicate leaves it unchanged.
				this.occurences.add(text);
				result = true;
			}
			return result;
		}
	}
}
