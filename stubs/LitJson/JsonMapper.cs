// Stand-in for the LitJson library (NuGet here does not serve it): JsonMapper.ToObject, parsing JSON text
// into JsonData.
using System;
using System.Globalization;
using System.Text;

namespace LitJson
{
    public class JsonMapper
    {
        /// <summary>
        /// This stub accepts only double-quoted strings and no comments, while LitJson's reader
        /// allows single-quoted strings and comments by default.
        /// </summary>
        public static JsonData ToObject(string json)
        {
            int pos = 0;
            JsonData d = Parse(json, ref pos);
            Skip(json, ref pos);
            if (pos != json.Length) throw new FormatException("Unexpected text after JSON at " + pos);
            return d;
        }

        static void Skip(string s, ref int p)
        {
            while (p < s.Length && char.IsWhiteSpace(s[p])) p++;
        }

        static JsonData Parse(string s, ref int p)
        {
            Skip(s, ref p);
            if (p >= s.Length) throw new FormatException("Unexpected end of JSON");
            char c = s[p];
            if (c == '{')
            {
                JsonData o = JsonData.NewObject();
                p++; Skip(s, ref p);
                if (s[p] == '}') { p++; return o; }
                while (true)
                {
                    Skip(s, ref p);
                    string key = ParseString(s, ref p);
                    Skip(s, ref p);
                    Expect(s, ref p, ':');
                    o[key] = Parse(s, ref p);
                    Skip(s, ref p);
                    if (s[p] == ',') { p++; continue; }
                    Expect(s, ref p, '}');
                    return o;
                }
            }
            if (c == '[')
            {
                JsonData a = JsonData.NewArray();
                p++; Skip(s, ref p);
                if (s[p] == ']') { p++; return a; }
                while (true)
                {
                    a.Add(Parse(s, ref p));
                    Skip(s, ref p);
                    if (s[p] == ',') { p++; continue; }
                    Expect(s, ref p, ']');
                    return a;
                }
            }
            if (c == '"') return new JsonData(ParseString(s, ref p));
            if (Word(s, ref p, "true")) return new JsonData(true);
            if (Word(s, ref p, "false")) return new JsonData(false);
            if (Word(s, ref p, "null")) return null;
            int start = p;
            while (p < s.Length && "+-0123456789.eE".IndexOf(s[p]) >= 0) p++;
            string num = s.Substring(start, p - start);
            int i; long l;
            if (int.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return new JsonData(i);
            if (long.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new JsonData(l);
            return new JsonData(double.Parse(num, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        static bool Word(string s, ref int p, string w)
        {
            if (string.CompareOrdinal(s, p, w, 0, w.Length) != 0) return false;
            p += w.Length;
            return true;
        }

        static void Expect(string s, ref int p, char c)
        {
            if (p >= s.Length || s[p] != c) throw new FormatException("Expected '" + c + "' at " + p);
            p++;
        }

        static string ParseString(string s, ref int p)
        {
            Expect(s, ref p, '"');
            StringBuilder sb = new StringBuilder();
            while (s[p] != '"')
            {
                char c = s[p++];
                if (c != '\\') { sb.Append(c); continue; }
                c = s[p++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber)); p += 4; break;
                    default: sb.Append(c); break;
                }
            }
            p++;
            return sb.ToString();
        }
    }
}
