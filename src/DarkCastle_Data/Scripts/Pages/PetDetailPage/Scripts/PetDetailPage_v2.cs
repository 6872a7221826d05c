/*
 * A Unity page controller for one pet's detail screen. It loads the pet's Spine skeleton from an
 * asset bundle, fills the info, PvE and PvP skill panels from config JSON, and shows or hides
 * buttons according to a DisplayMode. Callers build it with createPetDetail, then call importData
 * or ImportSummonPetData; the MyPetData setter runs setupPetData, loading builds the skeleton, and
 * didAppear starts either the summoning sequence or DetailEnter. The level-up and quality popups
 * report back through petGrowingFinished, and star-up goes through a server request and the starUp
 * coroutine. The flags mode, isAnimation and isFullView are shared by the card-view and story
 * handlers, and onPetDetailClose receives myPet and hadUpdate when the page leaves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using SimpleJSON;
using Spine;

public class PetDetailPage_v2 : PageControllerBase
{
    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region Variables and Setup Functions
    public delegate void ClosePetDetailPageDelegate (
		GameEngine_Pet.CharacterBaseInfo_v2 petData,
		bool hadUpdate);

	/// <summary>
	/// Fired from closeCardView in Summoning mode, and then cleared, so one assignment fires at
	/// most once.
	/// </summary>
	public delegate void SkipToNextPetDetail ();

	/// <summary>
	/// Set through changeMode; each value selects which of the bottom buttons are active.
	/// </summary>
	public enum DisplayMode
	{
		SummonedPet,
		NonSummonPet,
		OtherPlayersPet,
		Summoning
	}

	/// <summary>
	/// Id of the pet whose assets are loaded now. setupPetData compares it with myPet.pet_id to
	/// detect a switch, and an empty value means nothing is loaded.
	/// </summary>
	public string petID = string.Empty;

	protected GameEngine_Pet.CharacterBaseInfo_v2 myPet;

	public ClosePetDetailPageDelegate onPetDetailClose;
	public SkipToNextPetDetail onSkipToNext;
	/// <summary>
	/// Starts as SummonedPet, the enum's zero value, until changeMode sets it.
	/// </summary>
	protected DisplayMode mode;

	public UIWidget cover;

	public PetDetailBottomUI bottomUI;
	public PetDetailMiddleUI middleUI;

	// Always will show up
	public UIPanel nameUI;
	public UILabel nameLabel;
	public UIButton btnL, btnM, btnR;
	public UIButton btn_getWay, btn_starUp, btn_cardView;

	public ImageFromFile petLoader;
	public UITexture petBigSprite;
	public UISprite rankingSprite;

	[SerializeField] protected UIWidget _animationContainer;

    public PetPanel petShowing;
    public Pet PetSpine;
    protected bool canPlayAnimate = true;

    /// <summary>
    /// True from a tap that starts the Attack animation until the skeleton's "AttackEnd" event, so
    /// repeated taps can't restart the attack.
    /// </summary>
    protected bool _petAttackingAnimation = false;
	/// <summary>
	/// Decides whether a newly created Pet body starts active in CreatePetPanel; onAnimationEnd
	/// sets it.
	/// </summary>
	protected bool _isAnimationEnded = false;

	public PetPotentialPopup popupPotential;
	public PetQualityPage popupQuality;
	public LevelUpPageController_v2 popupLevelUp;

	protected GameObject _fingerObj;
	protected BlockSysGuide levelupBlocker;
	protected BlockSysGuide qualityupBlocker;
	protected BlockSysGuide starupBlocker;

	private GameObject
		wordObj;

	public GameObject bocker;

	/// <summary>
	/// Fragment count given by ImportSummonPetData; it is forced to 0 when the pet has no starSoul
	/// or the draw was a multi draw.
	/// </summary>
	public int _addedFragments = 0;
	public bool isFullView = false;
	public bool isAnimation = false;

	/// <summary>
	/// Set by changeMode when the mode actually changes; setupPetData then treats the call like a
	/// forced refresh.
	/// </summary>
	public bool modeChanged = false;
	/// <summary>
	/// Reset in didAppear and set by successful growth or star-up. petGrowingFinished only ever
	/// raises it.
	/// </summary>
	public bool hadUpdate = false;
	public bool isMultiDraw = false;

	public PetDetailInfo
		info;

	public PetDetailPveSkill
		pve;
	public PetDetailPvpSkill
		pvp;

	[Header ("- Prompt -")]
	public PromptRoot
		prompt_qualityUp;
	public PromptRoot
		prompt_starUp;


	[Header ("- Pet Story -")]
	public PetDetailStory
		story;
	public UISprite
		storyIcon;
	private GameObject
		popUpObj;

	[Header ("- 羈絆 -")]
	public GameObject
		prefabKizunaPopup;
	public KizunaPopup
		kizuna;

	[Header ("- Prefabs -")]
	public GameObject
		prefabIcon;

	#region properties

	/// <summary>
	/// The setter refreshes with isForcedUpdate false, so assigning a pet with the same id as the
	/// loaded one rebuilds nothing unless modeChanged is set.
	/// </summary>
	public GameEngine_Pet.CharacterBaseInfo_v2 MyPetData {
		get {
			return myPet;
		}
		set {
			myPet = value;
			setupPetData (false);
		}
	}

	#endregion

	public override void pageSignature ()
    {
        signature = PageSignature.PetDetailPage_v2;
    }

    #endregion

    #region DefAPI

    /// <summary>
    /// Needs myPet to be set already, through importData or ImportSummonPetData. It hides the page
    /// behind a fully opaque cover, waits one frame, then builds the skeleton if none exists and
    /// loads the story.
    /// </summary>
    protected override IEnumerator loading ()
	{
        // Layering used across the page: the page panel is at 5, the skill panels at 7, the Spine
        // mesh at 9, and DetailEnter puts the bottom panel at 10.
        GetComponent<UIPanel>().sortingOrder = 5;
        pve.view.panel.sortingOrder = 7;
        pvp.view.panel.sortingOrder = 7;

        nameUI.gameObject.SetActive(false);
		bottomUI.HideUI ();
		middleUI.HideUI ();
		cover.alpha = 1;
		yield return null;

       
       UILabel label = btnL.transform.FindHiddenComponent<UILabel> ("Label");
       label.text = "羈絆";
       
       // Skipped when a PetPanel already exists; setupPetData destroys it and nulls it when the
       // pet changes.
       if (petShowing == null) {
			// LoadSpine
			yield return StartCoroutine (CreatePetPanel (myPet.pet_id));
		}

		if (PetSpine != null && PetSpine.SkeletonAnim != null) {
			PetSpine.SkeletonAnim.gameObject.GetComponent<MeshRenderer> ().sortingOrder = 9;
		}

		petID = myPet.pet_id;

		story.LoadStory (petID);
		storyIcon.gameObject.SetActive (story.hasStory);
	}

	/// <summary>
	/// Both colours are set to white so the disabled state changes the button's state without
	/// tinting it.
	/// </summary>
	public void ButtonEnable (UIButton btn, bool isEnable)
	{
		if (btn != null) {
			btn.defaultColor = Color.white;
			btn.disabledColor = Color.white;

			if (isEnable) {
				btn.SetState (UIButtonColor.State.Normal, false);
			} else {
				btn.SetState (UIButtonColor.State.Disabled, false);
			}
		}
	}

	public override void didAppear ()
	{
		base.didAppear ();
		hadUpdate = false;

		// Summoning runs the rarity-text sequence in full view; every other mode shows the normal
		// detail layout.
		if (mode == DisplayMode.Summoning) {
			StartCoroutine (startSummoningProcedure ());
		} else {
			// NonAni Entry
			StartCoroutine (DetailEnter ());
		}
		NavBar.shardedNavBar.ShowChatButton (false, true);
	}

	public override void didDisappear ()
	{
		base.didDisappear ();
		// The big texture is unloaded here and reloaded in WillBeBack when the page returns.
		petLoader.Unload ();
	}

	public override void TitleBarBeforeIn ()
	{
		base.TitleBarBeforeIn ();
        
        NavTitleBar titleNavbar = NavBar.shardedNavBar.navTitleBar;
        titleNavbar.leftBtn.button.gameObject.SetActive(false);
        titleNavbar.sortBtn.button.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs only in Summoning mode. It resets the page transform and waits for the end of the frame
    /// so the layout settles, then tweens the name panel from (0,200) over 0.3 s, with its set
    /// position being (0,500). It also hides any rarity text.
    /// </summary>
    public IEnumerator NameEnter()
    {
        if (this.mode != DisplayMode.Summoning)
            yield break;

        this.nameLabel.text = this.myPet.Name;
        Extensions.Reset(transform);
        yield return new WaitForEndOfFrame();
        
        nameUI.transform.localPosition = new Vector3(0, 500, 0);
        nameUI.gameObject.SetActive(true);
        TweenPosition.BeginFrom(nameUI.gameObject, 0.3f, new Vector3 (0, 200, 0));

        if (wordObj != null)
            wordObj.gameObject.SetActive(false);
    }

    /// <summary>
    /// Keeps isAnimation true for the whole entry so that showCardView and closeCardView ignore
    /// clicks while the panels slide in.
    /// </summary>
    public IEnumerator DetailEnter ()
	{
		isAnimation = true;

		// Setup bottom UI
		bottomUI.SetPage (PetDetailBottomUI.DetailBox.Info);
		bottomUI.viewer.transform.localPosition = Vector3.zero;
		bottomUI.viewer.panel.clipOffset = Vector2.zero;
		bottomUI.wrap.SortBasedOnScrollMovement ();
		// The three bottom pages sit side by side 640 units apart: info at 0, PvP at 640 and PvE
		// at 1280. The viewer and clip offset are reset to 0 so info is the page on screen.
		info.transform.localPosition = Vector3.zero;
		pvp.transform.localPosition = new Vector3 (640f, 0f, 0f);
		pve.transform.localPosition = new Vector3 (1280f, 0f, 0f);

		bottomUI.SlideIn ();
		middleUI.SlideIn ();
		Utility.ResetRenderOrder (bottomUI.gameObject, 8);

		if (PetSpine != null && PetSpine.SkeletonAnim != null) {
			PetSpine.SkeletonAnim.gameObject.GetComponent<MeshRenderer> ().sortingOrder = 9;
		}
		bottomUI.panel.sortingOrder = 10;

		// Relies on TutorialStepID values being in tutorial order. Before the PetDetailLevelUp
		// step, every growth button is shown as disabled.
		if ((int)TutorialManager.CurrentTutorial.CurrentTutorialStep () < (int)TutorialStepID.PetDetailLevelUp) {
			ButtonEnable (btnL, false);
			ButtonEnable (btnM, false);
			ButtonEnable (btnR, false);
			ButtonEnable (btn_starUp, false);
		} else {
			ButtonEnable (btnM, true);
			ButtonEnable (btnR, true);
		}

		ButtonEnable (btnL, false);

		if (PetSpine != null) {
			PetSpine.gameObject.SetActive (true);
		}

		btn_cardView.gameObject.SetActive (mode == DisplayMode.SummonedPet);

		if (mode != DisplayMode.Summoning) {
			NavBackButton back = NavBar.shardedNavBar.navBackButton;
			if (!back.isShown) {
				back.Visible (true);
			}
		}

		// Animation 
		TweenAlpha.Begin (cover.gameObject, .15f, 0f);
        yield return new WaitForSeconds(0.2f);
        isAnimation = false;
	}
	#endregion

	//////////////////////////////////////////////////////////////////////////////// 
	// Misc Section
	//

	#region Misc

	public virtual IEnumerator CreatePetPanel (string petID)
	{
		// 載入 Pet prefab
		string prefabName = petID;

		AssetBundle assetBundle = AssetsManager.LoadPet (prefabName);
		if (assetBundle != null) {
			string path = "pet" + prefabName.ToLower () + ".prefab";
			Utility.Log ("Assets path: " + path);
			AssetBundleRequest request = assetBundle.LoadAssetAsync (path, typeof(GameObject));
			yield return request;
			GameObject obj = Instantiate (request.asset) as GameObject;
			obj.transform.parent = info.pet.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = new Vector3 (1, 1, 1);
			obj.SetActive (true);

			PetPanel panel = petShowing = obj.AddComponent<PetPanel> ();
			panel._petObject = obj.transform.FindChild ("PetBody").gameObject;

			Pet pet = panel._petObject.AddComponent<Pet> ();
			// The body starts hidden unless onAnimationEnd has already run; DetailEnter activates
			// PetSpine later.
			pet.gameObject.SetActive (_isAnimationEnded);

			Transform skeletonTrans = panel._petObject.transform.FindChild ("SkeletonAnimation");
			if (skeletonTrans != null) {
				SkeletonAnimation sAnimation = skeletonTrans.GetComponent<SkeletonAnimation> ();

				pet.SkeletonAnim = sAnimation;
				sAnimation.state.AddAnimation (0, "Idle", true, 0);
				sAnimation.gameObject.GetComponent<MeshRenderer> ().sortingOrder = 6;
				PetSpine = pet;

				PetSpine.IsPreviewMode = true;

				PetSpine.SkeletonAnim.state.Event += Event;
			}

			panel.setIsPlayer (true);
		}
	}

	// Pet animation section
    public void OnPetAnimationTapped()
	{
		if (PetSpine != null && !_petAttackingAnimation) {
			_petAttackingAnimation = true;
			PetSpine.SkeletonAnim.state.SetAnimation (0, "Attack", false);
		}
	}

	/// <summary>
	/// Handles the skeleton's events. Events whose names contain Walk or Idle are ignored, and
	/// "PlaySound" uses the event's string payload as the sound name.
	/// </summary>
	protected void Event (Spine.AnimationState state, int trackIndex, Spine.Event e)
	{
		string name = e.Data.Name;

		if (name.Contains ("Walk") || name.Contains ("Idle")) {
			// Do nothing
		} else if (name == "PlaySound") {
			SoundManger.PlaySound (e.String);
		} else if (name == "AttackEnd") {
			// Attack end
			_petAttackingAnimation = false;
            PetSpine.SkeletonAnim.state.SetAnimation (0, "Idle", true);
		}
	}

	protected void onAnimationEnd ()
	{
		_isAnimationEnded = true;
	}
    #endregion

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region Prefabs creator
   
	public static PetDetailPage_v2 createPetDetail ()
	{
		GameObject petDetailObj = Instantiate (Resources.Load ("Prefabs/Pages UI/PetDetail/PetDetailControlPanel") as GameObject) as GameObject;
		PetDetailPage_v2 detailPage = petDetailObj.GetComponent<PetDetailPage_v2> ();

		return detailPage;
	}

    #endregion

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region Import Data

    public void importData (GameEngine_Pet.CharacterBaseInfo_v2 petData, bool isCancelWhiteCover = true, bool withAnimation = false, float delayTime = 0)
	{
        MyPetData = petData;
        cover.color = new Color (0f, 0f, 0f, cover.alpha);
	}

	/// <summary>
	/// Example: with petFragments 5 and starSoul 0, _addedFragments ends at 0. It also ends at 0
	/// whenever isMultiDraw is true.
	/// </summary>
	public void ImportSummonPetData (GameEngine_Pet.CharacterBaseInfo_v2 petData, int petFragments = 0, bool isMultiDraw = false)
	{
        _addedFragments = petFragments;
        this.isMultiDraw = isMultiDraw;

        if (petData.starSoul == 0 || isMultiDraw)
        {
            _addedFragments = 0;
        }

        importData (petData, false, true);
	}

	/// <summary>
	/// Callback wired to the quality popup's onQualityUp and the level-up popup's
	/// onLevelUpFinished. It replaces myPet and forces a refresh even though the pet id is
	/// unchanged, then re-runs the tutorial guidance.
	/// </summary>
	public void petGrowingFinished (PetSerializedData_v2 newPetData, bool hadUpdate)
	{
		if (hadUpdate) {
			this.hadUpdate = hadUpdate;
		}

		myPet = newPetData;
		setupPetData (true);
		tutorialCheck ();
	}

	#endregion

	/// <summary>
	/// Returns false before the PetDetailLevelUp tutorial step, playing the blocked sound and
	/// showing the blocker's tip only when a blocker is given. Otherwise, the first time a system
	/// is used its tutorial is marked finished and the tutorial overlay is hidden; any tutorial
	/// finger is recycled before returning true.
	/// </summary>
	public bool ClickCheck (GameSystemBlocker.BlockedSystemType which, BlockSysGuide block = null)
	{
		// Tutorial Check
		if ((int)TutorialManager.CurrentTutorial.CurrentTutorialStep () < (int)TutorialStepID.PetDetailLevelUp) {
			if (block != null) {
				SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);
				PopupAlert.ShowAlertMessage (block.Tips, 2);
			}
			return false;
		}
		if (!MainGameController.RunningGame.playerInfo.localSetting.isSystemTutorialFinished (which)) {
			MainGameController.RunningGame.playerInfo.localSetting.setTutorialID (which, true);
			PagesManager control = MainGameController.RunningGame.pageManager;
			control.TutorialControl.Hide ();
		}
		PagesManager.RecycleFinger ();
		return true;
	}

	//////////////////////////////////////////////////////////////////////////////// 
	// Left Tapped Section - Show PetKizunaPage
	//

	#region Buttons Func: Bottom UI

	public void OnClick_Left ()
	{
		// Passes ClickCheck with BlockedSystemType.None and no blocker. The blocked sound plays on
		// every click that passes, whichever branch follows.
		if (ClickCheck (GameSystemBlocker.BlockedSystemType.None, null)) {
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);

			if (!KizunaManager.Opened) {
				// The feature is closed, so a tip formatted with Config.kizunaOpenRank is shown.
				string text = string.Format (Localization.Get ("tipsStringFormat_rank"), Config.kizunaOpenRank);

				PopupAlert.ShowAlertMessage (text, 2);
			} else if (KizunaManager.Has (petID)) {
				// The popup is created on the first use and reused after that.
				if (this.kizuna == null) {
					GameObject kizunaPopupObj = CommonMethod.ShowPopUpPage (prefabKizunaPopup);
					this.kizuna = kizunaPopupObj.GetComponent<KizunaPopup> ();
				}

				// Prevent disabled caused bugs.
				this.kizuna.gameObject.SetActive (true);

				// Render order 210 draws the popup above this page's layers.
				Utility.ResetRenderOrder (this.kizuna.gameObject, order : 210);
				this.kizuna.SetMe (this.petID);
				this.kizuna.OpenPopup ();
			} else {
				PopupAlert.ShowAlertMessage ("暫時未有羈絆對象。。。", 2);
			}
		}
	}
	#endregion
	//////////////////////////////////////////////////////////////////////////////// 
	// Middle Tapped Section - Show PetQualityPage
	// Right Tapped Section - Show LevelUpPage
	//
	#region Buttons Func: Middle UI
    public void OnClick_Middle()
    {
		// Only pets with serial data, meaning the player's own, can open the quality page. The
		// short-circuit skips ClickCheck's side effects when serial data is missing.
		bool isAllCheck = myPet.SerialPetData != null && ClickCheck (GameSystemBlocker.BlockedSystemType.PetQualityUp, qualityupBlocker);

		if (isAllCheck) {
			if (myPet.SerialPetData.QualityData.Id < ServerSettingManager.SharedManager.pet_quality_limit) {
				MenuButton menu = btnM.GetComponent<MenuButton> ();
				// The popup prefab comes from btnM's MenuButton; if none is set, the click does
				// nothing.
				if (menu.connectPagePrefab != null) {
					GameObject petEvolutionPage = CommonMethod.ShowPopUpPage (menu.connectPagePrefab);

					PetQualityPage petQualityPage = petEvolutionPage.GetComponent<PetQualityPage> ();
					petQualityPage.setupPetData (myPet.SerialPetData);
					petQualityPage.tutorialCheck ();
					petQualityPage.onQualityUp = petGrowingFinished;
					petQualityPage.parent = this;
				}
			} else {
				PopupAlert.ShowAlertMessage ("已達到品質上限");
			}
		}
	}
	#endregion
	#region Buttons Func: Right UI
	public void OnClick_Right ()
	{
		// Same gating as OnClick_Middle, but with the level-up blocker.
		bool isBtn3Check = myPet.SerialPetData != null && ClickCheck (GameSystemBlocker.BlockedSystemType.PetLevelUp, levelupBlocker);
		
		if (isBtn3Check) {
			MenuButton menu = btnR.GetComponent<MenuButton> ();
			if (menu.connectPagePrefab != null) {
				// Kept in popUpObj so tutorialCheck can tell the level-up popup is open and not
				// point the finger at btnR.
				popUpObj = CommonMethod.ShowPopUpPage (menu.connectPagePrefab);
				LevelUpPageController_v2 levelUpPageController = popUpObj.GetComponent<LevelUpPageController_v2> ();
				levelUpPageController.setUpTargetPetInfo (myPet.SerialPetData);
				levelUpPageController.tutorialCheck ();
				levelUpPageController.onLevelUpFinished = petGrowingFinished;
				levelUpPageController.parent = this;
			}
		}
	}

	public GameObject prefabAwaken;
	public void OnClick_Awaken ()
	{
		// Adds the awaken panel as a child of this page and passes it the passive skills and
		// serial id. It needs SerialPetData.
		NGUITools.AddChild (gameObject, prefabAwaken).GetComponent<PetAwakenPanel> ().ImportSkills (myPet.SerialPetData.PassiveSkills, myPet.SerialPetData.SerialId);
	}

	#region Non-Summon Pet -> Redirect Popup

	public void OnClick_GetWay ()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		showRedirectDialog ();
	}

	#endregion

	#region Star up

	public void OnClick_StarUp ()
	{
		bool isBtn4Check = ClickCheck (GameSystemBlocker.BlockedSystemType.PetStarUp, starupBlocker);

		if (isBtn4Check) {
			// The runtime type must be exactly PetSerializedData_v2; a subclass or base pet data
			// falls through to the redirect dialog.
			if (mode != DisplayMode.Summoning && typeof(PetSerializedData_v2) == myPet.GetType ()) {
				// A star ID of -1 marks a default pet. Star-up is offered only below the server's
				// pet_star_limit.
				if (myPet.SerialPetData.starData.ID < ServerSettingManager.SharedManager.pet_star_limit && myPet.SerialPetData.starData.ID != -1) {
					Utility.Trace ("Pet creent star:" + myPet.SerialPetData.starData.ID + " < " + ServerSettingManager.SharedManager.pet_star_limit);
					PlayerData player = MainGameController.RunningGame.playerInfo;

					// The star-soul cost comes from the rarity's settings at the current star ID.
					// Example: at star 2 with 30 needed and starSoul 25, the redirect dialog opens
					// instead of the request.
					if (myPet.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings [myPet.rarity] [myPet.SerialPetData.starData.ID].PetSpiritNeeded) {
						Hashtable ht = new Hashtable ();
						ht.Add ("pet_serial_id", myPet.SerialPetData.SerialId);
						APIRequest request = new APIRequest (APIPath.PetStarUp, NetworkHandler.HTTP_METHOD_POST, ht);

						Utility.showLoadingIndicator ();
						APIRequester.Instance.SendAPIRequestWithResponse (request, (JSONNode responseJSONNode) => {
							Utility.hideHalfLoadingIndicator ();
							
							SoundManger.PlaySound (SoundManger.SoundEffectType.func_pet_starUp);
							
							// The star-up animation runs only when the returned pet_serial has the
							// same pet_id as the pet on screen.
							if (responseJSONNode ["pet"] ["pet_serial"] != null) {
								JSONNode petNode = responseJSONNode ["pet"] ["pet_serial"];
								
								if (petNode ["pet_id"] != null && petNode ["pet_id"].Value.Equals (myPet.pet_id)) {
									hadUpdate = true;
									Utility.AddRenderOrder (prompt_starUp.gameObject, 40);
									Utility.AddRenderOrder (prompt_qualityUp.gameObject, 40);
									StartCoroutine (starUp (petNode));
								}
							}
                            
                            // Runs on every successful response, whether or not the pet matched.
                            PlayerData.UploadPvpDefKizuna();
                        }, (WWW www, APIError error) => {
							Utility.Trace ("[Star Up fail]!!!!!");
							Utility.hideHalfLoadingIndicator ();
						});
					} else {
						SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);
						showRedirectDialog ();
					}
				} else if (myPet.SerialPetData.starData.ID != -1) {
					SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);
					Utility.ShowAlertMessageBox ("不能突破", "星階已滿不能突破!", string.Empty);
				} else {
					// Defualt pet
					SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);
					showRedirectDialog ();
				}
			} else {
				// Defualt pet
				SoundManger.PlaySound (SoundManger.SoundEffectType.btn_blocked);
				showRedirectDialog ();
			}
		}
	}
	#endregion

	#endregion

	#region Card View BTN
	
	public void OnClick_ShowFull()
    {
        showCardView();
    }

    public void OnClick_HideFull()
    {
        closeCardView();
    }

	/// <summary>
	/// Opens the redirect popup for this pet's fragments. When redirect data exists, the page table
	/// records the pet id and, for the Summoned and NonSummon modes only, a restore page id, so
	/// navigation can return to this page. Without data, the icon and name are filled in directly,
	/// and a Summon entry is added when Config.redirectShowSummonIfNoWay is set.
	/// </summary>
	protected void showRedirectDialog ()
	{
		GameObject obj = CommonMethod.ShowPopUpPage (Resources.Load ("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject);
		RedirectPopup popup = obj.GetComponent<RedirectPopup> ();
		if (popup != null) {
			RedirectData data = RedirectSetting.SharedSetting.getRedirectDataBy (RewardType.PetFragment, myPet.pet_id);
			if (data != null) {
				Hashtable page = new Hashtable ();
				page.Add ("pet_id", MyPetData.pet_id);
				if (mode == DisplayMode.NonSummonPet) {
					page.Add ("page_id", RestorePageId.PetDetail_nonSummoned);
				} else if (mode == DisplayMode.SummonedPet) {
					page.Add ("page_id", RestorePageId.PetDetail_Summoned);
				}

				popup.setupPopup (data, page);
			} else {
				popup.rewardIcon.SetPetIcon (myPet, true);
				popup.rewardName.text = myPet.Name;

				if (Config.redirectShowSummonIfNoWay) {
					popup.AddCell (GameSystem.Summon, null, null);
				}
			}
		}
	}

	public override void restorePageActionImplementation ()
	{
		base.restorePageActionImplementation ();
		// When the restore target is this page, restoring ends here.
		if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_nonSummoned || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.PetDetail_Summoned) {
			MainGameController.RunningGame.RestorePageActionEnd ();
		} else if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp || MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup) {
			if (mode == DisplayMode.SummonedPet) {
				changeMode (DisplayMode.SummonedPet);
				OnClick_Middle ();
			}
		}
	}

	/// <summary>
	/// bocker blocks input until the refresh at the end.
	/// </summary>
	protected IEnumerator starUp (JSONNode newPetNode)
	{
		
        bocker.SetActive(true);

        yield return new WaitForSeconds(.15f);
        // The effect is scaled 5x and drawn at render order 400. It is destroyed after 4 s only
        // when it has a SkeletonAnimation.
        GameObject _animationObj = Instantiate (Resources.Load ("Prefabs/Other/LvUp")) as GameObject;

		_animationObj.transform.parent = transform;
		_animationObj.transform.localScale = new Vector3 (5, 5, 1);
		_animationObj.transform.localPosition = Vector3.zero;

		Utility.ResetRenderOrder (_animationObj, 400);

		SkeletonAnimation skeAnim = _animationObj.GetComponentInChildren<SkeletonAnimation> ();

		if (skeAnim != null) {
			skeAnim.state.SetAnimation (0, "play", false);
			Destroy (_animationObj, 4f);
		}

		yield return new WaitForSeconds (1f);

		// Built from the server node so the result popup can compare it with the current data.
		PetSerializedData_v2 newPetData = new PetSerializedData_v2 (newPetNode);
		// Lets tutorialCheck treat the star-up tutorial as done before the server-side step is
		// saved.
		isStarUpFinish = true;
		GameObject popupObj = CommonMethod.ShowPopUpPage (Resources.Load ("Prefabs/Pages UI/PetLimitBreak/PetLimitBreakResultPopup") as GameObject);
		PetLimitBreakResultPopup popup = popupObj.GetComponent<PetLimitBreakResultPopup> ();
		// The popup is set up before myPet.setupData rewrites myPet from the node.
		popup.setUpTargetPetInfo (myPet as PetSerializedData_v2, newPetData);
		popup.onCloseDelegate = delegate{
			// The first time the popup closes, the star-up tutorial step is saved, and guide text
			// 901.2 is shown once the save has answered.
			if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PetStarUp).AsBool())
            {
                Utility.showLoadingIndicator ();
                TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PetStarUp, true.ToString (), delegate(bool success) {
                    Utility.hideHalfLoadingIndicator ();
                    GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["901.2"], guideTextPosition: GuideDialogPosition.Bottom, didFinishedCloseHandler: () => {
                        GuideDialog.DismissGuideText();
                    });
                });
            }
        };

        myPet.setupData(newPetNode);

        // Forced so that the same pet id still rebuilds every panel from the new data.
        setupPetData (true);
		
		bocker.SetActive (false);

		MainGameController.RunningGame.petInspector.checkSpecifyPrompt (myPet.pet_id);
		prompt_starUp.checkPrompt (true);
    }

    #endregion

    /////////////////////////////////////////////////////////////////////////////////////////////////
    #region Layout Animaitons

    /// <summary>
    /// Show & close card view.
    /// </summary>
    public void showCardView(bool skipAnimation = false)
    {
        // Ignored while an entry or layout animation is running. An open story is closed first,
        // and skipAnimation is passed on to both the nav bar and the layout coroutine.
        if (!isAnimation)
        {
            if (story.isShow)
            {
                story.OnClick_CloseStory();
            }

            isFullView = true;
            NavBar.shardedNavBar.SetUIMode(NavBar.NavBarMode._6FullScreen, !skipAnimation);
            StartCoroutine(cardViewLayoutAnimations(skipAnimation));
        }
    }

    /// <summary>
    /// In full view, it restores the nav bar mode and replays the name and detail entry. Outside
    /// full view in Summoning mode, a user call (systemCall false) moves on through onSkipToNext.
    /// </summary>
    public void closeCardView (bool systemCall = false)
    {
		if (!isAnimation) {
			if (isFullView) {
				isFullView = false;
				NavBar.shardedNavBar.UIMode =
					mode == DisplayMode.Summoning ? NavBar.NavBarMode._6FullScreen : NavBar.NavBarMode.Single;

				StartCoroutine (NameEnter ());
				StartCoroutine (DetailEnter ());
			} else {
				if (mode == DisplayMode.Summoning) {
					if (!systemCall) {
						Utility.Trace ("Skip to Next if any");
						if (onSkipToNext != null) {
							onSkipToNext ();
							onSkipToNext = null;
						}
					}
				}
			}
		}
	}

    protected IEnumerator cardViewLayoutAnimations(bool skipAnimation = false)
	{
		isAnimation = true;
        NavBar nav = NavBar.shardedNavBar;

        // All three nav parts are hidden; the second argument animates them unless skipAnimation
        // is set.
        nav.navTopBar.Visible(false, !skipAnimation);
        nav.navTitleBar.Visible(false, !skipAnimation);
        nav.navBackButton.Visible(false, !skipAnimation);

        if (!skipAnimation)
        {
            // When the story is showing, OnClick_PetStory has already slid the bottom bar out.
            if (!story.isShow)
                bottomUI.SlideOut();

            middleUI.SlideOut();
			// Wait for bottom area disapper.
            yield return new WaitForSeconds (0.3f);
        }

		if (mode == DisplayMode.Summoning) {
			closeCardView (true);
		}

		isAnimation = false;
	}

	public void closeClicked ()
	{
		Utility.Trace (name + " try to close");
		Destroy (gameObject);
	}

    #endregion

    #region Refresh bottom UI data
    /// <summary>
    /// Works in two phases. First, if the pet was cleared or its id differs from petID, the old
    /// skeleton, icons and Spine assets are released and petID is emptied. Then the panels are
    /// rebuilt when petID is empty, isForcedUpdate is set or modeChanged is set. Prompts, the
    /// star-up button and the big texture are refreshed on every call.
    /// </summary>
    public void setupPetData (bool isForcedUpdate) {
		// Do destroy work.
		if (myPet == null || petID != myPet.pet_id) {
			Utility.DestroyChildren (info.pet.transform);

			// No unload is attempted when no pet was loaded.
			if (!string.IsNullOrEmpty(petID))
            {
                AssetsManager.UnloadBigIcon(petID);
                AssetsManager.UnloadSpine(petID);
            }

			if (petShowing != null) {
				Destroy (petShowing.gameObject);
			}
			if (PetSpine != null) {
				Destroy (PetSpine.gameObject);
			}

			petShowing = null;
			petID = string.Empty;
		}

		if (myPet != null) {
			if (string.IsNullOrEmpty (petID) || isForcedUpdate || modeChanged) {
				title = myPet.Name;
				petID = myPet.pet_id;

				JSONNode petSetting = Config.CurrentSetting [ConfigKey.kPetSetting] ["pet_setting"];
				JSONNode skillSetting = Config.CurrentSetting [ConfigKey.kSkillSetting] ["skill_setting"];

				// Setup Pet Info
				PetSerializedData_v2 serialPetData = myPet.SerialPetData;
				// "isSerialPet" controlls visible of buttons.
				bool isSerialPet = (serialPetData != null) ? true : false;
				// Pets without serial data show their skills at star 0.
				int defaultStarId = 0;

				if (isSerialPet) {
					info.Set (myPet.SerialPetData);
					defaultStarId = serialPetData.starData.ID;
				} else {
					defaultStarId = 0;
					info.Set (myPet);
				}

				string activeSkillId = string.Empty;
				string activePVPSkillId = string.Empty;
				JSONNode activeSkillNode = petSetting ["pet_active_skill"];
				// A config entry whose value is the string "null" means the pet has no active
				// skill, and both ids stay empty.
				if (activeSkillNode != null && activeSkillNode [petID] != null && !activeSkillNode [petID].Value.Equals ("null")) {
					activeSkillId = activeSkillNode [petID] ["skill_id"].Value;
					activePVPSkillId = activeSkillNode [petID] ["pvp_skill_id"].Value;
				}
                
                // Setup Pet Skills
                // ********* Need to update when new skill added **********/
				// -- Setup Pet Active Skill --//
				bool showMax = myPet.SerialPetData == null || (myPet.SerialPetData != null && myPet.SerialPetData.starData.ID == -1);
				JSONNode skillBaseInfo = skillSetting ["skill_base_info"];
				if (skillBaseInfo != null) {
					if (skillBaseInfo [activeSkillId] != null) {
						pve.Set (new SkillInfo_v2 (skillBaseInfo [activeSkillId], defaultStarId), showMax);
					}

					if (skillBaseInfo [activePVPSkillId] != null) {
						pvp.Set (new SkillInfo_v2 (skillBaseInfo [activePVPSkillId], defaultStarId), showMax);
					}
				}

				// Show Ranking - Specify the Rarity {N,R,SR,SSR}
				switch (myPet.rarity) {
				case Rarity.N:
				// Any rarity outside N, R, SR and SSR also shows the N sprite.
				default:
					// Show N
					rankingSprite.spriteName = "rare_n";
					break;
				case Rarity.R:
					// Show R
					rankingSprite.spriteName = "rare_r";
					break;
				case Rarity.SR:
					// Show SR
					rankingSprite.spriteName = "rare_sr";
					break;
				case Rarity.SSR:
					// Show SSR
					rankingSprite.spriteName = "rare_ssr";
					break;
				}

				// SerialPetData != null => At my pet data (Summon Pet / Not Sumon Pet)
				// SerialPetData == null => At Other Player's pets data
				if (myPet.SerialPetData != null && myPet.SerialPetData.starData.ID >= 0) {
                    if (myPet.SerialPetData.UserID.Equals(MainGameController.RunningGame.playerInfo.UserID))
                    {
                    }
                    else
                    {
                        changeMode(DisplayMode.OtherPlayersPet);
                        myPet.starSoul = 0;
                    }
					
					PetSerializedData_v2 petData = myPet as PetSerializedData_v2;
					// Below the quality limit the middle button is enabled; otherwise it is
					// disabled and relabelled as full.
					if (petData.QualityData.Id < ServerSettingManager.SharedManager.pet_quality_limit) {
						btnM.GetComponent<MenuButton> ().setEnable (true);
						btnM.GetComponent<MenuButton> ().lb_btnText.text = "進階";
						btnM.GetComponent<MenuButton> ().lb_btnText.spacingX = 5;
					} else {
						btnM.GetComponent<MenuButton> ().setEnable (false);
						btnM.GetComponent<MenuButton> ().lb_btnText.text = "進階己滿";
						btnM.GetComponent<MenuButton> ().lb_btnText.spacingX = 0;
					}
					
					// Controll new tutorail system block, check pet
					levelupBlocker = null;
					if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PetLevelUp))
					{ 
						levelupBlocker =  MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.PetLevelUp];
					} 

					qualityupBlocker =  null;
					starupBlocker = null;
					
					tutorialCheck ();
				} else {
					// Pets without serial data, and default pets with star ID -1, are shown as not
					// summoned, with the star-up button disabled.
					changeMode (DisplayMode.NonSummonPet);
					btn_starUp.SetState(UIButtonColor.State.Disabled, true);

					PetQualityData petQualityData = ServerSetingDefaultValue.PetQualityDataMapping [ServerSettingManager.SharedManager.pet_quality_limit].Clone ();
				}
			}
		}

		// Overrides the visibility changeMode chose. The button shows only for a serial pet below
		// the star limit whose serial id is in the player's PetList.
		btn_starUp.gameObject.SetActive(MyPetData.SerialPetData != null && MyPetData.SerialPetData.starData.ID < ServerSettingManager.SharedManager.pet_star_limit && MainGameController.RunningGame.playerInfo.PetList.ContainsKey(MyPetData.SerialPetData.SerialId));
		
		// Load texture 
		petLoader.LoadTex (string.Format ("/pets/Pet{0}/Pet{0}_Big.png", petID));

		prompt_starUp.setupProperty (MyPetData.pet_id, PromptInspector.PromptType.Pet_CanStartUp);
		prompt_qualityUp.setupProperty (MyPetData.pet_id, PromptInspector.PromptType.Pet_CanQualityUp);

		prompt_starUp.checkPrompt (true);
		prompt_qualityUp.checkPrompt (true);
		// The prompts are raised 40 render-order steps above their current order.
		Utility.AddRenderOrder (prompt_starUp.gameObject, 40);
		Utility.AddRenderOrder (prompt_qualityUp.gameObject, 40);
    }

	public void BackFromPagesBackButton ()
	{
		// Re-runs the tutorial guidance when the page comes back from a page pushed on top of it.
		tutorialCheck ();
	}

	bool isStarUpFinish = false;
	/// <summary>
	/// Runs only for a pet the player owns and outside Summoning. It points the tutorial finger at
	/// btnR or the back button for the level-up steps. Once the level-up tutorial is finished, it
	/// offers the star-up or quality-up guide when that tutorial is unfinished and the pet can
	/// afford it.
	/// </summary>
	void tutorialCheck ()
	{
		if (MyPetData.SerialPetData == null || !MainGameController.RunningGame.playerInfo.PetList.ContainsKey (MyPetData.SerialPetData.SerialId))
			return;

        if (mode != DisplayMode.Summoning)
        {
			TutorialStepID tutorialStepCheck = TutorialManager.CurrentTutorial.CurrentTutorialStep ();
			PagesManager control = MainGameController.RunningGame.pageManager;
			bool isLevelUpTutoFinished = TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.LeavePetLevelUp).AsBool ();
			bool isStarUpTutoFinished =  isStarUpFinish || TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.PetStarUp).AsBool ();
			bool isQualityUpTutoFinished = TutorialManager.CurrentTutorial.GetTutorialStep (TutorialStepID.PetQualityUp).AsBool ();

			if (tutorialStepCheck == TutorialStepID.PetLevelUp) {
				// A null popUpObj means the level-up popup hasn't been opened from this page, so
				// the finger can point at btnR.
				if (popUpObj == null) {
					control.TutorialControl.ShowFingerOnTarget (
						btnR.GetComponent<UIWidget> (),
						TutorialManager.TutorialMode.Forcibly,
						delegate {
						});
					control.TutorialControl.FingerScale = new Vector3 (1, -1, 1);
				}
			} else if (tutorialStepCheck == TutorialStepID.LeavePetLevelUp) {
				control.TutorialControl.ShowFingerOnTarget (
					NavBar.shardedNavBar.navBackButton.widget,
					TutorialManager.TutorialMode.Forcibly,
					() => {
						MainSceneController.CheckTutorialFingerBottomBar ();
					});
			}

			if (isLevelUpTutoFinished) {
				// 突破 & 進階
				bool canStarUp = false;
				bool canQualityUp = true;
				
				// 突破
				if (!isStarUpTutoFinished && mode == DisplayMode.SummonedPet && MyPetData.SerialPetData != null) {
					if (myPet.SerialPetData.starData.ID != -1 && myPet.SerialPetData.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings [myPet.rarity] [myPet.SerialPetData.starData.ID].PetSpiritNeeded) {
						canStarUp = true;
					}
				}
				
				// 進階
				if (!isQualityUpTutoFinished && mode == DisplayMode.SummonedPet) {
					PlayerData player = MainGameController.RunningGame.playerInfo;
					
					if (myPet.SerialPetData != null && myPet.SerialPetData.QualityData.Id < ServerSettingManager.SharedManager.pet_quality_limit) {
						// Entries for the same item share one stock: each earlier entry's quantity
						// is subtracted. Example: with materials [A×3, A×2] and 4 A owned, entry 0
						// passes (4 ≥ 3) and entry 1 fails (4−3 = 1 < 2). An item the player lacks
						// counts as 0.
						for (int i = 0; i < myPet.SerialPetData.QualityData.MaterialList.Count; i++) {
							ItemData itemData = myPet.SerialPetData.QualityData.MaterialList [i];
							int itemCount = 0;
							if (player.itemDict.ContainsKey(itemData.Item_id)) {
								itemCount = player.itemDict [itemData.Item_id].ItemQTY;
								for (int j = 0; j < i; j++) {
									ItemData updateCountItem = myPet.SerialPetData.QualityData.MaterialList [j];
									if (updateCountItem.Item_id.Equals (itemData.Item_id)) {
										itemCount -= updateCountItem.ItemQTY;
									}
								}
							}
							
							if (itemCount < itemData.ItemQTY) {
								canQualityUp = false;
							}
						}
						
						// The first value of the quality requirement is the coin cost, checked
						// against the player's coins.
						if (ServerSetingDefaultValue.QualityRequirement [myPet.SerialPetData.QualityData.Id] [0] > MainGameController.RunningGame.playerInfo.CoinsAmount) {
							canQualityUp = false;
						}
					}
				}

				System.Action starUpTutorial = delegate() {
					if (canStarUp)
						GuideDialog.ShowGuideText (
							GuideDialog.GuideTexts_v2 ["901.1"], 
							guideTextPosition:GuideDialogPosition.Bottom, 
							didFinishedCloseHandler: () => {
                                GuideDialog.DismissGuideText();

                                control.TutorialControl.ShowFingerOnTarget(btn_starUp.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
									() => {
										control.TutorialControl.Hide(); 
									});
							});
				}; 
				
				System.Action qualityUpTutorial = delegate() {
					if (canQualityUp)
						GuideDialog.ShowGuideText (
							GuideDialog.GuideTexts_v2 ["902.1"], 
							guideTextPosition:GuideDialogPosition.Bottom, 
							didFinishedCloseHandler: () => {
								GuideDialog.DismissGuideText();

								control.TutorialControl.ShowFingerOnTarget(btnM.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly,
									() => {
										control.TutorialControl.Hide(); 
							});
						});
				}; 

				// 優先權：突破
				if (!isStarUpTutoFinished && !isQualityUpTutoFinished) {
					if (canStarUp) {
						starUpTutorial ();
					} else {
						qualityUpTutorial ();
					}
				} else if (!isStarUpTutoFinished) {
					starUpTutorial ();
				} else if (!isQualityUpTutoFinished) {
					qualityUpTutorial ();
				}
			}
		}
	}

	public void changeMode (DisplayMode mode)
	{
		// Compared before overwriting, so calling with the current mode leaves modeChanged false.
		modeChanged = this.mode != mode;
		this.mode = mode;
		switch (mode) {
		case DisplayMode.SummonedPet:
			btnR.gameObject.SetActive (true);
			btnL.gameObject.SetActive (true);
			btnM.gameObject.SetActive (true);
			btn_getWay.gameObject.SetActive (false);
			btn_cardView.gameObject.SetActive (true);
			btn_starUp.gameObject.SetActive (true);
			break;
		case DisplayMode.NonSummonPet:
			btnR.gameObject.SetActive (false);
			btnL.gameObject.SetActive (false);
			btnM.gameObject.SetActive (false);
			btn_getWay.gameObject.SetActive (true);
			btn_cardView.gameObject.SetActive (false);
			btn_starUp.gameObject.SetActive (false);
			break;
		case DisplayMode.OtherPlayersPet:
			btnR.gameObject.SetActive (false);
			btnL.gameObject.SetActive (false);
			btnM.gameObject.SetActive (false);
			btn_getWay.gameObject.SetActive (false);
			btn_cardView.gameObject.SetActive (false);
			btn_starUp.gameObject.SetActive (false);
			break;
		case DisplayMode.Summoning:
			btnR.gameObject.SetActive (false);
			btnL.gameObject.SetActive (false);
			btnM.gameObject.SetActive (false);
			btn_getWay.gameObject.SetActive (false);
			btn_cardView.gameObject.SetActive (true);
			btn_starUp.gameObject.SetActive (false);
			break;
		}
        // Summoning pages start in the full-screen nav bar mode; every other mode uses the single
        // nav bar.
        startupUIMode = (mode == DisplayMode.Summoning) ? NavBar.NavBarMode._6FullScreen : NavBar.NavBarMode.Single;
    }

	protected void onPetAnimationFinish (Pet sender, Spine.Event spineEvent)
	{
	}

	public override void WillBeBack ()
	{
		base.WillBeBack ();
		// Reloads the big texture that didDisappear unloaded.
		petLoader.LoadTex (string.Format ("/pets/Pet{0}/Pet{0}_Big.png", petID));
	}
	#endregion

	public override void willDisappear (bool isPageIn=false, PageControllerBase nextPage = null)
	{
		// The base class receives whether a next page exists as isPageIn, with no page object.
		base.willDisappear(nextPage != null, null);
		if (onPetDetailClose != null) {
			onPetDetailClose (myPet, hadUpdate);
		}
		// Tutorial used
		if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.Stage3Battle1 ||
			TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.Stage4Battle1 ||
			TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.Stage6Battle1) {
			MainSceneController.CheckTutorialFingerBottomBar();
		}
		// The chat button comes back only when the player belongs to a guild.
		NavBar.shardedNavBar.ShowChatButton(MainGameController.RunningGame.playerInfo.guildData != null, true);
	}

	#region Summon Section

	/// <summary>
	/// Enters full view without animation, then picks rarity text by defaultStar: 1, 2 and 3 map to
	/// the three text prefabs, and any other value shows no text.
	/// </summary>
	IEnumerator startSummoningProcedure ()
	{
		// Summon
		showCardView (true);
    
        string path = string.Empty;
		switch (myPet.defaultStar) {
		case 1:
			path = "Prefabs/Other/Text_Rare";
			break;
		case 2:
			path = "Prefabs/Other/Text_UltraRare";
			break;
		case 3:
			path = "Prefabs/Other/Text_SuperRare";
			break;
		}

		if (!string.IsNullOrEmpty (path)) {
			wordObj = Instantiate (Resources.Load (path)) as GameObject;
			// Yielding an object that isn't a yield instruction only waits one frame.
			yield return wordObj;

			wordObj.transform.parent = petBigSprite.transform;
			wordObj.transform.localScale = Vector3.one;
			wordObj.transform.localPosition = new Vector3 (0, 0, 0);

			// Render order 1000 draws the rarity text above the pet art and the page panels.
			Utility.ResetRenderOrder (wordObj, 1000);
		
			SkeletonAnimation skeAnim = wordObj.GetComponentInChildren<SkeletonAnimation> ();

			if (skeAnim != null) {
				skeAnim.state.SetAnimation (0, "Entry", false);
			}
		}
	}

	void endSummoning ()
	{
		// close card view

		closeCardView (true);

		// Destroy text
		wordObj.transform.parent = null;
		Destroy(wordObj);
	}

	#endregion

	#region Story Related
	public void OnClick_PetStory ()
	{
		// Ignored during layout animations or when the story is already open. In full view the
		// bottom bar is already hidden, so it isn't slid out again.
		if (!isAnimation && !story.isShow) {
			// 全螢幕模式時不收起下方資訊欄，只有普通詳細頁才收起
			if(!isFullView)
		        bottomUI.SlideOut();

			story.OnClick_PetStory();
		}
	}

	public void OnClick_CloseStory ()
	{
		// Always slides the bottom bar back in, even if it was hidden for full view.
		bottomUI.SlideIn ();
		story.OnClick_CloseStory ();
	}

	public override bool HandleHwBack ()
	{
		// The hardware back key first closes an open story and consumes the press; only otherwise
		// does it reach the base handler.
		if (story.isShow) {
			story.OnClick_CloseStory ();
			return true;
		} else {
			return base.HandleHwBack ();
		}
	}
	#endregion

}
