/*
 * Holds one player's account state parsed from server JSON and answers questions about it, such as
 * assets, sign-in, free draw, guild, event time windows and completed battles. A non-null node
 * given to the constructor goes through SetUserProfile, then SetPlayerInfo, which fills
 * currencies, AP, friend limits, guild, teams and meta, and raises OnUpdateInfo at its end. Pets
 * and gods are loaded separately by SetPetList and SetGodPetList. SetPlayerInfo passes PetList and
 * GodPetList, as they stand at that moment, to each PlayerBattleTeam it builds. TeamateData reuses
 * the same parsing for other players and then classifies them as friend or not friend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;
using UI.Interface;

#region class PlayerData

public class PlayerData : PlayerBasicInfo
{
	/// <summary>
	/// SetUserProfile sets Owner. The TeamateData override then replaces it with Friend or
	/// NotFriend.
	/// </summary>
	public enum PlayerDataType
	{
		Owner,
		Friend,
		NotFriend,
	}
	
	/// <summary>
	/// Keeps NotFriend when the constructor gets a null node, because SetUserProfile is then never
	/// called.
	/// </summary>
	public PlayerDataType playerType = PlayerDataType.NotFriend;

    /// <summary>
    /// SetUserProfile loads this by userID. TeamateData resets it to null, and UploadPvpDefKizuna
    /// reads PVP_DEF_TeamID from it.
    /// </summary>
    public LocalSetting localSetting;
    /// <summary>
    /// A null node leaves every field at its default. The call to the virtual SetUserProfile runs
    /// the TeamateData override when one is being built. C# runs TeamateData's field initializers
    /// before this base constructor, so the values the override assigns are not reset afterwards.
    /// </summary>
    public PlayerData(JSONNode dataNode = null)
        : base(dataNode)
    {
        if (dataNode != null)
        {
            SetUserProfile(dataNode);
        }
    }

    public delegate void OnUpdateInfoDelegate();
	/// <summary>
	/// Invoked as the last step of every SetPlayerInfo call, after all fields and the AP
	/// notification are updated.
	/// </summary>
	public OnUpdateInfoDelegate OnUpdateInfo;

    /// <summary>
    /// Rebuilt by SetPlayerInfo only when both pet_teams and pet_god_teams are present.
    /// UploadPvpDefKizuna indexes into it with localSetting.PVP_DEF_TeamID.
    /// </summary>
    public List<PlayerBattleTeam> battleTeams = new List<PlayerBattleTeam>();

	public enum PlayerBattleMode
	{
		Story,
		FreeMisson,
		SevenDayMisson,
		PVP_ATK,
		PVP_DEF,
	}
	public PlayerBattleMode currentBattleMode;
	
	public string AccountId;

	public int CoinsAmount;
	public int GemsAmount;
	public int SuccinctStoneAmount;
	public long ExpAmount;
	public int HonorCrystalAmout;

	public int Level;

    /// <summary>
    /// Keyed by SerialId. SetPetList fills it, and PetIdMap is derived from it.
    /// </summary>
    public Dictionary<string, PetSerializedData_v2> PetList = new Dictionary<string, PetSerializedData_v2>();
	/// <summary>
	/// Keyed by pet_id, not by serial. SetGodPetList fills it.
	/// </summary>
	public Dictionary<string, GodSerializedData> GodPetList = new Dictionary<string, GodSerializedData>();
	
	// PetSerializedData_v2.pet_id => PetSerializedData_v2.SerialId
	public Dictionary<string, string> PetIdMap = new Dictionary<string, string>();

	// State of the AP.
	public int APAmount;
	public int APMaxLimit;
	public long APLastTime;
	
	public int PetTeamCostLimit;
	public int FriendLimit;
    public int CurrentFriendCount;
    public int FamilyLimit;

    public int GuildCoin;

    /// <summary>
    /// Compared with Utility.CurrentUnixTime after adding 86400 in NextFreeDraw, so it must use the
    /// same unit as that call.
    /// </summary>
    public long LastFreeDrawTime = 0; // For free draw

    public int Explore_refresh_count;
    public int CurrentLevelBaseExp;
    public int NextLevelBaseExp;

    //PvP
    private PvPData m_PvPInfo;


    public Dictionary<string, ItemData> itemDict = new Dictionary<string, ItemData>();


    public Dictionary<int, MailData> MailList = new Dictionary<int, MailData>();
    public Dictionary<int, List<RewardData>> MailAttachments = new Dictionary<int, List<RewardData>>();

    public Dictionary<int, QuestData> AchievementList = new Dictionary<int, QuestData>();
    public Dictionary<int, QuestData> EventQuestList = new Dictionary<int, QuestData>();
    public Dictionary<int, QuestData> DailyQuestList = new Dictionary<int, QuestData>();

    public Dictionary<string, DataEventStage> DataEventStageList = new Dictionary<string, DataEventStage>();
    public Dictionary<string, DataEventBattle> DataEventBattleList = new Dictionary<string, DataEventBattle>();

    public Dictionary<string, Timeslot> stageTimeslots = new Dictionary<string, Timeslot>();
    public Dictionary<string, Timeslot> battleTimeslots = new Dictionary<string, Timeslot>();


    //Guild
	public int GuildManpower
    {
        // Reads guildData directly, so guildData must not be null when this is read.
        get { return guildData.ManPower; }
	}

	const int APNotifyId = 1;
	const int BPNotifyId = 2;

	public int dailyAPPurchaseTimes;
	public int progressionLevel;

    public GuildMemberData DataGuildMember;
    public int GuildContribution;
	public int SelectedTeamIndex;
	public int SelectedGodTeamIndex;
	public int SelectedGodPetIndexInTeam;
	public TeamateData selectedTeamateData;

    protected PetSerializedData_v2 leaderPetData;

    public PetSerializedData_v2 LeaderPetData
    {
        get { return leaderPetData; }
        set { leaderPetData = value; }
    }

    public uint allLevelMissionStatus1;
    public uint allLevelMissionStatus2;

    public bool CoopRoomWaitingReady = false;

	/// <summary>
	/// A default placeholder until a last_login_time value arrives. SetPlayerInfo then replaces it
	/// with a parsed value marked as UTC.
	/// </summary>
	private DateTime _lastLoginTime = new DateTime(2016, 1, 1, 12, 0, 0);
	public DateTime LastLoginTime
    {
		get { return _lastLoginTime; }
	}

    #region Battle
    #endregion
    public JSONNode MetaNode;
	private List<string> _completeBattleID = new List<string>();
	/// <summary>
	/// Built lazily from MetaNode["completed_battle_id"]: the keys whose entry has completed set to
	/// true. The list is re-parsed on every read while the cache is null or empty, and a non-empty
	/// cache is not refreshed when MetaNode changes. MetaNode must be non-null when this is read.
	/// </summary>
	public List<string> completeBattleID {
		get {
			if( _completeBattleID == null || _completeBattleID.Count == 0 ){
				if( this.MetaNode["completed_battle_id"] != null ){
					_completeBattleID = new List<string>();
					if( this.MetaNode["completed_battle_id"] != null && !this.MetaNode["completed_battle_id"].Value.Equals( "null" ) ){
						foreach( var item in MetaNode["completed_battle_id"].JSONDict ){
							if ( item.Value["completed"].AsBool ) {
								_completeBattleID.Add( item.Key );
							}
						}
					}
				}
			}
			return _completeBattleID;
		}
		set {
			// Replaces the cache. Assigning null or an empty list makes the next read parse
			// MetaNode again.
			_completeBattleID = value;
		}
	}
	/// <summary>
	/// Linear search through completeBattleID, so the first read may also trigger the lazy parse.
	/// </summary>
	public bool IsCompleteBattle( string battleId ){
		return !( this.completeBattleID.IndexOf( battleId ) == -1 );
	}
    public int totalMP;

    // Device infomation from platform manager
    protected string deviceUID;
    
	public bool guildFlag;
    /// <summary>
    /// Set-once value: an assignment is stored only while the current value is null or empty, and
    /// later ones are traced and dropped. clearUserData does not reset this field.
    /// </summary>
    public string DeviceUID {
		get {
			return deviceUID;
		}
		set {
            if (deviceUID == null || deviceUID.Equals(string.Empty))
            {
                deviceUID = value;
            }
			else
			{
				Utility.Trace("[Warning]");
			}
		}
	}
	
	protected string userToken = string.Empty;
	/// <summary>
	/// Set-once, like DeviceUID. clearUserData empties it, so a new token can then be stored.
	/// </summary>
	public string UserToken {
		get {
			return userToken;
		}
		set {
            if (userToken == null || userToken.Equals(string.Empty))
            {
                userToken = value;
            }
			else
			{
				Utility.Trace("[Warning]");
			}
		}
	}

    protected string serverPrefix;

    /// <summary>
    /// Set-once as well, and emptied by clearUserData.
    /// </summary>
    public string ServerPrefix
    {
        get { return serverPrefix; }
        set
        {
            if (serverPrefix == null || serverPrefix.Equals(string.Empty))
            {
                serverPrefix = value;
            }
            else
            {
                Utility.Trace("[Warning]");
            }
        }
    }
    public GuildData guildData;

    /// <summary>
    /// Returns an empty string when there is no guildData. SetPlayerInfo relies on this to tell
    /// whether a guild exists.
    /// </summary>
    public string GuildId
    {
		get
        {
			if (guildData != null)
            {
                return guildData.GuildId;
			}
			else
			{
				return string.Empty;
			}
		}
	}

    /// <summary>
    /// Falls back to the localized "noGuild" text when there is no guild or its name is empty.
    /// </summary>
    public string GuildName
    {
        get
        {
            if (guildData == null || string.IsNullOrEmpty(guildData.GuildName))
            {
                return Localization.Get("noGuild");
            }
            return guildData.GuildName;
        }
        // guildData must be non-null before this is assigned.
        set {
            guildData.GuildName = value;
        }
    }

	/// <summary>
	/// Created on first access, so SetPvPInfo can write to it without a null check.
	/// </summary>
	public PvPData PvPInfo
    {
        get
        {
            if (m_PvPInfo == null)
            {
                m_PvPInfo = new PvPData();
            }
            return m_PvPInfo;
        }
    }

    public int m_PvPRefillCount;

    /// <summary>
    /// Uses &gt;=, so a limit of 0 with 0 friends already counts as reached.
    /// </summary>
    public bool FrdLimitReached
    {
        get
        {
            return CurrentFriendCount >= FriendLimit;
        }
	}

	
	public DateTime? lastSignIn;

	
	public SignInRecord playerDailySignInRecord;
	
    /// <summary>
    /// Compares today's midnight with lastSignIn. If lastSignIn is yesterday at 23:00, the gap is 1
    /// hour and the result is false. If it is yesterday at 00:00, the gap is exactly 1 day and the
    /// result is true. A null lastSignIn always counts as due.
    /// </summary>
    public bool IsSignInDue()
    {
        if (lastSignIn == null)
        {
            return true;
        }
        return (DateTime.Today - lastSignIn.Value).CompareTo(TimeSpan.FromDays(1)) >= 0;
    }


    /// <summary>
    /// The guide counts as finished only when meta holds a positive current_chapter_id. A null
    /// MetaNode means not finished.
    /// </summary>
    public bool IsUserGuideFinished()
    {
        return MetaNode != null && MetaNode["current_chapter_id"] != null && MetaNode["current_chapter_id"].AsInt > 0;
    }
	
	/// <summary>
	/// Required keys are read without checks, while optional ones are guarded by null tests and
	/// keep their previous value when absent. The order matters: leaderPetSerial is stored here for
	/// a later SetPetList, the guild is imported before the guild_* overrides, and OnUpdateInfo
	/// fires last.
	/// </summary>
	public virtual void SetPlayerInfo(JSONNode dataNode)
	{
		
		Explore_refresh_count = dataNode["explore_refresh_count"].AsInt;

		// AccountId is empty only before the first load. This flag keeps the initial gem balance
		// from being reported as a gain.
		bool isFirstUpdate = string.IsNullOrEmpty( AccountId );
		int oldGems = GemsAmount;

		AccountId = dataNode["acc_id"].Value;
		this.userID = dataNode["user_id"].Value;
		PlayerName = dataNode["display_name"].Value;
		Level = dataNode["lv"].AsInt;
		ExpAmount = dataNode["exp"].AsLong;
		CoinsAmount = dataNode["coins"].AsInt;
        GemsAmount = dataNode["gems"].AsInt;
        SuccinctStoneAmount = dataNode["succinct_stone"].AsInt;
		
		APAmount = dataNode["ap"].AsInt;
		APMaxLimit = dataNode["ap_limit"].AsInt;
		APLastTime = dataNode["ap_last_used_time"].AsLong;
		
		
		CurrentLevelBaseExp = dataNode["current_lv_base_exp"].AsInt;
		NextLevelBaseExp = dataNode["next_lv_base_exp"].AsInt;
		
		PetTeamCostLimit = dataNode["pet_team_cost"].AsInt;
		FriendLimit = dataNode["fd_limit"].AsInt;
		CurrentFriendCount = dataNode["fd_amount"].AsInt;
        FamilyLimit = dataNode["family_limit"].AsInt;

        if (dataNode["guild_point"] != null)
        {
            GuildCoin = dataNode["guild_point"].AsInt;
        }
		
		if (dataNode["exploits"] != null)
        {
            HonorCrystalAmout = dataNode["exploits"].AsInt;
        }

        // A missing free_draw_time resets the value to 0. CanFreeDraw is then true once the
        // current time reaches 86400.
        if (dataNode["free_draw_time"] != null)
        {
            LastFreeDrawTime = dataNode["free_draw_time"].AsLong;
        }
        else
        {
            LastFreeDrawTime = 0;
        }

        if (dataNode["ready"] != null)
        {
            CoopRoomWaitingReady = dataNode["ready"].AsBool;
        }

        // Reports only increases after the first load. For example, an old value of 100 and a new
        // value of 130 report 30, while a drop to 90 reports nothing.
        if( !isFirstUpdate && GemsAmount > oldGems ) {
			GA.GotStone( (GemsAmount - oldGems) );
		}
		
		dailyAPPurchaseTimes = dataNode["purchase_ap_count"].AsInt;
		progressionLevel = dataNode["progression_lv"].AsInt;

		// SetPetList compares each pet's SerialId with this value to pick leaderPetData, so this
		// value should be set before pets are loaded.
		leaderPetSerial = dataNode["leader_pet_serial"].Value;
		
		if (dataNode["pvp_info"] != null)
		{
			SetPvPInfo(dataNode["pvp_info"]);
		}

        guildFlag = false;

        // Records whether a guild existed before the import below. GuildId is non-empty only when
        // guildData exists, so this effectively tests whether guildData is non-null.
        if (guildData == null && GuildId == string.Empty)
        {
            guildFlag = false;
        }
        else
        {
            guildFlag = true;
        }

        // Replaces guildData. The guild_id, guild_name and manpower writes further down expect it
        // to be non-null whenever those keys are present.
        guildData = GuildDataManager.Manager.ImportGuildData(dataNode["guild_info"]);

        // After this block, guildFlag is true only when there was no guild before the import and
        // there is one after it. In every other case it ends false.
        if (guildFlag == false)
        {
            if (guildData != null || GuildId != string.Empty)
            {
                guildFlag = true;
				// The nav bar's guild checks start only for the running game's own player and only
				// when a nav bar exists, so parsing another player's data does not trigger them.
				if((NavBar.shardedNavBar != null)&&(MainGameController.RunningGame.playerInfo != null)&&(MainGameController.RunningGame.playerInfo.userID == this.userID))
				{
					NavBar.shardedNavBar.CheckGuildRequestSign();
					NavBar.shardedNavBar.StartCoroutine(NavBar.shardedNavBar.getNewMessageLoop());
				}
            }
		}
		else
		{
			guildFlag = false;
		}
		
        AssignGuildMemberData(dataNode["guild_info"]);
		
        if (dataNode["guild_id"] != null)
        {
            guildData.GuildId = (string)dataNode["guild_id"];
        }
		
		if (dataNode["guild_name"] != null)
        {
            guildData.GuildName = dataNode["guild_name"].Value;
        }
		
		if (dataNode["manpower"] != null)
        {
            guildData.ManPower = dataNode["manpower"].AsInt;
		}
		
		if (dataNode["contribution"] != null)
        {
            GuildContribution = dataNode["contribution"].AsInt;
        }
		
        // A leader_pet object here sets leaderPetData directly. A later SetPetList can replace it
        // when a pet's serial matches leaderPetSerial.
        if (dataNode["leader_pet"] != null && dataNode["leader_pet"].AsObject!=null)
        {
            leaderPetData = new PetSerializedData_v2(dataNode["leader_pet"]);
        }
		
		if (dataNode["pet_teams"] != null && dataNode["pet_god_teams"] != null)
        {
            battleTeams.Clear();
            // Teams are paired by index, and the count is the shorter of the two arrays. For
            // example, 5 pet teams and 3 god teams give 3 battleTeams.
            for (int i = 0; i < dataNode["pet_teams"].AsArray.Count && i < dataNode["pet_god_teams"].AsArray.Count; i++)
            {
                JSONNode petTeamNode = dataNode["pet_teams"].AsArray[i];
                JSONNode godPetTeamNode = dataNode["pet_god_teams"].AsArray[i];

                PlayerBattleTeam playerBattleTeam = new PlayerBattleTeam(petTeamNode, godPetTeamNode, PetList, GodPetList);
                battleTeams.Add(playerBattleTeam);
            }
		}

        // When meta is absent, the previous MetaNode is kept, and completeBattleID does not
        // refresh a cache that is already filled.
        if (dataNode["meta"] != null)
        {
            MetaNode = dataNode["meta"];
		}
		
        if (dataNode["last_login_time"] != null)
        {
            // Requires exactly the yyyy-MM-dd HH:mm:ss format under invariant culture. Any other
            // format makes ParseExact throw FormatException.
            DateTime getDate = DateTime.ParseExact(dataNode["last_login_time"].Value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            _lastLoginTime = DateTime.SpecifyKind(getDate, System.DateTimeKind.Utc);
        }

		
		NM.ScheduleAP();//host ap notification
		
		///Broad cast Info is updated
		if (OnUpdateInfo != null)
		{
			OnUpdateInfo();
		}
    }

    /// <summary>
    /// Marks the player as Owner and loads local settings with the userID held before SetPlayerInfo
    /// runs, because SetPlayerInfo assigns user_id afterwards. totalMP is fixed at 1000 here.
    /// </summary>
    public virtual void SetUserProfile( JSONNode dataNode ) {
        playerType = PlayerDataType.Owner;
        localSetting = LocalSetting.MyLocalSetting( this.userID );
        totalMP = 1000;
        SetPlayerInfo( dataNode );
    }
		   

    #region PlayerInfo

    #region "PvPInfo"
    
    /// <summary>
    /// Each key is optional, and an absent one keeps the previous PvP value. Here "lv" is the PvP
    /// group, not the player level.
    /// </summary>
    public void SetPvPInfo(JSONNode dataNode)
    {
        if (dataNode != null)
        {
            if (dataNode["elo_score"] != null)
            {
                PvPInfo.ELOScore = dataNode["elo_score"].AsDouble;
            }
            if (dataNode["ranking"] != null)
            {
                PvPInfo.PVPRanking = dataNode["ranking"].AsInt;
            }
            if (dataNode["lv"] != null)
            {
                PvPInfo.pvpGroup = dataNode["lv"].AsInt;
            }
            if (dataNode["pvp"] != null)
            {
                PvPInfo.ChallengeRemain = dataNode["pvp"].AsInt;
            }
            if (dataNode["pvp_limit"] != null)
            {
                PvPInfo.ChallengeLimit = dataNode["pvp_limit"].AsInt;
            }

            if (dataNode["pvp_refill_count"] != null)
            {
                m_PvPRefillCount = dataNode["pvp_refill_count"].AsInt;
            }
        }
    }
    #endregion

    #region Pets
   
	public string leaderPetSerial = string.Empty;

    /// <summary>
    /// Skips everything when the node is null or holds the literal text "null". Otherwise it clears
    /// PetList and the pet detail page's petID, then rebuilds PetList from the array. PetIdMap is
    /// rebuilt from the result, and the pet inspector prompts are rechecked at the end.
    /// </summary>
    public void SetPetList(JSONNode responseJSONNodeList)
    {
        if (responseJSONNodeList != null && !responseJSONNodeList.Value.Equals("null"))
        {
            PetList.Clear();
			
			if( MainSceneController.Instance != null && MainSceneController.Instance.petDetail != null )
            {
                PetDetailPage_v2 pdPage = MainSceneController.Instance.petDetail.GetComponent<PetDetailPage_v2>();
                pdPage.petID = string.Empty;
            }
            foreach (JSONNode petNode in responseJSONNodeList.AsArray)
            {
                PetSerializedData_v2 petData = new PetSerializedData_v2(petNode);
				// Keeps only pets that have star data and whose pet_id exists in the shared base
				// info. All other pets are dropped silently.
				if( petData.starData != null && ServerSettingManager.SharedManager.dict_AllPetBaseInfo.ContainsKey(petData.pet_id))
				{
					// Only pets owned by the running game's player overwrite the shared base info
					// entry, so loading another player's list leaves that entry as it was.
					if(MainGameController.RunningGame.playerInfo.UserID == petData.UserID){
                        ServerSettingManager.SharedManager.dict_AllPetBaseInfo[petData.pet_id] = petData;
					}
					if(petData.starData.ID != -1)
	                {
	                    petData.QualityData.MaterialList = PetQualityMaterialGenerator.GeneratePetQualityMaterials(petData);
	                    // The indexer overwrites a pet with a repeated SerialId. Only pets on this
	                    // branch get quality materials and can become the leader.
	                    PetList[petData.SerialId] = petData;
	                    if( petData.SerialId == leaderPetSerial )
	                    {
	                        leaderPetData = petData;
	                    }
	                }
					else if( petData.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[petData.rarity][-1].PetSpiritNeeded)
					{
						PetList.Add(petData.SerialId, petData);
					}
				}				
            }
			// update petidmap
            PetIdMap.Clear();
            // If two pets share a pet_id, the map ends up holding whichever serial comes last in
            // PetList's enumeration.
            foreach (KeyValuePair<string, PetSerializedData_v2> data in PetList)
            {
                PetIdMap[data.Value.pet_id] = data.Key;
            }
			
            MainGameController.RunningGame.petInspector.checkPrompts();
        }
    }
    #endregion

    #region Gods
    /// <summary>
    /// A null or literal "null" node is skipped. An empty array also returns early, before the
    /// clear, so the previous GodPetList stays and no prompt check runs.
    /// </summary>
    public void SetGodPetList(JSONNode responseJSONNodeList)
    {
        if (responseJSONNodeList != null && !(responseJSONNodeList.Value == "null"))
        {
            if (responseJSONNodeList.AsArray.Count == 0)
            {
                return;
            }
            GodPetList.Clear();
            // This is the running game's player, not this instance. It decides whose gods may
            // overwrite the shared god base info.
            PlayerData player = MainGameController.RunningGame.playerInfo;
            Dictionary<string, GodBaseInfo> godsInfo = ServerSettingManager.SharedManager.dict_AllGodBaseInfo;
            foreach (JSONNode godNode in responseJSONNodeList.AsArray)
            {
                GodSerializedData god = new GodSerializedData(godNode);
                if (godsInfo.ContainsKey(god.pet_id))
                {
                    GodBaseInfo baseInfo = godsInfo[god.pet_id];
                    god.skillConsum = baseInfo.skillConsum;
                    bool shouldAddGod = false;
                    // A god with a valid star and a level above 0 is kept. Otherwise it is kept
                    // only when its starSoul reaches PetGodSpiritNeeded for its rarity and star
                    // ID.
                    if (god.starData.Id != -1 && (int)god.currentLv > 0)
                    {
                        shouldAddGod = true;
                    }
                    else
                    {
                        Utility.Trace(string.Format("pet_god_list: [{0}. {1}] star soul:{2} need:{3}", god.pet_id, god.Name, god.starSoul, god.starData.StarSoul_needed));
                        if (god.starSoul >= ServerSettingManager.SharedManager.dict_AllPetRaritySettings[god.rarity][god.starData.Id].PetGodSpiritNeeded)
                        {
                            shouldAddGod = true;
                        }
                    }
                    if (shouldAddGod)
                    {
                        if (player.UserID == god.UserID)
                        {
                            godsInfo[god.pet_id] = god;
                        }
                        // Keyed by pet_id with Add, so a repeated pet_id in the array throws.
                        GodPetList.Add(god.pet_id, god);
                    }
                }

            }
            MainGameController.RunningGame.godInspector.checkPrompts();
        }
    }
    #endregion



    /// <summary>
    /// clears all player data.
    /// </summary>
    public void clearUserData()
    {
        this.userID = string.Empty;
        this.userToken = string.Empty;
        this.serverPrefix = string.Empty;        
    }

    #endregion PlayerInfo

    #region SummonInfo
    /// <summary>
    /// True when the gem summon count in meta is at least 1. MetaNode must be non-null.
    /// </summary>
    public bool hasSummonRecord() //gacha has been used
    {
        if (this.MetaNode["gachapon_gem_count"] != null && this.MetaNode["gachapon_gem_count"].AsInt > 0)
        {
            return true;
        }
        return false;
    }
    
    // the god in the team's one god slot (a PvP opponent's list holds its team's god)
    public GodSerializedData GodSolt1st { get { return GodPetList.FirstValue(); } }

    /// <summary>
    /// Requires a count of at least 2, unlike hasSummonRecord, which needs only 1.
    /// </summary>
    public bool HasGodPetSummonRecord()
    {
        return MetaNode["gachapon_gem_count"] != null && MetaNode["gachapon_gem_count"].AsInt > 1;
    }

    /// <summary>
    /// Returns the largest non-zero unit of elapsed time followed by its suffix. For example, 26
    /// hours gives Days equal to 1, so the result is "1" plus the day suffix. Under one minute, the
    /// fixed text for "just now" is returned.
    /// </summary>
    public string LastLoginLocalizedString()
    {
        TimeSpan span = Utility.GetTimePassed( _lastLoginTime );
        if( span.Days > 0 ) {
            return span.Days + "天前";
        } else if( span.Hours > 0 ) {
            return span.Hours + "小時前";
        } else if( span.Minutes > 0 ) {
            return span.Minutes + "分鐘前";
        } else { return "剛剛"; }
    }
    #endregion

    #region Reward, Item
    

    /// <summary>
    /// Returns false for OblationPoint and for any type without a case here. For Item, a missing
    /// key also returns false, and assetID must be non-null.
    /// </summary>
    public bool HasEnoughAsset( RewardType type, string assetID, int amount )
    {
        bool bEnough = false;
        
        switch( type )
        {
            case RewardType.Coin:
                bEnough = CoinsAmount >= amount;
                break;

            case RewardType.Gem:
                bEnough = GemsAmount >= amount;
                // A gem shortage also opens the gem dialog, except in the link-match scene.
                if( !bEnough && (MainGameController.CurrentScene != GameSceneLevel.Game_LinkMatch)) {
                    Utility.ShowGemNotEnoughDialog();
                }
                break;
            case RewardType.Honor:
                bEnough = HonorCrystalAmout >= amount;
                break;
            case RewardType.OblationPoint:
                break;
            case RewardType.GuildCoin:
                bEnough = GuildCoin >= amount;
                break;
            case RewardType.Item:
                if( itemDict.ContainsKey(assetID.ToString()) )
                    bEnough = itemDict[assetID.ToString()].ItemQTY >= amount;
                break;
        }
        
        return bEnough;
    }

    /// <summary>
    /// Deducts only Honor, GuildCoin and Item. Every other type, including Coin and Gem, returns
    /// false and leaves the balances unchanged. Nothing is subtracted when the balance is below
    /// amount.
    /// </summary>
    public bool ReduceAsset( RewardType type, string assetID, int amount )
    {
        bool bSucceeded = false;

        switch( type ) {
            case RewardType.Honor:
                    if( HonorCrystalAmout >= amount ) {
                        HonorCrystalAmout -= amount;
                        bSucceeded = true;
                    }
                break;
            case RewardType.OblationPoint:
                break;
            case RewardType.GuildCoin:
                    if( GuildCoin >= amount ) {
                        GuildCoin -= amount;
                        bSucceeded = true;
                    }
                break;
            case RewardType.Item:
                    if( itemDict.ContainsKey(assetID.ToString()) && itemDict[assetID.ToString()].ItemQTY >= amount )
                    {
                        itemDict[assetID.ToString()].ItemQTY -= amount;
                        bSucceeded = true;
                    }
                break;
        }

        return bSucceeded;
    }
    
    /// <summary>
    /// A named schedule made of Periods sorted by start time. It is used for event stage and battle
    /// availability.
    /// </summary>
    public class Timeslot {
        public string id = string.Empty;
        public List<Period> list = new List<Period>();
        public Timeslot( string key, JSONNode node ) {
            this.id = key;
            ReadFrom( node );
        }
        private void ReadFrom( JSONNode node ) {
            for( int i = 0; i < node.Count; i++ ) {
                this.list.Add( Period.From( node[ i ] ) );
            }
            this.list.Sort( delegate( Period x, Period y ) {
                return x.from.CompareTo( y.from );
            } );
        }
        /// <summary>
        /// An empty schedule counts as always open. Otherwise, any period that is currently in time
        /// opens it.
        /// </summary>
        public bool inTime() {
            if( this.list.Count <= 0 ) {
                return true;
            }
            foreach( Period period in this.list ) {
                if( period.inTime() ) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Walks the periods in start order and returns the first one that is in time. If none is,
        /// it returns the last period, and it returns null when the list is empty.
        /// </summary>
        public Period GetNext() {
            Period ret = null;
            foreach( Period period in this.list ) {
                ret = period;
                if( period.inTime() ) {
                    break;
                }
            }
            return ret;
        }
        public enum PeriodType {
            ALWAYS_OPEN, EVERYDAY, REGULAR_DAY, EVENT_PERIOD
        }
        public class Period {
            public PeriodType type;
            public DayOfWeek day;

            public DateTime from;
            public DateTime to;
            /// <summary>
            /// All dates are computed from DateTime.Today at parse time, so a Period keeps the day
            /// it was read on. Missing or unparsable times become zero.
            /// </summary>
            public static Period From( JSONNode node ) {
                Period period = new Period();
                period.type = (PeriodType)node[ "type" ].AsInt;
                period.day = (DayOfWeek)node[ "regular_day" ].AsInt;
                TimeSpan spanFrom = TimeSpan.Zero; 
                TimeSpan spanTo = TimeSpan.Zero;
                if( !TimeSpan.TryParse( node[ "start_time" ], out spanFrom ) ) {
                    spanFrom = TimeSpan.Zero;
                }
                if( !TimeSpan.TryParse( node[ "end_time" ], out spanTo ) ) {
                    spanTo = TimeSpan.Zero;
                }
                // When both start and end are zero, the window becomes the full day, from 0 to 24
                // hours.
                if( spanFrom.Equals( TimeSpan.Zero ) && spanTo.Equals( TimeSpan.Zero ) ) {
                    spanTo = TimeSpan.FromHours( 24.0 );
                }
                switch( period.type ) {
                    // Unknown type numbers fall through to ALWAYS_OPEN.
                    default:
                    case PeriodType.ALWAYS_OPEN: {
                        period.from = DateTime.Today;
                        period.to = period.from.AddDays( 1.0 );
                        break;
                    } case PeriodType.EVERYDAY: {
                        period.from = DateTime.Today.Add( spanFrom );
                        period.to = DateTime.Today.Add( spanTo );
                        break;
                    } case PeriodType.REGULAR_DAY: {
                        // Offset in days to the next occurrence of the target weekday. For
                        // example, today Wednesday (3) and target Monday (1) give (1-3+7)%7 = 5. A
                        // target equal to today gives 0, so it stays today even if the window has
                        // already passed.
                        period.from = DateTime.Today.AddDays( (int)( period.day - DateTime.Today.DayOfWeek + 7 ) % 7 ).Add( spanFrom );
                        // The end uses the same date as the start plus spanTo.
                        period.to = period.from.Date.Add( spanTo );
                        break;
                    } case PeriodType.EVENT_PERIOD: {
                        // A failed start parse uses MinValue. A failed end parse sets the end
                        // equal to the start, which makes the window empty under the half-open
                        // check in inTime.
                        if( !DateTime.TryParse( node[ "start_datetime" ], out period.from ) ) {
                            period.from = DateTime.MinValue;
                        }
                        if( !DateTime.TryParse( node[ "end_datetime" ], out period.to ) ) {
                            period.to = period.from;
                        }
                        break;
                    }
                }
                return period;
            }
            /// <summary>
            /// Treats the window as half-open: from is included and to is excluded.
            /// </summary>
            public bool inTime() {
                if( this.type == PeriodType.ALWAYS_OPEN ) {
                    return true;
                }
                DateTime lines = DateTime.Now;
                return lines.CompareTo( this.from ) >= 0 && lines.CompareTo( this.to ) < 0;
            }
            public bool isTimeout() {
                if( this.type == PeriodType.ALWAYS_OPEN ) {
                    return false;
                }
                return DateTime.Now.CompareTo( this.to ) >= 0;
            }
        }
    }
    /// <summary>
    /// A present stage_key_meta replaces the whole stage dictionary. Timeslots are cleared and
    /// refilled only when their settings exist, and absent sections keep the old data.
    /// </summary>
    public void SetEventStageData( JSONNode nodeData ) {
        if( nodeData[ "stage_key_meta" ] != null ) {
            this.DataEventStageList = new Dictionary<string, DataEventStage>();
            foreach( KeyValuePair<string, JSONNode> data in nodeData[ "stage_key_meta" ].JSONDict ) {
                DataEventStage evStage = new DataEventStage( data.Key, data.Value );
                this.DataEventStageList[ evStage.ID ] = evStage;
            }
        }
        if( nodeData[ "init_setting" ] != null && nodeData[ "init_setting" ][ "stage_timeslot_settings" ] != null ) {
            this.stageTimeslots.Clear();
            JSONNode node = nodeData[ "init_setting" ][ "stage_timeslot_settings" ];
            foreach( string each in node.Keys ) {
                this.stageTimeslots[ each ] = new Timeslot( each, node[ each ] );
            }
        }
    }
    /// <summary>
    /// Mirrors SetEventStageData, but for battle metadata and battle timeslots.
    /// </summary>
    public void SetEventBattleData( JSONNode nodeData ) {
        if( nodeData[ "battle_key_meta" ] != null ) {
            this.DataEventBattleList = new Dictionary<string, DataEventBattle>();
            foreach( KeyValuePair<string, JSONNode> data in nodeData[ "battle_key_meta" ].JSONDict ) {
                DataEventBattle evBattle = new DataEventBattle( data.Key, data.Value );
                this.DataEventBattleList[ evBattle.ID ] = evBattle;
            }
        }
        if( nodeData[ "init_setting" ] != null && nodeData[ "init_setting" ][ "battle_timeslot_settings" ] != null ) {
            this.battleTimeslots.Clear();
            JSONNode node = nodeData[ "init_setting" ][ "battle_timeslot_settings" ];
            foreach( string each in node.Keys ) {
                this.battleTimeslots[ each ] = new Timeslot( each, node[ each ] );
            }
        }
    }
    #endregion

    #region TeammateInfo
    #endregion
    /// <summary>
    /// Creates the member data on the first call and imports into the same object after that, so
    /// existing references to it stay valid.
    /// </summary>
    public void AssignGuildMemberData(JSONNode dataNode)
    {
        if (DataGuildMember == null)
        {
            DataGuildMember = new GuildMemberData(dataNode);
        }
        else
        {
            DataGuildMember.ImportData(dataNode);
        }
    }
	
	public bool CanFreeDraw
	{
		get {
			long curretnTime = Utility.CurrentUnixTime(false, true);
			return curretnTime >= NextFreeDraw;
		}
	}
	
	/// <summary>
	/// One day after the last draw. For example, a LastFreeDrawTime of 1000 gives 87400.
	/// </summary>
	public long NextFreeDraw
	{
		get {
			int intFreeDrawDuration = 3600 * 24; // one day
			return LastFreeDrawTime + intFreeDrawDuration;
		}
	}

	/// <summary>
	/// Updates the pvp def kizuna.
	/// </summary>
	public static void UploadPvpDefKizuna(){
		PlayerData player = MainGameController.RunningGame.playerInfo;
		PlayerBattleTeam pvp_def_team = player.battleTeams[ player.localSetting.PVP_DEF_TeamID ];
		Hashtable parameters=new Hashtable();
		parameters["skill_complement_meta"] = KizunaManager.TeamToJson( pvp_def_team );
		APIRequest request = new APIRequest(string.Format("pvp/user/{0}/update-skill-complement", player.userID), NetworkHandler.HTTP_METHOD_POST, parameters);
        request.dontShowError = true;
		APIRequester.Instance.SendAPIRequestWithResponse(
			request, delegate(SimpleJSON.JSONNode response) {
				return;
		},
		delegate(UnityEngine.WWW www, APIError apiError) {
			return;
		}, 15f, 30);
	}
}

#endregion class PlayerData

/// <summary>
/// Another player seen by the owner, such as a friend or a co-op or PvP participant, parsed with
/// the same base logic plus friend and co-op fields.
/// </summary>
public class TeamateData : PlayerData
{
	
	public FriendRequestStatus FdStatus;
    public long CoopDamageScore = 0;
    public int CoopContribution = 0;
	
	private bool _canGiveAP = false;
    public bool CanGiveAP {
		get { return _canGiveAP; }
		set { _canGiveAP = value; }
	}

    public long createTime = 0;
    /// <summary>
    /// Compares with the same clock as CanFreeDraw. With a createTime of 0, it is true once the
    /// current time reaches 86400.
    /// </summary>
    public bool isCreateOver24Hr {
        get { return Utility.CurrentUnixTime(false, true) >= createTime + 24*60*60; }
    }
    public string FamilyStatus = string.Empty;
	public List<SerialPetSimpleData> PetsInTeam = new List<SerialPetSimpleData>();

	public static TeamateData CreateWithJSON(JSONNode node) { return new TeamateData(node); }
	#region friend
	public enum FriendRequestStatus
	{
		NONE,
		PENDING,
		RESPONSE,
		ACCEPTED,
		REJECTED
	}
	#endregion
	
	public TeamateData(JSONNode dataNode = null) : base(dataNode)
	{
	}
	
    /// <summary>
    /// Runs the base parsing first, which sets Owner and fires OnUpdateInfo. The friend fields are
    /// then set after that notification. localSetting is cleared only when dataNode is non-null.
    /// </summary>
    public override void SetUserProfile( JSONNode dataNode )
    {
        base.SetUserProfile( dataNode );

        if( dataNode != null ) {
            if( dataNode[ "is_fd" ] != null ) {
                // is_fd is a flag to indicate it's my friend or not
                if( dataNode[ "is_fd" ].AsBool ) {
                    playerType = PlayerDataType.Friend;
                    // Only my friend can have this "can_send_ap" flag
                    if( dataNode[ "can_send_ap" ] != null ) {
                        _canGiveAP = dataNode[ "can_send_ap" ].AsBool;
                    }
                }
                // is_fd=false
                else {
                    // Read without a null check. A true requesting flag then overrides it to
                    // PENDING. Friends keep the default NONE.
                    FdStatus = (FriendRequestStatus)dataNode[ "fd_status" ].AsInt;
                    if( dataNode[ "requesting" ] != null && dataNode[ "requesting" ].AsBool ) {
                        FdStatus = FriendRequestStatus.PENDING;
                    }
                    playerType = PlayerDataType.NotFriend;
                }
            }
            // If there is not "is_fd" flag, i'll think it's NOT FRIEND
            else {
                playerType = PlayerDataType.NotFriend;
            }
            if( dataNode[ "friend_create_time" ] != null ) {
                createTime = dataNode[ "friend_create_time" ].AsLong;
            }
            if( dataNode[ "score" ] != null ) {
                CoopDamageScore = dataNode[ "score" ].AsLong;
            }
            if (dataNode["contribution"] != null)
            {
                CoopContribution = dataNode["contribution"].AsInt;
            }
            if( dataNode[ "pvp_info" ] != null ) {
                SetPvPInfo( dataNode[ "pvp_info" ] );
            }
            if (dataNode["pets_in_team"] != null) {
                PetsInTeam = new List<SerialPetSimpleData>();
                foreach (JSONNode pet in dataNode["pets_in_team"].AsArray) PetsInTeam.Add(new SerialPetSimpleData(pet));
            }
            localSetting = null;
        }
    }
}
