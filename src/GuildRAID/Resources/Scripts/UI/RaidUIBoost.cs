/*
 * Shows one guild raid skill boost in a confirmation panel and, when confirmed, activates it on
 * the server for the current battle. Set fills the labels and the icon from the skill setting
 * looked up by buffID. OnClick_Confirm starts the Call coroutine. Call waits for the socket
 * callback, adds the returned buff to the shared RaidUI, refreshes the buff display, and then
 * hides the panel and the board mask.
 */
using UnityEngine;
using System.Collections;

public class RaidUIBoost : MonoBehaviour
{
    [HideInInspector]
    public RaidUI ui;
    public GuildRaidSkillData boostData;

    public UIPanel panel;
    public UILabel name;
    public UILabel duration;
    public ImageFromFile icon;
    public UILabel description;

    [HideInInspector]
    public string battleId = string.Empty;

    public Coroutine co;

    #region BOOST

    public void Set(GuildRaidSkillData boost)
    {
        // The lookup goes by the boost's buffID, and the setting supplies every shown text.
        GuildRaidSkillSetting setting = ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting[boost.buffID];
        boostData = boost;
        name.text = setting.name;
        icon.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(boost.buffID));
        description.text = setting.GetDescription();
        // Shown in minutes: a setting duration of 600 gives 10, followed by the localized minute
        // word.
        duration.text = (setting.duration / 60) + Localization.Get("minuteLong");
    }

    #endregion

    #region ACTION

    public void OnClick_Cancel()
    {
        gameObject.SetActive(false);
        ((GameSystem_LinkMatch)ui.mode.core).ShowBoardMask(false);
    }

    public void OnClick_Confirm()
    {
        // The co guard stops a second tap from sending another activation while one is still
        // pending.
        if (this.co == null)
        {
            this.co = StartCoroutine(Call());
        }
    }

    protected IEnumerator Call()
    {
        Utility.showLoadingIndicator(false, 0.5f);
        bool wait = true;
        CoopBossSocket.ActiveGuildRaidSKill(boostData, ui.mode.battle.Meta.BattleLogId, (result) =>
        {
            ui.AddRaidBuff(result);
            wait = false;
        });
        // Polls once per frame until the callback clears wait. If the callback never runs, the
        // loader stays up and co stays set, so later confirms are ignored.
        while (wait)
        {
            yield return null;
        }
        Utility.hideHalfLoadingIndicator();
        co = null;
        ui.RefreshBuffs();
        // Hides the panel and removes the board mask through the cancel handler, run slightly
        // later instead of in this frame.
        Invoke("OnClick_Cancel", 0.01f);
        yield break;
    }

    #endregion
}
