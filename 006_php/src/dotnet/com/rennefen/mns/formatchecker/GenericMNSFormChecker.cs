/*
 * Checks one form inside a tax reporting file against its format schema: it reads the form header,
 * loads the matching schema, validates the reporting period, then walks the form block by block
 * until a terminator. Each block is matched to a schema block by its first known requisite,
 * checked for allowed order, and passed to an ordered block checker that writes into the shared
 * error log. Condition scripts run in the checker's shared Rhino scope, where the constructor
 * binds this object as "jsHelper" so scripts can read and set requisite values and log errors.
 * Subclasses supply payer extraction, period checking and detection of the next form's header.
 */
using System;
using java.io;
using java.text;
using java.util;
using org.mozilla.javascript;
using com.rennefen.mns.formatchecker.doc;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.util;
using com.rennefen.mns.xmlchecker;
using IKVM.Runtime;

namespace com.rennefen.mns.formatchecker
{
	public abstract class GenericMNSFormChecker : global::java.lang.Object, global::com.rennefen.mns.formatchecker.intf.IMNSFormChecker
	{
		/// <summary>
		/// Requisite values set through setReqValue; getReqValue consults this map before both
		/// headers.
		/// </summary>
		protected internal CaseInsensitiveHashMap importantRequisites;

		protected internal string knd;

		protected internal string version;

		internal IMNSDocSchema schema;

		internal List log;

		protected internal List kbkLists;

		protected internal List okatoLists;

		protected internal Properties periodConversionMap;

		protected internal MNSDocByteArrayReader reader;

		/// <summary>
		/// Reader line number captured at construction, i.e. where this form starts; after-check
		/// errors are reported against it.
		/// </summary>
		protected internal int firstLineNum;

		protected internal IMNSFormatChecker checker;

		protected internal CaseInsensitiveHashMap fileHeaderInfo;

		protected internal CaseInsensitiveHashMap formHeaderInfo;

		/// <summary>
		/// Read by getCurrentLineNum; nothing in the code shown assigns it.
		/// </summary>
		protected internal int lineNum;

		internal IMNSRequisiteBlockChecker blockChecker;

		public abstract SimpleMNSPayer getPayerInfo();

		protected internal abstract void checkFormPeriod(IMNSDocSchema docSchema);

		protected internal abstract bool prizFOtchFound(string lineValue);

