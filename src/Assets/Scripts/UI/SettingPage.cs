/*
 * Settings page with music and sound sliders, a frame-rate switch, and buttons that open the
 * battle and notification popups and the item backpack and chat template pages. Slider changes are
 * clamped, stored in Config.CurrentSetting and applied straight to the audio sources. The
 * frame-rate switch flips its stored value between 0 and 1 together with Config.targetFPS60. Every
 * change schedules a save through saveSetting, which restarts a one-second timer so a burst of
 * changes is saved once. Appearing and disappearing set MainSceneController's isShowingSetting
 * flag when a main scene exists.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class SettingPage : PageControllerBase
{
    public UISlider MusicVolumeSlider;
    public UISlider SoundVolumeSlider;
    public UIButton PerformanceBtn;

    [SerializeField]
    private GameObject _battleConfigPrefab, _notificationSettingPrefab;

    [SerializeField]
    private GameObject itemBackpackPrefab;

    [SerializeField]
    private GameObject chatTemplateSettingPrefab;

    public override void pageSignature()
    {
        signature = PageSignature.StageSelectionLayer;
    }

    // Use this for initialization
    protected void Start()
    {
        base.Start();
        title = "其他";
        MusicVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
        SoundVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        updateSwitchBtn();
        
    }

    public override void didAppear()
    {
        base.didAppear();
        MainSceneController mainScene = MainSceneController.Instance;
        if (mainScene != null)
        {
            // Cleared again in didDisappear; when no main scene exists, both steps do nothing.
            mainScene.isShowingSetting = true;
        }
    }

    public override void didDisappear()
    {
        base.didDisappear();
        MainSceneController mainScene = MainSceneController.Instance;
        if (mainScene != null)
        {
            mainScene.isShowingSetting = false;
        }
    }


    private void updateSwitchBtn()
    {
        // Only a stored 1 shows the right-hand sprite; any other value shows the left one.
        if (Config.CurrentSetting[ConfigKey.kLocalSettingFPS].AsInt == 1)
            PerformanceBtn.normalSprite = "Switch_R";
        else
            PerformanceBtn.normalSprite = "Switch_L";
    }

    /// <summary>
    /// The pending delayed save, kept so that a newer change can cancel it.
    /// </summary>
    IEnumerator _saveSettingCorouting = null;
    IEnumerator saveSettingAfterDelay()
    {
        yield return new WaitForSeconds(1f);
        Config.saveCurrentSetting();
    }

    void saveSetting()
    {
        // Example: changes at 0.0, 0.3 and 0.6 s each cancel the pending save, so a single save
        // runs at 1.6 s.
        if (_saveSettingCorouting != null)
        {
            StopCoroutine(_saveSettingCorouting);
            _saveSettingCorouting = null;
        }

        _saveSettingCorouting = saveSettingAfterDelay();
        StartCoroutine(_saveSettingCorouting);
    }
    public void OnBGMChanged()
    {
        // Clamp01 keeps the stored and applied volume between 0 and 1.
        float value = Mathf.Clamp01(MusicVolumeSlider.value);
        Config.CurrentSetting[ConfigKey.kLocalSettingBGM] = new JSONData(value);

        Utility.Log("BGM: " + value);
        SoundManger.SharedInstance._bgmAudioSource.volume = value;

        saveSetting();
    }

    public void OnSFXChanged()
    {
        float value = Mathf.Clamp01(SoundVolumeSlider.value);
        Config.CurrentSetting[ConfigKey.kLocalSettingSFX] = new JSONData(value);

        Utility.Log("SFX: " + value);
        SoundManger.SharedInstance._sfxAudioSource.volume = value;
        
        saveSetting();
    }

    public void OnPerformanceChanged()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Any stored value other than 1 is switched to 1, so after this call the value is always 0
        // or 1.
        if (Config.CurrentSetting[ConfigKey.kLocalSettingFPS].AsInt == 1)
        {
            Config.CurrentSetting[ConfigKey.kLocalSettingFPS] = new JSONData(0);
            Config.targetFPS60 = false;
        }
        else
        {
            Config.CurrentSetting[ConfigKey.kLocalSettingFPS] = new JSONData(1);
            Config.targetFPS60 = true;
        }

        saveSetting();

        updateSwitchBtn();
    }

    public void OnBattleConfig()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        CommonMethod.ShowPopUpPage(_battleConfigPrefab);
    }

    public void OnNotificationSetting()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        CommonMethod.ShowPopUpPage(_notificationSettingPrefab);
    }

    public void onAnnouncementClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }

    public void onGameWebPageClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }

    public void onCSClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("contactMethod"), string.Empty, null);
    }


    public void onItemBackpackClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // With no prefab assigned, only the click sound plays.
        if (itemBackpackPrefab != null)
        {
            GameObject go = GameObject.Instantiate(itemBackpackPrefab) as GameObject;
            ItemBackpackPage page = go.GetComponent<ItemBackpackPage>();
            // The backpack is filled before the page is pushed onto the navigation stack.
            page.setupItemBackPack();

            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, null);
        }
    }

    public void onChatTemplateClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (chatTemplateSettingPrefab != null)
        {
            GameObject go = GameObject.Instantiate(chatTemplateSettingPrefab) as GameObject;
            ChatTemplatePage page = go.GetComponent<ChatTemplatePage>();

            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page);
        }
    }

    public void onCreditClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
    }
}
