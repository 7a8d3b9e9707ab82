// Stand-in for IKVM's java.util and java.util.regex (OpenJDK classes run by IKVM): the members 006_php calls.
using System;
using G = System.Collections.Generic;

namespace java.util
{
    public interface Iterator { bool hasNext(); object next(); }
    public interface Collection { bool add(object o); bool addAll(Collection c); bool contains(object o); bool isEmpty(); int size(); void clear(); Iterator iterator(); }
    public interface List : Collection { void add(int index, object o); object get(int index); object remove(int index); int indexOf(object o); int lastIndexOf(object o); }
    public interface Set : Collection { }
    public interface Map { object get(object key); object put(object key, object value); void clear(); int size(); Collection values(); }

    internal sealed class ListIterator : Iterator
    {
        private readonly G.IEnumerator<object> e; private bool ready, more;
        /// <summary>
        /// The iterator walks a copy made when it is created, so changing the list during iteration
        /// does not throw ConcurrentModificationException as Java's ArrayList does. The iterator
        /// also has no remove.
        /// </summary>
        public ListIterator(G.IEnumerable<object> items) { e = new G.List<object>(items).GetEnumerator(); }
        public bool hasNext() { if (!ready) { more = e.MoveNext(); ready = true; } return more; }
        public object next() { if (!hasNext()) throw new NoSuchElementException(); ready = false; return e.Current; }
    }
    public class NoSuchElementException : java.lang.RuntimeException { public NoSuchElementException() : base(null) { } }

    public class ArrayList : List
    {
        internal readonly G.List<object> items;
        public ArrayList() { items = new G.List<object>(); }
        public ArrayList(int capacity) { items = new G.List<object>(capacity); }
        public bool add(object o) { items.Add(o); return true; }
        public void add(int index, object o) { items.Insert(index, o); }
        public bool addAll(Collection c) { for (var it = c.iterator(); it.hasNext(); ) items.Add(it.next()); return c.size() > 0; }
        public bool contains(object o) { return items.Contains(o); }
        public bool isEmpty() { return items.Count == 0; }
        public int size() { return items.Count; }
        public void clear() { items.Clear(); }
        public object get(int index) { return items[index]; }
        public object remove(int index) { var o = items[index]; items.RemoveAt(index); return o; }
        public int indexOf(object o) { return items.IndexOf(o); }
        public int lastIndexOf(object o) { return items.LastIndexOf(o); }
        public Iterator iterator() { return new ListIterator(items); }
        /// <summary>
        /// string.Join renders a null element as empty text and a bool as "True" or "False", where
        /// Java's toString writes "null", "true" and "false".
        /// </summary>
        public override string ToString() { return "[" + string.Join(", ", items) + "]"; }
    }

    public class HashSet : Set
    {
        private readonly G.HashSet<object> items = new G.HashSet<object>();
        public HashSet() { }
        public HashSet(int capacity) { }
        public virtual bool add(object o) { return items.Add(o); }
        public virtual bool contains(object o) { return items.Contains(o); }
        public bool addAll(Collection c) { bool r = false; for (var it = c.iterator(); it.hasNext(); ) r |= add(it.next()); return r; }
        public bool isEmpty() { return items.Count == 0; }
        public int size() { return items.Count; }
        public void clear() { items.Clear(); }
        public Iterator iterator() { return new ListIterator(items); }
    }

    public class HashMap : Map
    {
        private static readonly object NullKey = new object();
        private readonly G.Dictionary<object, object> map = new G.Dictionary<object, object>();
        public HashMap() { }
        public HashMap(int capacity) { }
        public virtual object get(object key) { object v; return map.TryGetValue(key ?? NullKey, out v) ? v : null; }
        public virtual object put(object key, object value) { var old = get(key); map[key ?? NullKey] = value; return old; }
        public void clear() { map.Clear(); }
        public int size() { return map.Count; }
        /// <summary>
        /// Java's values() is a live view backed by the map. Here it is a copy that later puts do
        /// not change.
        /// </summary>
        public Collection values() { var l = new ArrayList(); l.items.AddRange(map.Values); return l; }
    }

