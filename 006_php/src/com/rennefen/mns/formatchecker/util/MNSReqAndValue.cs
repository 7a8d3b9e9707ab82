/*
 * Splits one text line into a requisite name and value at the first colon, which is character code
 * 58.
 */
#pragma warning disable 109
namespace com.rennefen.mns.formatchecker.util
{
	public class MNSReqAndValue : global::java.lang.Object
	{
		public MNSReqAndValue(string s)
		{
			name = null;
			value = "";
			int len = global::java.lang.String.instancehelper_length(s);
			// Lines of three characters or fewer are taken whole as the name, so "A:1" yields name
			// "A:1" and an empty value.
			if (len <= 3)
			{
				name = s;
				return ;
			}
			int col = global::java.lang.String.instancehelper_indexOf(s, 58);
			if (col < 0)
				name = s;
			else
			{
				name = global::java.lang.String.instancehelper_substring(s, 0, col);
				col++;
				// For "AB:" the colon is the last character, so the value stays empty. For "AB:C"
				// the value is "C".
				if (col < len)
					value = global::java.lang.String.instancehelper_substring(s, col);
			}
		}
		
		public virtual string getName()
		{
			return name;
		}
		
		public virtual string getValue()
		{
			return value;
		}
		
		protected internal string name;
		
		protected internal string value;
	}
}
