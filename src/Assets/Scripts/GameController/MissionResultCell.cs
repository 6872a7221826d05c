/*
 * Displays one battle mission row: ImportMission sets the reward icon and reads the description
 * from the system config by mission ID. Setting Status redraws the crown and status sprite at
 * once, and Awake sets Not_Get so a new cell starts with the crown off and the status hidden.
 * Just_Get also starts a coroutine that plays the crown sound, shows the light burst, enables the
 * status sprite's scale and alpha tweens, then grows the crown, swaps it to the on sprite, shrinks
 * it and returns it to normal size.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using GameEngine_Battle;

public class MissionResultCell : MonoBehaviour
{
	public enum MissionStatus
	{
		Not_Get,
		Just_Get,
		Got
	}

	public RewardData RewardData;

	[SerializeField] protected RewardIconController _rewardIcon;
	[SerializeField] protected UISprite _crownSprite;
	[SerializeField] protected UILabel _descriptionLabel;
	[SerializeField] protected UISprite _statusSprite;
	[SerializeField] protected GameObject _lightBurst;

	MissionStatus _status;
	 

	public MissionStatus Status
	{
		get
		{
			return this._status;
		}
		set
		{
			this._status = value;
			// Redraws on every assignment, even an unchanged one, so setting Just_Get twice
			// replays the animation.
			updateStatusUI();
		}
	}

	void Awake()
	{
		Status = MissionStatus.Not_Get;
	}

	void Start()
	{
	} 
	void Update()
	{
	}

	public void ImportMission(BattleMission mission)
	{
		this.RewardData = mission.RewardData;
		this._rewardIcon.SetupRewardData(mission.RewardData);
		this._descriptionLabel.text = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_setting"][mission.MissionId]["description"].Value;
	}

	void updateStatusUI()
	{
		switch (this._status)
		{
			case MissionStatus.Got:
				this._crownSprite.spriteName = "Crown_On_B";
				this._statusSprite.spriteName = "Got2"; 
				this._statusSprite.alpha = 1;
				this._statusSprite.width = 100;
				this._statusSprite.height = 35;
				break;
			case MissionStatus.Just_Get:
				// The crown stays off here; justGetAnimation switches it on after its first 0.3
				// second step.
				this._crownSprite.spriteName = "Crown_Off_B";
				this._statusSprite.spriteName = "Text_Get";
				this._statusSprite.width = 100;
				this._statusSprite.height = 44;
				StartCoroutine(justGetAnimation());
				break;
			default:
				this._crownSprite.spriteName = "Crown_Off_B";
				this._statusSprite.spriteName = string.Empty;
				this._statusSprite.alpha = 0;
				break;
		}
	}

	System.Collections.IEnumerator justGetAnimation()
	{
		
		SoundManger.PlaySound (SoundManger.SoundEffectType.battle_get_crown);
		// Alpha is zeroed before the tweens are enabled, so the sprite starts hidden.
		this._statusSprite.alpha = 0;
		this._lightBurst.gameObject.SetActive(true);
		AudioSource audio1 = _lightBurst.GetComponentInChildren<AudioSource>();
		if (audio1 != null)
		{
			audio1.volume = 0;
		}
		this._statusSprite.GetComponent<TweenScale>().enabled = true;
		this._statusSprite.GetComponent<TweenAlpha>().enabled = true;

		CommonMethod.scaleTo(this._crownSprite.gameObject,new Vector3(1.2f, 1.2f, 1.2f),0.3f,0, UITweener.Style.Once, UITweener.Method.Linear, null);

		yield return new WaitForSeconds(0.3f);

		this._crownSprite.spriteName = "Crown_On_B";
		
		CommonMethod.scaleTo(this._crownSprite.gameObject,new Vector3(0.8f, 0.8f, 0.8f),0.1f,0, UITweener.Style.Once, UITweener.Method.Linear, null);

		yield return new WaitForSeconds(0.1f);

		CommonMethod.scaleTo(this._crownSprite.gameObject,Vector3.one,0.05f,0, UITweener.Style.Once, UITweener.Method.Linear, null);	

		yield return null;
	}
}