		/// <summary>
		/// Returns a new error list on each call, so errors from an earlier run are not carried
		/// over; logError fails with a null log until this method has created it.
		/// </summary>
		public virtual List checkFormat()
		{
			log = new ArrayList();
			this.blockChecker = new MNSOrderedBlockChecker(this, log);
			// Line where the form starts, used for errors found before the block loop reassigns it
			// per block.
			int num = reader.getLineNum();
			// Counts blocks read in the loop, so the next-form header test below is skipped for
			// the form's own first block.
			int num2 = 0;
			this.formHeaderInfo = reader.sniffFormHeader();
			readKndAndVersion();
			if (null == this.version)
			{
				this.version = "[неизвестная версия]";
			}
			// The form version must start with the file header's format version string; for
			// example form version "5.01" passes inside file format "5" but fails inside "4".
			string text = (string)this.fileHeaderInfo.get("ВерсФорм");
			if (!java.lang.String.instancehelper_startsWith(this.version, text))
			{
				MNSFormatError mnsformatError = new MNSFormatError("", "WRONG_STRUCT", "Форма КНД " + this.knd + " версии " + this.version + " не может находиться внутри файла отчетности формата " + text + " (первые цифры форматов должны совпадать)", num);
				mnsformatError.setCritical(true);
				this.log.add(mnsformatError);
			}
			if (MNSXMLFile.showStatsMode)
			{
				java.lang.System.@out.println("===Нашли форму " + this.knd + " " + this.version);
			}
			try
			{
				MNSFormatCache schemaCache = this.checker.getSchemaCache();
				this.schema = schemaCache.getSchema(this.knd, this.version);
			}
			catch (Exception ex)
			{
				// Only Java-side exceptions become log entries; any other exception is rethrown
				// unchanged.
				java.lang.Exception ex2 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				java.lang.Exception ex3 = ex2;
				MNSFormatError mnsformatError2 = new MNSFormatError("", "ERROR", global::java.lang.Throwable.instancehelper_getMessage(ex3), num);
				mnsformatError2.setCritical(true);
				this.log.add(mnsformatError2);
				// With no schema the form cannot be checked, so the reader is moved past its
				// blocks to the next header and the method returns early; the flag says whether
				// the file format version starts with "3".
				this.reader.readNextBlock();
				this.reader.skipTillNextHeader(java.lang.String.instancehelper_startsWith(text, "3"));
				return this.log;
			}
			try
			{
				// A bad period is logged as critical but structural checking still goes on.
				checkFormPeriod(this.schema);
			}
			catch (Exception ex4)
			{
				java.lang.Exception ex5 = ByteCodeHelper.MapException<java.lang.Exception>(ex4, ByteCodeHelper.MapFlags.None);
				if (ex5 == null)
				{
					throw;
				}
				java.lang.Exception ex6 = ex5;
				MNSFormatError mnsformatError3 = new MNSFormatError("", "WRONG_HEADER", global::java.lang.Throwable.instancehelper_getMessage(ex6), num);
				mnsformatError3.setCritical(true);
				this.log.add(mnsformatError3);
			}
			// Schema block of the last recognised block; null means none yet, which
			// isCorrectSequence treats as the form's start.
			IRequisiteBlock requisiteBlock = null;
			for (;;)
			{
				num = this.reader.getLineNum();
				// Marks the reader before each block, so the mark always points at the start of
				// the block just read.
				this.reader.mark();
				List list = this.reader.readNextBlock();
				num2++;
				// A null or empty block means input ran out before a "@@@" terminator.
				if (list == null || list.size() == 0)
				{
					this.log.add(new MNSFormatError("", "WRONG_STRUCT", "Неожиданный конец файла", num));
					break;
				}
				
				string text2 = (string)list.get(0);
				if (java.lang.String.instancehelper_length(text2) == 3)
				{
					if (java.lang.String.instancehelper_equals(text2, "@@@"))
					{
						// Passing null as the next block asks whether the form may legally end
						// after the previous block.
						if (this.schema.isCorrectSequence(requisiteBlock, null))
						{
							break;
						}

						this.log.add(new MNSFormatError("", "WRONG_STRUCT", "Неожиданный конец формы, часть обязательных разделов отсутствует.", num));
						break;
					}

					if (java.lang.String.instancehelper_equals(text2, "###"))
					{
						this.log.add(new MNSFormatError("", "WRONG_STRUCT", "Двойной разделитель ###.", num));
						// A repeated separator is reported and the next block is read without
						// updating the previous block.
						continue;
					}
				}
				else if (num2 > 1 && this.prizFOtchFound(text2))
				{
					if (this.schema.isCorrectSequence(requisiteBlock, null))
					{
						break;
					}

					this.log.add(new MNSFormatError("", "WRONG_STRUCT", "Неожиданный конец формы, часть обязательных разделов отсутствует.", num));
					break;
				}
				IRequisiteBlock requisiteBlock2 = null;
				Iterator iterator = list.iterator();
				// The block is identified by its first requisite whose name the schema knows;
				// later requisites are not looked up.
				while (iterator.hasNext())
				{
					string text3 = (string)iterator.next();
					MNSReqAndValue mnsreqAndValue = new MNSReqAndValue(text3);
					requisiteBlock2 = this.schema.getBlockForRequisite(mnsreqAndValue.getName());
					if (requisiteBlock2 != null)
					{
						break;
					}
				}
				if (null == requisiteBlock2)
				{
					// An unrecognised block is skipped and the previous block is kept, so the next
					// sequence check compares against the last recognised one.
					this.log.add(new MNSFormatError("", "WRONG_STRUCT", "Реквизиты данного блока отсутствуют в формате", num));
				}
				else
				{
					if (!this.schema.isCorrectSequence(requisiteBlock, requisiteBlock2))
					{
						string text4;
						try
						{
							if (requisiteBlock == null)
							{
								// Block numbers are shown 1-based: getBlockNum() 0 prints as "Блок
								// №1".
								text4 = "Блок №" + (requisiteBlock2.getBlockNum() + 1) + " раздела \"" + requisiteBlock2.getChapter().getName() + "\" не может быть первым блоком формы.";
							}
							else
							{
								text4 = string.Concat(new object[]
								{
									"Блок №",
									requisiteBlock2.getBlockNum() + 1,
									" раздела \"",
									requisiteBlock2.getChapter().getName(),
									"\" не может располагаться после блока №",
									requisiteBlock.getBlockNum() + 1,
									" раздела \"",
									requisiteBlock.getChapter().getName(),
									"\"."
								});
							}
						}
						catch (Exception ex7)
						{
							if (ByteCodeHelper.MapException<java.lang.Exception>(ex7, ByteCodeHelper.MapFlags.Unused) == null)
							{
								throw;
							}
							// Generic message used if building the detailed one throws.
							text4 = "Неверная последовательность блоков.";
						}
						this.log.add(new MNSFormatError("", "WRONG_STRUCT", text4 + " Возможные причины: блоки перепутаны местами, пропущен обязательный блок, раздел, пропущен (или лишний) разделитель ### и т.д.", num));
					}
					// An out-of-order block is still checked and becomes the previous block, so
					// one misplaced block gives one order error, not one for every block after it.
					this.blockChecker.checkBlock(list, num, requisiteBlock2);
					requisiteBlock = requisiteBlock2;
				}
			}
			// checkFIOReqs and doAfterChecks run after the loop whether it ended on a terminator,
			// on a new form header or on end of input.
			this.checkFIOReqs();
			this.doAfterChecks();
			return this.log;
		}

