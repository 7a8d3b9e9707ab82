/*
 * Checks a text-format file in one pass. The subclass reads the file header, then each document up
 * to the === marker is checked by a fresh checker from getDocChecker, which also supplies one
 * payer entry for the digest. A document checker that reads no lines is skipped over with the
 * reader, so the loop always moves on. At the end the number of documents read is compared with
 * the declared count.
 */
using com.rennefen.mns.formatchecker.doc;
using com.rennefen.mns.formatchecker.intf;
using com.rennefen.mns.formatchecker.util;

namespace com.rennefen.mns.formatchecker
{
	/// <summary>
	/// Проверка файла текстового формата: заголовок файла (readMainHeader), затем документы до маркера ===,
	/// каждый - проверщиком getDocChecker(); сведения о плательщиках собираются в digest.
	/// </summary>
	public abstract class BasicMNSFileChecker : java.lang.Object, IMNSBasicFormatChecker
	{
		protected internal MNSDocByteArrayReader reader;
		protected internal IMNSFormatChecker checker;
		protected internal string majorVersion;
		protected internal CaseInsensitiveHashMap fileHeaderInfo;
		protected internal int docNumClaimed;
		protected internal java.util.List log;
		protected internal SimpleMNSFileInfo digest;

		/// <summary>
		/// Leaves reader, checker and majorVersion null; they must be set before checkDocument.
		/// </summary>
		public BasicMNSFileChecker()
		{
		}

		public BasicMNSFileChecker(MNSDocByteArrayReader reader, IMNSFormatChecker checker, string majorVersion)
		{
			this.reader = reader;
			this.checker = checker;
			this.majorVersion = majorVersion;
		}

		protected internal abstract CaseInsensitiveHashMap readMainHeader(java.util.List log);

		protected internal abstract GenericMNSFormChecker getDocChecker();

		public virtual java.util.List checkDocument()
		{
			log = new java.util.ArrayList();
			// The returned map is discarded: the digest is built from the fileHeaderInfo field, so
			// readMainHeader must set that field and docNumClaimed itself.
			readMainHeader(log);
			digest = new SimpleMNSFileInfo(fileHeaderInfo);
			int docCount = 0;
			while (true)
			{
				string line = reader.peekLineCP866();
				if (line == null)
				{
					log.add(new MNSFormatError("", MNSFormatError.WRONG_STRUCT, "Неожиданный конец файла, файл должен заканчиваться маркером " + MNSDocByteArrayReader.FILE_END, reader.getLineNum()));
					break;
				}
				if (line == MNSDocByteArrayReader.FILE_END)
					break;
				int lineNum = reader.getLineNum();
				GenericMNSFormChecker docChecker = getDocChecker();
				log.addAll(docChecker.checkFormat());
				digest.getPayers().add(docChecker.getPayerInfo());
				docCount++;
				// When the checker consumed nothing, the reader skips to the end of the form; for
				// versions not starting with 2 it also stops at the next ПризФОтч or ИдДок line.
				if (reader.getLineNum() == lineNum)
					reader.skipTillNextHeader(!majorVersion.StartsWith("2"));
			}
			// For example, three documents read against a declared КолДок of 2 adds one error.
			if (docCount != docNumClaimed)
				log.add(new MNSFormatError("КолДок", MNSFormatError.WRONG_VALUE, "Количество документов в файле (" + docCount + ") не совпадает со значением КолДок (" + docNumClaimed + ")", reader.getLineNum()));
			return log;
		}

		public virtual MNSFormatCache getSchemaCache()
		{
			return checker.getSchemaCache();
		}

		public virtual SimpleMNSFileInfo getFileDigest()
		{
			return digest;
		}

		public virtual IMNSFormatChecker getRootChecker()
		{
			// Falls back to this object only if it implements the interface, otherwise null.
			return checker ?? this as IMNSFormatChecker;
		}

		public virtual java.util.Map getFileHeaderInfo()
		{
			// Prefers fileHeaderInfo, then the digest's info; null when neither exists.
			return fileHeaderInfo != null || digest == null ? fileHeaderInfo : digest.getInfo();
		}
	}
}
