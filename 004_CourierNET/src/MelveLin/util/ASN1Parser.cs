/*
 * Splits a certificate distinguished name into a dictionary of attribute name to value, then reads
 * the requisites out of that dictionary. parse walks the string one character at a time and
 * renames OID keys to the short names in the oids table. Every getter reads the dictionary through
 * getCustomOidValue, which returns an empty string for a missing key. That lets the getters fall
 * back to another attribute simply by testing for an empty result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveLin.util
{
    /// <summary>
    /// Разбор отличительного имени сертификата (X509Certificate2.Subject/Issuer: "CN=..., O=..., OID.1.2.643.100.1=...")
    /// на составляющие и выборка реквизитов (ФИО, организация, ИНН, ОГРН, СНИЛС, адрес, e-mail).
    /// </summary>
    public static class ASN1Parser
    {
        /// <summary>
        /// Keys are bare OIDs without the "OID." prefix, because parse strips that prefix before
        /// the lookup.
        /// </summary>
        static readonly Dictionary<string, string> oids = new Dictionary<string, string>
        {
            { "1.2.643.100.1", "OGRN" }, { "1.2.643.100.5", "OGRNIP" }, { "1.2.643.100.3", "SNILS" },
            { "1.2.643.3.131.1.1", "INN" }, { "1.2.643.100.4", "INNLE" }, { "1.2.840.113549.1.9.1", "E" },
            { "2.5.4.4", "SN" }, { "2.5.4.42", "G" }, { "2.5.4.9", "STREET" }, { "2.5.4.12", "T" }
        };

        public static Dictionary<string, string> parse(string dn)
        {
            var res = new Dictionary<string, string>();
            var part = new StringBuilder();
            bool quoted = false;
            // The appended comma flushes the last component, so "CN=A" still yields CN = A; a null
            // dn gives an empty dictionary.
            foreach (char ch in (dn ?? "") + ",")
            {
                // Quote characters are dropped from the value and toggle a mode that keeps commas
                // and plus signs, so O="A, B" yields O = A, B.
                if (ch == '"') { quoted = !quoted; continue; }
                // A plus sign separates the parts of a multi-valued component just as a comma
                // does.
                if ((ch == ',' || ch == '+') && !quoted)
                {
                    string s = part.ToString().Trim();
                    part.Clear();
                    int eq = s.IndexOf('=');
                    // A fragment with no '=' or one that starts with '=' is discarded.
                    if (eq <= 0) continue;
                    // Upper-casing makes "cn" and "CN" the same key; EMAIL aliases are folded into
                    // E after the OID lookup.
                    string key = s.Substring(0, eq).Trim().ToUpperInvariant();
                    if (key.StartsWith("OID.")) key = key.Substring(4);
                    string name;
                    if (oids.TryGetValue(key, out name)) key = name;
                    if (key == "EMAIL" || key == "EMAILADDRESS") key = "E";
                    // Only the first occurrence of a key is kept, so "OU=X, OU=Y" yields OU = X.
                    if (!res.ContainsKey(key)) res[key] = s.Substring(eq + 1).Trim();
                    continue;
                }
                part.Append(ch);
            }
            return res;
        }

        public static string getCustomOidValue(Dictionary<string, string> dict, string key)
        {
            string v;
            return dict != null && dict.TryGetValue(key, out v) ? v : "";
        }

        /// <summary>ФИО: фамилия и имя-отчество (SN, G), иначе общее имя (CN)</summary>
        public static string getName(Dictionary<string, string> dict)
        {
            // SN "Aaa" and G "Bbb Ccc" give "Aaa Bbb Ccc", and Trim drops the trailing space when
            // G is empty; with no SN the common name is used.
            string sn = getCustomOidValue(dict, "SN"), g = getCustomOidValue(dict, "G");
            return sn.Length > 0 ? (sn + " " + g).Trim() : getCustomOidValue(dict, "CN");
        }

        public static string getCompany(Dictionary<string, string> dict)
        {
            string o = getCustomOidValue(dict, "O");
            // With no O, the common name stands in for the organisation.
            return o.Length > 0 ? o : getCustomOidValue(dict, "CN");
        }

        public static string getINN(Dictionary<string, string> dict)
        {
            string inn = getCustomOidValue(dict, "INN");
            // INN wins over INNLE when both are present.
            return inn.Length > 0 ? inn : getCustomOidValue(dict, "INNLE");
        }

        public static string getOgrn(Dictionary<string, string> dict)
        {
            string ogrn = getCustomOidValue(dict, "OGRN");
            // OGRN wins over OGRNIP when both are present.
            return ogrn.Length > 0 ? ogrn : getCustomOidValue(dict, "OGRNIP");
        }

        public static string getSnils(Dictionary<string, string> dict) { return getCustomOidValue(dict, "SNILS"); }
        public static string getEmail(Dictionary<string, string> dict) { return getCustomOidValue(dict, "E"); }
        /// <summary>Должность (T)</summary>
        public static string getTitle(Dictionary<string, string> dict) { return getCustomOidValue(dict, "T"); }
        public static string getStreet(Dictionary<string, string> dict) { return getCustomOidValue(dict, "STREET"); }

        /// <summary>Составляющие имени в журнал</summary>
        public static string dumpCertSubject(Dictionary<string, string> dict)
        {
            // Entries are joined as "KEY=value; KEY=value", logged, and the same string is
            // returned.
            string s = string.Join("; ", dict.Select(kv => kv.Key + "=" + kv.Value));
            RennefenLogger.info("Владелец сертификата: " + s);
            return s;
        }
    }
}
