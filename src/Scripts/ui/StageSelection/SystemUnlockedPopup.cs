using System;
using System.Collections;
using UnityEngine;

// Tells the player that a game system has just been unlocked; the coroutine ends, and calls onClosed, once the popup is tapped.
public class SystemUnlockedPopup : MonoBehaviour
{
    private bool _closed;

    /// <summary>
    /// Run this with StartCoroutine: it yields one frame at a time until the popup is tapped.
    /// </summary>
    public static IEnumerator ShowUnlockPopup(GameSystem system, Action onClosed = null)
    {
        GameObject go = NGUITools.AddChild(GameObject.Find("UI Root"));
        go.name = "SystemUnlockedPopup";
        go.AddComponent<UIPanel>().sortingOrder = 10400;
        // The full-screen collider is what lets a tap anywhere reach OnClick.
        go.AddComponent<BoxCollider>().size = new Vector3(4096f, 4096f, 0f);
        SystemUnlockedPopup popup = go.AddComponent<SystemUnlockedPopup>();
        NGUITools.AddWidget<UILabel>(go).text = Localization.Get("systemUnlocked") + " " + Localization.Get(system.ToString());
        while (!popup._closed) yield return null;
        // The popup is destroyed before onClosed runs.
        Destroy(go);
        if (onClosed != null) onClosed();
    }

    private void OnClick()
    {
        _closed = true;
    }
}
