namespace com.rennefen.mns.xmlchecker
{
	using System;
	using System.Runtime.CompilerServices;
	using File = java.io.File;
	using SchemaFactory = javax.xml.validation.SchemaFactory;
	using Schema = javax.xml.validation.Schema;
	using SAXParser = javax.xml.parsers.SAXParser;
	using SAXParserFactory = javax.xml.parsers.SAXParserFactory;
	using SAXException = org.xml.sax.SAXException;
	using StreamSource = javax.xml.transform.stream.StreamSource;

	/// <summary>
	/// Caches schema described in XSD files and corresponding SAX parses (DOM not required currently)
	/// <p>
	/// Complex description can be described with MNSXMLScriptChecker. Schemas without such descriptions
	/// are considered PASS.
	/// 
	/// </summary>
	/// <seealso cref= MNSXMLScriptChecker </seealso>
	public class XSDSchemaCache
	{
		/// <summary>
		/// Cache for generic XSD schema
		/// </summary>
		protected internal java.util.Map schemaMap;
		/// 
		/// <summary>
		/// Cache for SAX parsers, depending on generic XSD schemas
		/// </summary>
		protected internal java.util.Map parserMap;
		/// 
		/// <summary>
		/// Cache for MNSXMLScriptCheckers, depending on generic XSD schemas
		/// </summary>
		protected internal java.util.Map checkerMap;
		/// 
		/// <summary>
		/// Directory where XSD and script scenario files are located
		/// </summary>
		protected internal string xsdFolder;
		/// 
		/// <summary>
		/// To report error while check/logon to XSD
		/// </summary>
		protected internal MNSXMLCheckerLoggerIntf errorLogger;
		/// 
		/// <summary>
		/// XSD schema factory (singleton for all schemas)
		/// </summary>
		protected internal static SchemaFactory factory;
		/// <summary>
		/// Denote no script resource is available
		/// </summary>
		protected internal static MNSXMLScriptChecker EMPTY_CHECKER;
		/// 
		/// <summary>
		/// XSDSchemaCache constructor comment. 
		/// Can throun SAXException
		/// </summary>
		/// <param name="xsdFolder"> directory where XSD and script resources are located. </param>
		public XSDSchemaCache(string xsdFolder)
		{
			// All three caches are keyed by the upper-cased schema file name.
			schemaMap = new java.util.HashMap(33);
			parserMap = new java.util.HashMap(33);
			checkerMap = new java.util.HashMap(33);
			this.xsdFolder = null;
			errorLogger = null;
			this.xsdFolder = xsdFolder;
		}
		/// <summary>
		/// Gets XSD schema from folder with XSD, or from cache, if has been already loaded.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public virtual Schema getSchema(string schemaFileName)
		{
				// A null name is treated as empty, so the lookup falls through to a file check on
				// the folder path itself.
				if(schemaFileName == null)
					schemaFileName = "";

				// Cache keys are upper-cased, but the file is opened with the name as given. For
				// example, "a.xsd" and "A.XSD" share one entry, and whichever loads first is kept.
				string fileName = schemaFileName.ToUpper();

				Schema schema = (Schema)schemaMap.get(fileName);
				if(schema != null)
					return schema;

				try
				{
				var f = new File(xsdFolder + "/" + schemaFileName);
				// A missing file is not cached, so every later call checks the disk again.
				if(!f.exists())
				{
					if(errorLogger != null)
						errorLogger.logSystemError("Не удалось загрузить XSD-схему " + xsdFolder + "/" + schemaFileName + ": файл схемы не найден.");
					else
						Console.Error.WriteLine("Не удалось загрузить XSD-схему " + xsdFolder + "/" + schemaFileName + ": файл схемы не найден.");

					return null;
				}

				var source = new StreamSource(xsdFolder + "/" + schemaFileName);

					// The method is synchronized, so on one instance concurrent callers take turns
					// for the map access and the schema compilation.
					schema = factory.newSchema(source);
					schemaMap.put(fileName, schema);
					return schema;
				}
				catch(SAXException ex)
				{
					if(errorLogger != null)
						errorLogger.logSystemError("Не удалось загрузить XSD-схему " + xsdFolder + "/" + schemaFileName + ": " + ex.Message);
					else
						Console.Error.WriteLine("Не удалось загрузить XSD-схему " + xsdFolder + "/" + schemaFileName + ": " + ex.Message);

					// A schema that fails to parse is not cached either; the next call tries to
					// compile it again.
					return null;
				}
		}
		/// 
		/// <summary>
		/// Returns business logic checker for schema or null, if not described
		/// </summary>
		public virtual MNSXMLScriptChecker getScriptChecker(string schemaFileName)
		{
			string fileName = schemaFileName.ToUpper();
			MNSXMLScriptChecker checker = (MNSXMLScriptChecker)checkerMap.get(fileName);
			// EMPTY_CHECKER is compared by reference. It records that no script exists, so the
			// script file is not read again. A plain null means the name has not been looked up
			// yet.
			if(checker == EMPTY_CHECKER)
				return null;

			if(checker != null)
			{
				// The cached checker instance is shared between calls and is reset before each
				// reuse.
				checker.reset();
				return checker;
			}
			// The script is looked up next to the schema, named as the schema file name plus
			// ".script".
			MNSXMLScriptReader reader = new MNSXMLScriptReader(xsdFolder + "/" + schemaFileName + ".script", errorLogger);
			checker = reader.getScriptChecker();
			if(checker == null)
			{
				checkerMap.put(fileName, EMPTY_CHECKER);
				return null;
			}
			checkerMap.put(fileName, checker);
			return checker;
		}
		/// 
		/// <summary>
		/// Sets logger implementation. If setLogger(null), System.err is used.
		/// </summary>
		/// <param name="errorLogger">new errorLogger value 
		/// </param>
		public virtual void setErrorLogger(MNSXMLCheckerLoggerIntf errorLogger)
		{
			this.errorLogger = errorLogger;
		}

