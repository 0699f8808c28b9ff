// Replacement for the SimpleJSON library: a small JSON reader and tree, written from its callers
// (RouteController, WebProtocol). A missing key or index reads as an empty node, so chained reads
// never throw; text that does not parse also gives an empty node.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new JSONNull();
            }
            try
            {
                int pos = 0;
                JSONNode node = ReadValue(text, ref pos);
                SkipSpace(text, ref pos);
                return pos == text.Length ? node : new JSONNull();
            }
            catch (System.FormatException)
            {
                return new JSONNull();
            }
        }

        static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        static char Next(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length) throw new System.FormatException("unexpected end of JSON");
            return s[pos];
        }

        static void Expect(string s, ref int pos, char c)
        {
            if (Next(s, ref pos) != c) throw new System.FormatException("expected '" + c + "' at " + pos);
            pos++;
        }

        static JSONNode ReadValue(string s, ref int pos)
        {
            char c = Next(s, ref pos);
            if (c == '{')
            {
                JSONObject obj = new JSONObject();
                pos++;
                if (Next(s, ref pos) == '}') { pos++; return obj; }
                while (true)
                {
                    if (Next(s, ref pos) != '"') throw new System.FormatException("expected a key at " + pos);
                    string key = ReadString(s, ref pos);
                    Expect(s, ref pos, ':');
                    obj.m_Dict[key] = ReadValue(s, ref pos);
                    c = Next(s, ref pos);
                    pos++;
                    if (c == '}') return obj;
                    if (c != ',') throw new System.FormatException("expected ',' or '}' at " + pos);
                }
            }
            if (c == '[')
            {
                JSONArray arr = new JSONArray();
                pos++;
                if (Next(s, ref pos) == ']') { pos++; return arr; }
                while (true)
                {
                    arr.Add(ReadValue(s, ref pos));
                    c = Next(s, ref pos);
                    pos++;
                    if (c == ']') return arr;
                    if (c != ',') throw new System.FormatException("expected ',' or ']' at " + pos);
                }
            }
            if (c == '"') return new JSONString(ReadString(s, ref pos));
            if (Word(s, ref pos, "true")) return new JSONBool(true);
            if (Word(s, ref pos, "false")) return new JSONBool(false);
            if (Word(s, ref pos, "null")) return new JSONNull();
            int start = pos;
            while (pos < s.Length && "+-.0123456789eE".IndexOf(s[pos]) >= 0) pos++;
            string num = s.Substring(start, pos - start);
            double d;
            if (num.Length == 0 || !double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                throw new System.FormatException("bad value at " + start);
            }
            return new JSONNumber(num);
        }

        static bool Word(string s, ref int pos, string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
            pos += word.Length;
            return true;
        }

        static string ReadString(string s, ref int pos)
        {
            StringBuilder sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (pos >= s.Length) throw new System.FormatException("unterminated string");
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= s.Length) throw new System.FormatException("unterminated string");
                c = s[pos++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        int code;
                        if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            throw new System.FormatException("bad \\u escape at " + pos);
                        }
                        sb.Append((char)code);
                        pos += 4;
                        break;
                    default: sb.Append(c); break; // \" \\ \/
                }
            }
        }

        internal static string Quote(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in value)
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
            return sb.Append('"').ToString();
        }
    }

    /// <summary>
    /// A node of the tree. The base members are those of an empty node: reads give "", 0, an
    /// empty array or object, and writes are dropped.
    /// </summary>
    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            // A write through the node for a missing key or index is dropped, so node["a"]["b"] =
            // x on a missing "a" stores nothing; in SimpleJSON the node for a missing key adds
            // itself to its parent when it is written to.
            get { return new JSONNull(); }
            set { }
        }

        public virtual JSONNode this[int index]
        {
            get { return new JSONNull(); }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count { get { return 0; } }

        public virtual void Add(string key, JSONNode item) { }

        public int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                double d = AsDouble;
                return d >= int.MinValue && d <= int.MaxValue ? (int)d : 0;
            }
        }

        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        /// <summary>
        /// A node that is not an array gives a new, empty, detached JSONArray, where SimpleJSON's
        /// AsArray gives null; adding to that result leaves the tree unchanged.
        /// </summary>
        public JSONArray AsArray { get { return this as JSONArray ?? new JSONArray(); } }

        /// <summary>
        /// A non-object likewise gives a new, empty JSONObject that is not part of the tree, where
        /// SimpleJSON's AsObject gives null.
        /// </summary>
        public JSONObject AsObject { get { return this as JSONObject ?? new JSONObject(); } }

        public static implicit operator JSONNode(string s)
        {
            return s == null ? (JSONNode)new JSONNull() : new JSONString(s);
        }

        public static implicit operator string(JSONNode node)
        {
            return node is null ? null : node.Value;
        }

        /// <summary>Compares the node's Value; a missing node, a JSON null and a null reference equal null.</summary>
        public static bool operator ==(JSONNode a, string b)
        {
            if (b == null) return a is null || a is JSONNull;
            return !(a is null) && a.Value == b;
        }

        public static bool operator !=(JSONNode a, string b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            string s = obj as string;
            return s != null ? this == s : ReferenceEquals(this, obj) || (obj == null && this is JSONNull);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>JSON null, and the empty node that a missing key or index reads as.</summary>
    public class JSONNull : JSONNode
    {
        public override string ToString() { return "null"; }
    }

    public class JSONString : JSONNode
    {
        string value;
        public JSONString(string value) { this.value = value ?? ""; }
        public override string Value { get { return value; } set { this.value = value ?? ""; } }
        public override string ToString() { return JSON.Quote(value); }
    }

    /// <summary>A number, kept as its text.</summary>
    public class JSONNumber : JSONNode
    {
        string text;
        public JSONNumber(string text) { this.text = text; }
        public override string Value { get { return text; } set { text = value ?? "0"; } }
        public override string ToString() { return text; }
    }

    public class JSONBool : JSONNode
    {
        bool value;
        public JSONBool(bool value) { this.value = value; }
        public override string Value { get { return value ? "true" : "false"; } set { bool.TryParse(value, out this.value); } }
        public override string ToString() { return Value; }
    }

    public class JSONArray : JSONNode
    {
        List<JSONNode> list = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONNull(); }
            set
            {
                if (value is null) value = new JSONNull();
                if (index >= 0 && index < list.Count) list[index] = value;
                else list.Add(value);
            }
        }

        public override int Count { get { return list.Count; } }

        /// <summary>Appends; the key is ignored.</summary>
        public override void Add(string key, JSONNode item) { list.Add(item is null ? new JSONNull() : item); }

        public void Add(JSONNode item) { Add(null, item); }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(list[i].ToString());
            }
            return sb.Append(']').ToString();
        }
    }

    public class JSONObject : JSONNode
    {
        public Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                return key != null && m_Dict.TryGetValue(key, out node) ? node : new JSONNull();
            }
            // A null key is ignored, so Add(null, item) on an object stores nothing; SimpleJSON's
            // JSONObject.Add files such an item under a newly generated key instead.
            set { if (key != null) m_Dict[key] = value is null ? new JSONNull() : value; }
        }

        /// <summary>The value at that position in key order.</summary>
        public override JSONNode this[int index]
        {
            // Only a getter is given, so a write by index on an object falls to the base setter
            // and is dropped; SimpleJSON's JSONObject replaces the value at that position.
            get
            {
                if (index >= 0 && index < m_Dict.Count)
                {
                    foreach (JSONNode node in m_Dict.Values) { if (index-- == 0) return node; }
                }
                return new JSONNull();
            }
        }

        public override int Count { get { return m_Dict.Count; } }

        /// <summary>Sets the key, replacing an earlier value.</summary>
        public override void Add(string key, JSONNode item) { this[key] = item; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("{");
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(JSON.Quote(pair.Key)).Append(':').Append(pair.Value.ToString());
            }
            return sb.Append('}').ToString();
        }
    }
}