    /// <summary>Файл "ключ=значение" (или "ключ:значение"), строки с # и ! - комментарии, кодировка ISO-8859-1 с \uXXXX.</summary>
    public class Properties : HashMap
    {
        public void load(java.io.InputStream input)
        {
            var r = new System.IO.StreamReader(input.stream, System.Text.Encoding.GetEncoding(28591));
            string line;
            while ((line = r.ReadLine()) != null)
            {
                line = System.Text.RegularExpressions.Regex.Replace(line, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString()).Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == '!') continue;
                int i = line.IndexOfAny(new[] { '=', ':' });
                if (i < 0) put(line, ""); else put(line.Substring(0, i).Trim(), line.Substring(i + 1).Trim());
            }
        }
        public string getProperty(string key) { return get(key) as string; }
    }

    public class Date
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly long time;
        public Date() : this(now()) { }
        public Date(long time) { this.time = time; }
        public long getTime() { return time; }
        public bool after(Date d) { return time > d.time; }
        public bool before(Date d) { return time < d.time; }
        public override bool Equals(object o) { return o is Date && ((Date)o).time == time; }
        public override int GetHashCode() { return time.GetHashCode(); }
        /// <summary>
        /// Java's Date.toString includes the time zone between the time and the year. This format
        /// leaves the zone out.
        /// </summary>
        public override string ToString() { return toLocal().ToString("ddd MMM dd HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture); }
        internal static long now() { return fromUtc(DateTime.UtcNow); }
        internal static long fromUtc(DateTime d) { return (long)(d - Epoch).TotalMilliseconds; }
        internal static Date fromLocal(DateTime d) { return new Date(fromUtc(d.ToUniversalTime())); }
        internal DateTime toLocal() { return Epoch.AddMilliseconds(time).ToLocalTime(); }
    }

    /// <summary>Поля как в Java: YEAR=1, MONTH=2 (месяцы с 0), DATE=5.</summary>
    public abstract class Calendar
    {
        public const int YEAR = 1, MONTH = 2, DATE = 5;
        protected DateTime value = DateTime.Now;
        public int get(int field)
        {
            switch (field) { case YEAR: return value.Year; case MONTH: return value.Month - 1; case DATE: return value.Day; }
            throw new ArgumentException("field " + field);
        }
        public void add(int field, int amount)
        {
            switch (field)
            {
                case YEAR: value = value.AddYears(amount); break;
                case MONTH: value = value.AddMonths(amount); break;
                case DATE: value = value.AddDays(amount); break;
                default: throw new ArgumentException("field " + field);
            }
        }
        public void setTime(Date d) { value = d.toLocal(); }
        public Date getTime() { return Date.fromLocal(value); }
        public bool before(object o) { return o is Calendar && value < ((Calendar)o).value; }
        public bool after(object o) { return o is Calendar && value > ((Calendar)o).value; }
    }

    public class GregorianCalendar : Calendar
    {
        public GregorianCalendar() { }
        public GregorianCalendar(int year, int month, int day) { value = new DateTime(year, 1, 1).AddMonths(month).AddDays(day - 1); }
    }
}

namespace java.util.regex
{
    public sealed class Pattern
    {
        private readonly System.Text.RegularExpressions.Regex regex;
        private Pattern(string p) { regex = new System.Text.RegularExpressions.Regex("^(?:" + p + ")\\z"); }
        public static Pattern compile(string p) { return new Pattern(p); }
        public Matcher matcher(java.lang.CharSequence s) { return new Matcher(regex, s.ToString()); }
    }
    public sealed class Matcher
    {
        private readonly System.Text.RegularExpressions.Regex regex; private readonly string s;
        internal Matcher(System.Text.RegularExpressions.Regex regex, string s) { this.regex = regex; this.s = s; }
        public bool matches() { return regex.IsMatch(s); }
    }
}
