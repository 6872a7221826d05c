// Stand-in for NGUI's Localization: keys read from the Resources file "Localization" (.txt or .csv, NGUI's CSV form "KEY,English,..."); a missing key reads as itself.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static TextAsset loadedFrom;
    static string[] languages = new string[0];
    static readonly Dictionary<string, string[]> values = new Dictionary<string, string[]>();
    static string mLanguage = "English";

    // The language whose column Get reads; a name missing from the file's header reads the first column.
    public static string language
    {
        get { return mLanguage; }
        set { if (!string.IsNullOrEmpty(value)) mLanguage = value; }
    }

    public static bool Exists(string key)
    {
        Load();
        return key != null && values.ContainsKey(key);
    }

    public static string Get(string key)
    {
        if (key == null) return null;
        Load();
        if (!values.TryGetValue(key, out string[] row)) return key;
        int column = System.Array.IndexOf(languages, mLanguage);
        if (column < 0) column = 0;
        string value = column < row.Length ? row[column] : null;
        if (string.IsNullOrEmpty(value) && row.Length > 0) value = row[0];
        return string.IsNullOrEmpty(value) ? key : value;
    }

    // Reads the file again whenever Resources hands out a different one (as after Engine.Reset).
    static void Load()
    {
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (ReferenceEquals(asset, loadedFrom)) return;
        loadedFrom = asset;
        values.Clear();
        languages = new string[0];
        if (asset == null) return;
        List<List<string>> rows = ParseCsv(asset.text);
        if (rows.Count == 0) return;
        languages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> row = rows[i];
            if (row.Count < 2 || string.IsNullOrEmpty(row[0])) continue;
            string[] texts = new string[row.Count - 1];
            for (int c = 1; c < row.Count; c++) texts[c - 1] = row[c].Replace("\\n", "\n");
            values[row[0]] = texts;
        }
    }

    // CSV with quoted fields ("" for a quote inside); quoted fields may span lines.
    static List<List<string>> ParseCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false, any = false;
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            if (quoted)
            {
                if (ch != '"') cell.Append(ch);
                else if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                else quoted = false;
                continue;
            }
            if (ch == '"' && cell.Length == 0) { quoted = true; any = true; }
            else if (ch == ',') { row.Add(cell.ToString()); cell.Clear(); any = true; }
            else if (ch == '\n' || ch == '\r')
            {
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                if (any || cell.Length > 0) { row.Add(cell.ToString()); rows.Add(row); }
                row = new List<string>(); cell.Clear(); any = false;
            }
            else { cell.Append(ch); any = true; }
        }
        if (any || cell.Length > 0) { row.Add(cell.ToString()); rows.Add(row); }
        return rows;
    }
}
