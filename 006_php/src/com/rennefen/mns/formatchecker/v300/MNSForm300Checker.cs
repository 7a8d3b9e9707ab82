/*
 * Validates version 3.00 forms, whose reporting period is given as a period type code, a period
 * number and a year rather than as explicit dates. checkFormPeriod parses these header values with
 * defaults and converts them to start and end dates through MNSPeriodHelper. It then validates the
 * correction number against ПризВидДок and calls the overridable checkFormPeriodExt for identifier
 * checks, followed by checkPeriodCodeAndType. The shared date check runs last. Failures in
 * checkFormPeriod are thrown with layered message prefixes, while checkFormPeriodExt here only
 * logs. getPayerInfo packages the form header together with the collected kbkLists and okatoLists.
 */
namespace com.rennefen.mns.formatchecker.v300
{
	using System;

	[global::IKVM.Attributes.Implements(new string[] {"com.rennefen.mns.formatchecker.intf.IMNSFormChecker"})]
	public class MNSForm300Checker : com.rennefen.mns.formatchecker.GenericMNSFormChecker, com.rennefen.mns.formatchecker.intf.IMNSFormChecker
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{159, 185, 107, 127, 7, 191, 18, 127, 13, 139})]
		protected internal virtual void checkFormPeriodExt(string idDoc, string varOtch, int numCorr, int perType, int perNum, int perYear)
		{
			// Characters 22-25 of idDoc must spell the year, e.g. perYear 2021 needs "2021" there.
			// A shorter idDoc makes the substring call throw.
			string text = global::java.lang.String.instancehelper_substring(idDoc, 21, 25);
			if (!global::java.lang.String.instancehelper_equals(text, new global::java.lang.StringBuilder().append(perYear).append("").toString()))
			{
				base.logError(new global::java.lang.StringBuilder().append("Год отчетности ").append(perYear).append(" не совпадает с указанным в ИдДок (символы 22-25) ").append(text).toString());
			}
			// ПризВидДок 1 requires correction number 0, and any other value requires a nonzero
			// one. For example, value 3 with numCorr 2 passes, value 1 with numCorr 2 is logged,
			// and value 2 with numCorr 0 is logged.
			if (numCorr != 0 && global::java.lang.String.instancehelper_equals(varOtch, "1") || (numCorr == 0 && !global::java.lang.String.instancehelper_equals(varOtch, "1")))
			{
				base.logError("Некорректное сочетание ПризВидДок и НомерКорр или аналогичных им реквизитов");
			}
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.Signature("(Lcom/rennefen/mns/formatchecker/intf/IMNSFormatChecker;Lcom/rennefen/mns/formatchecker/util/MNSDocByteArrayReader;Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;)V")]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{159, 173, 105})]
		public MNSForm300Checker(com.rennefen.mns.formatchecker.intf.IMNSFormatChecker checker, com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader reader, com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap fileHeaderInfo) : 
			base(checker, reader, fileHeaderInfo)
		{
		}

		protected internal override bool prizFOtchFound(string firstLine)
		{
			// Always false, so no first line is treated as carrying the ПризФОтч marker.
			return false;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.Throws(new string[] {"java.lang.Exception"})]
		protected internal override void checkFormPeriod(com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema)
		{
			global::java.util.Date date;
			global::java.util.Date date2;
			try
			{
				// The period type comes from ПризПериодОтч, then from the ПризПеридОтч spelling,
				// and defaults to 0 when both are missing.
				string text = (string)this.formHeaderInfo.get("ПризПериодОтч");
				if (text == null)
				{
					text = (string)this.formHeaderInfo.get("ПризПеридОтч");
				}
				if (text == null)
				{
					text = "0";
				}
				int num;
				// A non-numeric value becomes a RuntimeException. The outer catch still wraps it
				// with the general period message, since it catches every java.lang.Exception.
				try
				{
					num = global::java.lang.Integer.parseInt(text);
				}
				catch (global::java.lang.NumberFormatException)
				{
					string message = new global::java.lang.StringBuilder().append("Признак периода отчетности ").append(text).append(" должен быть целым числом!").toString();
					throw new global::java.lang.RuntimeException(message);
				}

				// A missing period number defaults to 1. The year below has no default and must be
				// non-empty.
				string text2 = (string)this.formHeaderInfo.get("НомерПериодОтч");
				if (text2 == null)
				{
					text2 = "1";
				}
				int num2;
				try
				{
					num2 = global::java.lang.Integer.parseInt(text2);
				}
				catch (global::java.lang.NumberFormatException)
				{
					string message = new global::java.lang.StringBuilder().append("Номер периода отчетности ").append(text2).append(" должен быть целым числом!").toString();
					throw new global::java.lang.RuntimeException(message);
				}

				string text3 = (string)this.formHeaderInfo.get("ГодПериодОтч");
				if (text3 == null || global::java.lang.String.instancehelper_length(text3) == 0)
				{
					string message = "Не заполнен реквизит Год Отчетности!";
					throw new global::java.lang.RuntimeException(message);
				}
				int num3;
				try
				{
					num3 = global::java.lang.Integer.parseInt(text3);
				}
				catch (global::java.lang.NumberFormatException)
				{
					string message = new global::java.lang.StringBuilder().append("Год периода отчетности ").append(text3).append(" должен быть целым числом!").toString();
					throw new global::java.lang.RuntimeException(message);
				}

				// These helpers take the period number first and the type second, the reverse of
				// checkFormPeriodExt's parameter order.
				date = com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodStart(num2, num, num3);
				date2 = com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodEnd(num2, num, num3);
				try
				{
					string text4 = (string)this.formHeaderInfo.get("ИдДок");
					string text5 = (string)this.formHeaderInfo.get("НомерКорр");
					string text6 = (string)this.formHeaderInfo.get("ПризВидДок");
					// Only ПризВидДок 3 marks a correction. For other documents a missing or empty
					// НомерКорр counts as 0, while a correction without one fails parsing and
					// reports [null] or [].
					bool isCorrection = global::java.lang.String.instancehelper_equals(text6, "3");
					if (!isCorrection && (text5 == null || global::java.lang.String.instancehelper_equals(text5, "")))
					{
						text5 = "0";
					}
					int num5;
					try
					{
						num5 = global::java.lang.Integer.parseInt(text5);
					}
					catch (global::java.lang.NumberFormatException)
					{
						string message = new global::java.lang.StringBuilder().append("Номер Корректировки [").append(text5).append("] не является числом!").toString();
						throw new global::java.lang.Exception(message);
					}
					// A primary document with a positive number is rejected. A negative number
					// passes this test and reaches checkFormPeriodExt.
					if (!isCorrection && num5 > 0)
					{
						string message = "Номер Корректировки не должен указываться для первичных документов (ПризВидДок<>3)!";
						throw new global::java.lang.Exception(message);
					}
					if (isCorrection)
					{
						// Corrections must be numbered from 1 to 999 inclusive.
						if (num5 < 1 || num5 > 999)
						{
							string message = new global::java.lang.StringBuilder().append("Номер Корректировки [").append(text5).append("] должен находиться в пределах 1..999 для корректирующих документов (ПризВидДок=3)!").toString();
							throw new global::java.lang.Exception(message);
						}
					}
					// Arguments are passed in this order: idDoc, ПризВидДок, correction number,
					// period type, period number, year. Subclasses extend this step with their own
					// identifier checks.
					this.checkFormPeriodExt(text4, text6, num5, num, num2, num3);
				}
				catch (global::java.lang.Exception ex)
				{
					// Errors from this block get the additional-checks prefix and are then wrapped
					// again by the outer catch, so their messages carry two prefixes.
					string message = new global::java.lang.StringBuilder().append("Ошибка дополнительных проверок (ИдДок, ДатаДок и т.д.): ").append(global::java.lang.Throwable.instancehelper_getMessage(ex)).toString();
					throw new global::java.lang.Exception(message);
				}
				// Receives the raw period number and type strings, with the defaults applied
				// above.
				this.checkPeriodCodeAndType(text2, text);
			}
			catch (global::java.lang.Exception ex2)
			{
				string message = new global::java.lang.StringBuilder().append("Общая ошибка определения отчетного периода (проверьте реквизиты ПризПериодОтч, НомерПериодОтч, ГодПериодОтч): ").append(global::java.lang.Throwable.instancehelper_getMessage(ex2)).toString();
				throw new global::java.lang.Exception(message);
			}
			// This check sits outside the try, so a null start or end from the helpers is reported
			// with its own message and no general prefix.
			if (date == null || date2 == null)
			{
				string message = "Не удалось определить отчетный период (проверьте реквизиты ПризПериодОтч, НомерПериодОтч, ГодПериодОтч)";
				throw new global::java.lang.Exception(message);
			}
			// The shared date check runs last, only after the code and identifier checks have
			// passed.
			com.rennefen.mns.formatchecker.GenericMNSFormChecker.checkFormatPeriodCommon(date, date2, schema, this.checker.getSchemaCache());
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTable(new byte[]{77, 108, 114, 114, 114})]
		public override com.rennefen.mns.formatchecker.doc.SimpleMNSPayer getPayerInfo()
		{
			// The payer is built from the form header, which is also added to its header list. The
			// entries gathered in kbkLists and okatoLists are appended to the payer's own lists.
			com.rennefen.mns.formatchecker.doc.SimpleMNSPayer simpleMNSPayer = new com.rennefen.mns.formatchecker.doc.SimpleMNSPayer(this.formHeaderInfo);
			simpleMNSPayer.getFormHeaders().add(this.formHeaderInfo);
			simpleMNSPayer.getKbkLists().addAll(this.kbkLists);
			simpleMNSPayer.getOkatoLists().addAll(this.okatoLists);
			return simpleMNSPayer;
		}
	}
}
