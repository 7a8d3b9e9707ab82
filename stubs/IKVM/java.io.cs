// Stand-in for IKVM's java.io, java.nio.channels, java.text and java.math (OpenJDK classes run by IKVM):
// the members 006_php calls, over System.IO, System.Globalization and System.Numerics.
using System;
using IO = System.IO;

namespace java.io
{
    public class IOException : java.lang.Exception { public IOException(string m, Exception c = null) : base(m, c) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string m, Exception c = null) : base(m, c) { } }

    public class File
    {
        private readonly string path;
        public File(string path) { if (path == null) throw new java.lang.NullPointerException(null, null); this.path = path; }
        public string getName() { return IO.Path.GetFileName(path); }
        public string getParent() { var p = IO.Path.GetDirectoryName(path); return string.IsNullOrEmpty(p) ? null : p; }
        public long length() { return IO.File.Exists(path) ? new IO.FileInfo(path).Length : 0L; }
        public bool exists() { return IO.File.Exists(path) || IO.Directory.Exists(path); }
        /// <summary>
        /// Here CreateDirectory throws when it fails, whereas Java's mkdirs returns false; delete
        /// likewise throws where File.Delete cannot delete, where Java returns false.
        /// </summary>
        public bool mkdirs() { if (exists()) return false; IO.Directory.CreateDirectory(path); return true; }
        public bool delete()
        {
            if (IO.File.Exists(path)) { IO.File.Delete(path); return true; }
            if (IO.Directory.Exists(path) && IO.Directory.GetFileSystemEntries(path).Length == 0) { IO.Directory.Delete(path); return true; }
            return false;
        }
        public bool createNewFile() { if (exists()) return false; IO.File.Create(path).Dispose(); return true; }
        public File[] listFiles()
        {
            if (!IO.Directory.Exists(path)) return null;
            return Array.ConvertAll(IO.Directory.GetFileSystemEntries(path), p => new File(p));
        }
        public override string ToString() { return path; }
    }

    /// <summary>Java-поток байтов поверх потока .NET.</summary>
    public abstract class InputStream
    {
        internal IO.Stream stream;
        public virtual int read(byte[] b, int off, int len) { int n = stream.Read(b, off, len); return n == 0 && len > 0 ? -1 : n; }
        public virtual int available() { return (int)Math.Min(int.MaxValue, stream.Length - stream.Position); }
        public virtual void close() { stream.Dispose(); }
    }
    public class FileInputStream : InputStream
    {
        public FileInputStream(File f) : this(f.ToString()) { }
        public FileInputStream(string name)
        {
            if (!IO.File.Exists(name)) throw new FileNotFoundException(name + " (Не удается найти указанный файл)");
            stream = new IO.FileStream(name, IO.FileMode.Open, IO.FileAccess.Read, IO.FileShare.ReadWrite);
        }
        public java.nio.channels.FileChannel getChannel() { return new java.nio.channels.FileChannel(stream); }
    }
    public class ByteArrayInputStream : InputStream { public ByteArrayInputStream(byte[] buf) { stream = new IO.MemoryStream(buf, false); } }
    public class BufferedInputStream : InputStream { public BufferedInputStream(InputStream input) { stream = input.stream; } }

    /// <summary>Java-поток символов; кодировка по умолчанию - windows-1251, как на рабочих местах программы.</summary>
    public abstract class Reader
    {
        internal static readonly System.Text.Encoding DefaultCharset = System.Text.Encoding.GetEncoding(1251);
        internal IO.TextReader reader;
    }
    /// <summary>
    /// Always decodes windows-1251 and honours a byte-order mark, whereas Java's InputStreamReader
    /// uses the platform default charset and does not strip a BOM.
    /// </summary>
    public class InputStreamReader : Reader { public InputStreamReader(InputStream input) { reader = new IO.StreamReader(input.stream, DefaultCharset, true); } }
    public class StringReader : Reader { public StringReader(string s) { reader = new IO.StringReader(s); } }
    public class BufferedReader : Reader
    {
        public BufferedReader(Reader r) { reader = r.reader; }
        public string readLine() { return reader.ReadLine(); }
        public void close() { reader.Dispose(); }
    }

    public class PrintStream
    {
        private readonly IO.TextWriter writer;
        internal PrintStream(IO.TextWriter writer) { this.writer = writer; }
        public PrintStream(File f)
        {
            try { writer = new IO.StreamWriter(f.ToString(), false, Reader.DefaultCharset) { AutoFlush = true }; }
            catch (IO.IOException e) { throw new FileNotFoundException(f + ": " + e.Message, e); }
            catch (UnauthorizedAccessException e) { throw new FileNotFoundException(f + ": " + e.Message, e); }
        }
        public void println(string s) { writer.WriteLine(s ?? "null"); writer.Flush(); }
        public void println(object o) { println(o == null ? "null" : o.ToString()); }
        public void print(string s) { writer.Write(s ?? "null"); writer.Flush(); }
        public void print(int i) { writer.Write(i); writer.Flush(); }
    }
}

