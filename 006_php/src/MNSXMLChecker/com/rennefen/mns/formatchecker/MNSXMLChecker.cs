/*
 * Command-line driver that checks XML documents, with three self-test modes. main reads up to
 * three arguments and redirects standard output and error into files. It then runs a benchmark, a
 * folder test or a mask test, or it checks one document. A single document takes one of two paths:
 * checkFile with a parser and caches for .xml names, or checkFile with the shared static checker
 * for any other name. The static checker must be built before the second path or the long-name
 * branch of checkFilesInFolder runs. The static counters fileCnt and totalSize are reset by each
 * scan and read afterwards by the reporting code.
 */
using System;
using IKVM.Attributes;

namespace com.rennefen.mns.formatchecker
{
	
	public class MNSXMLChecker : global::java.lang.Object
	{
		[LineNumberTable(new byte[]
		{
			18, 106
		})]
		protected internal static void checkFilesInFolder(string xDescFolder, string folder, com.rennefen.mns.xmlchecker.XSDSchemaCache xsdCache)
		{
			// Runs the scan with both expectation flags false, so neither mismatch message can be
			// printed; benchmark uses this form.
			MNSXMLChecker.checkFilesInFolder(xDescFolder, folder, xsdCache, false, false);
		}
		
		[LineNumberTable(new byte[]
		{
			159, 124, 134, 103, 102, 127, 
			6, 103, 108, 102, 105, 105, 
			96, 96, 127, 5, 127, 33, 
			103, 103, 127, 22, 103, 159, 
			46, 125, 116, 127, 33, 103, 
			103, 127, 11, 103, 191, 46, 
			109, 159, 16, 109, 159, 16, 
			108, 237, 33, 235, 97
		})]
		protected internal static void checkFilesInFolder(string xDescFolder, string folder, com.rennefen.mns.xmlchecker.XSDSchemaCache xsdCache, bool shouldBeCorrect, bool shouldBeIncorrect)
		{
			// Counters are reset on every call, so afterwards they describe only this folder; the
			// callers print them right after the scan.
			MNSXMLChecker.totalSize = (long)0;
			MNSXMLChecker.fileCnt = 0;
			// The folder is appended to ".", so "" scans the working directory and "\\correct"
			// becomes ".\\correct".
			string path = new global::java.lang.StringBuilder().append(".").append(folder).toString();
			global::java.io.File dir = new global::java.io.File(path);
			global::java.io.File[] files = dir.listFiles();
			for (int i = 0; i < files.Length; i++)
			{
				global::java.io.File f = files[i];
				string name = f.getName();
				long length = f.length();
				bool isCorrect;
				// Routing is by file name alone. A name ending in .xml (any case) and longer than
				// 20 characters goes to the parser path. Otherwise a name starting with o or a
				// (any case) goes to the format checker. Any other file is skipped and not
				// counted. For example, "a1.xml" has only 6 characters, so it takes the second
				// branch.
				if (global::java.lang.String.instancehelper_endsWith(global::java.lang.String.instancehelper_toLowerCase(name), ".xml") && global::java.lang.String.instancehelper_length(name) > 20)
				{
					global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("======= ПРОВЕРКА ФАЙЛА ").append(name).append(" размер ").append(length).append(" байт ======").toString());
					global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger logger = new global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger();
					long startTime = global::java.lang.System.currentTimeMillis();
					// Uses the XSD cache passed in and the schema cache of the static checker, so
					// checker must already be set for this branch. Paths are joined with a
					// backslash.
					isCorrect = MNSXMLChecker.checkFile(new global::java.lang.StringBuilder().append(dir).append("\\").append(name).toString(), logger, xsdCache, MNSXMLChecker.checker.getSchemaCache());
					long endTime = global::java.lang.System.currentTimeMillis();
					global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ВРЕМЯ ОБРАБОТКИ: ").append(endTime - startTime).append("мс, результат: ").append((!isCorrect) ? "ФАЙЛ НЕКОРРЕКТНЫЙ" : "ФАЙЛ КОРРЕКТНЫЙ").toString());
				}
				else if (global::java.lang.String.instancehelper_startsWith(global::java.lang.String.instancehelper_toLowerCase(name), "o") || global::java.lang.String.instancehelper_startsWith(global::java.lang.String.instancehelper_toLowerCase(name), "a"))
				{
					global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("======= ПРОВЕРКА ФАЙЛА ").append(name).append(" размер ").append(length).append(" байт ======").toString());
					global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger logger = new global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger();
					long startTime = global::java.lang.System.currentTimeMillis();
					// This branch relies only on the static checker's rules; the logger is new for
					// each file, so its flag reflects this file alone.
					isCorrect = MNSXMLChecker.checkFile(new global::java.lang.StringBuilder().append(dir).append("\\").append(name).toString(), logger);
					long endTime = global::java.lang.System.currentTimeMillis();
					global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ВРЕМЯ ОБРАБОТКИ: ").append(endTime - startTime).append("мс, результат: ").append((!isCorrect) ? "ФАЙЛ НЕКОРРЕКТНЫЙ" : "ФАЙЛ КОРРЕКТНЫЙ").toString());
				}
				else
				{
					continue;
				}
				// Mismatch reports go to standard error, which main has redirected to the error
				// file, while the per-file verdict went to standard output.
				if (shouldBeCorrect && !isCorrect)
				{
					global::java.lang.System.err.println(new global::java.lang.StringBuilder().append("Файл ").append(name).append(": отрицательный результат для корректного файла").toString());
				}
				if (shouldBeIncorrect && isCorrect)
				{
					global::java.lang.System.err.println(new global::java.lang.StringBuilder().append("Файл ").append(name).append(": положительный результат для некорректного файла").toString());
				}
				// Only checked files reach this point, because the skip branch continues before
				// it.
				MNSXMLChecker.fileCnt++;
				MNSXMLChecker.totalSize += length;
			}
		}
		
		[LineNumberTable(new byte[]
		{
			160, 120, 103, 106
		})]
		protected internal static bool checkFile(string filename, com.rennefen.mns.xmlchecker.MNSXMLCheckerLoggerIntf logger, com.rennefen.mns.xmlchecker.XSDSchemaCache xsdCache, MNSFormatCache mnsFormatCache)
		{
			// A new parser is built for each call over the given format cache. The verdict is read
			// back from the logger, so the logger must start out clean, as a new
			// SystemOutXMLCheckLogger does.
			com.rennefen.mns.xmlchecker.MNSXMLFileParser parser = new com.rennefen.mns.xmlchecker.MNSXMLFileParser(mnsFormatCache);
			parser.parse(filename, logger, xsdCache);
			return logger.isDocumentCorrect();
		}
		
		[LineNumberTable(new byte[]
		{
			160, 128, 108, 126, 115, 98, 
			127, 31, 98, 127, 9
		})]
		protected internal static bool checkFile(string filename, com.rennefen.mns.xmlchecker.MNSXMLCheckerLoggerIntf logger)
		{
			bool result;
			try
			{
				// checkDocFile returns a list of format errors. Each error is forwarded with
				// column 0, which makes SystemOutXMLCheckLogger leave out the position.
				global::java.util.List list = MNSXMLChecker.checker.checkDocFile(filename);
				for (global::java.util.Iterator iterator = list.iterator(); iterator.hasNext(); )
				{
					global::com.rennefen.mns.formatchecker.intf.IMNSFormatError error = (global::com.rennefen.mns.formatchecker.intf.IMNSFormatError)iterator.next();
					logger.logError(error.getErrorLine(), 0, error.getErrorDesc());
				}
				// The verdict depends only on the list being empty, not on the logger's flag.
				result = (list.size() == 0);
			}
			catch (global::System.Exception ex)
			{
				// A Java exception becomes a fatal log entry and a false result; anything that
				// does not map to java.lang.Exception is rethrown.
				global::java.lang.Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (mapped == null)
				{
					throw;
				}
				logger.logFatalError(0, 0, new global::java.lang.StringBuilder().append("Критическая ошибка: ").append(global::java.lang.Throwable.instancehelper_getMessage(mapped)).toString());
				result = false;
			}
			return result;
		}
		
		[LineNumberTable(new byte[]
		{
			159, 110, 102, 102, 111, 127, 
			15, 111, 106, 102, 111, 127, 
			17, 127, 9, 127, 9, 111
		})]
		protected internal static void testfiles(string xDescFolder, com.rennefen.mns.xmlchecker.XSDSchemaCache xsdCache, string folder, string caption, bool shouldBeCorrect, bool shouldBeIncorrect)
		{
			// The totals printed below come from the static counters left by checkFilesInFolder,
			// so they cover only this folder.
			long startTime = global::java.lang.System.currentTimeMillis();
			global::java.lang.System.@out.println("######################################");
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("########").append(caption).append("####################").toString());
			global::java.lang.System.@out.println("######################################");
			MNSXMLChecker.checkFilesInFolder(xDescFolder, folder, xsdCache, shouldBeCorrect, shouldBeIncorrect);
			long endTime = global::java.lang.System.currentTimeMillis();
			global::java.lang.System.@out.println("========================================================");
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ОБЩЕЕ ВРЕМЯ ОБРАБОТКИ: ").append(endTime - startTime).append("мс").toString());
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("КОЛИЧЕСТВО ФАЙЛОВ: ").append(MNSXMLChecker.fileCnt).toString());
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ОБЩИЙ РАЗМЕР: ").append(MNSXMLChecker.totalSize).toString());
			global::java.lang.System.@out.println("========================================================");
		}
		
		[LineNumberTable(new byte[]
		{
			159, 180, 102, 111, 135, 191, 
			13, 5, 97, 134, 102, 107, 
			103, 111, 127, 16, 111, 108, 
			103, 111, 127, 19, 127, 9, 
			127, 9, 127, 31, 127, 31, 
			101, 127, 31, 239, 49, 235, 
			81
		})]
		protected internal static void benchmark()
		{
			global::java.lang.System.@out.println("#######ВЕРСИЯ 2.2.3################");
			string xDescFolder = global::com.rennefen.mns.formatchecker.MNSXMLChecker.XDESC;
			com.rennefen.mns.xmlchecker.XSDSchemaCache xsdSchemaCache = new com.rennefen.mns.xmlchecker.XSDSchemaCache(xDescFolder);
			try
			{
				// If building the checker fails, only the stack trace is printed and the run goes
				// on with checker left as it was.
				MNSXMLChecker.checker = new MNSFormatChecker(xDescFolder);
			}
			catch (global::System.Exception ex)
			{
				global::java.lang.Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (mapped == null)
				{
					throw;
				}
				global::java.lang.Throwable.instancehelper_printStackTrace(mapped);
			}
			// Static flag on MNSXMLFile, set before any file is scanned.
			global::com.rennefen.mns.xmlchecker.MNSXMLFile.showStatsMode = true;
			// Two identical passes over the working directory. Each pass resets the counters, so
			// the counts match and the two timings can be compared.
			for (int i = 1; i <= 2; i++)
			{
				long startTime = global::java.lang.System.currentTimeMillis();
				global::java.lang.System.@out.println("######################################");
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("########ПРОХОД №").append(i).append("####################").toString());
				global::java.lang.System.@out.println("######################################");
				MNSXMLChecker.checkFilesInFolder(xDescFolder, "", xsdSchemaCache);
				long endTime = global::java.lang.System.currentTimeMillis();
				global::java.lang.System.@out.println("========================================================");
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ОБЩЕЕ ВРЕМЯ ОБРАБОТКИ: ").append(endTime - startTime).append("мс").toString());
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("КОЛИЧЕСТВО ФАЙЛОВ: ").append(MNSXMLChecker.fileCnt).toString());
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ОБЩИЙ РАЗМЕР: ").append(MNSXMLChecker.totalSize).toString());
				// Memory figures are bytes divided by 1024 with integer division; for example,
				// 1,050,000 bytes prints as 1025 KB.
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ВЫДЕЛЕНЫЙ ОБЪЕМ ПАМЯТИ (JVM HEAP SIZE):").append(global::java.lang.Runtime.getRuntime().totalMemory() / 1024L).append("КБ").toString());
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ИЗ НИХ СВОБОДНО ПО ОКОНЧАНИИ:").append(global::java.lang.Runtime.getRuntime().freeMemory() / 1024L).append("КБ").toString());
				// A collection is requested between the two free-memory readings, so their
				// difference gives a rough size of what the pass left collectable.
				global::java.lang.System.gc();
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("СВОБОДНО ПОСЛЕ GC:").append(global::java.lang.Runtime.getRuntime().freeMemory() / 1024L).append("КБ").toString());
				global::java.lang.System.@out.println("========================================================");
			}
		}
		
		[LineNumberTable(new byte[]
		{
			64, 111, 102, 135, 191, 13, 
			5, 97, 134, 102, 115, 115
		})]
		protected internal static void testfiles()
		{
			global::java.lang.System.@out.println("#######ВЕРСИЯ 2.2.3################");
			string xDescFolder = global::com.rennefen.mns.formatchecker.MNSXMLChecker.XDESC;
			com.rennefen.mns.xmlchecker.XSDSchemaCache xsdSchemaCache = new com.rennefen.mns.xmlchecker.XSDSchemaCache(xDescFolder);
			try
			{
				MNSXMLChecker.checker = new MNSFormatChecker(xDescFolder);
			}
			catch (global::System.Exception ex)
			{
				global::java.lang.Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (mapped == null)
				{
					throw;
				}
				global::java.lang.Throwable.instancehelper_printStackTrace(mapped);
			}
			global::com.rennefen.mns.xmlchecker.MNSXMLFile.showStatsMode = true;
			// Both folders share one XSD cache and one checker. The flags make the scan report any
			// file in the correct folder that fails and any file in the incorrect folder that
			// passes.
			MNSXMLChecker.testfiles(xDescFolder, xsdSchemaCache, "\\correct", "КОРРЕКТНЫЕ", true, false);
			MNSXMLChecker.testfiles(xDescFolder, xsdSchemaCache, "\\incorrect", "НЕКОРРЕКТНЫЕ", false, true);
		}
		
		[LineNumberTable(new byte[]
		{
			93, 111, 102, 107, 102, 127, 
			17, 102, 103, 107, 104, 109, 
			103, 105, 120, 121, 105, 127, 
			33, 106, 103, 108, 237, 54, 
			235, 76, 102, 111, 127, 17, 
			127, 9, 127, 9, 111
		})]
		protected internal static void testmasks()
		{
			global::java.lang.System.@out.println("#######ВЕРСИЯ 2.2.3################");
			long startTime = global::java.lang.System.currentTimeMillis();
			// The clock starts before the format cache is built, so the total printed at the end
			// includes this load time as well as the mask tests.
			MNSFormatCache formatCache = new MNSFormatCache(global::com.rennefen.mns.formatchecker.MNSXMLChecker.XDESC);
			long endTime = global::java.lang.System.currentTimeMillis();
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ВРЕМЯ ЗАГРУЗКИ lifespan.xml: ").append(endTime - startTime).append("мс").toString());
			MNSXMLChecker.fileCnt = 0;
			MNSXMLChecker.totalSize = (long)0;
			global::java.io.File dir = new global::java.io.File(".");
			global::java.io.File[] files = dir.listFiles();
			for (int i = 0; i < files.Length; i++)
			{
				global::java.io.File f = files[i];
				string name = f.getName();
				// Only files named testmask*.xml (any case) in the working directory are used.
				// Each one is run with the shared format cache and counted.
				if (global::java.lang.String.instancehelper_endsWith(global::java.lang.String.instancehelper_toLowerCase(name), ".xml") && global::java.lang.String.instancehelper_startsWith(global::java.lang.String.instancehelper_toLowerCase(name), "testmask"))
				{
					long length = f.length();
					global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("======= ЗАПУСК ПРОВЕРКИ МАСОК, ФАЙЛ ").append(name).append(" размер ").append(length).append(" байт ======").toString());
					global::com.rennefen.mns.formatchecker.test.MaskCheckerTestCases maskCheckerTestCases = new global::com.rennefen.mns.formatchecker.test.MaskCheckerTestCases(name, formatCache);
					maskCheckerTestCases.test();
					MNSXMLChecker.fileCnt++;
					MNSXMLChecker.totalSize += length;
				}
			}
			endTime = global::java.lang.System.currentTimeMillis();
			global::java.lang.System.@out.println("========================================================");
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ОБЩЕЕ ВРЕМЯ ОБРАБОТКИ: ").append(endTime - startTime).append("мс").toString());
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("КОЛИЧЕСТВО ФАЙЛОВ: ").append(MNSXMLChecker.fileCnt).toString());
			global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("ОБЩИЙ РАЗМЕР: ").append(MNSXMLChecker.totalSize).toString());
			global::java.lang.System.@out.println("========================================================");
		}
		
		[LineNumberTable(new byte[]
		{
			159, 176, 102
		})]
		public MNSXMLChecker()
		{
		}
		
		[LineNumberTable(new byte[]
		{
			126, 102, 102, 102, 134, 100, 
			100, 127, 4, 102, 112, 111, 
			161, 103, 136, 103, 136, 114, 
			116, 114, 127, 9, 127, 11, 
			103, 136, 108, 107, 112, 116, 
			112, 106, 112, 106, 112, 106, 
			117, 103, 108, 108, 104, 109, 
			101, 103, 111, 255, 13, 70, 
			229, 61, 98, 127, 11, 135
		})]
		public static void main(string[] args)
		{
			com.rennefen.mns.xmlchecker.MNSXMLScriptReader.isRunningOnServer = false;
			string target = "";
			string outFileName = "user.err";
			string errFileName = "sys.err";
			try
			{
				// Arguments are target, output file and error file. When fewer are given, the
				// index exception is swallowed and the remaining defaults stay; with one argument,
				// user.err and sys.err are kept.
				target = args[0];
				outFileName = args[1];
				errFileName = args[2];
			}
			catch (global::System.Exception ex)
			{
				if (global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.Unused) == null)
				{
					throw;
				}
			}
			// This is handled before any redirection, so the version goes to the console;
			// startsWith means "-version" also matches.
			if (global::java.lang.String.instancehelper_startsWith(target, "-ver"))
			{
				global::java.lang.System.@out.println("Версия: 2.2.3");
				return;
			}
			global::java.io.File outFile;
			global::java.io.File errFile;
			try
			{
				outFile = new global::java.io.File(outFileName);
				errFile = new global::java.io.File(errFileName);
				// Old output files are removed first so each run starts with empty files.
				outFile.delete();
				errFile.delete();
				try
				{
					// For a bare file name such as the default user.err, getParent returns null
					// and new File(null) throws. The inner catch swallows that, so no folder is
					// created and the file lands in the working directory. In that case the error
					// file's folder step is skipped as well.
					global::java.io.File parentDir = new global::java.io.File(outFile.getParent());
					if (!parentDir.exists())
					{
						parentDir.mkdirs();
					}
					parentDir = new global::java.io.File(errFile.getParent());
					if (!parentDir.exists())
					{
						parentDir.mkdirs();
					}
				}
				catch (global::System.Exception dirEx)
				{
					if (global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(dirEx, global::IKVM.Runtime.ByteCodeHelper.MapFlags.Unused) == null)
					{
						throw;
					}
				}
			}
			catch (global::System.Exception fileEx)
			{
				// The run is abandoned only if the File objects themselves cannot be made. This
				// message still reaches the console because nothing has been redirected yet.
				global::java.lang.Exception error = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(fileEx, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (error == null)
				{
					throw;
				}
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("Критическая ошибка: ").append(global::java.lang.Throwable.instancehelper_getMessage(error)).toString());
				global::java.lang.Throwable.instancehelper_printStackTrace(error);
				return;
			}
			try
			{
				outFile.createNewFile();
				errFile.createNewFile();
				// From here on all output goes to the two files, including the catch below; the
				// error stream is redirected first, then the output stream.
				global::java.lang.System.setErr(new global::java.io.PrintStream(errFile));
				global::java.lang.System.setOut(new global::java.io.PrintStream(outFile));
				// Mode names are matched exactly and case-sensitively, before the .xml test. A
				// target that matches none of them and does not end in .xml goes to the format
				// checker.
				if (global::java.lang.String.instancehelper_equals(target, ""))
				{
					global::java.lang.System.err.println("Не заданы параметры командной строки!");
				}
				else if (global::java.lang.String.instancehelper_equals(target, "BENCHMARK"))
				{
					MNSXMLChecker.benchmark();
				}
				else if (global::java.lang.String.instancehelper_equals(target, "TESTFILES"))
				{
					MNSXMLChecker.testfiles();
				}
				else if (global::java.lang.String.instancehelper_equals(target, "TESTMASKS"))
				{
					MNSXMLChecker.testmasks();
				}
				else if (global::java.lang.String.instancehelper_endsWith(global::java.lang.String.instancehelper_toLowerCase(target), ".xml"))
				{
					global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger logger = new global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger();
					com.rennefen.mns.xmlchecker.XSDSchemaCache xsdCache = new com.rennefen.mns.xmlchecker.XSDSchemaCache(global::com.rennefen.mns.formatchecker.MNSXMLChecker.XDESC);
					MNSFormatCache mnsFormatCache = new MNSFormatCache(global::com.rennefen.mns.formatchecker.MNSXMLChecker.XDESC);
					// The lifespan data is loaded explicitly for this path before checking. The
					// returned verdict is ignored, so the result exists only as logger output in
					// the output file.
					mnsFormatCache.loadLifespan();
					MNSXMLChecker.checkFile(target, logger, xsdCache, mnsFormatCache);
				}
				else
				{
					global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger logger = new global::com.rennefen.mns.xmlchecker.SystemOutXMLCheckLogger();
					// The static checker is built here on demand, since checkFile(string, logger)
					// reads it.
					MNSXMLChecker.checker = new MNSFormatChecker(global::com.rennefen.mns.formatchecker.MNSXMLChecker.XDESC);
					MNSXMLChecker.checkFile(target, logger);
				}
			}
			catch (global::System.Exception runEx)
			{
				global::java.lang.Exception error = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(runEx, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (error == null)
				{
					throw;
				}
				// This goes to the redirected output file when the failure came after setOut.
				global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("Критическая ошибка: ").append(global::java.lang.Throwable.instancehelper_getMessage(error)).toString());
				global::java.lang.Throwable.instancehelper_printStackTrace(error);
			}
		}
		
		public static string getVersion()
		{
			return MNSXMLChecker.VERSION;
		}
		
		static MNSXMLChecker()
		{
		}
		
		/// <summary>
		/// Count and byte total of the files handled by the latest scan. They are written by
		/// checkFilesInFolder and testmasks and read by the reporting code.
		/// </summary>
		protected internal static int fileCnt = 0;
		
		protected internal static long totalSize = (long)0;
		
		/// <summary>
		/// Shared format checker. It is null until benchmark, testfiles or main's non-.xml path
		/// builds it.
		/// </summary>
		protected internal static global::com.rennefen.mns.formatchecker.MNSFormatChecker checker = null;
		public const string VERSION = "2.2.3";
		/// <summary>
		/// Relative folder name used for the XSD cache, the format cache and the checker in every
		/// mode.
		/// </summary>
		public const string XDESC = "XDesc";
		public static int jsOptimizationLevel = 9;
	}
}
