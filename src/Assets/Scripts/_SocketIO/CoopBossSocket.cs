/*
 * Keeps the client's side of a cooperative guild boss fight in sync over the shared Socket.IO
 * connection. Static entry points such as JoinBattle, AskHowManyInRoom and ActiveGuildRaidSKill
 * send requests through GlobalSocket, and handlers registered in Start receive the matching
 * responses. Those handlers fill the instance state (joiners, boosts, waves, joinNode) and pass
 * parsed JSON on through the public Action fields. Start must run before any request is sent,
 * because an answer that arrives earlier has no handler to take it.
 */
using GameEngine_Battle;
using SocketIO;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoopBossSocket : MonoBehaviour {
    public static CoopBossSocket Instance { get { return GlobalSocket.GuildBoss; } }

    public bool isJoining = false;
    public bool isJoined = false;
    public JSONNode joinNode = null;

    public List<BattleWave> waves = new List<BattleWave>();

    public class Joiner {
        public string name = string.Empty;
        public string pet = "1006";
    }
    public class RaidBoost {
        public string user = string.Empty;
        public string id = "1";
        public long endTime = 0;

        /// <summary>
        /// Parses one buff entry. If buff_end_time is missing or not an integer, the buff ends 60
        /// seconds after the current GameTime.UnixTime value. For example, a result of 1000 gives
        /// an endTime of 1060.
        /// </summary>
        public static RaidBoost FromJson(JSONNode node) {
            long endTime = 0;
            if (!long.TryParse(node["buff_end_time"], out endTime)) {
                endTime = GameTime.UnixTime(false, true) + 60;
            }
            RaidBoost boost = new RaidBoost() {
                user = node["user_id"].Value,
                id = node["buff_id"].Value,
                endTime = endTime
            };
            return boost;
        }
    }

    /// <summary>
    /// Keyed by player name, so a player who joins again replaces the earlier entry rather than
    /// adding a second one.
    /// </summary>
    public Dictionary<string, Joiner> joiners = new Dictionary<string, Joiner>();
    public List<RaidBoost> boosts = new List<RaidBoost>();

    public Action<JSONNode> onPlayerJoin;
    public Action<JSONNode> onBattleUpdate;
    public Action<JSONNode> onPlayerCount;
    public Action<JSONNode> onSkillActive;
    /// <summary>
    /// Cleared after its one response is delivered. onSkillActive is never cleared and stays a
    /// standing listener.
    /// </summary>
    public Action<JSONNode> onSkillActiveUpdate;
    public Action<RaidBoost> onBoost;

    void Start() {
        SocketIOComponent s = GlobalSocket.Socket;
        s.On("battle_status", OnBattleStatusUpdate);
        s.On("join_battle_response", OnJoinBattleResponse);
        s.On("user_join_battle", OnNewPlayerJoined);
        s.On("guildCrusadePlayerCount_response", OnAskPlayerCount);
        s.On("guild_boss_buff_trigger_response", OnSkillActive);
    }

    /// <summary>
    /// Run as a coroutine. It yields every frame until OnJoinBattleResponse clears isJoining,
    /// whether or not the join succeeded. Joiners and boosts are emptied first, so lists from an
    /// earlier fight never mix with the new one.
    /// </summary>
    public static IEnumerator JoinBattle() {
        CoopBossSocket CoopBoss = CoopBossSocket.Instance;
        CoopBoss.isJoining = true;
        CoopBoss.isJoined = false;
        CoopBoss.joiners.Clear();
        CoopBoss.boosts.Clear();
        Utility.showLoadingIndicator(false, 0.5f);
        JSONNode node = JSON.Parse("{}");
        var myData = MainGameController.RunningGame.playerInfo;
        // Sends the first pet of the team selected as the normal team.
        node.Add("pet_id", myData.battleTeams[myData.localSetting.NormalTeamID].PetList[0].pet_id);
        node.Add("battle_log_id", GameEngine_Battle.BattleManager.GetCurrentBattle().Meta.BattleLogId);
        node.Add("battle_coop_id", GameEngine_Battle.BattleManager.GetCurrentBattle().Meta.BattleCoopId);
        GlobalSocket.Socket.Emit("join_battle", node);
        while (CoopBoss.isJoining) {
            yield return null;
        }
    }

    void OnJoinBattleResponse(SocketIOEvent e) {
        Utility.hideHalfLoadingIndicator();
        // Cleared before the success check, so a failed join also ends the waiting loop in
        // JoinBattle. In that case isJoined stays false.
        isJoining = false;
        string message = e.data.ToString();
        JSONNode recieved = JSON.Parse(message);
        if (recieved["success"].AsBool) {
            joinNode = recieved["response"];
            waves.Clear();
            foreach (JSONNode wave in joinNode["current_waves"].AsArray) {
                BattleWave w = new BattleWave(wave);
                waves.Add(w);
            }
            // load boosts
            if (joinNode["boss_Buff_list"] != null) {
                // The keys are copied into a list before the loop reads the buff entries, so the
                // loop never runs over the live key collection of the node.
                List<string> keys = new List<string>(joinNode["boss_Buff_list"].Keys);
                foreach (var key in keys) {
                    // If one buff entry fails to parse, only that entry is dropped and the rest
                    // still load.
                    try {
                        JSONNode boost = joinNode["boss_Buff_list"][key];
                        RaidBoost b = RaidBoost.FromJson(boost);
                        boosts.Add(b);
                    } catch { }
                }
            }

            isJoined = true;
            joiners.Clear();
            // When the server sends a user list, each key is a player name and each value a pet
            // id. With no list, the local player is recorded as the only joiner.
            if (joinNode["battle_user_list"] != null) {
                List<string> keys = new List<string>(joinNode["battle_user_list"].Keys);
                foreach (var key in keys) {
                    joiners[key] = new Joiner() {
                        name = key,
                        pet = joinNode["battle_user_list"][key].Value
                    };
                }
                onPlayerJoin(joinNode["battle_user_list"]);
            }
            else {
                var myData = MainGameController.RunningGame.playerInfo;
                string name = myData.PlayerName;
                string pet = myData.LeaderPetData.pet_id;
                joiners[name] = new Joiner() {
                    name = name,
                    pet = pet
                };
                // Builds the same name-to-pet shape that the server list uses, so onPlayerJoin
                // handles both paths alike. For example, name P1 with pet 1006 gives
                // {"P1":"1006"}.
                onPlayerJoin(JSON.Parse(string.Format("{{\"{0}\":\"{1}\"}}", name, pet)));
            }
        }
    }

    /// <summary>
    /// Records the new player only while a listener is attached. An arrival with no onPlayerJoin
    /// set does not reach joiners.
    /// </summary>
    public void OnNewPlayerJoined(SocketIOEvent e) {
        if (onPlayerJoin != null) {
            var data = e.data;
            string name = data.GetString("nickname");
            string pet = data.GetString("pet_id");
            JSONNode node = JSON.Parse("{}");
            node.Add(name, pet);
            joiners[name] = new Joiner() {
                name = name,
                pet = pet
            };
            onPlayerJoin(node);
        }
    }

    public void OnBattleStatusUpdate(SocketIOEvent e) {
        if (onBattleUpdate != null) {
            string message = e.data.ToString();
            JSONNode recieved = JSON.Parse(message);
            onBattleUpdate(recieved);
        }
    }

    /// <summary>
    /// Stores the callback for exactly one answer. A null callback sends nothing. A second call
    /// before the answer arrives replaces the first callback.
    /// </summary>
    public static void AskHowManyInRoom(string id, Action<JSONNode> callback) {
        if (callback != null) {
            var boss = CoopBossSocket.Instance;
            boss.onPlayerCount = callback;
            JSONNode node = JSON.Parse("{}");
            node.Add("battle_log_id", id);
            GlobalSocket.Instance.Emit("guild_crusade_player_count", node);
        }
    }

    void OnAskPlayerCount(SocketIOEvent e) {
        if (onPlayerCount != null) {
            string message = null;
            // A missing or empty response field is reported to the callback as null rather than
            // skipped, so the caller always hears back once.
            if (e.data["response"] != null) {
                message = e.data["response"].ToString();
            }
            if (message != null && !string.IsNullOrEmpty(message)) {
                JSONNode recieved = JSON.Parse(message);
                onPlayerCount(recieved);
            } else {
                onPlayerCount(null);
            }
            onPlayerCount = null;
        }
    }

    /// <summary>
    /// Shows the loading indicator until OnSkillActive hides it. The callback becomes the one-shot
    /// onSkillActiveUpdate, and a null callback sends nothing.
    /// </summary>
    public static void ActiveGuildRaidSKill(GuildRaidSkillData skillData, string battleID, Action<JSONNode> callback) {
        if (callback != null) {
            var boss = CoopBossSocket.Instance;
            boss.onSkillActiveUpdate = callback;
            Utility.showLoadingIndicator(false, 0.5f);
            JSONNode node = JSON.Parse("{}");
            node.Add("guild_id", skillData.guildID);
            node.Add("buff_id", skillData.buffID);
            node.Add("battle_log_id", battleID);
            GlobalSocket.Instance.Emit("guild_boss_buff_trigger", node);
        }
    }

    /// <summary>
    /// Every trigger response, from this client or any other, goes to onSkillActive. Only the first
    /// one after a request also reaches the one-shot callback, which is then cleared.
    /// </summary>
    void OnSkillActive(SocketIOEvent e) {
        Utility.hideHalfLoadingIndicator();
        string message = null;
        if (e.data["response"] != null) {
            message = e.data["response"].ToString();
        }
        if (onSkillActive != null) {
            if (message != null && !string.IsNullOrEmpty(message)) {
                JSONNode recieved = JSON.Parse(message);
                onSkillActive(recieved);
            }
            else {
                onSkillActive(null);
            }
        }
        if (onSkillActiveUpdate != null) {
            if (message != null && !string.IsNullOrEmpty(message)) {
                JSONNode recieved = JSON.Parse(message);
                onSkillActiveUpdate(recieved);
            }
            else {
                onSkillActiveUpdate(null);
            }
            onSkillActiveUpdate = null;
        }
    }
}
