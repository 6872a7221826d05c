/*
 * Drives one team's panel in the team-arrangement menu. importTeamInfo fills the pet icons, the
 * teammate slot and the god banners from a PlayerBattleTeam, and UpdateIcons lays out the grid for
 * the current page mode. Clicking an icon or a banner opens a backpack or god-list page, and that
 * page's confirm callback returns to confirmPetSelection or confirmGodSelection. A god change for
 * a regular team is posted to the server and shown on the banners once the request succeeds; while
 * this object is inactive, the banner refresh waits behind _requireUpdateGod until OnEnable. Icon
 * drags become swaps in the team's pet list, and team changes are reported through onTeamUpdated
 * with a combat total from calculateTeamCombat.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

//This script act as a container of a team
public class TeamInfoContainer : MonoBehaviour
{
	[SerializeField]protected UISprite m_TeamPlate;
	[SerializeField]protected UILabel lb_teamID;
	[SerializeField]protected UISprite title_text;
	public UIGrid iconGrid;
	/// <summary>
	/// Slots 0 to 3 hold team pets; index 4, when present, is the teammate slot, which is active
	/// only in BattleWithTeamate mode.
	/// </summary>
	[SerializeField]private List<TeamPetIconController> petIconList;
	[SerializeField]private List<GodBannerController> godBannerList;
	
	#region DATA
	/// <summary>
	/// -1 until importTeamInfo assigns a team; otherwise a zero-based index into
	/// playerInfo.battleTeams, shown to the player and sent to the server as teamID + 1.
	/// </summary>
	public int teamID = -1;
	/// <summary>
	/// Indexed by selectIdx in iconClicked on the coop page; a false entry makes a click on that
	/// slot do nothing.
	/// </summary>
	public bool[] coopIsMyPet = new bool[4];

	protected PlayerBattleTeam teamData;
	protected TeamateData teamate;
	#endregion

	protected BlockSysGuide petTeamBlocker;
	protected BlockSysGuide godTeamBlocker;

	public bool inCoopPage = false;
	public List<string> coopPets = new List<string>();

	/// <summary>
	/// Set by UpdateIcons. It decides how clicks set up their pages, whether god changes go to the
	/// explore team or to the server, and whether PvP multipliers apply in calculateTeamCombat.
	/// </summary>
	private TeamArrangementPage.TeamPageMode mode;
	public bool isExploring;
	public GameObject prefabAddByGod;

	public string selectPet = string.Empty;
	public string selectGod = string.Empty;


	public int Width
	{
		get{
			// Read from the UIWidget on this object on every call.
			return gameObject.GetComponent<UIWidget>().width;
		}
	}
	
	public int Height
	{
		get{
			return gameObject.GetComponent<UIWidget>().height;
		}
	}
	
	public bool coopIsMyGod = false;
	public bool coopIsReady = false;

	public List<TeamPetIconController> PetIconList
	{
		get{ return petIconList; }
	}
	
	public List<GodBannerController> GodBannerList
	{
		get{ return godBannerList; }
	}

	void Start()
	{
		iconGrid.Reposition();
		// Wires every pet icon except the last one in the list, so with five icons the teammate
		// slot never opens the pet backpack.
		for(int i = 0; i < petIconList.Count - 1; ++i)
		{
			TeamPetIconController iconController = petIconList[i];
			iconController.onIconClicked = this.iconClicked;
		}
		
		foreach(GodBannerController godBannerController in godBannerList)
		{
			godBannerController.iconClicked = this.godBannerClicked;
		}
		
		// Swaps are reported only when a TeamSwapIconController sits on the same object.
		TeamSwapIconController swaper = GetComponent<TeamSwapIconController>();
		if(swaper != null)
		{
			swaper.OnItemSwaped = this.iconSwaped;
		}
	}

	void Update()
	{

	}

	void OnEnable()
	{
		// Set when a god change finished while this object was inactive; the banner refresh runs
		// here, once, on the next enable.
		if(_requireUpdateGod)
		{
			_requireUpdateGod = false;
			updateGodBanner();
		}
	}


	#region Icon Event Handle

	//id is like 0+ => the idx of the icon pressed else the the team he pressed(mode:Team)
	public int selectIdx;
	private bool _requireUpdateGod = false;

	protected void iconClicked(GameEngine_Pet.PetSerializedData_v2 sender)
	{
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		
		//prevent click while exploring
		if(isExploring)
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_blocked);
			return;
		}
		else
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter);
		}

		// Finds the clicked pet's slot by SerialId; if nothing matches, selectIdx ends at
		// petIconList.Count. A null sender leaves selectIdx at its previous value.
		if(sender != null)
		{
			selectIdx = 0;
			while(selectIdx < petIconList.Count)
			{
				if(petIconList[selectIdx].PetData != null && petIconList[selectIdx].PetData.SerialId == sender.SerialId)
				{
					break;
				}
				selectIdx ++;
			}
		}
		
		selectPet = string.Empty;

		// On the coop page the click is dropped once the player is ready, or when the slot is not
		// one of the player's own pets; otherwise the single-pet picker is opened.
		if(inCoopPage)
		{
			//Reject after ready for all mode
			if(coopIsReady)
				return;
			
			if(!coopIsMyPet[selectIdx] || sender == null)
				return;
		}
		
		// The backpack page is pushed first and configured afterwards; its confirmSelection
		// callback hands the chosen list to confirmPetSelection.
		GameObject summonListObj = MainSceneController.Instance.GetSummonList();
		CharacterBackpackPage characterBackpack = summonListObj.GetComponent<CharacterBackpackPage>();
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(characterBackpack, null, true);
		characterBackpack.teaminfo = this;
		characterBackpack.StartupUIMode = NavBar.shardedNavBar.UIMode;
		
		if(inCoopPage)
		{
			characterBackpack.setupOnePetMode(true);
		}
		else
		{
			// Outside the coop page the picker gets the current pet list (null when there is no
			// team data), the team index and flags for PvP and Explore modes.
			bool pvpMode = mode == TeamArrangementPage.TeamPageMode.PVP_attack || mode == TeamArrangementPage.TeamPageMode.PVP_deff;
			characterBackpack.setupTeamMode(teamData != null ? teamData.PetList : null, 
			                                teamID, 
			                                pvpMode,
			                                mode == TeamArrangementPage.TeamPageMode.Explore);
		}

		characterBackpack.confirmSelection = this.confirmPetSelection;
	}
	
	
	/// <summary>
	/// God selection waiting to be shown on the banners; set by confirmGodSelection and cleared by
	/// updateGodBanner once applied.
	/// </summary>
	private List<GameEngine_Pet.CharacterBaseInfo_v2> _bufferedSelectedUpdateList = null;

	protected void godBannerClicked(GodBannerController sender)
	{
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		
		//prevent click while exploring
		if(isExploring)
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_blocked);
			return;
		}

		// A locked banner, set when a TeamGodEdit blocker exists, only plays the blocked sound.
		if(sender.displayMode != GodBannerController.DisplayMode.TeamArrange_Locked)
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter);

			if(sender.GodData != null)
				Utility.Trace("Team:"+teamID+" Pet:["+sender.GodData.pet_id+". "+sender.GodData.Name+"] try to edit god");
			else
				Utility.Trace("Team:"+teamID+" Pet:[***** Null *****] try to edit god");
			
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter);
			
			// The team editor page passes false to GetGodList; every other mode passes true.
			bool canUseTeamGod = mode != TeamArrangementPage.TeamPageMode.TeamEditor;
			GameObject summonListObj = MainSceneController.Instance.GetGodList(canUseTeamGod);
			GodsPackPage godListPage =summonListObj.GetComponent<GodsPackPage>();
			godListPage.Mode = CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection;
			godListPage.isExploreTeamSelect = mode == TeamArrangementPage.TeamPageMode.Explore;
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(godListPage, null, true);
			godListPage.confirmSelection = this.confirmGodSelection;
		}
		else
		{
			SoundManger.PlaySound( SoundManger.SoundEffectType.btn_blocked);
		}
	}

	protected void confirmPetSelection(List<GameEngine_Pet.CharacterBaseInfo_v2> selectedPetDatalist = null)
	{
		Utility.Trace("Team Updated: [ID:"+teamID+" teamCount:"+selectedPetDatalist.Count+", teamate:"+(teamate == null ? "null" : "["+teamate.LeaderPetData.pet_id+". "+teamate.LeaderPetData.Name));
		
		// Icons change only while the panel is active; when it is inactive, the selection is not
		// shown and onTeamUpdated is not raised.
		if(gameObject.activeInHierarchy)
		{
			for(int i=0;i<petIconList.Count;++i)
			{
				TeamPetIconController iconController = petIconList[i];
				TeamDragDropItem dragItem = iconController.GetComponent<TeamDragDropItem>();
				
				// Slots past the end of the selection become empty and lose dragging. A selected
				// entry with null SerialPetData leaves its icon as it was but still enables
				// dragging.
				bool isEmptyIcon = i >= selectedPetDatalist.Count;
				if(!isEmptyIcon)
				{
					GameEngine_Pet.CharacterBaseInfo_v2 petData = selectedPetDatalist[i];
					if(petData.SerialPetData != null)
						iconController.setupIcon(petData.SerialPetData, null, true);
				}
				else
				{
					iconController.setupIcon(null, null, true);
				}
				
				if(dragItem != null)
				{
					dragItem.enabled = !isEmptyIcon;
				}
			}
			
			//If exist...process the teamate
			if(petIconList.Count >= 5)
			{
				if(teamate != null)
					petIconList[4].setupIcon(teamate.LeaderPetData, null, true);
				else
					petIconList[4].setupIcon(null, null, true);
			}
			
			//Calculate team combat
			if(onTeamUpdated != null)
			{
				onTeamUpdated(calculateTeamCombat());
			}
		}
	}
	
	protected void confirmGodSelection(List<GameEngine_Pet.CharacterBaseInfo_v2> selectedGodDatalist = null)
	{
		Utility.Trace("Team Updated: [ID:"+teamID+" teamCount:"+selectedGodDatalist.Count+", teamate:"+(teamate == null ? "null" : "["+teamate.LeaderPetData.pet_id+". "+teamate.LeaderPetData.Name));
	
		// Buffered so updateGodBanner can apply it now or, if the panel is inactive, later from
		// OnEnable.
		_bufferedSelectedUpdateList = selectedGodDatalist;
		
		if(_bufferedSelectedUpdateList != null)
		{
			PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
			
			//探索队伍的神装处理
			if(mode == TeamArrangementPage.TeamPageMode.Explore)
			{
				// Explore teams keep their gods on ExploreTeamArrangementPage.instance.exploreTeam
				// and are changed locally, with no server request.
				ExploreTeamArrangementPage.instance.exploreTeam.GodList = new List<GameEngine_Pet.GodSerializedData>();
				foreach(var v in selectedGodDatalist)
				{
					ExploreTeamArrangementPage.instance.exploreTeam.GodList = new List<GameEngine_Pet.GodSerializedData>();
					ExploreTeamArrangementPage.instance.exploreTeam.GodList.Add(v.SerialGodData);
				}
				
				if(gameObject.activeInHierarchy)
				{
					updateGodBanner();
				}
				else
				{
					_requireUpdateGod = true;
				}
			}
			else
			{
				//配置队伍
				if(teamID >= 0 && teamID < playerInfo.battleTeams.Count)
				{
					//检查是否有修改
					bool godUpdated = (selectedGodDatalist.Count != godBannerList.Count);
					// Differing counts mean a change; otherwise each slot is compared by pet_id,
					// and a null on either side counts as a change. Example: banners holding A and
					// B against a selection of A and B cause an early return.
					if(!godUpdated)
					{
						for(int i=0; i<godBannerList.Count; i++)
						{
							godUpdated |= (godBannerList[i].GodData == null
											|| selectedGodDatalist[i].SerialGodData == null
											|| godBannerList[i].GodData.SerialGodData == null
											|| godBannerList[i].GodData.SerialGodData.pet_id != selectedGodDatalist[i].SerialGodData.pet_id);
						}
					}
					
					// With no change, the method returns before selectGod is set and leaves the
					// banners untouched.
					if(!godUpdated)
						return;
					
					List<string> selectedGodSerialList = new List<string>();
					foreach(var v in selectedGodDatalist)
					{
						selectedGodSerialList.Add(v.pet_id);
					}
					
					//更新队伍处理
					System.Collections.Hashtable sPara = new System.Collections.Hashtable();
					// The server takes a one-based team number, so team index 0 is sent as 1.
					sPara.Add("team_id", teamID+1);
					
					List<string> pet_god_team = new List<string>();
					foreach(var id in selectedGodSerialList)
					{
						pet_god_team.Add(id);
					}
					sPara.Add("pet_god_team", pet_god_team);
					
					APIRequest request = new APIRequest(APIPath.UpdateGodTeam, NetworkHandler.HTTP_METHOD_POST, sPara);
					Utility.showLoadingIndicator(false, 1f-0.5f);//show=false
					// The banners are not refreshed here; onUpdateGodTeamSuccess applies the
					// buffered list, and the failure handler only logs and hides the loading
					// indicator.
					APIRequester.Instance.SendAPIRequestWithResponse(request, onUpdateGodTeamSuccess, onUpdateGodTeamFailWithRetryAction, 15, 30);
				}
				
				// Runs even when teamID is out of range and no request was sent; First() throws if
				// the selection is empty.
				selectGod = selectedGodDatalist.First().pet_id;
			}
		}
	}
	
	protected void onUpdateGodTeamSuccess(SimpleJSON.JSONNode responseJSONNode)
	{
		// Applies the buffered gods now, or defers them to OnEnable when the panel is hidden.
		if(gameObject.activeInHierarchy)
		{
			updateGodBanner();
		}
		else
		{
			_requireUpdateGod = true;
		}
		
		Utility.hideHalfLoadingIndicator();
		
		//主动上阵神装教学
		TutorialStepID currentTutorial = TutorialManager.CurrentTutorial.CurrentTutorialStep();
		// During the GodPetAddTeam tutorial step, the step is reported with a true value. When
		// that call answers, a guide text is shown, and dismissing it hands over to the bottom-bar
		// tutorial finger.
		if(currentTutorial == TutorialStepID.GodPetAddTeam)
		{
			Utility.showLoadingIndicator(false, 1f-0.5f);//show=false
			TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.GodPetAddTeam, true.ToString(),
			                                                delegate(bool success) {
																Utility.hideHalfLoadingIndicator();
																GuideDialog.ShowGuideText(GuideDialog.GuideTexts_v2["PetGodEdit.1"], GuideDialogPosition.Bottom, delegate {
																	GuideDialog.DismissGuideText();
																	MainSceneController.CheckTutorialFingerBottomBar();
																});
															} );
		}
	}
	
	/// <summary>
	/// Static, so it touches no instance state: the buffered list and the banners stay as they
	/// were.
	/// </summary>
	protected static void onUpdateGodTeamFailWithRetryAction(WWW www, APIError apiError)
	{
		Utility.Trace("Update god team fail!!!!!");
		
		Utility.hideHalfLoadingIndicator();
	}

	private void updateGodBanner()
	{
		// Does nothing unless confirmGodSelection buffered a list; clearing the buffer at the end
		// makes each selection apply only once.
		if(_bufferedSelectedUpdateList != null)
		{
			Utility.showLoadingIndicator(false, 1f-0.5f);//show=false
			// battleTeams[teamID] is read even in Explore mode before being replaced, so teamID
			// must be a valid index there too.
			PlayerBattleTeam team = MainGameController.RunningGame.playerInfo.battleTeams[teamID];
			if(mode == TeamArrangementPage.TeamPageMode.Explore)
			{
				team = ExploreTeamArrangementPage.instance.exploreTeam;
			}
			
			// The team's god list and every banner are reset first, then refilled in order. Entry
			// i goes to banner i, so the buffer must not be longer than godBannerList. Entries
			// with null SerialGodData are skipped, and their banner stays in Add mode.
			team.GodList.Clear();
			foreach(GodBannerController banner in godBannerList)
			{
				banner.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Add);
			}
			
			for(int i = 0; i < _bufferedSelectedUpdateList.Count; ++i)
			{
				GameEngine_Pet.CharacterBaseInfo_v2 godInfo = _bufferedSelectedUpdateList[i];
				GodBannerController banner = godBannerList[i];
				if(godInfo.SerialGodData != null)
				{
					team.GodList.Add(godInfo.SerialGodData);
					banner.importGodData(godInfo.SerialGodData, GodBannerController.DisplayMode.TeamArrange_ShowInfo);
				}
			}
			
			//Calculate team combat
			if(onTeamUpdated != null)
			{
				onTeamUpdated(calculateTeamCombat());
			}
			
			_bufferedSelectedUpdateList = null;
			Utility.hideHalfLoadingIndicator();
		}
	}
	#endregion
	
	//配队界面英雄图标的状态Mode调整
	public void UpdateIcons(TeamArrangementPage.TeamPageMode mode)
	{
		this.mode = mode;
		// Modes without a teammate hide the last icon and show pet textures uncropped in 148-unit
		// cells. Modes not listed here, such as Explore, keep the previous cell width and crop.
		if(mode == TeamArrangementPage.TeamPageMode.TeamEditor || mode == TeamArrangementPage.TeamPageMode.PVP_attack || 
		   mode == TeamArrangementPage.TeamPageMode.PVP_deff || mode == TeamArrangementPage.TeamPageMode.BattleWithoutTeamate)
		{
			//非Teamate模式
			iconGrid.cellWidth = 148;
			petIconList[petIconList.Count-1].gameObject.SetActive(false);	
			foreach(var icon in petIconList)
			{
				icon.pet2DTexture.uvRect = new Rect(0,0,1,1);
			}
		}
		else if(mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate)
		{
			// With a teammate the icons share narrower 118.4-unit cells, and each texture shows
			// the middle 79% of its width, from 0.105 to 0.895.
			iconGrid.cellWidth = 118.4f;
			foreach(var icon in petIconList)
			{
				icon.pet2DTexture.uvRect = new Rect(0.105f,0f,0.79f,1);
			}
		}
		
		foreach(var icon in petIconList)
		{
			icon.setupMode(mode);
		}
		
		// Alphabetic sorting makes the grid order the icons by object name before repositioning.
		iconGrid.sorting = UIGrid.Sorting.Alphabetic;
		iconGrid.Reposition();
		
		foreach(var o in petIconList)
		{
			UIWidget widget = o.GetComponent<UIWidget>();
			// After the grid moves the icons, their anchored children are told to recompute;
			// objects with no receiver are ignored.
			widget.gameObject.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public IEnumerator importTeamInfo(int teamID, PlayerBattleTeam teamData, TeamArrangementPage.TeamPageMode mode, 
	                                  TeamateData teamate = null, bool middle = false, bool first = false)
	{
		// show is true when a different team is loaded; in that case the last setupIcon argument
		// is false unless first is set.
		bool show = (this.teamID != teamID);
		isTeamSwaped = false;
		
		this.teamData = teamData;
		this.teamID  = teamID;
		this.teamate = teamate;
		
		// Localized label with "@num" replaced by the one-based team number, so team 0 shows 1.
		this.lb_teamID.text = Localization.Get("teamIndex").Replace("@num", (teamID + 1).ToString());
		// Only the first god is handed to the icons, and First() requires a non-empty GodList.
		GameEngine_Pet.GodSerializedData god = teamData.GodList.First();
		
		bool pvpMode = mode == TeamArrangementPage.TeamPageMode.PVP_attack || mode == TeamArrangementPage.TeamPageMode.PVP_deff;
		
		//Update team icon
		for(int i = 0; i <=4; ++i)
		{
			if(i >= petIconList.Count)
			{
				break;
			}
			
			TeamPetIconController iconController = petIconList[i];
			GameEngine_Pet.PetSerializedData_v2 petData = null;

			bool isOccupied = false;
			if(i == 4)//Last is teamate position，not a pet position
			{
				// The teammate icon is active only in BattleWithTeamate mode, and it is filled
				// only when teamate is given.
				bool isTeamateMode = mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate;
				iconController.gameObject.SetActive(isTeamateMode);

				if(isTeamateMode)
				{
					if(teamate != null)
					{
						iconController.disableEffect = !middle;
						iconController.InPvPMode = pvpMode;
						iconController.setupIcon(teamate.LeaderPetData, god, !show || first);
						isOccupied = true;
					}
				}
			}
			else
			{
				// Slots beyond the team's pet list get null and end up as empty icons.
				if(i < teamData.PetList.Count)
				{
					petData = teamData.PetList[i];
				}

				iconController.disableEffect = !middle;
				iconController.InPvPMode = pvpMode;
				iconController.setupIcon(petData, god, !show || first);
				isOccupied = petData != null;
			}

			//Team Drag List Item
			TeamDragDropItem dragItem = iconController.GetComponent<TeamDragDropItem>();
			// Only occupied pet slots 0 to 3 can be dragged; the teammate slot never can. Every
			// icon must carry a TeamDragDropItem here.
			dragItem.enabled = (i < 4) && isOccupied;
				
			if(!isOccupied){
				iconController.setupIcon(null, null, true);	//Empty Icon
			}
		}

		// Stores mode and lays out the grid after the icons have their data.
		UpdateIcons(mode);

		//Update god banner
		for(int i = 0; i < godBannerList.Count; ++ i)
		{
			GodBannerController banner = godBannerList[i];
			if(teamData.GodList != null && i < teamData.GodList.Count)
			{
				GameEngine_Pet.GodSerializedData godData = teamData.GodList[i];
				banner.importGodData(godData, GodBannerController.DisplayMode.TeamArrange_ShowInfo);
			}
			else
			{
				banner.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Add);
			}
		}

		petTeamBlocker = null; 
		// Blockers come from the game's blocked-system table. A TeamGodEdit entry locks every
		// banner, overriding the gods just shown, so banner clicks only play the blocked sound.
		if(MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.TeamPetEdit))
		{
			petTeamBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.TeamPetEdit];
		}

		godTeamBlocker = null; 
		if(MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.TeamGodEdit))
		{
			godTeamBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.TeamGodEdit];

			foreach(GodBannerController banner in godBannerList)
			{
				banner.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Locked);
			}
		}

		// The coroutine finishes at the end of the frame, so a caller that yields on it resumes
		// after the frame has rendered.
		yield return new WaitForEndOfFrame();
	}
	
	public delegate void TeamUpdatedDelegate(TeamCombatPower combat);
	public delegate void TeamSwapedDelegate(int changeTeamID);
	
	/// <summary>
	/// Raised with the new combat total after a pet or god selection is applied.
	/// </summary>
	public TeamUpdatedDelegate onTeamUpdated;
	/// <summary>
	/// Raised with teamID after a swap, before the swap animation runs.
	/// </summary>
	public TeamSwapedDelegate onTeamSwaped;

	public TeamCombatPower calculateTeamCombat()
	{
		// Only the first banner's god adds bonuses, so godBannerList must not be empty.
		GodBannerController godCtrl = godBannerList.First();
		GameEngine_Pet.GodSerializedData godData = godCtrl.GodData != null ? godCtrl.GodData.SerialGodData : null;
		
		// PvP multipliers apply only when Config.teamEditorPvp is on and the mode is PVP_attack or
		// PVP_deff.
		bool pvpBoost = Config.teamEditorPvp && (mode == TeamArrangementPage.TeamPageMode.PVP_attack ||
											 mode == TeamArrangementPage.TeamPageMode.PVP_deff);
		
		int addGodHp = 0;
		int addGodAtk = 0;
		int addGodRhp = 0;
		
		if(godData != null)
		{
			float godPercent = Config.godInTeamPercent;
			if(Config.godHPInTeam)
			{
				// Each enabled stat adds floor(god stat × godInTeamPercent) to every pet counted.
				// Example: FullHP 1000 with a percent of 0.1 adds 100 HP per pet.
				addGodHp = Mathf.FloorToInt(godData.FullHP * godPercent);
			}
			if(Config.godATKInTeam)
			{
				addGodAtk = Mathf.FloorToInt(godData.Attack * godPercent);
        	}
			if(Config.godRecoverInTeam)
			{
          		addGodRhp = Mathf.FloorToInt(godData.RecoveryHP * godPercent);
        	}
		}
		
		int red = 0, blue = 0, green = 0, yellow = 0, purple = 0, hp=0,rev=0;
		
		// Adds one pet: the god bonus first, then the PvP multiplier with flooring. Example:
		// Attack 500 plus a god bonus of 50 with pvpAtkMultiple 1.5 gives floor(825) = 825.
		Action<GameEngine_Pet.PetSerializedData_v2> petInfoHandle = delegate(GameEngine_Pet.PetSerializedData_v2 pet)
		{
			int atk = pet.Attack + addGodAtk;
			int currHp = pet.FullHP + addGodHp;
			int currRhp = pet.RecoveryHP + addGodRhp;

			if(pvpBoost)
			{
				atk = Mathf.FloorToInt(atk * Config.pvpAtkMultiple); 
			}
			if(pvpBoost)
			{
				currHp = Mathf.FloorToInt(currHp * Config.pvpHpMultiple); 
			}
			if(pvpBoost)
			{
				currRhp = Mathf.FloorToInt(currRhp * Config.pvpRhpMultiple); 
			}

			// Attack counts once toward every color listed in PropertyList, so a pet with red and
			// blue properties adds its attack to both; other IDs are ignored. HP and recovery are
			// summed once per pet.
			foreach(var prop in pet.PropertyList)
			{
				BlockType type = (BlockType)prop.ID;
				switch(type)
				{
				case BlockType.COLOR_RED :
					red += atk;
					break;
				case BlockType.COLOR_BLUE :
					blue += atk;
					break;
				case BlockType.COLOR_GREEN :
					green += atk;
					break;
				case BlockType.COLOR_YELLOW :
					yellow += atk;
					break;
				case BlockType.COLOR_DARK :
					purple += atk;
					break;
				default:
					break;
				}
			}
			
			hp += currHp;
			rev += currRhp;
		};
		
		// Null slots in the pet list are skipped; the teammate's leader is counted like a team
		// member.
		foreach(GameEngine_Pet.PetSerializedData_v2 pet in teamData.PetList)
		{
			if(pet != null)
			{
				petInfoHandle(pet);
			}
		}
		
		if(teamate != null && teamate.LeaderPetData != null)
		{
			petInfoHandle(teamate.LeaderPetData);
		}
		
		TeamCombatPower combat = new TeamCombatPower(){
			Property1 = red,
			Property2 = blue,
			Property3 = green,
			Property4 = yellow,
			Property5 = purple,
			HP = hp,
			RHP = rev
		};
		
		return combat;
	}

	public void TeamPlateVisible(bool value)
	{
		m_TeamPlate.gameObject.SetActive(value);
		return;
	}
	
	#region Icon Swap Handle
	
	protected void iconSwaped(int a, int b)
	{
		// Runs the swap as a coroutine so the animation can wait.
		StartCoroutine(swapIcon(a,b));
	}

	/// <summary>
	/// Set when a swap changes the pet list; reset by importTeamInfo.
	/// </summary>
	bool isTeamSwaped = false;

	IEnumerator swapIcon(int a, int b)
	{
		// Both indices must be below the icon count and the pet-list length; otherwise the drag
		// does nothing.
		bool validSwap = (Mathf.Max(a,b) < petIconList.Count)
						&& (Mathf.Max(a,b) < teamData.PetList.Count);
		if(validSwap)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
			PlayerData player = MainGameController.RunningGame.playerInfo;
			// The swap is written to the player's battleTeams entry for teamID.
			List<GameEngine_Pet.PetSerializedData_v2> teamPetList = player.battleTeams[this.teamID].PetList;
			GameEngine_Pet.PetSerializedData_v2 tempData = teamPetList[a];
			teamPetList[a] = teamPetList[b];
			teamPetList[b] = tempData;
			isTeamSwaped = true;
			
			//Update team if the team member changed
			if(onTeamSwaped != null)
			{
				onTeamSwaped(teamID);
			}

			Vector3 aOriginPos = petIconList[a].transform.localPosition;
			Vector3 bOriginPos = petIconList[b].transform.localPosition;

			// Each icon slides to the other's position over 0.2 s, and the 0.25 s wait lets the
			// slide finish.
			CommonMethod.moveTo(petIconList[a].gameObject, petIconList[b].transform.localPosition, 0.2f);
			CommonMethod.moveTo(petIconList[b].gameObject, petIconList[a].transform.localPosition, 0.2f);
			
			yield return new WaitForSeconds(0.25f);

			//Move Target Back
			petIconList[a].transform.localPosition = aOriginPos;
			petIconList[b].transform.localPosition = bOriginPos;

			petIconList[a].setupIcon(teamData.PetList[a], null, true);
			petIconList[b].setupIcon(teamData.PetList[b], null, true);
		}
	}
	#endregion
}
