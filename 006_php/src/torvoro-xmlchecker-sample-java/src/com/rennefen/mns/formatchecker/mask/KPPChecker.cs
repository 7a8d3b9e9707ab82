/*
 * Checks a nine-character value against an anchored regular expression compiled once in the static
 * constructor and shared by all instances, then rejects the all-one string with its own message.
 */
using IKVM.Attributes;
using java.util.regex;
using java.lang;
using System.Runtime.CompilerServices;

namespace com.rennefen.mns.formatchecker.mask
{
	public class KPPChecker : NumMaskChecker
	{
		public const string KPP_CHECK_MASK = "([0-9]{1}[1-9]{1}|[1-9]{1}[0-9]{1})([0-9]{2})([0-9A-F]{2})([0-9]{3})";

		[Modifiers(Modifiers.Public | Modifiers.Static | Modifiers.Final)]
		public static Pattern kppChecker;

		[LineNumberTable(new byte[]
		{
			159, 169, 107, 107
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public KPPChecker() : base(9, false)
		{
			this.mask = "Корректный КПП";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 191, 126, 159, 8, 127, 1, 107,
			130
		})]
		public override bool check(string val)
		{
			// An empty or null value passes only when the inherited allowEmpty flag is set.
			if (this.allowEmpty && (val == null || String.instancehelper_isEmpty(val)))
			{
				return true;
			}
			Pattern pattern = KPPChecker.kppChecker;
			CharSequence value = CharSequence.Cast(val);
			if (!pattern.matcher(value).matches())
			{
				return false;
			}
			if (String.instancehelper_equals(val, "000000000") || String.instancehelper_equals(val, "111111111"))
			{
				this.errorMsg = "Не должен состоять из одних нулей или единиц";
				return false;
			}
			return true;
		}

		[LineNumberTable(20)]
		static KPPChecker()
		{
			// The pattern needs two leading digits that are not both zero, then two digits, then
			// two characters from 0-9 or uppercase A-F, then three digits.
			KPPChecker.kppChecker = Pattern.compile("^([0-9]{1}[1-9]{1}|[1-9]{1}[0-9]{1})([0-9]{2})([0-9A-F]{2})([0-9]{3})$");
		}
	}
}
