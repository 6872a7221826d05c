/*
 * Shows quests in three tabs, one per QuestSetting.QuestType. Start builds two cell pools and the
 * tab titles, adds one empty cache slot per type, hooks ManagerQuest callbacks, then opens tab 0.
 * A tab click restarts the title animation and calls SetupQuestData, which feeds the matching
 * scroll module a sorted list from getQuestData's per-type cache. A claim callback waits a second,
 * re-sorts and refreshes the badges, and drives the achievement-reward tutorial step. The cache
 * slots must exist before getQuestData runs, so nothing may select a tab before Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class MissionMainPage : PageControllerBase {

	public delegate void OnQuestDataUpdateDelegate();
	public OnQuestDataUpdateDelegate OnQuestDataUpdate;

	/// <summary>
	/// Assigned in Start; if several pages start, the last one wins.
	/// </summary>
	public static MissionMainPage instance;

   public ImageFromFile bgLoader;

   [SerializeField]
	protected TabBar m_TabBar;
	[SerializeField]
	protected List<UISprite> m_NotificationSigns;

	/// <summary>
	/// Starts as QuestType.MAX, which matches no tab, so the first OnTabClicked(0) is not dropped
	/// by its equality check.
	/// </summary>
	private QuestSetting.QuestType _currentTabIdx;
	private List<string> _tabTitleList;
	private UIScrollModule _scrollModule;

	public GameObject scrollArea;


	public UIScrollModule dailyScrollModule;
	public DailyActivityProgress dailyActivityProgress;

	private Coroutine coChangeTitle = null;

	#region NAV_2_0

	public override void pageSignature()
	{
		signature = PageSignature.MissionMainPage;
	}

	#endregion


	/// <summary>
	/// Sort by Completed -> Active -> Collected, then by group.
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <returns></returns>
	private int SortQuestData(object a, object b) {
		QuestData qa = (QuestData)a;
		QuestData qb = (QuestData)b;

		// Example: qa Active and qb Collected hits the second clause here and returns -1. qa
		// Completed in group 5 and qb Completed in group 2 passes both status tests, then 5 > 2
		// returns 1.
		if((qa.Status == QuestData.QuestStatus.Completed && qb.Status != QuestData.QuestStatus.Completed) ||
		   (qb.Status == QuestData.QuestStatus.Collected && qa.Status != QuestData.QuestStatus.Collected))
		{
			return -1;
		}
		else if((qa.Status == QuestData.QuestStatus.Collected && qb.Status != QuestData.QuestStatus.Collected) ||
		   (qb.Status == QuestData.QuestStatus.Completed && qa.Status != QuestData.QuestStatus.Completed)){
			return 1;

		}
		else if(qa.GroupID < qb.GroupID)
		{
			return -1;
		}
		else if(qa.GroupID > qb.GroupID)
		{
			return 1;
		}
		else if(qb.GroupID < qa.GroupID){
			return 1;

		}
		else if(qb.GroupID > qa.GroupID)
		{
			return -1;
		}
		return 0;


	}

	/// <summary>
	/// The cell callback given to both pools; every data item must be a QuestData or the cast
	/// throws.
	/// </summary>
	private void UpdateQuestCellFunction(GameObject go , object data){
		QuestElement element = go.GetComponent<QuestElement>();
		element.SetupQuestCell((QuestData)data);
	}

	private void SetupQuestData(QuestSetting.QuestType questType){

		// Daily quests use their own dailyScrollModule, while Event and Achievement share
		// _scrollModule; the unused view is hidden.
		if(questType == QuestSetting.QuestType.Daily)
		{
			dailyScrollModule.SetDataList(getQuestData(questType));
			_scrollModule._scrollView.gameObject.SetActive(false);
			scrollArea.SetActive(false);
			dailyScrollModule.transform.parent.gameObject.SetActive(true);
		}else{
			_scrollModule.SetDataList(getQuestData(questType));
			dailyScrollModule.transform.parent.gameObject.SetActive(false);
			_scrollModule._scrollView.gameObject.SetActive(true);
			scrollArea.SetActive(true);
		}

		// The reward boxes are refreshed on every setup, whichever tab is shown.
		dailyActivityProgress.SetRewardBoxData();

		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.AchievementReard &&
			_currentTabIdx == QuestSetting.QuestType.Achievement)
		{
		
		}
	}

	/// <summary>
	/// Starts empty with only capacity 3; Start adds one null slot per quest type, and indexing
	/// before that throws.
	/// </summary>
	private List<List<object>> m_QuestDataList = new List<List<object>>(3);
	//Init quest data, should be called everytime the quest type changed.
	private List<object> getQuestData(QuestSetting.QuestType questType){
		// A null slot means the type has not been loaded. It is fetched once from ManagerQuest,
		// and later calls only re-sort the cached entries, whose statuses may have changed in
		// place.
		if(m_QuestDataList[(int)questType] == null)
		{
			List<QuestData> questList = ManagerQuest.Instance.GetQuestData(questType);
			m_QuestDataList [(int)questType] = new List<object>();
			// A null list from the manager caches an empty list, which is then never refetched.
			if(questList != null)
			{
				foreach(QuestData emp in questList){
					m_QuestDataList[(int)questType].Add(emp);
				}
			}
		}
		//Sort the list everytime data got modified.
		m_QuestDataList [(int)questType].Sort(SortQuestData);
		return m_QuestDataList[(int)questType];
	}

	private IEnumerator onClaimRewardRefresh(int addPoint){

		// Refreshes one second after the claim, then re-sorts so the claimed quest moves toward
		// the end.
		yield return new WaitForSeconds(1.0f);
		SetupQuestData (_currentTabIdx);
		UpdateAllNotificationSign();
		// During the achievement-reward tutorial step, this marks the step done on the server,
		// shows the guide text, then points the forced finger at the nav back button.
		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.AchievementReard){
			Utility.showLoadingIndicator(false, 0.5f);
			TutorialManager.CurrentTutorial.SetTutorialStep( TutorialStepID.AchievementReard, true.ToString(), delegate(bool success) {
				Utility.hideHalfLoadingIndicator();
				GuideDialog.ShowGuideText( GuideDialog.GuideTexts_v2["6.01.1"], GuideDialogPosition.Bottom, delegate() {
					GuideDialog.DismissGuideText();
					PagesManager pg = MainGameController.RunningGame.pageManager;
					pg.TutorialControl.ShowFingerOnTarget(NavBar.shardedNavBar.navBackButton.widget, TutorialManager.TutorialMode.Forcibly,
						() => { pg.TutorialControl.Hide(); });
				});
			});
		}

			
	}

	#region PAGE_2_0

	// Use this for initialization
	public override void Start () {
		base.Start();
		MissionMainPage.instance = this;
		_currentTabIdx = QuestSetting.QuestType.MAX;
		_scrollModule = this.GetComponent<UIScrollModule>();
		StartCoroutine(_scrollModule.initPool(5, UpdateQuestCellFunction, 1, 2));
		StartCoroutine(dailyScrollModule.initPool(5, UpdateQuestCellFunction, 1 , 2));
		// The titles are read by tab index, so their order must match QuestType: Daily, Event,
		// Achievement.
		_tabTitleList = new List<string>();
		_tabTitleList.Add(Localization.Get("daily") + Localization.Get("quest"));
		_tabTitleList.Add(Localization.Get("timeLimit") + Localization.Get("quest"));
		_tabTitleList.Add(Localization.Get("achievement"));
		// One pass per quest type: set the tab title, hide its badge, and add the empty cache slot
		// that getQuestData relies on.
		for(int i = 0 ; i < (int)QuestSetting.QuestType.MAX ; i++){
			m_TabBar.TabBtns[i].TitleLabel.text = _tabTitleList[i];
			UpdateNotificationSign(i, false);
			m_QuestDataList.Add(null);
		}

		// These are plain assignments, so they replace any handler set earlier on the shared
		// ManagerQuest instance.
		m_TabBar.OnTabBarSelected = OnTabClicked;
		ManagerQuest.Instance.OnClaimRewardSuccss = OnClaimRewardCallback;
		ManagerQuest.Instance.UpdateActivity = dailyActivityProgress.SetRewardBoxData;

		// This must come after the loop above, because it reaches getQuestData through
		// SetupQuestData.
		OnTabClicked(0);
		dailyActivityProgress.SetRewardBoxData();
		UpdateAllNotificationSign();
	}

	public override IEnumerator willAppear()
	{
      // The background texture is loaded before each appearance and released in didDisappear.
      bgLoader.LoadTex();
      return base.willAppear();
   }

	public override void didAppear()
	{
		base.didAppear();
      dailyActivityProgress.DidAppear();
      tutorialCheck();
	}

	public override void didDisappear()
	{
		base.didDisappear();
      bgLoader.Unload();
   }

	/// <summary>
	/// If the tutorial is on the achievement-reward step and another tab is open, it forces a tap
	/// on the Achievement tab.
	/// </summary>
	private void tutorialCheck(){
		if(TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.AchievementReard &&
			_currentTabIdx != QuestSetting.QuestType.Achievement)
		{
			PagesManager pg = MainGameController.RunningGame.pageManager;
			pg.TutorialControl.ShowFingerOnTarget(m_TabBar.TabBtns[(int)QuestSetting.QuestType.Achievement].Button.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
				() => { pg.TutorialControl.Hide(); });
		}
	}
	#endregion

	#region UI_EVENT

	public void UpdateNotificationSign(int index, bool hasNew)
	{
		// An index beyond the configured signs is ignored.
		if(m_NotificationSigns.Count > index)
		{
			m_NotificationSigns[index].gameObject.SetActive(hasNew);
		}
	}

	public void UpdateAllNotificationSign()
	{
		for(int i = 0 ; i < (int)QuestSetting.QuestType.MAX ; ++i)
		{
			UpdateNotificationSign(i, ManagerQuest.Instance.HasTypeNotification((QuestSetting.QuestType)i));
		}
	}

	public void OnTabClicked(int tabIdx)
	{
		// Tapping the tab that is already open does nothing.
		if((int)_currentTabIdx == tabIdx)
		{
			return;
		}

		_currentTabIdx = (QuestSetting.QuestType)tabIdx;

		// Change title
		if (coChangeTitle != null)
			StopCoroutine (coChangeTitle);

		coChangeTitle = StartCoroutine (ChangeTitle (_tabTitleList [tabIdx]));

		SetupQuestData(_currentTabIdx);

		GA.MissionTabView(_currentTabIdx);
	}

	public IEnumerator ChangeTitle(string title) {
		NavTitleBar titlebar = NavBar.shardedNavBar.navTitleBar;

		yield return StartCoroutine (titlebar.MoveOut ());

		// Also stores the text in this.title so TitleBarBeforeIn can restore it later.
		titlebar.title.text = this.title = title;

		yield return StartCoroutine (titlebar.MoveIn ());
	}

	public override void TitleBarBeforeIn() {
		base.TitleBarBeforeIn ();
		NavTitleBar titlebar = NavBar.shardedNavBar.navTitleBar;
		titlebar.title.text = this.title;
	}

	public void OnClaimRewardCallback(int addPoint){

		StartCoroutine (onClaimRewardRefresh (addPoint));
	}

	void OnDestory(){
		ManagerQuest.Instance.UpdateActivity = null;
	}
	#endregion

}
