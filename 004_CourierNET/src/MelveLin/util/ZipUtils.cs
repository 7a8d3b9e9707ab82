/*
 * Packs and unpacks zip archives, on disk and in memory, with System.IO.Compression. All paths go
 * through MemoryFile lists: zip reads the files into one, zip and zipToMemory share zipTo, and
 * unzip extracts through unzipToMemory. Whole archives are therefore held in memory.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace MelveLin.util
{
    /// <summary>Файл в памяти: имя и содержимое (элемент zip-архива)</summary>
    public class MemoryFile
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public MemoryFile(string fileName, byte[] content) { FileName = fileName; Content = content; }
    }

    /// <summary>Zip-архивы на диске и в памяти</summary>
    public static class ZipUtils
    {
        /// <summary>Принудительный Zip64 (ZipArchive сам переходит на Zip64 для больших файлов)</summary>
        public static bool Force64Zip { get; set; }

        public static void copyStream(Stream src, Stream dest)
        {
            src.CopyTo(dest);
        }

        /// <summary>Архивирует файлы (имена в архиве - без каталогов); level 0..9 - степень сжатия</summary>
        public static void zip(string zipFile, List<string> files, int level)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipFile)));
            using (FileStream fs = new FileStream(zipFile, FileMode.Create))
                zipTo(fs, files.ConvertAll(f => new MemoryFile(Path.GetFileName(f), File.ReadAllBytes(f))), level);
        }

        public static byte[] zipToMemory(List<MemoryFile> files, int level)
        {
            MemoryStream ms = new MemoryStream();
            // zipTo disposes the archive before it returns, and that disposal writes the central
            // directory. Only after this does ToArray give a complete archive.
            zipTo(ms, files, level);
            return ms.ToArray();
        }

        static void zipTo(Stream s, List<MemoryFile> files, int level)
        {
            // Level 0 stores without compression, 1 to 4 map to Fastest, and 5 and above map to
            // Optimal. For example, level 6 gives Optimal.
            CompressionLevel cl = level == 0 ? CompressionLevel.NoCompression : level < 5 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
            // leaveOpen is true, so the caller's stream stays open after the archive is disposed;
            // zip closes its own FileStream.
            using (ZipArchive za = new ZipArchive(s, ZipArchiveMode.Create, true))
                foreach (MemoryFile f in files)
                    using (Stream es = za.CreateEntry(f.FileName, cl).Open())
                        es.Write(f.Content, 0, f.Content.Length);
        }

        public static List<MemoryFile> unzipToMemory(Stream s)
        {
            return unzipToMemory(s, null);
        }

        /// <summary>Распаковывает в память все файлы архива или только перечисленные</summary>
        public static List<MemoryFile> unzipToMemory(Stream s, List<string> onlyFiles)
        {
            List<MemoryFile> res = new List<MemoryFile>();
            using (ZipArchive za = new ZipArchive(s, ZipArchiveMode.Read, true))
                foreach (ZipArchiveEntry e in za.Entries)
                {
                    // Entries with an empty Name are folders. onlyFiles is matched
                    // case-sensitively against the full path inside the archive.
                    if (e.Name == "" || (onlyFiles != null && !onlyFiles.Contains(e.FullName))) continue;
                    using (Stream es = e.Open())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        es.CopyTo(ms);
                        res.Add(new MemoryFile(e.FullName, ms.ToArray()));
                    }
                }
            return res;
        }

        public static void unzip(Stream s, string path)
        {
            foreach (MemoryFile f in unzipToMemory(s))
            {
                string dest = Path.GetFullPath(Path.Combine(path, f.FileName));
                // The prefix ends with a separator so that a sibling folder such as out2 is not
                // accepted for out. An entry like ..\x.txt that resolves outside path throws, but
                // files extracted before it stay written.
                if (!dest.StartsWith(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, System.StringComparison.Ordinal))
                    throw new InvalidDataException("Файл архива вне каталога распаковки: " + f.FileName);
                // Subfolders named in the entry path are created as needed.
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.WriteAllBytes(dest, f.Content);
            }
        }
    }
}
