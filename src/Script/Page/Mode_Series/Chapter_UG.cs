/*
 * Runs the tutorial chapter map, driven by how many tutorial battles the guide manager counts as
 * finished. On Start, a count of zero launches the first battle at once; otherwise the map marks
 * stage icons as cleared, current or locked and then fetches and shows a story for that count.
 * Picking an icon sets the battle label, prepares and starts the battle, and runs a delayed
 * coroutine that fades in the black mask, fades the label and switches to the tutorial battle
 * scene. SkipTitle shortens that wait through the shared _coroutine and _isChangingScene fields.
 */
using SimpleJSON;
using System.Collections;
using UnityEngine;


public class ChapterMap_UserGuide : ChapterMap
{
	[SerializeField]
	private UILabel _battleNameLabel;
	[SerializeField]
	private GameObject _firstBattlePoint;
	[SerializeField]
	private GameObject _blockMaskObj;
	[SerializeField]
	private UISprite _blackSprite;

	/// <summary>
	/// Holds the pending enterBattleAfterDelay run that a selection starts. SkipTitle acts only
	/// while it is set, and it is cleared once the delay ends.
	/// </summary>
	IEnumerator _coroutine;
	/// <summary>
	/// Set once the scene switch is committed, so later SkipTitle calls do nothing.
	/// </summary>
	bool _isChangingScene = false;

	public override void pageSignature()
	{
		signature = PageSignature.ChapterMap;
	}

	public void Awake()
	{
		base.Awake();

		// The black mask must outlive the scene change; RemoveBlackTutorialMask later finds and
		// destroys it by the name "BlackMask".
		DontDestroyOnLoad(blackMask.gameObject);
		
		this.isRootPage = true;
		this.startupUIMode = NavBar.NavBarMode._6FullScreen;
		this.ChapterId = "900";
		
		// Inactive icons are included. Their order in the list is what updateMapContent compares
		// with the finished count.
		_stageIcons.AddRange(this._stageSelectionPanel.GetComponentsInChildren<StageSelectionIcon>(true));

		SoundManger.PlayBackgroundMusic("bgm_guidefight.mp3");
	}

	public void Start()
	{
		SceneLoading.Close();

		// First battle start point taped
		if (UserGuideManager.CurrentGuideManager.FinishedBattleCount == 0)
		{
			// Goes straight to the battle, skipping base.Start and the map setup.
			OnStageIconSelected(this._firstBattlePoint);
		}
		else
		{
			base.Start();
			this.updateMapContent(null);
		}
	}

	void OnDestroy()
	{
	}
	
	public void updateMapContent(JSONNode dataNode)
	{
		int finished = UserGuideManager.CurrentGuideManager.FinishedBattleCount;
		
		// Seeker change region
		int i = 0;
		foreach (StageSelectionIcon icon in this._stageIcons)
		{
			icon.gameObject.SetActive(true);
			// Example: with 2 battles finished, icons 0 and 1 are cleared, icon 2 is current and
			// the rest are locked.
			if (i < finished)
			{
				icon.Status = StageSelectionStatus.StatusCleared;
			}
			else if (i == finished)
			{
				icon.Status = StageSelectionStatus.StatusCurrent;
				// The leader cursor and tap finger are attached only once per icon, so repeated
				// calls don't stack them.
				if (icon._currentStageCursorObj == null)
				{
					GameObject go = this.InsTeamLeader();
					Utility.ResetRenderOrder(go, 1, true);
					go.transform.parent = icon.gameObject.transform;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = new Vector2(0f, 40f);
					icon._currentStageCursorObj = go;

					this._tapFinger.SetActive(true);
					this._tapFinger.transform.parent = icon.gameObject.transform;
					this._tapFinger.transform.localPosition = new Vector3(0f, 0f, 0f);
					Utility.ResetRenderOrder(this._tapFinger, 2, true);
				}
			}
			else
			{
				icon.Status = StageSelectionStatus.StatusLocked;
			}
			i++;
		}

		StartCoroutine(this.loadStory());
	}

