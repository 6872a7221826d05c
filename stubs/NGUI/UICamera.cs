// Stand-in for NGUI's UICamera: the event camera, the current touch, the hovered and selected objects, and Notify (a message the object need not handle).
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public GameObject current;
    }

    // The UICamera handling the event being delivered.
    public static UICamera current;
    public static MouseOrTouch currentTouch;
    public static GameObject hoveredObject;
    static GameObject mSelected;

    // The event camera's Camera: that of the current UICamera, else of the first active one.
    public static Camera currentCamera
    {
        get
        {
            UICamera cam = current != null ? current : FindObjectOfType<UICamera>();
            return cam != null ? cam.GetComponent<Camera>() : null;
        }
    }

    // Changing the selection tells the old object OnSelect(false) and the new one OnSelect(true).
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            if (old != null) Notify(old, "OnSelect", false);
            if (value != null) Notify(value, "OnSelect", true);
        }
    }

    // A UICamera always has its Camera.
    void Awake() { if (GetComponent<Camera>() == null) gameObject.AddComponent<Camera>(); }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
