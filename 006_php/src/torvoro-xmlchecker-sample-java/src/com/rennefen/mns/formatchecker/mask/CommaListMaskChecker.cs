/*
 * Validates a comma-separated value against an ordered list of child mask checkers, one per
 * position. check splits the value with splitByComma and fails when the item count differs from
 * the number of checkers. It then runs each item through the checker at the same index and stops
 * at the first failure. The failure text stays in errorMsg for getErrorMessage and checkValue to
 * read afterwards. addChecker and substituteLastCheckerWithBranch build the list, and getMask
 * joins the child masks for display.
 */
using System.Runtime.CompilerServices;

using com.rennefen.mns.formatchecker.intf;

using IKVM.Attributes;

using java.lang;
using java.util;

namespace com.rennefen.mns.formatchecker.mask
{

	[Implements(new string[] { "com.rennefen.mns.formatchecker.intf.IMaskChecker" })]
	public class CommaListMaskChecker : java.lang.Object, IMaskChecker
	{
		[Signature("Ljava/util/List<Lcom/rennefen/mns/formatchecker/intf/IMaskChecker;>;")]
		protected internal List checkers;
		protected internal string errorMsg;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 2, 103, 98, 103, 105, 105, 110, 103, 145, 143, 228, 56, 230, 74, 103, 145, 142 }), Signature("(Ljava/lang/String;I)Ljava/util/List<Ljava/lang/String;>;")]
		public static List splitByComma(string val, int supposedSize)
		{
			ArrayList arrayList = new ArrayList(supposedSize);
			int start = 0;
			int length = String.instancehelper_length(val);
			for (int i = 0; i < length; i++)
			{
				int ch = String.instancehelper_charAt(val, i);
				if (ch == 44)
				{
					if (start == i)
					{
						arrayList.add("");
					}
					else
					{
						arrayList.add(String.instancehelper_substring(val, start, i));
					}
					start = i + 1;
				}
			}
			if (start == length)
			{
				arrayList.add("");
			}
			else
			{
				arrayList.add(String.instancehelper_substring(val, start));
			}
			return arrayList;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 159, 167, 107, 108, 104, 103, 103, 159, 27, 162, 105, 115, 110, 107, 103, 127, 22, 127, 6, 108, 159, 29, 226, 54, 233, 77 })]
		public virtual bool check(string val)
		{
			this.errorMsg = "";
			int size = this.checkers.size();
			List items = CommaListMaskChecker.splitByComma(val, size);
			int count = items.size();
			// Even an empty value yields one item, so N checkers need exactly N-1 commas, and with
			// no checkers every value fails here.
			if (count != size)
			{
				StringBuilder stringBuilder = new StringBuilder().append("Количество элементов, перечисленных через запятую (");
				java.lang.StringBuilder stringBuilder2 = stringBuilder.append(count).append("), не совпадает с требуемым (");
				this.errorMsg = stringBuilder2.append(size).append(")").toString();
				return false;
			}
			for (int i = 0; i < count; i++)
			{
				IMaskChecker maskChecker = (IMaskChecker)this.checkers.get(i);
				string item = (string)items.get(i);
				string error = maskChecker.checkValue(item);
				if (error != null)
				{
					// Items are numbered from 1 in the message, followed by the child's mask and
					// then the child's own error text.
					java.lang.StringBuilder stringBuilder3 = new StringBuilder().append("Элемент списка №").append(i + 1).append(" '").append(item).append("' не соответствует маске ")
						.append(maskChecker.getMask()).append(": ");
					this.errorMsg = stringBuilder3.append(error).toString();
					if (maskChecker is AbstractMaskChecker)
					{
						StringBuilder value = new StringBuilder();
						this.errorMsg = value.append(this.errorMsg).append(". Описание маски: ").append(((AbstractMaskChecker)maskChecker).getMaskDescription()).toString();
					}
					return false;
				}
			}
			return true;
		}

		[LineNumberTable(new byte[] { 159, 156, 104, 107 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CommaListMaskChecker()
		{
			this.checkers = new ArrayList();
			this.errorMsg = "";
		}

		public virtual string getErrorMessage()
		{
			return this.errorMsg;
		}

		[LineNumberTable(new byte[] { 38, 102, 127, 4, 127, 7, 98, 108, 159, 12 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string getMask()
		{
			// Joins the masks as ",A,B", then drops the first comma and adds brackets, giving
			// "[A,B]". No checkers give "", and a single child with an empty mask leaves just ",".
			string text = "";
			Iterator iterator = this.checkers.iterator();
			while (iterator.hasNext())
			{
				IMaskChecker maskChecker = (IMaskChecker)iterator.next();
				text = new StringBuilder().append(text).append(",").append(maskChecker.getMask()).toString();
			}
			if (String.instancehelper_length(text) > 1)
			{
				text = new StringBuilder().append("[").append(String.instancehelper_substring(text, 1)).append("]").toString();
			}
			return text;
		}

		[LineNumberTable(new byte[] { 53, 109 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void addChecker(IMaskChecker checker)
		{
			this.checkers.add(checker);
		}

		[LineNumberTable(new byte[] { 60, 114, 102, 126, 103, 121, 109 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual BranchMaskChecker substituteLastCheckerWithBranch()
		{
			if (this.checkers.size() == 0)
			{
				return null;
			}
			BranchMaskChecker branchMaskChecker = new BranchMaskChecker();
			IMaskChecker element = (IMaskChecker)this.checkers.get(this.checkers.size() - 1);
			branchMaskChecker.addBranch(element);
			this.checkers.remove(this.checkers.size() - 1);
			this.checkers.add(branchMaskChecker);
			return branchMaskChecker;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[] { 76, 104, 127, 10, 95, 2 })]
		public virtual string checkValue(string val)
		{
			// Holding the instance lock across check and the read of errorMsg stops another
			// checkValue call on this object from replacing the message in between.
			lock (this)
			{
				if (!this.check(val))
				{
					return this.errorMsg;
				}
				return null;
			}
		}
	}
}
