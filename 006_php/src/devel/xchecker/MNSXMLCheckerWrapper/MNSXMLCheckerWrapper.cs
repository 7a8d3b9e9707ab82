/*
 * Validates one XML document against an XSD schema through a SAX pipeline and reports each problem
 * to a logger. The input comes from a file path or a byte array. parse resolves the schema file
 * name, then loads the schema and the script checker from the XSD cache. It chains an XML reader
 * into a schema ValidatorHandler, whose content and error events come back to this handler.
 * Element callbacks keep a stack of open tag names and the current element's text, and pass
 * selected tags to the script checker and to the overridable hooks. The logger and XSD cache must
 * be set before parse; checkDocPeriod separately checks a header's period against the format
 * catalog.
 */
namespace com.rennefen.mns.xmlchecker
{
    using com.rennefen.mns.formatchecker;
    using IKVM.Runtime;

    /// <summary>
    /// Acts as both the content handler and the error handler behind the schema validator, so
    /// validation errors and element events for one document arrive here in document order.
    /// </summary>
    public class MNSXMLFile : org.xml.sax.helpers.DefaultHandler
    {
        /// <summary>
        /// Global switch read at the end of parse; when true, the validating parse time in
        /// milliseconds is printed to standard output.
        /// </summary>
        public static bool showStatsMode;
        protected internal javax.xml.validation.Schema schema = null;
        protected internal string schemaFileName = null;
        protected internal javax.xml.parsers.SAXParser saxParser = null;
        protected internal MNSXMLScriptChecker scriptChecker = null;
        protected internal org.xml.sax.Locator docLocator = null;
        protected internal string filename = null;
        protected internal java.io.InputStream @is = null;
        protected internal string currentTag = "";
        protected internal string currentElementType = "";
        /// <summary>
        /// Holds the expected root tag name; nothing in the shown code reads it.
        /// </summary>
        protected internal string documentTagName = "Документ";
        /// <summary>
        /// Position of the last logged error, starting at -1 so the first error never counts as a
        /// repeat; the error methods use it to spot errors reported at the same spot.
        /// </summary>
        protected internal int prevErrorCol = -1;
        protected internal int prevErrorRow = -1;
        protected internal java.lang.StringBuilder valueBuilder = new java.lang.StringBuilder();
        protected internal javax.xml.validation.ValidatorHandler vh = null;
        /// <summary>
        /// Counts only repeated errors at an unchanged position; error(SAXParseException) aborts
        /// the parse once this passes 100.
        /// </summary>
        protected internal int errorCount = 0;
        protected internal MNSXMLCheckerLoggerIntf errorLogger = null;
        protected internal XSDSchemaCache xsdCache = null;
        /// <summary>
        /// Maps namespace prefix to URI as prefixes are declared; a later declaration of the same
        /// prefix overwrites the earlier one.
        /// </summary>
        protected internal java.util.Map namespaces = new java.util.HashMap();
        protected internal string version = "";
        protected internal string versionAttr = "";
        protected internal MNSFormatCache mnsFormatCache = null;
        /// <summary>
        /// Total input size in bytes, used by getCurrentInputPosition to turn the remaining byte
        /// count of an in-memory stream into an offset.
        /// </summary>
        protected internal long contentLength = 0L;
        protected internal java.io.FileInputStream fis = null;
        public MNSXMLHeaderReader hr = null;
        /// <summary>
        /// When true, checkDocPeriod checks the format's validity against the current moment
        /// instead of the document's reporting period.
        /// </summary>
        public bool isPeriodCheckedByCurrrentDate = false;
        /// <summary>
        /// Tag names for which processStartElement and processEndElement are called; starts empty,
        /// so the hooks never fire unless a subclass adds names.
        /// </summary>
        protected internal java.util.Set importantRequisites;
        /// <summary>
        /// Stack of currently open element names, root first; parse creates it anew, so element
        /// callbacks must not run before parse.
        /// </summary>
        protected internal java.util.List tagChain;
        /// <summary>
        /// Shared namespace-aware parser without a schema, built once per process and reused by
        /// parse when parsing is not multithreaded.
        /// </summary>
        protected internal static javax.xml.parsers.SAXParser defaultSAXParser;

