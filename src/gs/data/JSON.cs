using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace gs.data
{
    /// <summary>
    /// JSON text to and from the data trees that Data works on: objects become Dictionary&lt;string, object&gt;,
    /// arrays List&lt;object&gt;, integers long (double when too large), other numbers double, and true/false/null
    /// bool/null. Strings that look like dates stay strings.
    /// </summary>
    public static class JSON
    {
        /// <summary>The tree for the JSON text, or null when the text is empty or not valid JSON.</summary>
        public static object Parse(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    if (!ReadToken(reader))
                    {
                        return null;
                    }
                    object result = ReadValue(reader);
                    if (ReadToken(reader))
                    {
                        throw new JsonReaderException("Unexpected content after the JSON value");
                    }
                    return result;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>The tree for the JSON text read as T (see Data for the conversions), or default(T) when the
        /// text is not valid JSON or its value is not a T.</summary>
        public static T Parse<T>(string json)
        {
            object value = Parse(json);
            object converted;
            if (value == null || !Data.TryConvert(value, typeof(T), out converted))
            {
                return default(T);
            }
            return (T)converted;
        }

        /// <summary>The JSON text of a value (maps, lists, arrays, numbers, strings, bools, null). An engine object inside
        /// (a GameObject or component in an event's data that is logged) is written as its name string, a delegate (a callback
        /// in an event's data) as its method's name.</summary>
        public static string Stringify(this object obj, Formatting formatting = Formatting.None)
        {
            return JsonConvert.SerializeObject(obj, formatting, StringifySettings);
        }

        private static readonly JsonSerializerSettings StringifySettings = new JsonSerializerSettings
        {
            Converters = { new EngineObjectConverter() }
        };

        private sealed class EngineObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(UnityEngine.Object).IsAssignableFrom(objectType) || typeof(Delegate).IsAssignableFrom(objectType);
            }

            public override bool CanRead
            {
                get { return false; }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Delegate callback = value as Delegate;
                writer.WriteValue(callback != null ? callback.Method.Name : value.ToString());
            }
        }

        static bool ReadToken(JsonTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment)
                {
                    return true;
                }
            }
            return false;
        }

        static object ReadValue(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    while (ReadToken(reader) && reader.TokenType == JsonToken.PropertyName)
                    {
                        string key = (string)reader.Value;
                        if (!ReadToken(reader))
                        {
                            throw new JsonReaderException("Unexpected end of JSON after key " + key);
                        }
                        map[key] = ReadValue(reader);
                    }
                    if (reader.TokenType != JsonToken.EndObject)
                    {
                        throw new JsonReaderException("Unterminated JSON object");
                    }
                    return map;
                case JsonToken.StartArray:
                    List<object> list = new List<object>();
                    while (ReadToken(reader) && reader.TokenType != JsonToken.EndArray)
                    {
                        list.Add(ReadValue(reader));
                    }
                    if (reader.TokenType != JsonToken.EndArray)
                    {
                        throw new JsonReaderException("Unterminated JSON array");
                    }
                    return list;
                case JsonToken.Integer:
                    if (reader.Value is BigInteger)
                    {
                        return (double)(BigInteger)reader.Value;
                    }
                    return Convert.ToInt64(reader.Value);
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value);
                case JsonToken.String:
                case JsonToken.Boolean:
                    return reader.Value;
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                default:
                    throw new JsonReaderException("Unexpected JSON token " + reader.TokenType);
            }
        }
    }
}
