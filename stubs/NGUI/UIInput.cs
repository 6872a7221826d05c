// Stand-in for NGUI's UIInput: a text field whose value shows on its label, with onChange, onSubmit and selection through UICamera.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, Password }
    public enum KeyboardType { Default }

    // The input whose onChange or onSubmit is being called; the selected input.
    public static UIInput current;
    public static UIInput selection;

    // The label showing the value; the first one under the object when not given.
    [HideInInspector] public UILabel label;
    public InputType inputType = InputType.Standard;
    public KeyboardType keyboardType = KeyboardType.Default;
    // The longest value kept; 0 for no limit.
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected string mValue = "";
    [System.NonSerialized] string mDefaultText;

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            Init();
            if (mValue == v) return;
            mValue = v;
            UpdateLabel();
            Fire(onChange);
        }
    }

    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (selection == this) UICamera.selectedObject = null;
        }
    }

    // The label shows the value (stars for a password), or the default text while the value is empty.
    public void UpdateLabel()
    {
        Init();
        if (label == null) return;
        if (string.IsNullOrEmpty(mValue)) label.text = mDefaultText;
        else label.text = inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
    }

    public void Submit() { Fire(onSubmit); }

    void Init()
    {
        if (mDefaultText != null) return;
        if (label == null) label = GetComponentInChildren<UILabel>(true);
        mDefaultText = label != null && string.IsNullOrEmpty(mValue) ? label.text : "";
    }

    void Fire(List<EventDelegate> list)
    {
        UIInput before = current;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = before; }
    }

    void Awake() { Init(); }

    void OnSelect(bool isSelected)
    {
        if (isSelected) selection = this;
        else if (selection == this) selection = null;
    }
}