namespace java.nio.channels
{
    public sealed class FileChannel
    {
        private readonly IO.Stream stream;
        internal FileChannel(IO.Stream stream) { this.stream = stream; }
        public long position() { return stream.Position; }
    }
}

namespace java.math
{
    public sealed class BigInteger
    {
        private readonly System.Numerics.BigInteger value;
        private BigInteger(System.Numerics.BigInteger value) { this.value = value; }
        public BigInteger(string s)
        {
            // Null throws NumberFormatException here, where Java's constructor throws
            // NullPointerException.
            if (string.IsNullOrEmpty(s) || !System.Numerics.BigInteger.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out value))
                throw new java.lang.NumberFormatException("For input string: \"" + s + "\"");
        }
        /// <summary>
        /// A zero divisor throws DivideByZeroException here, not Java's ArithmeticException.
        /// </summary>
        public BigInteger remainder(BigInteger d) { return new BigInteger(System.Numerics.BigInteger.Remainder(value, d.value)); }
        public int intValue() { return (int)(uint)(value & uint.MaxValue); }
    }
}

namespace java.text
{
    public class ParseException : java.lang.Exception
    {
        /// <summary>
        /// errorOffset is dropped here; Java keeps it for getErrorOffset.
        /// </summary>
        public ParseException(string m, int errorOffset) : base(m) { }
    }

    public sealed class ParsePosition
    {
        internal int index, errorIndex = -1;
        public ParsePosition(int index) { this.index = index; }
        public int getIndex() { return index; }
        public int getErrorIndex() { return errorIndex; }
    }

    public abstract class DateFormat
    {
        protected bool lenient = true; // как в Java: по умолчанию нестрогий разбор
        public void setLenient(bool lenient) { this.lenient = lenient; }
        public abstract java.util.Date parse(string s, ParsePosition pos);
        public abstract string format(java.util.Date d);
        public java.util.Date parse(string s)
        {
            var pos = new ParsePosition(0);
            var d = parse(s, pos);
            if (d == null) throw new ParseException("Unparseable date: \"" + s + "\"", pos.errorIndex);
            return d;
        }
    }

    /// <summary>Числовые шаблоны из y, M, d, H, m, s и разделителей (dd.MM.yyyy, yyyyMMdd, yyyyMMddHHmmss).</summary>
    public class SimpleDateFormat : DateFormat
    {
        private readonly System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Letters other than yMdHms and quotes are matched as literal text here, whereas Java's
        /// SimpleDateFormat treats them as fields or escapes. A yy field is taken as the literal
        /// year when parsing and prints the full year when formatting, unlike Java's two-digit
        /// handling.
        /// </summary>
        public SimpleDateFormat(string pattern)
        {
            for (int i = 0; i < pattern.Length; )
            {
                int j = i + 1;
                while (j < pattern.Length && pattern[j] == pattern[i]) j++;
                parts.Add(pattern.Substring(i, j - i));
                i = j;
            }
        }
        private static bool IsField(string p) { return "yMdHms".IndexOf(p[0]) >= 0; }

        public override java.util.Date parse(string s, ParsePosition pos)
        {
            int i = pos.index;
            int[] v = { 1970, 1, 1, 0, 0, 0 };
            for (int k = 0; k < parts.Count; k++)
            {
                string p = parts[k];
                if (!IsField(p))
                {
                    if (string.CompareOrdinal(s, i, p, 0, p.Length) != 0) { pos.errorIndex = i; return null; }
                    i += p.Length;
                    continue;
                }
                // соседнее числовое поле без разделителя: берём ровно ширину шаблона
                bool fixedWidth = k + 1 < parts.Count && IsField(parts[k + 1]);
                int start = i;
                while (i < s.Length && char.IsDigit(s[i]) && (!fixedWidth || i - start < p.Length)) i++;
                if (i == start) { pos.errorIndex = i; return null; }
                v["yMdHms".IndexOf(p[0])] = int.Parse(s.Substring(start, i - start));
            }
            DateTime d;
            try
            {
                if (lenient)
                    d = new DateTime(1, 1, 1).AddYears(v[0] - 1).AddMonths(v[1] - 1).AddDays(v[2] - 1).AddHours(v[3]).AddMinutes(v[4]).AddSeconds(v[5]);
                else
                    d = new DateTime(v[0], v[1], v[2], v[3], v[4], v[5]);
            }
            catch (ArgumentException) { pos.errorIndex = pos.index; return null; }
            pos.index = i;
            return java.util.Date.fromLocal(d);
        }

        public override string format(java.util.Date date)
        {
            var d = date.toLocal();
            var sb = new System.Text.StringBuilder();
            foreach (var p in parts)
            {
                int f = IsField(p) ? "yMdHms".IndexOf(p[0]) : -1;
                if (f < 0) { sb.Append(p); continue; }
                int[] v = { d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second };
                sb.Append(v[f].ToString(new string('0', p.Length)));
            }
            return sb.ToString();
        }
    }
}
