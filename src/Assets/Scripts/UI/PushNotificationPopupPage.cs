/*
 * Shows seven push-notification switches loaded from Config, plays a sound on each toggle, and
 * writes the values back only when the popup closes and something differs from when it opened.
 */
using UnityEngine;

public class PushNotificationPopupPage : PopupPageContainer
{
    public SwitchButton _apSwitch;

    public SwitchButton _dailyLoginSwitch;

    public SwitchButton _dailyBossSwitch;

    public SwitchButton _freeDrawSwitch;

    public SwitchButton _fdCoopRoomSwitch;
    
    public SwitchButton _guildCoopRoomSwitch;

    public SwitchButton _skillConfirmSwitch;

    /// <summary>
    /// These are the switches recorded and compared on close; the seven named fields are the ones
    /// written to Config.
    /// </summary>
    public SwitchButton[] switchButtonList;

    /// <summary>
    /// State of each switchButtonList entry right after loading, by index.
    /// </summary>
    private bool[] oldSetting;
    private void Start()
    {
        base.Start();

        _apSwitch.SetOn(Config.Notification_FULL_AP, false);
        _dailyLoginSwitch.SetOn(Config.Notification_DAILY_LOGIN, false);
        _dailyBossSwitch.SetOn(Config.Notification_GUILD_BOSS, false);
        _freeDrawSwitch.SetOn(Config.Notification_FREE_GACHA, false);
        _fdCoopRoomSwitch.SetOn(Config.Notification_COOP_FD, false);
        _guildCoopRoomSwitch.SetOn(Config.Notification_COOP_GUILD, false);
        _skillConfirmSwitch.SetOn(Config.Notification_SKILL_CONFIRM, false);


        oldSetting = new bool[switchButtonList.Length];

        for (int i = 0; i < switchButtonList.Length; i++)
        {
            // Attached after the SetOn calls, so loading the values does not play the toggle sound
            // through this handler.
            switchButtonList[i].OnValueChanged = new SwitchButton.OnValueChangedDelegate(OnSwitchValueChanged);
            oldSetting[i] = switchButtonList[i].On;
        } 

        this.onCloseDelegate = () => 
        {
            OnCloseCallBack();
        };
     }

    public void OnSwitchValueChanged(SwitchButton sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
    }

    public void OnCloseCallBack()
    {
        bool hasChange = false;
        // A switch toggled and then toggled back matches its snapshot and triggers no save.
        for (int i = 0; i < oldSetting.Length; i++)
        {
            if (oldSetting[i] != switchButtonList[i].On)
            {
                hasChange = true;
                break;
            }
        }
        if (!hasChange)
        { return; }
        // On any difference all seven values are written and saved in one call.
        Config.Notification_FULL_AP = _apSwitch.On;
        Config.Notification_DAILY_LOGIN = _dailyLoginSwitch.On;
        Config.Notification_GUILD_BOSS = _dailyBossSwitch.On;
        Config.Notification_FREE_GACHA = _freeDrawSwitch.On;
        Config.Notification_COOP_FD = _fdCoopRoomSwitch.On;
        Config.Notification_COOP_GUILD = _guildCoopRoomSwitch.On;
        Config.Notification_SKILL_CONFIRM = _skillConfirmSwitch.On;          

        Config.saveCurrentSetting();
    }
}
