/*
 * Keeps per-player settings (team IDs, tutorial progress, per-system tutorial flags) and
 * device-wide sound switches in Unity PlayerPrefs. One shared instance is created by the first
 * successful MyLocalSetting call and returned on every later call, even when a different player ID
 * is passed. The constructor loads stored values, or writes defaults through save when the player
 * has no marker key yet. Property setters write to PlayerPrefs only when the value actually
 * changes. Per-player keys are the enum name with the player ID appended, for example
 * "normalTeamID_" plus the ID.
 */
using UnityEngine;
using SimpleJSON;

// save game setting and team setting to local storage.
public class LocalSetting  {
	protected enum SettingKey{
		playerID_,
		normalTeamID_,
		sevenDayTeamID_,
		soundEffect,
		backgroundMusic,
		TutorialID_,
	}
	
	protected string playerID;
	
	protected int _normalTeamID, _sevenDayTeamID;
	
	protected int _PVP_ATK_TeamID, _PVP_DEF_TeamID; 
	
	protected int currentTutorialId;
	protected bool _soundEffect, _backgroundMusic;

	protected LocalSetting(string playerID){
		this.playerID = playerID;
		load(playerID);
	}

	
	
	protected static LocalSetting setting = null;
	#region property
	public int NormalTeamID{
		get{return _normalTeamID; }
		set{
			if( _normalTeamID != value ){
				_normalTeamID = value;
				PlayerPrefs.SetInt(SettingKey.normalTeamID_.ToString() + playerID, _normalTeamID);
			}
		}
	}
	
	public int CurrentTutorialID
	{
		get { return currentTutorialId; }
		set
		{
			// Tutorial progress only moves forward, except for -1, which is always accepted. With
			// 3 stored, setting 2 is ignored, setting 5 stores 5, and setting -1 stores -1.
			if (currentTutorialId < value || value == -1)
			{
				currentTutorialId = value;
				PlayerPrefs.SetInt(SettingKey.TutorialID_.ToString() + playerID, currentTutorialId);
			}
		}
	}
	
	public bool isSystemTutorialFinished(GameSystemBlocker.BlockedSystemType key)
	{
		// Each flag's key is "TutorialID_" plus the player ID plus the system name. A system with
		// no stored key counts as not finished.
		if (PlayerPrefs.HasKey(SettingKey.TutorialID_.ToString() + playerID + key.ToString()))
		{
			bool result = PlayerPrefsX.GetBool(SettingKey.TutorialID_.ToString() + playerID + key.ToString());
			Utility.Trace("[isSystemTutorialFinished] " + SettingKey.TutorialID_.ToString() + playerID + key.ToString() + ": " + result);
			return result;	
		}
		return false;
	}
	public void setTutorialID(GameSystemBlocker.BlockedSystemType key , bool _value = true)
	{
		PlayerPrefsX.SetBool(SettingKey.TutorialID_.ToString() + playerID + key.ToString(), _value);
	}
	
	
	public int SevenDayTeamID{
		get{return _sevenDayTeamID; }
		set{
			if( _sevenDayTeamID != value ){
				_sevenDayTeamID = value;
				PlayerPrefs.SetInt(SettingKey.sevenDayTeamID_.ToString() + playerID, _sevenDayTeamID);
			}
		}
	}
	
	public int PVP_ATK_TeamID{
		// Both PvP team IDs are fixed at 5 and 6 and do not read the backing fields.
		get{return 5; }
	}
	
	public int PVP_DEF_TeamID{
		get{return 6; }
	}
	#endregion
	
	#region property
	
	public bool SoundEffect{
		get{return _soundEffect; }
		set{
			if( _soundEffect != value ){
				_soundEffect = value;
				// Sound keys carry no player ID, so every player on the device shares these two
				// switches.
				PlayerPrefsX.SetBool(SettingKey.soundEffect.ToString(), _soundEffect);
			}
		}
	}
	
	public bool BGM{
		get{return _backgroundMusic; }
		set{
			if( _backgroundMusic != value ){
				_backgroundMusic = value;
				PlayerPrefsX.SetBool(SettingKey.backgroundMusic.ToString(), _backgroundMusic);
			}
		}
	}
	#endregion
	

	
	public static LocalSetting MyLocalSetting(string playerID) {
		// A null or empty ID returns null and creates no instance.
		if(string.IsNullOrEmpty(playerID)){
			return null;
		}
		if( setting == null ){
			setting = new LocalSetting(playerID);
		}
		return setting;
	}
	
	protected void load(string playerID){
		
		// The playerID_ marker key, written only by save, shows whether this player was set up on
		// the device before.
		if( PlayerPrefs.HasKey(SettingKey.playerID_.ToString() + playerID) ){
			_normalTeamID = PlayerPrefs.GetInt(SettingKey.normalTeamID_.ToString() + playerID);
			_sevenDayTeamID = PlayerPrefs.GetInt(SettingKey.sevenDayTeamID_.ToString() + playerID);
			currentTutorialId = PlayerPrefs.GetInt(SettingKey.TutorialID_.ToString() + playerID);
		} else{
			_normalTeamID = _sevenDayTeamID = 0;
			_PVP_ATK_TeamID = 5; _PVP_DEF_TeamID = 6;
			// A new player starts at tutorial ID -1.
			currentTutorialId = -1;
			save();
		}
		
		// Sound switches are read back whichever branch ran. On first run, save has just written
		// the current field values.
		_soundEffect = (bool) PlayerPrefsX.GetBool(SettingKey.soundEffect.ToString());
		_backgroundMusic = (bool) PlayerPrefsX.GetBool(SettingKey.backgroundMusic.ToString());
	}
	
	protected void save(){
		PlayerPrefs.SetString(SettingKey.playerID_.ToString() + playerID, playerID);
		PlayerPrefs.SetInt(SettingKey.normalTeamID_.ToString() + playerID, _normalTeamID);
		PlayerPrefs.SetInt(SettingKey.sevenDayTeamID_.ToString() + playerID, _sevenDayTeamID);
		PlayerPrefsX.SetBool(SettingKey.soundEffect.ToString(), _soundEffect);
		PlayerPrefsX.SetBool(SettingKey.backgroundMusic.ToString(), _backgroundMusic);
		PlayerPrefs.SetInt(SettingKey.TutorialID_.ToString() + playerID, currentTutorialId);
	}
	
	/// <summary>
	/// Empty method body.
	/// </summary>
	protected void saveChatTamplate(){
	
	}
	
}
