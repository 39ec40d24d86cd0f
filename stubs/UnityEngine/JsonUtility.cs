// Stand-in for UnityEngine.JsonUtility: maps public and [SerializeField] fields (primitives, strings, enums, nested
// classes/structs, arrays, List<T>) to and from JSON, as Unity's does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T))) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            var obj = Activator.CreateInstance(typeof(T), true);
            using var doc = Parse(json);
            Fill(doc.RootElement, obj);
            return (T)obj;
        }

        static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => StandIn.IsSerialized(f) && !typeof(Delegate).IsAssignableFrom(f.FieldType));
        }

        // ---- writing ----
        static void Write(StringBuilder sb, object v, Type type, bool pretty, int indent)
        {
            if (type == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (type == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (type == typeof(float) || type == typeof(double))
            {
                double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                sb.Append(type == typeof(float) ? ((float)d).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            if (type.IsPrimitive || type == typeof(decimal)) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            // Unity writes the object's instance ID here. This stub writes the runtime's identity
            // hash of the reference instead, so the numbers will not match what Unity would
            // produce for the same object.
            if (typeof(Object).IsAssignableFrom(type)) { sb.Append("{\"instanceID\":").Append(v is Object o && o ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o) : 0).Append('}'); return; }
            var elem = ElementType(type);
            if (elem != null)
            {
                var items = v == null ? new object[0] : ((IEnumerable)v).Cast<object>().ToArray();
                sb.Append('[');
                for (int i = 0; i < items.Length; i++)
                {
                    if (i > 0) sb.Append(',');
                    NewLine(sb, pretty, indent + 1);
                    Write(sb, items[i], elem, pretty, indent + 1);
                }
                if (items.Length > 0) NewLine(sb, pretty, indent);
                sb.Append(']');
                return;
            }
            v ??= Activator.CreateInstance(type, true);
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(type))
            {
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, indent + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                Write(sb, f.GetValue(v), f.FieldType, pretty, indent + 1);
            }
            if (!first) NewLine(sb, pretty, indent);
            sb.Append('}');
        }
        static void NewLine(StringBuilder sb, bool pretty, int indent) { if (pretty) sb.Append('\n').Append(' ', indent * 4); }
        static void WriteString(StringBuilder sb, string s) => sb.Append(JsonSerializer.Serialize(s));

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        // ---- reading ----
        static void Fill(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            foreach (var f in Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out var p)) f.SetValue(target, Read(p, f.FieldType, f.GetValue(target)));
        }

        static object Read(JsonElement e, Type type, object current)
        {
            var k = e.ValueKind;
            string raw = k == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(string)) return k == JsonValueKind.Null ? null : raw;
            if (type == typeof(bool)) return k == JsonValueKind.True || (k == JsonValueKind.String && (raw == "1" || raw.Equals("true", StringComparison.OrdinalIgnoreCase))) || (k == JsonValueKind.Number && e.GetDouble() != 0);
            if (type.IsEnum)
                return k == JsonValueKind.String && !long.TryParse(raw, out _) ? Enum.Parse(type, raw, true) : Enum.ToObject(type, long.Parse(raw, CultureInfo.InvariantCulture));
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (k == JsonValueKind.Null || raw == "") return Activator.CreateInstance(type);
                if (type == typeof(char)) return raw.Length > 0 ? raw[0] : '\0';
                var d = double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
                return Convert.ChangeType(type == typeof(float) || type == typeof(double) || type == typeof(decimal) ? d : Math.Truncate(d), type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type)) return current;
            var elem = ElementType(type);
            if (elem != null)
            {
                var items = k == JsonValueKind.Array ? e.EnumerateArray().Select(x => Read(x, elem, null)).ToList() : new List<object>();
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(elem, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var i in items) list.Add(i);
                return list;
            }
            if (k != JsonValueKind.Object) return current ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            var obj = current ?? Activator.CreateInstance(type, true);
            Fill(e, obj);
            return obj;
        }
    }
}
