/*
 * Fills one battle selection cell from BattleObj and the player's saved data, and runs the unlock
 * and raid actions that start from that cell. Start sets the labels, the stage icon, up to four
 * reward icons, the mission crowns and descriptions, the Clear or New badge and the lock state. It
 * also counts the cleared missions in numOfCown, which UpdateRaidButtonStatus then uses to set
 * canRaid and canRaid10. Unlock and raid both go from a click to a confirm dialog, then an API
 * POST, then a success callback. The callback deducts the key or ticket locally and fires the
 * refresh delegates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class BattleSelectionCell : MonoBehaviour
{
	/// <summary>
	/// Picks which of DetailContainerObj and MissionContainerObj SwitchDisplayMode shows; the field
	/// starts as Detail, matching what Start turns on.
	/// </summary>
	public enum DisplayMode
	{
		Detail,
		Mission
	}

    public delegate void OnSelectedDelgate (GameObject sender);
	/// <summary>
	/// Called by OnCellSelected with this cell's GameObject; while it is null, a click does
	/// nothing, not even the sound.
	/// </summary>
	public OnSelectedDelgate OnSelected;
	/// <summary>
	/// Indexed in mission order together with MissionCrowns and MissionDescLabels, so each list
	/// needs at least as many entries as BattleObj.Meta.Missions.
	/// </summary>
	public List<UISprite> Crowns = new List<UISprite>();
	/// <summary>
	/// Start stops adding icons once this list holds four, so entries already assigned here reduce
	/// how many are created.
	/// </summary>
	public List<RewardIconController> rewardIcons = new List<RewardIconController>();
	[SerializeField]
	private UISprite stageSprite;
    public UILabel NumberLabel;
	public UILabel NameLabel;
	public UILabel ApCostLabel;
	public UILabel WavesLabel;
	public UILabel CountLabel;
	public UILabel CountTitleLabel;
	public UIGrid TreasureBoxesGrid;
	public UI2DSprite IconSprite;
	public UILabel  StageType;
	public UIGrid rewardGrid;

	public UIButton AddCountButton;
	public GameObject DetailContainerObj;
	public GameObject MissionContainerObj;
	public List<UISprite> MissionCrowns = new List<UISprite>();
	public List<UILabel> MissionDescLabels = new List<UILabel>();
	public GameEngine_Battle.BattleObject BattleObj;
	public UISprite m_LockSprite;
    public UISprite m_KeySprite;
	public UILabel m_KeyLabel;

	public UIButton battleButton;
	public UIButton raidOneButton;
	public UIButton raidTenButton;
	public UI2DSprite ticketSprite1;
	public UI2DSprite ticketSprite2;
	public GameObject raidResultPopupPrefab;

	public delegate void UpdateRaidTicketDisplay();
	/// <summary>
	/// Invoked at the end of OnRaidSuccessCallback, after the ticket has been deducted.
	/// </summary>
	public UpdateRaidTicketDisplay updateRaidTicketDisplay;

	public delegate void UupdateKeyDisplay();
	/// <summary>
	/// Invoked at the end of OnUnlockSuccessCallback, after the key has been deducted.
	/// </summary>
	public UupdateKeyDisplay updateKeyDisplay;

	/// <summary>
	/// When false, UpdateRaidButtonStatus leaves canRaid and canRaid10 false, so both raid clicks
	/// only show the warning.
	/// </summary>
	public bool hasRaidFunction = false;
	DataEventBattle _dEBattle;
	/// <summary>
	/// Holds the pulsing tween on the New badge, so it can be turned off when the badge is reset.
	/// </summary>
	TweenScale ts;
	private DisplayMode _mode;
	private bool canRaid = false;
	private bool canRaid10 = false;
	/// <summary>
	/// Number of this battle's missions found cleared in the player's battle_mission data; set only
	/// in Start.
	/// </summary>
	int numOfCown = 0;
	/// <summary>
	/// Set by ShowRaidComfirmPopup and read later by OnRaidSuccessCallback to deduct the same
	/// number of tickets.
	/// </summary>
	int raidTicketCost = 0;

	void Start()
	{
		DetailContainerObj.SetActive(true);
		MissionContainerObj.SetActive(false);
		m_LockSprite.gameObject.SetActive(false);

		if (ticketSprite1 != null) {
			ticketSprite1.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(
				    ServerSettingManager.SharedManager.dict_AllItemBaseInfo["9004004"].ItemIconPath, true);	
		}
		if (ticketSprite2 != null) {
			ticketSprite2.sprite2D = ticketSprite1.sprite2D;
		}

		if (BattleObj != null)
		{
			Utility.Log("Icon file Path: " + BattleObj.Meta.iconPath);
			NameLabel.text = BattleObj.BattleName;
			ApCostLabel.text = BattleObj.Meta.ApCost.ToString();
			WavesLabel.text = BattleObj.WaveCount.ToString();
            NumberLabel.text = BattleObj.BattleNumber;

			// The default icon and type name are chosen only if no sprite is already assigned, so
			// a preset icon also keeps the existing StageType text.
			if (IconSprite.sprite2D == null)
			{
				string icon = string.Empty;
				string name = string.Empty;
				// Any type not listed, including an empty one, falls into the story branch.
				switch (BattleObj.ssType)
				{
				case "story":
				default:
					icon = "/battle/StoryIcon.png";
					name = "故事";
					break;
				case "coop":
				case "guild_coop":
					icon = "/battle/CoopIcon.png";
					name = "協力";
					break;
				case "normal":
				case "elite":
					icon = "/battle/EliteIcon.png";
					name = "精英";
					break;
				
					case "evo":
					icon = "/battle/EvoIcon.png";
					name = "進階";
					break;
					
				}
				IconSprite.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(icon,true );
				StageType.text = name;
			}
			
			// A DailyEntering of 0 means no daily limit; a stage that needs unlocking shows blank
			// try counters in that case.
			if(BattleObj.Meta.DailyEntering == 0)
			{
				if(BattleObj.Meta.NeedUnlock)
				{
					CountTitleLabel.text =  string.Empty;
					CountLabel.text = string.Empty;
				}
				else
				{
				CountTitleLabel.text = Localization.Get("numberOfTries") + ":";
				CountLabel.text = Localization.Get("noLimit");
				}
			}
			else
			{
				CountTitleLabel.text = Localization.Get("numberOfTries") + ":";
				// Shows the tries left today. With DailyEntering 3: BattleCount 4 gives count 1
				// and "2/3"; BattleCount 6 gives count 0 and "3/3"; BattleCount 0 also gives
				// "3/3".
				int count = BattleObj.BattleCount % BattleObj.Meta.DailyEntering;

				if ( BattleObj.BattleCount >= BattleObj.Meta.DailyEntering && count == 0 )
					CountLabel.text = BattleObj.Meta.DailyEntering + "/" + BattleObj.Meta.DailyEntering;
				else
					CountLabel.text = ( ( BattleObj.Meta.DailyEntering - count ) + "/" + BattleObj.Meta.DailyEntering );
			}
			
			int i = 0;
			// i counts every pool entry, so icon names follow the position in the pool even after
			// the four-icon cap is reached.
			foreach (KeyValuePair<string, RewardData> reward in BattleObj.Meta.RewardsPool)
			{
				if (rewardIcons.Count < 4)
				{					
					RewardIconController _rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
					_rewardIcon.SetupRewardData(reward.Value);
					_rewardIcon.transform.parent = rewardGrid.transform;
					_rewardIcon.transform.localScale = new Vector3(.6f, .6f, .6f);
					_rewardIcon.name = "RewardIcon_" + i.ToString();
					// Places the icons above the number label so the cell's own widgets don't hide
					// them.
					_rewardIcon.setDepth(NumberLabel.depth + 5);
					rewardIcons.Add(_rewardIcon);
				}
				
				i++;
			}
			
			rewardGrid.Reposition();

            //Refresh battle Mission Cleared status
			int missionCounter = 0;
			
			PlayerData _me = MainGameController.RunningGame.playerInfo;
			
			// Hides the crowns past the number of missions; crowns for missions not cleared stay
			// visible with their current sprite.
			for (int crowdSetting = 0; crowdSetting < Crowns.Count; crowdSetting++)
			{
				Crowns[crowdSetting].gameObject.SetActive(BattleObj.Meta.Missions.Count > crowdSetting);
			}
            
			JSONArray missionClearedArray = null;
            // Each group under battle_mission maps battle ids to arrays of cleared mission serial
            // ids. The break only leaves the inner loop, so a later group with the same battle id
            // overwrites the match.
            foreach (var battleMissionData in _me.MetaNode["battle_mission"].JSONDict)
			{
				foreach (var battleMission in battleMissionData.Value.JSONDict)
				{
					if (battleMission.Key == BattleObj.BattleId)
					{
						missionClearedArray = battleMission.Value.AsArray;
						break;
					}
				}
			}
			
			foreach (GameEngine_Battle.BattleMission battleMissionData in BattleObj.Meta.Missions)
			{
				#region =============== load and settings Mission clear status =================
				if (missionClearedArray !=null)
				{
					foreach (JSONNode missionId in missionClearedArray)
					{
						// Compares the stored string value with the mission's SerialId; the inner
						// break keeps a mission from being counted twice.
						if (missionId.Value == battleMissionData.SerialId)
						{
							// To change cell sprite display
							Crowns[missionCounter].spriteName = "Crown_On";

							// To change page sprite display
							MissionCrowns[missionCounter].spriteName = "Crown_On";
							numOfCown ++;
							break;
						}
					}
				}
				#endregion
				
				// The description text comes from the system config's battle_mission_setting,
				// looked up by MissionId.
				MissionDescLabels[missionCounter].text = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"][battleMissionData.MissionId]["description"].Value;
				missionCounter++;
			}


			// The badge is reset, with its tween stopped and its scale restored, before the Clear
			// and New checks decide whether to show it.
			stageSprite.gameObject.SetActive(false);

			if(ts != null)
				ts.enabled = false;

			stageSprite.transform.localScale = Vector3.one;

			// Clear needs every mission cleared and at least one mission, so a stage with no
			// missions never shows it.
			if(numOfCown == BattleObj.Meta.Missions.Count && BattleObj.Meta.Missions.Count > 0)
			{
				stageSprite.gameObject.SetActive(true);
				stageSprite.spriteName = "Clear";
			}
			
			// The check runs after Clear, so a battle the player has not completed shows the
			// pulsing New badge in its place.
			if(!_me.IsCompleteBattle(BattleObj.BattleId))
			{
					stageSprite.gameObject.SetActive(true);
					stageSprite.spriteName = "New";

					ts = CommonMethod.scaleTo(stageSprite.gameObject,EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE,EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE_TWEEN_DURATION,0f,UITweener.Style.PingPong,UITweener.Method.EaseOut,null);
					ts.enabled = true;
			}
		
			// Must run after the crown loop, because it compares numOfCown with the mission count.
			UpdateRaidButtonStatus();
			if (BattleObj.Meta.NeedUnlock) 
			{                        
				if (MainGameController.RunningGame.playerInfo.DataEventBattleList.ContainsKey(BattleObj.BattleId))
				{
					_dEBattle = MainGameController.RunningGame.playerInfo.DataEventBattleList[BattleObj.BattleId];
				}
					// The lock shows when the player has no event entry for this battle, or when
					// that entry reports it as locked.
					m_LockSprite.gameObject.SetActive(_dEBattle != null? _dEBattle.IsLocked:true);
				
				// The key sprite name is "key" followed by the KeyType enum's integer value.
				m_KeySprite.spriteName = "key" + ((int)BattleObj.Meta.KeyType);
				m_KeyLabel.text = "x " + BattleObj.Meta.KeyAmount;
				
			}


		}
	
	}

	/// <summary>
	/// Example: 5 tickets with all missions cleared gives canRaid true and canRaid10 false, because
	/// ten raids need at least 10 tickets. With zero missions, numOfCown 0 equals the count, so the
	/// ticket count alone decides. Disabled buttons are only greyed out; the click handlers check
	/// the flags.
	/// </summary>
	public void UpdateRaidButtonStatus()
	{
		if (hasRaidFunction)
		{
			int raidTiket = (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("9004004"))?
				MainGameController.RunningGame.playerInfo.itemDict["9004004"].ItemQTY : 0;
			
			canRaid = (raidTiket > 0)
				&& (numOfCown == BattleObj.Meta.Missions.Count);
			canRaid10 = (raidTiket > 9)
				&& (numOfCown == BattleObj.Meta.Missions.Count);
			
			raidOneButton.GetComponent<UISprite>().color = canRaid? 
				Color.white: new Color(.5f, .5f, .5f, 1);
			raidTenButton.GetComponent<UISprite>().color = canRaid10? 
				Color.white: new Color(.5f, .5f, .5f, 1);
		}
	}

	/// <summary>
	/// Waits 0.2 s, scales the badge back to full size over 0.3 s, then waits another 1.2 s.
	/// </summary>
	private IEnumerator stageSpriteAnimation()
	{
		yield return new WaitForSeconds(0.2f);
		CommonMethod.scaleTo(stageSprite.gameObject,Vector3.one,0.3f,0f,UITweener.Style.Once,UITweener.Method.Linear,null);
		yield return new WaitForSeconds(1.2f);
	}
	
	public void SwitchDisplayMode()
	{
		if (_mode == DisplayMode.Detail)
		{
			_mode = DisplayMode.Mission;
			DetailContainerObj.SetActive(false);
			MissionContainerObj.SetActive(true);
		}
		else
		{
			_mode = DisplayMode.Detail;
			DetailContainerObj.SetActive(true);
			MissionContainerObj.SetActive(false);
		}
	}
	
	public void OnCellSelected()
	{
        if (OnSelected != null)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			OnSelected.Invoke(gameObject);
		}
	}
	
	/// <summary>
	/// Builds the key cost (KeyID × KeyAmount) so the confirm dialog can show it.
	/// </summary>
	public void OnLockedCellClicked()
	{
		RewardData rewardData = new RewardData();
		rewardData.RewardType = RewardType.Item;
		rewardData.AssetId = BattleObj.Meta.KeyID;
		rewardData.Value = BattleObj.Meta.KeyAmount;

		Utility.ShowConfirmUnlockDialog(Localization.Get("unlockMsg"), 
		                                Localization.Get("unlock"), rewardData, OnConfirmUnlockClicked);
	}
	
	private void OnConfirmUnlockClicked()
	{
		Hashtable postData = new Hashtable();
		postData.Add("battle_id", BattleObj.BattleId);
		APIRequest.APICall(APIPath.UnlockBattle, NetworkHandler.HTTP_METHOD_POST, postData, OnUnlockSuccessCallback);
	}

	/// <summary>
	/// Called after the server accepts the unlock. It hides the lock and deducts the keys locally,
	/// and if the clock tower tutorial step isn't done yet, points the tutorial finger at the
	/// battle button.
	/// </summary>
	private void OnUnlockSuccessCallback(JSONNode response)
	{
        m_LockSprite.gameObject.SetActive(false);
		MainGameController.RunningGame.playerInfo.ReduceAsset(RewardType.Item, 
		                                                      BattleObj.Meta.KeyID, 
		                                                      BattleObj.Meta.KeyAmount);

		SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
		StartCoroutine(AnimationManager.PlayLevelUpAnimation(gameObject.transform, .1f, Vector3.zero, 2000));

		if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.StageClockTowerBattle1).AsBool())
		{
			PagesManager pagesManager = MainGameController.RunningGame.pageManager;
			pagesManager.TutorialControl.ShowFingerOnTarget(battleButton.GetComponent<UIWidget>(),
			                                                TutorialManager.TutorialMode.Forcibly,
			                                                delegate(){pagesManager.TutorialControl.Hide();},
			                                                false);	
		}

		if (updateKeyDisplay != null)
			updateKeyDisplay();
	}

	/// <summary>
	/// After the ticket check, CheckAPBeforeBattle handles AP. The popup opens only if the player's
	/// AP covers the cost once its callback runs.
	/// </summary>
	public void OnRaidOneTimeClick()
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		if (!canRaid)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("raidWarnig"), 2.0f, "eb3b1e", 10002);
			return;
		}
		int needAP = BattleObj.Meta.ApCost;
		CheckAPBeforeBattle checkAP = gameObject.AddMissingComponent<CheckAPBeforeBattle>();
		checkAP.CheckAP(needAP, ()=>
		{               
			if (me.APAmount >= needAP) ShowRaidComfirmPopup(false);                                                           
		});
		
	}
	
	public void OnRaidTenTimeClick()
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		if (!canRaid10)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("raidWarnig"), 2.0f, "eb3b1e", 10002);
			return;
		}
		
		// Ten raids cost ten times the stage's AP; for example, ApCost 6 needs 60.
		int needAP = BattleObj.Meta.ApCost * 10;
		CheckAPBeforeBattle checkAP = gameObject.AddMissingComponent<CheckAPBeforeBattle>();
		checkAP.CheckAP(needAP, ()=>
		{               
			if (me.APAmount >= needAP) ShowRaidComfirmPopup(true);                                                           
		});
	}

	public void ShowRaidComfirmPopup(bool isMulti = false)
	{
		RewardData ticket = new RewardData();
		ticket.RewardType = RewardType.Item;
		ticket.AssetId = "9004004";
		// The cost is kept in raidTicketCost so the success callback deducts the same amount the
		// dialog showed.
		raidTicketCost = ticket.Value = (isMulti ? 10 : 1);
		
		Utility.ShowConfirmUnlockDialog(Localization.Get("raidMsg").Replace("@num", raidTicketCost.ToString()), 
		                                Localization.Get("raid"), ticket, ()=>OnConfirmRaidClicked(isMulti));
	}
	
	private void OnConfirmRaidClicked(bool isMulti = false)
	{
		Hashtable postData = new Hashtable();
		postData.Add("battle_id", BattleObj.BattleId);
		// The server reads multi as 1 for ten raids and 0 for one.
		postData.Add("multi", (isMulti ? 1 : 0));
		APIRequest.APICall(APIPath.BattleRaid, NetworkHandler.HTTP_METHOD_POST, 
		                   postData, OnRaidSuccessCallback);
	}
	
	/// <summary>
	/// Shows the server's raid result, deducts the tickets locally and recomputes the raid buttons.
	/// It then refreshes the pet quality page if one is open with pet data, and finally calls the
	/// ticket display delegate.
	/// </summary>
	private void OnRaidSuccessCallback(JSONNode response)
	{
		GameObject raidResultPopup = CommonMethod.ShowPopUpPage(raidResultPopupPrefab, false);
		if (raidResultPopup.GetComponent<RaidResultPopup>() != null)
		{
			raidResultPopup.GetComponent<RaidResultPopup>().InitPage();
			raidResultPopup.GetComponent<RaidResultPopup>().SetData(response);
		}

		MainGameController.RunningGame.playerInfo.ReduceAsset(RewardType.Item, "9004004", raidTicketCost);
		UpdateRaidButtonStatus();

		if (PetQualityPage.instance != null && PetQualityPage.instance.PetData != null)
		    PetQualityPage.instance.setupPetData(PetQualityPage.instance.PetData);
		
		if (updateRaidTicketDisplay != null)
			updateRaidTicketDisplay();
	}
}
