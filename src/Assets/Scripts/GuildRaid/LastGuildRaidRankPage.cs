/*
 * Shows the last guild raid ranking from a server node. Guild entries are parsed, sorted by
 * contribution in descending order and written into pooled cells. The own guild's score, rank and
 * cleared floors are shown below them. Cells are kept across calls, and any beyond the current
 * count are hidden. GuildRaidRankData parses one guild entry.
 */
using System.Collections.Generic;

using UnityEngine;

using SimpleJSON;

public class LastGuildRaidRankingPage : MonoBehaviour {

    public UIGrid grid;
    public UILabel guildScoreLabel;
    public UILabel guildRankingLabel;
    public UILabel floorLabel;
    [Header(" - Prefabs - ")]
    public GameObject rankingCellPrefab;
    protected List<GuildRaidRankingCell> rankCellList = new List<GuildRaidRankingCell>();

    public JSONNode rankingNode;

    public List<GuildRaidRankData> rankData;

    public void Setup(JSONNode node)
    {
        rankingNode = node;
        var selfGuild = GuildPageCotorller.instance.guildData;
        rankData = new List<GuildRaidRankData>();
        foreach (var item in rankingNode["guild_boss_guild_rank_list"].AsArray)
        {
            rankData.Add(new GuildRaidRankData(item));
        }
        // The own guild comes from the first element of my_guild_contribution; only its id and
        // score are used.
        GuildRaidRankData selfData = new GuildRaidRankData(rankingNode["my_guild_contribution"][0]);
        int selfRank = -1;
        // Comparing y to x sorts in descending order, so 500, 900, 700 becomes 900, 700, 500.
        // List.Sort is not stable, so tied guilds may come out in any order.
        rankData.Sort(delegate(GuildRaidRankData x, GuildRaidRankData y)
        {
            return y.totalContribution.CompareTo(x.totalContribution);
        });

        for (int i = 0; i < rankData.Count; i++)
        {
            GuildRaidRankingCell cell = null;
            // i grows by one each pass, so a new cell is needed exactly when i reaches the pool
            // size, and it is appended at the end.
            if (i == rankCellList.Count)
            {
                GameObject go = GameObject.Instantiate(rankingCellPrefab) as GameObject;
                cell = go.GetComponent<GuildRaidRankingCell>();
                rankCellList.Add(cell);
            }
            else
            {
                cell = rankCellList[i];
                cell.gameObject.SetActive(true);
            }

            // The rank is the position after sorting. If the own guild is not in the list,
            // selfRank stays -1 and the label shows the localized not-ranked text.
            if (selfData.guildId == rankData[i].guildId)
            {
                selfRank = i + 1;
            }

            // The guild rank string fills the level label, and floor 0 hides the floor block in
            // every row.
            cell.Setup(i + 1, rankData[i].guildName, rankData[i].guildRankStr.ToString(), rankData[i].currentMembers + "/" + rankData[i].memberLimit, rankData[i].totalContribution, 0);
            cell.transform.parent = grid.transform;
            // The cell takes the grid's local scale and a zero position; grid.Reposition then lays
            // it out.
            cell.transform.localScale = grid.transform.localScale;
            cell.transform.localPosition = Vector3.zero;
            
        }

        guildScoreLabel.text = selfData.totalContribution.ToString("#,##0");
        // Uses the stage page's cleared floor count when that page exists, otherwise "0".
        floorLabel.text = GuildBossStagePage.instance != null ? GuildBossStagePage.instance.clearFloorCount.ToString() : "0";
        guildRankingLabel.text =
            selfRank != -1 ? selfRank.ToString() : Localization.Get("notInGuildRanking");

        // Hides cells left over from an earlier, longer list.
        for (int i = rankData.Count; i < rankCellList.Count; i++)
        {
            rankCellList[i].gameObject.SetActive(false);
        }
        grid.Reposition();
    }
}

public class GuildRaidRankData
{
    public string guildId;
    public string guildName;
    public string guildRankStr;
    public int totalContribution;
    public int currentMembers;
    public int memberLimit;

    /// <summary>
    /// For missing or non-numeric keys, AsInt gives 0.
    /// </summary>
    public GuildRaidRankData(JSONNode guildNode)
    {
        this.guildId = (string)guildNode["guild_id"];
        this.guildName = (string)guildNode["guild_name"];
        this.guildRankStr = (string)guildNode["guild_rank"];
        this.totalContribution = guildNode["total_contribution"].AsInt;
        this.currentMembers = guildNode["current_members"].AsInt;
        this.memberLimit = guildNode["member_limit"].AsInt;
    }
}
