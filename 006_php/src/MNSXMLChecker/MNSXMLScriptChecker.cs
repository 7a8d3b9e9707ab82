/*
 * Runs JavaScript checks through the Rhino engine while an XML document is parsed tag by tag.
 * Scripts are found in tagScripts by bare tag name or by a slash-joined path of ancestor tags.
 * onOpenTag and onCloseTag store the tag's attributes or text in fields before running a script,
 * so the scripted MNSJSChecker, built around this instance, can read them through the getters.
 * enterContext must run before any tag event, since execute uses the context and scope it creates.
 */
namespace com.rennefen.mns.xmlchecker
{
	
	using System.Text;
	using IMaskChecker = com.rennefen.mns.formatchecker.intf.IMaskChecker;
	using Context = org.mozilla.javascript.Context;
	using Script = org.mozilla.javascript.Script;
	using Scriptable = org.mozilla.javascript.Scriptable;
	using ScriptableObject = org.mozilla.javascript.ScriptableObject;
	using Attributes = org.xml.sax.Attributes;
	using Locator = org.xml.sax.Locator;
	public class MNSXMLScriptChecker
	{
		protected internal java.util.Set importantTags;
		protected internal java.util.Map tagScripts;
		protected internal MNSXMLCheckerLoggerIntf logger;
		/// <summary>
		/// Created in enterContext with this checker as its constructor argument, and published to
		/// scripts as the global jsChecker.
		/// </summary>
		protected internal Scriptable jsChecker;
		protected internal Context cx;
		protected internal ScriptableObject scope;
		protected internal Attributes attrs;
		protected internal string tagValue;
		protected internal MNSXMLFile xmlFile;
		protected internal java.util.Map listsOfValues = new java.util.HashMap();
		/// <summary>
		/// Static, so shared by every checker in the process, unlike the per-instance
		/// listsOfValues; filled by loadGlobalLOV.
		/// </summary>
		protected internal static java.util.Map globalLOVs = new java.util.HashMap();
		
		/// <summary>
		/// Reads xDescPath + refName + ".lov" once and caches the set under refName; later calls
		/// return the cached set. The lock on the type stops two threads loading at once. On
		/// failure the error is logged if a logger is given, and null is returned.
		/// </summary>
		public static java.util.Set loadGlobalLOV(string refName, string xDescPath, MNSXMLCheckerLoggerIntf logger)
		{
			lock (typeof(MNSXMLScriptChecker))
			{
				java.util.Map topLOVs = getGlobalLOVs();
				java.util.Set tempSet = (java.util.Set) topLOVs.get(refName);
				if (tempSet != null)
					return tempSet;
				try
				{
					java.io.File file = new java.io.File(xDescPath + refName + ".lov");
					java.util.Set values = new java.util.HashSet();
					
					java.io.BufferedReader filereader = new java.io.BufferedReader(new java.io.InputStreamReader(new java.io.FileInputStream(file)));
					string line;
					while ((line = filereader.readLine()) != null)
					{
						// Trimming makes " A " and "A" one entry; a blank line adds the empty
						// string.
						line = line.Trim();
						values.add(line);
					}
					topLOVs.put(refName, values);
					tempSet = values;
					filereader.close();
				}
				catch (System.Exception exc)
				{
					if (logger != null)
						logger.logSystemError("Ошибка загрузки глобального LOV " + refName + ": " + exc.Message);
					return null;
				}
				return tempSet;
			}
		}
		
		public virtual java.util.Set getImportantTags()
		{
			return importantTags;
		}
		
		/// <summary>
		/// The bare-name script is preferred over the path key. When it asks for more lookups, the
		/// full-path script is run as well, so a tag can have both a generic and a path-specific
		/// handler.
		/// </summary>
		public virtual void  onOpenTag(string sName, java.util.List tagChain, Attributes attrs)
		{
			MNSXMLTagScript tagScript = getTagScript(sName, tagChain);
			if (tagScript == null)
				return ;
			Script script = tagScript.getOnTagBeginScript();
			if (script != null)
			{
				// Set before the script runs so script code can read it via getAttrs; it stays
				// until the next opening tag.
				this.attrs = attrs;
				execute(script);
			}
			if (tagScript.isLookUpMoreScripts())
			{
				tagScript = getTagFullPathScript(sName, tagChain);
				if (tagScript == null)
					return ;
				script = tagScript.getOnTagBeginScript();
				if (script != null)
				{
					this.attrs = attrs;
					execute(script);
				}
			}
		}
		
		public virtual void  onCloseTag(string sName, java.util.List tagChain, string tagValue)
		{
			MNSXMLTagScript tagScript = getTagScript(sName, tagChain);
			if (tagScript == null)
				return ;
			Script script = tagScript.getOnTagEndScript();
			if (script != null)
			{
				this.tagValue = tagValue;
				execute(script);
			}
			if (tagScript.isLookUpMoreScripts())
			{
				tagScript = getTagFullPathScript(sName, tagChain);
				if (tagScript == null)
					return ;
				script = tagScript.getOnTagEndScript();
				if (script != null)
				{
					this.tagValue = tagValue;
					execute(script);
				}
			}
		}
		
