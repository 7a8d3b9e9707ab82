/*
 * Specializes the version 3.00 checker for a form whose kind and version are read from the file
 * header and whose document identifier encodes period details. After the base checks of the year
 * and the correction kind, fixed characters of ИдДок are compared with the period type, the period
 * number and the correction number, and a licence flag is checked. Mismatches are logged through
 * logError rather than thrown, so several can be reported in one pass. A too-short identifier or
 * non-numeric correction digits still raise an exception, which the base checkFormPeriod wraps.
 */
namespace com.rennefen.mns.formatchecker.v300
{
	using System;

	public class Alcohol301FormChecker : com.rennefen.mns.formatchecker.v300.MNSForm300Checker
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.Signature("(Lcom/rennefen/mns/formatchecker/intf/IMNSFormatChecker;Lcom/rennefen/mns/formatchecker/util/MNSDocByteArrayReader;Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;)V")]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{159, 171, 105})]
		public Alcohol301FormChecker(com.rennefen.mns.formatchecker.intf.IMNSFormatChecker checker, com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader reader, com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap fileHeaderInfo) : 
			base(checker, reader, fileHeaderInfo)
		{
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{159, 176, 123, 123})]
		protected internal override void readKndAndVersion()
		{
			// Kind and version are taken from the ТипИнф and ВерсФорм keys of the file header.
			this.knd = (string)this.fileHeaderInfo.get("ТипИнф");
			this.version = (string)this.fileHeaderInfo.get("ВерсФорм");
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{159, 184, 111, 107, 107, 139, 107, 104, 127, 17, 159, 18, 106, 159, 17, 127, 1, 159, 1, 112, 125, 127, 11, 109, 159, 18, 117, 159, 65, 191, 18})]
		protected internal override void checkFormPeriodExt(string idDoc, string varOtch, int numCorr, int perType, int perNum, int perYear)
		{
			// The base checks run first: the year in characters 22-25 and the ПризВидДок/НомерКорр
			// pairing.
			base.checkFormPeriodExt(idDoc, varOtch, numCorr, perType, perNum, perYear);
			// Zero-based substrings map to one-based characters as follows: 26 holds the period
			// kind, 27-28 the period number, 29 the licence flag and 32-33 the correction counter.
			// idDoc therefore needs at least 33 characters.
			string text = global::java.lang.String.instancehelper_substring(idDoc, 25, 26);
			string text2 = global::java.lang.String.instancehelper_substring(idDoc, 26, 28);
			string text3 = global::java.lang.String.instancehelper_substring(idDoc, 28, 29);
			string text4 = global::java.lang.String.instancehelper_substring(idDoc, 31, 33);
			int num = global::java.lang.Integer.parseInt(text4);
			// Kind 1 must pair with period type 1, and kind 2 with type 3. Any other kind is
			// logged here and then skips both period-number branches below.
			if (!global::java.lang.String.instancehelper_equals(text, "1") || perType != 1)
			{
				if (!global::java.lang.String.instancehelper_equals(text, "2") || perType != 3)
				{
					base.logError(new global::java.lang.StringBuilder().append("Некорректное сочетание ПризПериодОтч ").append(perType).append(" и фрагмента (символ 26) ИдДок ").append(text).toString());
				}
			}
			// The counter is one above the correction number, so numCorr 0 expects 01 and numCorr
			// 2 expects 03.
			if (num != numCorr + 1)
			{
				base.logError(new global::java.lang.StringBuilder().append("Некорректное сочетание НомерКорр ").append(numCorr).append(" и фрагмента (символы 32-33) ИдДок ").append(text4).toString());
			}
			if (!global::java.lang.String.instancehelper_equals(text3, "1") && !global::java.lang.String.instancehelper_equals(text3, "2"))
			{
				base.logError(new global::java.lang.StringBuilder().append("Некорректное значение ИдДок, символ 29 должен быть 1 или 2 (при наличии/отсутствии лицензии), найден ").append(text3).toString());
			}
			if (global::java.lang.String.instancehelper_equals(text, "1"))
			{
				// For kind 1 the period number is left-padded to two digits, so perNum 5 must
				// appear as 05 and perNum 11 as 11.
				string text7 = new global::java.lang.StringBuilder().append("").append(perNum).toString();
				if (global::java.lang.String.instancehelper_length(text7) < 2)
				{
					text7 = new global::java.lang.StringBuilder().append("0").append(text7).toString();
				}
				if (!global::java.lang.String.instancehelper_equals(text2, text7))
				{
					base.logError(new global::java.lang.StringBuilder().append("Некорректное сочетание НомерПериодОтч ").append(perNum).append(" и фрагмента (символы 27-28) ИдДок ").append(text2).toString());
				}
				return;
			}
			if (global::java.lang.String.instancehelper_equals(text, "2"))
			{
				// For kind 2, quarters 1 to 4 must appear as 03, 06, 09 and 00 respectively. Any
				// other pairing is logged.
				if (perNum != 1 || !global::java.lang.String.instancehelper_equals(text2, "03"))
				{
					if (perNum != 2 || !global::java.lang.String.instancehelper_equals(text2, "06"))
					{
						if (perNum != 3 || !global::java.lang.String.instancehelper_equals(text2, "09"))
						{
							if (perNum != 4 || !global::java.lang.String.instancehelper_equals(text2, "00"))
							{
								base.logError(new global::java.lang.StringBuilder().append("Некорректное сочетание НомерПериодОтч ").append(perNum).append(" и фрагмента (символы 27-28) ИдДок ").append(text2).toString());
							}
						}
					}
				}
			}
		}
	}
}
