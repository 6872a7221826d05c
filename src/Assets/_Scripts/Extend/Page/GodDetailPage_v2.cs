/*
 * Drives the detail page for one god. importData or ImportSummonGodData assigns the god, and its
 * setter runs setupGodData to pick the display mode, the rarity sprite and which buttons are
 * visible. On load the page builds or reuses the Spine panel. didAppear then either shows the UI
 * at once or runs DetailEnter, which plays the entry animation, waits for the EntryEnd event to
 * set godEntry, and slides the UI in. The card view hides the nav bars and panels for a
 * full-screen view, guarded by isAnimation and isFullView. Level-up and star-up push the level-up
 * page or send the star-up request, and hadUpdate is reported through onGodDetailClose when the
 * page leaves.
 */
using UnityEngine;
using System.Collections;
using GameEngine_Pet;


public class GodDetailPage_v2 : PageControllerBase {
	/// <summary>
	/// Raised from willDisappear with the current god and whether anything changed while the page
	/// was open.
	/// </summary>
	public delegate void CloseGodDetailPageDelegate(GodBaseInfo godData, bool hadUpdate);
	public delegate void OnClosedDelegate();
	/// <summary>
	/// Called from closeCardView in Summoning mode when the card view is already closed and the
	/// close was not a system call.
	/// </summary>
	public delegate void SkipToNextGodDetail();
	protected GodBaseInfo myGod;
	public CloseGodDetailPageDelegate onGodDetailClose;
    public SkipToNextGodDetail onSkipToNext;
    protected DisplayMode mode = DisplayMode.SummonedGod;
	public OnClosedDelegate OnClosed;
	public GodDetailBottomUI bottomUI;
	public GodDetailMiddleUI middleUI;
    public UISprite raritySprite;
    /// <summary>
    /// Widget over the god while it loads; DetailEnter fades it to alpha 0 over 0.15s and SkipUI
    /// clears it at once.
    /// </summary>
    public UIWidget cover;
    public UIButton btn_skill;
    public UIButton btn_levelUp;
    public UIButton btn_getWay;
    public UIButton btn_cardView;
    public UIButton btn_starUp;
	/// <summary>
	/// Activated at the start of starUp and deactivated once the result popup is shown.
	/// </summary>
	public GameObject bocker;

	[SerializeField] protected UIWidget _animationContainer;

	public PetPanel godShowing;
	public Pet godSpine;
	/// <summary>
	/// Becomes true when the Spine entry animation sends EntryEnd (see onPetAnimationFinish);
	/// DetailEnter waits on it, and a true value at didAppear skips the entry sequence.
	/// </summary>
	public bool godEntry = false;

	[SerializeField] protected	GameObject	_skillPopupPref;
    protected bool _godAttackingAnimation = false;
	protected bool _isAnimationEnded = false;

	/// <summary>
	/// True while the card view is open; showCardView opens it only when this is false.
	/// </summary>
	public bool isFullView = false;
	/// <summary>
	/// Set while a slide or layout animation runs; showCardView and closeCardView do nothing while
	/// it is true.
	/// </summary>
	public bool isAnimation = false;
    /// <summary>
    /// Cleared on each load, set by a successful star-up or OR-ed in from the level-up page, and
    /// passed to onGodDetailClose.
    /// </summary>
    public bool hadUpdate = false;

	protected enum DisplayMode {
        SummonedGod,
		NonSummonGod,
		OtherPlayersGod,
		Summoning
    }

	#region Prompt

	[Header("God Prompt")]
	public PromptRoot prompt_levelUp;
	public PromptRoot prompt_starUp;

	#endregion

	/// <summary>
	/// Id of the god whose assets were loaded; OnDestroy unloads by this id.
	/// </summary>
	public string godId = string.Empty;

	#region Prefab

	[Header("- Prefabs -")]
	public GameObject prefabIcon;

	#endregion

    public GodBaseInfo MyGodData {
		// Assigning the god refreshes mode, buttons and UI immediately through setupGodData.
		set { myGod = value; setupGodData(); }
		get { return myGod; }
	}	

