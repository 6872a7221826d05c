/*
 * Holds the rewards for one level mission, one RewardData per element of a JSON array. A null node
 * or the parameterless constructor leaves RewardList null.
 */
using UnityEngine;
using System.Collections.Generic;

using SimpleJSON;

public class LevelRewardSetting
{
	private List<RewardData> m_RewardList;

	public LevelRewardSetting() {
		
	}
	
	public LevelRewardSetting(JSONNode node)
	{
		if (node != null)
		{
			m_RewardList = new List<RewardData>();
			
			foreach (JSONNode reward in node.AsArray)
			{
				m_RewardList.Add(new RewardData(reward));
			}
		}
	}
	
	public List<RewardData> RewardList
	{
		get { return m_RewardList; }
	}

}