		public virtual void initJSHelper()
		{
			// Passes this checker as the constructor argument of the script-side helper object.
			object[] argList = new object[] { this };
			global::org.mozilla.javascript.Context jsContext = this.checker.getJsContext();
			global::org.mozilla.javascript.Scriptable jsScope = this.checker.getJsScope();
			global::org.mozilla.javascript.Scriptable value = jsContext.newObject(jsScope, "MNSConditionJSHelper", argList);
			// The scope comes from the shared format checker, so each new form checker rebinds
			// "jsHelper" to itself.
			jsScope.put("jsHelper", jsScope, value);
		}

		protected internal virtual void readKndAndVersion()
		{
			// Called after sniffFormHeader has filled formHeaderInfo; values stay null if the keys
			// are missing.
			this.knd = (string)this.formHeaderInfo.get("КНД");
			this.version = (string)this.formHeaderInfo.get("ВерФОтч");
		}

		protected internal virtual bool checkFIOReqs()
		{
			string reqValue = this.getReqValue("ФИОУпПред");
			bool flag = this.isFIOReqEmpty(reqValue);
			string reqValue2 = this.getReqValue("ФИОБух");
			bool flag2 = this.isFIOReqEmpty(reqValue2);
			string reqValue3 = this.getReqValue("ФИОРук");
			bool flag3 = this.isFIOReqEmpty(reqValue3);
			string reqValue4 = this.getReqValue("ФИО");
			bool flag4 = this.isFIOReqEmpty(reqValue4);
			string reqValue5 = this.getReqValue("УпПред");
			bool flag5 = this.isFIOReqEmpty(reqValue5);
			int num = 1;
			return num != 0;
		}

		protected internal virtual void doAfterChecks()
		{
			Iterator it = this.schema.getAfterchecks().iterator();
			while (it.hasNext())
			{
				IMNSConditionScript condScript = (IMNSConditionScript)it.next();
				string text = this.doCheck(condScript);
				// An empty result means the condition passed; any other text is the error message.
				if (java.lang.String.instancehelper_length(text) == 0)
				{
					continue;
				}
				this.log.add(new MNSFormatError("", "WRONG_STRUCT", text, this.firstLineNum));
			}
		}

		/// <summary>
		/// Returns true only for short dash-and-comma placeholders such as "-", ",," or "-,-,-"
		/// (length 5); null or strings longer than 5 characters return false.
		/// </summary>
		protected internal virtual bool isFIOReqEmpty(string val)
		{
			if (val == null)
			{
				return false;
			}
			if (java.lang.String.instancehelper_length(val) > 5)
			{
				return false;
			}
			return java.lang.String.instancehelper_equals(val, "-") || java.lang.String.instancehelper_equals(val, ",,") || java.lang.String.instancehelper_equals(val, "-,,") || java.lang.String.instancehelper_equals(val, ",-,") || java.lang.String.instancehelper_equals(val, "-,-,") || java.lang.String.instancehelper_equals(val, ",,-") || java.lang.String.instancehelper_equals(val, "-,,-") || java.lang.String.instancehelper_equals(val, ",-,-") || java.lang.String.instancehelper_equals(val, "-,-,-");
		}

