/*
 * Mask for a value made only of the digits 0 to 9 with one of two allowed lengths. Empty or null
 * passes only when allowEmpty is set, and each failure leaves a specific message in errorMsg.
 */
namespace com.rennefen.mns.formatchecker.mask
{
	/// <summary>
	/// Число из одних цифр заданной длины (или одной из двух длин, например КБК: 20 или 7 знаков).
	/// </summary>
	public class NumMaskChecker : AbstractMaskChecker
	{
		protected internal int length;
		protected internal int altLength;
		protected internal bool allowEmpty;

		/// <summary>
		/// A single length is stored as both lengths, so only that length passes.
		/// </summary>
		public NumMaskChecker(int length, bool allowEmpty) : this(length, length, allowEmpty)
		{
		}

		public NumMaskChecker(int length, int altLength, bool allowEmpty)
		{
			this.length = length;
			this.altLength = altLength;
			this.allowEmpty = allowEmpty;
			// With lengths 20 and 7 the mask is N20|N7; equal lengths give just N20.
			mask = "N" + length + (altLength != length ? "|N" + altLength : "");
			maskDescription = "Число из " + length + (altLength != length ? " или " + altLength : "") + " цифр";
			errorMsg = "Значение не соответствует маске"; // для наследников со своей проверкой (КПП)
		}

		public override bool check(string val)
		{
			errorMsg = "";
			if (val == null || val.Length == 0)
			{
				if (!allowEmpty)
					errorMsg = "Значение не должно быть пустым";
				return allowEmpty;
			}
			// For example, 12345 against lengths 20 and 7 gives "Длина значения 5 вместо 20 или
			// 7".
			if (val.Length != length && val.Length != altLength)
			{
				errorMsg = "Длина значения " + val.Length + " вместо " + length + (altLength != length ? " или " + altLength : "");
				return false;
			}
			for (int i = 0; i < val.Length; i++)
			{
				if (val[i] < '0' || val[i] > '9')
				{
					// The position is counted from 1, so A in 12A4 is reported at position 3.
					errorMsg = "Недопустимый символ '" + val[i] + "' в позиции " + (i + 1);
					return false;
				}
			}
			return true;
		}
	}
}
