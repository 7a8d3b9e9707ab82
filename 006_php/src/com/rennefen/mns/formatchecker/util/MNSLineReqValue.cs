/*
 * Holds a requisite's name and value together with the line number it came from; the constructor's
 * defaults are replaced straight away by the arguments.
 */
#pragma warning disable 109
namespace com.rennefen.mns.formatchecker.util
{
	public class MNSLineReqValue : global::java.lang.Object
	{
		public MNSLineReqValue(int lineNum, string req, string val)
		{
			this.lineNum = 0;
			name = "";
			value = "";
			this.lineNum = lineNum;
			name = req;
			value = val;
		}
		
		public virtual int getLineNum()
		{
			return lineNum;
		}
		
		public virtual string getName()
		{
			return name;
		}
		
		public virtual string getValue()
		{
			return value;
		}
		
		protected internal int lineNum;
		
		protected internal string name;
		
		protected internal string value;
	}
}
