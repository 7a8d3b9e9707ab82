// Stand-in for IKVM's java.lang (OpenJDK classes run by IKVM): the members 006_php calls, over the BCL.
using G = System.Collections.Generic;

namespace IKVM.Attributes
{
    using System;
    [Flags] public enum Modifiers { Public = 1, Private = 2, Protected = 4, Static = 8, Final = 16, Super = 32 }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class LineNumberTableAttribute : Attribute { public LineNumberTableAttribute(byte[] table) { } public LineNumberTableAttribute(ushort line) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class SignatureAttribute : Attribute { public SignatureAttribute(string signature) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class ThrowsAttribute : Attribute { public ThrowsAttribute(string[] classes) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class ImplementsAttribute : Attribute { public ImplementsAttribute(string[] interfaces) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class ModifiersAttribute : Attribute { public ModifiersAttribute(Modifiers modifiers) { } }
    [AttributeUsage(AttributeTargets.All)] public sealed class HideFromJavaAttribute : Attribute { }
}

namespace IKVM.Runtime
{
    using System;
    public static class ByteCodeHelper
    {
        public enum MapFlags { None = 0, Unused = 1 }

        /// <summary>Java-вид исключения .NET для catch(T); null, если это не T (в т.ч. java.lang.Error).</summary>
        public static T MapException<T>(Exception x, MapFlags flags) where T : Exception
        {
            return Map(x) as T;
        }

        internal static java.lang.Throwable Map(Exception x)
        {
            var t = x as java.lang.Throwable;
            if (t != null) return t;
            // Out-of-memory and stack-overflow exceptions become a plain java.lang.Error here,
            // whereas IKVM maps them to the specific java.lang.OutOfMemoryError and
            // java.lang.StackOverflowError.
            if (x is OutOfMemoryException || x is StackOverflowException || x is System.Threading.ThreadAbortException) return new java.lang.Error(x.Message, x);
            if (x is NullReferenceException) return new java.lang.NullPointerException(null, x);
            if (x is IndexOutOfRangeException || x is ArgumentOutOfRangeException) return new java.lang.IndexOutOfBoundsException(x.Message, x);
            if (x is FormatException || x is OverflowException) return new java.lang.NumberFormatException(x.Message, x);
            if (x is InvalidCastException) return new java.lang.ClassCastException(x.Message, x);
            if (x is ArithmeticException) return new java.lang.ArithmeticException(x.Message, x);
            if (x is System.IO.FileNotFoundException || x is System.IO.DirectoryNotFoundException) return new java.io.FileNotFoundException(x.Message, x);
            if (x is System.IO.IOException || x is UnauthorizedAccessException) return new java.io.IOException(x.Message, x);
            return new java.lang.RuntimeException(x.Message, x);
        }
    }
}

namespace java.lang
{
    public class Object { }

    public struct CharSequence
    {
        private object value;
        public static CharSequence Cast(object o) { return new CharSequence { value = o }; }
        public static explicit operator CharSequence(string s) { return Cast(s); }
        public override string ToString() { return value == null ? null : value.ToString(); }
    }

    public static class String
    {
        public static bool instancehelper_equals(string s, object o) { return s.Equals(o); }
        public static int instancehelper_length(string s) { return s.Length; }
        public static bool instancehelper_startsWith(string s, string p) { return s.StartsWith(p, global::System.StringComparison.Ordinal); }
        public static bool instancehelper_endsWith(string s, string p) { return s.EndsWith(p, global::System.StringComparison.Ordinal); }
        // Java: substring(begin, end), а не (start, length)
        public static string instancehelper_substring(string s, int begin) { return s.Substring(begin); }
        public static string instancehelper_substring(string s, int begin, int end)
        {
            if (begin < 0 || end > s.Length || begin > end) throw new StringIndexOutOfBoundsException("begin " + begin + ", end " + end + ", length " + s.Length);
            return s.Substring(begin, end - begin);
        }
        public static char instancehelper_charAt(string s, int i)
        {
            if (i < 0 || i >= s.Length) throw new StringIndexOutOfBoundsException("index " + i + ", length " + s.Length);
            return s[i];
        }
        public static int instancehelper_indexOf(string s, int ch) { return s.IndexOf((char)ch); }
        public static int instancehelper_indexOf(string s, int ch, int from) { return from >= s.Length ? -1 : s.IndexOf((char)ch, global::System.Math.Max(from, 0)); }
        public static int instancehelper_indexOf(string s, string p) { return s.IndexOf(p, global::System.StringComparison.Ordinal); }
        public static string instancehelper_toUpperCase(string s) { return s.ToUpper(); }
        public static string instancehelper_toLowerCase(string s) { return s.ToLower(); }
        public static bool instancehelper_equalsIgnoreCase(string s, string o) { return o != null && string.Equals(s, o, global::System.StringComparison.OrdinalIgnoreCase); }
        public static string instancehelper_replace(string s, char a, char b) { return s.Replace(a, b); }
        public static string instancehelper_replace(string s, CharSequence a, CharSequence b) { return s.Replace(a.ToString(), b.ToString()); }
        public static bool instancehelper_isEmpty(string s) { return s.Length == 0; }
        /// <summary>
        /// Java's trim strips every character up to U+0020 from both ends, but this stub strips
        /// only these seven, so other control characters such as U+0001 stay in the result.
        /// </summary>
        public static string instancehelper_trim(string s) { return s.Trim(' ', '\t', '\r', '\n', '\f', '\v', '\0'); }
        public static int instancehelper_compareTo(string s, string o) { return string.CompareOrdinal(s, o); }
        public static string valueOf(bool b) { return b ? "true" : "false"; }
    }

    public sealed class StringBuilder
    {
        private readonly global::System.Text.StringBuilder sb;
        public StringBuilder() { sb = new global::System.Text.StringBuilder(); }
        public StringBuilder(string s) { sb = new global::System.Text.StringBuilder(s); }
        public StringBuilder append(string s) { sb.Append(s ?? "null"); return this; }
        public StringBuilder append(object o) { sb.Append(o == null ? "null" : o is bool ? String.valueOf((bool)o) : o.ToString()); return this; }
        public StringBuilder append(int i) { sb.Append(i); return this; }
        public StringBuilder append(long l) { sb.Append(l); return this; }
        public StringBuilder append(char c) { sb.Append(c); return this; }
        public StringBuilder append(char[] buf, int offset, int len) { sb.Append(buf, offset, len); return this; }
        public void setLength(int len) { sb.Length = len; }
        public int length() { return sb.Length; }
        public string toString() { return sb.ToString(); }
        public override string ToString() { return sb.ToString(); }
    }

    public sealed class Integer
    {
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public Integer(string s) { value = parseInt(s); }
        public int intValue() { return value; }
        public static int parseInt(string s) { return (int)Long.parse(s, int.MinValue, int.MaxValue); }
        public override string ToString() { return value.ToString(); }
        public override bool Equals(object o) { return o is Integer && ((Integer)o).value == value; }
        public override int GetHashCode() { return value; }
    }

    public sealed class Long
    {
        private readonly long value;
        public Long(long value) { this.value = value; }
        public override string ToString() { return value.ToString(); }
        public static long parseLong(string s) { return parse(s, long.MinValue, long.MaxValue); }
        // Java разбирает только [+-]цифры, без пробелов
        internal static long parse(string s, long min, long max)
        {
            long v;
            if (s == null || s.Length == 0 || char.IsWhiteSpace(s[0]) || char.IsWhiteSpace(s[s.Length - 1])
                || !long.TryParse(s, global::System.Globalization.NumberStyles.AllowLeadingSign, global::System.Globalization.CultureInfo.InvariantCulture, out v) || v < min || v > max)
                throw new NumberFormatException("For input string: \"" + s + "\"");
            return v;
        }
    }

    public sealed class Boolean
    {
        private readonly bool value;
        public Boolean(bool value) { this.value = value; }
        /// <summary>
        /// Each call builds a new Boolean, unlike Java, which returns the cached TRUE or FALSE.
        /// Because Equals is not overridden, two Booleans holding the same value compare unequal
        /// here, while Java's equals compares the values.
        /// </summary>
        public static Boolean valueOf(bool b) { return new Boolean(b); }
        public bool booleanValue() { return value; }
        public override string ToString() { return String.valueOf(value); }
    }

    public class Throwable : global::System.Exception
    {
        private readonly string message;
        public Throwable(string message) : this(message, null) { }
        public Throwable(string message, global::System.Exception cause) : base(message ?? "", cause) { this.message = message; }
        public virtual string getMessage() { return message; }
        public virtual string getLocalizedMessage() { return getMessage(); }
        /// <summary>
        /// Java prints the toString line followed by one "at" line per frame. This stub prints only
        /// the toString line, with no frames.
        /// </summary>
        public void printStackTrace() { System.err.println(ToString()); }
        public StackTraceElement[] getStackTrace() { return instancehelper_getStackTrace(this); }
        public override string ToString() { var m = getLocalizedMessage(); return GetType().FullName + (m == null ? "" : ": " + m); }
        public static string instancehelper_getMessage(global::System.Exception e) { var t = e as Throwable; return t != null ? t.getMessage() : e.Message; }
        public static string instancehelper_getLocalizedMessage(global::System.Exception e) { var t = e as Throwable; return t != null ? t.getLocalizedMessage() : e.Message; }
        public static void instancehelper_printStackTrace(global::System.Exception e) { System.err.println(e.ToString()); }
        public static StackTraceElement[] instancehelper_getStackTrace(global::System.Exception e)
        {
            // Java records the stack trace when a Throwable is constructed. Here the frames come
            // from the .NET exception, so an exception that was never thrown yields an empty
            // array.
            var frames = new global::System.Diagnostics.StackTrace(e, true).GetFrames() ?? new global::System.Diagnostics.StackFrame[0];
            return global::System.Array.ConvertAll(frames, f => new StackTraceElement(f));
        }
    }
    public class Exception : Throwable { public Exception(string m) : base(m) { } public Exception(string m, global::System.Exception c) : base(m, c) { } }
    public class Error : Throwable { public Error(string m, global::System.Exception c) : base(m, c) { } }
    public class RuntimeException : Exception { public RuntimeException(string m) : base(m) { } public RuntimeException(string m, global::System.Exception c) : base(m, c) { } }
    public class NumberFormatException : RuntimeException { public NumberFormatException(string m) : base(m) { } public NumberFormatException(string m, global::System.Exception c) : base(m, c) { } }
    public class NullPointerException : RuntimeException { public NullPointerException(string m, global::System.Exception c) : base(m, c) { } }
    public class IndexOutOfBoundsException : RuntimeException { public IndexOutOfBoundsException(string m, global::System.Exception c = null) : base(m, c) { } }
    public class StringIndexOutOfBoundsException : IndexOutOfBoundsException { public StringIndexOutOfBoundsException(string m) : base(m) { } }
    public class ClassCastException : RuntimeException { public ClassCastException(string m, global::System.Exception c) : base(m, c) { } }
    public class ArithmeticException : RuntimeException { public ArithmeticException(string m, global::System.Exception c) : base(m, c) { } }

    public sealed class StackTraceElement
    {
        private readonly global::System.Diagnostics.StackFrame frame;
        internal StackTraceElement(global::System.Diagnostics.StackFrame frame) { this.frame = frame; }
        public override string ToString() { var m = frame.GetMethod(); return (m == null ? "?" : m.DeclaringType + "." + m.Name) + "(" + frame.GetFileName() + ":" + frame.GetFileLineNumber() + ")"; }
    }

    public static class System
    {
        public static java.io.PrintStream @out = new java.io.PrintStream(global::System.Console.Out);
        public static java.io.PrintStream err = new java.io.PrintStream(global::System.Console.Error);
        public static long currentTimeMillis() { return java.util.Date.now(); }
        public static void setOut(java.io.PrintStream ps) { @out = ps; }
        public static void setErr(java.io.PrintStream ps) { err = ps; }
        public static void gc() { global::System.GC.Collect(); }
    }

    public sealed class Runtime
    {
        private static readonly Runtime runtime = new Runtime();
        public static Runtime getRuntime() { return runtime; }
        /// <summary>
        /// Java's totalMemory is the size of the JVM heap, but this stub returns the process
        /// working set. freeMemory subtracts the managed heap size from that figure and clamps the
        /// result at zero.
        /// </summary>
        public long totalMemory() { return global::System.Diagnostics.Process.GetCurrentProcess().WorkingSet64; }
        public long freeMemory() { return global::System.Math.Max(0, totalMemory() - global::System.GC.GetTotalMemory(false)); }
    }
}
