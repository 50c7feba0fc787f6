// Stand-in for the game's server: JSON text to and from plain trees (Dictionary<string, object>, List<object>, long, double, string, bool, null).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace GameServer
{
    public static class Json
    {
        /// <summary>The tree of the JSON text; throws JsonException when it is not JSON.</summary>
        public static object Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
            {
                return FromElement(document.RootElement);
            }
        }

        public static string Write(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
                {
                    WriteValue(writer, value);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>A deep copy of a tree.</summary>
        public static object Clone(object value)
        {
            IDictionary<string, object> map = value as IDictionary<string, object>;
            if (map != null)
            {
                Dictionary<string, object> copy = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kvp in map)
                {
                    copy[kvp.Key] = Clone(kvp.Value);
                }
                return copy;
            }
            IList<object> list = value as IList<object>;
            if (list != null)
            {
                List<object> copy = new List<object>();
                foreach (object item in list)
                {
                    copy.Add(Clone(item));
                }
                return copy;
            }
            return value;
        }

        private static object FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        map[property.Name] = FromElement(property.Value);
                    }
                    return map;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(FromElement(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long number;
                    if (element.TryGetInt64(out number))
                    {
                        return number;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string)
            {
                writer.WriteStringValue((string)value);
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is long || value is int || value is short || value is byte)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is double || value is float || value is decimal)
            {
                writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary<string, object>)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> kvp in (IDictionary<string, object>)value)
                {
                    writer.WritePropertyName(kvp.Key);
                    WriteValue(writer, kvp.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is System.Collections.IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (System.Collections.IEnumerable)value)
                {
                    WriteValue(writer, item);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
