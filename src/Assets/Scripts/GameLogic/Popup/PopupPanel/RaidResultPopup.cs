/*
 * Shows raid results. InitPage sets the title and the close label, and SetData writes the
 * experience gain and builds one reward icon for each distinct asset in the response.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class RaidResultPopup  :  PopupPageContainer
{
    [SerializeField]
    protected UILabel m_LabClose;

    [SerializeField]
    protected UILabel expLabel;
    public UIGrid rewardGrid;
    public GameObject rewardIconPrefab;

    private void AttachmentIconUpdate(GameObject go, object data)
    {
        RewardIconController display = go.GetComponent<RewardIconController>();
        display.SetupRewardData((RewardData)data);
    }

    protected void Start ()
    {
        base.Start();
        
    }
    public void InitPage()
    {
        
        TitleLabel.text = Localization.Get("raidResult");
        m_LabClose.text = Localization.Get("close");
        
    }
    public override void OnClose ()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose ();
    }
	
    public void SetData(JSONNode responseNode)
    {
        expLabel.text = "+" + responseNode["reward_exp"].Value;

        List<object> rewardList = new List<object>();
        if (responseNode["rewards"] != null)
        {
			// Rewards are grouped by asset type and then by asset id, so repeated entries merge.
			// For example, two entries of type 1, id "a", worth 3 and 4 become one icon worth 7.
			Dictionary<int, Dictionary<string, RewardData>> tempRewardList = new Dictionary<int, Dictionary<string, RewardData>>();
            foreach (JSONNode node in responseNode["rewards"].AsArray)
			{
				int type = node["asset_type"].AsInt;
				if(tempRewardList.ContainsKey(type) == false)
				{
					tempRewardList[type] = new Dictionary<string, RewardData>();
				}

				string id = node["asset_id"];
				if(tempRewardList[type].ContainsKey(id) == false)
				{
					tempRewardList[type][id] = new RewardData();
					tempRewardList[type][id].RewardType = (RewardType)type;
					tempRewardList[type][id].AssetId = id;
				}

				// Each entry's value is added onto the merged reward for its type and id.
				tempRewardList[type][id].Value += node["value"].AsInt;
            }

			int i = 0;
			foreach(KeyValuePair<int, Dictionary<string, RewardData>> pair in tempRewardList)
			{
				foreach(KeyValuePair<string, RewardData> dataPair in pair.Value)
				{
					// A new icon prefab is loaded and made for each merged reward.
					GameObject go = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
					RewardIconController rewardIcon = go.GetComponent<RewardIconController>();
					rewardIcon.SetupRewardData(dataPair.Value);
					rewardIcon.transform.parent = rewardGrid.transform;
					// Setting the parent keeps the world scale, so the local scale is reset to one
					// so the icon keeps its prefab size under the grid.
					rewardIcon.transform.localScale = Vector3.one;
					// The counter runs across all groups, so each icon gets a unique name.
					rewardIcon.name = "RewardIcon_" + i;
					rewardIcon.setDepth(50);
					
					i++;
				}
			}
			
			// The grid lays out the icons only after all of them are added.
			rewardGrid.Reposition();
        }
    }
	
}