        /// <summary>
        /// Builds the shared parser; if creation fails, the message is printed to standard error
        /// and defaultSAXParser stays null.
        /// </summary>
        static MNSXMLFile()
        {
            defaultSAXParser = null;
            showStatsMode = false;
            javax.xml.parsers.SAXParserFactory factory = javax.xml.parsers.SAXParserFactory.newInstance();
            factory.setNamespaceAware(true);
            try
            {
                defaultSAXParser = factory.newSAXParser();
            }
            catch (System.Exception exception)
            {
                // MapException turns the caught .NET exception into its Java form; a null result
                // means it is not a Java exception, so the original is rethrown unchanged.
                java.lang.Exception mappedException = ByteCodeHelper.MapException<java.lang.Exception>(exception, ByteCodeHelper.MapFlags.None);
                if (mappedException == null)
                {
                    throw;
                }
                java.lang.Exception exception2 = mappedException;
                java.lang.Exception e = exception2;
                java.lang.System.err.println("Не удалось создать SAX-парсер: " + e.getMessage());
            }
        }

        /// <summary>
        /// Records the file size and only the name part of the path, then opens a buffered stream
        /// over the file.
        /// </summary>
        public MNSXMLFile(string filename, MNSFormatCache mnsFormatCache)
        {
            java.io.File file = new java.io.File(filename);
            this.contentLength = file.length();
            this.filename = file.getName();
            this.importantRequisites = new java.util.HashSet();
            this.mnsFormatCache = mnsFormatCache;
            try
            {
                this.fis = new java.io.FileInputStream(file);
                this.@is = new java.io.BufferedInputStream(this.fis);
            }
            catch (System.Exception ex)
            {
                // A failure to open the file is swallowed, leaving the stream null; parse later
                // reports the missing data instead of the constructor throwing.
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused);
                if (exception == null)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads from memory; no file name is set and fis stays null, so position tracking relies
        /// on the byte-array branch of getCurrentInputPosition.
        /// </summary>
        public MNSXMLFile(byte[] content, MNSFormatCache mnsFormatCache)
        {
            this.importantRequisites = new java.util.HashSet();
            this.mnsFormatCache = mnsFormatCache;
            this.@is = new java.io.ByteArrayInputStream(content);
            this.contentLength = content.Length;
        }

        public static void f()
        {
        }

        /// <summary>
        /// Logs at the locator's current position, or -1/-1 before a locator is known, then throws
        /// so the caller unwinds; in checkDocPeriod the throw lands in its own catch.
        /// </summary>
        public virtual void fatalError(string msg)
        {
            int column = (this.docLocator == null) ? -1 : this.docLocator.getColumnNumber();
            int line = (this.docLocator == null) ? -1 : this.docLocator.getLineNumber();
            this.errorLogger.logFatalError(line, column, msg);
            string exception = msg;
            throw new java.lang.Exception(exception);
        }

        /// <summary>
        /// The script checker sees the tag before it is pushed, so its chain holds only the
        /// ancestors. The text buffer is cleared so it collects only text that follows this start
        /// tag.
        /// </summary>
        public override void startElement(string namespaceURI, string sName, string qName, org.xml.sax.Attributes attrs)
        {
            this.currentTag = sName;
            if ((this.scriptChecker != null) && this.scriptChecker.getImportantTags().contains(sName))
            {
                this.scriptChecker.onOpenTag(sName, this.tagChain, attrs);
            }
            this.tagChain.add(sName);
            this.valueBuilder.setLength(0);
            if (this.importantRequisites.contains(sName))
            {
                this.processStartElement(sName, attrs);
            }
            // A chain of size 1 means the root element just opened, so the declared encoding is
            // checked once per document. The cast assumes the locator supports Locator2. A
            // mismatch is logged as fatal but parsing continues.
            if (this.tagChain.size() <= 1)
            {
                string enc = ((org.xml.sax.ext.Locator2) this.docLocator).getEncoding();
                if (!java.lang.String.instancehelper_equalsIgnoreCase(enc, "windows-1251"))
                {
                    this.errorLogger.logFatalError(1, 1, "Обнаружена кодировка " + enc + ", для XML-документов допускается согласно формату только windows-1251!");
                }
            }
        }

        public override void startPrefixMapping(string prefix, string uri)
        {
            this.namespaces.put(prefix, uri);
        }

        /// <summary>
        /// Overridable hook, empty here, called from endElement for tags in importantRequisites
        /// with the parent name and the element's collected text.
        /// </summary>
        protected internal virtual void processEndElement(string parent, string sName, string value)
        {
        }

        public virtual java.util.List getTagChain()
        {
            return this.tagChain;
        }

        public virtual java.util.Map getNamespaces()
        {
            return this.namespaces;
        }

        public virtual MNSFormatCache getMnsFormatCache()
        {
            return this.mnsFormatCache;
        }

        public virtual void setMnsFormatCache(MNSFormatCache mnsFormatCache)
        {
            this.mnsFormatCache = mnsFormatCache;
        }

        /// <summary>
        /// Returns the element below the top of the stack, e.g. chain [Root, A, B] gives A at index
        /// 1; with one element or none it returns an empty string.
        /// </summary>
        protected internal virtual string getParentTag()
        {
            int s = this.tagChain.size();
            if (s > 1)
            {
                return (string) this.tagChain.get(s - 2);
            }
            return "";
        }

        /// <summary>
        /// Logs an error at the locator position; a second error at the same line and column is
        /// logged at 0/0 and counted instead.
        /// </summary>
        public virtual void error(string msg)
        {
            int column = (this.docLocator == null) ? -1 : this.docLocator.getColumnNumber();
            int line = (this.docLocator == null) ? -1 : this.docLocator.getLineNumber();
            if ((column == this.prevErrorCol) && (line == this.prevErrorRow))
            {
                this.errorLogger.logError(0, 0, msg);
                this.errorCount++;
            }
            else
            {
                this.errorLogger.logError(line, column, msg);
            }
            this.prevErrorCol = column;
            this.prevErrorRow = line;
        }

        /// <summary>
        /// The parent is read before popping, so for chain [Root, A, B] closing B yields parent A.
        /// The text captured covers only what followed the last start or end tag: for
        /// &lt;a&gt;x&lt;b&gt;y&lt;/b&gt;z&lt;/a&gt;, b gets "y" and a gets "z".
        /// </summary>
        public override void endElement(string namespaceURI, string sName, string qName)
        {
            string parent = this.getParentTag();
            string value = this.valueBuilder.toString();
            this.valueBuilder.setLength(0);
            this.currentElementType = null;
            if (this.tagChain.size() > 0)
            {
                // Popping before notifying the script checker means onCloseTag receives the chain
                // without the closed tag, matching what onOpenTag saw.
                this.tagChain.remove(this.tagChain.size() - 1);
            }
            if ((this.scriptChecker != null) && this.scriptChecker.getImportantTags().contains(sName))
            {
                this.scriptChecker.onCloseTag(sName, this.tagChain, value);
            }
            if (this.importantRequisites.contains(sName))
            {
                this.processEndElement(parent, sName, value);
            }
        }

        /// <summary>
        /// SAX may deliver one text node in several chunks, so chunks are appended and joined at
        /// endElement.
        /// </summary>
        public override void characters(char[] buf, int offset, int len)
        {
            this.valueBuilder.append(buf, offset, len);
        }

        public override void warning(org.xml.sax.SAXParseException e)
        {
            int column = e.getColumnNumber();
            int line = e.getLineNumber();
            this.errorLogger.logWarning(line, column, java.lang.Throwable.instancehelper_getLocalizedMessage(e));
        }

        /// <summary>
        /// Uses the locator without a null check, so it must only be called while a parse is
        /// running.
        /// </summary>
        public virtual void warning(string msg)
        {
            int column = this.docLocator.getColumnNumber();
            int line = this.docLocator.getLineNumber();
            this.errorLogger.logWarning(line, column, msg);
        }

        /// <summary>
        /// Handles validation errors from the ValidatorHandler. Repeats at an unchanged position
        /// are logged at 0/0 and counted. Once more than 100 repeats pile up, the thrown
        /// SAXParseException ends the parse and reaches the catch in parse.
        /// </summary>
        public override void error(org.xml.sax.SAXParseException e)
        {
            int column = e.getColumnNumber();
            int line = e.getLineNumber();
            if ((column == this.prevErrorCol) && (line == this.prevErrorRow))
            {
                this.errorLogger.logError(0, 0, java.lang.Throwable.instancehelper_getLocalizedMessage(e));
                this.errorCount++;
            }
            else
            {
                this.errorLogger.logError(line, column, java.lang.Throwable.instancehelper_getLocalizedMessage(e));
            }
            if (this.errorCount > 100)
            {
                string exception = "Слишком много ошибок! Проверка прекращена.";
                throw new org.xml.sax.SAXParseException(exception, null);
            }
            this.prevErrorCol = column;
            this.prevErrorRow = line;
        }

        /// <summary>
        /// Logs the parser's fatal error and rethrows it, which stops reader.parse and reaches the
        /// catch in parse.
        /// </summary>
        public override void fatalError(org.xml.sax.SAXParseException e)
        {
            int column = e.getColumnNumber();
            int line = e.getLineNumber();
            this.errorLogger.logFatalError(line, column, java.lang.Throwable.instancehelper_getLocalizedMessage(e));
            throw e;
        }

        /// <summary>
        /// Returns true only when a format schema exists for the header's KND and version, the year
        /// parses, the period check passes and the period code is allowed. Every failure is logged
        /// as fatal at 0/0 and turns into false rather than an exception.
        /// </summary>
        public virtual bool checkDocPeriod(MNSXML40DocHeader dh)
        {
            try
            {
                com.rennefen.mns.formatchecker.intf.IMNSDocSchema schema = this.mnsFormatCache.getSchema(dh.getKND(), this.version);
                if (schema == null)
                {
                    this.fatalError("Не удалось найти в справочнике период действия формата КНД " + dh.getKND() + " версии " + this.version);
                    return false;
                }
                int year;
                try
                {
                    year = java.lang.Integer.parseInt(dh.periodYear);
                }
                catch (System.Exception exception)
                {
                    java.lang.Exception mappedException = ByteCodeHelper.MapException<java.lang.Exception>(exception, ByteCodeHelper.MapFlags.Unused);
                    if (mappedException == null)
                    {
                        throw;
                    }
                    string errMsg = "Ошибка в годе отчетного периода [" + dh.periodYear + "] (должен быть целым числом)";
                    throw new java.lang.RuntimeException(errMsg);
                }
                // An empty or missing period code is treated as "34" for the allowed-code check
                // below.
                string str = dh.periodCodeFormatXML;
                if ((str == null) || (str.Length == 0))
                {
                    str = "34";
                }
                // The current-date mode checks a one-millisecond window ending now. Otherwise the
                // window is the period start and end derived from the period number, type and
                // year, and code "50" skips the window check entirely.
                if (this.isPeriodCheckedByCurrrentDate)
                {
                    GenericMNSFormChecker.checkFormatPeriodCommon(new java.util.Date(new java.util.Date().getTime() - 1L), new java.util.Date(), schema, this.mnsFormatCache);
                }
                else if (!str.Equals("50"))
                {
                    GenericMNSFormChecker.checkFormatPeriodCommon(com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodStart(dh.getPeriodNum(), dh.getPeriodType(), year), com.rennefen.mns.formatchecker.util.MNSPeriodHelper.getPeriodEnd(dh.getPeriodNum(), dh.getPeriodType(), year), schema, this.mnsFormatCache);
                }
                if (!schema.isPeriodAllowed(str))
                {
                    string allowed;
                    allowed = "";
                    // Joins the allowed codes with commas and no trailing comma, e.g. a set of 21,
                    // 31 and 33 gives "21,31,33" in the set's iteration order.
                    java.util.Set set = schema.getAllowedPeriods();
                    java.util.Iterator it = set.iterator();
                    while (it.hasNext())
                    {
                        string str2 = (string) it.next();
                        allowed = allowed + str2 + (!it.hasNext() ? "" : ",");
                    }
                    string errMsg;
                    // The message quotes the code as written in the header, so an empty code shows
                    // as empty brackets even though "34" was checked.
                    errMsg = "Код периода [" + dh.periodCodeFormatXML + "] не является допустимым для данной формы отчетности. Допустимые коды: " + allowed;
                    throw new java.lang.Exception(errMsg);
                }
            }
            catch (System.Exception exception)
            {
                java.lang.Exception exception3 = ByteCodeHelper.MapException<java.lang.Exception>(exception, ByteCodeHelper.MapFlags.None);
                if (exception3 == null)
                {
                    throw;
                }
                // Logging is itself guarded; if the logger throws, both messages go to standard
                // error so the method can still return false.
                try
                {
                    this.errorLogger.logFatalError(0, 0, exception3.getMessage());
                }
                catch (System.Exception exception2)
                {
                    java.lang.Exception exception6 = ByteCodeHelper.MapException<java.lang.Exception>(exception2, ByteCodeHelper.MapFlags.None);
                    if (exception6 == null)
                    {
                        throw;
                    }
                    java.lang.System.err.println("Не удалось вывести текст ошибки " + exception3.getMessage() + ": " + exception6.getMessage());
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a namespace-aware parser that validates against the given schema and stores it in
        /// saxParser; on failure the stack trace is printed and null returned. parse may later
        /// replace this stored parser.
        /// </summary>
        public virtual javax.xml.parsers.SAXParser getSAXParser(javax.xml.validation.Schema schema)
        {
            javax.xml.parsers.SAXParserFactory factory = javax.xml.parsers.SAXParserFactory.newInstance();
            factory.setNamespaceAware(true);
            factory.setSchema(schema);
            try
            {
                this.saxParser = factory.newSAXParser();
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception == null)
                {
                    throw;
                }
                java.lang.Exception exception2 = exception;
                java.lang.Exception e = exception2;
                e.printStackTrace();
                return null;
            }
            return this.saxParser;
        }

        /// <summary>
        /// Exceptions are caught here, logged as a system error and never rethrown, so callers
        /// learn about failures only through the logger.
        /// </summary>
        public virtual void parse()
        {
            long time = java.lang.System.currentTimeMillis();
            this.tagChain = new java.util.ArrayList();
            string fileInfo = "[КНД и версия не определены]";
            if (this.hr != null)
            {
                fileInfo = "[КНД=" + this.hr.getKnd() + ", ВерсФорм=" + this.hr.getFormatVersionAttr() + ", Версия по периоду=" + this.hr.getFormatVersion() + "]";
            }
            try
            {
                // An explicitly set schema file name wins; otherwise the default name from hr is
                // taken.
                if ((this.schemaFileName == null) || (this.schemaFileName.Length == 0))
                {
                    this.schemaFileName = this.hr.getDefaultSchemaFileName();
                }
                if ((this.schemaFileName == null) || (this.schemaFileName.Length == 0))
                {
                    string exception = "Не удалось определить XSD-схему для проверки данного файла " + fileInfo + ". Возможно, имя файла и содержимое корневых тэгов не позволяют определить его тип, либо период отчетности не входит в диапазоны действия доступных версий XML-форматов.";
                    throw new java.lang.Exception(exception);
                }
                this.schema = this.xsdCache.getSchema(this.schemaFileName);
                if (this.schema == null)
                {
                    string exception = "Не удалось загрузить XSD-схему " + this.schemaFileName + " для документа " + fileInfo + ". Возможно, файл схемы отсутствует в XDesc либо некорректно перечислен в lifespan.xml, обратитесь в Службу Поддержки!";
                    throw new java.lang.Exception(exception);
                }
                // A fresh parser is built when none is stored or when parsing is multithreaded,
                // because SAXParser instances are not safe to share across threads. Otherwise the
                // static shared parser replaces the stored one.
                if ((this.saxParser == null) || MNSXMLFileParser.IsMultiThreaded)
                {
                    javax.xml.parsers.SAXParserFactory factory = javax.xml.parsers.SAXParserFactory.newInstance();
                    factory.setNamespaceAware(true);
                    this.saxParser = factory.newSAXParser();
                }
                else
                    this.saxParser = MNSXMLFile.defaultSAXParser;
                this.scriptChecker = this.xsdCache.getScriptChecker(this.schemaFileName);
                if (this.@is == null)
                {
                    string exception = "Не обнаружен файл с данными!";
                    throw new java.lang.Exception(exception);
                }
                // The reader feeds the ValidatorHandler, which validates and forwards events and
                // errors to this object, so the parser itself needs no schema.
                this.vh = this.schema.newValidatorHandler();
                this.vh.setErrorHandler(this);
                this.vh.setContentHandler(this);
                org.xml.sax.XMLReader reader = this.saxParser.getXMLReader();
                // External general and parameter entities are turned off, so the document cannot
                // pull in content from outside the input stream.
                reader.setFeature("http://xml.org/sax/features/external-general-entities", false);
                reader.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
                reader.setContentHandler(this.vh);
                // Errors raised by the reader itself go to a separate handler, while validation
                // errors come to this object.
                reader.setErrorHandler(new MNSXMLErrorHandler());
                org.xml.sax.InputSource src = new org.xml.sax.InputSource(this.@is);
                // The script checker is given the logger and this file, and is entered before any
                // element event so its callbacks run inside that context.
                if (this.scriptChecker != null)
                {
                    this.scriptChecker.setLogger(this.errorLogger);
                    this.scriptChecker.setXmlFile(this);
                    this.scriptChecker.enterContext();
                    this.scriptChecker.onStartChecking();
                }
                reader.parse(src);
                // onFinishChecking runs only when the whole document parsed without an exception.
                if (this.scriptChecker != null)
                {
                    this.scriptChecker.onFinishChecking();
                }
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception3 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception3 == null)
                    throw;
                java.lang.Exception e = exception3;
                this.errorLogger.logSystemError("Фатальная ошибка разбора XML-файла :" + e.getMessage());
            }
            // exitContext runs after both success and logged failure, pairing with enterContext.
            if (this.scriptChecker != null)
                this.scriptChecker.exitContext();
            // The stream is dropped after one parse, so a second call on the same object reports
            // the missing-data error.
            this.@is = null;
            long finish = java.lang.System.currentTimeMillis();
            if (showStatsMode)
                java.lang.System.@out.println("[PERFORMANCE]Отработка валидирующего парсера: " + (finish - time) + "мс");
        }

        protected internal virtual void processStartElement(string sName, org.xml.sax.Attributes attrs)
        {
        }

        /// <summary>
        /// Returns the attribute value, or an empty string when it is absent or the lookup throws.
        /// </summary>
        public static string getAttrValueSafe(org.xml.sax.Attributes attrs, string key)
        {
            try
            {
                string value = attrs.getValue(key);
                if (value == null)
                {
                    value = "";
                }
                return value;
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused);
                if (exception == null)
                {
                    throw;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the attribute parsed as an int, with 0 for a missing value, a failing lookup or
        /// unparsable text: "12" gives 12, "abc" gives 0.
        /// </summary>
        public static int getAttrIntValueSafe(org.xml.sax.Attributes attrs, string key)
        {
            string txt;
            try
            {
                txt = attrs.getValue(key);
                if (txt == null)
                {
                    return 0;
                }
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused);
                if (exception == null)
                {
                    throw;
                }
                return 0;
            }
            try
            {
                return java.lang.Integer.parseInt(txt);
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception2 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused);
                if (exception2 == null)
                {
                    throw;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same as the two-argument form, but returns defaultValue instead of 0 in every fallback
        /// case.
        /// </summary>
        public static int getAttrIntValueSafe(org.xml.sax.Attributes attrs, string key, int defaultValue)
        {
            string txt;
            try
            {
                txt = attrs.getValue(key);
                if (txt == null)
                {
                    return defaultValue;
                }
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused);
                if (exception == null)
                {
                    throw;
                }
                return defaultValue;
            }
            try
            {
                return java.lang.Integer.parseInt(txt);
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception2 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused);
                if (exception2 == null)
                {
                    throw;
                }
            }
            return defaultValue;
        }

        public virtual javax.xml.validation.Schema getSchema()
        {
            return this.schema;
        }

        public virtual void setSchema(javax.xml.validation.Schema schema)
        {
            this.schema = schema;
        }

        public virtual string getSchemaFileName()
        {
            return this.schemaFileName;
        }

        public virtual void setSchemaFileName(string schemaFileName)
        {
            this.schemaFileName = schemaFileName;
        }

        public virtual org.xml.sax.Locator getDocLocator()
        {
            return this.docLocator;
        }

        /// <summary>
        /// Called by the SAX pipeline before element events; the locator supplies positions for
        /// error, warning and fatalError and the encoding check in startElement.
        /// </summary>
        public override void setDocumentLocator(org.xml.sax.Locator loc)
        {
            this.docLocator = loc;
        }

        public virtual MNSXMLCheckerLoggerIntf getErrorLogger()
        {
            return this.errorLogger;
        }

        public virtual void setErrorLogger(MNSXMLCheckerLoggerIntf errorLogger)
        {
            this.errorLogger = errorLogger;
        }

        public virtual XSDSchemaCache getXsdCache()
        {
            return this.xsdCache;
        }

        public virtual void setXsdCache(XSDSchemaCache xsdCache)
        {
            this.xsdCache = xsdCache;
        }

        /// <summary>
        /// For in-memory input the offset is total minus remaining, e.g. 1000 bytes with 250
        /// available gives 750. For a file it is the channel position, which runs ahead of the
        /// parser by whatever the buffered stream has read in advance. Exceptions yield 0.
        /// </summary>
        public virtual long getCurrentInputPosition()
        {
            if (this.@is is java.io.ByteArrayInputStream)
            {
                return (this.contentLength - ((java.io.ByteArrayInputStream) this.@is).available());
            }
            try
            {
                return this.fis.getChannel().position();
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused);
                if (exception == null)
                {
                    throw;
                }
            }
            return 0L;
        }
    }
}
