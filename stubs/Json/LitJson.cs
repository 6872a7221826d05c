// Stands in for LitJson (JsonMapper, JsonData): System.Text.Json does the mapping.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LitJson
{
    public static class JsonMapper
    {
        // Numbers may come as strings (e.g. "crc": "123" into a uint).
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, Options);
        public static T ToObject<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        public static JsonData ToObject(string json)
        {
            using (var doc = JsonDocument.Parse(json)) return new JsonData(doc.RootElement);
        }
    }

    // A parsed JSON value. An object is an ordered dictionary of its members (key string, value JsonData), as callers cast it.
    public class JsonData : OrderedDictionary
    {
        readonly List<JsonData> items;
        readonly string text;

        internal JsonData(JsonElement e)
        {
            text = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (e.ValueKind == JsonValueKind.Object)
                foreach (var p in e.EnumerateObject()) base[p.Name] = new JsonData(p.Value);
            else if (e.ValueKind == JsonValueKind.Array)
            {
                items = new List<JsonData>();
                foreach (var i in e.EnumerateArray()) items.Add(new JsonData(i));
            }
        }

        // null for a missing key.
        public JsonData this[string key] => (JsonData)base[key];
        public new JsonData this[int index] => items != null ? items[index] : (JsonData)base[index];
        public new int Count => items?.Count ?? base.Count;

        // A string gives its text, anything else its JSON.
        public override string ToString() => text;
        public static explicit operator string(JsonData d) => d?.text;
    }
}
