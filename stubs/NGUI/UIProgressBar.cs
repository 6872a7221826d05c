// Stand-in for NGUI's UIProgressBar, UISlider and UIScrollBar: a value from 0 to 1 with onChange, shown as the fill of a filled foreground sprite.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    // The bar whose onChange is being called.
    public static UIProgressBar current;

    [HideInInspector] public UIWidget foregroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            ForceUpdate();
            UIProgressBar before = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = before; }
        }
    }

    // Shows the value on the foreground sprite when it is a filled one.
    public void ForceUpdate()
    {
        UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
        if (sprite != null && sprite.type == UIBasicSprite.Type.Filled) sprite.fillAmount = mValue;
    }
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider { }
