/*
 * ShowGuideText builds a single dialog under "UI Root" on its first call: a panel sorted at 10500,
 * a box collider to catch taps, and a label. Later calls reuse it, reactivating it, replacing its
 * text and handler, and moving it to y +300, −300 or 0. A tap uses the handler once; with no
 * handler, the tap hides the dialog. IsShowing and DismissGuideText act on that one shared
 * instance.
 */
using System;
using UnityEngine;

// The tutorial's speech bubble: one guide text at a time over the UI; a tap on it calls the handler given with the text.
public class GuideDialog : MonoBehaviour
{
    // Guide texts by key, read from the localization.
    public class Texts
    {
        public string this[string key] { get { return Localization.Get(key); } }
    }

    public static readonly Texts GuideTexts = new Texts();
    /// <summary>
    /// GuideTexts_v2 is the same object as GuideTexts, so both read the same localization.
    /// </summary>
    public static readonly Texts GuideTexts_v2 = GuideTexts;

    private static GuideDialog _current;
    private UILabel _label;
    private Action _onClosed;

    public static bool IsShowing
    {
        // The instance is kept after dismissal, so an inactive object is the hidden state.
        get { return _current != null && _current.gameObject.activeSelf; }
    }

    public static void ShowGuideText(string text, GuideDialogPosition guideTextPosition = GuideDialogPosition.Bottom, Action didFinishedCloseHandler = null)
    {
        if (_current == null)
        {
            GameObject go = NGUITools.AddChild(GameObject.Find("UI Root"));
            go.name = "GuideDialog";
            go.AddComponent<UIPanel>().sortingOrder = 10500;
            go.AddComponent<BoxCollider>();
            _current = go.AddComponent<GuideDialog>();
            _current._label = NGUITools.AddWidget<UILabel>(go);
        }
        _current.gameObject.SetActive(true);
        _current._label.text = text;
        // A new text replaces any pending handler, which then never runs.
        _current._onClosed = didFinishedCloseHandler;
        float y = guideTextPosition == GuideDialogPosition.Top ? 300f : guideTextPosition == GuideDialogPosition.Bottom ? -300f : 0f;
        _current.transform.localPosition = new Vector3(0f, y, 0f);
    }

    public static void DismissGuideText()
    {
        if (_current != null) _current.gameObject.SetActive(false);
    }

    private void OnClick()
    {
        Action handler = _onClosed;
        // The handler is cleared before it is called, so a handler that shows another text keeps
        // that text's own handler. A handler must hide the dialog itself.
        _onClosed = null;
        if (handler != null) handler();
        else DismissGuideText();
    }
}
