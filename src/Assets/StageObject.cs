/*
 * Reads one stage's settings from a JSON node into public fields. It also works out from the
 * running game's player data whether every battle of the stage has been won.
 */
using System.Collections.Generic;
using SimpleJSON;

public class StageObject
{
	public string StageId, Name, ChapterId, BannerFilePath, KeyID;
	public List<string> battleId = new List<string>();
	public int totalCrowns, UnlockAmount, KeyAmount;
	public ClockTowerKeyType KeyType;
	public bool NeedUnlock, Enabled;

	public StageObject(JSONNode node)
	{
		StageId = node["stage_id"].Value;
		Name = node["name"].Value;
		ChapterId = node["chapter_id"].Value;
		BannerFilePath = node["banner"].Value;
		foreach (JSONNode id in node["battle_ids"].AsArray) battleId.Add(id.Value);
		totalCrowns = node["total_crowns"].AsInt;
		NeedUnlock = node["need_unlock"].AsBool;
		UnlockAmount = node["unlock_amount"].AsInt;
		// key_type is cast straight to the enum, so a number outside ClockTowerKeyType's members
		// gives an unnamed value. A missing field reads as 0.
		KeyType = (ClockTowerKeyType)node["key_type"].AsInt;
		KeyID = node["key_id"].Value;
		KeyAmount = node["key_amount"].AsInt;
	}

	// a stage is cleared once the player has won each of its battles
	public bool Completed
	{
		get
		{
			PlayerData me = MainGameController.RunningGame.playerInfo;
			foreach (string id in battleId) if (!me.IsCompleteBattle(id)) return false;
			// This line is reached only when no battle is incomplete, so a stage with no battle
			// ids counts as not completed.
			return battleId.Count > 0;
		}
	}
}
