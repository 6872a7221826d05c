/*
 * Sets the target frame rate at startup: 60 when the stored FPS setting is 1, otherwise 30, which
 * includes when no settings are loaded.
 */
using UnityEngine;

public class ScenController : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		if(Config.CurrentSetting != null && Config.CurrentSetting[ConfigKey.kLocalSettingFPS].AsInt == 1){
			Application.targetFrameRate = 60;
		}else{
			Application.targetFrameRate = 30;
		}
	}
}
