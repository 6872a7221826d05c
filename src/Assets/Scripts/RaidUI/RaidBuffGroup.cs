/*
 * One HUD icon for all active buffs that share an id, keyed by owner. Refresh requires the base
 * check to pass, reloads the icon, prunes expired buffs only once the cached nextEnd has passed,
 * and shows a countdown for the buff that ends soonest. An emptied group hides itself and asks
 * RaidUI to rebuild.
 */
using System.Collections.Generic;

using UnityEngine;


public class RaidBuffGroup : RaidUIIcon
{
    public int groupId;
    public string groupName = string.Empty;
    public Dictionary<string, RaidBuff> buffs = new Dictionary<string, RaidBuff>();
    /// <summary>
    /// nextEnd caches the earliest live end time, and its initial 0 forces a full scan on the first
    /// Refresh.
    /// </summary>
    public long nextEnd;

    #region - Properties -

    public int Count
    {
        get { return buffs.Count; }
    }

    #endregion - Properties -

    #region - Implements -

    public override bool Refresh()
    {
        // If the base check fails or the group is empty, it returns false so RaidUI destroys the
        // group.
        var continue2 = base.Refresh();
        if (continue2 && Count > 0)
        {
            // The icon comes from the group id, so group 12 loads "/guildskill/12.png".
            tex.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(groupId.ToString()));

            var kill = new List<string>();
            var unix = GameTime.UnixTime(false, true);
            if (nextEnd <= unix) //有人死了, 要重新檢查
            {
                // Starting at MaxValue lets the first live buff set the minimum; if none are live,
                // it stays at MaxValue.
                nextEnd = long.MaxValue;
                foreach (var pair in buffs) //尋找期限最短者
                {
                    var aEnd = pair.Value.endTime;
                    if (aEnd <= unix)
                    {
                        kill.Add(pair.Key);
                    }
                    else if (aEnd < nextEnd) //只找活著的
                    {
                        nextEnd = pair.Value.endTime;
                    }
                }
                
                // Expired keys are removed after the scan because buffs cannot change while it is
                // enumerated.
                foreach (var item in kill)
                {
                    buffs.Remove(item);
                }
            }
            
            if (buffs.Count == 0)
            {
                gameObject.SetActive(false);
                // Returns true after this, and RaidUI then destroys the group in its empty-group
                // pass because Count is 0.
                ui.RefreshBuffs();
            }
            else if (nextEnd > unix) //顯示最短期限者
            {
                System.TimeSpan remain = System.TimeSpan.FromSeconds(nextEnd - unix);
                // Shows minutes and seconds: 125 seconds shows "02:05", and minutes above 99 print
                // in full.
                timer.text = string.Format("{0:00}:{1:00}", (int)remain.TotalMinutes, remain.Seconds);
            }

            return true;
        }
        return false;
    }

    #endregion - Implements -

    #region - Events -

    public void OnClick_Detail()
    {
        ui.uiBuffs.ShowBoostDetail(buffs);
    }

    #endregion - Events -
}
