/*
 * Reads key=value lines into a dictionary; when a dictionary is passed in, values are merged into
 * it, so a later file overrides keys from an earlier one.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelveLin.util
{
    /// <summary>Файлы свойств "ключ=значение" по строке (# и ; - комментарии), в кодировке 1251</summary>
    public static class SimplePropertiesReader
    {
        public static Dictionary<string, string> readProperties(string file, Dictionary<string, string> props = null)
        {
            using (FileStream fs = File.OpenRead(file)) return readProperties(fs, '=', props);
        }

        public static Dictionary<string, string> readProperties(Stream s, char separator, Dictionary<string, string> props = null)
        {
            if (props == null) props = new Dictionary<string, string>();
            // Code page 1251 is the default, but a byte order mark, if present, picks its own
            // encoding instead.
            using (StreamReader r = new StreamReader(s, Encoding.GetEncoding(1251), true))
            {
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    line = line.Trim();
                    int p = line.IndexOf(separator);
                    // Lines without the separator or starting with it (p is 0) are skipped; the
                    // split is at the first separator, so "a = b=c" gives key "a" and value "b=c".
                    if (line.StartsWith("#") || line.StartsWith(";") || p <= 0) continue;
                    props[line.Substring(0, p).Trim()] = line.Substring(p + 1).Trim();
                }
            }
            return props;
        }

        public static string getValue(Dictionary<string, string> props, string key)
        {
            string v;
            return props.TryGetValue(key, out v) ? v : "";
        }
    }
}
