/*
 * Shows a reward box button whose sprite and particle effect follow a three-value state, and
 * reports clicks through a delegate that receives the box's ID. Setting BoxState redraws at once,
 * and ID should be set before any click so the callback gets the right value.
 */
using UnityEngine;

public class RewardBoxModule : UIButtonModule {

	private const string BOX_CLOSED = "Icon_Box_On";
	private const string BOX_REACHED = "Icon_Box_Light";
	private const string BOX_OPENED = "Icon_Box_Off";

	public delegate void RewardBoxClickedDelegate(int rewardID);
	public RewardBoxClickedDelegate onRewardBoxDelegateClicked;

	public enum RewardBoxState {
		Closed,
		Reached,
		Opened
	}

	[SerializeField] protected UISprite m_LightBG;

	public GameObject m_Particle;
	public bool isLast;
	
	private RewardBoxState m_State;
    private int m_id;
    
    /// <summary>
    /// Opened uses the open sprite. Closed and Reached share one sprite, chosen by isLast. The
    /// particle object is shown only in Reached.
    /// </summary>
    void UpdateBoxState() {
		switch (m_State) {
		case RewardBoxState.Opened:
			Btn.normalSprite = BOX_OPENED;
			break;
		case RewardBoxState.Closed:
		case RewardBoxState.Reached:
			Btn.normalSprite = isLast ? BOX_REACHED : BOX_CLOSED;
			break;
		}
		m_Particle.SetActive (m_State == RewardBoxState.Reached);
	}
    
    protected void Awake() {
	}
	
	void Start () {
	
	}
	
	public RewardBoxState BoxState {
		get { return m_State; }
		set { 
			m_State = value;
			UpdateBoxState ();
		}
	}
	
    public void OnBoxClicked() {
		
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		
		if (onRewardBoxDelegateClicked != null) {
			onRewardBoxDelegateClicked(ID);
		}
	}
	
	public int ID {
		get { return m_id; } 
		
		set { 
			m_id = value;
		}
	}
}
