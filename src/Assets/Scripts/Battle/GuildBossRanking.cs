/*
 * Builds a guild-boss damage leaderboard in up to five icon slots. It creates the panel from the
 * prefab on first use, then filters and sorts the joiners' data. Slots one to three show ranks
 * 1–3; when the local player ranks lower, the remaining slots show a window starting at or near
 * the player's own rank.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuildBossIconSet : MonoBehaviour
{
	public UIWidget widget;
	public UILabel nameLabel;
	public PetIconController_v2 icon;
}

public class GuildBossRanking : MonoBehaviour
{
	public BattleMode_GuildBoss mode;
	public GameObject prefab;
	public Transform trans;
	public UIWidget widget;

	public GuildBossIconSet[] icons = new GuildBossIconSet[5];

	internal void ShowIcons (Dictionary<string, GuildBoss_RankingData> joiners)
	{
		// Creates the panel only once; after that, widget and icons come from this instance and
		// replace the serialized array.
		if (widget == null) {
			var instance = Object.Instantiate (prefab);
			instance.transform.parent = trans;
			instance.transform.Reset ();
			widget = instance.GetComponent<UIWidget> ();
			icons = instance.GetComponentsInChildren<GuildBossIconSet> ();
		}

		int howManyIconsToShow = Config.bossBattleShowRank;
		
		// A configured count of zero or less hides the panel and skips all the work below.
		widget.gameObject.SetActive (howManyIconsToShow > 0);

		if (widget.gameObject.activeInHierarchy) 
		{
			var ranking = new List<GuildBoss_RankingData> ();
			foreach (var _ in joiners) 
			{
				var data = _.Value;
				if (data != null) 
				{
					// Null entries are always dropped; entries with no damage are dropped unless
					// the config allows zero scores.
					if (data.TotalDamage > 0 || Config.bossBattleShowZeroScore) 
					{
						ranking.Add (data);
					}
				}
			}
			ranking.Sort (new GuildBoss_RankingCompare ());

			var ranking_Count = ranking.Count;
			
			for (int i = 0; i < 5; i++) {
				// A slot is active only if a ranked entry exists for it and it is within the
				// configured count.
				icons [i].gameObject.SetActive (i < ranking_Count && i < howManyIconsToShow);
			}


			string myNickName = MainGameController.RunningGame.playerInfo.PlayerName;
			// Stays 0 if the player's name is not found, which leaves only the top three entries
			// listed.
			int myIndex = 0;

			var showingIndex = new List<int>();
			showingIndex.Add(0);
			showingIndex.Add(1);
			showingIndex.Add(2);
			for (int i=0;i<ranking.Count;i++)
			{
				if (ranking[i].nickName == myNickName)
				{
					myIndex = i;
				}
			}
			if (myIndex >= 3)
			{
				// Example: 10 entries, limit 5, player at index 7 gives slotCount 2 and start
				// max(3, min(7, 8)) = 7, so indices 0,1,2,7,8; with the player at 9, start clamps
				// to 8.
				int slotCount = Mathf.Min (ranking.Count, Mathf.Min (howManyIconsToShow, 5)) - 3;
				int start = Mathf.Max (3, Mathf.Min (myIndex, ranking.Count - slotCount));

				for (int i = start; i < start + slotCount; i++) {
					showingIndex.Add(i);
				}
			}

			var infos = ServerSettingManager.SharedManager.dict_AllPetBaseInfo;

			for (int i = 0; i < 5; i++) 
			{
				var icon = icons [i];
				if (icon.gameObject.activeInHierarchy) 
				{
					var showIndex = showingIndex[i];
					var dat = ranking [showIndex];

					string petId = dat.PetId;
					var characterBaseInfo = infos.ContainsKey (petId) ? infos [petId] : null;

					icon.icon.setupIcon (characterBaseInfo, PetIconController_v2.Mode.CoopBattleRankingIcon);
					icon.nameLabel.text = dat.nickName;

					icon.icon.PlayerNameLabel.gameObject.SetActive (false);
					// The shown rank is the one-based position in the sorted list, not the slot
					// number.
					icon.icon.CoopBattleRanking = showIndex + 1;
					if (dat.nickName == myNickName) 
					{
						icon.icon.DamageHoldingSprite.spriteName = "battle_DamageBox_Self";
					} 
					else 
					{
						icon.icon.DamageHoldingSprite.spriteName = "battle_DamageBox";
					}

					// Damage is shown divided by 100.
					var dmg = dat.TotalDamage / 100;
					icon.icon.TotalDamageLabel.text = dmg.ToString();
				}
			}
		}
	}
}
