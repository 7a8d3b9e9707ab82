/*
 * Stores document files on local disk under a per-document folder and reads them back, keeping
 * large files gzip-compressed. Every path comes from getInternalFilename, which also creates the
 * folder. A stored name exists either as plain bytes or with the ".~gz" suffix appended. Writers
 * create one form and delete the other, so readers try the plain file first and fall back to the
 * compressed one. readFile, readFileToTmp and readStream all go through readStream, which hands
 * back a decompressing stream for ".~gz" files. Callers therefore always receive the original
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Data.Common;
using Courier.NET.engine;
using MelveLin.util;
using MelveLin.engine;
using System.IO.Compression;
using MelveLin.GUI;

namespace Courier.NET.DB
{
     public class CourierSimpleFileStore:ICourierFilestore
    {
        /// <summary>
        /// Marks the compressed form of a stored file. Callers never see it: it is stripped from
        /// listings and rejected in names passed to the write methods.
        /// </summary>
        private const string GZ_SUFFIX = ".~gz";
        /// <summary>
        /// Files shorter than 64 KB (65536 bytes) are always stored uncompressed; see
        /// isCompressionUseful.
        /// </summary>
        protected const int MIN_LENGTH_TO_COMPRESS = 64 * 1024;
        
        /// <summary>
        /// Builds StartupPath/Filestore/{docId/1000}/000/{docId}/{name}. For example, docId 12345
        /// and "a.pdf" give Filestore/12/000/12345/a.pdf. Only the last path segment of filename is
        /// kept, so a full path resolves to the same folder. The folder is created on every call,
        /// including read-only lookups.
        /// </summary>
        public static String getInternalFilename(int docId, String filename)
        {
            String topDir = Application.StartupPath + Path.DirectorySeparatorChar + "Filestore" + Path.DirectorySeparatorChar + (docId / 1000) + Path.DirectorySeparatorChar + "000" + Path.DirectorySeparatorChar + docId + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(topDir);
            return topDir + Path.GetFileName(filename);
        }

        /// <summary>
        /// Removes both the plain and the compressed form, since either may be present. A missing
        /// file is not an error for File.Delete. Any exception, such as a locked file, turns into a
        /// false result instead of propagating.
        /// </summary>
        public bool deleteFile(int docId, string filename)
        {   
            try
            {
                File.Delete(getInternalFilename(docId, filename));
                File.Delete(getInternalFilename(docId, filename + GZ_SUFFIX));
                RennefenLogger.info("[FILESTORE]Удаляем файл в хранилище: "+ filename);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        

        /// <summary>
        /// Buffers the whole file in memory. When failOnNotFound is false and neither form exists,
        /// null is returned; otherwise readStream throws. Compressed files come back already
        /// decompressed.
        /// </summary>
        public byte[] readFile(int docId, String filename, bool failOnNotFound = true)
        {
            using (Stream src = readStream(docId, filename, failOnNotFound))
            {
                if (src == null && !failOnNotFound)
                    return null;
                using (MemoryStream ms = new MemoryStream())
                {
                    ZipUtils.copyStream(src, ms);
                    return ms.ToArray();
                }
            }
        }
        
        
        /// <summary>
        /// Lists stored names for a document with the ".~gz" suffix removed. Without a mask every
        /// file is returned. With a mask, the mask is also matched with the suffix appended, so
        /// compressed files are found under their logical name. A name stored in both forms would
        /// be listed twice.
        /// </summary>
        public List<String> getAssociatedFilenames(int docId,String filemask="")
        {
            List<String> res = new List<string>();
            String dir = getInternalFilename(docId,"");
            if (!Directory.Exists(dir))
                return res;
            DirectoryInfo di = new DirectoryInfo(dir);
            FileInfo[] fi = string.IsNullOrEmpty(filemask) ? di.GetFiles() : di.GetFiles(filemask);
            List<FileInfo> lfi = fi.ToList();
            if (!string.IsNullOrEmpty(filemask))
                lfi.AddRange(di.GetFiles(filemask + GZ_SUFFIX).ToList());

            foreach (FileInfo file in lfi)
            {
                String name = file.Name;
                if (name.EndsWith(GZ_SUFFIX))
                    name = name.Substring(0, name.Length - GZ_SUFFIX.Length);
                res.Add(name);
            }
            return res;
        }

        /// <summary>
        /// Resolves the name through the database first, so this throws if no DOCS or
        /// DOC_ATTACHMENTS row matches.
        /// </summary>
        public byte[] readFile(int docId, int? attId)
        {
            String filename = getDBFileName(docId, attId);
            return readFile(docId, filename, true);
        }

        /// <summary>
        /// A null or zero attId selects the document's own file from DOCS; any other value selects
        /// the attachment row. MAX collapses the result to a single value. It yields null when no
        /// row matches, which is turned into an exception here.
        /// </summary>
        public static String getDBFileName(int docId, int? attId)
        {
            String filename = null;
            if (attId == null || attId==0)
            {
                filename = DBHelper.executeScalar<String>("SELECT MAX(DOC_FILENAME) FROM DOCS WHERE DOC_ID=@param1", docId);
            }
            else
            {
                filename = DBHelper.executeScalar<String>("SELECT MAX(ATT_FILENAME) FROM DOC_ATTACHMENTS WHERE ATT_ID=@param1", attId);
            }
            if (filename==null)
                throw new Exception("Не удалось обнаружить файл в хранилище по docId=" + docId + " и attId=" + attId);
            return filename;
        }

        /// <summary>
        /// Rejecting names that already end in ".~gz" keeps a stored name from colliding with
        /// another file's compressed form.
        /// </summary>
        public void writeFile(int docId, String filename, byte[] content)
        {
            String shortFilename = Path.GetFileName(filename);
            if (shortFilename.ToLower().EndsWith(GZ_SUFFIX))
                throw new Exception("Данный тип расширения недопустим для хранилища!");

            bool compress = isCompressionUseful(shortFilename, content.Length);
             

            String normalFull=getInternalFilename(docId, shortFilename);
            String gzFull=normalFull+GZ_SUFFIX;
            // After either branch only one form remains on disk, so a later read cannot pick up a
            // stale copy in the other format.
            if (compress)
            {
                File.WriteAllBytes(getInternalFilename(docId, gzFull), CourierFilestore.compress(content));
                File.Delete(normalFull);
            }
            else
            {
                File.WriteAllBytes(normalFull, content);
                File.Delete(gzFull);
            }
        }
        /// <summary>
        /// A rename that differs only in letter case is skipped. Any file already stored under the
        /// new name is deleted in both forms first, and the move keeps the compression state. The
        /// compressed file is moved only when the plain one is absent. Otherwise the plain file is
        /// moved, and File.Move throws if it is also missing.
        /// </summary>
        public void updateFileName(int docId, String oldName, String newName)
        {
            if (oldName.Equals(newName, StringComparison.OrdinalIgnoreCase))
                return;
            String fullNewName = getInternalFilename(docId, newName);
            
            if (File.Exists(fullNewName))
                File.Delete(fullNewName);
            if (File.Exists(fullNewName + GZ_SUFFIX))
                File.Delete(fullNewName + GZ_SUFFIX);

            if (!File.Exists(getInternalFilename(docId, oldName)) && File.Exists(getInternalFilename(docId, oldName + GZ_SUFFIX)))
            {
                File.Move(getInternalFilename(docId, oldName+GZ_SUFFIX), fullNewName + GZ_SUFFIX);
            }else  File.Move(getInternalFilename(docId, oldName), fullNewName);

            RennefenLogger.info("[FILESTORE]Переименовываем файл в хранилище: " + oldName + "=>" + newName);
        }

        /// <summary>
        /// Compression is used only for files of at least 64 KB whose name does not end in .zip,
        /// .jpg or .bin. Names containing ".sign" or ".sgn" anywhere are also excluded. For
        /// example, a 100 KB "report.xml" is compressed, while "data.sign.xml" of any size is not.
        /// </summary>
        protected bool isCompressionUseful(String filename, long length)
        {
            if (length < MIN_LENGTH_TO_COMPRESS)
                return false;
            String lcName = filename.ToLower();

            return !lcName.EndsWith(".zip") && !lcName.EndsWith(".jpg") && !lcName.EndsWith(".bin") && lcName.IndexOf(".sign") < 0 && lcName.IndexOf(".sgn") < 0;

        }

        /// <summary>
        /// Same storage rules as writeFile, but the source is a file on disk and progress is shown
        /// in the GUI. The ".~gz" check here uses the name as given, not only its last segment.
        /// </summary>
        public void writeFileFromFS(int docId,String filename, String srcFilePath)
        {
            if (filename.ToLower().EndsWith(GZ_SUFFIX))
                throw new Exception("Данный тип расширения недопустим для хранилища!");
            String normalFull = getInternalFilename(docId, filename);
            String dstPath = normalFull;
            FileInfo info=new FileInfo(srcFilePath);
            bool compress = isCompressionUseful(filename,info.Length);

            // The compressed branch reads the whole source into a byte array before writing it.
            if (compress)
            {
                GenericArmGUI.showSubProgress("Сжатие на лету...");
                byte[] compData= CourierFilestore.compressFromFile(srcFilePath, true);
                GenericArmGUI.showSubProgress("Запись в хранилище...");

                File.WriteAllBytes(normalFull+GZ_SUFFIX, compData);
                File.Delete(normalFull);
            }
            else
            {
                // When the target already exists, the copy goes to a temporary file first. The
                // stored file is replaced only after the copy finishes.
                if (File.Exists(normalFull))
                    dstPath = GenericArmEngine.TempPath + Path.DirectorySeparatorChar + Path.GetFileName(normalFull);


                try
                {
                    using (FileStream src = new FileStream(srcFilePath, FileMode.Open, FileAccess.Read))
                    {
                        using (FileStream dst = new FileStream(dstPath, FileMode.Create, FileAccess.Write))
                        {
                            byte[] buf = new byte[65536];
                            long count = 0;
                            long total = src.Length;
                            // Starting at -1 makes the first chunk (0 MB) trigger a progress
                            // update. After that the form is refreshed once per completed
                            // megabyte. For example, 3 MB written of 10 MB shows 30 percent.
                            long mb = -1;
                            GenericArmGUI.showProgressForm("Запись в файловое хранилище...", -1);
                            while (true)
                            {
                                int n = src.Read(buf, 0, 65536);
                                // An empty source breaks out here before any progress update, so
                                // the percentage is never computed with a zero total.
                                if (n <= 0)
                                    break;
                                dst.Write(buf, 0, n);
                                count += n;
                                long mbc = count / (1024 * 1024);
                                if (mbc > mb)
                                {
                                    mb = mbc;
                                    String fileSize = TextUtils.verboseFileSize(total);
                                    GenericArmGUI.showProgressForm("Запись в файловое хранилище: " + mbc + "МБ из " + fileSize, (int)(100*count/total));
                                }
                            }
                            dst.Flush();
                        }
                    }
                    // The swap order is: remove the old plain file, move the new copy into place,
                    // then drop any compressed form.
                    if (normalFull != dstPath)
                    {
                        File.Delete(normalFull);
                        File.Move(dstPath, normalFull);
                        File.Delete(normalFull + GZ_SUFFIX);
                    }
                }
                catch (Exception ex)
                {
                    // Only the temporary copy is removed on failure; the error is rethrown
                    // wrapped.
                    if (normalFull != dstPath)
                    {
                        File.Delete(dstPath);
                    }
                    throw new Exception("Ошибка записи в файловое хранилище БД", ex);
                }
                finally
                {
                    GenericArmGUI.hideProgressForm();
                }
            }
        }

        /// <summary>
        /// Copies the stored file, decompressed, into the application temp folder under its short
        /// name, overwriting any file already there. Returns "" instead of a path when the file is
        /// missing and failOnNotFound is false.
        /// </summary>
        public String readFileToTmp(int docId, String filename, bool failOnNotFound = true)
        {
            String dstPath = GenericArmEngine.TempPath +Path.DirectorySeparatorChar+ Path.GetFileName(filename);

            using (Stream src = readStream(docId, filename, failOnNotFound))
            {
                if (src == null) return "";
                using (FileStream fs = new FileStream(dstPath, FileMode.Create, FileAccess.Write))
                {
                    ZipUtils.copyStream(src, fs);
                }
            }
            return dstPath;
        }

        /// <summary>
        /// Returns a stream the caller must dispose. When the plain file is missing, the compressed
        /// path is assumed. If that also does not exist, null is returned when failOnNotFound is
        /// false; otherwise opening it fails. Every failure, including a missing file, is rethrown
        /// wrapped with the original message.
        /// </summary>
        public Stream readStream(int docId, String filename, bool failOnNotFound=true)
        {
            try
            {
                bool zip = false;
                String normalFull = getInternalFilename(docId, filename);
                String srcPath = normalFull;
                if (!File.Exists(normalFull))
                {
                    normalFull += GZ_SUFFIX;
                    zip = true;
                }
                if (!failOnNotFound && !File.Exists(normalFull))
                {
                    RennefenLogger.warn("Файл отсутствует в хранилище: " + srcPath);
                    return null;
                }

                FileStream fs = new FileStream(normalFull, FileMode.Open, FileAccess.Read);
                return zip ? CourierFilestore.decompressToStream(fs) : fs;
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка чтения файла из хранилища: " + ex.Message, ex);
            }
        }
         
    }
}
