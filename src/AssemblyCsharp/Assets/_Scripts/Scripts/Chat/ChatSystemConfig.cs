/*
 * Reads and writes chat template text. For preset messages, a per-user string saved in PlayerPrefs
 * wins over the localized default, while emoji templates become a code string instead. Load and
 * save must build the key the same way, or saved edits stop showing.
 */
using UnityEngine;

public class ChatSystemConfig {

	public static string loadTemplateString(int tenplateID, ChatTemplateDisplayController.TemplateMode mode = ChatTemplateDisplayController.TemplateMode.PresetMsg){

		if (mode == ChatTemplateDisplayController.TemplateMode.PresetMsg) {
			var playerData = MainGameController.RunningGame.playerInfo;
			
			if (playerData != null) {
				
				// With UserID "u7" and ID 3 the key is "u7_chat_template_03"; D2 pads the ID to
				// two digits, matching the localization key "chat_template_03".
				string key = playerData.UserID + "_chat_template_" + tenplateID.ToString ("D2");
				
				if (PlayerPrefs.HasKey (key)) {	
					return PlayerPrefs.GetString (key);
				} else {
					return Localization.Get ("chat_template_" + tenplateID.ToString ("D2"));
				}
			} else {
				return Localization.Get ("chat_template_" + tenplateID.ToString ("D2"));
			}
		} else if (mode == ChatTemplateDisplayController.TemplateMode.Emoji) {
			// Emoji IDs pad to three digits, so ID 5 gives "$F005".
			return "$F" + tenplateID.ToString ("D3");
		}

		return string.Empty;
	}

	public static void saveTemplateString(int tenplateID, string templateString){
		
		var playerData = MainGameController.RunningGame.playerInfo;
		
		if (playerData != null) {

			string key = playerData.UserID + "_chat_template_" + tenplateID.ToString ("D2");
			
			// A null or empty string deletes the key, so the next load falls back to the localized
			// default.
			if (string.IsNullOrEmpty (templateString)) {		
				PlayerPrefs.DeleteKey (key);		
			} else {			
				PlayerPrefs.SetString (key, templateString);		
			}
		}
	}
}
