/*
 * Exposes the button and reads or writes its label text straight through m_Label.
 */
using UnityEngine;

// A button with its label.
public class UIButtonModule : MonoBehaviour
{
    public UIButton Btn;
    [SerializeField]
    protected UILabel m_Label;

    public string LabelString
    {
        get { return m_Label.text; }
        set { m_Label.text = value; }
    }
}
