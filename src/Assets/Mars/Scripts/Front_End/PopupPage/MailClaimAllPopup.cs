/*
 * Shows the merged rewards from claiming all mail in a pooled icon grid. InitPage sets the texts
 * and builds the pool. SetAllMailRewards combines the response's reward entries and passes them to
 * the scroll module, which calls AttachmentIconUpdate to bind each RewardData to an icon.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

using Cell = UIScrollModule.Cell;

public class MailClaimAllPopup : PopupPageContainer
{
	[SerializeField]
	protected UIScrollModule m_ScrollModule;
	
	[SerializeField]
	protected UILabel m_LabClose;
	
	[SerializeField]
	protected UILabel m_Message;

	void AttachmentIconUpdate(GameObject go, object data) {
		
		RewardIconController rewardIcon = go.GetComponent<RewardIconController>();
		
		rewardIcon.SetupRewardData((RewardData)data);
	}

	protected void Start()
	{
		base.Start();
	}
	
	public void InitPage()
	{
		TitleLabel.text = Localization.Get("claimAllPopupTitle");
		m_LabClose.text = Localization.Get("close");
		m_Message.text = Localization.Get("claimAllPopupMsg");
		StartCoroutine(m_ScrollModule.initPool(9, AttachmentIconUpdate, 3, 2));
	}
	
	public override void OnClose()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_cancel);
		
		base.OnClose ();
	}
	
	public void SetAllMailRewards(SimpleJSON.JSONNode responseNode, string key = "rewards")
	{
		List<object> lvRewardList = new List<object>();
		
		if (responseNode [key] != null) {
			// Rewards are grouped by asset_type and then by asset_id, and values for the same pair
			// are summed. Two entries of type 1 with id "7" and values 100 and 50 become one
			// reward worth 150.
			var dictionary = new Dictionary<int, Dictionary<string, RewardData>>();
			
			// seperate rewards in to catalog
			foreach (JSONNode ob in responseNode[key].AsArray)
			{
				int type = ob["asset_type"].AsInt;
				
				if (!dictionary.ContainsKey(type))
				{
					dictionary[type] = new Dictionary<string, RewardData>();
				}
				
				string assetId = (string)ob["asset_id"];
				
				if (!dictionary[type].ContainsKey(assetId))
				{
					dictionary[type][assetId] = new RewardData();
					dictionary[type][assetId].RewardType = (RewardType)type;
					dictionary[type][assetId].AssetId = assetId;
				}
				
				dictionary[type][assetId].Value += ob["value"].AsInt;
			}
			
			foreach (KeyValuePair<int, Dictionary<string, RewardData>> pair in dictionary)
			{
				foreach (KeyValuePair<string, RewardData> pair1 in pair.Value)
				{
					lvRewardList.Add(pair1.Value);
				}
			}
		}
		
		// If the key is absent, an empty list is passed.
		m_ScrollModule.SetDataList(lvRewardList);
	}
}
