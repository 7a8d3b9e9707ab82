/*
 * Splits a script string into tokens on demand. Each nextToken call continues from pos and gathers
 * characters into sb until it meets a character from delims. A delimiter ends any pending token;
 * if nothing is pending, it is returned alone as a one-character token. An unescaped double quote
 * at the start of a token toggles quoteTrigger, which callers read through isQuoteTrigger.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;

namespace com.rennefen.mns.formatchecker.script
{
	public class MNSScriptTokenizer : Object
	{
		protected internal string script;

		protected internal int pos;

		protected internal bool quoteTrigger;

		protected internal bool backslashTrigger;

		protected internal int len;

		protected internal StringBuilder sb;

		protected internal const string delims = " \"()=+-*/&|!:?',<>";

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			169,
			232,
			52,
			103,
			103,
			103,
			135,
			103,
			235,
			71,
			103,
			108
		})]
		public MNSScriptTokenizer(string script)
		{
			this.script = null;
			this.pos = 0;
			this.quoteTrigger = false;
			this.backslashTrigger = false;
			this.len = 0;
			this.sb = new StringBuilder();
			this.script = script;
			this.len = java.lang.String.instancehelper_length(script);
		}

		[MethodImpl(MethodImplOptions.NoInlining), LineNumberTable(new byte[]
		{
			159,
			179,
			108,
			113,
			114,
			104,
			127,
			22,
			184,
			113,
			113,
			142,
			110,
			189,
			109,
			110,
			103,
			101
		})]
		public virtual string nextToken()
		{
			this.sb.setLength(0);
			while (this.pos < this.len)
			{
				int ch = java.lang.String.instancehelper_charAt(this.script, this.pos);
				// The quote is itself a delimiter. A quote after pending text first ends that
				// token and is then toggled on the next call, when sb is empty, so each unescaped
				// quote toggles once.
				if (ch == 34 && this.sb.length() == 0 && (this.pos == 0 || java.lang.String.instancehelper_charAt(this.script, this.pos - 1) != '\\'))
				{
					this.quoteTrigger = (!this.quoteTrigger);
				}
				if (java.lang.String.instancehelper_indexOf(delims, ch) >= 0)
				{
					// Pending text is returned without advancing pos, so the delimiter is read
					// again on the next call. For example, "a+b" yields "a", "+", "b", and then ""
					// once the input is used up.
					if (this.sb.length() > 0)
					{
						return this.sb.toString();
					}
					this.pos++;
					return (char)ch + "";
				}
				else
				{
					this.sb.append((char)ch);
					this.pos++;
					this.backslashTrigger = false;
				}
			}
			// At the end of input the remaining text is returned. An empty string means nothing is
			// left.
			return this.sb.toString();
		}

		public virtual bool isQuoteTrigger()
		{
			return this.quoteTrigger;
		}
	}
}
