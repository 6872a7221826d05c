// Stands in for the PlayerPrefsX (ArrayPrefs2) community script: a bool kept in PlayerPrefs as the int 1 or 0.
using UnityEngine;

public static class PlayerPrefsX
{
    /// <summary>
    /// This always gives true; PlayerPrefsX gives false when saving throws.
    /// </summary>
    public static bool SetBool(string name, bool value) { PlayerPrefs.SetInt(name, value ? 1 : 0); return true; }
    public static bool GetBool(string name) => PlayerPrefs.GetInt(name) == 1;
}
