using System;
using System.Collections.Generic;
using System.Linq;
using Courier.NET.engine;
using System.Data.Common;
using MelveLin.util;
using MelveLin.engine;
using System.IO.Compression;
using MelveLin.GUI;
using System.IO;

namespace Courier.NET.DB
{
    /// <summary>
    /// Keeps document files in the FILESTORE table, one row per document id and file name.
    /// FILE_COMPRESSED marks rows whose content is gzip, and every read path depends on that flag.
    /// </summary>
    public class CourierFilestore : ICourierFilestore
    {
        protected CourierEngine engine;

        public bool AlsoStoreInFilesystem { get; set; }

        public CourierFilestore(CourierEngine engine)
        {
            this.engine = engine;
            // Reads the DebugFilestore attribute of the first DataBase element. Only "TRUE", in
            // any letter case, turns on the extra uncompressed copy on disk.
            AlsoStoreInFilesystem = MelveLin.util.XmlUtil.getAttrValue(engine.Settings.GetElementsByTagName("DataBase")[0], "DebugFilestore").Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Читает файл из файлового хранилища БД в виде
        /// массива байтов
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="filename">имя файла</param>
        /// <param name="failOnNotFound">Выбрасывать ошибку, если файл не найден, или нет?</param>
        /// <returns></returns>
        public byte[] readFile(int docId, string filename, bool failOnNotFound = true)
        {
            byte[] content;
            string outFileName;
            Stream stream;
            // Only content is used for ARRAY. The file name and stream outputs stay empty.
            readFileInternal(docId, filename, failOnNotFound, FileReturnType.ARRAY, out content, out outFileName, out stream);
            return content;
        }

        protected enum FileReturnType { ARRAY, FILE, STREAM };
        /// <summary>
        /// Читает файл из БД и выполняет необходимые операции в зависимости от того,
        /// в каком виде файл нужен
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <param name="failOnNotFound"></param>
        /// <param name="retType"></param>
        /// <param name="content"></param>
        /// <param name="outFileName"></param>
        /// <param name="stream"></param>
        protected void readFileInternal(int docId, string filename, bool failOnNotFound, 
            FileReturnType retType, out byte[] content, out string outFileName, out Stream stream)
        {
            // Every output is set before the query, so the not-found path without failOnNotFound
            // returns null content, an empty name and a null stream.
            outFileName = "";
            content = null;
            stream = null;
            DbCommand cmd = DBHelper.createCommand("SELECT * FROM FILESTORE WHERE FILE_DOC_ID=@docId AND FILE_FILENAME=@filename",
                engine.getDBConnection());
            // This query can be long
            cmd.CommandTimeout = engine.getIntSetting("Debug", "HugeFileDBTimeout", 180);
            DBHelper.addWithValue(cmd, "docId", docId);
            DBHelper.addWithValue(cmd, "filename", filename);
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                if (!reader.Read())
                {
                    // The reader is closed before the warning or throw, so no open reader is left
                    // on the shared connection.
                    reader.Close();
                    if (!failOnNotFound)
                    {
                        RennefenLogger.warn("Файл " + filename + " не найден в хранилище!");
                        return;
                    }
                    throw new Exception("Файл " + filename + " не найден в хранилище!");
                }
                try
                {
                    // This flag must match what writeFileToDB stored. Decompressing a raw row, or
                    // skipping decompression on a gzip row, corrupts the result.
                    bool compressed = (bool)reader["FILE_COMPRESSED"];
                    // Читаем содержимое блоба
                    content = (byte[])reader["FILE_CONTENT"];
                    // Если есть сжатие
                    switch (retType)
                    {
                        case FileReturnType.FILE:
                            // распаковка в файл
                            outFileName = CourierEngine.TempPath + Path.DirectorySeparatorChar + Path.GetFileName(filename);
                            if (compressed)
                                decompressToFile(content, outFileName);
                            else
                                File.WriteAllBytes(outFileName, content);
                            break;
                        case FileReturnType.ARRAY:
                            // распаковка массива
                            if (compressed)
                                content = decompress(content);
                            break;
                        case FileReturnType.STREAM:
                            if (compressed)
                                stream = decompressToStream(new MemoryStream(content));
                            else
                                stream = new MemoryStream(content);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the switch, including a disk write error, is reported as a
                    // decompression error. The original is kept as the inner exception.
                    throw new Exception("Ошибка распаковки сжатого блоба: " + e.Message, e);
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Disposing the returned BufferedStream also disposes the GZipStream and the stream under
        /// it.
        /// </summary>
        public static Stream decompressToStream(Stream zippedStream)
        {
            return new BufferedStream(new GZipStream(zippedStream,
                CompressionMode.Decompress));
        }

        /// <summary>
        /// Возвращает список связанных с файлом документа в БД файлов
        /// (Документ-Приложения-ЭЦП-...)
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filemask"></param>
        /// <returns></returns>
        public List<string> getAssociatedFilenames(int docId, string filemask="")
        {
            // Turns a file mask into a LIKE pattern. "_" is bracketed first so that the "_" made
            // from "?" stays a wildcard. For example, "doc_*.sig?" becomes "doc[_]%.sig_".
            string normMask = filemask.Replace("_", "[_]").Replace("*", "%").Replace("?", "_").Trim();
            // An empty or blank mask adds no condition and lists every file of the document.
            string condition = String.IsNullOrEmpty(normMask) ? "" : " AND FILE_FILENAME LIKE @mask";
            List<string> result = new List<string>();
            DbCommand cmd = DBHelper.createCommand("SELECT FILE_FILENAME FROM FILESTORE WHERE FILE_DOC_ID=@docId" + condition,
                engine.getDBConnection());
            DBHelper.addWithValue(cmd, "docId", docId);
            if (!String.IsNullOrEmpty(condition))
                DBHelper.addWithValue(cmd, "mask", normMask);
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(reader["FILE_FILENAME"].ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает основной файл документа или файл приложения
        /// как массив байтов
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="attId">ID приложения - может быть null</param>
        /// <returns>Данные файла</returns>
        public byte[] readFile(int docId, int? attId)
        {
            // When attId is given, the attachment is read and docId is ignored.
            if (attId.HasValue)
            {
                CourierAttachment att = new CourierAttachment();
                att.getById(attId.Value);
                return att.getFile();
            }
            else
            {
                CourierDocument doc = new CourierDocument();
                doc.getById(docId);
                return doc.getFile();
            }
        }

        /// <summary>
        /// leaveOpen is true so that the MemoryStream is still readable after the gzip stream
        /// closes.
        /// </summary>
        public static byte[] compress(byte[] content)
        {
            using (MemoryStream msCompress = new MemoryStream())
            using (GZipStream gs = new GZipStream(msCompress, CompressionMode.Compress, true))
            {
                gs.Write(content, 0, content.Length);
                // Closing writes the last compressed block and the gzip trailer. Calling ToArray
                // before this would give truncated data.
                gs.Close();
                return msCompress.ToArray();
            }
        }

        /// <summary>
        /// Serialises the out-of-memory fallback, because every caller uses the same temp file
        /// name, unzip.bin.
        /// </summary>
        private static Object ziplock = new object();

        public static byte[] decompress(byte[] content)
        {
            try
            {
                using (MemoryStream msDecompress = new MemoryStream())
                {
                    GZipStream gsCompress = new GZipStream(new MemoryStream(content), 
                        CompressionMode.Decompress);
                    ZipUtils.copyStream(gsCompress, msDecompress);
                    return msDecompress.ToArray();
                }
            }
            catch (OutOfMemoryException e)
            {
                // The fallback decompresses to disk and reads the file back. The result array
                // still needs memory for the whole uncompressed size.
                RennefenLogger.warn("Не хватило памяти для распаковки - пытаемся лить через файл..."+e.Message);
                GC.Collect();
                lock (ziplock)
                {
                    string tmpFname = CourierEngine.TempPath + Path.DirectorySeparatorChar +
                        "unzip.bin";
                    using (FileStream fs = new FileStream(tmpFname, FileMode.Create, FileAccess.ReadWrite))
                    {
                        GZipStream gsCompress = new GZipStream(new MemoryStream(content),
                            CompressionMode.Decompress);
                        ZipUtils.copyStream(gsCompress, fs);
                    }
                    byte[] result = File.ReadAllBytes(tmpFname);
                    File.Delete(tmpFname);
                    return result;
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file with the same name.
        /// </summary>
        public static void decompressToFile(byte[] content, string fname)
        {
            using (FileStream fs = new FileStream(fname, FileMode.Create, FileAccess.Write))
            {
                GZipStream gsCompress = new GZipStream(new MemoryStream(content),
                    CompressionMode.Decompress);
                ZipUtils.copyStream(gsCompress, fs);
            }
        }

        /// <summary>
        /// Сжатие файла "на ходу" - Потоковым алгоритмом ("таблетками по 1 мб")
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="showProgress"></param>
        /// <returns></returns>
        public static byte[] compressFromFile(string fname, bool showProgress = true)
        {
            FileInfo fi = new FileInfo(fname);
            // The original length is used only for the log line.
            long itemsLength = fi.Length;
            using (MemoryStream msCompress = new MemoryStream())
            {
                using (GZipStream gs = new GZipStream(msCompress, CompressionMode.Compress, true))
                using (FileStream fsIn = new FileStream(fname, FileMode.Open, FileAccess.Read))
                {
                    // Читаем и запихиваем в сжиматель порциями 64 КБ
                    byte[] buffer = new byte[65536];
                    long currentSize = 0;
                    long currentShown = 0;
                    // Progress appears once per whole megabyte. After 16 chunks of 65536 bytes,
                    // currentSize is 1048576, currentStep becomes 1 and "1МБ" is shown.
                    int progressStep = 1048576; // 1 мб
                    while (true)
                    {
                        int cb = fsIn.Read(buffer, 0, buffer.Length);
                        if (cb <= 0) break;
                        gs.Write(buffer, 0, cb);
                        currentSize += cb;
                        long currentStep = currentSize / progressStep;
                        if (currentStep > currentShown)
                        {
                            currentShown = currentStep;
                            GenericArmGUI.showSubProgress("Сжатие файла для помещения в БД: " + currentShown + "МБ...");
                        }
                    }
                    // Close flushes the gzip trailer into msCompress before ToArray. leaveOpen
                    // keeps msCompress usable after that.
                    gs.Close();
                    byte[] resBytes = msCompress.ToArray();
                    long comprLen = resBytes.Length;
                    RennefenLogger.info("Размер блоба до сжатия: " + itemsLength + ", размер после сжатия: " + comprLen);
                    // The progress form is hidden only when compression succeeds.
                    GenericArmGUI.hideProgressForm();
                    return resBytes;
                }
            }
        }

        /// <summary>
        /// Files under 2 KB are stored raw. So are names ending in .zip or .jpg, and names
        /// containing .sign or .sgn anywhere. For example, "act.sgn.xml" is not compressed.
        /// </summary>
        protected bool isCompressionUseful(string filename, int length)
        {
            if (length < MIN_LENGTH_TO_COMPRESS)
                return false;
            string fnameLower = filename.ToLower();
            // Специфичные расширения файлов не надо сжимать
            return !fnameLower.EndsWith(".zip") && 
                !fnameLower.EndsWith(".jpg") && 
                fnameLower.IndexOf(".sign") < 0 &&
                fnameLower.IndexOf(".sgn") < 0;
        }

        /// <summary>
        /// 2048 bytes.
        /// </summary>
        protected const int MIN_LENGTH_TO_COMPRESS = 1024*2; // 2 кб

        /// <summary>
        /// Записывает файл в файловое хранилище БД, проверяя настройки экономии места
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="filename">имя файла</param>
        /// <param name="content">содержимое файла</param>
        public void writeFile(int docId, string filename, byte[] content)
        {
            // The decision uses the original length and name, before any compression.
            bool compress = isCompressionUseful(filename, content.Length);
            if (AlsoStoreInFilesystem)
            {
                // The debug copy on disk is always the uncompressed content.
                File.WriteAllBytes(CourierSimpleFileStore.getInternalFilename(docId, filename), content);
            }
            if (compress)
            {
                byte[] initial = content;
                // content now holds gzip data. initial keeps the original only for the log line.
                content = CourierFilestore.compress(content);
                byte[] compressed = content;
                RennefenLogger.info("Размер блоба до сжатия: " + initial.Length +
                    ", размер после сжатия: " + compressed.Length);
            }
            writeFileToDB(docId, filename, content, compress);
        }

        /// <summary>
        /// Записывает файл в файловое хранилище БД, при этом перед запись предварительно
        /// удаляет файл, с целью "переписывает поверх". Записывает в базу "голые" данные
        /// без дополнительного сжатия
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="filename"></param>
        /// <param name="content"></param>
        private void writeFileToDB(int docId, string filename, byte[] content, bool compressed)
        {
            // Deleting first means a write replaces any existing row with this document id and
            // file name, instead of adding a second one.
            deleteFile(docId, filename);
            DbCommand cmd = DBHelper.createCommand("INSERT INTO FILESTORE (FILE_DOC_ID, FILE_FILENAME, FILE_CONTENT, FILE_COMPRESSED) VALUES (@docId,@filename,@content, @compressed)",
                engine.getDBConnection());
            // Above 10 MB (10,485,760 bytes of the content as stored, possibly compressed), the
            // longer timeout applies. Smaller writes use the command's default timeout.
            if (content.Length > 10 * 1024 * 1024)
                cmd.CommandTimeout = engine.getIntSetting("Debug", "HugeFileDBTimeout", 180);
            DBHelper.addWithValue(cmd, "docId", docId);
            DBHelper.addWithValue(cmd, "filename", filename);
            DBHelper.addWithValue(cmd, "content", content);
            DBHelper.addWithValue(cmd, "compressed", compressed);
            // An insert that affects no rows is treated as a failure.
            if (cmd.ExecuteNonQuery() == 0)
                throw new Exception("Не удалось занести содержимое файла в хранилище БД!");
        }

        /// <summary>
        /// Удаляет файл из файлового хранилища БД
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="filename">имя файла</param>
        /// <returns>true - удалено успешно</returns>
        public bool deleteFile(int docId, string filename)
        {
            DbCommand cmd = DBHelper.createCommand("DELETE FROM FILESTORE WHERE FILE_DOC_ID=@docId AND FILE_FILENAME=@filename",
                engine.getDBConnection());
            DBHelper.addWithValue(cmd, "docId", docId);
            DBHelper.addWithValue(cmd, "filename", filename);
            RennefenLogger.info("[FILESTORE]Удаляем файл в хранилище: " + filename);
            // Returns false when no row matched. A missing file is not an error.
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Переименовывает файл в файловом хранилище БД
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="oldName">старое имя файла</param>
        /// <param name="newName">новое имя файла</param>
        public void updateFileName(int docId, string oldName, string newName)
        {
            // Names that differ only in letter case are treated as equal, so a rename that only
            // changes case does nothing.
            if (oldName.Equals(newName, StringComparison.OrdinalIgnoreCase))
                return;
            // The target name is removed first so that the rename cannot leave two rows with
            // newName for one document.
            deleteFile(docId, newName);
            DBHelper.execute("update FILESTORE set FILE_FILENAME=@param1 where FILE_DOC_ID=@param2 AND FILE_FILENAME=@param3",
                new object[] { newName, docId, oldName });
            RennefenLogger.info("[FILESTORE]Переименовываем файл в хранилище: " + oldName + "=>" + newName);
        }

        /// <summary>
        /// Читает файл из БД, распаковывает и сохраняет в файловую систему
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="filename">имя файла</param>
        /// <param name="isCopy">если TRUE, то файл в TMP-папке шлюза и его можно удалить при перезаписи уже файла</param>
        /// <returns>имя файла на диске</returns>
        protected string readFileToFS(int docId, string filename, out bool isCopy, bool failOnNotFound=true)
        {
            byte[] content;
            string outFileName;
            Stream stream;
            readFileInternal(docId, filename, failOnNotFound, FileReturnType.FILE, out content, out outFileName, out stream);
            // Always true, because readFileInternal always writes to the temp folder.
            isCopy = true;
            return outFileName;
        }

        /// <summary>
        /// Создает файл в файловом хранилище БД непосредственно из файла на диске - с сжатием
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="filename">имя файла</param>
        /// <param name="srcFilePath">имя файла на диске</param>
        public void writeFileFromFS(int docId, string filename, string srcFilePath)
        {
            GenericArmGUI.showSubProgress("Сжатие на лету...");
            FileInfo fi = new FileInfo(srcFilePath);
            // Uses the same compression rules as writeFile. AlsoStoreInFilesystem is not consulted
            // on this path.
            bool compress = isCompressionUseful(filename, (int)fi.Length);
            // Compression streams from disk in chunks. The uncompressed path reads the whole file
            // into memory.
            byte[] content = compress ? compressFromFile(srcFilePath, true) : File.ReadAllBytes(srcFilePath);
            GenericArmGUI.showSubProgress("Занесение в БД...");
            writeFileToDB(docId, filename, content, compress);
        }

        /// <summary>
        /// Читает файл из БД, распаковывает и сохраняет в TMP-файл
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="filename">имя файла</param>
        /// <returns>имя файла на диске</returns>
        public string readFileToTmp(int docId, string filename, bool failOnNotFound=true)
        {
            bool isCopy = true;
            // The isCopy value is discarded.
            return readFileToFS(docId, filename, out isCopy, failOnNotFound);
        }

        /// <summary>
        /// Возвращает поток к файлу в хранилище БД
        /// </summary>
        /// <param name="docId">ID документа</param>
        /// <param name="filename">имя файла</param>
        /// <returns>поток</returns>
        public Stream readStream(int docId, string filename, bool failOnNotFound=true)
        {
            byte[] content;
            string outFileName;
            Stream stream;
            // The caller owns the returned stream. It is null when the file is missing and
            // failOnNotFound is false.
            readFileInternal(docId, filename, failOnNotFound, FileReturnType.STREAM, out content, out outFileName, out stream);
            return stream;
        }
    }
}
