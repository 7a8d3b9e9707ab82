/*
 * Loads bitmap icons from an images folder under the application's start directory and keeps one
 * per name and size. getIcon tries a size-specific subfolder, then the plain file scaled to the
 * requested width, then a blank bitmap, and caches whichever it gets under a lock. After that,
 * each name-size pair returns the same Bitmap instance. The static helpers are independent of the
 * cache: one loads a file by copying its bytes into memory first, the other extracts the icon the
 * shell associates with a file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Courier.NET.GUI
{
    /// <summary>
    /// Кэш значков из папки images: images/&lt;N&gt;x&lt;N&gt;/имя для нужного размера,
    /// иначе images/имя, приведенный к размеру. Файлы читаются без блокировки.
    /// </summary>
    public class IconsCache
    {
        /// <summary>
        /// Keyed by "name|size". Entries are never removed, so every caller asking for the same key
        /// shares one Bitmap object.
        /// </summary>
        private Dictionary<string, Bitmap> cache = new Dictionary<string, Bitmap>();

        public static Bitmap loadBitmapNoLock(string path)
        {
            // Relative paths resolve against Application.StartupPath, not the current directory.
            // An absent file gives null.
            if (!Path.IsPathRooted(path)) path = Path.Combine(Application.StartupPath, path);
            if (!File.Exists(path)) return null;
            // Decoding from an in-memory copy and then copying into a new Bitmap lets both the
            // stream and the intermediate Image be disposed. The file is not kept open.
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            using (Image img = Image.FromStream(ms))
                return new Bitmap(img);
        }

        /// <summary>Значок по имени файла; для отсутствующего файла - пустой значок нужного размера.</summary>
        public Bitmap getIcon(string name, int size = 16)
        {
            string key = name + "|" + size;
            Bitmap bmp;
            lock (cache)
            {
                if (cache.TryGetValue(key, out bmp)) return bmp;
                string dir = "images" + Path.DirectorySeparatorChar;
                // Example: name "save.png" and size 16 look up images\16x16\save.png on Windows.
                bmp = loadBitmapNoLock(dir + size + "x" + size + Path.DirectorySeparatorChar + name);
                if (bmp == null)
                {
                    Bitmap src = loadBitmapNoLock(dir + name);
                    // Scaling keeps the aspect ratio from the width: a 32x24 source at size 16
                    // becomes 16x12 (16*24/32). Math.Max avoids dividing by zero. A source already
                    // of that width is cached unscaled.
                    bmp = src == null || src.Width == size ? src : new Bitmap(src, size, size * src.Height / Math.Max(1, src.Width));
                }
                // A missing file still gets a blank entry cached, so adding the file later has no
                // effect on this instance.
                if (bmp == null) bmp = new Bitmap(size, size);
                cache[key] = bmp;
                return bmp;
            }
        }

        /// <summary>Значок, связанный с исполняемым файлом (для меню утилит).</summary>
        public static Bitmap getIconForExe(string fname, bool large)
        {
            int size = large ? 32 : 16;
            try
            {
                using (Icon ico = Icon.ExtractAssociatedIcon(fname))
                    return new Bitmap(ico.ToBitmap(), size, size);
            }
            catch (Exception)
            {
                return new Bitmap(size, size);
            }
        }
    }
}