		/// 
		/// <summary>
		/// Gets SAX parser for schema file or null, if schema can not be loaded
		/// Can throw SAXException if schema can not be parsed
		/// </summary>
		public virtual SAXParser getSAXParser(string schemaFileName)
		{
			string fileName = schemaFileName.ToUpper();
			SAXParser saxParser =(SAXParser)parserMap.get(fileName);
			if(saxParser != null)
			{
				// Cached parsers are reused and reset first.
				saxParser.reset();
				return saxParser;
			}
			// When the schema cannot be loaded, nothing is cached here, so the next call retries.
			Schema schema = getSchema(schemaFileName);
			if(schema == null)
				return null;

			SAXParserFactory spFactory = SAXParserFactory.newInstance();
			// Setting the schema on the factory makes every parser it creates validate input
			// against that schema.
			spFactory.setNamespaceAware(true);
			spFactory.setSchema(schema);
			try
			{
				saxParser = spFactory.newSAXParser();
			}
			catch(Exception e)
			{
				errorLogger.logSystemError("Не удалось создать парсер: " + e.Message);

				return null;
			}
			parserMap.put(fileName, saxParser);

			return saxParser;
		}

		/// 
		/// <summary>
		/// Reset all activities, cleanup buffers etc.
		/// </summary>
		public virtual void reset()
		{
			// checkerMap is left intact, including its EMPTY_CHECKER entries.
			schemaMap.clear();
			parserMap.clear();
		}
		/// <summary>
		/// Getter of the property <tt>errorLogger</tt>
		/// </summary>
		/// <returns> Returns the errorLogger. </returns>
		public virtual MNSXMLCheckerLoggerIntf getErrorLogger()
		{
			return errorLogger;
		}
		/// <summary>
		/// Getter of the property <tt>xsdFolder</tt>
		/// </summary>
		/// <returns> Returns the xsdFolder. </returns>
		public virtual string getXsdFolder()
		{
			return xsdFolder;
		}
		static XSDSchemaCache()
		{
			EMPTY_CHECKER = new MNSXMLScriptChecker();
			// A single factory for the W3C XML Schema language is shared by all instances.
			factory = SchemaFactory.newInstance("http://www.w3.org/2001/XMLSchema");
		}
	}
}
