/*
 * Picks a document class and an XSD schema name for one tax-format XML file, then parses it. The
 * caller hands `parse` a path, and optionally its bytes. An `MNSXMLHeaderReader` reads the file
 * headers. The upper-cased file name and the header's root element and format version then choose
 * a document class through an ordered chain of prefix tests. Each call resets and then sets the
 * shared `doc` and `schemaFileName` fields. After a call, `schemaFileName` holds the schema the
 * document ended up with, and `getCurrentPosition` reports on that same document.
 */
namespace com.rennefen.mns.xmlchecker
{
	using com.rennefen.mns.formatchecker;
	using java.io;

	public class MNSXMLFileParser : global::java.lang.Object
	{
		public static bool IsMultiThreaded = false;

		/// <summary>
		/// Used two ways: during a call it holds a schema override that is applied only when
		/// non-empty, and after the call it holds the document's final schema name.
		/// </summary>
		public string schemaFileName;

		protected internal MNSFormatCache mnsFormatCache;

		/// <summary>
		/// The document from the most recent call, or null after a failed type detection.
		/// </summary>
		protected internal MNSXMLFile doc;

		public MNSXMLFileParser(MNSFormatCache mnsFormatCache)
		{
			this.mnsFormatCache = mnsFormatCache;
			this.schemaFileName = "";
		}

		/// <summary>
		/// Reads the file from disk by passing null content to the full overload.
		/// </summary>
		public virtual MNSXMLFile parse(string filename, MNSXMLCheckerLoggerIntf logger, XSDSchemaCache xsdCache)
		{
			return this.parse(filename, (byte[])null, logger, xsdCache);
		}

