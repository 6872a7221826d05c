// Stand-in for NGUI's UIWidgetContainer, UIButtonColor, UIButton and UIButtonScale: button states with their colors and sprite, and onClick fired by the OnClick message.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    [SerializeField] protected Color mDefaultColor = Color.white;
    [SerializeField] protected bool mDefaultColorSet;
    [SerializeField] protected State mState = State.Normal;

    // The widget's color in the Normal state; taken from the widget when first needed.
    public Color defaultColor
    {
        get { InitColor(); return mDefaultColor; }
        set { mDefaultColorSet = true; mDefaultColor = value; if (mState == State.Normal) Apply(); }
    }

    public State state { get { return mState; } set { SetState(value, false); } }

    public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

    void InitColor()
    {
        if (mDefaultColorSet) return;
        mDefaultColorSet = true;
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) mDefaultColor = w.color;
    }

    public virtual void SetState(State state, bool instant)
    {
        InitColor();
        mState = state;
        Apply();
    }

    // Shows the current state on the object's widget.
    protected virtual void Apply()
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w == null) return;
        w.color = mState == State.Hover ? hover : mState == State.Pressed ? pressed : mState == State.Disabled ? disabledColor : defaultColor;
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}

public class UIButton : UIButtonColor
{
    // The button whose onClick is being called.
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    // Objects that go with the button's pressed look.
    public List<GameObject> onWhenPress = new List<GameObject>();
    [SerializeField] string mNormalSprite = "";
    [SerializeField] bool mEnabled = true;

    // Clickable: the component is enabled and so is its collider (or, with no collider, its own switch).
    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            return c != null ? c.enabled : mEnabled;
        }
        set
        {
            mEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    // The sprite shown in the Normal state; taken from the object's sprite when first needed.
    public string normalSprite
    {
        get { InitSprite(); return mNormalSprite; }
        set
        {
            mNormalSprite = value ?? "";
            if (mState == State.Normal) Apply();
        }
    }

    void InitSprite()
    {
        if (!string.IsNullOrEmpty(mNormalSprite)) return;
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null) mNormalSprite = sprite.spriteName;
    }

    protected override void Apply()
    {
        base.Apply();
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null && mState == State.Normal && !string.IsNullOrEmpty(mNormalSprite)) sprite.spriteName = mNormalSprite;
    }

    void Awake() { InitSprite(); }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

public class UIButtonScale : MonoBehaviour
{
    [HideInInspector] public Transform tweenTarget;
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
    public float duration = 0.2f;
    Vector3 mScale;
    bool mStarted;

    // Scales the target up while pressed, back when released.
    void OnPress(bool isPressed)
    {
        if (!enabled) return;
        Transform t = tweenTarget != null ? tweenTarget : transform;
        if (!mStarted) { mStarted = true; mScale = t.localScale; }
        TweenScale.Begin(t.gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : mScale).method = UITweener.Method.EaseInOut;
    }
}
