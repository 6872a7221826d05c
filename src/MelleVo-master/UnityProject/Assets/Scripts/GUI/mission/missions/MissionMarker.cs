/*
 * Base for mission markers: it collects the mission keys a battle needs and reports every key as
 * incomplete unless a subclass overrides IsComplete.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionMarker : MonoBehaviour
{
    // [Status + UnityEditor]
    public List<string> battleMission = new List<string>();

    // [Method]
    public void AddNeed(string key)
    {
        battleMission.Add(key);
    }

    public virtual bool IsComplete(string key)
    {
        return false;
    }
}
