/*
 * Draws one quest row. SetupQuestCell stores a QuestData, and UpdateCellData redraws everything
 * from it: description, claim button, redirect button, progress, expiry, reward text and reward
 * icons. A claim marks the quest Collected locally, redraws, then asks ManagerQuest to claim it.
 * Redirect opens the game screen named by the setting's SystemId.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuestElement : MonoBehaviour {

	[SerializeField]
	protected UILabel m_Description;
	[SerializeField]
	protected UILabel m_ExpiryTime;

	[SerializeField]
	protected UILabel m_RewardTitle;
	[SerializeField]
	protected UILabel m_RewardLabel;

	public UIGrid rewardGrid;
	public UILabel activityLabel;


	[SerializeField]
	protected UIButtonModule m_ClaimBtnModule;
	[SerializeField]
	protected UIButtonModule m_ReDirectBtnModule;

	[SerializeField]
	protected UIProgressBar m_ProgressBar;
	[SerializeField]
	protected UILabel m_ProgressLabel;

	public UIDragScrollView dragScrollViewArea;

	[SerializeField]
	protected UISprite m_NewQuestIcon;

	[SerializeField]
	protected UISprite m_ClaimedIcon;

	private bool m_IsNewQuest;

	private bool m_Completed;

	private QuestData m_QuestData;
	private void UpdateCellData(){
		// Pooled cells are reused, so old reward icons are removed before new ones are added.
		rewardGrid.RemoveAllChild ();
		if (m_QuestData != null) {
			m_Description.text = m_QuestData.Description;
			IsComplete = (m_QuestData.Status == QuestData.QuestStatus.Completed);
			// The redirect button shows only for active quests that have a setting whose system is
			// not GameSystem.SYSTEM; this also keeps Redirect from reading a null setting.
			m_ReDirectBtnModule.gameObject.SetActive ((m_QuestData.Status == QuestData.QuestStatus.Active)&& m_QuestData.SettingData != null && !(m_QuestData.SettingData.SystemId == GameSystem.SYSTEM));
			m_ProgressBar.gameObject.SetActive(m_QuestData.Status == QuestData.QuestStatus.Active);
			IsNewQuest = m_QuestData.IsNewQuest;
			// With no setting, the total falls back to 100.
			AdjustProgress (m_QuestData.CurrentCount, (m_QuestData.SettingData != null) ? m_QuestData.SettingData.TotalCount : 100);
			SetExpiryString(m_QuestData.ExpiryTime);
			SetRewardString(m_QuestData.RewardList);

			m_ClaimedIcon.gameObject.SetActive(m_QuestData.Status == QuestData.QuestStatus.Collected);

			activityLabel.gameObject.SetActive(m_QuestData.SettingData != null && m_QuestData.SettingData.Activity > 0);
			// Example: Activity 10 gives "+10". The label is hidden when the activity is 0 or less
			// or when there is no setting.
			activityLabel.text = "+" + ((m_QuestData.SettingData != null) ? m_QuestData.SettingData.Activity : 0);
			for(int i = 0 ; m_QuestData.RewardList != null && i< m_QuestData.RewardList.Count ; i++){
				// Loads and instantiates one prefab per reward, parents it to the grid, and scales
				// it to 0.7.
				RewardIconController rewardObj = ((GameObject)Instantiate (Resources.Load ("Prefabs/Common/RewardIconPrefab"))).GetComponent<RewardIconController> ();
				rewardObj.SetupRewardData (m_QuestData.RewardList [i]);
				rewardObj.transform.parent = rewardGrid.transform;
				rewardObj.transform.localScale = new Vector3(0.7f,0.7f,0.7f);
				rewardObj.name = "RewardIcon_"+i;
			}

			// Dragging through the reward area is enabled only when there are more than three
			// rewards; with 4 rewards it is on.
			dragScrollViewArea.GetComponent<BoxCollider>().enabled = m_QuestData.RewardList != null && m_QuestData.RewardList.Count > 3;

			// Lays out the icons added above.
			rewardGrid.Reposition ();

			//Tutorial: tap claim button
			if (m_QuestData.SettingID == 167 && TutorialManager.CurrentTutorial.CurrentTutorialStep () == TutorialStepID.AchievementReard) {
				PagesManager pg = MainGameController.RunningGame.pageManager;
				pg.TutorialControl.ShowFingerOnTarget(m_ClaimBtnModule.Btn.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
					() => { pg.TutorialControl.Hide(); });
			}
				
		}else{
			// With no data the row is cleared to blank text, zero progress and no badges.
			m_Description.text = string.Empty;
			IsComplete = false;
			IsNewQuest = false;
			AdjustProgress(0,333);
			SetExpiryString(string.Empty);
			SetRewardString(null);

			activityLabel.gameObject.SetActive(false);
			dragScrollViewArea.GetComponent<BoxCollider>().enabled = false;
		}
	}

	void Awake(){

	}

	// Use this for initialization
	void Start () {
		// Localized once, when the cell starts.
		m_RewardTitle.text = Localization.Get ("reward") + ": ";

		m_ClaimBtnModule.LabelString = Localization.Get ("collect") + Localization.Get ("reward");

	}

	public  void AdjustProgress(int current, int total)
	{
		// The 1.0f forces float division; 3 of 5 gives 0.6 and "3/5". A total of 0 throws nothing
		// but gives infinity or NaN.
		m_ProgressBar.value = (1.0f*current)/total;
		m_ProgressLabel.text = current + "/" + total;
	}

	#region Getter/Setter

	public bool IsNewQuest{
		get{
			return m_IsNewQuest;
		}
		set{
			m_IsNewQuest = value;
			// Keeps the "new" badge in step with the flag.
			m_NewQuestIcon.gameObject.SetActive(m_IsNewQuest);
		}
	}

	public bool IsComplete {
		get {
			return m_Completed;
		}
		set {
			m_Completed = value;
			// The claim button is visible exactly while the quest is complete.
			m_ClaimBtnModule.gameObject.SetActive(m_Completed);
		}
	}

	public void SetExpiryString(string timeString){
		const string format = "yyyy-MM-dd HH:mm:ss";
		string timeToDisplay = string.Empty;

		// Null, empty or the all-zero timestamp means no expiry and leaves the label blank. Any
		// other value must match the format exactly, or ParseExact throws.
		if (timeString != null && timeString != string.Empty && timeString != "0000-00-00 00:00:00") {
			DateTime dt = DateTime.SpecifyKind (DateTime.ParseExact (timeString, format, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);
			timeToDisplay = Localization.Get ("remain") + ":" + Utility.TimeLeftStringByDateTime(dt);
		}
		m_ExpiryTime.text = timeToDisplay;
	}

	public void SetRewardString(List<RewardData> rewardList){
		string reward = string.Empty;
		if (rewardList != null) {
			foreach(RewardData item in rewardList){
				// Each name is followed by a space, so two rewards read "A B ".
				reward += (Converter.GetAssetName(item.RewardType, item.AssetId) + " ");
			}
		}
		m_RewardLabel.text = reward;
	}

	public void SetupQuestCell(QuestData qData){
		m_QuestData = qData;
		UpdateCellData ();
	}
	#endregion
	public void OnClaimRewardClick(){
		// Marks the quest collected before the server call so the row at once shows the claimed
		// icon and hides the claim button. m_QuestData must not be null here.
		m_QuestData.Status = QuestData.QuestStatus.Collected;
		UpdateCellData ();
		ManagerQuest.Instance.ClaimQuest (m_QuestData);
	}

	public void Redirect()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		MainSceneController mainSceneCtrl = MainSceneController.Instance;
		// SettingData must not be null; the redirect button is shown only for quests that have
		// one.
		switch (m_QuestData.SettingData.SystemId)
		{
			case GameSystem.BATTLE:
			case GameSystem.Stage:
			case GameSystem.Story:
			MainPageController.instance.OnChapterClicked (null);
				break;
			case GameSystem.GUILD:
			mainSceneCtrl.OnClick_PageGuild (false);
				break;
			case GameSystem.MAIL:
			MainPageController.instance.onMailClick(null);
				break;
			case GameSystem.PvP:
			MainPageController.instance.OnPVPClicked(null);
				break;

			case GameSystem.Friend:
			mainSceneCtrl.OnClick_PageFriend();
				break;
			case GameSystem.SignInReward:
			MainPageController.instance.onDailySigninClicked();
				break;
			case GameSystem.Summon:
			mainSceneCtrl.OnClick_PageSummon();
				break;

			case GameSystem.Mail:
			MainPageController.instance.onMailClick(null);
				break;
			case GameSystem.Pet:
			mainSceneCtrl.pageTeam.GetComponent<CharacterMenuControllerPage>().OnClick_Summon();
				break;
		case GameSystem.God:
			mainSceneCtrl.pageTeam.GetComponent<CharacterMenuControllerPage>().OnClick_God();
			break;
		case GameSystem.Coop:
			MainPageController.instance.coopBattleClicked (null);
			break;
		case GameSystem.VIP:
			mainSceneCtrl.OnClick_PageShop ();
			break;
		case GameSystem.ClockTower:

			// The clock tower page opens only when the system is not listed in dict_blockSysGuide
			// and a MainSceneController exists; the panel is instantiated and pushed as a new nav
			// layer.
			if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower)) {
				
				if(MainSceneController.Instance)
				{
					Transform containerTransform = MainSceneController.Instance._controllerContainer.transform;
					GA.View("ClockTower_View");
					GameObject clockTower = (GameObject)Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/ClockTowerPagePanel"));
					ClockTowerChapter clockTowerPage = clockTower.GetComponent<ClockTowerChapter>();
					MainGameController.RunningGame.pageManager.PushNewNavPageLayer(clockTowerPage, containerTransform, true);
				}


			}
			break;
		case GameSystem.Explore:
			MainPageController.instance.onMaterialStageClicked(null);
			break;
        // Systems not listed here do nothing after the click sound.
        default:
            break;
		}
	}
}
