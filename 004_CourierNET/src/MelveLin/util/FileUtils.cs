/*
 * Small file helpers: a guarded Windows call that sets the native DLL search directory, a
 * file-mask picker for dialog filters, and bounded reads of bytes or characters from a stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MelveLin.util
{
    public static class FileUtils
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetDllDirectory")]
        static extern bool SetDllDirectoryW(string path);

        /// <summary>Каталог поиска неуправляемых dll (x86/x64 версии библиотек)</summary>
        public static bool SetDllDirectory(string path)
        {
            // Outside Windows, kernel32 cannot be loaded and the call throws, so false is returned
            // instead.
            try { return SetDllDirectoryW(path); }
            catch (Exception) { return false; } // не Windows
        }

        /// <summary>Маска файлов из фильтра диалога ("Документы (*.xml)|*.xml") </summary>
        public static string getMaskFromFilter(string filter)
        {
            // "Documents (*.xml)|*.xml" gives "*.xml"; a filter without '|', or null, gives "*.*".
            string[] parts = (filter ?? "").Split('|');
            return parts.Length > 1 ? parts[1] : "*.*";
        }

        public static byte[] ReadNoMoreThan(Stream s, int maxBytes)
        {
            byte[] buf = new byte[maxBytes];
            int total = 0, n;
            while (total < maxBytes && (n = s.Read(buf, total, maxBytes - total)) > 0) total += n;
            Array.Resize(ref buf, total);
            return buf;
        }

        public static string readFirstChars(Stream s, Encoding enc, int maxChars)
        {
            char[] buf = new char[maxChars];
            // leaveOpen is true, so the caller's stream stays open; a byte order mark overrides
            // enc because encoding detection is on.
            using (StreamReader r = new StreamReader(s, enc, true, 4096, true))
                return new string(buf, 0, r.ReadBlock(buf, 0, maxChars));
        }
    }
}
