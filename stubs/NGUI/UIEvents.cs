// Stand-in for NGUI's UIEventListener and UIEventTrigger: they pass the OnClick and OnPress messages their object gets on to delegates.
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onPress;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

    // The object's listener, added if missing.
    public static UIEventListener Get(GameObject go) { return go.AddMissingComponent<UIEventListener>(); }
}

public class UIEventTrigger : MonoBehaviour
{
    // The trigger whose delegates are being called.
    public static UIEventTrigger current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();

    void OnPress(bool pressed) { Fire(pressed ? onPress : onRelease); }
    void OnClick() { Fire(onClick); }

    void Fire(List<EventDelegate> list)
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = null; }
    }
}
