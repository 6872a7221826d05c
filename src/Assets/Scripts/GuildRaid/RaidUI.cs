/*
 * Drives the raid HUD: the boost button, buff icons grouped by buff id, and the room member count.
 * Start sets the button state, loads the boost icon, builds the buffs and schedules the first
 * AskHowManyInRoom after 10 seconds; each socket reply schedules the next poll. AddRaidBuff passes
 * a socket buff to the mode and rebuilds the groups. RefreshBuffs removes expired buffs from
 * mode.raidBuffs, destroys empty groups, sorts buffs into groups by numeric id, refreshes each
 * group and destroys those whose Refresh returns false. A group that empties calls RefreshBuffs
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RaidUI : MonoBehaviour
{
    public BattleMode_GuildBoss mode;

    [Header("- Raid Members -")]
    public UIWidget groupMembers;
    public UILabel memberCount;
    public bool waitSocket;

    [Header("- Raid Boost -")]
    public UIWidget groupBoost;
    public UIButton btnBoost;
    public ImageFromFile btnIcon;
    public RaidUIBoost uiBoost;

    /// <summary>
    /// Keyed by the numeric form of RaidBuff.id; each group keys its own buffs by belong.
    /// </summary>
    private Dictionary<int, RaidBuffGroup> dictBuffs = new Dictionary<int, RaidBuffGroup>();

    [Header("- Raid Buffs -")]
    public RaidUIBuffsView uiBuffs;
    public GameObject prefabBuffIcon;
    public GameObject prefabBuffGroup;

    public bool isShow { get { return uiBoost != null && uiBoost.gameObject.activeInHierarchy; } }

    public void OnClick_Boost()
    {
        var core = (GameSystem_LinkMatch)mode.core;
        // The boost panel opens only when boost data exists, the game is not in skill selection
        // and auto battle is off.
        if (mode.raidBoostData != null && mode.core._gameState != GameState.GAME_SELECTING_SKILL && core.hasAutoBattleFlag == false)
        {
            uiBoost.ui = this;
            uiBoost.Set(mode.raidBoostData);
            uiBoost.panel.sortingOrder = 6;
            uiBoost.gameObject.SetActive(true);

            core.ShowBoardMask(true);
        }
    }
    
    [ContextMenu("Refresh Buffs")]
    public void RefreshBuffs()
    {
        var unix = GameTime.UnixTime(false, true);
        // Keys are copied into a list before removal so the collection is not changed while it is
        // enumerated.
        var kill = new List<string>(mode.raidBuffs.Where(delegate (string user, RaidBuff buff)
        {
            // Null entries are kept. A buff with endTime 1000 counts as expired from time 1000
            // onwards.
            return buff != null && buff.endTime <= unix;
        })); //死亡的 Key
        //從背包中把死掉的 buff 去掉
        foreach (var item in kill) mode.raidBuffs.Remove(item);

        // Removes groups that were left empty by an earlier pass.
        var kill2 = new List<int>(dictBuffs.Where(delegate (int t, RaidBuffGroup grp)
        {
            return grp.Count <= 0;
        })); //死亡的 Group Key
        //把沒有任何成員的 Group 摧毀
        foreach (var item in kill2)
        {
            var go = dictBuffs[item].gameObject;
            // DestroyImmediate takes the group out of the hierarchy at once, before the grid
            // repositions below.
            DestroyImmediate(go);
            dictBuffs.Remove(item);
        }

        //將所有 Buffs 分堆到不同的 Group
        foreach (var item in mode.GetRaidBuffs<RaidBuff>())
        {
            // int.Parse throws for an id that is not numeric, so buff ids must be integers.
            int groupId = int.Parse(item.id);
            RaidBuffGroup grp = null;
            if (dictBuffs.ContainsKey(groupId))
            {
                grp = dictBuffs[groupId];
            }
            if (grp == null)
            {
                var go = Instantiate(prefabBuffGroup) as GameObject;
                go.transform.parent = uiBuffs.simple.transform;
                go.transform.Reset();
                grp = go.GetComponent<RaidBuffGroup>();
                grp.ui = this;
                grp.groupId = groupId;
                // The name has the form "12.Attack", combining the group id and the buff class.
                grp.groupName = string.Format("{0}.{1}", groupId, item.GetType().Name);
                dictBuffs[groupId] = grp;
            }
            // One entry per owner per group: a second buff with the same id and belong replaces
            // the first.
            grp.buffs[item.belong] = item;
        }

        //刷新所有 Buff Group
        var kill3 = new List<int>();
        foreach (var pair in dictBuffs)
        {
            var grp = pair.Value;
            // A false result marks the group for removal after the loop, because dictBuffs is
            // still being enumerated here.
            var continue2 = grp.Refresh();
            if (!continue2) kill3.Add(pair.Key);
        }

        //把沒有的 Buffs 移除
        foreach (var groupId in kill3)
        {
            var go = dictBuffs[groupId].gameObject;
            go.transform.parent = null;
            // Destroy is deferred to the end of the frame, so the group is detached and
            // deactivated first to keep the grid from laying it out now.
            go.SetActive(false);
            Destroy(go);
            dictBuffs.Remove(groupId);
        }

        uiBuffs.simple.repositionNow = true;
        uiBuffs.ScrollTo(0f);
    }

    void Start()
    {
        if (mode.CouldRaidBoost())
        {
            btnBoost.SetState(UIButtonColor.State.Normal, true);
        }
        else
        {
            btnBoost.SetState(UIButtonColor.State.Disabled, true);
        }

        // The collider follows the state, so a disabled button ignores clicks.
        btnBoost.GetComponent<BoxCollider>().enabled = btnBoost.state == UIButtonColor.State.Normal;
        if (btnBoost.state == UIButtonColor.State.Disabled)
        {
            // The child texture found through "Circle" and "Icon" is tinted with the button's
            // disabled color.
            var tex = btnBoost.transform.FindHiddenComponent<UITexture>("Circle", "Icon");
            if (tex != null)
            {
                tex.color = btnBoost.disabledColor;
            }
        }

        if (mode.raidBoostData != null)
        {
            btnIcon.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(mode.raidBoostData.buffID));
        }

        RefreshBuffs();

        Invoke("AskHowManyInRoom", 10f);
    }

    public void AddRaidBuff(SimpleJSON.JSONNode node)
    {
        if (node != null)
        {
            try
            {
                var boost = CoopBossSocket.RaidBoost.FromJson(node);
                mode.AddRaidBuff(boost);
                RefreshBuffs();

                // When the new boost belongs to the local player, the click is disabled and the
                // icon is greyed, but the button state itself is left unchanged.
                if (boost.user == MainGameController.RunningGame.playerInfo.UserID) 
                {
                    btnBoost.GetComponent<BoxCollider>().enabled = false;
                    btnBoost.GetComponentInChildren<UITexture>().color = new Color32(128, 128, 128, 255);
                }
            }
            catch { }
        }
    }

    public void AskHowManyInRoom()
    {
        // While waitSocket is true, the call does nothing and schedules no next poll. The next
        // poll is scheduled only from the callback, so polling stops if no reply arrives.
        if (!waitSocket)
        {
            string battleId = mode.battle.Meta.BattleLogId;
            CoopBossSocket.AskHowManyInRoom(battleId, (node) =>
            {
                var total = 0;
                // A reply without player_count shows 0.
                if (node != null && node["player_count"] != null)
                {
                    total = node["player_count"].AsInt;
                }
                memberCount.text = total.ToString();
                waitSocket = false;
                Invoke("AskHowManyInRoom", 10f);
            });
        }
    }
}
