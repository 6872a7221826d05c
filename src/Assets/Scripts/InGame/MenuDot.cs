/*
 * Tracks one indicator dot's index and on/off state; setting the state shows or hides the
 * highlight sprite and swaps the button's normal sprite to match. The setter needs a UIButton on
 * the same object.
 */
using UnityEngine;

public class MenuDot : MonoBehaviour {

	private const string DOT_OFF = "Dot_Off";
    private const string DOT_ON = "Dot_On";
	[SerializeField]
	protected UISprite m_BtnOn;

	private int m_Index;
    public int DotIndex
	{
		get { return m_Index; }
		set { m_Index = value; }
	}

	private bool m_State;
	public bool BtnState
	{
		get { return m_State; }
		set {
			m_State = value;
            m_BtnOn.gameObject.SetActive(m_State);
            this.GetComponent<UIButton>().normalSprite = m_State ? DOT_ON : DOT_OFF;
		}
	}

    public void OnMenuDotClicked()
    {
        Debug.Log(m_Index);
    }
}
