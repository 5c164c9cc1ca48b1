// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    // The fields Unity serializes (see SerializedFields) as JSON: nulls written as "", [] or a default object,
    // enums as numbers, Vector3 / Quaternion / Color as {"x":..,"y":..,"z":..(,"w")}, object references as {"instanceID":n}.
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        // Fields absent from the JSON keep the values the constructor gave them.
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            using var doc = Parse(json);
            // No check on T is made here, unlike Unity, which throws an ArgumentException when T
            // derives from MonoBehaviour or ScriptableObject; this stub builds such a target
            // through SerializedFields.Create and fills it.
            object target = SerializedFields.Create(typeof(T));
            ReadObject(doc.RootElement, target, 0);
            return (T)target;
        }

        static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth <= 10)
                foreach (var f in SerializedFields.Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteNumberValue(0);
                else if (t == typeof(float)) w.WriteNumberValue((float)v); else w.WriteNumberValue(d);
                return;
            }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t.IsPrimitive || t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            if (t.IsArray || SerializedFields.IsList(t))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, item, element, depth);
                w.WriteEndArray();
                return;
            }
            WriteObject(w, v ?? SerializedFields.Create(t), depth);
        }

        static void ReadObject(JsonElement e, object target, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: an object was expected.");
            if (depth > 10) return;
            foreach (var f in SerializedFields.Fields(target.GetType()))
            {
                if (!Find(e, f, out var p)) continue;
                try { f.SetValue(target, ReadValue(p, f.FieldType, f.GetValue(target), depth + 1)); }
                catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is OverflowException) { }
            }
        }

        static bool Find(JsonElement e, FieldInfo f, out JsonElement p)
        {
            if (e.TryGetProperty(f.Name, out p)) return true;
            foreach (var old in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                if (e.TryGetProperty(old.oldName, out p)) return true;
            return false;
        }

        static object ReadValue(JsonElement p, Type t, object existing, int depth)
        {
            if (t == typeof(string)) return p.ValueKind == JsonValueKind.String ? p.GetString() : p.ValueKind == JsonValueKind.Null ? "" : p.GetRawText();
            if (t == typeof(bool)) return p.ValueKind == JsonValueKind.Number ? p.GetDouble() != 0 : p.GetBoolean();
            if (t == typeof(float)) return (float)p.GetDouble();
            if (t == typeof(double)) return p.GetDouble();
            if (t.IsEnum) return Enum.ToObject(t, p.TryGetInt64(out var l) ? l : (long)p.GetDouble());
            if (t.IsPrimitive) return Convert.ChangeType(p.TryGetInt64(out var n) ? n : (object)Math.Round(p.GetDouble()), t);
            if (typeof(Object).IsAssignableFrom(t)) return existing; // references are not restored at run time
            if (t.IsArray || SerializedFields.IsList(t))
            {
                if (p.ValueKind != JsonValueKind.Array) return existing;
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new ArrayList();
                foreach (var item in p.EnumerateArray()) items.Add(ReadValue(item, element, null, depth));
                if (t.IsArray) { var a = Array.CreateInstance(element, items.Count); items.CopyTo(a); return a; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (p.ValueKind != JsonValueKind.Object) return existing;
            var obj = existing ?? SerializedFields.Create(t);
            ReadObject(p, obj, depth);
            return obj;
        }
    }
}
