// Stand-in for the "JSON Object" library that the project carries under two names (JSONObjectTorlavan, JSONObjectProtostar): working replacement, parsing with System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

public abstract class JSONObjectBase<T> where T : JSONObjectBase<T>, new()
{
    enum Kind
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    Kind m_kind = Kind.NULL;
    bool m_isInteger;

    /// <summary>Array elements; for an object its values, in the order of keys.</summary>
    public List<T> list;
    public List<string> keys;
    public string str;
    public float n;
    public long i;
    public bool b;

    public bool IsNull { get { return m_kind == Kind.NULL; } }
    public bool IsObject { get { return m_kind == Kind.OBJECT; } }
    public bool IsNumber { get { return m_kind == Kind.NUMBER; } }

    /// <summary>Parses json; text that is not JSON gives a null object. useWrapper (a depth limit, -2 = none, as every caller passes) is not applied.</summary>
    public static T Create(string json, int useWrapper = -2, bool printDebug = false, bool treatNumbersAsStrings = false)
    {
        T obj = new T();
        obj.Parse(json, printDebug, treatNumbersAsStrings);
        return obj;
    }

    public static T Create(Dictionary<string, float> dic)
    {
        T obj = new T();
        obj.m_kind = Kind.OBJECT;
        obj.keys = new List<string>();
        obj.list = new List<T>();
        foreach (KeyValuePair<string, float> pair in dic)
        {
            T value = new T();
            value.m_kind = Kind.NUMBER;
            value.n = pair.Value;
            value.i = (long)pair.Value;
            obj.keys.Add(pair.Key);
            obj.list.Add(value);
        }
        return obj;
    }

    protected void Parse(string json, bool printDebug, bool treatNumbersAsStrings)
    {
        if (string.IsNullOrEmpty(json))
        {
            return;
        }
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                Load(doc.RootElement, treatNumbersAsStrings);
            }
        }
        catch (Exception e) when (e is JsonException || e is FormatException)
        {
            m_kind = Kind.NULL;
            list = null;
            keys = null;
            str = null;
            if (printDebug)
            {
                Debug.LogWarning("JSONObject: improper JSON: " + e.Message);
            }
        }
    }

    void Load(JsonElement element, bool treatNumbersAsStrings)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                m_kind = Kind.OBJECT;
                keys = new List<string>();
                list = new List<T>();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    keys.Add(property.Name);
                    list.Add(Child(property.Value, treatNumbersAsStrings));
                }
                break;
            case JsonValueKind.Array:
                m_kind = Kind.ARRAY;
                list = new List<T>();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(Child(item, treatNumbersAsStrings));
                }
                break;
            case JsonValueKind.String:
                m_kind = Kind.STRING;
                str = element.GetString();
                break;
            case JsonValueKind.Number:
                if (treatNumbersAsStrings)
                {
                    m_kind = Kind.STRING;
                    str = element.GetRawText();
                }
                else if (element.TryGetInt64(out long whole))
                {
                    m_kind = Kind.NUMBER;
                    m_isInteger = true;
                    i = whole;
                    n = whole;
                }
                else
                {
                    m_kind = Kind.NUMBER;
                    double value = element.GetDouble();
                    n = (float)value;
                    i = (long)value;
                }
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                m_kind = Kind.BOOL;
                b = element.GetBoolean();
                break;
            default:
                m_kind = Kind.NULL;
                break;
        }
    }

    static T Child(JsonElement element, bool treatNumbersAsStrings)
    {
        T child = new T();
        child.Load(element, treatNumbersAsStrings);
        return child;
    }

    public T this[int index]
    {
        // An index past the end throws here, and a scalar has no list at all, unlike the library,
        // whose indexer returns null for an out-of-range index.
        get { return list[index]; }
    }

    /// <summary>The field's value, or null when there is no such field.</summary>
    public T this[string key]
    {
        get { return GetField(key); }
    }

    /// <summary>The field's value, or null when there is no such field.</summary>
    public T GetField(string name)
    {
        if (!IsObject)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index >= 0 ? list[index] : null;
    }

    public bool GetField(ref int field, string name)
    {
        T value = GetField(name);
        if (value == null || !value.IsNumber)
        {
            return false;
        }
        field = (int)value.i;
        return true;
    }

    /// <summary>The object's number fields; anything else is left out.</summary>
    public Dictionary<string, float> ToDictionaryNumeric()
    {
        Dictionary<string, float> result = new Dictionary<string, float>();
        if (IsObject)
        {
            for (int index = 0; index < keys.Count; index++)
            {
                if (list[index].IsNumber)
                {
                    result[keys[index]] = list[index].n;
                }
            }
        }
        return result;
    }

    /// <summary>Compact JSON.</summary>
    public override string ToString()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                Write(writer);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    void Write(Utf8JsonWriter writer)
    {
        switch (m_kind)
        {
            case Kind.OBJECT:
                writer.WriteStartObject();
                for (int index = 0; index < keys.Count; index++)
                {
                    writer.WritePropertyName(keys[index]);
                    list[index].Write(writer);
                }
                writer.WriteEndObject();
                break;
            case Kind.ARRAY:
                writer.WriteStartArray();
                foreach (T item in list)
                {
                    item.Write(writer);
                }
                writer.WriteEndArray();
                break;
            case Kind.STRING:
                writer.WriteStringValue(str);
                break;
            case Kind.NUMBER:
                if (m_isInteger)
                {
                    writer.WriteNumberValue(i);
                }
                else if (float.IsFinite(n))
                {
                    writer.WriteNumberValue(n);
                }
                else
                {
                    // JSON has no NaN or Infinity.
                    writer.WriteNullValue();
                }
                break;
            case Kind.BOOL:
                writer.WriteBooleanValue(b);
                break;
            default:
                writer.WriteNullValue();
                break;
        }
    }
}
