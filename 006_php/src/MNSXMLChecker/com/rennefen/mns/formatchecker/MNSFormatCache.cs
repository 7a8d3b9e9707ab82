/*
 * Loads the lifespan.xml catalogue of document formats from the XSD folder with a SAX parse in
 * which this object acts as its own handler, then answers lookups from it. Each span element
 * becomes an MNSDocSchema stored under code_version. XML-based spans are also indexed by XSD
 * schema name, with their prefixes and relay rule copied into two static maps. The constructor
 * only builds the parser, so loadLifespan must run before findSuitableFormatVersionForPeriod or
 * getSchema; reset clears the checker cache and reloads. Mask checkers are built on demand and
 * cached per mask string.
 */
using System;
using IKVM.Attributes;
using IKVM.Runtime;
using javax.xml.parsers;
using com.rennefen.mns.xmlchecker;
using org.xml.sax;
using java.io;
using java;



namespace com.rennefen.mns.formatchecker
{
	
	public class MNSFormatCache : org.xml.sax.helpers.DefaultHandler
	{
		
		
		[Signature("Ljava/util/Map<Ljava/lang/String;Lcom/rennefen/mns/formatchecker/intf/IMaskChecker;>;")]
		protected internal java.util.Map checkersPool;
		
		protected internal string xsdFolder;
		
		protected internal com.rennefen.mns.xmlchecker.MNSXMLCheckerLoggerIntf errorLogger;
		
		protected internal java.text.SimpleDateFormat spanDateFormat;
		
		protected internal com.rennefen.mns.formatchecker.intf.IMaskCheckerBuilder checkerBuilder;
		
		protected internal org.xml.sax.Locator docLocator;
		
		
		[Signature("Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Lcom/rennefen/mns/formatchecker/intf/IMNSDocSchema;>;")]
		protected internal com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap xsdSchemaMap;
		
		protected internal javax.xml.parsers.SAXParser saxParser;
		
		[Signature("Ljava/util/Map<Ljava/lang/String;Lcom/rennefen/mns/formatchecker/intf/IMNSDocSchema;>;")]
		protected internal java.util.Map schemaMap;
		
		protected internal string errorMsg;
		
		/// <summary>
		/// Shared by every instance and filled during parsing, keyed by XSD schema name; nothing in
		/// this class removes entries, so a later span with the same schema name replaces the
		/// value.
		/// </summary>
		[Modifiers(Modifiers.Public | Modifiers.Static | Modifiers.Final)]
		[Signature("Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/String;>;")]
		public static com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap XmlFilePrefixes;
		
		[Modifiers(Modifiers.Public | Modifiers.Static | Modifiers.Final)]
		[Signature("Lcom/rennefen/mns/formatchecker/util/CaseInsensitiveHashMap<Ljava/lang/Boolean;>;")]
		public static com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap XmlFileRelayRules;
		
		
		public const string STOPPED_OK = "STOPPED ОК";

		static MNSFormatCache()
		{
			XmlFilePrefixes = new com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap();
			XmlFileRelayRules = new com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap();
		}

		public MNSFormatCache(string xsdFolder)
		{
			checkersPool = new java.util.HashMap(111);
			this.xsdFolder = null;
			errorLogger = null;
			spanDateFormat = new java.text.SimpleDateFormat("yyyyMMdd");
			checkerBuilder = new com.rennefen.mns.formatchecker.mask.MaskCheckerBuilder();
			docLocator = null;
			xsdSchemaMap = new com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap();
			this.xsdFolder = xsdFolder;
			try
			{
				// Namespace awareness makes the parser pass local names as sName, which
				// startElement compares with span. If this fails the error is only printed,
				// saxParser stays null and loadLifespan later returns false.
				javax.xml.parsers.SAXParserFactory factory = javax.xml.parsers.SAXParserFactory.newInstance();
				factory.setNamespaceAware(true);
				saxParser = factory.newSAXParser();
			}
			catch (System.Exception _ex)
			{
				java.lang.Exception mapped = ByteCodeHelper.MapException<java.lang.Exception>(_ex, ByteCodeHelper.MapFlags.None);
				if (mapped == null)
				{
					throw ;
				}
				java.lang.Exception e = mapped;
				
				java.lang.System.err.println("Не удалось загрузить lifespan.xml: " + e.getMessage());
				e.printStackTrace();
			}
		}
		
		
		
