/*
 * Displays one potential skill slot. When unlocked it shows name, icon, scrollable description and
 * two replace buttons; when locked it shows a lock sprite and an unlock label instead. importSkill
 * fills the slot and unlocks it, and IsLock switches between the two sets of widgets. On Start the
 * player's stone count is checked once. A cost the player cannot afford is printed in red and its
 * button disabled. btnClicked turns a tap on either replace button into a mode and passes it to
 * the sccinctSkillClicked handler, which PetPotentialPopup assigns.
 */
using UnityEngine;

public class PetPotentialSkillContainer : MonoBehaviour {

	#region nested delegate

	public delegate void SuccinctSkillClickedDelegate(PetPotentialSkillContainer sender, PetPotentialPopup.ReplayerSkillMode mode);

	#endregion

	#region inspector variables

	/// <summary>
	/// A single handler; with none assigned, taps are ignored.
	/// </summary>
	public SuccinctSkillClickedDelegate sccinctSkillClicked;
	
	[SerializeField] protected UILabel lb_skillName;
	[SerializeField] protected UILabel lb_skillDescription;

	[SerializeField] protected UILabel lb_unlockSkill;

	[SerializeField] protected UILabel lb_replaceValue;
	[SerializeField] protected UILabel lb_replaceWhole;

	[SerializeField] protected UIScrollView dec_scrollView;
	
	[SerializeField] protected UISprite skillLock;
	
	[SerializeField] protected UISprite btn_replaceValue;
	[SerializeField] protected UISprite btn_replaceWhole;
	
	[SerializeField] protected UI2DSprite skillIcon;

	/// <summary>
	/// Public because PetPotentialPopup passes its spriteName to the confirmation popup.
	/// </summary>
	public UISprite skillTypeSprite;
	
	#endregion


	#region class scope variables
	protected GameEngine_Pet.Skill.SkillInfo_v2 skillInfo;

	#endregion



	#region properties

	//上鎖時要藏起來
	private bool isLock;

	public GameEngine_Pet.Skill.SkillInfo_v2 MySkillInfo {
		get {
			return skillInfo;
		}
	}
	#endregion
	/// <summary>
	/// Stone affordability is checked only here, so later changes to the stone count do not update
	/// the labels or buttons.
	/// </summary>
	private void Start() {
		//檢查簡潔石是否足夠
		checkSuccinctStone();
		
	}

	private void Update() {


	}
	

	/*--Methods---------------------------*/
	protected void checkSuccinctStone() {

		// 16 stones for a value-only replace. When short, the label uses NGUI colour markup to
		// show red and the button is disabled.
		if (MainGameController.RunningGame.playerInfo.SuccinctStoneAmount >= 16) {

			if (lb_replaceValue != null) {

				lb_replaceValue.text = "16";
			}
		} else {

			if (lb_replaceValue != null) {
				lb_replaceValue.text = "[FF0000FF]16[-]";
			}
				
			if (btn_replaceValue != null) {
				btn_replaceValue.GetComponent<UIButton>().isEnabled = false;
			}
		}

		// Same check for the 8-stone whole-skill replace.
		if (MainGameController.RunningGame.playerInfo.SuccinctStoneAmount >= 8) {

			if (lb_replaceWhole != null) {

				lb_replaceWhole.text = "8";
			}
		} else {
			if (lb_replaceWhole != null) {
				lb_replaceWhole.text = "[FF0000FF]8[-]";
			}

			if (btn_replaceWhole != null) {
				btn_replaceWhole.GetComponent<UIButton>().isEnabled = false;
			}
		}
	}
	
	/// <summary>
	/// Taps from any other sprite are ignored. The whole-skill button maps to WholeSkill and the
	/// value button to ValueOnly.
	/// </summary>
	public void btnClicked(UISprite sender) {

		if( sccinctSkillClicked != null ) {
			if( sender == btn_replaceWhole || sender == btn_replaceValue ) {
				sccinctSkillClicked(this, sender == btn_replaceWhole ? PetPotentialPopup.ReplayerSkillMode.WholeSkill : PetPotentialPopup.ReplayerSkillMode.ValueOnly );
			}
		}
	}

	
	/// <summary>
	/// A null skill changes nothing, not even the lock state. The same SkillID only unlocks the
	/// slot and keeps the current icon and text.
	/// </summary>
	public void importSkill(GameEngine_Pet.Skill.SkillInfo_v2 skillInfo) {

		if (skillInfo != null) {
			IsLock = false;
            if(this.skillInfo == null || this.skillInfo.SkillID != skillInfo.SkillID) {
				 this.skillInfo = skillInfo;
                // A new sprite is created on each import, so the previous one is destroyed first
                // to keep them from piling up.
                if(skillIcon.sprite2D != null) {
                    GameObject.DestroyObject(skillIcon.sprite2D);
                }
                Sprite skillIconSprite = AssetsManager.CreateSkillIconSpriteWithIconId( skillInfo.IconId );
                skillIcon.sprite2D = skillIconSprite;
                lb_skillName.text = skillInfo.Name;                                                   //標題
                lb_skillDescription.text = skillInfo.Description;
                // The description view scrolls back to its start, and dragging is disabled when
                // the text fits.
                dec_scrollView.ResetPosition();
                dec_scrollView.disableDragIfFits = true;
            }
		}
	}
	
	/// <summary>
	/// true shows only the lock sprite and the unlock label. false shows the icon, name,
	/// description and any replace buttons that exist.
	/// </summary>
	public bool IsLock {
		get {
			return isLock;
		}
		set {
			isLock = value;

            skillIcon.gameObject.SetActive(!value);
            lb_skillDescription.gameObject.SetActive(!value);
            if(btn_replaceValue != null) {
                btn_replaceValue.gameObject.SetActive(!value);
            }
            if(btn_replaceWhole != null) {
                btn_replaceWhole.gameObject.SetActive(!value);
            }
            lb_skillName.gameObject.SetActive(!value);                                            //顯示尚未解鎖



            lb_unlockSkill.gameObject.SetActive(value);
            skillLock.gameObject.SetActive(value);                                              //技能圖顯示為尚未解鎖
		}
	}

	
}
