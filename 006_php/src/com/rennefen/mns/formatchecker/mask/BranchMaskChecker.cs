/*
 * Mask made of alternative branches: a value passes if any branch accepts it, and otherwise the
 * error lists every branch's own error under the combined mask.
 */
using com.rennefen.mns.formatchecker.intf;

namespace com.rennefen.mns.formatchecker.mask
{
	/// <summary>
	/// Маска из альтернатив ("A|B"): значение верно, если подходит хотя бы под одну из ветвей.
	/// </summary>
	public class BranchMaskChecker : java.lang.Object, IMaskChecker
	{
		protected internal java.util.List branches = new java.util.ArrayList();
		protected internal string errorMsg = "";

		public virtual void addBranch(IMaskChecker checker)
		{
			branches.add(checker);
		}

		/// <summary>
		/// With no branches every value fails.
		/// </summary>
		public virtual bool check(string val)
		{
			errorMsg = "";
			for (java.util.Iterator it = branches.iterator(); it.hasNext(); )
			{
				IMaskChecker checker = (IMaskChecker)it.next();
				string error = checker.checkValue(val);
				if (error == null)
					return true;
				// For branches N2 and N3 and the value 1234 this builds "N2: Длина значения 4
				// вместо 2; N3: Длина значения 4 вместо 3".
				errorMsg = errorMsg + (errorMsg.Length > 0 ? "; " : "") + checker.getMask() + ": " + error;
			}
			errorMsg = "Значение не соответствует ни одному из вариантов маски " + getMask() + " (" + errorMsg + ")";
			return false;
		}

		public virtual string checkValue(string val)
		{
			// check writes errorMsg, which is read right after it, so the lock keeps another
			// caller from overwriting it in between.
			lock (this)
				return check(val) ? null : errorMsg;
		}

		public virtual string getErrorMessage()
		{
			return errorMsg;
		}

		public virtual string getMask()
		{
			// Joins the branch masks with |, as in N20|N7.
			string text = "";
			for (java.util.Iterator it = branches.iterator(); it.hasNext(); )
				text = text + (text.Length > 0 ? "|" : "") + ((IMaskChecker)it.next()).getMask();
			return text;
		}
	}
}