		public virtual bool loadLifespan()
		{
			// A fresh map on every load drops spans no longer in the file; xsdSchemaMap and the
			// static maps are not cleared here.
			schemaMap = new java.util.HashMap(111);
			if (saxParser == null)
			{
				return false;
			}
			try
			{
				java.io.File file = new java.io.File(((xsdFolder + "/") + "lifespan.xml"));
				
				saxParser.reset();
				
				// to be compliant, completely reset the parser before reparsing
				saxParser.parse(file, (org.xml.sax.helpers.DefaultHandler) this);
			}
			catch (System.Exception _ex)
			{
				java.lang.Exception mapped = ByteCodeHelper.MapException<java.lang.Exception>(_ex, ByteCodeHelper.MapFlags.None);
				if (mapped == null)
				{
					throw ;
				}
				java.lang.Exception ex = mapped;
				
				// A message equal to STOPPED_OK counts as a successful stop and yields true; any
				// other failure is printed and yields false, with the message kept for
				// getErrorMsg.
				errorMsg = ex.getLocalizedMessage();
				
				bool stopped = java.lang.String.instancehelper_equals(errorMsg, STOPPED_OK);
				
				if (!stopped)
					java.lang.System.@out.println(errorMsg);
					    
				return stopped;
			}
			
			return true;
		}
		
		
		/// <summary>
		/// Keeps each schema with the given code whose span covers the whole requested period: span
		/// start not after start and span finish not before finish. Example: span 20190101–20201231
		/// matches 20190301–20190601 but not 20181201–20190601. The list may be empty.
		/// </summary>
		public virtual java.util.List findSuitableFormatVersionForPeriod(string knd, java.util.Date start, java.util.Date finish)
		{
			java.util.Collection values = schemaMap.values();
			java.util.ArrayList ret = new java.util.ArrayList(1);
			java.util.Iterator it = values.iterator();
			while (it.hasNext())
			{
				com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema = (com.rennefen.mns.formatchecker.intf.IMNSDocSchema) it.next();
				if (!java.lang.String.instancehelper_equals(schema.getKnd(), knd))
					continue;
				if (schema.getStart().after(start) || schema.getFinish().before(finish))
					continue;
				((java.util.List) ret).add(schema);
			}
			return ret;
		}
		
		
		public virtual com.rennefen.mns.formatchecker.intf.IMNSDocSchema getSchema(string knd, string version)
		{
			// The key must match the one startElement builds, code and version joined by an
			// underscore, e.g. A and 5.01 give A_5.01; an unknown pair throws at once.
			com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema = (com.rennefen.mns.formatchecker.intf.IMNSDocSchema) schemaMap.get(knd + "_" + version);
			if (schema == null)
				throw new java.lang.Exception(("Для формата КНД " + knd + ", версия " + version + " отсутствует шаблон проверки."));
			try
			{
                // The description loads lazily on first request and is reused afterwards; a load
                // failure is rethrown as a new exception naming the code and version.
                if (!schema.isLoaded())
                {
                    schema.loadDescription();
                }
			}
			catch (System.Exception _ex)
			{
				java.lang.Exception mapped = ByteCodeHelper.MapException<java.lang.Exception>(_ex, ByteCodeHelper.MapFlags.None);
				if (mapped == null)
				{
					throw ;
				}
				java.lang.Exception e = mapped;
				
				throw new java.lang.Exception((("Ошибка загрузки описания формата для КНД " + knd + ", версия " + version + ": " + e.getMessage() + ". Обратитесь в Службу Поддержки!")));
			}
			return schema;
		}
		
		
		public virtual string getXsdFolder()
		{
			return xsdFolder;
		}
		
		public virtual com.rennefen.mns.formatchecker.intf.IMaskChecker getCheckerForMask(string mask)
		{
			// Only non-null checkers are cached, so a mask the builder cannot handle is rebuilt on
			// every call.
			com.rennefen.mns.formatchecker.intf.IMaskChecker checker = (com.rennefen.mns.formatchecker.intf.IMaskChecker) checkersPool.get(mask);
			if (checker != null)
				return checker;
			checker = checkerBuilder.buildChecker(mask);
			if (checker != null)
			{
				checkersPool.put(mask, checker);
			}
			return checker;
		}
		
		public virtual org.xml.sax.Locator getDocLocator()
		{
			return docLocator;
		}
		
		/// <summary>
		/// The parser supplies the locator before element events; startElement and error read line
		/// numbers from it.
		/// </summary>
		public override void setDocumentLocator(org.xml.sax.Locator loc)
		{
			docLocator = loc;
		}
		
		public virtual void reset()
		{
			// Clearing first means checkers are rebuilt after the reload; the boolean result of
			// loadLifespan is discarded.
			checkersPool.clear();
			loadLifespan();
		}
		
