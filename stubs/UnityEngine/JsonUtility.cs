// Stand-in for UnityEngine.JsonUtility on System.Text.Json with Unity's field rules (public or [SerializeField]
// fields, [Serializable] nested types, arrays and List<T>, no dictionaries or properties): working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MAX_DEPTH = 10;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                {
                    WriteObject(writer, obj, obj.GetType(), 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            // Unlike Unity, which throws when asked to create a type derived from
            // UnityEngine.Object such as a MonoBehaviour or ScriptableObject and only fills one
            // through FromJsonOverwrite, this stub creates any type here, including such types.
            object obj = Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        // As Unity does, a type without a parameterless constructor is made without running one.
        static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                ReadFields(doc.RootElement, objectToOverwrite, 0);
            }
        }

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Prefabs.SerializedFields(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string))
            {
                w.WriteStringValue((string)v ?? "");
            }
            else if (t == typeof(bool))
            {
                w.WriteBooleanValue((bool)v);
            }
            else if (t.IsEnum)
            {
                w.WriteNumberValue(Convert.ToInt64(v));
            }
            else if (t == typeof(float))
            {
                w.WriteNumberValue((float)v);
            }
            else if (t == typeof(double))
            {
                w.WriteNumberValue((double)v);
            }
            else if (t.IsPrimitive)
            {
                if (t == typeof(ulong))
                {
                    w.WriteNumberValue((ulong)v);
                }
                else
                {
                    w.WriteNumberValue(Convert.ToInt64(v));
                }
            }
            else if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                // Unity leaves fields of nested collection types, such as a list of lists or an
                // array of arrays, out of the JSON, but this stub writes them element by element
                // through the recursive call below.
                Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null)
                {
                    foreach (object item in (IEnumerable)v)
                    {
                        WriteValue(w, item, elem, depth + 1);
                    }
                }
                w.WriteEndArray();
            }
            else if (depth >= MAX_DEPTH)
            {
                w.WriteStartObject();
                w.WriteEndObject();
            }
            else
            {
                WriteObject(w, v ?? Activator.CreateInstance(t, true), t, depth + 1);
            }
        }

        static void ReadFields(JsonElement e, object target, int depth)
        {
            foreach (FieldInfo f in Prefabs.SerializedFields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement value))
                {
                    if (TryRead(value, f.FieldType, f.GetValue(target), depth, out object result))
                    {
                        f.SetValue(target, result);
                    }
                }
            }
        }

        static bool TryRead(JsonElement e, Type t, object existing, int depth, out object result)
        {
            result = null;
            try
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.String:
                        if (t == typeof(string))
                        {
                            result = e.GetString();
                            return true;
                        }
                        return false;
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        if (t == typeof(bool))
                        {
                            result = e.GetBoolean();
                            return true;
                        }
                        return false;
                    case JsonValueKind.Number:
                        if (t.IsEnum)
                        {
                            result = Enum.ToObject(t, e.GetInt64());
                            return true;
                        }
                        if (t == typeof(bool))
                        {
                            result = e.GetDouble() != 0;
                            return true;
                        }
                        if (t.IsPrimitive)
                        {
                            result = t == typeof(float) || t == typeof(double) ? Convert.ChangeType(e.GetDouble(), t) : Convert.ChangeType(e.TryGetInt64(out long l) ? l : (long)e.GetDouble(), t);
                            return true;
                        }
                        return false;
                    case JsonValueKind.Array:
                        if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                        {
                            Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                            foreach (JsonElement item in e.EnumerateArray())
                            {
                                list.Add(TryRead(item, elem, null, depth + 1, out object v) ? v : (elem.IsValueType ? Activator.CreateInstance(elem) : null));
                            }
                            if (t.IsArray)
                            {
                                Array array = Array.CreateInstance(elem, list.Count);
                                list.CopyTo(array, 0);
                                result = array;
                            }
                            else
                            {
                                result = list;
                            }
                            return true;
                        }
                        return false;
                    case JsonValueKind.Object:
                        if (t.IsPrimitive || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t) || depth >= MAX_DEPTH)
                        {
                            return false;
                        }
                        object obj = existing ?? Create(t);
                        ReadFields(e, obj, depth + 1);
                        result = obj;
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
