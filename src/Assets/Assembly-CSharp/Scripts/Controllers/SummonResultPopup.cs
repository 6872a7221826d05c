/*
 * Shows the rewards from a summon response in a popup. Several rewards become a grid of reward
 * icons in a taller layout, while one reward fills a single result icon and, for a pet or god pet,
 * plays a level-up animation with a sound. If the popup is not active when it is set up, that
 * animation is deferred to OnEnable through _playAni.
 */
using UnityEngine;
using GameEngine_Pet;

public class SummonResultPopup : PopupPageContainer{

	[SerializeField] SummonResultIcon m_ResultIcon;
	[SerializeField] GameObject m_RewardIconPref;
	[SerializeField] UIGrid m_Grid;
	[SerializeField] GameObject m_BtnBar;
	[SerializeField] GameObject m_TopBar;
	[SerializeField] UILabel m_LabConfirm;
	//Result Scene
	[SerializeField] GameObject _summonResultPrefab;

	public delegate void OnPageCloseDelegate();
	public OnPageCloseDelegate OnPageClose;

	private const float NORMAL_SIZE_BTM_POSITION = -165f;
	private const float NORMAL_SIZE_TOP_POSITION = 206f;
	private const float LARGE_SIZE_BTM_POSITION = -300f;
	private const float LARGE_SIZE_TOP_POSITION = 340f;

	bool _playAni;

	private void playAnimation(){
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);	
		StartCoroutine(AnimationManager.PlayLevelUpAnimation(m_ResultIcon.transform, 0.6f, Vector3.zero, 2000)); 
	}
	protected void Start () {
		base.Start();
	}

	/// <summary>
	/// The tutorial check and OnPageClose run after the base close.
	/// </summary>
	public override void OnClose()
	{
		base.OnClose();
		if( TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.TeamEdit)
		{
			MainSceneController.CheckTutorialFingerBottomBar();
		}
		if(OnPageClose != null)
		{
			OnPageClose();
		}
	}

	/// <summary>
	/// Plays the deferred animation once and clears the flag, so re-enabling does not replay it.
	/// </summary>
	protected void OnEnable()
	{
		if (_playAni) {
			_playAni = false;
			playAnimation();
		}
	}

	/// <summary>
	/// Does nothing if node or its rewards entry is null. An empty Title falls back to the
	/// localized single-draw title, and Title is ignored when there is more than one reward.
	/// </summary>
	public void SetupSummonResult(SimpleJSON.JSONNode node, string Title = ""){
		m_LabConfirm.text = Localization.Get("confirm");

		if (node != null && node["rewards"] != null) {
			SimpleJSON.JSONArray results = node["rewards"].AsArray;
			if (results.Count > 1) {
				TitleLabel.text = Localization.Get ("multiDraw");
				m_BtnBar.transform.localPosition = new Vector3(0, LARGE_SIZE_BTM_POSITION);
				m_TopBar.transform.localPosition = new Vector3(0, LARGE_SIZE_TOP_POSITION);
				m_ResultIcon.gameObject.SetActive(false);
				foreach(SimpleJSON.JSONNode reward in results){
					GameObject go = (GameObject)Instantiate(m_RewardIconPref);
					RewardIconController icon = (go.GetComponent<RewardIconController>());
					icon.SetupRewardData(new RewardData(reward));
					// Each icon is parented to the grid and rescaled to one before Reposition lays
					// them out.
					go.transform.parent = m_Grid.transform;
					go.transform.localScale = Vector3.one;
				}
				m_Grid.Reposition();
			}else{
				TitleLabel.text = Title == string.Empty ? Localization.Get ("singleDraw") : Title;
				m_BtnBar.transform.localPosition = new Vector3(0, NORMAL_SIZE_BTM_POSITION);
				m_TopBar.transform.localPosition = new Vector3(0, NORMAL_SIZE_TOP_POSITION);
				m_ResultIcon.gameObject.SetActive(true);
				RewardData rewardData = new RewardData(results[0]);
				m_ResultIcon.SetResultData(rewardData);
				if(rewardData.RewardType == RewardType.Pet || rewardData.RewardType == RewardType.GodPet){
					if (isActiveAndEnabled) {
						playAnimation();
					}else {
						_playAni = true;
					}
				}
			}
		}
	}

	private void PlayEffect()
	{

	}
}
