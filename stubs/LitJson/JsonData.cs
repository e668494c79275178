// Stand-in for the LitJson library (NuGet here does not serve it): the JsonData members this site calls,
// written from its callers. Objects keep their keys in insertion order; a value may be null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LitJson
{
    public class JsonData
    {
        object value;                                  // null, string, int, long, double, bool, list or object
        List<JsonData> list;
        List<KeyValuePair<string, JsonData>> obj;

        public JsonData() { }
        public JsonData(object v) { value = v is JsonData ? ((JsonData)v).value : v; }

        internal static JsonData NewObject() { JsonData d = new JsonData(); d.obj = new List<KeyValuePair<string, JsonData>>(); return d; }
        internal static JsonData NewArray() { JsonData d = new JsonData(); d.list = new List<JsonData>(); return d; }

        public static implicit operator JsonData(string v) { return new JsonData(v); }
        public static implicit operator JsonData(int v) { return new JsonData(v); }
        public static implicit operator JsonData(long v) { return new JsonData(v); }
        public static implicit operator JsonData(double v) { return new JsonData(v); }
        public static implicit operator JsonData(bool v) { return new JsonData(v); }

        /// <summary>
        /// This stub gives 0 for a scalar or empty JsonData, whereas LitJson throws
        /// InvalidOperationException when the instance is not an array or object.
        /// </summary>
        public int Count
        {
            get { return list != null ? list.Count : obj != null ? obj.Count : 0; }
        }

        public JsonData this[string key]
        {
            get
            {
                if (obj != null)
                    foreach (var kv in obj)
                        if (kv.Key == key) return kv.Value;
                throw new KeyNotFoundException("The given key '" + key + "' was not present in the JsonData.");
            }
            set
            {
                if (obj == null) obj = new List<KeyValuePair<string, JsonData>>();
                for (int i = 0; i < obj.Count; i++)
                    if (obj[i].Key == key) { obj[i] = new KeyValuePair<string, JsonData>(key, value); return; }
                obj.Add(new KeyValuePair<string, JsonData>(key, value));
            }
        }

        public JsonData this[int index]
        {
            get { return list != null ? list[index] : obj[index].Value; }
            // In this stub, setting by index works only on arrays, and an object throws
            // NullReferenceException; LitJson also replaces an object's value at that position.
            set { list[index] = value; }
        }

        public int Add(object item)
        {
            if (list == null) list = new List<JsonData>();
            list.Add(item == null || item is JsonData ? (JsonData)item : new JsonData(item));
            return list.Count - 1;
        }

        public string ToJson()
        {
            StringBuilder sb = new StringBuilder();
            Write(this, sb);
            return sb.ToString();
        }

        public override string ToString()
        {
            if (list != null) return "JsonData array";
            if (obj != null) return "JsonData object";
            if (value is double) return ((double)value).ToString(CultureInfo.InvariantCulture);
            return value == null ? "" : value.ToString();
        }

        static void Write(JsonData d, StringBuilder sb)
        {
            if (d == null) { sb.Append("null"); return; }
            if (d.list != null)
            {
                sb.Append('[');
                for (int i = 0; i < d.list.Count; i++) { if (i > 0) sb.Append(','); Write(d.list[i], sb); }
                sb.Append(']');
            }
            else if (d.obj != null || d.value == null)
            {
                sb.Append('{');
                if (d.obj != null)
                    for (int i = 0; i < d.obj.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        WriteString(d.obj[i].Key, sb);
                        sb.Append(':');
                        Write(d.obj[i].Value, sb);
                    }
                sb.Append('}');
            }
            else if (d.value is string) WriteString((string)d.value, sb);
            else if (d.value is bool) sb.Append((bool)d.value ? "true" : "false");
            else sb.Append(d.ToString());
        }

        static void WriteString(string s, StringBuilder sb)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
