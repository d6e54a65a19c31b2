/*
 * Parses JSON text into nested dictionaries, lists and scalar values by recursive descent, using
 * one index that every reader moves forward by ref. Deger looks at the first non-whitespace
 * character to pick a branch: objects and arrays call Deger again for each member, quoted text
 * goes to Metin, and anything else is read as a literal or a number. F, L and D cast parsed
 * results to the type the caller expects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Dovme
{
    /// <summary>
    /// Asgari JSON ayrıştırıcı — Newtonsoft gibi harici bağımlılık
    /// taşımadan. Sonuç :
    ///   - Dictionary&lt;string, object&gt;
    ///   - List&lt;object&gt;
    ///   - string · double
    ///   - bool · null
    /// </summary>
    public static class KKJson
    {
        /// <summary>
        /// Starts at index 0 and returns the first value only; any text after it is not read.
        /// </summary>
        public static object Oku(string s) { int i = 0; return Deger(s, ref i); }

        static void Bosluk(string s, ref int i)
        { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        /// <summary>
        /// Reads one value starting at i and leaves i just past it, so the caller continues from
        /// there.
        /// </summary>
        static object Deger(string s, ref int i)
        {
            Bosluk(s, ref i);
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>();
                i++; Bosluk(s, ref i);
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Bosluk(s, ref i);
                    string k = Metin(s, ref i);
                    // The character after the key is stepped over as the separator.
                    Bosluk(s, ref i); i++;        // ':'
                    // A repeated key keeps the later value, because it overwrites the earlier one.
                    d[k] = Deger(s, ref i);
                    Bosluk(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    // Any character other than a comma ends the object.
                    i++; return d;                // '}'
                }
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
                    i++; return l;
                }
            }
            if (c == '"') return Metin(s, ref i);
            if (s.Substring(i).StartsWith("true"))  { i += 4; return true; }
            if (s.Substring(i, Math.Min(5, s.Length - i)).StartsWith("false")) { i += 5; return false; }
            if (s.Substring(i, Math.Min(4, s.Length - i)) == "null") { i += 4; return null; }
            // Consumes the run of sign, digit, point and exponent characters, so "-1.5e3" becomes
            // -1500, parsed with the invariant culture so that '.' is the decimal point in every
            // locale.
            int b = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            return double.Parse(s.Substring(b, i - b), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Expects i on the opening quote, decodes escapes and leaves i after the closing quote.
        /// </summary>
        static string Metin(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            while (s[i] != '"')
            {
                if (s[i] == '\\')
                {
                    i++;
                    char k = s[i];
                    if (k == 'u') { sb.Append((char)int.Parse(s.Substring(i + 1, 4),
                                     NumberStyles.HexNumber)); i += 5; continue; }
                    // n, t, r, f and b map to control characters; any other escaped char, such as
                    // a quote, backslash or slash, is kept as it is.
                    sb.Append(k == 'n' ? '\n' : k == 't' ? '\t' : k == 'r' ? '\r'
                             : k == 'f' ? '\f' : k == 'b' ? '\b' : k);
                    i++; continue;
                }
                sb.Append(s[i]); i++;
            }
            i++;
            return sb.ToString();
        }

        /// <summary>
        /// Expects a number parsed as a boxed double; it is unboxed as double first and then
        /// narrowed to float.
        /// </summary>
        public static float F(object o) => (float)(double)o;
        public static List<object> L(object o) => (List<object>)o;
        public static Dictionary<string, object> D(object o) => (Dictionary<string, object>)o;
    }
}
