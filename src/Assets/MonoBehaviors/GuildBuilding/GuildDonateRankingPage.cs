/*
 * Builds the guild donation leaderboard from a JSON array. Entries with a positive donate point
 * are parsed into DonateData, sorted highest first and shown in reused cells. The top three rows
 * get medal icons and later rows show their number. The local player's row is found by name and
 * fills the summary labels; if it is absent, the summary is zeroed and msgLabel is shown. Setup
 * can be called again, because cells persist and unused ones are hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using LitJson;
using GameConfigure;

public class GuildDonateRankingPage : MonoBehaviour {
    /// <summary>
    /// Pool of cells kept across Setup calls; cell i always shows the entry ranked i+1.
    /// </summary>
    private List<GuildDonateRankingCell> rankCellList = new List<GuildDonateRankingCell>();

    public UIGrid grid;
    public UILabel playerDonatePointLabel;
    public UILabel playerDonateExpLabel;
    public UILabel playerRankingLabel;
    public UILabel guildCountLabel;
    public UILabel msgLabel;

    [Header(" - Prefabs - ")]
    public GameObject rankingCellPrefab;

    public JSONNode rankingNode;

    public GuildDonateRankingPage() {}

    public void Setup(JSONNode rankingNode) {
        this.rankingNode = rankingNode;
        
        List<DonateData> donateDataList = new List<DonateData> ();

        // A null node leaves every label and cell as it was.
        if (rankingNode != null) {
            bool checkSelf = false;
            PlayerData pData = MainGameController.RunningGame.playerInfo;
            foreach(JSONNode data in rankingNode.AsArray) {
                DonateData dData = new DonateData(data);
                if (dData.donatePoint <= 0) {
                    continue;
                }
                donateDataList.Add(dData);
            }
            
            // Sorts by donate point, highest first; List.Sort is unstable, so the order of tied
            // entries is not guaranteed.
            donateDataList.Sort ((DonateData x, DonateData y) => {
                if (x.donatePoint > y.donatePoint) {
                    return -1;
                }else if (y.donatePoint > x.donatePoint) {
                    return 1;
                }
                return 0;
            });

            for (int i =0; i < donateDataList.Count; i++) {
                DonateData dData = donateDataList[i];
                GuildDonateRankingCell cell = null;
                // The player's own row is matched by display name; if several rows match, the last
                // one wins.
                if (dData.name == pData.PlayerName) {
                    playerDonatePointLabel.text = dData.donatePoint.ToString("#,##0");
                    playerDonateExpLabel.text = dData.exp.ToString("#,##0");
                    playerRankingLabel.gameObject.SetActive(true);
                    guildCountLabel.gameObject.SetActive(true);
                    msgLabel.gameObject.SetActive(false);
                    // Rank is 1-based: i = 0 shows "1".
                    playerRankingLabel.text = (i+1).ToString();
                    checkSelf = true;
                } 

                // The loop walks i from 0 upward, so i equals the pool size only when every
                // existing cell is used and a new one must be created.
                if (i == rankCellList.Count) {
                    GameObject cellGO = GameObject.Instantiate(rankingCellPrefab) as GameObject;
                    cell = cellGO.GetComponent<GuildDonateRankingCell>();
                    rankCellList.Add(cell);
                }else {
                    cell = rankCellList[i];
                    cell.gameObject.SetActive(true);
                }

                // Example: i = 3 gives rank 4, which gets a plain number on the "Flag2" background
                // with no medal icon.
                if (i+1 > 3) {
                    // "N0" adds group separators, for example 1234 becomes "1,234" under a culture
                    // that uses commas.
                    cell.PVPRaningLabel.text = (i+1).ToString ("N0");
                    cell.PVPRankingIcon.gameObject.SetActive (false);
                    cell.PositionBGSprite.spriteName = "Flag2";
                } else {
                    cell.PositionBGSprite.spriteName = "Flag";
                    cell.PVPRankingIcon.gameObject.SetActive (true);
                    
                    switch (i + 1) {
                    case 1:
                        cell.PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
                        break;
                        
                    case 2:
                        cell.PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
                        break;
                        
                    case 3:
                        cell.PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
                        break;
                    }
                }

                cell.importData(dData.name, dData.donatePoint, dData.exp);
                // Reused cells are re-parented and reset on every pass, which is harmless.
                cell.transform.parent = grid.transform;
                cell.transform.localScale = grid.transform.localScale;
                cell.transform.localPosition = Vector3.zero;
            }

            // Hides leftover cells, for example 5 pooled cells and 3 entries hide cells 3 and 4.
            for (int i = donateDataList.Count; i < rankCellList.Count; i++) {
                rankCellList[i].gameObject.SetActive(false);
            }
            // Shown beside playerRankingLabel as a "rank/total" pair, such as "2" and "/7".
            guildCountLabel.text = "/" + donateDataList.Count.ToString();
            grid.Reposition();

            // Zero-point entries were removed earlier, so a player who donated nothing lands here.
            if (!checkSelf) {
                playerDonatePointLabel.text = "0";
                playerDonateExpLabel.text = "0";
                playerRankingLabel.gameObject.SetActive(false);
                guildCountLabel.gameObject.SetActive(false);
                msgLabel.gameObject.SetActive(true);
            }
        }
    }
}