	protected IEnumerator loadStory()
	{
		int fin = UserGuideManager.CurrentGuideManager.FinishedBattleCount;
		if (fin > 0)
		{
			string storyId = string.Empty;

			// Only counts 1 to 3 map to a story id.
			switch (fin)
			{
				case 1: storyId = "54"; break;
				case 2: storyId = "55"; break;
				case 3: storyId = "56"; break;
			}

			JSONNode story = null;

			if (story == null)
			{
				Utility.showLoadingIndicator(false, 0.5f);

				// Both callbacks clear wait, on success or on error; the loop yields one frame per
				// pass until either fires.
				bool wait = true;
				APIRequest apiRequest = new APIRequest("story/" + storyId, NetworkHandler.HTTP_METHOD_GET);
				apiRequest.name = storyId;
				APIRequester.Instance.SendAPIRequestWithResponse(apiRequest,
					delegate (JSONNode response)
					{
						story = response["story"];
						wait = false;
					}, delegate (WWW www, APIError apiError)
					{
						wait = false;
					}, 15f, 30
				);

				while (wait)
				{
					yield return null;
				}
			}
			
			// The mask and loading indicator are hidden whether or not the request succeeded; the
			// story plays only if one came back.
			this._blockMaskObj.SetActive(false);

			Utility.hideHalfLoadingIndicator();

			if (story != null)
			{
				this.storyPlayer.ConfigForMenu();
				this.storyPlayer.Show(story, false, null);
			}
		}
	}

	public void SkipTitle()
	{
		if (this._isChangingScene)
			return;
		
		// Acts only during a selection's wait: it stops that run and restarts the sequence with a
		// 2.5 s delay.
		if (this._coroutine != null)
		{
			StopCoroutine(this._coroutine);
			this._coroutine = null;
			
			this._isChangingScene = true;
			
			StartCoroutine(enterBattleAfterDelay(2.5f));
		}
	}

	public void OnStageIconSelected(GameObject _g)
	{
		// Forbid selection
		if (_g.name != "990" || _g.GetComponent<StageSelectionIcon>().Status == StageSelectionStatus.StatusCleared)
		{
			if (_g.GetComponent<StageSelectionIcon>().Status != StageSelectionStatus.StatusCurrent)
			{
				return;
			}
		}
		
		blackMask.alpha = 1f;

		string id = _g.name;
		if (id == "990")
			this._battleNameLabel.text = "序章1 不安的線索";
		else if (id == "991")
			this._battleNameLabel.text = "序章2 千年軍的突襲";
		else if (id == "992")
			this._battleNameLabel.text = "序章3 千年軍的陰謀";
		else if (id == "993")
			this._battleNameLabel.text = "序章4 絶望的開端";

		GameEngine_Battle.BattleObject bo = new GameEngine_Battle.BattleObject(id);

		GameEngine_Battle.BattleManager.PrepareBattle(bo, RestorePageId.None, null);
		GameEngine_Battle.BattleManager.StartBattle();
		
		// The battle is already prepared and started; only the scene switch waits for this delay.
		this._coroutine = this.enterBattleAfterDelay(7.5f);
		StartCoroutine(this._coroutine);
	}

	private IEnumerator enterBattleAfterDelay(float delay)
	{
		// Unparenting makes the mask a root object, detached from this page's hierarchy.
		if (blackMask.transform.parent != null)
		{
			blackMask.transform.parent = null;
		}
		
		yield return new WaitForSeconds(0.05f);
		
		UITweener[] uiTweeners = this.blackMask.GetComponentsInChildren<UITweener>();
		foreach (UITweener uiTweener in uiTweeners)
		{
			if (!uiTweener.enabled)
			{
				uiTweener.enabled = true;
			}
		}

		yield return new WaitForSeconds(delay);

		this._coroutine = null;
		// Set before the fade, so a late SkipTitle cannot start a second switch.
		this._isChangingScene = true;

		UITweener[] array = this.blackMask.GetComponentsInChildren<UITweener>();
		foreach (UITweener uiTweener in array)
		{
			if (uiTweener.enabled)
			{
				uiTweener.enabled = false;
			}
		}

		// The label fades over 0.75 s, but the scene switch begins after 0.5 s.
		TweenAlpha.Begin(this._battleNameLabel.gameObject, 0.75f, 0f);
		yield return new WaitForSeconds(0.5f);

		MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_LinkMatch_UserGuide_v2);
	}

	public static void RemoveBlackTutorialMask()
	{
		// Because it is static and looks the mask up by name, it needs no reference to this page.
		GameObject go = GameObject.Find("BlackMask");
		if (go != null) Destroy(go);
	}
}
