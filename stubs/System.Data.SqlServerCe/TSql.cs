// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite):
// the T-SQL of SQL CE statements rewritten for SQLite, and the T-SQL functions SQLite lacks.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class TSql
    {
        static readonly Dictionary<string, string> cache = new Dictionary<string, string>();
        static readonly Regex literal = new Regex(@"'(?:[^']|'')*'");
        static readonly Regex top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(?:\(\s*([^)]+?)\s*\)|(\d+))", RegexOptions.IgnoreCase);
        /// <summary>
        /// The INFORMATION_SCHEMA rewrites give TABLES only TABLE_NAME and TABLE_TYPE, and COLUMNS
        /// only five fields, so queries on columns such as IS_NULLABLE or COLUMN_DEFAULT, which SQL
        /// Server Compact provides, fail here.
        /// </summary>
        static readonly KeyValuePair<Regex, string>[] rules =
        {
            Rule(@"^\s*\(\s*SELECT\b", "SELECT * FROM (SELECT"),    // (SELECT ...) ORDER BY ...
            Rule(@"@@IDENTITY\b", "last_insert_rowid()"),
            Rule(@"\bISNULL\s*\(", "ifnull("),
            Rule(@"\bLEN\s*\(", "length("),
            Rule(@"\bCONVERT\s*\(\s*DATETIME\s*,", "CE_DATETIME("),
            Rule(@"\bDATEPART\s*\(\s*(\w+)\s*,", "DATEPART('$1',"),
            Rule(@"\bWITH\s*\(\s*NOLOCK\s*\)", ""),
            // INFORMATION_SCHEMA SQL CE: таблицы и столбцы (тип без длины, длина - из скобок объявленного типа)
            Rule(@"\bINFORMATION_SCHEMA\.TABLES\b", "(SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%')"),
            Rule(@"\bINFORMATION_SCHEMA\.COLUMNS\b", "(SELECT m.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.cid + 1 AS ORDINAL_POSITION,"
                + " lower(CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END) AS DATA_TYPE,"
                + " CASE WHEN instr(c.type, '(') > 0 THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH"
                + " FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type='table')"),
        };
        static readonly Regex ddl = new Regex(@"\b(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase);
        /// <summary>
        /// The IDENTITY rule drops the seed and increment, so IDENTITY(100, 5) still numbers rows
        /// from SQLite's rowid starting at 1 and stepping by 1, unlike SQL Server Compact.
        /// </summary>
        static readonly KeyValuePair<Regex, string>[] ddlRules =
        {
            // IDENTITY - rowid SQLite; текстовые столбцы сравниваются без учёта регистра, как в SQL CE
            Rule(@"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT"),
            Rule(@"\b(N?VARCHAR\s*\(\s*\d+\s*\)|N?CHAR\s*\(\s*\d+\s*\)|NTEXT)", "$1 COLLATE NOCASE"),
            Rule(@"\bDEFAULT\s+GETDATE\s*\(\s*\)", "DEFAULT (julianday('now', 'localtime'))"), // дата хранится как в GETDATE()
        };

        static KeyValuePair<Regex, string> Rule(string pattern, string replacement)
        {
            return new KeyValuePair<Regex, string>(new Regex(pattern, RegexOptions.IgnoreCase), replacement);
        }

        internal static void Register()
        {
            foreach (Type t in new[] { typeof(GetDate), typeof(Like), typeof(CeDateTime), typeof(DatePart), typeof(NoCase) })
                SqliteFunction.RegisterFunction(t);
        }

        /// <summary>текст SQL CE -> текст SQLite; строковые литералы не затрагиваются</summary>
        internal static string Translate(string sql)
        {
            string res;
            lock (cache)
                if (cache.TryGetValue(sql, out res))
                    return res;
            List<string> literals = new List<string>();
            string s = literal.Replace(sql, m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0002"; });
            foreach (KeyValuePair<Regex, string> rule in rules)
                s = rule.Key.Replace(s, rule.Value);
            if (ddl.IsMatch(s))
                foreach (KeyValuePair<Regex, string> rule in ddlRules)
                    s = rule.Key.Replace(s, rule.Value);
            // TOP n -> LIMIT n в конце того же SELECT (до закрывающей скобки подзапроса или конца оператора)
            for (Match m = top.Match(s); m.Success; m = top.Match(s))
            {
                int start = m.Index + m.Length, end = start, depth = 0;
                for (; end < s.Length; end++)
                    if (s[end] == '(')
                        depth++;
                    else if (s[end] == ')' && depth-- == 0 || s[end] == ';' && depth == 0)
                        break;
                string n = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                // скалярный подзапрос (SELECT TOP 1 столбец ...) сравнивается в SQL CE по правилу своего столбца, в SQLite - без него
                Match before = Regex.Match(s.Substring(0, m.Index), @"(\w*)\s*\(\s*$");
                bool scalar = n == "1" && end < s.Length && s[end] == ')' && before.Success && !Regex.IsMatch(before.Groups[1].Value, "^(FROM|JOIN|IN|EXISTS)$", RegexOptions.IgnoreCase);
                s = s.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + s.Substring(start, end - start) + " LIMIT " + n + (scalar ? ") COLLATE NOCASE" + s.Substring(end + 1) : s.Substring(end));
            }
            res = Regex.Replace(s, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
            lock (cache)
            {
                if (cache.Count > 2000)
                    cache.Clear();
                cache[sql] = res;
            }
            return res;
        }

        internal static double Julian(DateTime d)
        {
            return d.ToOADate() + 2415018.5;
        }

        static DateTime Date(object v)
        {
            return v is double ? DateTime.FromOADate((double)v - 2415018.5) : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return Julian(DateTime.Now);
            }
        }

        [SqliteFunction(Name = "CE_DATETIME", Arguments = -1, FuncType = FunctionType.Scalar)]
        class CeDateTime : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // Only the first argument is used, so CONVERT(DATETIME, x, 103) becomes
                // CE_DATETIME(x, 103) with the style ignored and text parsed in the invariant
                // culture, unlike T-SQL CONVERT, which applies the style code.
                return args[0] is DBNull ? null : (object)Julian(Date(args[0]));
            }
        }

        [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
        class DatePart : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] is DBNull)
                    return null;
                DateTime d = Date(args[1]);
                // Only the year, month, day, dayofyear, hour, minute and second parts are known
                // here, so quarter, week, weekday or millisecond, which T-SQL DATEPART accepts,
                // throw an ArgumentException.
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy": return d.Year;
                    case "month": case "mm": case "m": return d.Month;
                    case "day": case "dd": case "d": return d.Day;
                    case "dayofyear": case "dy": case "y": return d.DayOfYear;
                    case "hour": case "hh": return d.Hour;
                    case "minute": case "mi": case "n": return d.Minute;
                    case "second": case "ss": case "s": return d.Second;
                    default: throw new ArgumentException("DATEPART: " + args[0]);
                }
            }
        }

        /// <summary>LIKE T-SQL: %, _, [набор], [^набор], без учёта регистра (и для кириллицы)</summary>
        [SqliteFunction(Name = "LIKE", Arguments = -1, FuncType = FunctionType.Scalar)]
        class Like : SqliteFunction
        {
            static readonly Dictionary<string, Regex> patterns = new Dictionary<string, Regex>();

            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull || args[1] is DBNull)
                    return null;
                string p = args[0].ToString();
                char esc = args.Length > 2 && !(args[2] is DBNull) ? args[2].ToString()[0] : '\0';
                Regex rx;
                lock (patterns)
                    if (!patterns.TryGetValue(esc + p, out rx))
                        patterns[esc + p] = rx = ToRegex(p, esc);
                return rx.IsMatch(args[1].ToString()) ? 1L : 0L;
            }

            static Regex ToRegex(string p, char esc)
            {
                StringBuilder sb = new StringBuilder("^");
                for (int i = 0; i < p.Length; i++)
                {
                    char c = p[i];
                    int close = c == '[' ? p.IndexOf(']', i + 2) : -1;
                    if (c == esc && i + 1 < p.Length)
                        sb.Append(Regex.Escape(p[++i].ToString()));
                    else if (c == '%')
                        sb.Append(".*");
                    else if (c == '_')
                        sb.Append('.');
                    else if (close > 0)
                    {
                        string set = p.Substring(i + 1, close - i - 1);
                        sb.Append('[').Append(set[0] == '^' ? "^" + Regex.Escape(set.Substring(1)) : Regex.Escape(set)).Append(']');
                        i = close;
                    }
                    else
                        sb.Append(Regex.Escape(c.ToString()));
                }
                return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            }
        }

        /// <summary>NOCASE для всех букв, а не только латиницы</summary>
        [SqliteFunction(Name = "NOCASE", FuncType = FunctionType.Collation)]
        class NoCase : SqliteFunction
        {
            public override int Compare(string param1, string param2)
            {
                return string.Compare(param1, param2, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
            }
        }
    }
}
