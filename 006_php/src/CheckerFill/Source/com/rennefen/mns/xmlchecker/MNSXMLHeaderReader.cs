/*
 * Reads only the opening part of a tax-report XML document with a SAX parser, collecting header
 * values such as the document code (knd), format version, reporting period, taxpayer and signer
 * identifiers, and picks an XSD schema name from an MNSFormatCache. A parseHeaders overload opens
 * the input and hands it to the parser with this object as the handler. startElement fills fields
 * from attributes and endElement fills them from element text, while both keep the open-element
 * stack in parents. Reading ends early when a SAXException carrying STOPPED_OK is thrown, and
 * parseHeaders counts that as success. Between calls only the parser is reset, so fields keep
 * their values from earlier parses.
 */
using com.rennefen.mns.formatchecker;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.util;
using java.io;
using java.lang;
using java.text;
using java.util;
using javax.xml.parsers;
using org.xml.sax;
using org.xml.sax.helpers;

namespace com.rennefen.mns.xmlchecker
{
	/// <summary>
	/// SAX handler whose state is spread over the protected fields below; subclasses can read more
	/// values through the processExtraStartElement and processExtraEndElement hooks.
	/// </summary>
	public class MNSXMLHeaderReader : DefaultHandler
	{
		/// <summary>
		/// Stack of local names of the currently open elements. startElement pushes after handling
		/// an element and endElement pops, so getParent inside startElement returns the enclosing
		/// element.
		/// </summary>
		protected internal List parents = new ArrayList();
		/// <summary>
		/// Stays null until the first startElement call, and that null test is how the root element
		/// is recognised.
		/// </summary>
		protected internal string rootElement = null;
		protected internal string defaultSchemaFileName = null;
		protected internal string idFile = "";
		protected internal Date fileDate = null;
		private Date docDate = null;
		protected internal string docTypeInfo = "";
		/// <summary>
		/// Empty until a Документ/ОписПерСвед element or an НДФЛ2 root supplies it. The early-stop
		/// check in startElement needs it to be non-empty.
		/// </summary>
		protected internal string knd = "";
		protected internal string typeInfo = "";
		private string index = "";
		/// <summary>
		/// Starts as a copy of formatVersionAttr and may later be replaced by a schema lookup or by
		/// ВерсФорм element text. formatVersionAttr keeps the root attribute as it was read.
		/// </summary>
		protected internal string formatVersion = "";
		protected internal string formatVersionAttr = "";
		protected internal string taxcode = "";
		protected internal string periodCode = "";

		protected internal string periodYear = "";
		protected internal string corrNum = "";
		protected internal string inn = "";
		protected internal string kpp = "";
		protected internal string senderINN = "";
		protected internal string payerName = "";
		protected internal string signerFIO = "";
		protected internal string signerFIOInPodpTag = "";
		protected internal string signerType = "";
		protected internal string senderType = "";
		protected internal string payerType = "";
		protected internal string docPredst = "";
		/// <summary>
		/// Holds character data and is cleared at every element start and end, so an element's text
		/// is whatever arrived after the last tag event.
		/// </summary>
		protected internal StringBuilder valueBuilder = new StringBuilder();
		/// <summary>
		/// Parsing stops when an element with this local name opens. The special value "NEXTTAG"
		/// makes it stop at whichever element opens next.
		/// </summary>
		protected internal string stopTag = "Файл";
		protected internal MNSFormatCache formatCache = null;
		/// <summary>
		/// Header built from the Документ attributes when the schema is resolved there. Later steps
		/// fill in its correction number and payer INN/KPP.
		/// </summary>
		internal MNSXML40DocHeader currentDoc = null;
		/// <summary>
		/// When true, schema lookups that fail return quietly instead of throwing a SAXException.
		/// </summary>
		protected internal bool ignoreSPPDFErrors = false;
		public bool NDFL2011Mode = false;
		public bool isPeriodForcedTo99 = false;
		/// <summary>
		/// Period bounds default to the construction time and are replaced by defineDocPeriod.
		/// </summary>
		protected internal Date start = new Date();
		protected internal Date end = new Date();
		/// <summary>
		/// The early stop in startElement happens only while this is true.
		/// </summary>
		protected internal bool readHeaderOnly = true;
		/// <summary>
		/// Read through getExtraValue and getExtraValues; nothing shown here writes to it.
		/// </summary>
		protected internal HashMap extraValues = new HashMap();

		/// <summary>
		/// Shared dd.MM.yyyy formatter, used for file dates and for period dates in error messages.
		/// </summary>
		protected internal SimpleDateFormat sdf = new SimpleDateFormat("dd.MM.yyyy");

		protected internal string DocumentTag = "Документ";

		/// <summary>
		/// When true, a failed schema lookup for an explicit version is rethrown instead of being
		/// given a placeholder schema name.
		/// </summary>
		protected internal bool isXsdSchemaNeeded = false;

