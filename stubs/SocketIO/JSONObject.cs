// Stands in for the SocketIO asset's JSONObject (global namespace): one JSON value, parsed and read through SimpleJSON.
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

public class JSONObject
{
    readonly JSONNode node;

    JSONObject(JSONNode node) { this.node = node; }
    public JSONObject(string text) { node = JSONNode.Parse(text) ?? new JSONData((string)null); }

    // A missing field is null.
    public JSONObject this[string key] => GetField(key);
    public JSONObject GetField(string key) => HasField(key) ? new JSONObject(node[key]) : null;
    public bool HasField(string key) => node is JSONClass && node.Keys.Contains(key);
    public bool IsArray => node is JSONArray;
    // The items of an array, the values of an object.
    public List<JSONObject> list => node.GetNodes().Select(n => new JSONObject(n)).ToList();
    public string str => node.nothing ? null : node.Value;
    public bool b => node.AsBool;

    // Strings and numbers are read either way; a missing field leaves the default.
    public string GetString(string key) => HasField(key) ? node[key].Value : "";
    public int GetInt(string key, int def) => HasField(key) ? node[key].AsInt : def;
    public bool GetBool(string key, bool def) => HasField(key) ? node[key].AsBool : def;
    public void GetField(ref string field, string key) { if (HasField(key)) field = node[key].Value; }
    public void GetField(ref float field, string key) { if (HasField(key)) field = node[key].AsFloat; }

    public override string ToString() => node.ToString();
}