		/// <summary>
		/// Looks up a requisite in three places, first non-null wins: values set while checking,
		/// then the form header, then the file header; returns null if none has it.
		/// </summary>
		public virtual string getReqValue(string reqName)
		{
			string text = (string)this.importantRequisites.get(reqName);
			if (text != null)
			{
				return text;
			}
			text = (string)this.formHeaderInfo.get(reqName);
			if (text != null)
			{
				return text;
			}
			text = (string)this.fileHeaderInfo.get(reqName);
			return text;
		}

		/// <summary>
		/// Lists the schema versions whose validity covers the period, separated by spaces, or
		/// gives a fixed message if the cache finds none.
		/// </summary>
		protected internal static string generateRemarkOnSuitableVersions(string knd, Date start, Date finish, MNSFormatCache mnsFormatCache)
		{
			List list = GenericMNSFormChecker.findSuitableFormatVersionForPeriod(knd, start, finish, mnsFormatCache);
			if (list.size() == 0)
			{
				return "Для указанного периода отчетности и заданного КНД нет ни одной подходящей версии формата";
			}
			string text = "Для указанного периода отчетности и заданного КНД используйте версию формата:";
			Iterator iterator = list.iterator();
			while (iterator.hasNext())
			{
				IMNSDocSchema imnsdocSchema = (IMNSDocSchema)iterator.next();
				text = text + " " + imnsdocSchema.getVersion();
			}
			return text;
		}

		public static List findSuitableFormatVersionForPeriod(string knd, Date start, Date finish, MNSFormatCache mnsFormatCache)
		{
			List result = mnsFormatCache.findSuitableFormatVersionForPeriod(knd, start, finish);
			return result;
		}

		/// <summary>
		/// Complex scripts run for their side effects and yield ""; simple scripts return their
		/// evaluated string. A failing script is printed to stderr and also yields "", so it is
		/// never logged as a form error.
		/// </summary>
		public virtual string doCheck(IMNSConditionScript script)
		{
			if (script == null)
			{
				return "";
			}
			if (MNSXMLFile.showStatsMode)
			{
				java.lang.System.@out.print(">>>Запускаем скрипт [" + script.getCondition() + "]");
			}
			string text = "";
			try
			{
				if (script.isComplex())
				{
					script.runComplexScript(this.checker.getJsContext(), this.checker.getJsScope());
				}
				else
				{
					text = script.evaluateString(this.checker.getJsContext(), this.checker.getJsScope());
				}
			}
			catch (Exception ex)
			{
				java.lang.Exception ex2 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				java.lang.Exception ex3 = ex2;
				global::java.lang.System.err.println("Проблема с исполнением скрипта [" + script.getCondition() + ": " + global::java.lang.Throwable.instancehelper_getMessage(ex3));
			}
			if (MNSXMLFile.showStatsMode)
			{
				java.lang.System.@out.println(">>>Результат: " + text);
			}
			return text;
		}

		/// <summary>
		/// Wraps the single form header in a one-element list, or returns null when there is no
		/// header map.
		/// </summary>
		public virtual List getFormHeaders()
		{
			if (this.formHeaderInfo == null)
			{
				return null;
			}
			ArrayList result = new ArrayList(1);
			result.add(this.formHeaderInfo);
			return result;
		}

