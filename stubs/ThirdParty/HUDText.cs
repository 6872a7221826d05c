// Stands in for Tasharen's HUDText (NGUI add-on): nothing floats on screen; each added entry is kept with its time.
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
    public readonly List<KeyValuePair<object, float>> Entries = new List<KeyValuePair<object, float>>();

    public void Add(object obj, Color c, float stayDuration)
    {
        Entries.Add(new KeyValuePair<object, float>(obj, Time.time + stayDuration));
    }
}
