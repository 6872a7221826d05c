/*
 * Runs the guild boss raid lobby page. ImportBattleObject takes the server battle node and builds
 * a GuildCoopBattleObject from the first coop battle entry. It then fills the name, HP and score
 * gauges, the grade icons and a ranking grid of contributing members, and one second later asks
 * the boss socket how many players are in the room. OnStartBattle hands that same battle object to
 * the battle manager, so ImportBattleObject must run before the battle can start. The reward
 * button opens a popup beside this page.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System;

public class GuildBossNavPage : PageControllerBase
{
    public UILabel BattleNameLabel;
    public UILabel BattleCountLabel;
    public UILabel HPPercentageLabel;
    public UILabel ScoreLabel;
    public UILabel rankingLabel;
    public UILabel ResetLabel;
    public UILabel OpeningHourLabel;
    public UILabel JoinLabel;

    public UISprite BossHPGuage;
    public UISprite ScoreGuage;

    public UISprite AIcon;
    public UISprite BIcon;
    public UISprite CIcon;
    public UISprite DIcon;
    public UISprite SIcon;
    public UISprite SSICon;

    public UI2DSprite BannerSpirte;

    public UIButton PrepareBattleBtn;
    public UIGrid RankingGrid;

    [SerializeField]
    private GameObject _rankingCellPrefab;
    [SerializeField]
    private GameObject _rewardPopupPrefab;

    /// <summary>
    /// Built by ImportBattleObject. It is read again by OnStartBattle and AskHowManyInRoom, and is
    /// null until the import runs.
    /// </summary>
    protected GuildCoopBattleObject _battleObject = null;
    protected JSONNode _battleData = null;

    /// <summary>
    /// The current user's entry. It stays null unless the user appears in the contribution list
    /// with a contribution above 0.
    /// </summary>
    protected TeamateData                _myData         = null;
    /// <summary>
    /// Counts every entry in guild_contribution_list, including those with zero contribution, and
    /// is the denominator shown in JoinLabel.
    /// </summary>
    private   int                        menberCount     = 0;

    /// <summary>
    /// Members with contribution above 0, in the order received. The ranking number and the grid
    /// are built from this list.
    /// </summary>
    protected List<TeamateData>          _membersData    = new List<TeamateData>();


    public override void pageSignature()
    {
        signature = PageSignature.GuildBossNavPage;
    }

    string getGuildBossOpeningHourString()
    {
        string result = string.Empty;

        // An empty start hour or "0" shows the localized closed text. Otherwise the text is "start
        // - end", built from the shared server settings.
        if (ServerSettingManager.SharedManager.guild_boss_start_hour == string.Empty || ServerSettingManager.SharedManager.guild_boss_start_hour == "0")
        {
            result = Localization.Get("close");
        }
        else
        {
            result = ServerSettingManager.SharedManager.guild_boss_start_hour + " - " + ServerSettingManager.SharedManager.guild_boss_end_hour;
        }

        return result;
    }
        

    protected void Start()
    {
        base.Start();
        title = Localization.Get("guild") + Localization.Get("bossRaid");
    }


    protected void Update()
    {
        base.Update();
    }
    
    // Sets the battle before entering battle.
    public void ImportBattleObject(JSONNode battleNode)
    {
        // Only the first coop battle in the list is used.
        _battleObject = new GuildCoopBattleObject(battleNode["coop_battle_list"][0]);
        ResetLabel.text = Localization.Get("dailyOpeningHour");
        OpeningHourLabel.text = getGuildBossOpeningHourString();

        BattleNameLabel.text = _battleObject.BattleName;

        // Casting to double avoids integer division. For example, 250,000 HP left of 1,000,000
        // fills a quarter of the gauge.
        BossHPGuage.fillAmount = (float)((double)_battleObject.BossCurrentHP / (double)_battleObject.TotalHP);

        // At zero or below, the battle button is disabled and the label reads killed. Otherwise
        // both values are shown with thousands separators, for example 1,234,567/2,000,000.
        if (_battleObject.BossCurrentHP <= 0)
        {
            PrepareBattleBtn.isEnabled = false;
            HPPercentageLabel.text = Localization.Get("killed");
        }
        else
        {
            HPPercentageLabel.text = _battleObject.BossCurrentHP.ToString("#,##0") + "/" + _battleObject.TotalHP.ToString("#,##0");
        }

        if(battleNode["coop_battle_list"][0]["banner"] != null)
        {
            string bannerUrl = battleNode["coop_battle_list"][0]["banner"].Value;
            // The banner value is treated as a path under the documents folder and is loaded only
            // when the key exists.
            BannerSpirte.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(bannerUrl);
        }

        Utility.Log("battleNode: " + battleNode.ToString());

        if (battleNode["guild_contribution_list"] != null)
        {
            foreach(JSONNode _node in battleNode["guild_contribution_list"].AsArray){
                menberCount++;
                TeamateData data = PlayerDataManager.Manager.AddPlayer(_node);
                
                // Every entry is registered with PlayerDataManager, but members with zero
                // contribution are left out of the ranking list.
                if(data.GuildContribution > 0){
                    if (data.UserID == MainGameController.RunningGame.playerInfo.UserID)
                    {
                        _myData = data;
                    }

                    _membersData.Add(data);
                }
            }
        }

        if (_myData != null)
        {
            ScoreLabel.text = _myData.GuildContribution.ToString("#,##0");
            // The gauge is GuildContribution divided by 2600, so 1300 gives 0.5. The grade, by
            // contrast, comes from CoopContribution.
            ScoreGuage.fillAmount = ((float)_myData.GuildContribution / 2600.0f);
            GuildCoopBattleObject.RatingGrade grade = GuildCoopBattleObject.RatingGradeFromContribution(_myData.CoopContribution);;
            Color darkColor = new Color(0.5f, 0.5f, 0.5f);
            // Each icon is dimmed when the grade compares lower than that icon's grade in the enum
            // order. Icons at or below the reached grade keep their colour.
            if (grade < GuildCoopBattleObject.RatingGrade.SS) SSICon.color = darkColor;
            if (grade < GuildCoopBattleObject.RatingGrade.S) SIcon.color = darkColor;
            if (grade < GuildCoopBattleObject.RatingGrade.A) AIcon.color = darkColor;
            if (grade < GuildCoopBattleObject.RatingGrade.B) BIcon.color = darkColor;
            if (grade < GuildCoopBattleObject.RatingGrade.C) CIcon.color = darkColor;
            if (grade < GuildCoopBattleObject.RatingGrade.D) DIcon.color = darkColor;
        }
        else
        {
            ScoreLabel.text = "0";
            ScoreGuage.fillAmount = 0;
            Color darkColor = new Color(0.5f, 0.5f, 0.5f);
            // With no contribution of the user's own, the score shows 0 and every grade icon is
            // dimmed.
            SSICon.color = SIcon.color = AIcon.color = BIcon.color = CIcon.color = DIcon.color = darkColor;
        }

        int index = 0;
        // The user's 1-based position in _membersData; a user third in the list gets 3.
        // IndexOf(null) returns -1, so a user with no entry gets 0 and is shown as not ranked.
        int ranking = _membersData.IndexOf(_myData) + 1;
        
        // index counts every member, including cells destroyed below, so each displayed rank
        // matches the member's list position and numbers can be skipped.
        foreach(TeamateData data in _membersData){
            // Inflate grid
            GameObject inflatedCell = GameObject.Instantiate(_rankingCellPrefab) as GameObject;
            
            FriendSelectionBase cellBase = inflatedCell.GetComponent<FriendSelectionBase>();
            // Ranks 1 to 3 get the Flag background and a medal icon. Rank 4 and beyond get Flag2,
            // a number label formatted with N0, and no icon.
            if (index + 1 > 3)
            {
                cellBase.PVPRaningLabel.text = (index + 1).ToString("N0");
                cellBase.PVPRankingIcon.gameObject.SetActive(false);
                cellBase.PositionBGSprite.spriteName = "Flag2";
            }
            else
            {
                cellBase.PositionBGSprite.spriteName = "Flag";
                cellBase.PVPRankingIcon.gameObject.SetActive(true);
                switch ((index + 1))
                {
                    case 1:
                        cellBase.PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
                        break;
                    case 2:
                        cellBase.PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
                        break;
                    case 3:
                        cellBase.PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
                        break;
                    default:
                        break;
                }
            }

            // Highlight user
            cellBase.SelectionType = FriendSelectionBase.PlayerSelectionType.GuildBossMemberRanking;

            // Setup data
            cellBase.importTeamateData(data);

            // If no pet, Remove.
            if (cellBase.teamateData.LeaderPetData == null)
            {
                // Members without a leader pet get no row: the cell is destroyed before it is
                // parented to the grid.
                Destroy(cellBase.gameObject);
            }
            else
            {
                inflatedCell.transform.parent = this.RankingGrid.transform;
                inflatedCell.transform.localScale = this.RankingGrid.transform.localScale;
                inflatedCell.transform.localPosition = Vector3.zero;
            }
            
            index++;
        }

        rankingLabel.text = (ranking == 0)? Localization.Get("guildBossRaidNonRanking"): Localization.Get("guildBossRaidRanking").Replace("@num", "[90FF50FF]"+ranking+"[-]");

        //displayed format 'battleCount/maxBattleCount'
        int TIMES_OF_BOSS_TO_ATTACK = 3;
        int remainCount = TIMES_OF_BOSS_TO_ATTACK;
        BattleCountLabel.text = remainCount + "/" + TIMES_OF_BOSS_TO_ATTACK;
        PrepareBattleBtn.isEnabled = remainCount > 0 && _battleObject.BossCurrentHP > 0;
        PrepareBattleBtn.SetState((remainCount > 0 && _battleObject.BossCurrentHP > 0)? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);

        // Reorder grid
        RankingGrid.enabled = true;
        // Called after all cells are parented, so the grid lays out every remaining row.
        RankingGrid.Reposition();

        JoinLabel.text = 0 + "/" + menberCount;
        // JoinLabel first reads 0 over menberCount until the socket replies. The Invoke looks the
        // method up by name one second later, so renaming AskHowManyInRoom breaks it.
        Invoke("AskHowManyInRoom", 1.0f);
    }


    public void OnStartBattle()
    {
        // The open-hours check runs at click time; when closed, the click only plays a blocked
        // sound and shows an alert.
        if (Utility.IsGuildBossBattleOpen())
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_battle);
            // Uses the battle object built by ImportBattleObject, with GuildBoss as the page to
            // restore after the battle.
            GameEngine_Battle.BattleManager.PrepareBattle(_battleObject, RestorePageId.GuildBoss);
            TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.BattleWithoutTeamate);
        }
        else
        {

            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("battleClosed"));
        }
    }

    public void OnRewadBtnClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        GameObject temp = GameObject.Instantiate(_rewardPopupPrefab) as GameObject;
        // Parented to this page's parent, so the popup sits beside the page rather than under it.
        temp.transform.parent = this.gameObject.transform.parent;
        temp.transform.localScale = Vector3.one;
        temp.transform.localPosition = Vector3.zero;
        temp.GetComponent<PopupPageContainer>().Reorder(200);
    }

    public void AskHowManyInRoom()
    {
        
        string battleLogId = _battleObject.Meta.BattleLogId;
        // The room is identified by the battle log id in the battle meta. A null reply or a
        // missing player_count shows 0 players.
        CoopBossSocket.AskHowManyInRoom(battleLogId, (JSONNode node) => {
            int playerCount = 0;
            if (node != null)
            {
                if (node["player_count"] != null)
                    playerCount = node["player_count"].AsInt;
            }
            
            JoinLabel.text = "" + playerCount + "/" + menberCount;
        });

    }
}
