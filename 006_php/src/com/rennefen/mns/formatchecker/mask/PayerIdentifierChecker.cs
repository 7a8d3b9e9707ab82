/*
 * Validates a 21-character identifier that embeds a tax number and, in one layout, a second code.
 * If the 11th character is not '*', the value must end with nine '*' and its first 12 characters
 * go to the INN checker. Otherwise characters 11 and 12 must be "**"; the first 10 characters go
 * to the INN checker and the last 9 to the KPP checker. A non-null result from either checkValue
 * is treated as error text, prefixed and stored in errorMsg.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using java.lang;

namespace com.rennefen.mns.formatchecker.mask
{
	public class PayerIdentifierChecker : AbstractMaskChecker
	{
		protected internal INNChecker innChecker;

		protected internal KPPChecker kppChecker;

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			163,
			232,
			61,
			109,
			171,
			107,
			107
		})]
		public PayerIdentifierChecker()
		{
			// One INNChecker instance serves both the 10- and 12-character prefixes checked below.
			this.innChecker = new INNChecker(0, true);
			this.kppChecker = new KPPChecker();
			this.mask = "ИНН**КПП";
			this.maskDescription = "Идентификатор отправителя/налогоплательщика";
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			169,
			107,
			109,
			107,
			130,
			111,
			112,
			107,
			130,
			106,
			109,
			102,
			127,
			1,
			130,
			101,
			121,
			107,
			130,
			106,
			109,
			102,
			127,
			1,
			130,
			105,
			109,
			102,
			127,
			1,
			162
		})]
		public override bool check(string val)
		{
			this.errorMsg = "";
			bool result;
			// Both layouts add up to 21 characters: 12 + 9 asterisks, or 10 + "**" + 9.
			if (java.lang.String.instancehelper_length(val) != 21)
			{
				this.errorMsg = "Неверная длина идентификатора";
				result = false;
			}
			else
			{
				string value;
				string str;
				// Index 10 is the 11th character. The 12-character prefix covers it, while the
				// 10-character layout must have '*' there.
				if (java.lang.String.instancehelper_charAt(val, 10) != '*')
				{
					if (!java.lang.String.instancehelper_endsWith(val, "*********"))
					{
						this.errorMsg = "Для ФЛ префикс должен выглядеть как ИНН*********";
						result = false;
						return result;
					}
					value = java.lang.String.instancehelper_substring(val, 0, 12);
					str = this.innChecker.checkValue(value);
					if (str != null)
					{
						this.errorMsg = "Ошибка в префиксе, часть, определяемая ИНН: " + str;
						result = false;
						return result;
					}
				}
				else
				{
					if (!java.lang.String.instancehelper_equals(java.lang.String.instancehelper_substring(val, 10, 12), "**"))
					{
						this.errorMsg = "Для ЮЛ префикс должен выглядеть как ИНН**КПП";
						result = false;
						return result;
					}
					value = java.lang.String.instancehelper_substring(val, 0, 10);
					str = this.innChecker.checkValue(value);
					if (str != null)
					{
						this.errorMsg = "Ошибка в префиксе, часть, определяемая ИНН: " + str;
						result = false;
						return result;
					}
					// Because the length is fixed at 21, the substring from index 12 is exactly
					// the last 9 characters.
					string value2 = java.lang.String.instancehelper_substring(val, 12);
					str = this.kppChecker.checkValue(value2);
					if (str != null)
					{
						this.errorMsg = "Ошибка в префиксе, часть, определяемая КПП: " + str;
						result = false;
						return result;
					}
				}
				result = true;
			}
			return result;
		}
	}
}
