/*
 * Central audio player: a lazily created singleton that persists across scenes and owns one
 * looping background-music AudioSource and one one-shot effect AudioSource. Effects are requested
 * by enum key, which is mapped to a file name, or directly by name; music is requested by name.
 * Each request first looks in bgmDict or sfxDict. On a miss, a coroutine loads the file from the
 * persistent assets directory, caches it and then plays it. Preload can fill both caches from an
 * asset bundle file, and every music start discards all other cached music clips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class SoundManger : MonoBehaviour 
{
	/// <summary>
	/// Effect keys. None, mnu_pet_up and mnu_pet_down have no file in the mapping below, so
	/// PlaySound plays nothing for them.
	/// </summary>
	public enum SoundEffectType 
	{
		None					=0,
		func_summon				=1,
		func_achievement_reach	=2,
		
		battle_connet_new_rune  =3,
		battle_roll_back_rune   =4,
		battle_success          =5,
		battle_fail_01          =6,
		battle_fail_02          =7,
		battle_remove_rune      =8,
		battle_turn_end         =9,
		battle_boss_wave        =10,
		battle_skill_ready      =11,
		battle_treasure_chest   =12,
		battle_get_coin         =13,
		battle_god_btn_click    =14,
		battle_skill_cut_scene  =15,
		battle_get_crown        =16,
		battle_retry_btn_click  =17,
		battle_result_add_exp   =18,
		battle_acc_rank_up      =19,
		
		battle_buff01           =20,
		battle_debuff01         =21,
		battle_buff02           =22,
		battle_debuff02         =23,
		
		battle_rune_bomb 		=24,
		battle_rune_thunder 	= 25,
		battle_rune_line        =26,
		battle_hp_recover       =27,
		
		battle_continue         =28,
		/////////////////////
		btn_blocked             =29,
		btn_valueChange         =30,
		btn_confirm             =31,
		btn_cancel              =32,
		popup_show_alert        =33,
		popup_show_normal       =34,
		page_change             =35,
		btn_footer              =36,
		btn_nonFooter           =37,
		popup_close             =38,
		btn_back                =39,
		func_dailyReward_clear  =40,
		reward_getOnce          =41,
		reward_getAll           =42,
		reward_seal             =43,
		func_pet_levelUp        =44,
		func_pet_qualityUp      =45,
		func_pet_potentia       =46,
		func_pet_starUp         =47,
		func_summon_backpack    =48,
		func_god_starUp         =49,
		func_god_levelUp_normal =50,
		func_god_levelUp_bigPoint = 51,
		btn_changeTeam          =52,
		func_buy_success        =53,
		func_buy_fail           =54,
		func_guild_buildingEXP  =55,
		func_guild_buildingLevelUp = 56,
		func_guild_worship      =57,
		btn_battle              =58,
		btn_guild_editor        =59,
		
		story_shake             =60,
		mnu_pet_up              =61,
		mnu_pet_down            =62,
	}
	
	/// <summary>
	/// Set in the inspector or created by SharedInstance.
	/// </summary>
	public AudioSource _bgmAudioSource;
	public AudioSource _sfxAudioSource;
	
	private static SoundManger _instance;

	/// <summary>
	/// Default music file names. Like any name given to PlayBackgroundMusic, they are looked up in
	/// bgmDict first and then under the /bgm/ folder.
	/// </summary>
	public static string LandingBackgroundMusicName = "bgm_landing.mp3";
	public static string MainSceneBackgroundMusicName = "bgm_main.mp3";
	public static string BattleSceneBackgroundMusicName = "bgm_fight.mp3";
	public static string BossWaveBackgroundMusicName = "bgm_boss.mp3";

	/// <summary>
	/// Maps effect keys to file names under /sfx/. Some keys share a file (popup_show_alert and
	/// popup_show_normal, btn_confirm and btn_nonFooter), so they share one cached clip.
	/// PlayBackgroundMusic(key) reads this table too, so a key used for music must be listed here.
	/// </summary>
	protected Dictionary<SoundEffectType, string> dict_SoundEffectFileNameMapping = new Dictionary<SoundEffectType, string>
	{
		{ SoundEffectType.func_summon, "s97.wav" },
		{ SoundEffectType.func_achievement_reach, "s45.wav" },
		{ SoundEffectType.battle_connet_new_rune, "tick3.wav" },
		{ SoundEffectType.battle_roll_back_rune, "s31.wav" },
		{ SoundEffectType.battle_success, "s95_2.wav" },
		{ SoundEffectType.battle_fail_01, "s96_1.wav" },
		{ SoundEffectType.battle_fail_02, "s99_1.wav" },
		{ SoundEffectType.battle_remove_rune, "block-destroy-1_2.wav" },
		{ SoundEffectType.battle_turn_end, "s33.wav" },
		{ SoundEffectType.battle_boss_wave, "s42.wav" },
		{ SoundEffectType.battle_skill_ready, "s09.wav" },
		{ SoundEffectType.battle_treasure_chest, "s46.wav" },
		{ SoundEffectType.battle_get_coin, "s47.wav" },
		{ SoundEffectType.battle_god_btn_click, "s48.wav" },
		{ SoundEffectType.battle_skill_cut_scene, "s49.wav" },
		{ SoundEffectType.battle_get_crown, "s91.wav" },
		{ SoundEffectType.battle_retry_btn_click, "s92.wav" },
		{ SoundEffectType.battle_result_add_exp, "s93.wav" },
		{ SoundEffectType.battle_acc_rank_up, "s94_1.wav" },
		{ SoundEffectType.battle_buff01, "s34_1.wav" },
		{ SoundEffectType.battle_debuff01, "s35_1.wav" },
		{ SoundEffectType.battle_buff02, "s36_1.wav" },
		{ SoundEffectType.battle_debuff02, "s37_1.wav" },
		{ SoundEffectType.battle_rune_bomb, "s38_o.wav" },
		{ SoundEffectType.battle_rune_thunder, "lightning-4.wav" },
		{ SoundEffectType.battle_rune_line, "s40_1.wav" },
		{ SoundEffectType.battle_hp_recover, "s41_1.wav" },
		{ SoundEffectType.battle_continue, "s43.wav" },
		{ SoundEffectType.btn_blocked, "s01.wav" },
		{ SoundEffectType.btn_valueChange, "s02.wav" },
		{ SoundEffectType.btn_confirm, "s08_1.wav" },
		{ SoundEffectType.btn_cancel, "s04_1.wav" },
		{ SoundEffectType.popup_show_alert, "s05.wav" },
		{ SoundEffectType.popup_show_normal, "s05.wav" },
		{ SoundEffectType.page_change, "s06_1.wav" },
		{ SoundEffectType.btn_footer, "s07_1.wav" },
		{ SoundEffectType.btn_nonFooter, "s08_1.wav" },
		{ SoundEffectType.popup_close, "s09_1.wav" },
		{ SoundEffectType.btn_back, "s10.wav" },
		{ SoundEffectType.func_dailyReward_clear, "s100.wav" },
		{ SoundEffectType.reward_getOnce, "s11_1.wav" },
		{ SoundEffectType.reward_getAll, "s12_2.wav" },
		{ SoundEffectType.reward_seal, "s13_1.wav" },
		{ SoundEffectType.func_pet_levelUp, "s14.wav" },
		{ SoundEffectType.func_pet_qualityUp, "s15.wav" },
		{ SoundEffectType.func_pet_potentia, "s16.wav" },
		{ SoundEffectType.func_pet_starUp, "s17.wav" },
		{ SoundEffectType.func_summon_backpack, "s18.wav" },
		{ SoundEffectType.func_god_starUp, "s19.wav" },
		{ SoundEffectType.func_god_levelUp_normal, "s20.wav" },
		{ SoundEffectType.func_god_levelUp_bigPoint, "s21.wav" },
		{ SoundEffectType.btn_changeTeam, "s25.wav" },
		{ SoundEffectType.func_buy_success, "s23.wav" },
		{ SoundEffectType.func_buy_fail, "s24.wav" },
		{ SoundEffectType.func_guild_buildingEXP, "s22.wav" },
		{ SoundEffectType.func_guild_buildingLevelUp, "s26.wav" },
		{ SoundEffectType.func_guild_worship, "s27_1.wav" },
		{ SoundEffectType.btn_battle, "s28.wav" },
		{ SoundEffectType.btn_guild_editor, "s29_1.wav" },
		{ SoundEffectType.story_shake, "s1000.wav" },	
	};
	/// <summary>
	/// Clip caches keyed by the trimmed requested name, or by the bare file name for clips loaded
	/// from bundles. Whenever a track starts, bgmDict is pruned down to that track.
	/// </summary>
	public Dictionary<string,AudioClip> bgmDict 	= new Dictionary<string,AudioClip>();
	public Dictionary<string,AudioClip> sfxDict 	= new Dictionary<string,AudioClip>();
	/// <summary>
	/// Bundles loaded by Preload, keyed by file path. They are kept so each path loads once and so
	/// UnloadAll can release them.
	/// </summary>
	public Dictionary<string,AssetBundle> soundBundles = new Dictionary<string, AssetBundle>();
	
	/// <summary>
	/// Name of the track set on the music source, or empty when there is none. It drives the
	/// skip-if-already-playing check and the exclusion in UnloadBGM.
	/// </summary>
	public string playingBgm = string.Empty;
	public bool isBGMPause;
	
	public AudioSource BGAudioSource
	{
		get
		{
			return _bgmAudioSource;
		}
	}
	
	/// <summary>
	/// The first access finds an object named "_soundManager" or creates one, then attaches this
	/// component. It builds child BGM and SFX sources with volumes taken from the local settings.
	/// The object is marked DontDestroyOnLoad so the caches and the playing music survive scene
	/// changes.
	/// </summary>
	public static SoundManger SharedInstance
	{
		get
		{
			if (_instance == null) 
			{
				var GO = GameObject.Find("_soundManager");
				if (GO == null)
					GO = new GameObject("_soundManager");
				
				_instance = GO.AddMissingComponent<SoundManger>();
	
				if (_instance._bgmAudioSource == null)
				{
					var BGM = new GameObject("BGM");
					BGM.transform.parent = GO.transform;
					BGM.transform.Reset();
					
					_instance._bgmAudioSource = BGM.AddComponent<AudioSource>();
					_instance._bgmAudioSource.loop = true;
					_instance._bgmAudioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
				}
				
				if (_instance._sfxAudioSource == null)
				{
					var SFX = new GameObject("SFX");
					SFX.transform.parent = GO.transform;
					SFX.transform.Reset();
					
					_instance._sfxAudioSource = SFX.AddComponent<AudioSource>();
					_instance._sfxAudioSource.loop = false;
					_instance._sfxAudioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
				}
				DontDestroyOnLoad(GO);
			}
			
			return _instance;
		}
	}
	
	public static void PlaySound(string soundName)
	{
		SharedInstance.PlaySoundWithName(soundName);
	}
	/// <summary>
	/// None is filtered here; other unmapped keys are dropped in PlaySoundWithKey.
	/// </summary>
	public static void PlaySound(SoundEffectType key)
	{
		if (key != SoundEffectType.None)
			SharedInstance.PlaySoundWithKey(key);
	}
	
	public static void PlayBackgroundMusic(SoundEffectType key, bool isLoop = true)
	{
		SharedInstance.PlayBackgroundMusicWithKey(key, isLoop);
	}
	public static void PlayBackgroundMusic(string soundName)
	{
		SharedInstance.PlayBackgroundMusicWithName(soundName, true);
	}
	public static void StopBackgroundMusic()
	{
		SharedInstance.StopCurrentBackgroundMusic();
	}
	public static void PauseBackgroundMusic() 
	{
		SharedInstance.PauseCurrentBackgroundMusic();
	}
	public static void ResumeBackgroundMusic() 
	{
		SharedInstance.ResumeCurrentBackgroundMusic();
	}
	/// <summary>
	/// Fades toward zero over the duration. The next music start restores the volume from settings.
	/// </summary>
	public static void BGM_FadeOut(float durnation = 1.0f)
	{
		SharedInstance.StartCoroutine(SharedInstance.BGM_VolumnFade(0.0f, durnation));
	}
	/// <summary>
	/// Interpolates from the current volume to vol by elapsed Time.time, updating once per frame.
	/// Example: fading from 0.8 to 0 over 1 s, at 0.25 s t is 0.25 and the volume is 0.6. The final
	/// assignment sets the exact target because the loop exits before t reaches 1; a zero duration
	/// sets it at once.
	/// </summary>
	public IEnumerator BGM_VolumnFade(float vol, float durnation)
	{
		var eof = new WaitForEndOfFrame();
		var curVol = _bgmAudioSource.volume;
		var time = Time.time;
		var endTime = time + durnation;
		while(Time.time.CompareTo(endTime) < 0)
		{
			var t = Mathf.InverseLerp(time, endTime, Time.time);
			_bgmAudioSource.volume = Mathf.Lerp(curVol, vol, t);
			yield return eof;
		}
		_bgmAudioSource.volume = vol;
	}
	
	void PlaySoundWithName(string soundName)
	{
		// Strips CR and LF at both ends so names read from text lines match the cache keys.
		soundName =  soundName.TrimEnd('\r','\n').TrimStart('\r','\n');
		if(sfxDict.ContainsKey(soundName))
		{
			var clip = sfxDict[soundName];
			PlaySFX(clip);
		}
		else
		{
			// When the clip is not cached it is loaded from disk and then played; a missing file
			// plays nothing.
			StartCoroutine(playSoundAfterLoaded(soundName));
		}
	}
	
	void PlaySoundWithKey(SoundEffectType key)
	{
		if(dict_SoundEffectFileNameMapping.ContainsKey(key))
		{
			var soundName = dict_SoundEffectFileNameMapping[key];
			PlaySoundWithName(soundName);
		}
	}
	
	void PlaySFX(AudioClip clip)
	{
		if (_sfxAudioSource != null && clip != null)
		{
			// Effects are suppressed while the loading screen is shown.
			if (SceneLoading.isShowLoading) return;
			// PlayOneShot lets effects overlap on the single source without cutting each other
			// off.
			_sfxAudioSource.PlayOneShot(clip);
		}
	}

	void PlayBackgroundMusicWithKey(SoundEffectType key, bool isLoop = true)
	{
		// The key must be mapped; the dictionary indexer throws KeyNotFoundException otherwise.
		var soundName = dict_SoundEffectFileNameMapping[key];
		PlayBackgroundMusicWithName(soundName, isLoop);
	}
	void PlayBackgroundMusicWithName(string soundName, bool isLoop = true)
	{
		soundName =  soundName.TrimEnd('\r','\n').TrimStart('\r','\n');
		
		if (_bgmAudioSource == null)
		{
			_bgmAudioSource = this.gameObject.AddComponent<AudioSource>();
		}
		else  if (_bgmAudioSource.isActiveAndEnabled && _bgmAudioSource.isPlaying)
		{
			// If the same track is already audible, return so it does not restart from the
			// beginning; any other track is stopped first.
			if (playingBgm == soundName)
			{
				// In play
				return;
			}
			else
				StopBackgroundMusic();
		}
	
		// The volume is reloaded from settings on every start, which also undoes an earlier
		// BGM_FadeOut.
		_bgmAudioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
		
		if(bgmDict.ContainsKey(soundName))
		{
			PlayBGM(soundName, isLoop);
		}
		else
		{
			StartCoroutine(playBgMusicAfterLoaded(soundName, isLoop));
		}
	}
	void PlayBGM(string soundName, bool isLoop)
	{
		// Cleared first so that a name missing from bgmDict leaves no track recorded as playing.
		playingBgm = string.Empty;
		if (_bgmAudioSource != null && bgmDict.ContainsKey(soundName))
		{
			var clip = bgmDict[soundName];
			// Re-enables the source that StopCurrentBackgroundMusic disables.
			_bgmAudioSource.enabled = true;
			_bgmAudioSource.clip = clip;
			_bgmAudioSource.loop = isLoop;
			_bgmAudioSource.Play();
			playingBgm = soundName;
			// Because playingBgm is already set, this destroys and drops every other cached music
			// clip, including ones added by Preload.
			UnloadBGM();
		}
		isBGMPause = false;
	}
	
	public void StopCurrentBackgroundMusic()
	{
		if (_bgmAudioSource != null)
		{
			_bgmAudioSource.Stop();
			// Disabling the source also makes the next PlayBackgroundMusicWithName skip its
			// same-track check, so the same name starts over.
			_bgmAudioSource.enabled = false;
		}
		isBGMPause = false;
		playingBgm = string.Empty;
	}
	public void PauseCurrentBackgroundMusic() 
	{
		isBGMPause = true;
		// Requires _bgmAudioSource to be set; SharedInstance creates it.
		_bgmAudioSource.Pause();
	}
	public void ResumeCurrentBackgroundMusic() 
	{
		isBGMPause = false;
		
		if ( _bgmAudioSource != null )
		{
			_bgmAudioSource.UnPause();
		}
	}
	
	/// <summary>
	/// Builds the path as PersistentAssetsDirectory + folder + key. If that file is absent, it
	/// tries the same path with .wav and then with .mp3; when both exist the .mp3 wins because it
	/// is checked last. Example: if key "bgm_main.mp3" is missing but "bgm_main.wav" exists, the
	/// WAV is loaded. The clip is cached under the requested key, not the resolved path, so later
	/// requests by that name hit the cache.
	/// </summary>
	IEnumerator LoadSound(string key, string folder, Dictionary<string, AudioClip> dict)
	{
		var path = Config.PersistentAssetsDirectory + folder + key;
		if(!System.IO.File.Exists(path))
		{
			var wavPath = Path.ChangeExtension(path, ".wav");
			var mp3Path = Path.ChangeExtension(path, ".mp3");
			if(File.Exists(wavPath))
			path = wavPath;
			if(File.Exists(mp3Path))
			path = mp3Path;
		}
		if(System.IO.File.Exists(path))
		{
			var musicFile = new WWW("file:///"+path);
			
			yield return musicFile;
			
			// Only an exact lowercase ".wav" extension selects WAV decoding; every other file is
			// decoded as MPEG.
			var audioType = AudioType.MPEG;
			if(Path.GetExtension(path).Equals(".wav"))
			audioType = AudioType.WAV;
			// The clip is neither 3D nor streamed. A clip with zero length counts as a failed load
			// and is not cached, so a later request tries the disk again.
			var clip = musicFile.GetAudioClip(false,false,audioType);
			if(clip != null && clip.length.CompareTo(0f) > 0)
			{						
				dict[key] = clip;
			}		
		}
	}
	
	public IEnumerator LoadSFX(string key)
	{
		return LoadSound(key, "/sfx/", sfxDict);
	}
	public IEnumerator LoadBGM(string key)
	{
		return LoadSound(key, "/bgm/", bgmDict);
	}
	
	IEnumerator playSoundAfterLoaded(string soundName)
	{
		// A clip already cached, for example by an earlier request, skips loading. The cache is
		// checked again afterwards because the load can fail without an error.
		if (!sfxDict.ContainsKey(soundName))
		{
			yield return StartCoroutine(LoadSFX(soundName));
		}
		
		if(sfxDict.ContainsKey(soundName))
		{
			PlaySFX(sfxDict[soundName]);
		}
		else
		{
			if (Application.isEditor)
				Debug.LogWarning("Sound(SFX) Not Found:" + soundName);
		}
	}
	
	IEnumerator playBgMusicAfterLoaded(string soundName, bool isLoop)
	{
		if (!bgmDict.ContainsKey(soundName))
		{
			yield return StartCoroutine(LoadBGM(soundName));
		}
		
		if (bgmDict.ContainsKey(soundName))
		{
			PlayBGM(soundName, isLoop);
		}
		else
		{
			if (Application.isEditor)
				Debug.LogWarning("Sound(BGM) Not Found:" + soundName);
		}
	}
	
	public IEnumerator LoadSoundBundle()
	{
		yield return null;
	}

	/// <summary>
	/// Reads the bundle file synchronously and sorts each AudioClip into bgmDict when its asset
	/// folder ends with "bgmusic", otherwise into sfxDict. Clips are keyed by file name alone, so
	/// equal names in different folders overwrite each other. Paths already loaded or not on disk
	/// are ignored.
	/// </summary>
	public void Preload(string path)
	{
		if(!soundBundles.ContainsKey(path) && File.Exists(path))
		{
			byte[] data = File.ReadAllBytes(path);
			AssetBundle ab = AssetBundle.CreateFromMemoryImmediate(data);
			foreach(var assetName in ab.GetAllAssetNames())
			{
				FileInfo fi = new FileInfo(assetName);
				string currentFileName = fi.Name;
				var clip = ab.LoadAsset<AudioClip>(assetName);
				if(clip != null)
				{
					if(fi.DirectoryName.EndsWith("bgmusic"))
						bgmDict[currentFileName] = clip;
					else
						sfxDict[currentFileName] = clip;
				}
			}
			soundBundles[path] = ab;
		}
	}
	
	public void UnloadAll ()
	{
		// Unload(true) also destroys the objects loaded from the bundles before the caches are
		// cleared.
		foreach(var pair in soundBundles)
			pair.Value.Unload(true);
		soundBundles.Clear();
		// UnloadBGM keeps the playing track's clip.
		UnloadBGM();
		UnloadSFX();
	}
	
	public void UnloadSFX()
	{
		foreach(var pair in sfxDict)
		{
			// Destroys the clip objects themselves, not just the cache entries.
			Destroy(pair.Value);
		}
		sfxDict.Clear();
	}
	public void UnloadBGM()
	{
		// Keys are collected first because removing from a Dictionary while enumerating it throws.
		var keys = new List<string>();
		foreach(var pair in bgmDict)
		{
			if(!pair.Key.Equals(playingBgm))
			{
				Destroy(pair.Value);
				keys.Add(pair.Key);
			}
		}
		foreach(var key in keys)
		{
			bgmDict.Remove(key);
		}
	}
	
	/// <summary>
	/// Runs from the component's inspector context menu and logs the BGM and SFX cache keys as two
	/// separate messages.
	/// </summary>
	[ContextMenu("PrintLoadedSound")]
	public void PrintLoadedSound()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("BGM:"+bgmDict.Count);
		foreach(var key in bgmDict.Keys)
		{
			sb.AppendLine(key);
		}
		Debug.Log(sb.ToString());
		// Reset so the builder can be reused for the second message.
		sb.Length = 0;
		sb.AppendLine("SFX:"+sfxDict.Count);
		foreach(var key in sfxDict.Keys)
		{
			sb.AppendLine(key);
		}
		Debug.Log(sb.ToString());
	}
}
