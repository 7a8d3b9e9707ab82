namespace com.rennefen.mns.formatchecker
{
	using System;
	using File = java.io.File;
	using FileInputStream = java.io.FileInputStream;
	using Scriptable = org.mozilla.javascript.Scriptable;
	using MNSDocByteArrayReader = com.rennefen.mns.formatchecker.util.MNSDocByteArrayReader;
	using Alcohol301FileChecker = com.rennefen.mns.formatchecker.v300.Alcohol301FileChecker;
	using MNSFile300Checker = com.rennefen.mns.formatchecker.v300.MNSFile300Checker;
	using MNSFile2xxChecker = com.rennefen.mns.formatchecker.v20x.MNSFile2xxChecker;
	using MNSConditionJSHelper = com.rennefen.mns.formatchecker.script.MNSConditionJSHelper;
	using Context = org.mozilla.javascript.Context;
	using ScriptableObject = org.mozilla.javascript.ScriptableObject;
	using CaseInsensitiveHashMap = com.rennefen.mns.formatchecker.util.CaseInsensitiveHashMap;

	public class MNSFormatChecker : BasicMNSFileChecker, com.rennefen.mns.formatchecker.intf.IMNSBasicFormatChecker, com.rennefen.mns.formatchecker.intf.IMNSFormatChecker
	{
		protected internal Context context;
		protected internal Scriptable scope;

		protected internal string xDescFolder;

		protected internal MNSFormatCache schemaCache;

		/// 
		/// <summary>
		/// Constructs instance of checker with schemaCache already defined. 
		/// </summary>
		public MNSFormatChecker(MNSFormatCache schemaCache)
		{
			// The folder is taken from the supplied cache, so xDescFolder and the cache always
			// point at the same directory.
			this.schemaCache = schemaCache;
			xDescFolder = schemaCache.getXsdFolder();
		}

		/// 
		/// <summary>
		/// Checks file with path <i>docfile</i> in SYNC mode with no order checks 
		/// LOVs checks and DA3 checks are performed and file's structure is checked
		/// against structure described in schema file (order of elements may not be 
		/// the same as the order described in schema).
		/// </summary>
		/// <param name="docfile"> Path to document file to check </param>
		/// <returns> List of format errors or null </returns>
		/// <exception cref="java.lang.Exception"> </exception>
		public virtual java.util.List checkDocFile(string docfile)
		{
			File fl = new File(docfile);
			FileInputStream fis = new FileInputStream(fl);
			// The whole file is read into one array sized from its length on disk, and the reader
			// is then built over that array.
			int size = (int)fl.length();
			byte[] b = new byte[size];
			int offset = 0;
			int ret;
			while(fis.available() > 0)
			{
				ret = fis.read(b, offset, size);
				offset += ret;
			}
			// A failure to close is ignored because the content has already been read into the
			// buffer.
			try
			{
				fis.close();
			}
			catch(Exception)
			{
			}
			reader = new MNSDocByteArrayReader(b);
			return checkDocument();
		}

		/// 
		/// <summary>
		/// Checks document file <i>content</i> in SYNC mode with no order checks 
		/// LOVs checks and DA3 checks are performed and file's structure is checked
		/// against structure described in schema file (order of elements may not be 
		/// the same as the order described in schema).
		/// </summary>
		/// <param name="content"> File content. </param>
		/// <returns> List of format errors or null </returns>
		/// <exception cref="java.lang.Exception"> </exception>
		public virtual java.util.List checkDocFile(byte[] content)
		{
			reader = new MNSDocByteArrayReader(content);
			return checkDocument();
		}

		/// 
		/// <summary>
		/// Checks document file in SYNC mode with no order checks LOVs checks and DA3 checks are performed
		/// and file's structure is checked
		/// against structure described in schema file (order of elements may not be the same as the order described in schema).
		/// </summary>
		/// <returns> List of format errors or null </returns>
		/// <exception cref="java.lang.Exception"> </exception>
		public override java.util.List checkDocument()
		{
			/// Recover parameters passed sniffing the file

			CaseInsensitiveHashMap fileParms = reader.sniffMainHeader();

			// An empty header map is reported as an empty file, with code 0. The later header
			// errors use codes 1 and 2.
			if(fileParms.size() == 0)
			{
				return MNSFormatError.scalarError("", "", "Предположительно, файл пуст", 0);
			}

			// ИдФайл must be present in the sniffed header. Otherwise the file is rejected before
			// any version dispatch.
			if(fileParms.get("ИдФайл") == null)
			{
				return MNSFormatError.scalarError("", "", "Файл не начинается с реквизита ИдФайл - предположительно, он не является файлом формата ФНС.", 1);
			}

			string currentFileVersion = (string)fileParms.get("ВерсФорм");
			BasicMNSFileChecker delegateToVersionedChecker = null;

			if(currentFileVersion == null)
			{
				return MNSFormatError.scalarError("", "", "В заголовке файла отсутствует реквизит ВерсФорм, версию формата определить не удалось.", 1);
			}

			// A missing ТипИнф is treated as an empty string. It then fails the "1152" prefix test
			// and falls through to dispatch by version.
			string ti = (string)fileParms.get("ТипИнф");
			if(ti == null)
			{
				ti = "";
			}

			// This prefix is tested before the version branches. A "1152" file with version 2.00
			// or 3.00 is rejected here rather than passed to the general checkers.
			if(ti.StartsWith("1152"))
			{
				// Version strings are compared exactly. For example, "3.1" or " 3.01" do not match
				// "3.01".
				if(currentFileVersion.Equals("3.01") || currentFileVersion.Equals("3.02"))
				{
					delegateToVersionedChecker = new Alcohol301FileChecker(reader, this, currentFileVersion);
				}
				else
				{
					/// Версия формата не предусмотрена
					return MNSFormatError.scalarError("", "", "Версия формата (реквизит ВерсФорм) '" + currentFileVersion + "' для акцизов на алкоголь не поддерживается. В настоящий момент принимается только отчетность по алкоголю версии 3.01", 2);
				}
			}
			else if(currentFileVersion.Equals("2.00") || currentFileVersion.Equals("2.01"))
			{
				delegateToVersionedChecker = new MNSFile2xxChecker(reader, this, currentFileVersion);
			}
			else if(currentFileVersion.Equals("3.00"))
			{
				delegateToVersionedChecker = new MNSFile300Checker(reader, this, currentFileVersion);
			}
			else
			{
				return MNSFormatError.scalarError("", "", "Версия формата (реквизит ВерсФорм) '" + currentFileVersion + "' не поддерживается (возможно, версия формата указана с ошибками).", 1);
			}

			/// Enter execution context for JS functions and initialize scope 
			context = Context.enter();
			// The JS context is entered only after a delegate has been chosen, so the early
			// returns above have nothing to exit.
			try
			{
				// A fresh scope is created on every check and MNSConditionJSHelper is registered
				// in it. Scope state from an earlier document is not reused.
				scope = context.initStandardObjects();
				/// Initialize predefined JS functions 
				ScriptableObject.defineClass(scope, typeof(MNSConditionJSHelper));

				/// Perform actual dococument check for non-sign-reports  
				log = delegateToVersionedChecker.checkDocument();
			}
			catch(Exception e)
			{
				// On failure the context is exited here and the method returns, so the exit block
				// below is not reached on this path.
				Context.exit();
				Console.Error.WriteLine(e);
				return MNSFormatError.scalarError("", "", "Фатальная ошибка: " + e.Message, 1);
			}
			/// Exit execution 
			try
			{
				if(context != null)
				{
					Context.exit();
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine("Ошибка выхода из контекста: " + e.Message);
			}
			// The digest is taken from the delegate only when its check completed without an
			// exception.
			digest = delegateToVersionedChecker.getFileDigest();
			return log;
		}

		/// 
		/// <summary>
		/// Constructs object with argument gathered from main parameters 
		/// (first argument after format string)
		/// Reads LOVs, tags and format from XML files.
		/// </summary>
		/// <param name="xDescFolder"> Directory where LOV, format, and tags are stored in XML format. </param>
		/// <exception cref="java.lang.Exception"> </exception>
		public MNSFormatChecker(string xDescFolder)
		{
			this.xDescFolder = xDescFolder;
			schemaCache = new MNSFormatCache(xDescFolder);
			// The lifespan data is loaded at construction, so the first check does not trigger it.
			schemaCache.loadLifespan();
		}

		/// 
		/// <summary>
		/// Constructs object with LOV and DA3 and sequensce checder selection.
		/// </summary>
		/// <param name="xDescFolder"> Directory where LOV, format, and tags are stored in XML format. </param>
		/// @deprecated From version 1.0 this method is deprecated - this parameters are not required. 
		/// Checker completely depends on working scenario.
		public MNSFormatChecker(string xDescFolder, bool useLovs, bool useOrder, bool useLifeSpan)
		{
			// The flag arguments are not used. Unlike the single-argument constructor,
			// loadLifespan is not called here.
			this.xDescFolder = xDescFolder;
			schemaCache = new MNSFormatCache(xDescFolder);
		}

		/// 
		/// <summary>
		/// Checks document passed as string. The string is converted to bytes in CP866 encoding.
		/// </summary>
		/// <param name="docstr"> Document content </param>
		/// <returns> List of format errors or null </returns>
		/// <exception cref="java.lang.Exception"> </exception>
		public virtual java.util.List checkDocument(string docstr)
		{
			// The reader receives the CP866 bytes, so the text must be representable in that code
			// page.
			reader = new MNSDocByteArrayReader(System.Text.Encoding.GetEncoding(866).GetBytes(docstr));
			return checkDocument();
		}

		/// 
		/// <summary>
		/// Gets formats describtion schema used by document check.
		/// </summary>
		/// <returns> Format schema </returns>
		public override MNSFormatCache getSchemaCache()
		{
			return schemaCache;
		}

		/// 
		/// <summary>
		/// Reloads schema description from directory in use
		/// </summary>
		/// <exception cref="java.lang.Exception"> </exception>
		public virtual void updateFormatDescriptions()
		{
			schemaCache.reset();
		}

		/// 
		/// <summary>
		/// Does nothing.
		/// </summary>
		public virtual void fetchFormatDescription(string knd, string version)
		{
		}

		/// 
		/// <summary>
		/// Checks XML represented as document reader. Actual implementation of format check
		/// </summary>
		/// <param name="reader"> XML reader </param>
		/// <returns> List of format errors </returns>
		/// <exception cref="java.lang.Exception"> </exception>
		public virtual java.util.List checkDocument(MNSDocByteArrayReader reader)
		{
			this.reader = reader;
			return checkDocument();
		}

		/// <summary>
		/// Not required
		/// </summary>
		protected internal override GenericMNSFormChecker getDocChecker()
		{
			// checkDocument in this class does not call this; the work is delegated to the
			// versioned checkers.
			return null;
		}

		/// <summary>
		/// Not required
		/// </summary>
		protected internal override CaseInsensitiveHashMap readMainHeader(java.util.List log)
		{
			// checkDocument in this class sniffs the header through the reader and does not call
			// this method.
			return null;
		}

		/// <summary>
		/// Return JavaScript evaluation scope. Provided for unit testing only
		/// </summary>
		public virtual Scriptable getJsScope()
		{
			return scope;
		}

		/// <summary>
		/// Return JavaScript context. Provided for unit testing only
		/// </summary>
		public virtual Context getJsContext()
		{
			return context;
		}

		/// <summary>
		/// Get default folder for schemas
		/// </summary>
		public virtual string getxDescFolder()
		{
			return xDescFolder;
		}
	}
}
