/*
 * Checks that a string is a date in a given SimpleDateFormat pattern and, optionally, that it lies
 * within inclusive start and end dates. The three constructors differ only in which of the bounds
 * and the allow-empty flag they set. Each builds a non-lenient formatter from the mask, and check
 * uses that formatter both to parse the value and to format the bounds in error messages.
 */
using System.Runtime.CompilerServices;

using IKVM.Attributes;
using IKVM.Runtime;

using java.lang;
using java.text;
using java.util;

namespace com.rennefen.mns.formatchecker.mask
{
	public class DateMaskChecker : AbstractMaskChecker
	{
		protected internal Date startDate;

		protected internal Date endDate;

		protected internal bool allowEmpty;

		protected internal SimpleDateFormat sdf;

		[LineNumberTable(new byte[]
		{
			159, 166, 232, 56, 103, 103, 231, 71,
			103, 108
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DateMaskChecker(string mask)
		{
			this.startDate = null;
			this.endDate = null;
			this.allowEmpty = false;
			this.mask = mask;
			this.sdf = new SimpleDateFormat(mask);
			// Non-lenient parsing rejects out-of-range fields such as a 31st of February instead
			// of rolling them into the next month.
			this.sdf.setLenient(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 176, 232, 46, 103, 103, 231, 81,
			103, 108, 108, 103, 103
		})]
		public DateMaskChecker(string mask, Date startDate, Date endDate)
		{
			this.startDate = null;
			this.endDate = null;
			this.allowEmpty = false;
			this.mask = mask;
			this.sdf = new SimpleDateFormat(mask);
			this.sdf.setLenient(false);
			this.startDate = startDate;
			this.endDate = endDate;
		}

		[LineNumberTable(new byte[]
		{
			159, 131, 163, 232, 33, 103, 103, 231,
			94, 103, 108, 108, 103, 103, 103
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DateMaskChecker(string mask, Date startDate, Date endDate, bool allowEmpty)
		{
			this.startDate = null;
			this.endDate = null;
			this.allowEmpty = false;
			this.mask = mask;
			this.sdf = new SimpleDateFormat(mask);
			this.sdf.setLenient(false);
			this.startDate = startDate;
			this.endDate = endDate;
			this.allowEmpty = allowEmpty;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			13, 107, 107, 173, 103, 110, 125, 107,
			159, 20, 107, 113, 127, 17, 191, 20,
			107, 113, 127, 17, 255, 23, 70, 229,
			61, 97, 127, 6, 130, 107
		})]
		public override bool check(string val)
		{
			this.errorMsg = "";
			// With allowEmpty an empty string passes before any parsing; without it, the empty
			// string fails the parse and is reported as a format error.
			if (this.allowEmpty && String.instancehelper_length(val) == 0)
			{
				return true;
			}
			try
			{
				ParsePosition pos = new ParsePosition(0);
				Date date = this.sdf.parse(val, pos);
				// Parsing with a ParsePosition reports failure through the position instead of
				// throwing, so the whole value must be consumed with no error index. With mask
				// dd.MM.yyyy, "01.01.2020x" stops at index 10 of 11 and fails.
				if (pos.getIndex() != String.instancehelper_length(val) || pos.getErrorIndex() >= 0)
				{
					this.errorMsg = "Дата не соответствует формату";
					return false;
				}
				// Bounds are inclusive: only a date strictly before startDate or strictly after
				// endDate fails.
				if (this.startDate != null && this.startDate.after(date))
				{
					this.errorMsg = new StringBuilder().append("Дата не должна быть меньше ").append(this.sdf.format(this.startDate)).toString();
					return false;
				}
				if (this.endDate != null && this.endDate.before(date))
				{
					this.errorMsg = new StringBuilder().append("Дата не должна быть больше ").append(this.sdf.format(this.endDate)).toString();
					return false;
				}
			}
			catch (System.Exception ex)
			{
				// Exceptions that map to java.lang.Exception become a format error naming the
				// mask; all others are rethrown.
				if (ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.Unused) != null)
				{
					this.errorMsg = new StringBuilder().append("Дата не соответствует формату ").append(this.mask).toString();
					return false;
				}
				throw;
			}
			this.errorMsg = "";
			return true;
		}
	}
}
