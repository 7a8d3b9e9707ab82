/*
 * Holds the Rhino scripts bound to one XML tag: the tag name, its full path, a script for the
 * tag's start, another for its end, and the lookUpMoreScripts flag. It is a plain holder; callers
 * set and read each value, and nothing here runs a script.
 */
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;
using org.mozilla.javascript;

namespace com.rennefen.mns.xmlchecker
{
	public class MNSXMLTagScript : Object
	{
        /// <summary>
        /// Every field starts null or false, so a script that was never set reads back as null and
        /// callers must allow for that.
        /// </summary>
        public MNSXMLTagScript()
		{
			this.tagName = null;
			this.fullPath = null;
			this.onTagBeginScript = null;
			this.onTagEndScript = null;
			this.lookUpMoreScripts = false;
		}

		public virtual void setTagName(string tagName)
		{
			this.tagName = tagName;
		}

		public virtual void setFullPath(string fullPath)
		{
			this.fullPath = fullPath;
		}

        public virtual void setLookUpMoreScripts(bool lookUpMoreScripts)
		{
            // The flag passes through an int and back, so the stored value always equals the
            // argument.
            bool flag = lookUpMoreScripts;
			int num = (flag ? 1 : 0);
			this.lookUpMoreScripts = (num != 0);
		}

		public virtual string getTagName()
		{
			return this.tagName;
		}

		public virtual void setOnTagBeginScript(Script onTagBeginScript)
		{
			this.onTagBeginScript = onTagBeginScript;
		}

		public virtual void setOnTagEndScript(Script onTagEndScript)
		{
			this.onTagEndScript = onTagEndScript;
		}

		public virtual string getFullPath()
		{
			return this.fullPath;
		}

		public virtual Script getOnTagBeginScript()
		{
			return this.onTagBeginScript;
		}

		public virtual bool isLookUpMoreScripts()
		{
			return this.lookUpMoreScripts;
		}

		public virtual Script getOnTagEndScript()
		{
			return this.onTagEndScript;
		}

		protected internal string tagName;

		protected internal string fullPath;

		protected internal Script onTagBeginScript;

		protected internal Script onTagEndScript;

		protected internal bool lookUpMoreScripts;
	}
}
