/*
 * Shows the player's profile popup and handles the actions started from it. Show builds the child
 * icons once through Init. It then fills the personal, guild, PvP, collection and battle-record
 * sections from the running game's player data and server settings, and plays the open tweens.
 * Hide reverses those tweens and waits for them to finish. Close, the leader-change flow and the
 * owning PlayerProfile's Hide are chained after Hide, so the popup finishes animating before
 * anything else opens. A fetched progression record is cached for the detail popup until the next
 * Hide clears it.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
public class ProfileInfo : MonoBehaviour
{
	public string leader = "";
	public string leaderLast = "";
	public PlayerProfile parent;
	public UIWidget popup;
	public TweenScale tweenScale;
	public TweenAlpha tweenAlpha;
	public UISprite black;
	[Header("Pensonal")]
	public UIWidget pensonal;
	public UILabel playerName;
	public UILabel playerUID;
	public UILabel playerRank;
	public UILabel playerVIP;
	public PetIconController_v2 leaderIcon;
	public UIButton btnChangeLeader;
	public UISprite expBar;
	public UILabel expPercent;
	[Header("Guild")]
	public UIWidget guild;
	public UILabel guildName;
	public UILabel guildRank;
	[Header("PVP")]
	public UIWidget pvp;
	public UISprite pvpRank;
	public UILabel pvpScore;
	public UISprite highestPvpRank;
	public UILabel highestPvpScore;
	public UISprite lastPvpRank;
	public UILabel lastPvpScore;
	public UILabel lastPvpRanking;
	public UIGrid pvpDefTeamGrid;
	public PetIconController_v2[] pvpDefTeamPetIcons;
	public GodIcon pvpDefTeamGodIcon;
	public UILabel progressionNameLabel;
	public UISprite progressionName;
	public UISprite progressionIcon;
	[Header("Battle Record")]
	public UIWidget battleRecord;
	public UILabel highestDamage;
	public UILabel highestCombo;
	[Header("Collect")]
	public UILabel collectPetsCount;
	public UISprite collectPetsBar;
	public UILabel collectGodsCount;
	public UISprite collectGodsBar;
	public UILabel collectMissionsCount;
	public UISprite collectMissionsBar;
	/// <summary>
	/// Reset to false by Show and set to true only when the leader-change flow opens the pet
	/// backpack.
	/// </summary>
	bool isClickChangeLeader = false;
	/// <summary>
	/// Cached response of the progression-record request, so repeated taps on the progression popup
	/// need only one request per opening.
	/// </summary>
	JSONNode _progressionRecord;
	/// <summary>
	/// Creates the leader icon plus four pet icons and one god icon for the defence team, all under
	/// pvpDefTeamGrid. The grid's Reposition then lays them out. Show runs this only while
	/// leaderIcon is still null, so the icons are built once per instance.
	/// </summary>
	void Init()
	{
		// leader
		GameObject go = Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab") as GameObject);
		go.transform.parent = pensonal.transform;
		go.transform.localPosition = new Vector3(-220, -90, 0);
		go.transform.localScale = new Vector3(1.1f, 1.1f, 1);
		leaderIcon = go.GetComponent<PetIconController_v2>();
		// Routes taps on the leader icon into the same handler as the leader button.
		leaderIcon._iconClicked = OnLeaderIconClick;
		
		// pvp
		pvpDefTeamPetIcons = new PetIconController_v2[4];
		for (int i = 0; i < pvpDefTeamPetIcons.Length; i++)
		{
			go = Instantiate(Resources.Load("Prefabs/Common/PetIconPrefab") as GameObject);
			go.transform.parent = pvpDefTeamGrid.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
			pvpDefTeamPetIcons[i] = go.GetComponent<PetIconController_v2>();
			go.name = "PetIcon_" + i;
			// The extra render order keeps the team icons drawn in the popup's layer order.
			Utility.AddRenderOrder(go, 2);
		}
		go = Instantiate(Resources.Load("Prefabs/Common/GodIconPrefab") as GameObject);
		go.transform.parent = pvpDefTeamGrid.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);
		pvpDefTeamGodIcon = go.GetComponent<GodIcon>();
		go.name = "PetIcon_4";
		Utility.AddRenderOrder(go, 2);

		pvpDefTeamGrid.Reposition();
	}
	
	public void Show()
	{
        // Lazy setup: the first Show builds the icons, and later calls reuse them.
        if (leaderIcon == null) { Init(); }
		isClickChangeLeader = false;
		ServerSettingManager serverSetting = ServerSettingManager.SharedManager;
		PlayerData playerData = MainGameController.RunningGame.playerInfo;
		playerName.text = playerData.PlayerName;
        playerUID.text = playerData.UserID;
		playerRank.text = playerData.Level.ToString();

		if (playerData.LeaderPetData != null)
		{
			GameEngine_Pet.PetSerializedData_v2 ld = playerData.LeaderPetData;
			leaderIcon.setupIcon(ld, PetIconController_v2.Mode.PetDetailIcon, false, true);
			// Remembers the serial id of the leader that was shown, or an empty string when there
			// is no leader.
			leaderLast = ld.SerialId;
		}
		else
		{
			leaderIcon.setupIcon(null, PetIconController_v2.Mode.Normal, false, true);
			leaderLast = "";
		}
		// The sprite names are built from the progression level; for example, level 3 gives
		// "VIP_Icon_3" and "VIP_Icon_3B".
		progressionIcon.spriteName = "VIP_Icon_"+playerData.progressionLevel;
		progressionName.spriteName = "VIP_Icon_"+playerData.progressionLevel+"B";
		
		//guild
		bool isInGuild = playerData.guildData != null && !string.IsNullOrEmpty(playerData.guildData.GuildId);
		guild.gameObject.SetActive(isInGuild);
		if (isInGuild)
		{
			guildName.text = "[612C01]" + playerData.guildData.GuildName + "[-]";
			guildRank.text = playerData.guildData.GuildRank.ToString();
			GuildData localGuildData = MainGameController.RunningGame.playerGuildData; 
			if (localGuildData != null)
			{
				TeamateData me = localGuildData.MemberList[playerData.UserID];
				// The position suffix is appended only for ranks above plain Member, as named by
				// Converter.GetGuildRankName.
				if (me != null && me.DataGuildMember.Position != GuildMemberData.GuildPos.Member)
				{
					guildName.text += "[796654](" + Converter.GetGuildRankName(me.DataGuildMember.Position) + ")[-]";
				}
			}
		}
		
		// pvp
		double scoreDbl = playerData.PvPInfo.ELOScore;
		if (scoreDbl.CompareTo(0) < 0)
			scoreDbl = 0;

        switch (Converter.EloScoreToRank(playerData.PvPInfo.ELOScore))
        {
            // The default label falls through to D, so NONE and any unlisted rank show the D
            // badge. The same mapping is repeated for the highest and last-season ranks below.
            default:
            case PvPData.ERank.NONE:
            case PvPData.ERank.D: pvpRank.spriteName = "PVPIcon_Back_D"; break;
            case PvPData.ERank.C: pvpRank.spriteName = "PVPIcon_Back_C"; break;
            case PvPData.ERank.B: pvpRank.spriteName = "PVPIcon_Back_B"; break;
            case PvPData.ERank.A: pvpRank.spriteName = "PVPIcon_Back_A"; break;
            case PvPData.ERank.S: pvpRank.spriteName = "PVPIcon_Back_S"; break;
        }
        // Floors the score for display; for example, 1234.9 shows "1234".
        pvpScore.text = Mathf.FloorToInt((float)playerData.PvPInfo.ELOScore).ToString();

		// The defence team is chosen by the team id in the player's local settings.
		PlayerBattleTeam playerPvpDefTeam = playerData.battleTeams[playerData.localSetting.PVP_DEF_TeamID];
		for (int i = 0; i < pvpDefTeamPetIcons.Length; i++)
		{
			// Slots past the end of PetList are hidden. For example, with 3 pets icons 0 to 2 are
			// shown and icon 3 is hidden.
			bool hasPet = i < playerPvpDefTeam.PetList.Count;
			pvpDefTeamPetIcons[i].gameObject.SetActive(hasPet);
			if (playerPvpDefTeam.PetList.Count > i)
			{
				pvpDefTeamPetIcons[i].setupIcon(playerPvpDefTeam.PetList[i], PetIconController_v2.Mode.PetDetailIcon, false);
			}
		}
		// Only the first god of the team is shown.
		if (playerPvpDefTeam.GodList != null && playerPvpDefTeam.GodList.Count > 0)
		{
			pvpDefTeamGodIcon.SetGodIcon(playerPvpDefTeam.GodList[0]);
			pvpDefTeamGodIcon.gameObject.SetActive(true);
		}
		else
		{
			pvpDefTeamGodIcon.gameObject.SetActive(false);
		}		

		// collection
		var localPetDict = ServerSettingManager.SharedManager.dict_AllPetBaseInfo;
		int collectedPets = 0;
		int totalPets = 0;
		foreach (KeyValuePair<string, GameEngine_Pet.CharacterBaseInfo_v2> pair in localPetDict)
		{
			GameEngine_Pet.CharacterBaseInfo_v2 petInfo = pair.Value;
			// Enemy entries are not counted in the total. A pet counts as collected when it has
			// serialized data whose star id is not -1.
			if (petInfo != null && !petInfo.is_enemy)
			{
				totalPets++;
				if (petInfo.SerialPetData != null && petInfo.SerialPetData.starData.ID != -1)
				{
					collectedPets++;
				}
			}
		}
		// InverseLerp gives a 0 to 1 fraction of the current level span. For example, base 1000,
		// next 1500 and exp 1200 give 0.4 and the label "200/500".
		float expProgress = Mathf.InverseLerp(playerData.CurrentLevelBaseExp, playerData.NextLevelBaseExp, playerData.ExpAmount);
		expBar.fillAmount = expProgress;
		expPercent.text = ((int)playerData.ExpAmount - playerData.CurrentLevelBaseExp) + "/" + (playerData.NextLevelBaseExp-playerData.CurrentLevelBaseExp);

		float petProgress = (float)collectedPets / (float)totalPets;
		petProgress = Mathf.Clamp01(petProgress);
		collectPetsCount.text = string.Format("[B3FF00FF]{0}[-]/{1}", collectedPets, totalPets);
		collectPetsBar.fillAmount = petProgress;

		var localGodDict = ServerSettingManager.SharedManager.dict_AllGodBaseInfo;
		int collectedGods = 0;
		int totalGods = 0;
		// The same counting rule as for pets is used, applied to the god table.
		foreach (KeyValuePair<string, GameEngine_Pet.GodBaseInfo> pair in localGodDict)
		{
			GameEngine_Pet.GodBaseInfo godBaseInfo = pair.Value;
			if (godBaseInfo != null && !godBaseInfo.is_enemy)
			{
				totalGods++;
				if (godBaseInfo.SerialGodData != null && godBaseInfo.SerialGodData.starData.Id != -1)
				{
					collectedGods++;
				}
			}
		}
		float godProgress = (float)collectedGods / (float)totalGods;
		godProgress = Mathf.Clamp01(godProgress);
		collectGodsCount.text = string.Format("[B3FF00FF]{0}[-]/{1}", collectedGods, totalGods);
		collectGodsBar.fillAmount = godProgress;

		// The total comes from server settings, and the collected count is the summed length of
		// every array nested two levels under battle_mission in the player meta.
		int totalMissions = serverSetting.battleMission;
		int collectedMissions = 0;
		foreach(KeyValuePair<string,JSONNode> kv in playerData.MetaNode["battle_mission"].JSONDict) 
		{
			foreach (KeyValuePair<string, JSONNode> keyvalue in kv.Value.JSONDict) 
			{
       			var arr = keyvalue.Value.AsArray;
				if (arr != null)
				{
					collectedMissions += arr.Count;
				}
			}
		}
		float missionProgress = (float) collectedMissions/ (float)totalMissions;
		missionProgress = Mathf.Clamp01(missionProgress);
		collectMissionsCount.text = string.Format("[B3FF00FF]{0}[-]/{1}", collectedMissions, totalMissions);
		collectMissionsBar.fillAmount = missionProgress;

		// battle record
		if (playerData.MetaNode != null)
		{
			var gameMeta = playerData.MetaNode["game_meta"];
			var pvpMeta = playerData.MetaNode["pvp_meta"];

			if (gameMeta != null)
			{
				highestDamage.text = gameMeta["highest_dmg"].Value;
				highestCombo.text = gameMeta["max_combo"].Value;
			}
			else
			{
				highestDamage.text = "0";
				highestCombo.text = "0";
			}

			if (pvpMeta != null)
			{
				// The rating is parsed as a double and truncated; for example, "1875.6" shows
				// "1875". A missing or empty value shows "0".
				if (pvpMeta["highest_rating"] != null && !string.IsNullOrEmpty(pvpMeta["highest_rating"].Value))
				{
					highestPvpScore.text = ((int)double.Parse(pvpMeta["highest_rating"].Value)).ToString();
				}
				else
				{
					highestPvpScore.text = "0";
				}
				
                switch (Converter.EloScoreToRank(pvpMeta["highest_rating"].AsDouble))
                {
                    default:
                    case PvPData.ERank.NONE:
                    case PvPData.ERank.D: highestPvpRank.spriteName = "PVPIcon_Back_D"; break;
                    case PvPData.ERank.C: highestPvpRank.spriteName = "PVPIcon_Back_C"; break;
                    case PvPData.ERank.B: highestPvpRank.spriteName = "PVPIcon_Back_B"; break;
                    case PvPData.ERank.A: highestPvpRank.spriteName = "PVPIcon_Back_A"; break;
                    case PvPData.ERank.S: highestPvpRank.spriteName = "PVPIcon_Back_S"; break;
                }
			}
			else
			{
				highestPvpScore.text = "0";
				highestPvpRank.spriteName = "PVPIcon_Back_D";
			}
		}
		lastPvpRanking.text = MainGameController.RunningGame.pvpLastSeasonRank.ToString();
		// The "0" format prints the last-season score with no decimals.
		lastPvpScore.text = MainGameController.RunningGame.pvpLastSeasonScore.ToString("0");
        switch (Converter.EloScoreToRank(MainGameController.RunningGame.pvpLastSeasonScore))
        {
            default:
            case PvPData.ERank.NONE:
            case PvPData.ERank.D: lastPvpRank.spriteName = "PVPIcon_Back_D"; break;
            case PvPData.ERank.C: lastPvpRank.spriteName = "PVPIcon_Back_C"; break;
            case PvPData.ERank.B: lastPvpRank.spriteName = "PVPIcon_Back_B"; break;
            case PvPData.ERank.A: lastPvpRank.spriteName = "PVPIcon_Back_A"; break;
            case PvPData.ERank.S: lastPvpRank.spriteName = "PVPIcon_Back_S"; break;
        }

        // The open tweens start before the object is activated, and Hide plays the same tweens in
        // reverse.
        tweenScale.PlayForward();
        tweenAlpha.PlayForward();
		gameObject.SetActive(true);
	}

    /// <summary>
    /// Waits for the close animation and then asks the owning profile to hide.
    /// </summary>
    public IEnumerator Close()
    {
        yield return StartCoroutine(Hide());
        parent.Hide();
    }

    /// <summary>
    /// Clears the cached progression record, so the next opening fetches a fresh one. It then
    /// reverses the tweens and waits for the alpha tween's duration plus 0.03 s. It does not
    /// deactivate the object itself.
    /// </summary>
    public IEnumerator Hide()
	{
		_progressionRecord = null;
        SoundManger.PlaySound(SoundManger.SoundEffectType.popup_close);
        tweenScale.PlayReverse();
        tweenAlpha.PlayReverse();
        yield return new WaitForSeconds(tweenAlpha.duration + 0.03f);
    }

    public void OnClick_Close()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);
        StartCoroutine(Close());
    }

    public void OnClick_Rename()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        parent.ShowRename();
    }

    /// <summary>
    /// Adapter that matches the icon callback signature.
    /// </summary>
    public void OnLeaderIconClick(PetIconController_v2 icon)
    {
        OnClick_Leader();
    }

    public void OnClick_Leader()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Below tutorial step 3 the leader change is refused, and a localized tip is formatted
        // with the stage name instead.
        if ((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() < 3)
        {
            string tip = string.Format(Localization.Get("tipsStringFormat_battle"), "《斯萊恩村落》第1話");
            Utility.ShwoErrorHUD(tip);
            return;
        }
        StartCoroutine(openPetPack());
    }

    /// <summary>
    /// Hides this popup first, then pushes the backpack page in single-pet mode. It hands the
    /// backpack a reference to this profile before the owning profile is hidden.
    /// </summary>
    public IEnumerator openPetPack()
    {
        isClickChangeLeader = true;
        yield return StartCoroutine(Hide());
        GameObject petPackageCollectionView = MainSceneController.Instance.GetSummonList();
        CharacterBackpackPage backpack = petPackageCollectionView.GetComponent<CharacterBackpackPage>();
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(backpack);
        backpack.profile = this;
        backpack.setupOnePetMode();
        // The profile is hidden directly, so the newly pushed backpack page is not popped.
        parent.Hide();//just close without pop.
    }

    public void OnClick_ItemPack()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
    }

    /// <summary>
    /// On a cache hit it opens the detail popup at once. Otherwise it requests the record, stores
    /// it and calls itself again, which then takes the cached branch. On failure only the loading
    /// indicator is hidden.
    /// </summary>
    public void ShowProgressPopup()
    {
        if (_progressionRecord != null)
        {
            var popup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Common/ProgressionDetailPopup") as GameObject, false);
            popup.GetComponent<ProgressionDetailPopupPage>().SetData(_progressionRecord);
        }
        else
        {
            // 打API取得升段記錄
            var request = new APIRequest(APIPath.GetUserProgressionRecord, NetworkHandler.HTTP_METHOD_GET, null);
            Utility.showLoadingIndicator(false, 0.5f);
            APIRequester.Instance.SendAPIRequestWithResponse(request,
                delegate(JSONNode responseJSONNode)
                {
                    Utility.hideHalfLoadingIndicator();
                    _progressionRecord = responseJSONNode;
                    ShowProgressPopup();
                }, 
                delegate(WWW www, APIError apiError) 
                {
                    Utility.hideHalfLoadingIndicator();
                });
        }
    }
}
