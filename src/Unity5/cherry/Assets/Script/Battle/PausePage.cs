/*
 * Drives the in-battle pause panel: Show fills the stage title, wave text, volume sliders and up
 * to three mission rows with crowns from the player's saved mission data, then activates the
 * panel. Resume and quit taps call the delegates set by the owner before hiding the panel. Other
 * handlers send the co-op share request, toggle share targets and change volumes, where slider
 * drags save through a restarting delayed coroutine while the sound popup's confirm saves at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Battle;

public class PausePage : MonoBehaviour {
	public CoreGameSystem core;
	
	//Delegate
	public delegate void PausePageDelegate();
	public PausePageDelegate OnQuit;
	public PausePageDelegate OnResume;
	public UILabel stageName;
	public UI2DSprite TipsSprite;
	public UISprite ShareSprite;
	public UIButton QuiteBtn;
	public UIButton ResumeBtn;
	public UIButton FdBtn;
	public UIButton GuildBtn;
	public UIButton ConfirmBtn;
	public UIButton guideBtn;
	private bool _fdSelected = false;
	private bool _guildSelected = false;
	
	[SerializeField]
	private GameObject _arrow1, _arrow2;

	static APIRequester.OnAPIFailedResponse bpr;

	// -----------------------
	// Mission
	// -----------------------
	public UIWidget widInfo;
	[Header("Mission")]
	public UIWidget missionBox;
	public UIWidget[] missionGroup = new UIWidget[3];
	public UILabel missionWave;
	public UISprite[] missionCrown = new UISprite[3];
	public UILabel[] missionDesc = new UILabel[3];

	// -----------------------
	// BGM / SFX
	// -----------------------
	[Header("Sound")]
	public UIWidget soundPopup;
	public TweenAlpha soundAlpha;
	public TweenScale soundScale;
	public UISlider MusicVolumeSlider;
	public UISlider SoundVolumeSlider;

	// -----------------------
	// Function
	// -----------------------
	public void Show(CoreGameSystem core, BattleObject battle)
	{
		this.core = core;

		PlayerData player = MainGameController.RunningGame.playerInfo;
		JSONNode masterMissions = Config.CurrentSetting[ConfigKey.kSysConfig] ["battle_mission_setting"];

		if (battle.IsPVPBattle)
		{
			stageName.text = battle.BattleName;
		}
		else
		{
			stageName.text = string.Format("{0}. {1}", battle.BattleNumber, battle.BattleName);
		}

		missionWave.text = core.Mode.WaveString;

		MusicVolumeSlider.value = Config.CurrentSetting [ConfigKey.kLocalSettingBGM].AsFloat;
		SoundVolumeSlider.value = Config.CurrentSetting [ConfigKey.kLocalSettingSFX].AsFloat;

		guideBtn.gameObject.SetActive(!battle.IsPVPBattle);

		int missionCount = 0;
		// Missions show only for ordinary battles outside the guide; PVP, co-op and guide battles
		// leave missionCount at zero and take the compact layout below.
		if (!battle.IsPVPBattle && !battle.IsCoopBattle && !core.isGuide)
		{
			JSONArray jsonCrownIDs = null;
			// Completed mission serial ids sit under battle_mission keyed by chapter id then
			// battle id; with no match jsonCrownIDs stays null and every crown shows off.
			foreach(var chapter in player.MetaNode["battle_mission"].JSONDict)
			{
				if(chapter.Key == battle.ChapterId) {
					foreach (var stage in chapter.Value.JSONDict) {
						if(stage.Key == battle.BattleId) {
							jsonCrownIDs = stage.Value.AsArray;
						}
					}
				}
			}

			// There are three row slots: a battle with fewer missions hides the spare rows, one
			// with more shows only the first three.
			for(int i =0; i < 3; i++)
			{
				if(i <battle.Meta.Missions.Count)
				{
					missionGroup[i].gameObject.SetActive(true);
					BattleMission mission = battle.Meta.Missions[i];

					missionDesc[i].text = masterMissions[mission.MissionId]["description"].Value;

					// Crown
					bool isCompleted =false;
					if(jsonCrownIDs != null) {
						foreach(JSONNode jn in jsonCrownIDs.AsArray) {
							if(jn.Value == mission.SerialId) {
								isCompleted =true;
								break;
							}
						}
					}
					if(isCompleted)
						missionCrown[i].spriteName ="Crown_On";
					else
						missionCrown[i].spriteName ="Crown_Off";
					missionCount += 1;
				}
				else
				{
					missionGroup[i].gameObject.SetActive(false);
				}
			}
		}

		// the mission setup
		if (missionCount > 0)						// if mission => hold the size
		{
			// The info widget spans from 50 below to 400 above its parent's middle, 450 units
			// tall; without missions it shrinks to 85 through 265, 180 units.
			missionBox.gameObject.SetActive(true);
			widInfo.bottomAnchor.Set(0.5f, -50);			// for mission auto size
			widInfo.topAnchor.Set (0.5f, 400);
		}
		else
		{
			missionBox.gameObject.SetActive(false);
			widInfo.bottomAnchor.Set(0.5f, 85);		// for mission auto size
			widInfo.topAnchor.Set (0.5f, 265);
		}
		gameObject.SetActive (true);
	}

	void OnEnable() {
	}

	/// <summary>
	/// Locks each share button whose target was already sent, and the confirm button once both
	/// were; this method only disables.
	/// </summary>
	private void checkSharable() {
		if(_fdSelected) FdBtn.isEnabled = false;
		if(_guildSelected) GuildBtn.isEnabled = false;
		if(_fdSelected && _guildSelected) ConfirmBtn.isEnabled = false;
	}

	/// <summary>
	/// Tap resume button will call this function.(called by NGUIController)
	/// </summary>
	public void OnResumeTapped() {
		if (OnResume != null) {
			OnResume();
		}
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Tap quit button will call this function.(called by NGUIController)
	/// </summary>
	public void OnQuitTapped() {
		if (OnQuit != null) {
			OnQuit();
		}
		gameObject.SetActive (false);
	}
	
	/// <summary>
	/// Shares the current co-op battle by its log id through a GET request carrying 1 or 0 per
	/// target; on success the battle records the targets and the sent buttons lock, while on
	/// failure only the loading indicator is hidden.
	/// </summary>
	public void OnShareToFriend() {
		string apiPath = APIPath.CoopBattleShareTo.Replace("%BATTLE_LOG_ID%", BattleManager.GetCurrentBattle().Meta.BattleLogId);
		
		System.Collections.Hashtable requestParams = new Hashtable();
		requestParams.Add("share_to_fd", _fdSelected ? 1 : 0);
		requestParams.Add("share_to_guild", _guildSelected ? 1 : 0);
		
		APIRequest request = new APIRequest(apiPath, NetworkHandler.HTTP_METHOD_GET, requestParams);

		Utility.showLoadingIndicator(false, 0.5f);
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseObject2) {
			Utility.hideHalfLoadingIndicator();
			BattleObject battle = BattleManager.GetCurrentBattle();
			battle.IsSharedToFd = _fdSelected;
			battle.IsSharedToGuild = _guildSelected;
			checkSharable();
			PopupAlert.ShowAlertMessage("協力邀請已發出", 2f, "ff0000", 10002, false);
		}, delegate(WWW www, APIError apiError) {
			Utility.hideHalfLoadingIndicator();
		}, 15f, 30);
	}
	
	/// <summary>
	/// Flips the friend target and its sprite; confirm is re-enabled after any toggle, even one
	/// that clears both targets.
	/// </summary>
	public void OnFdBtnToggle() {
		_fdSelected = !_fdSelected;
		if(_fdSelected) {
			FdBtn.normalSprite = "Event_share_on";
		} else {
			FdBtn.normalSprite = "Event_share_off";
		}
		ConfirmBtn.isEnabled = true;
	}
	
	public void OnGuildToggle() {
		_guildSelected = !_guildSelected;
		if(_guildSelected) {
			GuildBtn.normalSprite = "Event_share_on";
		} else {
			GuildBtn.normalSprite = "Event_share_off";
		}
		ConfirmBtn.isEnabled = true;
	}
	
	public void OnBGMChanged() {
		// The clamped 0 to 1 value is stored as the BGM setting and applied to the music source at
		// once, while the disk write is delayed.
		var v = Mathf.Clamp01(MusicVolumeSlider.value);
		Config.CurrentSetting[ConfigKey.kLocalSettingBGM] = new JSONData(v);
		Utility.Log("BGM: " +  v);
		SoundManger.SharedInstance._bgmAudioSource.volume = v;
		
		saveSetting();
	}

	public void OnSFXChanged() {
		var v = Mathf.Clamp01(SoundVolumeSlider.value);
		Config.CurrentSetting[ConfigKey.kLocalSettingSFX] = new JSONData(v);
		Utility.Log("SFX: " + v);
		SoundManger.SharedInstance._sfxAudioSource.volume = v;
		
		saveSetting();
	}

	private IEnumerator _saveSettingCorouting;

	private IEnumerator saveSettingAfterDelay () {
		yield return new WaitForSeconds(0.3f);
		Config.saveCurrentSetting();
	}
	/// <summary>
	/// Debounces saving: each call stops the pending save and starts a fresh 0.3 second wait, so
	/// during a slider drag only the change followed by 0.3 seconds of quiet writes the settings.
	/// </summary>
	private void saveSetting () {
		if(_saveSettingCorouting != null){
			StopCoroutine(_saveSettingCorouting);
			_saveSettingCorouting = null;
		}
		_saveSettingCorouting = saveSettingAfterDelay();
		StartCoroutine(_saveSettingCorouting);
	}

	/// <summary>
	/// Resumes first so the panel closes, then shows the game explanation only in link-game mode.
	/// </summary>
	public void OnClick_Guide() {
		OnResumeTapped();

		if(core.Mode is BattleMode_LinkGame) {
			core.modeLinkGame.ShowGameExplain();
		}
	}

	public void OnClick_Sound () {
		// Sliders are reloaded from the stored settings so the popup opens on the saved values.
		MusicVolumeSlider.value = Config.CurrentSetting [ConfigKey.kLocalSettingBGM].AsFloat;
		SoundVolumeSlider.value = Config.CurrentSetting [ConfigKey.kLocalSettingSFX].AsFloat;
		soundPopup.gameObject.SetActive (true);
		soundAlpha.PlayForward ();
		soundScale.PlayForward ();
	}

	public void OnClick_SoundClose () {
		StartCoroutine (CloseSoundBox ());
	}

	public void OnClick_SoundConfirm () {
		// Confirm stores the raw slider values without clamping and saves immediately instead of
		// through the delayed save.
		float v = MusicVolumeSlider.value;
		Config.CurrentSetting[ConfigKey.kLocalSettingBGM] = new JSONData(v);
		SoundManger.SharedInstance._bgmAudioSource.volume = v;

		v = SoundVolumeSlider.value;
		Config.CurrentSetting[ConfigKey.kLocalSettingSFX] = new JSONData(v);
		SoundManger.SharedInstance._sfxAudioSource.volume = v;
		Config.saveCurrentSetting ();

		StartCoroutine (CloseSoundBox ());
	}

	/// <summary>
	/// Plays the popup's fade and scale backwards and gives them 0.2 seconds before deactivating
	/// it.
	/// </summary>
	public IEnumerator CloseSoundBox () {
		soundAlpha.PlayReverse ();
		soundScale.PlayReverse ();
		yield return new WaitForSeconds (0.2f);
		soundPopup.gameObject.SetActive (false);
	}
}
