/*
 * A small recursive-descent JSON reader: Oku starts one shared index at zero, and Deger and Metin
 * advance that same index by reference as they read. Objects become Dictionary<string, object>,
 * arrays become List<object>, strings become string, true and false become bool, null becomes
 * null, and numbers become double. F, L and D cast the returned values back to float, list or
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Berber
{
    /// <summary>Küçük bir JSON okuyucusu.</summary>
    public static class KKJson
    {
        public static object Oku(string s)
        {
            // Deger reads one value and leaves i just past it, so any text after the first value
            // is ignored. An empty or all-whitespace string makes s[i] throw
            // IndexOutOfRangeException.
            int i = 0;
            return Deger(s, ref i);
        }

        private static void Bosluk(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static object Deger(string s, ref int i)
        {
            Bosluk(s, ref i);
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>();
                i++; Bosluk(s, ref i);
                // An empty object returns at once, so the loop below can assume at least one key.
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Bosluk(s, ref i);
                    string k = Metin(s, ref i);
                    // The single character after the key is skipped without being checked, so it
                    // is taken to be the colon.
                    Bosluk(s, ref i); i++; // :
                    // A repeated key overwrites the earlier entry, so the last value wins.
                    d[k] = Deger(s, ref i);
                    Bosluk(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    break;
                }
                // Steps over the closing brace; the same pattern closes arrays below.
                i++; return d;
            }
            if (c == '[')
            {
                var l = new List<object>();
                i++; Bosluk(s, ref i);
                if (s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Deger(s, ref i));
                    Bosluk(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    break;
                }
                i++; return l;
            }
            if (c == '"') return Metin(s, ref i);
            if (s.Substring(i).StartsWith("true")) { i += 4; return true; }
            if (s.Substring(i, Math.Min(5, s.Length - i)).StartsWith("false")) { i += 5; return false; }
            if (s.Substring(i, Math.Min(4, s.Length - i)) == "null") { i += 4; return null; }
            // A number is the longest run of sign, digit, dot and exponent characters. For
            // example, "-1.5e3" parses to -1500 under the invariant culture, and an empty run
            // makes double.Parse throw FormatException.
            int a = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            return double.Parse(s.Substring(a, i - a), CultureInfo.InvariantCulture);
        }

        private static string Metin(string s, ref int i)
        {
            var b = new StringBuilder();
            i++; // "
            while (s[i] != '"')
            {
                if (s[i] == '\\')
                {
                    i++;
                    char e = s[i];
                    if (e == 'u') { b.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 5; }
                    else { b.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'f' ? '\f' : e == 'b' ? '\b' : e); i++; }
                }
                else { b.Append(s[i]); i++; }
            }
            i++;
            return b.ToString();
        }

        /// <summary>
        /// The value must be a boxed double, as the parser produces for every number; it is unboxed
        /// first and then narrowed to float.
        /// </summary>
        public static float F(object o) { return (float)(double)o; }
        public static List<object> L(object o) { return (List<object>)o; }
        public static Dictionary<string, object> D(object o) { return (Dictionary<string, object>)o; }
    }
}
