/*
 * Accepts text written in Latin or Cyrillic letters but not a mix, optionally digits, and a
 * configurable set of other symbols. check upper-cases the value and scans it left to right,
 * remembering which alphabet appeared first. It fails at the first letter of the other alphabet,
 * at a digit when numbersAllowed is false, or at any other character missing from allowedSymbols,
 * reporting its 1-based position. The setters change these rules for later calls.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;

namespace com.rennefen.mns.formatchecker.mask
{
	public class RusXorLatChecker : AbstractMaskChecker
	{
		protected internal bool numbersAllowed;

		protected internal string allowedSymbols;

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			137,
			131,
			104,
			103,
			103,
			107
		})]
		public RusXorLatChecker(bool numbersAllowed, string allowedSymbols) : base()
		{
			this.numbersAllowed = numbersAllowed;
			this.allowedSymbols = allowedSymbols;
			this.mask = "Русский ИЛИ латинский текст";
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			177,
			107,
			98,
			98,
			103,
			104,
			105,
			105,
			114,
			102,
			127,
			20,
			130,
			103,
			127,
			5,
			102,
			127,
			20,
			130,
			103,
			114,
			107,
			127,
			20,
			130,
			115,
			127,
			20,
			226,
			43,
			233,
			88
		})]
		public override bool check(string val)
		{
			this.errorMsg = "";
			bool hasLatin = false;
			bool hasCyrillic = false;
			int length = java.lang.String.instancehelper_length(val);
			val = java.lang.String.instancehelper_toUpperCase(val);
			for (int i = 0; i < length; i++)
			{
				int ch = java.lang.String.instancehelper_charAt(val, i);
				// 65..90 is 'A'..'Z'. Once either alphabet has been seen, the other is refused, so
				// "AБ" fails at position 2.
				if (ch >= 65 && ch <= 90)
				{
					if (hasCyrillic)
					{
						this.errorMsg = "Недопустимый символ '" + (char)ch + "' в позиции " + (i + 1);
						return false;
					}
					hasLatin = true;
				}
				else if ((ch >= 1040 && ch <= 1071) || ch == 1025)
				{
					if (hasLatin)
					{
						this.errorMsg = "Недопустимый символ '" + (char)ch + "' в позиции " + (i + 1);
						return false;
					}
					hasCyrillic = true;
				}
				else if (ch >= 48 && ch <= 57)
				{
					if (!this.numbersAllowed)
					{
						this.errorMsg = "Недопустимый символ '" + (char)ch + "' в позиции " + (i + 1);
						return false;
					}
				}
				else if (java.lang.String.instancehelper_indexOf(this.allowedSymbols, ch) < 0)
				{
					this.errorMsg = "Недопустимый символ '" + (char)ch + "' в позиции " + (i + 1);
					return false;
				}
			}
			return true;
		}

		public virtual bool isNumbersAllowed()
		{
			return this.numbersAllowed;
		}

		public virtual void setNumbersAllowed(bool numbersAllowed)
		{
			this.numbersAllowed = numbersAllowed;
		}

		public virtual string getAllowedSymbols()
		{
			return this.allowedSymbols;
		}

		public virtual void setAllowedSymbols(string allowedSymbols)
		{
			this.allowedSymbols = allowedSymbols;
		}
	}
}