		/// <summary>
		/// Maps an old period code and type to a new-style period code through
		/// OldPeriodsConversion.txt and throws RuntimeException if the mapping is missing or the
		/// schema does not allow the result.
		/// </summary>
		protected internal virtual void checkPeriodCodeAndType(string periodCode, string periodType)
		{
			// The conversion table is loaded once per instance on first use; a load failure throws
			// before any lookup.
			if (this.periodConversionMap == null)
			{
				this.periodConversionMap = new Properties();
				try
				{
					FileInputStream fileInputStream = new FileInputStream(this.checker.getxDescFolder() + "/OldPeriodsConversion.txt");
					this.periodConversionMap.load(fileInputStream);
					fileInputStream.close();
				}
				catch (Exception ex)
				{
					if (ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.Unused) == null)
					{
						throw;
					}
					throw new java.lang.RuntimeException("Не удалось найти файл перевода старых кодов периодов в новые!");
				}
			}
			// Empty or null code becomes "01", and a single character is zero-padded, so code "4"
			// with type "3" looks up key "3_04".
			if (periodCode == null || java.lang.String.instancehelper_length(periodCode) == 0)
			{
				periodCode = "01";
			}
			if (java.lang.String.instancehelper_length(periodCode) < 2)
			{
				periodCode = "0" + periodCode;
			}
			string property = this.periodConversionMap.getProperty(periodType + "_" + periodCode);
			if (property == null || java.lang.String.instancehelper_length(property) == 0)
			{
				string s = "Не удалось привести к новым терминам код и тип периода [" + periodCode + "][" + periodType + "]";
				throw new java.lang.RuntimeException(s);
			}
			if (!this.schema.isPeriodAllowed(property))
			{
				string text = "";
				Set allowedPeriods = this.schema.getAllowedPeriods();
				Iterator it = allowedPeriods.iterator();
				while (it.hasNext())
				{
					// Joins the allowed codes with commas and no trailing comma, e.g. "21,31,33".
					text = text + (string)it.next() + (!it.hasNext() ? "" : ",");
				}
				string s2 = string.Concat(new string[]
				{
					"Код периода в терминах новых форматов [",
					property,
					"], вычисленный из кода и типа периода [",
					periodCode,
					"][",
					periodType,
					"] не является допустимым для данной формы отчетности. Допустимые коды (в пересчете на 4 и 5 формат): ",
					text
				});
				throw new java.lang.RuntimeException(s2);
			}
		}

		/// <summary>
		/// Returns the condition text for a requisite, or a fixed placeholder when the schema has
		/// no script for it.
		/// </summary>
		public virtual string getCondition(string requisite)
		{
			IMNSConditionScript conditionScript = this.schema.getConditionScript(requisite);
			if (conditionScript == null)
			{
				return "[нет условия]";
			}
			return conditionScript.getCondition();
		}

		public GenericMNSFormChecker(IMNSFormatChecker checker, MNSDocByteArrayReader reader, CaseInsensitiveHashMap fileHeaderInfo)
		{
			this.importantRequisites = new CaseInsensitiveHashMap();
			
			this.knd = "";
			this.version = "";
			this.schema = null;
			this.log = null;
			// Each list holds a list of lists; one empty inner list is seeded here so the add
			// methods always have a last list to append to.
			this.kbkLists = new ArrayList(1);
			this.okatoLists = new ArrayList(1);
			this.periodConversionMap = null;
			
			this.reader = reader;
			this.firstLineNum = reader.getLineNum();
			this.checker = checker;
			this.fileHeaderInfo = fileHeaderInfo;
			this.formHeaderInfo = new CaseInsensitiveHashMap();
			this.kbkLists.add(new ArrayList(1));
			this.okatoLists.add(new ArrayList(1));
			// Runs last so the helper is bound to a checker whose fields are already set.
			this.initJSHelper();
		}

		/// <summary>
		/// Reports at the reader's current line; this needs checkFormat to have created the log
		/// first.
		/// </summary>
		public virtual void logError(string err)
		{
			this.log.add(new MNSFormatError("", "SCRIPT_ERROR", err, this.reader.getLineNum()));
		}

		/// <summary>
		/// Returns false when the requisite has no condition script or when the script throws; the
		/// failure goes to stdout, not to the log.
		/// </summary>
		public virtual bool evalMandatoryCondition(string requisite)
		{
			IMNSConditionScript conditionScript = this.schema.getConditionScript(requisite);
			if (conditionScript == null)
			{
				return false;
			}
			if (MNSXMLFile.showStatsMode)
			{
				java.lang.System.@out.print(">>>Запускаем скрипт УП [" + conditionScript.getCondition() + "] для " + requisite);
			}
			int num = 0;
			try
			{
				num = (java.lang.Boolean.valueOf(conditionScript.evaluateCondition(this.checker.getJsContext(), this.checker.getJsScope())).booleanValue() ? 1 : 0);
			}
			catch (Exception ex)
			{
				java.lang.Exception ex2 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				java.lang.Exception ex3 = ex2;
				global::java.lang.System.@out.println("Проблема с исполнением скрипта УП для " + requisite + ": " + global::java.lang.Throwable.instancehelper_getMessage(ex3));
			}
			if (MNSXMLFile.showStatsMode)
			{
				java.lang.System.@out.println(">>>Результат: " + java.lang.String.valueOf(num != 0));
			}
			return num != 0;
		}

