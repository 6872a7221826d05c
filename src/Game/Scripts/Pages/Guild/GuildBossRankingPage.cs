/*
 * Fills the guild member contribution ranking from the "guild_contribution_list" array of a server
 * response. Entries with zero or negative contribution are skipped and take no rank, so ranks
 * follow the array order of the kept entries. Row objects are pooled in rankCellList: existing
 * ones are reused and reactivated, new ones are instantiated only when the pool runs out, and
 * leftovers are hidden. The player's own entry also fills the score and rank labels; if the player
 * is not listed, a message label is shown in their place.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class GuildBossRankingPage : MonoBehaviour
{
	/*-------------------------
	 * Member variables
	 *------------------------*/
	public UIGrid grid				= null;
	public UILabel playerScoreLabel	= null;
	public UILabel playerRankingLabel= null;
	public UILabel guildCountLabel  = null;
	public UILabel msgLabel = null;

	[Header(" - Prefabs - ")]
	public GameObject rankingCellPrefab	= null;

	public JSONNode rankingNode			= null;


	
	/// <summary>
	/// Pooled rows, where index i holds the row for rank i+1; the pool grows as needed and is never
	/// trimmed.
	/// </summary>
	private List<FriendSelectionBase> rankCellList						= new List<FriendSelectionBase>();
	
	
	/*-------------------------
	 * Member functions
	 *------------------------*/
	
	
	public void Setup(JSONNode rankingNode)
	{
		this.rankingNode = rankingNode;
		
		// Without the list key nothing is touched, so the rows and labels from the previous Setup
		// stay on screen.
		if (rankingNode["guild_contribution_list"] != null) {

			bool isContributed = false;
			
			// Count of kept entries so far, so the current entry's rank is listCount + 1.
			int listCount = 0;

			PlayerData playerData = MainGameController.RunningGame.playerInfo;
		
			// 初始化排行榜
			foreach (JSONNode jsonNode in rankingNode["guild_contribution_list"].AsArray) {

				string userId = jsonNode ["user_id"].Value;

				string displayName = jsonNode ["display_name"].Value;
				
				int contribution = jsonNode["contribution"].AsInt;
				// Skipped entries do not advance listCount, so they leave no gap in the ranks.
				if (contribution > 0) {

					FriendSelectionBase selectionBase = null;
					
					if(userId == playerData.UserID)	// Check data is the player
					{
						playerScoreLabel.text = contribution.ToString("#,##0");
						playerRankingLabel.gameObject.SetActive(true);
						guildCountLabel.gameObject.SetActive(true);
						msgLabel.gameObject.SetActive(false);
						// For example, if the player is the third kept entry, listCount is 2 and
						// the label shows "3".
						playerRankingLabel.text = (listCount + 1).ToString();
						
						isContributed = true;
					}
					
					// Instantiate more cell if needed
					if(listCount == rankCellList.Count)
					{
						GameObject newObj = GameObject.Instantiate(rankingCellPrefab) as GameObject;
						selectionBase = newObj.GetComponent<FriendSelectionBase>();
						
						// Add the cell to the list
						rankCellList.Add(selectionBase);
					}else{
						selectionBase = rankCellList[listCount];
						selectionBase.gameObject.SetActive(true);
					}

					// Ranks 1 to 3 get the "Flag" background and a medal icon; rank 4 and up get
					// "Flag2" and a number, e.g. 12 shows "12".
					if(listCount + 1 > 3)
					{
						selectionBase.PVPRaningLabel.text = (listCount + 1).ToString("N0");
						selectionBase.PVPRankingIcon.gameObject.SetActive(false);
						selectionBase.PositionBGSprite.spriteName = "Flag2";
					}else
					{
						selectionBase.PositionBGSprite.spriteName = "Flag";
						selectionBase.PVPRankingIcon.gameObject.SetActive(true);

						// 設置PVP Rank 圖片
						switch(listCount + 1)
						{
						case 1:
							selectionBase.PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
							break;
						case 2:
							selectionBase.PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
							break;
						case 3:
							selectionBase.PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
							break;
						}
					}

					selectionBase.SelectionType = FriendSelectionBase.PlayerSelectionType.GuildBossMemberRanking;
					// Looks up the player's own guild; if the member is not in local guild data,
					// the row keeps whatever it showed before. When found, the cached member
					// record is overwritten with the response's name and contribution.
					TeamateData member = GuildDataManager.Manager.GetGuildMember(playerData.guildData.GuildId, userId);;
					if(member != null) {
						member.PlayerName = displayName;
						member.GuildContribution = contribution;
						selectionBase.importTeamateData(member);
					}
						
						// Rows are parented to the grid with zeroed position; grid.Reposition
						// below lays them out.
						selectionBase.transform.parent = grid.transform;
						selectionBase.transform.localScale = grid.transform.localScale;
						
						selectionBase.transform.localPosition = Vector3.zero;
				
						listCount++;
					}
				}
			
			
			// Hides rows left over from an earlier, longer list; e.g. 10 rows pooled and 7 kept
			// entries hides rows 7 to 9.
			for (int i = listCount; i < rankCellList.Count; i++) {
				rankCellList[i].gameObject.SetActive(false);
			}

			grid.Reposition();
			
			// Total of contributing members, e.g. 7 kept entries gives "/7".
			guildCountLabel.text = "/"+listCount;
		
			if(!isContributed)		// No contribution from player
			{
				playerScoreLabel.text = "0";

				playerRankingLabel.gameObject.SetActive(false);
				guildCountLabel.gameObject.SetActive(false);
				msgLabel.gameObject.SetActive(true);
			}


		}else{
			return;
		}
		
	}
}