	public override void pageSignature() { signature = PageSignature.GodDetailPage_v2; }

	protected void OnDestroy()
	{
		AssetsManager.UnloadGod(godId);
	}

	protected override IEnumerator loading()
    {
		// Panel is drawn at order 7; the god's mesh renderer gets 6 here, and 5 once DetailEnter
		// starts, so it stays below the page UI.
		GetComponent<UIPanel> ().sortingOrder = 7;
		godId = myGod.pet_id;
		hadUpdate = false;
		middleUI.HideUI();
		bottomUI.HideUI();

		// A panel left over from a different god is destroyed so a fresh one is built below; a
		// panel for the same god is kept and godEntry keeps its value.
		if(godShowing != null && godShowing.petId != godId)
		{
			AssetsManager.UnloadGod(godId);
			Destroy(godShowing.gameObject);
			godShowing = null;
		}

		// Only a new panel resets godEntry, so the entry animation replays only when the Spine
		// object is recreated.
		if (godShowing == null) {
			middleUI.Set(myGod);
			bottomUI.Set(myGod);
			godEntry = false;
            CreateGodPanel(godId);
            if(godSpine!=null && godSpine.SkeletonAnim != null)
            {
                godSpine.SkeletonAnim.gameObject.GetComponent<MeshRenderer>().sortingOrder = 6;
            }
        }

		// The cover stays opaque until DetailEnter fades it, hiding the model before its entry
		// animation starts.
		if (!godEntry) {
			cover.alpha = 1;
		}

		this.GetComponent<UIPanel> ().alpha = 1f;
		// One frame passes before the loading screen closes and any pending restore action ends.
		yield return null;

		SceneLoading.Close();
        MainGameController.RunningGame.RestorePageActionEnd();
    }

	public override void didAppear()
    {
        base.didAppear();
        GetComponent<UIPanel>().sortingOrder = 7;

		if (godEntry) {
			SkipUI();
		} else {
			StartCoroutine(DetailEnter());
		}

		// The chat button is hidden while this page is shown; willDisappear shows it again only
		// when the player has guild data.
		NavBar.shardedNavBar.ShowChatButton(false, true);
	}

	public IEnumerator DetailEnter()
	{
        isAnimation = true;
        WaitForEndOfFrame eof = new WaitForEndOfFrame();

        if (godSpine != null && !godEntry)
        {
            SkeletonAnimation sAnimation = godSpine.SkeletonAnim;

            if (sAnimation != null)
            {
                // Entry plays once on track 0, and Idle is queued to loop right after it with no
                // delay.
                sAnimation.state.ClearTracks();
                sAnimation.state.SetAnimation(0, "Entry", false);
                sAnimation.state.AddAnimation(0, "Idle", true, 0f);

                sAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 5;
            }

			godEntry = false;
        }		

		TweenAlpha.Begin(cover.gameObject, 0.15f, 0f);

        // Polls at each end of frame until onPetAnimationFinish sees EntryEnd; the UI slides in
        // only after that.
        while (godEntry == false)
        {
            yield return eof;
        }

		yield return StartCoroutine(PlayUI());
    }

	void CreateGodPanel(string petID)
	{
		AssetsManager.CreateGodDetialAnimationSpine(myGod, _animationContainer.gameObject, out godShowing);

		if(godShowing != null)
		{
			// The Finish callback routes Spine events to onPetAnimationFinish, which is how
			// godEntry gets set.
			godSpine = godShowing._petObject.GetComponent<Pet>();
			godSpine.Finish = onPetAnimationFinish;
		}
	}

	protected void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		string eventName = e.Data.Name;