		public virtual CaseInsensitiveHashMap getImportantRequisites()
		{
			return this.importantRequisites;
		}

		public virtual void setReqValue(string reqName, string val)
		{
			this.importantRequisites.put(reqName, val);
		}

		public virtual CaseInsensitiveHashMap getFormHeaderInfo()
		{
			return this.formHeaderInfo;
		}

		public virtual int getCurrentLineNum()
		{
			return this.lineNum;
		}

		public virtual CaseInsensitiveHashMap getFileHeaderInfo()
		{
			return this.fileHeaderInfo;
		}

		public virtual void setFileHeaderInfo(CaseInsensitiveHashMap fileHeaderInfo)
		{
			this.fileHeaderInfo = fileHeaderInfo;
		}

		public virtual void logError(string err, int lineNum)
		{
			this.log.add(new MNSFormatError("", "SCRIPT_ERROR", err, lineNum));
		}

		/// <summary>
		/// Appends to the last inner list of kbkLists; addOKATOToList works the same way on
		/// okatoLists.
		/// </summary>
		public virtual void addKBKToList(int lineNum, string reqName, string val)
		{
			List list = (List)this.kbkLists.get(this.kbkLists.size() - 1);
			list.add(new MNSLineReqValue(lineNum, reqName, val));
		}

		public virtual void addOKATOToList(int lineNum, string reqName, string val)
		{
			List list = (List)this.okatoLists.get(this.okatoLists.size() - 1);
			list.add(new MNSLineReqValue(lineNum, reqName, val));
		}

		public virtual List getKBKLists()
		{
			return this.kbkLists;
		}

		public virtual List getOKATOLists()
		{
			return this.okatoLists;
		}

		/// <summary>
		/// Maps true to 0 and false to 2.
		/// </summary>
		public static int getCondType(bool condition)
		{
			int num = condition ? 1 : 0;
			if (num != 0)
			{
				return 0;
			}
			return 2;
		}

		/// <summary>
		/// Throws a checked exception when the period is empty or reversed, or when its end date d2
		/// falls outside the schema's start-to-finish validity.
		/// </summary>
		public static void checkFormatPeriodCommon(Date d1, Date d2, IMNSDocSchema schema, MNSFormatCache mnsFormatCache)
		{
			SimpleDateFormat simpleDateFormat = new SimpleDateFormat("dd.MM.yyyy");
			// Equal dates are rejected too, since after() is strict.
			if (!d2.after(d1))
			{
				string s = "Конец периода равен или меньше начала.";
				throw new java.lang.Exception(s);
			}
			Date date = d2;
			// Only the period end is compared with the format start date; a period that starts
			// before the format became valid but ends after it passes this check.
			if (schema.getStart().after(date))
			{
				string s2 = string.Concat(new string[]
				{
					"Конец отчетного периода ",
					simpleDateFormat.format(date),
					" меньше срока начала действия формата ",
					simpleDateFormat.format(schema.getStart()),
					" (срок действия формата еще не наступил). ",
					GenericMNSFormChecker.generateRemarkOnSuitableVersions(schema.getKnd(), date, d2, mnsFormatCache)
				});
				throw new java.lang.Exception(s2);
			}
			// before() is strict, so a period ending exactly on the format's finish date is
			// accepted.
			if (schema.getFinish().before(d2))
			{
				string s3 = string.Concat(new string[]
				{
					"Конец отчетного периода ",
					simpleDateFormat.format(d2),
					" больше срока конца действия формата ",
					simpleDateFormat.format(schema.getFinish()),
					" (срок действия формата истек). ",
					GenericMNSFormChecker.generateRemarkOnSuitableVersions(schema.getKnd(), date, d2, mnsFormatCache)
				});
				throw new java.lang.Exception(s3);
			}
		}
	}
}
