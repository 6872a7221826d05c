/*
 * Shows four battle options as switches loaded from Config, plays a sound on each toggle, and
 * writes the values back only when the popup closes. Start records the state of each
 * switchButtonList entry after loading. On close, that record is compared with the switches index
 * by index. If any switch differs, all four named switches are copied into Config and saved in one
 * call.
 */
using UnityEngine;

public class BattleConfigurePopupPage : PopupPageContainer
{
    public SwitchButton _skipPetAni;

    public SwitchButton _skipGodAni;

    public SwitchButton _showStorySwitch;

    public SwitchButton _speedUpAutoConnect;

    public SwitchButton[] switchButtonList;

    private bool[] oldSetting;

    private void Start()
    {
        base.Start();

        // SetOn runs before the handler below is attached, so loading the stored values does not
        // pass through OnSwitchValueChanged.
        _skipPetAni.SetOn(Config.Notification_SKIP_PET_SKILL_ANI, false);
        _skipGodAni.SetOn(Config.Notification_SKIP_GOD_SKILL_ANI, false);
        _showStorySwitch.SetOn(Config.Notification_PLAY_STORY, false);
        _speedUpAutoConnect.SetOn(Config.Notification_SPEED_UP_AUTO_CONNECT, false);

        oldSetting = new bool[switchButtonList.Length];

        for (int i = 0; i < switchButtonList.Length; i++)
        {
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
        // A switch toggled and then toggled back matches its snapshot, so it causes no save.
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

        Config.Notification_SKIP_PET_SKILL_ANI = _skipPetAni.On;
        Config.Notification_SKIP_GOD_SKILL_ANI = _skipGodAni.On;
        Config.Notification_PLAY_STORY = _showStorySwitch.On;
        Config.Notification_SPEED_UP_AUTO_CONNECT = _speedUpAutoConnect.On;

        Config.saveCurrentSetting();
    }
}