		/// <summary>
		/// Null if the constructor could not build the parser; every parseHeaders call then returns
		/// false.
		/// </summary>
		protected internal SAXParser saxParser;

		protected internal string errorMsg;

		/// <summary>
		/// Used to end parsing early; it is recognised by string equality on the exception message.
		/// </summary>
		public const string STOPPED_OK = "STOPPED ОК";

		/// <summary>
		/// Returns true when parsing reaches the end of the document or ends on the STOPPED_OK
		/// marker. Any other exception gives false and leaves a message in errorMsg.
		/// </summary>
		public virtual bool parseHeaders(InputStream inputStream)
		{
			if (this.saxParser == null)
			{
				return false;
			}
			bool result = true;
			try
			{
				// Clears the parser's leftover state so the same parser can be reused for the next
				// document.
				this.saxParser.reset();
				this.saxParser.parse(inputStream, this);
			}
			catch (System.Exception ex)
			{
				this.errorMsg = Throwable.instancehelper_getMessage(ex);
				if (!this.errorMsg.Equals(STOPPED_OK))
				{
					// Adds at most three stack frames: count reaches 3 after the third frame and
					// the loop breaks.
					int count = 0;
					StackTraceElement[] stackTrace = Throwable.instancehelper_getStackTrace(ex);
					for (int i = 0; i < stackTrace.Length; i++)
					{
						StackTraceElement stackTraceElement = stackTrace[i];
						this.errorMsg = this.errorMsg + " в " + stackTraceElement.ToString() + "\r\n";
						count++;
						if (count > 2)
						{
							break;
						}
					}
					this.errorMsg = "Общая ошибка: " + this.errorMsg;
				}
				if (this.errorMsg == null)
				{
					this.errorMsg = "Общая ошибка (null) XML-парсера.";
				}
				// Here the parse was interrupted, so it succeeds only when the interruption was
				// the stop marker.
				result = this.errorMsg.Equals(STOPPED_OK);
				if (!result)
				{
					java.lang.System.@out.println(this.errorMsg);
				}
			}
			// The stream is closed once the parser has run, whether it succeeded or failed, and
			// close errors are ignored.
			try
			{
				inputStream.close();
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Turns a missing attribute into "" so callers can test Length and Equals without null
		/// checks.
		/// </summary>
		protected internal static string getAttrValue(Attributes attrs, string attrName)
		{
			string text = attrs.getValue(attrName);
			if (text == null)
			{
				text = "";
			}
			return text;
		}

		/// <summary>
		/// Called once, when the root opens, after formatVersion has been copied from ВерсФорм. For
		/// example "5.01" or "" gives Подписант, "4.xx" gives ОписПерСвед, "1.xx" gives Документ,
		/// and any other leading digit keeps the current value. An НДФЛ2 root or NDFL2011Mode then
		/// overrides this with ФизЛицо or ПолучДох, depending on whether ВерсФорм is present.
		/// </summary>
		protected internal virtual void setStopTag()
		{
			if (!this.NDFL2011Mode)
			{
				if (this.formatVersion.Length == 0 || this.formatVersion.StartsWith("5"))
				{
					this.stopTag = "Подписант";
				}
				else if (this.formatVersion.StartsWith("4"))
				{
					this.stopTag = "ОписПерСвед";
				}
				else if (this.formatVersion.StartsWith("1"))
				{
					this.stopTag = "Документ";
				}
			}
			if (this.rootElement.Equals("НДФЛ2") || this.NDFL2011Mode)
			{
				if (this.formatVersionAttr.Length == 0)
				{
					this.stopTag = "ФизЛицо";
				}
				else
				{
					this.stopTag = "ПолучДох";
				}
			}
		}

		/// <summary>
		/// Returns "" when no element is open.
		/// </summary>
		protected internal virtual string getParent()
		{
			if (!this.parents.isEmpty())
			{
				return (string)this.parents.get(this.parents.size() - 1);
			}
			return "";
		}

		/// <summary>
		/// Returns null for both a missing and an unparsable attribute. A new formatter is made on
		/// each call, and its default lenient parsing lets out-of-range day or month values roll
		/// over.
		/// </summary>
		protected internal static Date getSafeDateAttrValue(Attributes attrs, string attrName)
		{
			string text = attrs.getValue(attrName);
			if (text == null)
			{
				return null;
			}
			try
			{
				SimpleDateFormat simpleDateFormat = new SimpleDateFormat("dd.MM.yyyy");
				return ((DateFormat)simpleDateFormat).parse(text);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Sets start and end from the document's period number, period type and year through
		/// MNSPeriodHelper. Any failure, including a non-integer year, is rethrown as a
		/// RuntimeException carrying only its message. The one exception is knd "1165034", where
		/// the error is swallowed and start and end keep their earlier values.
		/// </summary>
		protected internal virtual void defineDocPeriod(MNSXML40DocHeader doc)
		{
			try
			{
				int year;
				try
				{
					year = Integer.parseInt(doc.periodYear);
				}
				catch (Exception)
				{
					throw new RuntimeException("Ошибка в годе отчетного периода [" + doc.periodYear + "] (должен быть целым числом)");
				}
				this.start = MNSPeriodHelper.getPeriodStart(doc.getPeriodNum(), doc.getPeriodType(), year);
				this.end = MNSPeriodHelper.getPeriodEnd(doc.getPeriodNum(), doc.getPeriodType(), year);
			}
			catch (System.Exception ex)
			{
				if (!this.knd.Equals("1165034"))
				{
					throw new RuntimeException(Throwable.instancehelper_getMessage(ex));
				}
			}
		}

		/// <exception cref="SAXException"></exception>
		public virtual void guessSchemaNameCode99(string knd)
		{
			// Resolves the schema from the explicit ВерсФорм for period codes 50 or 99 or a forced
			// period. A lookup exception is treated as not found. A schema version qualifies when
			// its first character is '1' or at least '4', so "5.01" and "1.00" pass and "3.00"
			// does not.
			IMNSDocSchema imnsdocSchema = null;
			try
			{
				imnsdocSchema = this.formatCache.getSchema(knd, this.formatVersionAttr);
			}
			catch (Exception)
			{
			}
			bool found = false;
			if (imnsdocSchema != null)
			{
				string text = imnsdocSchema.getVersion();
				if (text[0] >= '4' || text[0] == '1')
				{
					this.formatVersion = this.formatVersionAttr;
					this.defaultSchemaFileName = imnsdocSchema.getXsdSchemaName();
					found = true;
				}
			}
			// With no qualifying schema this throws, unless ignoreSPPDFErrors is set, in which
			// case it returns without changing formatVersion.
			if (!found)
			{
				if (this.ignoreSPPDFErrors)
				{
					return;
				}
				throw new SAXException("Не удалось найти схему для документа КНД " + knd + ", версия формата " + this.formatVersionAttr);
			}
			else if (this.isPeriodForcedTo99 && !this.ignoreSPPDFErrors)
			{
				Date date = new Date();
				if ((!this.ignoreSPPDFErrors && date.before(imnsdocSchema.getStart())) || date.after(imnsdocSchema.getFinish()))
				{
					throw new SAXException(string.Concat(new string[]
					{
						"Формат КНД ",
						knd,
						" версии ",
						this.formatVersionAttr,
						" по схеме ",
						imnsdocSchema.getXsdSchemaName(),
						" не должен применяться на текущую дату!"
					}));
				}
			}
		}

		/// <exception cref="SAXException"></exception>
		public virtual void guessSchemaName(string knd, Date start, Date end)
		{
			// Asks the cache for the formats that suit the period's end date and keeps the last
			// qualifying one. The exception is a version that formatVersionAttr ends with, which
			// stops the search. For example, with versions "5.01" and "5.02" and attribute "5.02",
			// the second is chosen on a match; with an empty attribute, the last qualifying
			// version wins anyway.
			List list = this.formatCache.findSuitableFormatVersionForPeriod(knd, end, end);
			bool found = false;
			if (list.size() > 0)
			{
				for (int i = 0; i < list.size(); i++)
				{
					string version = ((IMNSDocSchema)list.get(i)).getVersion();
					if (version.Length != 0 && (version[0] >= '4' || version[0] == '1'))
					{
						this.formatVersion = version;
						this.defaultSchemaFileName = ((IMNSDocSchema)list.get(i)).getXsdSchemaName();
						found = true;
						if (this.formatVersionAttr != null && this.formatVersionAttr.Length != 0 && this.formatVersionAttr.EndsWith(version))
						{
							break;
						}
					}
				}
				// For knd "1151020" with a guessed "5.02" and no ВерсФорм, the guessed version is
				// copied into formatVersionAttr so later version checks see it.
				if (knd.Equals("1151020") && this.formatVersion.Equals("5.02") && this.formatVersionAttr.Length == 0)
				{
					this.formatVersionAttr = this.formatVersion;
				}
				if (!found)
				{
					if (this.ignoreSPPDFErrors)
					{
						return;
					}
					throw new SAXException(string.Concat(new string[]
					{
						"Не удалось найти схему для документа КНД ",
						knd,
						" и периодом отчетности с ",
						((DateFormat)this.sdf).format(start),
						" по ",
						((DateFormat)this.sdf).format(end),
						"."
					}));
				}
			}
			else
			{
				// An empty candidate list behaves like no match: a quiet return when errors are
				// ignored, otherwise a SAXException naming the period.
				if (this.ignoreSPPDFErrors)
				{
					return;
				}
				SimpleDateFormat simpleDateFormat = new SimpleDateFormat("dd.MM.yyyy");
				throw new SAXException(string.Concat(new string[]
				{
					"Не удалось найти схему для документа КНД ",
					knd,
					" и периодом отчетности с ",
					((DateFormat)simpleDateFormat).format(start),
					" по ",
					((DateFormat)simpleDateFormat).format(end)
				}));
			}
		}

		/// <summary>
		/// Hook called from startElement for every element after the built-in handling. It runs
		/// inside that method's try, so its exceptions are wrapped the same way.
		/// </summary>
		protected internal virtual void processExtraStartElement(string name, Attributes attrs)
		{
		}

		/// <summary>
		/// Hook called with the element's text before the buffer is cleared and before the СлЧаст
		/// stop check.
		/// </summary>
		protected internal virtual void processExtraEndElement(string sName, string textValue)
		{
		}

		/// <summary>
		/// The parser is namespace-aware, so the handlers receive local names without prefixes in
		/// sName. External general and parameter entities and external DTD loading are switched
		/// off.
		/// </summary>
		public MNSXMLHeaderReader(MNSFormatCache formatCache)
		{
			this.formatCache = formatCache;
			try
			{
				SAXParserFactory instance = SAXParserFactory.newInstance();
				instance.setNamespaceAware(true);
				instance.setFeature("http://xml.org/sax/features/external-general-entities", false);
				instance.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
				instance.setFeature("http://apache.org/xml/features/nonvalidating/load-external-dtd", false);
				this.saxParser = instance.newSAXParser();
			}
			catch (System.Exception ex)
			{
				java.lang.System.err.println("Не удалось создать парсер заголовка: " + Throwable.instancehelper_getMessage(ex));
				Throwable.instancehelper_printStackTrace(ex);
			}
		}

		public virtual bool parseHeaders(byte[] content)
		{
			ByteArrayInputStream stream = new ByteArrayInputStream(content);
			return this.parseHeaders(stream);
		}

		/// <summary>
		/// If the file cannot be opened, this returns false without setting errorMsg.
		/// </summary>
		public virtual bool parseHeaders(File file)
		{
			FileInputStream stream;
			try
			{
				stream = new FileInputStream(file);
			}
			catch (Exception)
			{
				return false;
			}
			return this.parseHeaders(stream);
		}

		/// <summary>
		/// An error while opening the file sets errorMsg with up to three stack frames, matching
		/// the format used in the stream overload.
		/// </summary>
		public virtual bool parseHeaders(string filename)
		{
			try
			{
				FileInputStream stream = new FileInputStream(new File(filename));
				return this.parseHeaders(stream);
			}
			catch (System.Exception ex)
			{
				this.errorMsg = Throwable.instancehelper_getMessage(ex);
				int count = 0;
				StackTraceElement[] stackTrace = Throwable.instancehelper_getStackTrace(ex);
				for (int i = 0; i < stackTrace.Length; i++)
				{
					StackTraceElement stackTraceElement = stackTrace[i];
					this.errorMsg = this.errorMsg + " в " + stackTraceElement.ToString() + "\r\n";
					count++;
					if (count > 2)
					{
						break;
					}
				}
				this.errorMsg = "Общая ошибка: " + this.errorMsg;
				return false;
			}
		}

		/// <exception cref="SAXException"></exception>
		public override void startElement(string namespaceURI, string sName, string qName, Attributes attrs)
		{
			try
			{
				// Discards text collected before this element opened.
				this.valueBuilder.setLength(0);
				if (this.rootElement == null)
				{
					this.rootElement = sName;
					if (this.defaultSchemaFileName == null)
					{
						this.defaultSchemaFileName = "";
					}
					// ТипИнфо takes precedence, and ТипИнф is read only when ТипИнфо is absent or
					// empty.
					this.typeInfo = attrs.getValue("ТипИнфо");
					if (this.typeInfo == null || this.typeInfo.Length == 0)
					{
						this.typeInfo = attrs.getValue("ТипИнф");
					}
					this.formatVersionAttr = attrs.getValue("ВерсФорм");
					if (this.formatVersionAttr == null)
					{
						this.formatVersionAttr = "";
					}
					this.formatVersion = this.formatVersionAttr;
					string attrValue = MNSXMLHeaderReader.getAttrValue(attrs, "КодНО");
					if (attrValue.Length > 0)
					{
						this.taxcode = attrValue;
					}
					// Must come after rootElement and formatVersion are set, because setStopTag
					// reads both.
					this.setStopTag();
					// An НДФЛ2 root gets its knd here, which lets the stop check succeed even
					// without a Документ element.
					if (this.rootElement.Equals("НДФЛ2"))
					{
						this.knd = "1151078";
					}
					this.idFile = MNSXMLHeaderReader.getAttrValue(attrs, "ИдФайл");
				}
				else if (sName.Equals("СвОтпрЮЛ") || sName.Equals("ОтпрЮЛ"))
				{
					this.senderINN = MNSXMLHeaderReader.getAttrValue(attrs, "ИННЮЛ");
				}
				else if (sName.Equals("СвОтпрФЛ") || sName.Equals("ОтпрФЛ"))
				{
					this.senderINN = MNSXMLHeaderReader.getAttrValue(attrs, "ИННФЛ");
				}
				else if (sName.Equals("СвНП"))
				{
					this.payerType = MNSXMLHeaderReader.getAttrValue(attrs, "ПрНП");
					// Concatenates the legal-entity and individual INN attributes, of which
					// normally one is present. inn is replaced only if the result is non-empty,
					// and the organisation name is taken only with a 9-character КПП.
					string text = new StringBuilder().append(MNSXMLHeaderReader.getAttrValue(attrs, "ИННЮЛ")).append(MNSXMLHeaderReader.getAttrValue(attrs, "ИННФЛ")).toString();
					if (text.Length != 0)
					{
						this.inn = text;
						this.kpp = MNSXMLHeaderReader.getAttrValue(attrs, "КПП");
						if (this.kpp.Length == 9)
						{
							this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "НаимОрг");
						}
					}
				}
				else if (sName.Equals("НПЮЛ") || sName.Equals("СвНАЮЛ"))
				{
					this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННЮЛ");
					this.kpp = MNSXMLHeaderReader.getAttrValue(attrs, "КПП");
					this.payerName = MNSXMLHeaderReader.getAttrValue(attrs, "НаимОрг");
				}
				else if (sName.Equals("НПФЛ") || sName.Equals("СведФЛ1") || sName.Equals("СвНАФЛ"))
				{
					this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННФЛ");
					this.kpp = "";
					// Builds the name from attributes only when no name has been set yet. Trim
					// removes the separators when parts are missing, so parts "A", "", "" give
					// "A".
					if (this.payerName.Length == 0 && sName.Equals("НПФЛ"))
					{
						this.payerName = new StringBuilder().append(MNSXMLHeaderReader.getAttrValue(attrs, "Фамилия")).append(" ").append(MNSXMLHeaderReader.getAttrValue(attrs, "Имя")).append(" ").append(MNSXMLHeaderReader.getAttrValue(attrs, "Отчество")).toString();
						this.payerName = this.payerName.Trim();
					}
				}
				else if (sName.Equals("НПИП"))
				{
					this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННИП");
					if (this.inn.Length == 0)
					{
						this.inn = MNSXMLHeaderReader.getAttrValue(attrs, "ИННФЛ");
					}
					this.kpp = "";
				}
				else if ((sName.Equals("ФИОФЛ") || sName.Equals("ФИОИП") || sName.Equals("ФИО")) && (this.getParent().Equals("НПФЛ") || this.getParent().Equals("НПИП")) && this.payerName.Length == 0)
				{
					this.payerName = new StringBuilder().append(MNSXMLHeaderReader.getAttrValue(attrs, "Фамилия")).append(" ").append(MNSXMLHeaderReader.getAttrValue(attrs, "Имя")).append(" ").append(MNSXMLHeaderReader.getAttrValue(attrs, "Отчество")).toString();
					this.payerName = this.payerName.Trim();
				}
				else if (sName.Equals(this.DocumentTag) || sName.Equals("ОписПерСвед"))
				{
					string kndAttr = attrs.getValue("КНД");
					if (kndAttr != null)
					{
						this.knd = kndAttr;
					}
					// When both are present, ОтчетГод overrides ГодПериодОтч, just as Период later
					// overrides ПериодОтч.
					string yearAttr = attrs.getValue("ГодПериодОтч");
					if (yearAttr != null)
					{
						this.periodYear = yearAttr;
					}
					string reportYearAttr = attrs.getValue("ОтчетГод");
					if (reportYearAttr != null)
					{
						this.periodYear = reportYearAttr;
					}
					this.index = MNSXMLHeaderReader.getAttrValue(attrs, "Индекс");
					if (this.knd == null)
					{
						this.knd = "";
					}
					// If both knd and the year are still empty, the year defaults to the previous
					// calendar year (Calendar field 1 is YEAR) and the period code to "34".
					if (this.knd == null || this.knd.Length == 0 && (this.periodYear == null || this.periodYear.Length == 0))
					{
						GregorianCalendar calendar = new GregorianCalendar();
						calendar.add(1, -1);
						this.periodYear = "" + calendar.get(1);
						this.periodCode = "34";
					}
					else if (this.knd.Equals("1176004") || this.knd.Equals("1110017") || this.knd.Equals("1151091"))
					{
						if (this.periodYear == null || this.periodYear.Length == 0)
						{
							GregorianCalendar currentCalendar = new GregorianCalendar();
							this.periodYear = "" + currentCalendar.get(1);
							this.periodCode = "34";
							if (this.knd.Equals("1110017"))
							{
								this.stopTag = "СвКонтракт1";
							}
						}
					}
					this.docDate = MNSXMLHeaderReader.getSafeDateAttrValue(attrs, "ДатаДок");
					string periodAttr = attrs.getValue("ПериодОтч");
					if (periodAttr != null)
					{
						this.periodCode = periodAttr;
					}
					periodAttr = attrs.getValue("Период");
					if (periodAttr != null)
					{
						this.periodCode = periodAttr;
					}
					string corrAttr;
					// The correction number comes from ВидДок for format 4.x and from НомКорр
					// otherwise.
					if (this.formatVersionAttr.StartsWith("4"))
					{
						corrAttr = attrs.getValue("ВидДок");
					}
					else
					{
						corrAttr = attrs.getValue("НомКорр");
					}
					if (corrAttr != null)
					{
						this.corrNum = corrAttr;
					}
					string docTaxcode = MNSXMLHeaderReader.getAttrValue(attrs, "КодНО");
					if (docTaxcode.Length > 0)
					{
						this.taxcode = docTaxcode;
					}
					if (this.knd == null)
					{
						this.knd = "";
					}
					// Fallback order for knd: the КНД attribute, then Индекс, then the root's
					// ТипИнфо/ТипИнф unless the root is Файл.
					if (this.knd.Length == 0 && this.index.Length != 0)
					{
						this.knd = this.index;
					}
					if (this.knd == null || this.knd.Length == 0)
					{
						if (!this.rootElement.Equals("Файл") && this.typeInfo != null)
						{
							this.knd = this.typeInfo;
						}
					}
					// Schema resolution for empty, 5.x or 1.x versions happens once, while
					// defaultSchemaFileName (set to "" at the root) is still empty.
					// defineDocPeriod runs first and may throw. After that, an explicit version is
					// looked up directly, period 50/99 or a forced period goes to
					// guessSchemaNameCode99, and anything else is matched by period dates.
					if (this.knd != null && this.knd.Length != 0 && (this.formatVersionAttr.Equals("") || this.formatVersionAttr.StartsWith("5") || this.formatVersionAttr.StartsWith("1")) && this.defaultSchemaFileName.Length == 0)
					{
						MNSXML40DocHeader docHeader = new MNSXML40DocHeader();
						docHeader.setDocParams(attrs);
						this.defineDocPeriod(docHeader);
						this.currentDoc = docHeader;
						if (this.formatVersionAttr.Length != 0)
						{
							try
							{
								IMNSDocSchema schema = this.formatCache.getSchema(this.knd, this.formatVersionAttr);
								this.formatVersion = this.formatVersionAttr;
								this.defaultSchemaFileName = schema.getXsdSchemaName();
							}
							catch (Exception)
							{
								// When a schema is not required, an unknown version is kept and
								// given a placeholder schema name.
								if (this.isXsdSchemaNeeded)
								{
									throw;
								}
								this.formatVersion = this.formatVersionAttr;
								this.defaultSchemaFileName = "[отсутствует в lifespan.xml]";
							}
						}
						else if (docHeader.getPeriodNum() == 50 || docHeader.getPeriodNum() == 99 || this.isPeriodForcedTo99)
						{
							this.guessSchemaNameCode99(this.knd);
						}
						else
						{
							this.guessSchemaName(this.knd, this.start, this.end);
						}
						// Moving the stop tag lets parsing continue to НДФЛ3, where the correction
						// number is read.
						if (this.knd.Equals("1151020"))
						{
							this.stopTag = "НДФЛ3";
						}
					}
					else if (this.knd != null && this.knd.Length != 0 && this.formatVersionAttr.StartsWith("4"))
					{
						// Format 4.x is looked up by its version, and a failure is wrapped unless
						// errors are ignored.
						try
						{
							this.defaultSchemaFileName = this.formatCache.getSchema(this.knd, this.formatVersion).getXsdSchemaName();
						}
						catch (Exception schemaError)
						{
							if (!this.ignoreSPPDFErrors)
							{
								throw new SAXException(schemaError.getMessage(), schemaError);
							}
						}
					}
				}
				else if (sName.Equals("НДФЛ3"))
				{
					// Stores the attribute value plus one in currentDoc, so "0" becomes 1. This
					// relies on currentDoc having been set by an earlier Документ element, and a
					// non-numeric value ends up as a SAXException.
					string corrValue = attrs.getValue("НомКорр");
					if (corrValue != null)
					{
						this.corrNum = corrValue;
						this.currentDoc.setCorrNum(Integer.parseInt(this.corrNum) + 1);
					}
					string taxcodeValue = attrs.getValue("КодНО");
					if (taxcodeValue != null)
					{
						this.taxcode = taxcodeValue;
					}
				}
				else if (sName.Equals("ФИО"))
				{
					string parent = this.getParent();
					if (parent.Equals("Подписант"))
					{
						// The signer's name is kept comma-separated ("F,I,O" order), unlike the
						// space-separated payer names.
						this.signerFIO = new StringBuilder().append(MNSXMLHeaderReader.getAttrValue(attrs, "Фамилия")).append(",").append(MNSXMLHeaderReader.getAttrValue(attrs, "Имя")).append(",").append(MNSXMLHeaderReader.getAttrValue(attrs, "Отчество")).toString();
						this.signerFIOInPodpTag = this.signerFIO;
					}
					else if (parent.Equals("СвНП") || parent.Equals("НПФЛ"))
					{
						this.payerName = new StringBuilder().append(MNSXMLHeaderReader.getAttrValue(attrs, "Фамилия")).append(" ").append(MNSXMLHeaderReader.getAttrValue(attrs, "Имя")).append(" ").append(MNSXMLHeaderReader.getAttrValue(attrs, "Отчество")).toString().Trim();
					}
				}
				else if (sName.Equals("Подписант"))
				{
					this.signerType = MNSXMLHeaderReader.getAttrValue(attrs, "ПрПодп");
				}
				else if (sName.Equals("СвОтпр"))
				{
					this.senderType = MNSXMLHeaderReader.getAttrValue(attrs, "ПрОтпр");
				}
				// Subclass hook; it runs for every element, including the root.
				this.processExtraStartElement(sName, attrs);
			}
			catch (Exception ex)
			{
				// RuntimeExceptions keep only their message, while others also get the first stack
				// frame. The stop marker thrown further down is outside this try and is not
				// rewrapped.
				StackTraceElement[] stackTrace = ex.getStackTrace();
				if (ex is RuntimeException)
				{
					throw new SAXException("Ошибка при разборе реквизита (открытие тэга) " + sName + ": " + ex.getMessage(), ex);
				}
				throw new SAXException("Ошибка при разборе реквизита (открытие тэга) " + sName + ": " + ex.getMessage() + " в " + stackTrace[0].ToString(), ex);
			}
			// Pushed only after handling, so getParent above saw the enclosing element.
			this.parents.add(sName);
			// Stops only once a knd is known. If the stop tag opens before knd is set, reading
			// simply continues.
			if (this.readHeaderOnly && this.knd.Length != 0 && (sName.Equals(this.stopTag) || this.stopTag.Equals("NEXTTAG")))
			{
				if (sName.Equals("Подписант"))
				{
					// A ДокПредст of "1" with a 12-character INN makes the payer's name the
					// signer's name. Switching to "NEXTTAG" then lets the next element be handled
					// by the branches above before parsing stops.
					this.docPredst = MNSXMLHeaderReader.getAttrValue(attrs, "ДокПредст");
					if (this.docPredst.Equals("1") && this.inn.Length == 12)
					{
						this.signerFIO = this.payerName;
					}
					this.stopTag = "NEXTTAG";
				}
				else
				{
					// Before stopping, the payer INN and KPP collected so far are copied into the
					// document header.
					if (this.currentDoc != null)
					{
						this.currentDoc.setPayerINN(this.inn);
						this.currentDoc.setPayerKPP(this.kpp);
					}
					throw new SAXException(STOPPED_OK);
				}
			}
		}

		public override void characters(char[] buf, int offset, int len)
		{
			// The parser may deliver one text node in several chunks, so the chunks are appended
			// rather than assigned.
			this.valueBuilder.append(buf, offset, len);
		}

		/// <exception cref="SAXException"></exception>
		public override void @error(SAXParseException e)
		{
			// Rethrowing recoverable parse errors makes them abort parsing instead of being
			// skipped.
			throw e;
		}

		/// <exception cref="SAXException"></exception>
		public override void endElement(string namespaceURI, string sName, string qName)
		{
			try
			{
				if (!this.parents.isEmpty())
				{
					this.parents.remove(this.parents.size() - 1);
				}
				// The text is read before the buffer is cleared, for both the hook and the fields
				// below.
				string textValue = this.valueBuilder.toString();
				this.processExtraEndElement(sName, textValue);
				this.valueBuilder.setLength(0);
				// Closing СлЧаст ends parsing whatever readHeaderOnly holds.
				if (sName.Equals("СлЧаст"))
				{
					throw new SAXException(STOPPED_OK);
				}
				// These branches read header values that are written as element text rather than
				// as attributes.
				if (sName.Equals("GUID") || sName.Equals("НомФайл"))
				{
					this.idFile = textValue;
				}
				else if (sName.Equals("Дата") || sName.Equals("ДатаФайл"))
				{
					try
					{
						// An unparsable date leaves fileDate unchanged.
						this.fileDate = ((DateFormat)this.sdf).parse(textValue);
					}
					catch (Exception)
					{
					}
				}
				else if (sName.Equals("ТипИнф"))
				{
					this.docTypeInfo = textValue;
				}
				else if (sName.Equals("ВерсФорм"))
				{
					this.formatVersion = textValue;
				}
				else if (sName.Equals("ИдПол"))
				{
					this.taxcode = textValue;
				}
				else if (sName.Equals("ИННФЛ") || sName.Equals("ИННЮЛ"))
				{
					// Text values fill inn, kpp and payerName only when they are still empty, so
					// values taken earlier from attributes win.
					if (this.inn == null || this.inn.Length == 0)
					{
						this.inn = textValue;
					}
				}
				else if (sName.Equals("КПП"))
				{
					if (this.kpp == null || this.kpp.Length == 0)
					{
						this.kpp = textValue;
					}
				}
				else if (sName.Equals("НаимОрг") && (this.payerName == null || this.payerName.Length == 0))
				{
					this.payerName = textValue;
				}
			}
			catch (Exception ex)
			{
				// Lets the СлЧаст stop marker through unwrapped, so parseHeaders still recognises
				// it by its message.
				if (ex.getMessage().Equals(STOPPED_OK))
				{
					throw new SAXException(STOPPED_OK);
				}
				StackTraceElement[] stackTrace = ex.getStackTrace();
				if (ex is RuntimeException)
				{
					throw new SAXException("Ошибка при разборе реквизита (закрытие тэга) " + sName + ": " + ex.getMessage(), ex);
				}
				throw new SAXException(string.Concat(new string[]
				{
					"Ошибка при разборе реквизита (закрытие тэга) ",
					sName,
					": ",
					ex.getMessage(),
					" в ",
					stackTrace[0].ToString()
				}), ex);
			}
		}

		public virtual string getRootElement()
		{
			return this.rootElement;
		}

		public virtual string getDefaultSchemaFileName()
		{
			return this.defaultSchemaFileName;
		}

		public virtual string getIdFile()
		{
			return this.idFile;
		}

		public virtual Date getFileDate()
		{
			return this.fileDate;
		}

		public virtual string getDocTypeInfo()
		{
			return this.docTypeInfo;
		}

		public virtual string getFormatVersion()
		{
			return this.formatVersion;
		}

		public virtual string getTaxcode()
		{
			return this.taxcode;
		}

		public virtual string getErrorMsg()
		{
			return this.errorMsg;
		}

		public virtual string getFormatVersionAttr()
		{
			return this.formatVersionAttr;
		}

		public virtual void setFormatVersionAttr(string formatVersionAttr)
		{
			this.formatVersionAttr = formatVersionAttr;
		}

		public virtual string getStopTag()
		{
			return this.stopTag;
		}

		public virtual void setStopTag(string stopTag)
		{
			this.stopTag = stopTag;
		}

		public virtual string getKnd()
		{
			return this.knd;
		}

		public virtual string getCorrNum()
		{
			return this.corrNum;
		}

		public virtual string getTaxpayerINN()
		{
			return this.inn;
		}

		public virtual void setTaxpayerINN(string inn)
		{
			this.inn = inn;
		}

		public virtual string getTaxpayerKPP()
		{
			return this.kpp;
		}

		public virtual string getTaxpayerName()
		{
			return this.payerName;
		}

		public virtual void setKnd(string knd)
		{
			this.knd = knd;
		}

		public virtual string getPeriodCode()
		{
			// An unset period code is reported as "34".
			if (this.periodCode == null || this.periodCode.Length == 0)
			{
				return "34";
			}
			return this.periodCode;
		}

		public virtual void setPeriodCode(string periodCode)
		{
			this.periodCode = periodCode;
		}

		public virtual string getPeriodYear()
		{
			return this.periodYear;
		}

		public virtual void setPeriodYear(string periodYear)
		{
			this.periodYear = periodYear;
		}

		public virtual bool isIgnoreSPPDFErrors()
		{
			return this.ignoreSPPDFErrors;
		}

		public virtual void setIgnoreSPPDFErrors(bool ignoreSPPDFErrors)
		{
			this.ignoreSPPDFErrors = ignoreSPPDFErrors;
		}

		public virtual string getTypeInfo()
		{
			return this.typeInfo;
		}

		public virtual void setTypeInfo(string typeInfo)
		{
			this.typeInfo = typeInfo;
		}

		public virtual string getSignerFIO()
		{
			return this.signerFIO;
		}

		public virtual string getSenderINN()
		{
			return this.senderINN;
		}

		public virtual string getSignerType()
		{
			return this.signerType;
		}

		public virtual string getSenderType()
		{
			return this.senderType;
		}

		public virtual Date getDocDate()
		{
			return this.docDate;
		}

		public virtual string getSignerFIOInPodpTag()
		{
			return this.signerFIOInPodpTag;
		}

		public virtual Date getPeriodStart()
		{
			return this.start;
		}

		public virtual Date getPeriodEnd()
		{
			return this.end;
		}

		public virtual string getPayerType()
		{
			return this.payerType;
		}

		public virtual string getExtraValue(string path)
		{
			string text = (string)this.extraValues.get(path);
			if (text == null)
			{
				return "";
			}
			return text;
		}

		public virtual HashMap getExtraValues()
		{
			// Returns the live map, not a copy.
			return this.extraValues;
		}

		public virtual void forceShallowParsing()
		{
			this.readHeaderOnly = true;
		}

		public virtual string getIndex()
		{
			return this.index;
		}

		public virtual bool isIsXsdSchemaNeeded()
		{
			return this.isXsdSchemaNeeded;
		}

		public virtual void setIsXsdSchemaNeeded(bool isXsdSchemaNeeded)
		{
			this.isXsdSchemaNeeded = isXsdSchemaNeeded;
		}
	}
}
