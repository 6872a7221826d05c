/*
 * Shows one buff's icon and countdown. Set stores the buff and loads its icon, and Refresh updates
 * the timer only when the base check passes.
 */
using UnityEngine;


public class RaidBuffIcon : RaidUIIcon
{
    public RaidBuff buff;

    public void Set(RaidBuff buff)
    {
        this.buff = buff;
        tex.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(buff.id));
    }

    public override bool Refresh()
    {
        var result = base.Refresh();
        if (result)
        {
            System.TimeSpan remain =
                System.TimeSpan.FromSeconds(buff.endTime - GameTime.UnixTime(false, true));
            // A negative remainder is clamped, so an expired buff shows "00:00", while 3725
            // seconds shows "62:05".
            if (remain.CompareTo(System.TimeSpan.Zero) <= 0)
            {
                remain = System.TimeSpan.Zero;
            }
            timer.text = string.Format("{0:00}:{1:00}", (int)remain.TotalMinutes, remain.Seconds);
        }
        return result;
    }
}