		/// <summary>
		/// Turns recoverable parse errors into thrown exceptions, so parsing stops at the first one
		/// and loadLifespan returns false with this message.
		/// </summary>
		public override void error(org.xml.sax.SAXParseException e)
		{
			throw new org.xml.sax.SAXParseException("Ошибка парсинга lifespan.xml в строке " + e.getLineNumber() + ": " + e.getMessage(), docLocator);
		}

		public override void startElement(string namespaceURI, string sName, string qName, org.xml.sax.Attributes attrs)
		{

			if (java.lang.String.instancehelper_equals(sName, "span"))
			{
				// Placeholders keep the wrapped message readable if a failure happens before code
				// and ver are read.
				string code = "...";
				string ver = "...";
				
				try
				{
					code = attrs.getValue("code");
					ver = attrs.getValue("ver");
					// Dates use yyyyMMdd, e.g. 20190101; a missing or malformed start or finish
					// throws here and is rethrown below with the line number, code and version.
					java.util.Date start = ((java.text.DateFormat) spanDateFormat).parse(attrs.getValue("start"));
					java.util.Date finish = ((java.text.DateFormat) spanDateFormat).parse(attrs.getValue("finish"));
					
					com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema = new com.rennefen.mns.formatchecker.MNSDocSchema(code, ver, start, finish, this);
					// пока тип необязательный, по умолчанию - text
					string type = attrs.getValue("type");
					if (type == null) type = "text";
					// имя XSD схемы в формате v4 и 5
					if (java.lang.String.instancehelper_equalsIgnoreCase(type, "xml") || ver != null && (java.lang.String.instancehelper_startsWith(ver, "5") || java.lang.String.instancehelper_startsWith(ver, "4")))
					{
						// This branch runs for type xml or for any version starting with 4 or 5
						// whatever the type, e.g. ver 5.01 with no type attribute still qualifies.
						string xsdSchemaName = attrs.getValue("schema");
						schema.setXsdSchemaName(xsdSchemaName);
						xsdSchemaMap.put(xsdSchemaName, schema);
						// префиксы неймспейса, начиная с версии 4
						string prefixes = attrs.getValue("prefixes");
						schema.setAllowedPrefixes(prefixes);
						if (prefixes != null)
						{
							XmlFilePrefixes.put(xsdSchemaName, prefixes);
						}
						// запрет (если есть) ретрансляции XML шаблонов с нестандартными схемами
						string norelay = attrs.getValue("norelay");
						// Relay stays allowed unless norelay equals true ignoring case, so TRUE
						// blocks it while a missing or other value allows it.
						schema.setRelayAllowed(norelay == null || !java.lang.String.instancehelper_equalsIgnoreCase(norelay, "true"));
						XmlFileRelayRules.put(xsdSchemaName, java.lang.Boolean.valueOf(schema.isRelayAllowed()));
					}
					// а это в v3 и далее - разрешено размещать блок не только в годовые даты
					string periods = attrs.getValue("periods");
					schema.setAllowedPeriods(periods);
					
					// A later span with the same code and version replaces the earlier schema.
					schemaMap.put(code + "_" + ver, schema);
				}
				catch (System.Exception _ex)
				{
					java.lang.Exception mapped = ByteCodeHelper.MapException<java.lang.Exception>(_ex, ByteCodeHelper.MapFlags.None);
					if (mapped == null)
					{
						throw ;
					}
					java.lang.Exception e = mapped;
					
					throw new org.xml.sax.SAXException("Ошибка парсинга lifespan.xml в строке " + docLocator.getLineNumber() + ": тэг " + code + " " + ver + ": " + e.getMessage());
				}
			}

		}
		
		public virtual com.rennefen.mns.xmlchecker.MNSXMLCheckerLoggerIntf getErrorLogger()
		{
			return errorLogger;
		}
		
		public virtual void setErrorLogger(com.rennefen.mns.xmlchecker.MNSXMLCheckerLoggerIntf errorLogger)
		{
			this.errorLogger = errorLogger;
		}
		
		public virtual string getErrorMsg()
		{
			return errorMsg;
		}
		
		/// <summary>
		/// Returns null for an unknown name instead of throwing, unlike getSchema.
		/// </summary>
		public virtual com.rennefen.mns.formatchecker.intf.IMNSDocSchema getSchemaByXSD(string xsdSchema)
		{
			return (com.rennefen.mns.formatchecker.intf.IMNSDocSchema) xsdSchemaMap.get(xsdSchema);
		}
	}
}
