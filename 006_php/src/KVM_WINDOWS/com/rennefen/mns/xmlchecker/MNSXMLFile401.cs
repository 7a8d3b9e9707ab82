/*
 * Checks a file element by element. On the root Файл it records the declared version and document
 * count and checks ИдФайл against the file name. On each documentTagName element it counts the
 * document. For version-5 or NO_NALOG_ files it also builds an MNSXML40DocHeader and passes it to
 * checkDocPeriod. At the end of Файл the counted documents are compared with КолДок. version,
 * docNum and realDocNum are shared across these callbacks, so Файл must be processed first for the
 * checks to use the file's own values.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

using java.lang;
using org.xml.sax;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.xmlchecker;
namespace com.rennefen.mns.xmlchecker
{
	public class MNSXMLFile401 : MNSXMLFile
	{
		/// <summary>
		/// Declared document count from КолДок, read with a default of 1.
		/// </summary>
		public int docNum;

		/// <summary>
		/// Number of documentTagName start elements seen so far.
		/// </summary>
		public int realDocNum;

		public string shortName;
		[LineNumberTable(new byte[]
		{
			29, 114, 102, 127, 13, 130, 140
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal virtual bool guessFormatVersion()
		{
			// Looks the version up by schema file name. On a miss it logs a fatal error and leaves
			// version as it was.
			IMNSDocSchema schemaByXSD = mnsFormatCache.getSchemaByXSD(schemaFileName);
			if (schemaByXSD == null)
			{
				errorLogger.logFatalError(0, 0, new StringBuilder().append("Не удалось найти в lifespan.xml версию и сроки действия формата по имени схемы ").append(schemaFileName)
					.ToString());
				return false;
			}

			version = schemaByXSD.getVersion();
			return true;
		}

		[LineNumberTable(new byte[]
		{
			159, 166, 234, 58, 103, 103, 235, 69,
			103, 103, 113, 113, 113
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MNSXMLFile401(string filename, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(filename, mnsFormatCache)
		{
			docNum = 1;
			realDocNum = 0;
			this.shortName = "";
			this.mnsFormatCache = mnsFormatCache;
			this.shortName = shortName;
			importantRequisites.add("Файл");
			importantRequisites.add("Документ");
			importantRequisites.add("ОписПерСвед");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			159, 176, 234, 48, 103, 103, 235, 79,
			103, 103, 113, 113, 113
		})]
		public MNSXMLFile401(byte[] content, string shortName, com.rennefen.mns.formatchecker.MNSFormatCache mnsFormatCache)
			: base(content, mnsFormatCache)
		{
			docNum = 1;
			realDocNum = 0;
			this.shortName = "";
			this.mnsFormatCache = mnsFormatCache;
			this.shortName = shortName;
			importantRequisites.add("Файл");
			importantRequisites.add("Документ");
			importantRequisites.add("ОписПерСвед");
		}

		[LineNumberTable(new byte[]
		{
			159, 186, 112, 108, 113, 108, 127, 27,
			167, 127, 11, 191, 18, 114, 118, 110,
			127, 16, 113, 119, 103, 104, 101, 144,
			113, 103, 186, 200
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal override void processStartElement(string sName, Attributes attrs)
		{
			if (String.instancehelper_equals(sName, "Файл"))
			{
				string attrValueSafe = getAttrValueSafe(attrs, "ИдФайл");
				version = getAttrValueSafe(attrs, "ВерсФорм");
				versionAttr = version;
				// ВерсФорм values beginning with 5 or 1, or empty, are replaced by the version
				// bound to schemaFileName. Other values are kept as written. versionAttr keeps the
				// raw value either way.
				if (String.instancehelper_startsWith(version, "5") || String.instancehelper_startsWith(version, "1") || String.instancehelper_length(version) == 0)
				{
					guessFormatVersion();
				}

				if (!String.instancehelper_equalsIgnoreCase(shortName, new StringBuilder().append(attrValueSafe).append(".xml")
				.ToString()))
				{
					errorLogger.logError(0, 0, new StringBuilder().append("Значение ИдФайл [")
						.append(attrValueSafe)
						.append("] должно совпадать с именем файла без расширения!")
						.ToString());
				}

				docNum = getAttrIntValueSafe(attrs, "КолДок", 1);
			}
			else
			{
				MNSXML40DocHeader mNSXML40DocHeader;
				if (String.instancehelper_equals(sName, documentTagName))
				{
					realDocNum++;
					// A header is built only when version starts with 5 or the upper-cased short
					// name starts with NO_NALOG_; otherwise the document is only counted.
					if (String.instancehelper_startsWith(version, "5") || String.instancehelper_startsWith(String.instancehelper_toUpperCase(shortName), "NO_NALOG_"))
					{
						mNSXML40DocHeader = new MNSXML40DocHeader(getAttrValueSafe(attrs, "ИдДок"));
						if (String.instancehelper_length(version) == 0)
						{
							guessFormatVersion();
						}

						mNSXML40DocHeader.setDocParams(attrs);
						checkDocPeriod(mNSXML40DocHeader);
					}
				}
				else if (String.instancehelper_equals(sName, "ОписПерСвед"))
				{
					mNSXML40DocHeader = new MNSXML40DocHeader(getAttrValueSafe(attrs, "ИдДок"));
					mNSXML40DocHeader.setDocParams(attrs);
					// For ОписПерСвед with KND 1151085 the header is parsed but the period check
					// is skipped.
					if (!String.instancehelper_equals(mNSXML40DocHeader.getKND(), "1151085"))
					{
						checkDocPeriod(mNSXML40DocHeader);
					}
				}
			}
		}

		[LineNumberTable(new byte[]
		{
			41, 112, 113, 223, 44
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal override void processEndElement(string parent, string sName, string value)
		{
			// The check runs only when the Файл end tag arrives: КолДок=3 with two documents seen
			// logs an error naming 3 and 2.
			if (String.instancehelper_equals(sName, "Файл") && realDocNum != docNum)
			{
				errorLogger.logError(0, 0, new StringBuilder().append("Декларированное количество документов КолДок=")
					.append(docNum)
					.append(" не совпадает с реальным (")
					.append(realDocNum)
					.append(")")
					.ToString());
			}
		}
	}
}