		// Walk and Idle events are ignored. PlaySound plays the sound named in the event's string,
		// and AttackEnd puts track 0 back into a looping Idle.
		if(eventName.Contains("Walk") == false 
			&& eventName.Contains("Idle") == false)
		{
			if(eventName == "PlaySound")
			{
				SoundManger.PlaySound(e.String);
			}
            else if (eventName == "AttackEnd")
            {
                godSpine.SkeletonAnim.state.SetAnimation(0, "Idle", true);
            }
        }
	}

	#region Animation
	public IEnumerator PlayUI()
    {
        isAnimation = true;
		bottomUI.SlideIn();
		middleUI.SlideIn();

        // Outside summoning, the back button is shown if it is hidden. In summoning, the card view
        // opens at once without the nav bar animation instead.
        if (mode != DisplayMode.Summoning)
        {
            NavBackButton back = NavBar.shardedNavBar.navBackButton;

            if (back.isShown == false)
            {
                back.Visible(true, true);
            }
        }
        else
        {
            showCardView(true);
        }

        // isAnimation clears 0.3s after the slide starts, so the card view buttons stay inert
        // until then.
        yield return new WaitForSeconds(0.3f);
        isAnimation = false;
    }

	/// <summary>
	/// Used when the entry animation has already played: removes the cover and shows both panels
	/// without sliding.
	/// </summary>
	public void SkipUI()
    {
        cover.alpha = 0;
        bottomUI.ShowUI();
		middleUI.ShowUI();
        isAnimation = false;
    }

    protected void onAnimationEnd()
    {
        if (mode == DisplayMode.Summoning)
        {
            closeCardView(true);
        }
    }
	#endregion

	public  static GodDetailPage_v2 createGodDetail()
    {
        // Instantiates the detail page prefab from Resources and returns its controller; the
        // caller then sets the god with importData or ImportSummonGodData.
        GameObject obj = Instantiate(Resources.Load("Prefabs/Pages UI/GodDetail/GodDetailControlPanel") as GameObject) as GameObject;
        GodDetailPage_v2 tmp_result = obj.GetComponent <GodDetailPage_v2> ();
	
        return tmp_result;
    }

    public void importData(GodBaseInfo godData)
    {
        MyGodData = godData;
        // Turns the cover black while keeping its current alpha; ImportSummonGodData then
        // overrides this with white.
        cover.color = new Color(0, 0, 0, cover.alpha);
    }

    protected void showRedirectDialog()
    {
        GameObject obj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject, false);
        RedirectPopup popup = obj.GetComponent<RedirectPopup>();

        if (popup != null)
        {
            // With redirect data for this god's fragments, the popup gets the god id and a
            // GodDetail page id, the same id restorePageActionImplementation checks to reopen
            // level-up. Otherwise only the icon and name are filled.
            if (RedirectSetting.SharedSetting.getRedirectDataBy(RewardType.GodFragment, myGod.pet_id) is RedirectData data)
            {
                System.Collections.Hashtable param = new System.Collections.Hashtable();
                
                param.Add("god_id", myGod.pet_id);
                param.Add("page_id", RestorePageId.GodDetail);

                popup.setupPopup(data, param);
            }
            else
            {
                popup.rewardIcon.SetGodIcon(myGod);
                popup.rewardName.text = myGod.Name;
            }
        }
    }

	public override void restorePageActionImplementation()
    {
        base.restorePageActionImplementation();
        // A restore that targets the god detail page continues straight into the level-up page;
        // any other restore target just ends the restore action.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.GodDetail)
        {
            OnClick_Levelup();
        }
        else
        {
            MainGameController.RunningGame.RestorePageActionEnd();
        }
    }

    protected IEnumerator starUp(SimpleJSON.JSONNode newGodNode)
    {
		// Sequence: blocker on, 0.15s wait, level-up effect at scale 8 with render order 400, one
		// second wait, result popup, then the god data is updated and the page refreshed.
		bocker.SetActive(true);
        yield return new WaitForSeconds(0.15f);

        // Animation
        GameObject _animationObj = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        _animationObj.transform.parent = this.transform;
        _animationObj.transform.localScale = new Vector3(8f, 8f, 1f);
        _animationObj.transform.localPosition = Vector3.zero;

        Utility.ResetRenderOrder(_animationObj, 400, true);

        SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation>();
        if (skeAnim != null)
        {
            string currentAnim = "play";
            skeAnim.state.SetAnimation(0, currentAnim, false);
            // The effect object is removed after 4s only when it has a skeleton animation.
            Destroy(_animationObj, 4f);
        }

        yield return new WaitForSeconds(1.0f);
        GodSerializedData newGodData = new GodSerializedData(newGodNode);
        GameObject obj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/PetLimitBreak/PetLimitBreakResultPopup") as GameObject, false);
        PetLimitBreakResultPopup popup = obj.GetComponent<PetLimitBreakResultPopup>();
        // The popup is set up before myGod.setupData applies the new node.
        popup.setUpTargetPetInfo(myGod, newGodData);
        bocker.SetActive(false);

        myGod.setupData(newGodNode);
        MainGameController.RunningGame.godInspector.checkSpecifyPrompt(myGod.pet_id);
        prompt_starUp.checkPrompt();

        // force refreshes the title, rarity and panels from the updated data.
        setupGodData(true);
    }
    #region Card View Layout
    public void showCardView(bool skipAnimation = false)
    {
        // skipAnimation only affects the nav bar mode switch; the layout coroutine always starts
        // with its default and slides the panels out.
        if (!isAnimation & !isFullView)
        {
            isFullView = true;
            NavBar.shardedNavBar.SetUIMode(NavBar.NavBarMode._6FullScreen, !skipAnimation);

            StartCoroutine(cardViewLayoutAnimations());
        }
    }

    public void closeCardView(bool systemCall = false)
    {
        if (!isAnimation)
        {
            if (isFullView)
            {
                isFullView = false;
                // Summoning keeps the full-screen nav mode and other modes return to _1LeaveGame.
                // Because godEntry is normally already true, DetailEnter then only fades the cover
                // and replays PlayUI.
                NavBar.shardedNavBar.UIMode = (mode == DisplayMode.Summoning ? NavBar.NavBarMode._6FullScreen : NavBar.NavBarMode._1LeaveGame);
                StartCoroutine(DetailEnter());
            }
            // if it's a summoning mode we need to press twice in order to close this page.
            // but in some cases this animation could not end smoothly due to lag or whatever reason.
            // so a system call is an option to ensure this page will be closed anyway.
            else if (mode == DisplayMode.Summoning && !systemCall && onSkipToNext != null)
            {
                onSkipToNext();
            }
        }
    }

    protected IEnumerator cardViewLayoutAnimations(bool skipAnimation = false)
    {
        isAnimation = true;
        NavBar nav = NavBar.shardedNavBar;

        // The top bar, title bar and back button hide first; the panels then slide out and the
        // coroutine waits 0.3s unless skipAnimation is set.
        nav.navTopBar.Visible(false, !skipAnimation);
        nav.navTitleBar.Visible(false, !skipAnimation);
        nav.navBackButton.Visible(false, !skipAnimation);

        if (!skipAnimation)
        {
            bottomUI.SlideOut();
            middleUI.SlideOut();

            yield return new WaitForSeconds(0.3f);
        }        
        
        if (mode == DisplayMode.Summoning)
        {
            closeCardView(true);
        }

        isAnimation = false;
    }
    #endregion
    protected void setupGodData(bool force = false)
	{
		if(myGod != null || force == true)
		{
            title = myGod.Name;

			// R, SR, SSR and UR map to their own sprite names; any other rarity uses rare_n.
			switch(myGod.rarity)
			{
            case Rarity.R:
                raritySprite.spriteName = "rare_r";
                break;
            case Rarity.SR:
                raritySprite.spriteName = "rare_sr";
                break;
            case Rarity.SSR:
                raritySprite.spriteName = "rare_ssr";
                break;
            case Rarity.UR:
                raritySprite.spriteName = "rare_ur";
                break;
            default:
                raritySprite.spriteName = "rare_n";
                break;
			}

            // A serialized god with a star id of 0 or more counts as owned. If its owner is this
            // player, the mode becomes SummonedGod unless summoning; otherwise it becomes
            // OtherPlayersGod and starSoul is zeroed. Without that data the mode is NonSummonGod
            // and the panels are not refilled here.
            if (myGod.SerialGodData != null && myGod.SerialGodData.starData.Id >= 0)
			{
                if (myGod.SerialGodData.UserID.Equals(MainGameController.RunningGame.playerInfo.UserID))
                {
                    if (mode != DisplayMode.Summoning)
                    {
                        changeMode(DisplayMode.SummonedGod);
                    }
                }
                else
                {
                    changeMode(DisplayMode.OtherPlayersGod);
                    myGod.starSoul = 0;
                }

				middleUI.Set(myGod);
				bottomUI.Set(myGod);

				GodSerializedData godData = myGod as GodSerializedData;
				prompt_starUp.setupProperty(myGod.pet_id, PromptInspector.PromptType.God_CanStartUp);
			}
			else
			{
				changeMode(DisplayMode.NonSummonGod);
			}
		}

		// Both prompts are rechecked on every call, even when no god is set.
		prompt_starUp.checkPrompt();
        prompt_levelUp.checkPrompt();
    }

    protected void changeMode(DisplayMode mode)
    {
        this.mode = mode;
        // Owned gods get the skill, level-up, card view and star-up buttons; unsummoned gods get
        // only the get-way button; other players' gods get none; summoning shows only the card
        // view button.
        switch (mode)
        {
            case DisplayMode.SummonedGod:
                btn_skill.gameObject.SetActive(true);
                btn_levelUp.gameObject.SetActive(true);
                btn_getWay.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(true);                
                btn_starUp.gameObject.SetActive(true);
                break;
            case DisplayMode.NonSummonGod:
                btn_skill.gameObject.SetActive(false);
                btn_levelUp.gameObject.SetActive(false);
                btn_getWay.gameObject.SetActive(true);
                btn_starUp.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(false);
                break;
            case DisplayMode.OtherPlayersGod:
                btn_skill.gameObject.SetActive(false);
                btn_levelUp.gameObject.SetActive(false);
                btn_getWay.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(false);
                btn_starUp.gameObject.SetActive(false);
                break;
            case DisplayMode.Summoning:
                btn_skill.gameObject.SetActive(false);
                btn_levelUp.gameObject.SetActive(false);
                btn_getWay.gameObject.SetActive(false);
                btn_starUp.gameObject.SetActive(false);
                btn_cardView.gameObject.SetActive(true);
                break;
        }
    }

	protected void onPetAnimationFinish(Pet sender, Spine.Event spineEvent)
    {
		if (spineEvent.Data.Name == "EntryEnd")
			godEntry = true;
	}
		

	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
        // The base call receives whether a next page exists as isPageIn, and mode and card view
        // state reset for the next use of the page.
        base.willDisappear(nextPage != null, null);
		isFullView = false;
        this.mode = DisplayMode.SummonedGod;
		// Moving to GodLevelUpPage does not report closing, since that page sends its result back
		// through pageIsClosed and returns here.
		if(onGodDetailClose != null && (nextPage == null || nextPage.GetType() != typeof(GodLevelUpPage)))
		{
			onGodDetailClose(myGod, hadUpdate);
		}

		NavBar.shardedNavBar.ShowChatButton(MainGameController.RunningGame.playerInfo.guildData != null, true);
	}

    #region New Added Functions

    public void ImportSummonGodData(GodBaseInfo godData, int godFragments = 0)
    {
        // Mode is set before importData so setupGodData keeps Summoning for the player's own god
        // instead of switching to SummonedGod.
        changeMode(DisplayMode.Summoning);
        importData(godData);
        cover.color = Color.white;
    }

    #region Button
    public void OnClick_Skill()
    {
        MenuButton btn = btn_skill.GetComponent<MenuButton>();
        // The popup opens only when the button carries a MenuButton and the god has serialized
        // data.
        if (btn != null && myGod.SerialGodData != null)
         {
            GameObject obj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject, false);
            var page = obj.GetComponent<SkillDetailPopupPage>();
            page.SetGodData(myGod.SerialGodData);
        }
    }

    public void OnClick_Levelup()
    {
        MenuButton btn = btn_levelUp.GetComponent<MenuButton>();
        if (btn != null && myGod.SerialGodData != null)
        {
            var playerData = MainGameController.RunningGame.playerInfo;

            // Below max level the level-up page opens with this god's serialized data; at max
            // level a blocked sound plays and an alert is shown.
            if (myGod.SerialGodData.currentLv < myGod.SerialGodData.maxLv)
            {
                var leverUpObj = Instantiate(btn.connectPagePrefab) as GameObject;
                var leverUpPage = leverUpObj.GetComponent<GodLevelUpPage>();
                leverUpPage.importGodData(myGod.SerialGodData);

                // change the page (close this page);
                leverUpPage.pageIsClosed = (_godData, hadUpdate) =>
                {
                    // The OR keeps an earlier update reported even if the level-up page made none.
                    this.hadUpdate |= hadUpdate;
                    importData(_godData);
                };
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(leverUpPage);
            }
            else
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                Utility.ShowAlertMessageBox("星位強化", "界王神等級已達上限!");
            }
        }
    }

    public void OnClick_GetWay()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        showRedirectDialog();
    }

    public void OnClick_CardView()
    {
        showCardView(true);
    }

    public void OnClick_StarUp()
    {
        var serial = myGod.SerialGodData;
        if (serial != null)
        {
            var starData = serial.starData;
            // Star-up needs a star id in [0, god_star_limit) and enough starSoul for the current
            // star in the rarity table. For example, star id 2 of an SSR god compares against
            // dict_AllPetRaritySettings[SSR][2].PetGodSpiritNeeded.
            if (starData.Id >= 0 && starData.Id < ServerSettingManager.SharedManager.god_star_limit)
            {
                var playerData = MainGameController.RunningGame.playerInfo;
                if (serial.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[myGod.rarity][starData.Id].PetGodSpiritNeeded)
                {
                    Utility.Trace("Can Star Up");

                    Hashtable args = new Hashtable();
                    args.Add("pet_god_id", serial.pet_id);
                    args.Add("user_id", playerData.UserID);

                    APIRequest request = new APIRequest(APIPath.GodStarUp, NetworkHandler.HTTP_METHOD_POST, args);
                    Utility.showLoadingIndicator(false, 0.5f);
                    APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode)
                    {
                        Utility.hideHalfLoadingIndicator();
                        SoundManger.PlaySound(SoundManger.SoundEffectType.func_god_starUp);

                        SimpleJSON.JSONNode godNode = responseJSONNode["pet_god"]["pet_god_serial"];
                        // The response counts only when it carries this god's id; only then is
                        // hadUpdate set and the star-up sequence run.
                        if (godNode != null && godNode["pet_god_id"] != null && godNode["pet_god_id"].Value.Equals(serial.pet_id))
                        {
                            hadUpdate = true;
                            StartCoroutine(starUp(godNode));
                        }

                    }, delegate (WWW www, APIError apiError)
                    {
                        // On failure only the loading indicator is hidden; the page and data stay
                        // unchanged.
                        Utility.Trace("[Star Up fail]!!!!!");
                        Utility.hideHalfLoadingIndicator();

                    }, 15f, 30);
                }
                else
                {
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);

                    // With too little starSoul, a redirect popup opens when redirect data for the
                    // fragments exists; otherwise showRedirectDialog fills a basic one.
                    if (RedirectSetting.SharedSetting.getRedirectDataBy(RewardType.GodFragment, serial.pet_id) is RedirectData data)
                    {
                        GameObject obj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject, false);
                        RedirectPopup popup = obj.GetComponent<RedirectPopup>();

                        if (popup != null)
                        {                            
                            System.Collections.Hashtable param = new System.Collections.Hashtable();

                            param.Add("god_id", myGod.pet_id);
                            param.Add("page_id", RestorePageId.GodDetail);

                            popup.setupPopup(data, param);
                        }
                    }
                    else
                    {
                        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                        showRedirectDialog();
                    }
                }
            }
            else if (starData.Id < 0)
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                showRedirectDialog();
            }
            else if (starData.Id >= ServerSettingManager.SharedManager.god_star_limit)
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                Utility.ShowAlertMessageBox("星階突破", "星階突破已達上限!");
            }
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            showRedirectDialog();
        }
    }

    #endregion
    #endregion
}