		/// <summary>
		/// When `content` is null, the headers and the document are read from the file at
		/// `filename`. Otherwise they come from the bytes, and `filename` serves only for type
		/// detection and naming.
		/// </summary>
		public virtual MNSXMLFile parse(string filename, byte[] content, MNSXMLCheckerLoggerIntf logger, XSDSchemaCache xsdCache)
		{
			java.io.File file = new java.io.File(filename);
			MNSXMLHeaderReader reader = MNSXMLHeaderReaderFactory.createHeaderReader(file.getName(), this.mnsFormatCache);
			reader.setIsXsdSchemaNeeded(true);
			java.io.File file2 = null;
			if (content == null)
			{
				file2 = new java.io.File(filename);
			}
			if (file2 != null)
			{
				reader.parseHeaders(file2);
			}
			else
			{
				reader.parseHeaders(content);
			}
			string rootElement = reader.getRootElement();
			string formatVersion = reader.getFormatVersion();
			MNSXMLCheckerLoggerIntf loggerIntf = logger;
			// Logs the raw format-version attribute next to the resolved version and default
			// schema before the type is chosen, so the message appears even when detection fails.
			loggerIntf.addDiagMsg(new java.lang.StringBuilder().append("ВерсФорм: ").append(reader.formatVersionAttr).append(", по СППДФ: ").append(reader.getFormatVersion()).append(" ").append(reader.getDefaultSchemaFileName()).toString());
			string nSiFType = file.getName();
			if (file2 != null)
			{
				nSiFType = file2.getName();
			}
			// Upper-casing makes prefix matching case-insensitive, e.g. "on_sfakt_x.xml" becomes
			// "ON_SFAKT_X.XML".
			nSiFType = java.lang.String.instancehelper_toUpperCase(nSiFType);
			if (java.lang.String.instancehelper_startsWith(nSiFType, "ON_") || java.lang.String.instancehelper_startsWith(nSiFType, "DP_"))
			{
				reader.isPeriodForcedTo99 = true;
			}
			// Reset here so that values from an earlier call on this instance don't leak into this
			// one.
			this.doc = null;
			this.schemaFileName = "";
			// Branch order matters because the prefixes overlap: "NO_NDFL2_" comes before
			// "NO_NALOG_" and "NO_", and the specific "ON_" forms come before the generic "ON_"
			// branch. The first match wins.
			if (java.lang.String.instancehelper_startsWith(nSiFType, "NO_NDFL2_"))
			{
				if (file2 != null)
				{
					this.doc = new MNSXMLNDFL5File(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new MNSXMLNDFL5File(content, filename, this.mnsFormatCache);
				}
				this.doc.setSchemaFileName(reader.getDefaultSchemaFileName());
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "Файл") && java.lang.String.instancehelper_startsWith(nSiFType, "ON_ZVLRPOK_"))
			{
				if (file2 != null)
				{
					this.doc = new TCZayavFile5(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new TCZayavFile5(content, filename, this.mnsFormatCache);
				}
				this.doc.setSchemaFileName(reader.getDefaultSchemaFileName());
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "Файл") && (java.lang.String.instancehelper_startsWith(nSiFType, "ON_SFAKT_") || java.lang.String.instancehelper_startsWith(nSiFType, "ON_KORSFAKT_") || java.lang.String.instancehelper_startsWith(nSiFType, "DP_")))
			{
				if (file2 != null)
				{
					this.doc = new SFFile5(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new SFFile5(content, filename, this.mnsFormatCache);
				}
				this.doc.setSchemaFileName(reader.getDefaultSchemaFileName());
			}
			else if (java.lang.String.instancehelper_startsWith(nSiFType, "ON_SCHFDOPPOK_") || java.lang.String.instancehelper_startsWith(nSiFType, "ON_KORSCHFDOPPOK_") || java.lang.String.instancehelper_startsWith(nSiFType, "ON_NSCHFDOPPOK_"))
			{
				if (file2 != null)
				{
					this.doc = new KNDInfPokFile(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new KNDInfPokFile(content, filename, this.mnsFormatCache);
				}
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "Файл") && (java.lang.String.instancehelper_startsWith(nSiFType, "UT_") || java.lang.String.instancehelper_startsWith(nSiFType, "SR_") || java.lang.String.instancehelper_startsWith(nSiFType, "ON_") || java.lang.String.instancehelper_startsWith(nSiFType, "NO_PERZV_")))
			{
				if (file2 != null)
				{
					this.doc = new UT229File5(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new UT229File5(content, filename, this.mnsFormatCache);
				}
				this.doc.setSchemaFileName(reader.getDefaultSchemaFileName());
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "Файл") && (java.lang.String.instancehelper_startsWith(nSiFType, "IU_ZAPR_") || java.lang.String.instancehelper_startsWith(nSiFType, "UO_ION_")))
			{
				if (file2 != null)
				{
					this.doc = new IONFile5(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new IONFile5(content, filename, this.mnsFormatCache);
				}
				// A schema is chosen by `formatVersionAttr` only when the document reports none
				// (null or empty). Any version other than the three listed leaves `schemaFileName`
				// empty.
				if (this.doc.getSchemaFileName() == null || java.lang.String.instancehelper_length(this.doc.getSchemaFileName()) == 0)
				{
					if (java.lang.String.instancehelper_equals(reader.formatVersionAttr, "5.01"))
					{
						this.schemaFileName = "IU_ZAPR_1_851_01_05_01_01.xsd";
					}
					else if (java.lang.String.instancehelper_equals(reader.formatVersionAttr, "5.02"))
					{
						this.schemaFileName = "IU_ZAPR_1_851_01_05_02_01.xsd";
					}
					else if (java.lang.String.instancehelper_equals(reader.formatVersionAttr, "5.03"))
					{
						this.schemaFileName = "IU_ZAPR_1_851_01_05_03_01.xsd";
					}
				}
			}
			else if (java.lang.String.instancehelper_startsWith(nSiFType, "NO_NALOG_") || java.lang.String.instancehelper_startsWith(formatVersion, "5"))
			{
				if (file2 != null)
				{
					this.doc = new MNSXMLFile50(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new MNSXMLFile50(content, filename, this.mnsFormatCache);
				}
				this.doc.setSchemaFileName(reader.getDefaultSchemaFileName());
			}
			else if (java.lang.String.instancehelper_startsWith(nSiFType, "NO_"))
			{
				// Finds character code 95 ('_') at or after index 3. For example, "NO_ABC_X.XML"
				// with version "4.01" gives the prefix "NO_ABC_" and the schema "NO_ABC_4.01.xsd".
				// If no underscore follows, `num` is -1, the prefix is empty and the schema is
				// just the version plus ".xsd".
				int num = java.lang.String.instancehelper_indexOf(nSiFType, 95, 3);
				if (file2 != null)
				{
					this.doc = new MNSXMLFile401(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new MNSXMLFile401(content, filename, this.mnsFormatCache);
				}
				string prefix = java.lang.String.instancehelper_substring(nSiFType, 0, num + 1);
				this.doc.setSchemaFileName(new java.lang.StringBuilder().append(prefix).append(formatVersion).append(".xsd").toString());
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "НДФЛ2"))
			{
				if (file2 != null)
				{
					this.doc = new MNSXMLFile(filename, this.mnsFormatCache);
				}
				else
				{
					this.doc = new MNSXMLFile(content, this.mnsFormatCache);
				}
				// An empty version attribute maps to "dohod2005.xsd". An unknown version only
				// prints a message and leaves `schemaFileName` empty.
				if (java.lang.String.instancehelper_equals(reader.getFormatVersionAttr(), ""))
				{
					this.schemaFileName = "dohod2005.xsd";
				}
				else if (java.lang.String.instancehelper_equals(reader.getFormatVersionAttr(), "4.00001"))
				{
					this.schemaFileName = "DOHOD_2NDFL_02.xsd";
				}
				else
				{
					PrintStream @out = java.lang.System.@out;
					@out.println(new java.lang.StringBuilder().append("Неизвестная версия формата 2НДФЛ: ").append(reader.getFormatVersionAttr()).toString());
				}
				this.doc.setSchemaFileName(this.schemaFileName);
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "ЕСН"))
			{
				this.schemaFileName = "NP_NO_1_008_00_400_000.xsd";
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "СВПФ"))
			{
				this.schemaFileName = "NP_NO_1_035_00_400_000.xsd";
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "К_2_180_06_001_000"))
			{
				this.schemaFileName = "NP_NO_2_180_06_001_000.xsd";
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "К_2_180_06_001_001"))
			{
				this.schemaFileName = "NP_NO_2_180_06_001_001.xsd";
			}
			else if (java.lang.String.instancehelper_startsWith(rootElement, "К_2_180_"))
			{
				// Drops the first character of the root element, e.g. "К_2_180_07" becomes
				// "NP_NO_2_180_07.xsd".
				this.schemaFileName = new java.lang.StringBuilder().append("NP_NO").append(java.lang.String.instancehelper_substring(rootElement, 1)).append(".xsd").toString();
			}
			else if (java.lang.String.instancehelper_equals(rootElement, "Файл") && (java.lang.String.instancehelper_startsWith(nSiFType, "NP_NO_") || java.lang.String.instancehelper_startsWith(nSiFType, "IU_") || java.lang.String.instancehelper_startsWith(nSiFType, "UVOT_ION_")))
			{
				if (file2 != null)
				{
					this.doc = new NPNOFile4(filename, file2.getName(), this.mnsFormatCache);
				}
				else
				{
					this.doc = new NPNOFile4(content, filename, this.mnsFormatCache);
				}
				if (this.doc.getSchemaFileName() == null || java.lang.String.instancehelper_length(this.doc.getSchemaFileName()) == 0)
				{
					this.schemaFileName = new java.lang.StringBuilder().append("ЗАПРОСИНФУСЛ_").append(formatVersion).append(".xsd").toString();
				}
			}
			else
			{
				// `doc` stays null here, so `getCurrentPosition` returns 0 after this failure.
				logger.logSystemError("Не удалось определить тип файла и загрузить соответствующую ему XSD-схему.");
				return null;
			}
			if (this.doc == null)
			{
				if (file2 != null)
				{
					this.doc = new MNSXMLFile(filename, this.mnsFormatCache);
				}
				else
				{
					this.doc = new MNSXMLFile(content, this.mnsFormatCache);
				}
				this.doc.setSchemaFileName(reader.getDefaultSchemaFileName());
			}
			// The logger, XSD cache and header reader are attached before `doc.parse()` below, so
			// parsing runs with all of them in place.
			this.doc.setErrorLogger(logger);
			xsdCache.setErrorLogger(logger);
			this.doc.setXsdCache(xsdCache);
			this.doc.hr = reader;
			// A non-empty override from any branch takes precedence over the schema name the
			// document already has.
			if (this.schemaFileName != null && java.lang.String.instancehelper_length(this.schemaFileName) > 0)
			{
				this.doc.setSchemaFileName(this.schemaFileName);
			}
			this.doc.parse();
			// Copies back the schema name the document used, so callers can read it after the
			// call.
			this.schemaFileName = this.doc.getSchemaFileName();
			return this.doc;
		}

		/// <summary>
		/// Returns 0 before any successful call or after failed type detection. Otherwise it
		/// returns the current input position of the last document.
		/// </summary>
		public virtual long getCurrentPosition()
		{
			if (this.doc == null)
			{
				return 0L;
			}
			return this.doc.getCurrentInputPosition();
		}
	}
}
