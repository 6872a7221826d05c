/*
 * Runs a guild boss battle on top of the link-match mode and ties it to the coop boss socket and
 * the guild APIs. StartBattle wires socket callbacks, creates the guild mission tracker, replays
 * boosts and any join message received before the battle was ready, and loads the guild
 * contribution ranking into members. The socket handler only queues damage and heal reports from
 * other players, and they are applied to the matching enemy pets when a round steps. Mission
 * counters grow during play, and SendMission posts them one at a time, stopping at the first
 * failed request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BattleMode_GuildBoss : BattleMode_LinkGame
{
    public UIPanel uiPanel;
    public GuildBossRanking ranking;
    public GuildRaidSkillData raidBoostData;
    public RaidUI raidUi;
    /// <summary>
    /// Ranking baseline keyed by display name and filled from the contribution list in
    /// GetRankingScore; JoinerDamage reads it as each player's starting total.
    /// </summary>
    public Dictionary<string, GuildBoss_RankingData> members = new Dictionary<string, GuildBoss_RankingData>();
    /// <summary>
    /// Per-battle totals keyed the same way. For names already in members it holds clones, so this
    /// battle's damage does not change the baseline entry.
    /// </summary>
    public Dictionary<string, GuildBoss_RankingData> joiners = new Dictionary<string, GuildBoss_RankingData>();
    /// <summary>
    /// Queue of other players' battle updates, filled by the socket handler and emptied by the
    /// coroutine OnBattleUpdate when StepRound runs.
    /// </summary>
    public List<JSONNode> battleUpdates = new List<JSONNode>();
    public MissionGuild missionMarker;
    /// <summary>
    /// Holds at most one buff per user id; a newer boost from the same user replaces the old entry.
    /// </summary>
    public Dictionary<string, RaidBuff> raidBuffs = new Dictionary<string, RaidBuff>();

    #region Basic
    public override bool HasEaster { get { return false; } }
    public override bool EnableAutoBattle { get { return false; } }
    public override bool EnablePassRound { get { return Config.passRoundEnable; } }

    /// <summary>
    /// True only when the local user has no buff in raidBuffs, the boost data has loaded and its
    /// buffEndTime is not positive. ChangeRaidBoost clears the data, so this stays false until the
    /// response is parsed.
    /// </summary>
    public bool CouldRaidBoost()
    {
        return
            !raidBuffs.ContainsKey(me.UserID) &&
            raidBoostData != null &&
            raidBoostData.buffEndTime <= 0;
    }

    /// <summary>
    /// Lazy filter over raidBuffs that yields only buffs of type T whose InTime is true, so expired
    /// buffs stay in the dictionary but are skipped here.
    /// </summary>
    public IEnumerable<T> GetRaidBuffs<T>() where T : RaidBuff
    {
        foreach (RaidBuff buff in raidBuffs.Values)
        {
            T b = buff as T;
            if (b != null && b.InTime) yield return b;
        }
    }

    public void AddRaidBuff(CoopBossSocket.RaidBoost boost)
    {
        // Ignores null boosts, boosts without a user and boosts whose endTime is not after the
        // current Unix time; RaidBuff.Create may also return null, in which case nothing is
        // stored.
        if (boost != null && !string.IsNullOrEmpty(boost.user) && boost.endTime > GameTime.UnixTime())
        {
            RaidBuff buff = RaidBuff.Create(boost);
            if (buff != null)
            {
                buff.belong = boost.user;
                buff.endTime = boost.endTime;
                raidBuffs[boost.user] = buff;
            }
        }
    }

    public void ChangeRaidBoost()
    {
        // Cleared before the request so CouldRaidBoost reports false while it is in flight. If the
        // response lacks user_buff_data, fails or throws while parsing, the field stays null.
        raidBoostData = null;
        APIRequest apiRequest = new APIRequest(APIPath.DrawGuildRaidCurrentUserBuff, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate(JSONNode responseJSONNode)
        {
            try
            {
                if (responseJSONNode["user_buff_data"] != null)
                {
                    raidBoostData = new GuildRaidSkillData(responseJSONNode["user_buff_data"]);
                }
            }
            catch
            {
                // pass
            }
        }, delegate(WWW www, APIError error)
        {
            // pass
        });
    }

    public override IEnumerator StartSystem()
    {
        yield return StartCoroutine(base.StartSystem());
        ui.btnPause.gameObject.SetActive(true);
        EventDelegate.Set(ui.btnPause.onClick, core.OnPauseTapped);
        ui.btnAuto.gameObject.SetActive(EnableAutoBattle);
        ui.btnPass.gameObject.SetActive(EnablePassRound);

        // Routes skill activations from the socket to the raid UI and drops any update handler
        // left on the shared socket instance.
        CoopBossSocket.Instance.onSkillActive = raidUi.AddRaidBuff;
        CoopBossSocket.Instance.onSkillActiveUpdate = null;
    }

    public override IEnumerator StartBattle()
    {
        yield return StartCoroutine(base.StartBattle());
        GuildCoopBattleObject guildBattle = battle as GuildCoopBattleObject;
        CoopBossSocket socket = CoopBossSocket.Instance;
        // Handlers are assigned on the shared socket singleton and replace whatever was set there
        // before.
        socket.onPlayerJoin = OnPlayerJoin;
        socket.onBattleUpdate = OnBattleUpdate;

        // Mission state is reloaded before this battle is counted, so battleCount grows by one on
        // top of the stored progress.
        missionMarker = gameObject.AddComponent<MissionGuild>();
        missionMarker.Reload();
        missionMarker.battleCount++;
        missionMarker.CheckComplete();
        if (guildBattle != null)
        {
            raidBoostData = guildBattle.boostData;
        }
        // Boosts the socket received earlier are replayed first; after that, onBoost sends later
        // ones through the same AddRaidBuff path.
        foreach (var boost in CoopBossSocket.Instance.boosts)
        {
            AddRaidBuff(boost);
        }
        CoopBossSocket.Instance.onBoost = (CoopBossSocket.RaidBoost boost) =>
        {
            AddRaidBuff(boost);
        };

        raidUi.gameObject.SetActive(true);

        // Waits for the end of the frame before loading rankings. The join message the socket kept
        // is applied only after that load, then cleared so it is not handled twice.
        yield return eof;
        yield return StartCoroutine(GetRankingScore());
        if (socket.joinNode != null)
        {
            OnPlayerJoin(socket.joinNode);
            socket.joinNode = null;
        }
    }

    public override bool AfterBlocksDestroy()
    {
        // Keeps the highest combo seen, and CheckComplete runs only when the record rises.
        if (combo > missionMarker.highCombo)
        {
            missionMarker.highCombo = combo;
            missionMarker.CheckComplete();
        }
        return base.AfterBlocksDestroy();
    }

    public override void SkillCast(Pet pet)
    {
        base.SkillCast(pet);
        // God casts and pet casts count toward separate missions, ids 5 and 4 in SendMission.
        if (pet.IsGod)
        {
            missionMarker.godCast++;
        }
        else
        {
            missionMarker.petCast++;
        }
        missionMarker.CheckComplete();
    }

    public override void StepRound()
    {
        base.StepRound();
        // Queued updates from other players are applied here, once per round, rather than when
        // they arrive.
        if (battleUpdates.Count > 0)
        {
            StartCoroutine(OnBattleUpdate());
        }
    }
    #endregion Basic

    public IEnumerator GetRankingScore()
    {
        // Either callback clears the flag, and the loop below yields one frame at a time until
        // then. A caller that yields on this coroutine therefore resumes only after the ranking is
        // stored.
        bool wait = true;
        APIRequest apiRequest = new APIRequest(APIPath.GetGuildBossBattle, NetworkHandler.HTTP_METHOD_GET);
        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate(JSONNode responseJSONNode)
        {
            if (responseJSONNode["guild_contribution_list"] != null)
            {
                JSONArray array = responseJSONNode["guild_contribution_list"].AsArray;
                foreach (JSONNode user in array)
                {
                    string display_name = string.Empty;
                    int contribution = 0;
                    string leader_pet_id = string.Empty;

                    Debug.Log(user.ToString());
                    if (user["display_name"] != null)
                    {
                        display_name = user["display_name"];
                    }
                    if (user["contribution"] != null)
                    {
                        contribution = user["contribution"].AsInt;
                    }
                    if (user["leader_pet"] != null && user["leader_pet"]["pet_id"] != null)
                    {
                        leader_pet_id = user["leader_pet"]["pet_id"].Value;
                    }
                    // Keyed by display name, so a repeated name overwrites the earlier entry. The
                    // contribution is scaled by 100; for example, 12 becomes a TotalDamage of
                    // 1200.
                    members[display_name] = new GuildBoss_RankingData()
                    {
                        nickName = display_name,
                        TotalDamage = contribution * 100,
                        PetId = leader_pet_id
                    };
                }
            }
            wait = false;
        }, delegate(WWW www, APIError apiError)
        {
            wait = false;
        });
        while (wait) yield return null;
    }

    #region BOSS skill
    /// <summary>
    /// Shows the socket's joiner count, not the size of this class's joiners dictionary; a null
    /// node changes nothing.
    /// </summary>
    public void OnPlayerJoin(JSONNode jn)
    {
        if (jn != null)
        {
            raidUi.memberCount.text = CoopBossSocket.Instance.joiners.Count.ToString();
        }
    }

    /// <summary>
    /// Sets the joiner total to the baseline in members plus add, so add is a running battle total
    /// rather than an increment. With a baseline of 500, add 30 gives 530, and a later add 50 gives
    /// 550. For a key not in members, one new object is stored in both dictionaries. An empty key
    /// is ignored, and an empty pet keeps the current PetId.
    /// </summary>
    public void JoinerDamage(string key, long add, string pet = "")
    {
        if (!string.IsNullOrEmpty(key))
        {
            if (!joiners.ContainsKey(key))
            {
                if (members.ContainsKey(key))
                {
                    joiners[key] = members[key].Clone();
                }
                else
                {
                    joiners[key] = members[key] = new GuildBoss_RankingData();
                }
            }
            joiners[key].TotalDamage = members[key].TotalDamage + add;
            if (!string.IsNullOrEmpty(pet))
            {
                joiners[key].PetId = pet;
            }
        }
    }

    /// <summary>
    /// Drops updates about the local user and those missing nickname or wave_id; the rest wait in
    /// battleUpdates for the parameterless overload.
    /// </summary>
    private void OnBattleUpdate(JSONNode jn)
    {
        if (jn["user_id"] != null && jn["user_id"].Value == me.UserID)
        {
            return;
        }
        if (jn["nickname"] != null && jn["wave_id"] != null)
        {
            battleUpdates.Add(jn);
        }
    }

    /// <summary>
    /// Snapshots and clears the queue first, so updates that arrive while this runs wait for the
    /// next StepRound. Each queued update is applied in its own frame.
    /// </summary>
    public IEnumerator OnBattleUpdate()
    {
        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        yield return eof;
        List<JSONNode> updates = new List<JSONNode>(battleUpdates);
        battleUpdates.Clear();
        foreach (JSONNode update in updates)
        {
            string nick = string.Empty;
            if (update["nickname"] != null)
            {
                nick = update["nickname"].Value;
            }
            if (update["wave_id"] != null)
            {
                int wave = update["wave_id"].AsInt;
                string pet = string.Empty;
                int dmg = 0;
                int heal = 0;
                int hp = 0;
                Coop_LinkMatch game = (Coop_LinkMatch)core;
                List<Pet> enemy = new List<Pet>(core._enemyPets);
                JSONArray data = update["waves"].AsArray;
                // Wave entries are matched to enemies by position: entry i is applied only if
                // enemy i exists and has the same pet_id. For example, an entry at index 2 is
                // skipped when fewer than three enemies are listed.
                for (int i=0; i < data.Count; i++)
                {
                    // Each entry is wrapped so that a malformed one is skipped and the remaining
                    // entries still apply.
                    try
                    {
                        JSONNode info = data[i];
                        pet = info["pet_id"].Value;
                        dmg = info["damage"].AsInt;
                        heal = info["heal"].AsInt;
                        hp = info["current_hp"].AsInt;
                        if (i < enemy.Count && enemy[i] != null && pet == enemy[i].PetData.pet_id)
                        {
                            if (dmg > 0)
                            {
                                // Damage goes through damageOnPet and then damageOnPetFromOthers
                                // with the sender's nickname; heals follow the same pair of calls
                                // without a name.
                                game.damageOnPet(null, enemy[i], dmg, false, false);
                                game.damageOnPetFromOthers(dmg, enemy[i], nick);
                            }
                            if (heal > 0)
                            {
                                game.healOnPet(heal, enemy[i], false);
                                game.healOnPetFromOthers(heal, enemy[i]);
                            }
                        }
                    }
                    catch
                    {
                        // pass
                    }
                }
            }
            yield return eof;
        }
        updates.Clear();
        updates = null;
    }

    public IEnumerator SendMission()
    {
        yield return null;
        // Mission ids 1 to 5 map to battle count, highest combo, total damage, pet casts and god
        // casts.
        Hashtable[] paras = new Hashtable[5];
        paras[0] = new Hashtable();
        paras[0].Add("mission_id", "1");
        paras[0].Add("progress", missionMarker.battleCount);
        paras[1] = new Hashtable();
        paras[1].Add("mission_id", "2");
        paras[1].Add("progress", missionMarker.highCombo);
        paras[2] = new Hashtable();
        paras[2].Add("mission_id", "3");
        paras[2].Add("progress", missionMarker.totalDamage);
        paras[3] = new Hashtable();
        paras[3].Add("mission_id", "4");
        paras[3].Add("progress", missionMarker.petCast);
        paras[4] = new Hashtable();
        paras[4].Add("mission_id", "5");
        paras[4].Add("progress", missionMarker.godCast);

        APIRequest request = new APIRequest("guild/update_guild_boss_mission", NetworkHandler.HTTP_METHOD_POST);

        Utility.showLoadingIndicator(false, 0.5f);
        // One request object is reused with its parameters swapped. i advances only after a
        // success, and the first failure ends the loop, so later missions are not sent.
        for (int i = 0; i < paras.Length;)
        {
            request._parameters = paras[i];
            bool wait = true;
            bool fail = false;
            APIRequester.Instance.SendAPIRequestWithResponse(
                request,
                delegate(JSONNode response)
                {
                    wait = false;
                },
                delegate(WWW www, APIError error)
                {
                    wait = false;
                    fail = true;
                }
            );
            while (wait) yield return null;
            if (fail) break;
            i++;
        }
        Utility.hideHalfLoadingIndicator();
    }

    public override bool ShouldDisableBoardTouch()
    {
        bool b = base.ShouldDisableBoardTouch();
        // Touch is also blocked while the boost UI is visible in the hierarchy or its coroutine is
        // still set.
        b |= raidUi.uiBoost.gameObject.activeInHierarchy;
        b |= raidUi.uiBoost.co != null;
        return b;
    }
    #endregion BOSS skill
}

public class GuildBoss_RankingData
{
    public string nickName = string.Empty;
    public long TotalDamage;
    public string PetId = string.Empty;

    public GuildBoss_RankingData() { }
    /// <summary>
    /// Copies the three fields into a new entry, so later TotalDamage changes on the copy leave the
    /// original alone.
    /// </summary>
    public GuildBoss_RankingData Clone()
    {
        return new GuildBoss_RankingData()
            {
                nickName = nickName,
                PetId = PetId,
                TotalDamage = TotalDamage
            };
    }

}
public class GuildBoss_RankingCompare : IComparer<GuildBoss_RankingData>
{
    public int Compare(GuildBoss_RankingData x, GuildBoss_RankingData y)
    {
        // The arguments are swapped to sort by TotalDamage in descending order, so 300 comes ahead
        // of 100.
        return y.TotalDamage.CompareTo(x.TotalDamage);
    }
}