		public virtual void  setLogger(MNSXMLCheckerLoggerIntf logger)
		{
			this.logger = logger;
		}
		
		public virtual void  setXmlFile(MNSXMLFile xmlFile)
		{
			this.xmlFile = xmlFile;
		}
		
		/// <summary>
		/// Context.enter binds a context to the current thread, and initStandardObjects gives a
		/// fresh global scope in which MNSJSChecker is registered and instantiated.
		/// </summary>
		public virtual void  enterContext()
		{
			cx = Context.enter();
			scope = cx.initStandardObjects();
			ScriptableObject.defineClass(scope, typeof(MNSJSChecker));
			object[] args = new object[]{this};
			jsChecker = cx.newObject(scope, "MNSJSChecker", args);
			scope.put("jsChecker", scope, jsChecker);
		}
		
		public virtual void  onStartChecking()
		{
		}
		
		public virtual void  onFinishChecking()
		{
		}
		
		public virtual void  exitContext()
		{
			try
			{
				if (cx != null)
					Context.exit();
			}
			catch (System.Exception exc)
			{
				logger.logSystemError("Ошибка выхода из контекста: " + exc.Message);
			}
		}
		
		public virtual Attributes getAttrs()
		{
			return attrs;
		}
		
		public virtual string getTagValue()
		{
			return tagValue;
		}
		
		/// <summary>
		/// Puts a slash after every tag in the file's chain: ["doc", "body"] gives "doc/body/", and
		/// an empty chain gives "".
		/// </summary>
		public virtual string getCurrentFullPath()
		{
			StringBuilder buffer = new StringBuilder(50);
			java.util.List tagChain = xmlFile.getTagChain();
			java.util.Iterator iterTag = tagChain.iterator();
			while (iterTag.hasNext())
			{
				string tag = (string) iterTag.next();
				buffer.Append(tag);
				buffer.Append("/");
			}
			return buffer.ToString();
		}
		
		public virtual MNSXMLFile getXmlFile()
		{
			return xmlFile;
		}
		
		public virtual java.util.Map getLOVs()
		{
			return listsOfValues;
		}
		
		public static java.util.Map getGlobalLOVs()
		{
			return globalLOVs;
		}
		
		/// <summary>
		/// Tries the bare name, then the path key: chain ["doc", "body"] with name "item" gives
		/// "doc/body/item". Returns null if neither is mapped.
		/// </summary>
		public virtual MNSXMLTagScript getTagScript(string sName, java.util.List tagChain)
		{
			MNSXMLTagScript tagScript = (MNSXMLTagScript) tagScripts.get(sName);
			if (tagScript != null)
				return tagScript;
			StringBuilder sbTagName = new StringBuilder(50);
			java.util.Iterator iter = tagChain.iterator();
			while (iter.hasNext())
			{
				string tag = (string) iter.next();
				sbTagName.Append(tag);
				sbTagName.Append("/");
			}
			sbTagName.Append(sName);
			string tagNameWithPath = sbTagName.ToString();
			tagScript = (MNSXMLTagScript) tagScripts.get(tagNameWithPath);
			return tagScript;
		}
		
		/// <summary>
		/// Exceptions thrown by the script reach the caller of onOpenTag or onCloseTag.
		/// </summary>
		protected internal virtual void  execute(Script script)
		{
			script.exec(cx, scope);
		}
		
		public virtual MNSXMLTagScript getTagFullPathScript(string sName, java.util.List tagChain)
		{
			StringBuilder sbTagName = new StringBuilder(50);
			java.util.Iterator iter = tagChain.iterator();
			while (iter.hasNext())
			{
				string tag = (string) iter.next();
				sbTagName.Append(tag);
				sbTagName.Append("/");
			}
			sbTagName.Append(sName);
			string tagNameWithPath = sbTagName.ToString();
			return (MNSXMLTagScript) tagScripts.get(tagNameWithPath);
		}
		
		public MNSXMLScriptChecker()
		{
			importantTags = new java.util.HashSet();
			tagScripts = new java.util.HashMap();
		}
		
		public virtual void  setImportantTags(java.util.Set importantTags)
		{
			this.importantTags = importantTags;
		}
		
		public virtual java.util.Map getTagScripts()
		{
			return tagScripts;
		}
		
		public virtual void  setTagScripts(java.util.Map tagScripts)
		{
			this.tagScripts = tagScripts;
		}
		
		public virtual MNSXMLCheckerLoggerIntf getLogger()
		{
			return logger;
		}
		
		public virtual void  reset()
		{
		}
		
		public virtual Locator getLocator()
		{
			return xmlFile.getDocLocator();
		}
		
		public virtual string getAttrValue(string name)
		{
			return attrs.getValue(name);
		}
		
		/// <summary>
		/// A missing attribute yields "" instead of null.
		/// </summary>
		public virtual string getAttrValueSafe(string name)
		{
			string attrValue = attrs.getValue(name);
			if (attrValue == null)
				attrValue = "";
			return attrValue;
		}
	}
	
}
