// For the host (no NGUI counterpart): the player's tap and typing on an object, and the screen as text lines.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class NGUIScreen
{
    // A tap on the object as UICamera delivers it: OnPress(true), OnPress(false), OnClick. False (and nothing sent) when the
    // object is inactive, its collider is off or its UIButton is not enabled.
    public static bool Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return false;
        Collider collider = go.GetComponent<Collider>();
        if (collider != null && !collider.enabled) return false;

        UICamera.current = Object.FindObjectOfType<UICamera>();
        UICamera.currentTouch = new UICamera.MouseOrTouch { current = go };
        UICamera.hoveredObject = go;
        try
        {
            UICamera.Notify(go, "OnPress", true);
            UICamera.selectedObject = go;
            UICamera.Notify(go, "OnPress", false);
            UICamera.Notify(go, "OnClick", null);
        }
        finally
        {
            UICamera.currentTouch = null;
            UICamera.current = null;
        }
        return true;
    }

    // A finger held on the object (where the UI camera shows it), or lifted when go is null.
    public static void Hold(GameObject go)
    {
        Input.Held = go != null;
        if (go != null) Input.mousePosition = UICamera.currentCamera.WorldToScreenPoint(go.transform.position);
    }

    // Typing into the object's UIInput: it is selected, takes the text, and submits it; a UISlider is set to the number. False when there is neither.
    public static bool Type(GameObject go, string text)
    {
        UIInput input = go != null && go.activeInHierarchy ? go.GetComponent<UIInput>() : null;
        UISlider slider = go != null && go.activeInHierarchy ? go.GetComponent<UISlider>() : null;
        if (input == null && slider != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) { slider.value = v; return true; }
        if (input == null) return false;
        input.isSelected = true;
        input.value = text;
        input.Submit();
        return true;
    }

    // One line per shown widget, in hierarchy order: "<path from the root>: <label text | sprite name | texture name | input value | slider value>", and each playing sound.
    // Widgets that are disabled, on inactive objects, fully transparent (their own alpha times that of the rects above) or show nothing are left out.
    public static string Describe()
    {
        List<string> lines = new List<string>();
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                string shown = Shown(mb);
                if (!string.IsNullOrEmpty(shown)) lines.Add(Path(go.transform) + ": " + shown.Replace("\r\n", "\\n").Replace("\n", "\\n"));
            }
            foreach (AudioSource a in go.GetComponents<AudioSource>())
                if (a.isActiveAndEnabled && a.isPlaying && a.clip != null)
                    lines.Add(Path(go.transform) + ": sound " + System.IO.Path.GetFileName(a.clip.name) + " at " + a.volume.ToString("0.##", CultureInfo.InvariantCulture));
        }
        return string.Join("\n", lines);
    }

    static string Shown(MonoBehaviour mb)
    {
        if (mb is UIInput input) return input.enabled ? input.value : null;
        if (mb is UISlider slider && !(mb is UIScrollBar)) return slider.enabled ? "slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture) : null;
        if (mb is SkeletonAnimation spine) return spine.enabled && spine.AnimationName != null ? "spine " + spine.AnimationName : null;
        if (!(mb is UIWidget w) || !w.enabled || w.finalAlpha <= 0.001f) return null;
        if (w is UILabel label) return label.text;
        if (w is UISprite sprite) return sprite.spriteName;
        if (w is UITexture texture) return texture.mainTexture == null ? "" : texture.mainTexture.name != "" ? texture.mainTexture.name : "image " + texture.mainTexture.width + "x" + texture.mainTexture.height;
        if (w is UI2DSprite sprite2D) return sprite2D.sprite2D != null ? sprite2D.sprite2D.name : "";
        return null;
    }

    static string Path(Transform t)
    {
        StringBuilder path = new StringBuilder(t.name);
        for (Transform p = t.parent; p != null; p = p.parent) path.Insert(0, p.name + "/");
        return path.ToString();
    }
}
