/*
 * Tracks the player's progress through a fixed order of tutorial steps, using the meta data of the
 * running game's player. Most battle steps are read from the completed-battle entry and the
 * draw-pet step from the draw count. All other steps come from a JSON object stored as a string
 * under the tutorial step key. CurrentTutorialStep walks the order and returns the first
 * unfinished step. SetTutorialStep and UpdateTutorialStep each parse a fresh copy of that object,
 * change one step and post the whole object through UpdateUserMeta. Neither one writes the change
 * into the local MetaNode.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;
using System;

public class TutorialManager {
	public static bool DoingTutorial;
	public static bool TutorialEnabled = true;
    private static TutorialManager _currentTutorial;
	public static UIRoot mRoot;
    /// <summary>
    /// Created on first access and shared after that.
    /// </summary>
    public static TutorialManager CurrentTutorial {
        get {
			if (_currentTutorial == null) {
				_currentTutorial = new TutorialManager();
			}
			return _currentTutorial;
		}
    }
	
	/// <summary>
	/// Looked up again on every access, so it always follows the current running game's player.
	/// </summary>
	private PlayerData m_playerInfo
	{
		get {
			return MainGameController.RunningGame.playerInfo;
		}
	}
	
	/// <summary>
	/// The order of checks is the tutorial order: the first step whose value does not parse as true
	/// is returned, and Ended is returned once all are done. Steps not listed here, such as
	/// Stage4Battle1, never come back from this method.
	/// </summary>
	public TutorialStepID CurrentTutorialStep()
	{
		TutorialStepID Step = TutorialStepID.Ended;
		if (!GetTutorialStep(TutorialStepID.Stage1Battle1).AsBool())
		{
			Step = TutorialStepID.Stage1Battle1;
		}
		else if (!GetTutorialStep(TutorialStepID.DrawPet).AsBool())
		{
			Step = TutorialStepID.DrawPet;
		}
		else if (!GetTutorialStep(TutorialStepID.TeamEdit).AsBool())
		{
			Step = TutorialStepID.TeamEdit;
		}
		else if (!GetTutorialStep(TutorialStepID.SetRepresent).AsBool())
		{
			Step = TutorialStepID.SetRepresent;
		}
		else if (!GetTutorialStep(TutorialStepID.LeaveSetRepresent).AsBool())
		{
			Step = TutorialStepID.LeaveSetRepresent;
		}
		else if (!GetTutorialStep(TutorialStepID.Stage2Battle1).AsBool())
		{
			Step = TutorialStepID.Stage2Battle1;
		}
		else if (!GetTutorialStep(TutorialStepID.Stage2Battle2).AsBool())
		{
			Step = TutorialStepID.Stage2Battle2;
		}
		else if (!GetTutorialStep(TutorialStepID.PetLevelUp).AsBool())
		{
			Step = TutorialStepID.PetLevelUp;
		}
		else if (!GetTutorialStep(TutorialStepID.LeavePetLevelUp).AsBool())
		{
			Step = TutorialStepID.LeavePetLevelUp;
		}
		else if (!GetTutorialStep(TutorialStepID.Stage3Battle1).AsBool())
		{
			Step = TutorialStepID.Stage3Battle1;
		}
		else if (!GetTutorialStep(TutorialStepID.Stage3Battle2).AsBool())
		{
			Step = TutorialStepID.Stage3Battle2;
		}
		else if (!GetTutorialStep(TutorialStepID.Stage3EliteBattle).AsBool())
		{
			Step = TutorialStepID.Stage3EliteBattle;
		}
		else if (!GetTutorialStep(TutorialStepID.Stage5Battle2).AsBool())
		{
			Step = TutorialStepID.Stage5Battle2;
		}
		else if (!GetTutorialStep(TutorialStepID.ReceiveGodPet).AsBool())
		{
			Step = TutorialStepID.ReceiveGodPet;
		}
		else if (!GetTutorialStep(TutorialStepID.GodPetAddTeam).AsBool())
		{
			Step = TutorialStepID.GodPetAddTeam;
		}
		else if (!GetTutorialStep(TutorialStepID.LeaveGodPetAddTeam).AsBool())
		{
			Step = TutorialStepID.LeaveGodPetAddTeam;
		}
		else if (!GetTutorialStep(TutorialStepID.ExploreIntro).AsBool() && MainGameController.RunningGame.playerInfo.Level >= 20)
		{
			Step = TutorialStepID.ExploreIntro;
		}
		return Step;
	}
	public enum TutorialMode
	{
		Freely=0, Forcibly=1
	}
	
	/// <summary>
	/// Rundowns keyed by int. Nothing in this class reads or fills the dictionary.
	/// </summary>
	public Dictionary<int,TutorialRundown> TutorialSettingDict = new Dictionary<int,TutorialRundown>();
	
	public void SetTutorialStep(TutorialStepID step, string value, System.Action<bool> callback = null)
	{
		JSONNode currentStepNode;
		// With no stored record the update starts from an empty object. Otherwise the stored
		// string is parsed, so the other steps' values are kept.
		if (m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY] == null)
		{
			currentStepNode = JSON.Parse("{}");
		}
		else {
			currentStepNode = JSON.Parse(m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY]);
		}
		
		// Only this step's key is overwritten, and the whole object is then sent as one string
		// value.
		currentStepNode[step.ToString()] = value;
		
		Hashtable postData = new Hashtable();
		postData.Add("key", PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY);
		postData.Add("value", currentStepNode.ToString());
		APIRequest request = new APIRequest(APIPath.UpdateUserMeta, NetworkHandler.HTTP_METHOD_POST, postData);
		// The callback gets true on a successful response and false on an API error. Without a
		// callback, the result is ignored.
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode responseJSONNode) {
			if (callback != null) {
				callback(true);
			}
		}, delegate(WWW www, APIError apiError) {
			if (callback != null) {
				callback(false);
			}
		}, 15.0f, 30);
	}
	
	public void UpdateTutorialStep(TutorialStepID step)
	{
		JSONNode currentStepNode;
		if (m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY] == null)
		{
			currentStepNode = JSON.Parse("{}");
		}
		else {
			currentStepNode = JSON.Parse(m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY]);
		}
		
		// Stores "True", which AsBool reads back as true.
		currentStepNode[step.ToString()] = true.ToString();
		
		Hashtable postData = new Hashtable();
		postData.Add("key", PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY);
		postData.Add("value", currentStepNode.ToString());
		// The loading indicator shown here is hidden by hideHalfLoadingIndicator, which is passed
		// to APICall below.
		Utility.showLoadingIndicator(false, 0.5f);
		
		APIRequest request = new APIRequest(APIPath.UpdateUserMeta, NetworkHandler.HTTP_METHOD_POST, postData);
		APIRequest.APICall(APIPath.UpdateUserMeta, NetworkHandler.HTTP_METHOD_POST, postData, APIRequest.APICallDefaultCallback, Utility.hideHalfLoadingIndicator);
	}
	
	/// <summary>
	/// Never returns null. A step with no recorded data reads as "False".
	/// </summary>
	public TutorialStepValue GetTutorialStep(TutorialStepID step)
	{
		TutorialStepValue value = null;
		switch (step)
		{
			case TutorialStepID.Stage1Battle1:
			case TutorialStepID.Stage2Battle1:
			case TutorialStepID.Stage2Battle2:
			case TutorialStepID.Stage3Battle1:
			case TutorialStepID.Stage3Battle2:
			case TutorialStepID.Stage5Battle2:
				string key = TutorialHelper.GET_TUTORIAL_BATTLE_ID(step);
				if ((m_playerInfo.MetaNode[PlayerMetaKey.COMPLETED_BATTLE] == null) || 
					(m_playerInfo.MetaNode[PlayerMetaKey.COMPLETED_BATTLE][key] != null))
				{
					// The step's value is the completed field of that battle's entry.
					value = new TutorialStepValue(m_playerInfo.MetaNode[PlayerMetaKey.COMPLETED_BATTLE][key]["completed"].Value);
				}
				break;
			
            case TutorialStepID.DrawPet:
				if (m_playerInfo.MetaNode[PlayerMetaKey.GACHA_DRAW_COUNT] != null)
				{
					// DrawPet counts as done once at least one draw is recorded: a count of 0
					// gives "False" and a count of 3 gives "True".
					value = new TutorialStepValue((m_playerInfo.MetaNode[PlayerMetaKey.GACHA_DRAW_COUNT].AsInt > 0).ToString());
				}
				break;
			
			default:
				JSONNode currentStepNode;
				if (m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY] == null)
				{
					currentStepNode = JSON.Parse("{}");
				}
				else {
					currentStepNode = JSON.Parse(m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY]);
				}
				
				// Step names are the enum names, the same keys that the two update methods write.
				if (currentStepNode[step.ToString()] != null)
				{
					value = new TutorialStepValue(currentStepNode[step.ToString()].Value);
				}
				break;
		}
		
		if (value == null)
		{
			value = new TutorialStepValue(false.ToString());
		}
			
		return value;
	}

}

/// <summary>
/// Wraps a raw stored string and converts it on demand. Each conversion falls back to 0, false or
/// 0.0 when the string is null or does not parse.
/// </summary>
public class TutorialStepValue
{
	public string RawValue;
	
	public TutorialStepValue(string value)
	{
		RawValue = value;
	}
	
	public int AsInt()
	{
		int intValue = 0;
		int.TryParse(RawValue, out intValue);
		return intValue;
	}
	
	public bool AsBool()
	{
		bool boolValue = false;
		// bool.TryParse ignores letter case, so "True" and "true" are both true, while "1" or
		// "yes" read as false.
		bool.TryParse(RawValue, out boolValue);
		return boolValue;
	}
	
	public float AsFloat()
	{
		float floatValue = 0.0f;
		// Parsing follows the current culture's number format.
		float.TryParse(RawValue, out floatValue);
		return floatValue;
	}
	
	public string AsString()
	{
		return RawValue;
	}
}
/// <summary>
/// Data container holding an int and an ordered list of tutorial steps.
/// </summary>
public class TutorialRundown
{
	public int TutorialRunDown;
	public List<TutorialStep> stepsList = new List<TutorialStep>();
}
/// <summary>
/// Data container for one step's ID, its mode and a list of int node IDs.
/// </summary>
public class TutorialStep
{
	public int stepID;
	public TutorialManager.TutorialMode _TutorialMode;
	public List<int> nodesList = new List<int>();

}
