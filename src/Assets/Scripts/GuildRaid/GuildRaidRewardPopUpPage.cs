/*
 * Builds the reward icon rows of the popup from the personal guild boss reward settings. The
 * settings are read in dictionary order, and the Nth setting fills rewardGrids[N], so there must
 * be at least as many grids as settings. SetRewardData never clears old icons, so each further
 * call adds another copy of every reward.
 */
using UnityEngine;

using SimpleJSON;
using System.Linq;

public class GuildRaidRewardPopUpPage : PopupPageContainer {

    public UISprite[] missionCrowns;
    public UILabel[] missionLabels;

    public UIGrid[] rewardGrids;

    [Header(" - Prefabs - ")]
    public GameObject rewardIconPrefab;

    public void SetRewardData()
    {
        if ( ServerSettingManager.SharedManager.dict_AllPersonalGuildBossRewardSetting != null )
        {
            int index = 0;
            // The values are copied into a list and paired with grids by position, so which grid
            // shows which reward depends on the dictionary's enumeration order.
            foreach ( GuildBossRaidRewardSetting data in ServerSettingManager.SharedManager.dict_AllPersonalGuildBossRewardSetting.Values.ToList() )
            {
                UIGrid _rewardGrid = rewardGrids[ index ];

                for ( int idx_reward = 0; idx_reward < data.RewardList.Count; idx_reward++ )
                {
                    RewardIconController _rewardIcon = (Instantiate(rewardIconPrefab) as GameObject).GetComponent<RewardIconController>();
                    _rewardIcon.SetupRewardData( data.RewardList[ idx_reward ] );
                    // Assigning transform.parent keeps the world scale, so the local scale is
                    // reset to one afterwards to match the grid.
                    _rewardIcon.transform.parent = _rewardGrid.transform;
                    _rewardIcon.transform.localScale = Vector3.one;

                    Utility.AddRenderOrder(_rewardIcon.gameObject, 50, true);
                }

                // The grid is laid out once, after all of its icons are added, instead of once per
                // icon.
                _rewardGrid.Reposition();

                index++;
            }
        }
    }
}
