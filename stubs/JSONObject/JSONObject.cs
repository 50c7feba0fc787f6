// Stand-in for the JSONObject asset (Defective Studios): a JSON value that parses, is built field by field, and prints as compact or pretty JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL,
        BAKED
    }

    public Type type = Type.NULL;
    /// <summary>Values of an ARRAY, or the values of an OBJECT in the order of <see cref="keys"/>.</summary>
    public List<JSONObject> list;
    /// <summary>Field names of an OBJECT.</summary>
    public List<string> keys;
    /// <summary>The text of a STRING (unescaped).</summary>
    public string str;
    /// <summary>True when the NUMBER was written or set as an integer.</summary>
    public bool useInt;
    public long i;
    public bool b;

    private double number;

    public JSONObject()
    {
    }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.ARRAY)
        {
            list = new List<JSONObject>();
        }
        else if (t == Type.OBJECT)
        {
            list = new List<JSONObject>();
            keys = new List<string>();
        }
    }

    public JSONObject(bool value)
    {
        type = Type.BOOL;
        b = value;
    }

    public JSONObject(float value)
    {
        type = Type.NUMBER;
        number = value;
        i = (long)value;
    }

    public JSONObject(double value)
    {
        type = Type.NUMBER;
        number = value;
        i = (long)value;
    }

    public JSONObject(int value) : this((long)value)
    {
    }

    public JSONObject(long value)
    {
        type = Type.NUMBER;
        useInt = true;
        i = value;
        number = value;
    }

    /// <summary>Parses JSON text. Text that is not valid JSON gives a NULL object.</summary>
    public JSONObject(string json)
    {
        if (json == null)
        {
            return;
        }
        try
        {
            int pos = 0;
            JSONObject parsed = Parser.Value(json, ref pos);
            Parser.SkipSpace(json, ref pos);
            if (pos != json.Length)
            {
                throw new FormatException("Unexpected text after the JSON value at " + pos);
            }
            CopyFrom(parsed);
        }
        catch (FormatException)
        {
            type = Type.NULL;
        }
    }

    public JSONObject(Dictionary<string, string> dic) : this(Type.OBJECT)
    {
        foreach (KeyValuePair<string, string> kvp in dic)
        {
            AddField(kvp.Key, CreateStringObject(kvp.Value));
        }
    }

    public JSONObject(JSONObject[] objs) : this(Type.ARRAY)
    {
        list.AddRange(objs);
    }

    public static JSONObject nullJO { get { return new JSONObject(Type.NULL); } }
    public static JSONObject obj { get { return new JSONObject(Type.OBJECT); } }
    public static JSONObject arr { get { return new JSONObject(Type.ARRAY); } }

    public static JSONObject Create() { return new JSONObject(); }
    public static JSONObject Create(Type t) { return new JSONObject(t); }
    public static JSONObject Create(bool value) { return new JSONObject(value); }
    public static JSONObject Create(float value) { return new JSONObject(value); }
    public static JSONObject Create(long value) { return new JSONObject(value); }
    public static JSONObject Create(int value) { return new JSONObject(value); }
    public static JSONObject Create(string json) { return new JSONObject(json); }

    public static JSONObject CreateStringObject(string value)
    {
        return new JSONObject { type = Type.STRING, str = value ?? string.Empty };
    }

    public static JSONObject StringObject(string value) { return CreateStringObject(value); }

    public float n
    {
        get { return (float)number; }
        set { number = value; i = (long)value; useInt = false; type = Type.NUMBER; }
    }

    public float f { get { return (float)number; } }

    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsBool { get { return type == Type.BOOL; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    public bool IsObject { get { return type == Type.OBJECT; } }

    /// <summary>Number of values in an ARRAY or fields in an OBJECT; -1 for other types.</summary>
    public int Count { get { return list == null ? -1 : list.Count; } }

    public JSONObject this[int index]
    {
        get { return list != null && index >= 0 && index < list.Count ? list[index] : null; }
        set
        {
            if (list != null && index >= 0 && index < list.Count)
            {
                list[index] = value;
            }
        }
    }

    public JSONObject this[string name]
    {
        get { return GetField(name); }
        set { SetField(name, value); }
    }

    // ---- arrays

    public void Add(JSONObject value)
    {
        if (value == null)
        {
            return;
        }
        // An OBJECT stays an OBJECT in this stub and the value is named by its index, while the
        // real JSONObject turns any value that is not an ARRAY, objects included, into an ARRAY.
        if (type != Type.ARRAY && type != Type.OBJECT)
        {
            type = Type.ARRAY;
            list = new List<JSONObject>();
        }
        if (type == Type.OBJECT)
        {
            // an unnamed value in an object gets its index as its name
            keys.Add(list.Count.ToString(CultureInfo.InvariantCulture));
        }
        list.Add(value);
    }

    public void Add(bool value) { Add(new JSONObject(value)); }
    public void Add(float value) { Add(new JSONObject(value)); }
    public void Add(int value) { Add(new JSONObject(value)); }
    public void Add(long value) { Add(new JSONObject(value)); }
    public void Add(string value) { Add(CreateStringObject(value)); }

    // ---- objects

    public void AddField(string name, JSONObject value)
    {
        // A null value is stored as a NULL field in this stub, while the real JSONObject adds
        // nothing when the value is null.
        if (value == null)
        {
            value = nullJO;
        }
        if (type != Type.OBJECT)
        {
            if (keys == null)
            {
                keys = new List<string>();
            }
            if (type == Type.ARRAY)
            {
                // the array's values become fields named by their index
                for (int k = 0; k < list.Count; k++)
                {
                    keys.Add(k.ToString(CultureInfo.InvariantCulture));
                }
            }
            else if (list == null)
            {
                list = new List<JSONObject>();
            }
            type = Type.OBJECT;
        }
        keys.Add(name);
        list.Add(value);
    }

    public void AddField(string name, bool value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, float value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, int value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, long value) { AddField(name, new JSONObject(value)); }
    public void AddField(string name, string value) { AddField(name, CreateStringObject(value)); }

    public void SetField(string name, JSONObject value)
    {
        int index = keys == null ? -1 : keys.IndexOf(name);
        // An existing field is replaced where it stands in this stub, while the real JSONObject
        // removes the field and adds it again, so it moves to the end of keys and list.
        if (index >= 0 && type == Type.OBJECT)
        {
            list[index] = value ?? nullJO;
        }
        else
        {
            AddField(name, value);
        }
    }

    public void SetField(string name, bool value) { SetField(name, new JSONObject(value)); }
    public void SetField(string name, float value) { SetField(name, new JSONObject(value)); }
    public void SetField(string name, int value) { SetField(name, new JSONObject(value)); }
    public void SetField(string name, long value) { SetField(name, new JSONObject(value)); }
    public void SetField(string name, string value) { SetField(name, CreateStringObject(value)); }

    public void RemoveField(string name)
    {
        int index = keys == null ? -1 : keys.IndexOf(name);
        if (index >= 0)
        {
            keys.RemoveAt(index);
            list.RemoveAt(index);
        }
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys.Contains(name);
    }

    public bool HasFields(string[] names)
    {
        foreach (string name in names)
        {
            if (!HasField(name))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>The value of a field of an OBJECT, or null when there is none.</summary>
    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index >= 0 ? list[index] : null;
    }

    public void Clear()
    {
        type = Type.NULL;
        list = null;
        keys = null;
        str = null;
        number = 0;
        i = 0;
        useInt = false;
        b = false;
    }

    // ---- printing

    public override string ToString()
    {
        return Print();
    }

    public string ToString(bool pretty)
    {
        return Print(pretty);
    }

    public string Print(bool pretty = false)
    {
        var builder = new StringBuilder();
        Write(builder, pretty, 0);
        return builder.ToString();
    }

    private void Write(StringBuilder builder, bool pretty, int depth)
    {
        switch (type)
        {
            case Type.STRING:
                WriteString(builder, str);
                break;
            case Type.NUMBER:
                if (useInt)
                {
                    builder.Append(i.ToString(CultureInfo.InvariantCulture));
                }
                else if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    // NaN and infinities print as null in this stub, while the real JSONObject
                    // writes quoted marker strings for them.
                    builder.Append("null");
                }
                else
                {
                    builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
                }
                break;
            case Type.BOOL:
                builder.Append(b ? "true" : "false");
                break;
            case Type.OBJECT:
            case Type.ARRAY:
                bool isObject = type == Type.OBJECT;
                builder.Append(isObject ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0)
                    {
                        builder.Append(',');
                    }
                    if (pretty)
                    {
                        builder.Append('\n').Append('\t', depth + 1);
                    }
                    if (isObject)
                    {
                        WriteString(builder, keys[k]);
                        builder.Append(pretty ? ": " : ":");
                    }
                    (list[k] ?? nullJO).Write(builder, pretty, depth + 1);
                }
                if (pretty && list.Count > 0)
                {
                    builder.Append('\n').Append('\t', depth);
                }
                builder.Append(isObject ? '}' : ']');
                break;
            // BAKED values fall through to here and print as null in this stub, while the real
            // JSONObject writes a BAKED value's str into the output unchanged.
            default:
                builder.Append("null");
                break;
        }
    }

    private static void WriteString(StringBuilder builder, string s)
    {
        builder.Append('"');
        foreach (char c in s ?? string.Empty)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                case '\b': builder.Append("\\b"); break;
                case '\f': builder.Append("\\f"); break;
                default:
                    if (c < ' ')
                    {
                        builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        builder.Append(c);
                    }
                    break;
            }
        }
        builder.Append('"');
    }

    private void CopyFrom(JSONObject other)
    {
        type = other.type;
        list = other.list;
        keys = other.keys;
        str = other.str;
        number = other.number;
        i = other.i;
        useInt = other.useInt;
        b = other.b;
    }

    // ---- parsing

    private static class Parser
    {
        public static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
        }

        public static JSONObject Value(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length)
            {
                throw new FormatException("Unexpected end of JSON");
            }
            char c = s[pos];
            if (c == '{')
            {
                return Object(s, ref pos);
            }
            if (c == '[')
            {
                return Array(s, ref pos);
            }
            if (c == '"')
            {
                return CreateStringObject(String(s, ref pos));
            }
            if (Word(s, ref pos, "true"))
            {
                return new JSONObject(true);
            }
            if (Word(s, ref pos, "false"))
            {
                return new JSONObject(false);
            }
            if (Word(s, ref pos, "null"))
            {
                return new JSONObject(Type.NULL);
            }
            return Number(s, ref pos);
        }

        private static bool Word(string s, ref int pos, string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
            {
                return false;
            }
            pos += word.Length;
            return true;
        }

        private static JSONObject Object(string s, ref int pos)
        {
            var result = new JSONObject(Type.OBJECT);
            pos++;
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == '}')
            {
                pos++;
                return result;
            }
            while (true)
            {
                SkipSpace(s, ref pos);
                if (pos >= s.Length || s[pos] != '"')
                {
                    throw new FormatException("Expected a field name at " + pos);
                }
                string name = String(s, ref pos);
                SkipSpace(s, ref pos);
                Expect(s, ref pos, ':');
                result.keys.Add(name);
                result.list.Add(Value(s, ref pos));
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',')
                {
                    pos++;
                    continue;
                }
                Expect(s, ref pos, '}');
                return result;
            }
        }

        private static JSONObject Array(string s, ref int pos)
        {
            var result = new JSONObject(Type.ARRAY);
            pos++;
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == ']')
            {
                pos++;
                return result;
            }
            while (true)
            {
                result.list.Add(Value(s, ref pos));
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',')
                {
                    pos++;
                    continue;
                }
                Expect(s, ref pos, ']');
                return result;
            }
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c)
            {
                throw new FormatException("Expected '" + c + "' at " + pos);
            }
            pos++;
        }

        private static string String(string s, ref int pos)
        {
            var builder = new StringBuilder();
            pos++;
            while (pos < s.Length)
            {
                char c = s[pos++];
                if (c == '"')
                {
                    return builder.ToString();
                }
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (pos >= s.Length)
                {
                    break;
                }
                char e = s[pos++];
                switch (e)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > s.Length)
                        {
                            throw new FormatException("Bad \\u escape at " + pos);
                        }
                        builder.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        pos += 4;
                        break;
                    default: builder.Append(e); break;
                }
            }
            throw new FormatException("Unterminated string");
        }

        private static JSONObject Number(string s, ref int pos)
        {
            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
            {
                pos++;
            }
            string text = s.Substring(start, pos - start);
            long asLong;
            if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0
                && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out asLong))
            {
                return new JSONObject(asLong);
            }
            double asDouble;
            if (text.Length > 0 && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out asDouble))
            {
                return new JSONObject(asDouble);
            }
            throw new FormatException("Bad value at " + start);
        }
    }
}
