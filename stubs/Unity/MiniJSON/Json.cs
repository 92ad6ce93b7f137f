// Stand-in for MiniJSON (small JSON reader and writer): not available here, so the game's scripts run on this plain version.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON text into Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, bool, string or null; null when the text is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return Read(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>Writes dictionaries, lists, strings, numbers, bools and null as JSON; any other value is written as its ToString().</summary>
        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(obj, sb);
            return sb.ToString();
        }

        private static void Write(object value, StringBuilder sb)
        {
            if (value == null) { sb.Append("null"); return; }
            string s = value as string;
            if (s != null) { UnityEngine.JsonUtility.WriteString(sb, s, true); return; }
            if (value is bool) { sb.Append((bool)value ? "true" : "false"); return; }
            IDictionary dict = value as IDictionary;
            if (dict != null)
            {
                sb.Append('{');
                bool first = true;
                foreach (object key in dict.Keys)
                {
                    if (!first) sb.Append(',');
                    UnityEngine.JsonUtility.WriteString(sb, key.ToString(), true);
                    sb.Append(':');
                    Write(dict[key], sb);
                    first = false;
                }
                sb.Append('}');
                return;
            }
            IList list = value as IList;
            if (list != null)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in list)
                {
                    if (!first) sb.Append(',');
                    Write(item, sb);
                    first = false;
                }
                sb.Append(']');
                return;
            }
            if (value is char) { UnityEngine.JsonUtility.WriteString(sb, value.ToString(), true); return; }
            if (value is float) { sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (value is double) { sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (value is decimal) { sb.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (value is int || value is uint || value is long || value is ulong || value is short || value is ushort || value is byte || value is sbyte)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            UnityEngine.JsonUtility.WriteString(sb, value.ToString(), true);
        }
    }
}
