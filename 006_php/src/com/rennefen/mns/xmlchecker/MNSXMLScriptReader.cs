/*
 * Turns a schema's script file into an MNSXMLScriptChecker, and returns null when the file is
 * missing or any step fails, after logging the error. Named value lists are loaded globally from
 * the script's folder. Each tag element becomes an MNSXMLTagScript whose begin and end JavaScript
 * is compiled with Rhino. A script is keyed by its tag name, or by its full path when a path
 * attribute is present.
 */
using System.Xml;
using Context = org.mozilla.javascript.Context;

namespace com.rennefen.mns.xmlchecker
{
	/// <summary>
	/// Читает сценарий бизнес-проверок XML-файла (&lt;xsd&gt;.script рядом со схемой):
	/// &lt;script&gt; &lt;lov name="..."/&gt; &lt;tag name="Тэг" path="Файл/Документ/Тэг"&gt;
	/// &lt;begin&gt;js при открытии&lt;/begin&gt; &lt;end&gt;js при закрытии&lt;/end&gt; &lt;/tag&gt; &lt;/script&gt;.
	/// Скрипт с path вызывается только по полному пути тэга. Справочники lov - XDesc/&lt;name&gt;.lov.
	/// </summary>
	public class MNSXMLScriptReader
	{
		public static bool isRunningOnServer = true;

		protected internal string fileName;
		protected internal MNSXMLCheckerLoggerIntf logger;

		public MNSXMLScriptReader(string fileName, MNSXMLCheckerLoggerIntf logger)
		{
			this.fileName = fileName;
			this.logger = logger;
		}

		/// <summary>Проверщик по сценарию или null, если сценария нет (или он с ошибками).</summary>
		public virtual MNSXMLScriptChecker getScriptChecker()
		{
			if (!System.IO.File.Exists(fileName))
				return null;
			string xDescPath = System.IO.Path.GetDirectoryName(fileName) + "/";
			// Rhino compiles only inside an entered Context, and the finally block exits that
			// Context on every path, including after an error.
			Context cx = Context.enter();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(fileName);
				MNSXMLScriptChecker checker = new MNSXMLScriptChecker();
				java.util.Map tagScripts = new java.util.HashMap();
				java.util.Set importantTags = new java.util.HashSet();
				java.util.Set lookUpMoreNames = new java.util.HashSet();
				foreach (XmlElement lov in doc.DocumentElement.SelectNodes("lov"))
					MNSXMLScriptChecker.loadGlobalLOV(lov.GetAttribute("name"), xDescPath, logger);
				foreach (XmlElement tag in doc.DocumentElement.SelectNodes("tag"))
				{
					MNSXMLTagScript tagScript = new MNSXMLTagScript();
					string name = tag.GetAttribute("name");
					string path = tag.HasAttribute("path") ? tag.GetAttribute("path") : null;
					tagScript.setTagName(name);
					tagScript.setFullPath(path);
					XmlNode begin = tag.SelectSingleNode("begin"), end = tag.SelectSingleNode("end");
					if (begin != null)
						tagScript.setOnTagBeginScript(cx.compileString(begin.InnerText, fileName + ": " + name, 1, null));
					if (end != null)
						tagScript.setOnTagEndScript(cx.compileString(end.InnerText, fileName + ": " + name, 1, null));
					// Every tag is marked important, whether or not it has a path.
					importantTags.add(name);
					if (path == null)
					{
						// An earlier path-keyed script may already have left a placeholder under
						// this name. The by-name script then replaces the placeholder but keeps
						// its lookUpMoreScripts flag.
						if (lookUpMoreNames.contains(name))
							tagScript.setLookUpMoreScripts(true);
						tagScripts.put(name, tagScript);
					}
					else
					{
						tagScripts.put(path, tagScript);
						// A path-keyed script also leaves a by-name entry flagged
						// lookUpMoreScripts. That entry is an empty placeholder when no by-name
						// script exists yet, and it tells a lookup by tag name that path scripts
						// exist for that tag.
						MNSXMLTagScript byName = (MNSXMLTagScript)tagScripts.get(name);
						if (byName == null)
							tagScripts.put(name, byName = new MNSXMLTagScript());
						byName.setLookUpMoreScripts(true);
						lookUpMoreNames.add(name);
					}
				}
				checker.setTagScripts(tagScripts);
				checker.setImportantTags(importantTags);
				return checker;
			}
			catch (System.Exception e)
			{
				string msg = "Ошибка загрузки сценария проверки " + fileName + ": " + java.lang.Throwable.instancehelper_getMessage(e);
				if (logger != null)
					logger.logSystemError(msg);
				else
					System.Console.Error.WriteLine(msg);
				return null;
			}
			finally
			{
				Context.exit();
			}
		}
	}
}
