// Stands in for SimpleJSON (JSON, JSONNode, JSONClass, JSONArray, JSONData): reads with System.Text.Json, writes JSON text.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) => JSONNode.Parse(text);
    }

    public abstract class JSONNode
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Set on a node that stands for nothing: a missing key or index, a JSON null, AsArray/AsObject of another kind.
        // Such a node equals null, reads as ""/0/false and has no children.
        internal bool nothing;

        public virtual JSONNode this[string key] { get => new JSONData(); set { } }
        public virtual JSONNode this[int index] { get => new JSONData(); set { } }
        public virtual int Count => 0;
        public virtual string Value => "";
        public virtual void Add(string key, JSONNode item) { }
        public void Add(JSONNode item) => Add(null, item);

        // Objects give their members, arrays their items keyed "0", "1"...
        public virtual IEnumerable<KeyValuePair<string, JSONNode>> JSONDict => Enumerable.Empty<KeyValuePair<string, JSONNode>>();
        public IEnumerable<string> Keys => JSONDict.Select(p => p.Key);
        public IEnumerable<JSONNode> GetNodes() => JSONDict.Select(p => p.Value);
        public IEnumerator<JSONNode> GetEnumerator() => GetNodes().GetEnumerator();

        public JSONArray AsArray => this as JSONArray ?? new JSONArray { nothing = true };
        public JSONClass AsObject => this as JSONClass ?? new JSONClass { nothing = true };

        // Numbers may come as JSON numbers or as strings.
        public double AsDouble => double.TryParse(Value, NumberStyles.Float, Inv, out var d) ? d : Value == "true" ? 1 : 0;
        public float AsFloat => float.TryParse(Value, NumberStyles.Float, Inv, out var f) ? f : (float)AsDouble;
        /// <summary>
        /// A decimal string falls back to AsDouble and truncates, so "1.5" gives 1. In SimpleJSON,
        /// AsInt gives 0 for any text that int.TryParse rejects.
        /// </summary>
        public int AsInt => int.TryParse(Value, NumberStyles.Integer, Inv, out var i) ? i : (int)AsDouble;
        public long AsLong => long.TryParse(Value, NumberStyles.Integer, Inv, out var l) ? l : (long)AsDouble;
        /// <summary>
        /// Text other than true or false counts as AsDouble != 0, so "yes" gives false here. In
        /// SimpleJSON any non-empty text gives true.
        /// </summary>
        public bool AsBool => bool.TryParse(Value, out var b) ? b : AsDouble != 0;

        internal abstract void Write(Utf8JsonWriter w);

        public override string ToString()
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(w);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        // null for empty or malformed text.
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                using (var doc = JsonDocument.Parse(text)) return From(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var c = new JSONClass();
                    foreach (var p in e.EnumerateObject()) c[p.Name] = From(p.Value);
                    return c;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var i in e.EnumerateArray()) a.Add(From(i));
                    return a;
                case JsonValueKind.String: return new JSONData(e.GetString());
                case JsonValueKind.Null: return new JSONData((string)null);
                default: return new JSONData(e.GetRawText(), false);
            }
        }

        // Equal: the same node, or both nothing (null included), or two values with the same text (callers compare ids so).
        static bool IsNothing(object o) => o is null || o is JSONNode n && n.nothing;
        public static bool operator ==(JSONNode a, object b) => ReferenceEquals(a, b) ||
            (IsNothing(a) ? IsNothing(b) : !IsNothing(b) && a is JSONData && b is JSONData d && a.Value == d.Value);
        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object o) => this == o;
        public override int GetHashCode() => nothing ? 0 : this is JSONData ? Value.GetHashCode() : base.GetHashCode();

        public static implicit operator JSONNode(string s) => new JSONData(s);
        public static implicit operator string(JSONNode n) => n?.Value;
    }

    public class JSONClass : JSONNode
    {
        readonly OrderedDictionary<string, JSONNode> members = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            // A missing key gives a detached node, so node["a"]["b"] = x is dropped when "a" is
            // absent. In SimpleJSON, the lazy node returned for a missing key adds "a" to the
            // object on such an assignment.
            get => key != null && members.TryGetValue(key, out var v) ? v : new JSONData();
            set { if (key != null) members[key] = value ?? new JSONData((string)null); }
        }
        public override JSONNode this[int index]
        {
            get => index >= 0 && index < members.Count ? members.GetAt(index).Value : new JSONData();
        }
        public override int Count => members.Count;
        public override void Add(string key, JSONNode item) => this[key ?? members.Count.ToString(CultureInfo.InvariantCulture)] = item;
        public override IEnumerable<KeyValuePair<string, JSONNode>> JSONDict => members;
        public new IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => members.GetEnumerator();

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartObject();
            foreach (var p in members) { w.WritePropertyName(p.Key); p.Value.Write(w); }
            w.WriteEndObject();
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get => index >= 0 && index < items.Count ? items[index] : new JSONData();
            set
            {
                value ??= new JSONData((string)null);
                if (index >= 0 && index < items.Count) items[index] = value; else items.Add(value);
            }
        }
        public override JSONNode this[string key]
        {
            get => int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var i) ? this[i] : new JSONData();
        }
        public override int Count => items.Count;
        public override void Add(string key, JSONNode item) => items.Add(item ?? new JSONData((string)null));
        public override IEnumerable<KeyValuePair<string, JSONNode>> JSONDict =>
            items.Select((n, i) => new KeyValuePair<string, JSONNode>(i.ToString(CultureInfo.InvariantCulture), n));

        internal override void Write(Utf8JsonWriter w)
        {
            w.WriteStartArray();
            foreach (var n in items) n.Write(w);
            w.WriteEndArray();
        }
    }

    // A string, number, true/false or null; also the missing node.
    public class JSONData : JSONNode
    {
        readonly string value;
        readonly bool quoted;

        internal JSONData() { value = ""; nothing = true; }
        internal JSONData(string raw, bool quoted) { value = raw; this.quoted = quoted; }
        public JSONData(string s)
        {
            if (s == null) { value = "null"; nothing = true; }
            else { value = s; quoted = true; }
        }
        public JSONData(bool b) : this(b ? "true" : "false", false) { }
        public JSONData(int n) : this(n.ToString(CultureInfo.InvariantCulture), false) { }
        public JSONData(long n) : this(n.ToString(CultureInfo.InvariantCulture), false) { }
        // NaN and infinities have no JSON number: they are kept as strings.
        public JSONData(float n) : this(n.ToString("R", CultureInfo.InvariantCulture), !float.IsFinite(n)) { }

        public override string Value => value;

        internal override void Write(Utf8JsonWriter w)
        {
            if (nothing) w.WriteNullValue();
            else if (quoted) w.WriteStringValue(value);
            else w.WriteRawValue(value);
        }
    }
}
