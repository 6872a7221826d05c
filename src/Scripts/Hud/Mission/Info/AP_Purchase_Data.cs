/*
 * Reads one action-point purchase entry from JSON: its id, a purchase count taken from
 * "purchase_ap_count", and cost and reward lists with one RewardData per element of the "cost" and
 * "reward" arrays. The getters return the lists themselves, so changes a caller makes to them also
 * change this object.
 */
using System.Collections.Generic;
using SimpleJSON;

public class AP_Purchase_Data {
	protected int id;
	protected int purchase_times;
	protected List<RewardData> costDataList;
	protected List<RewardData> rewardDataList;


	public AP_Purchase_Data(JSONNode dataNode)
	{	
		// Both lists are created before the loops, so they exist even when the arrays are empty.
		costDataList = new List <RewardData>();
		rewardDataList = new List <RewardData>();
		this.id = dataNode["id"].AsInt;
		this.purchase_times = dataNode["purchase_ap_count"].AsInt;

		foreach( var child_node in dataNode["cost"].AsArray )
		{
			RewardData c = new RewardData(child_node);
			costDataList.Add(c);
		}

		foreach( var child_node in dataNode["reward"].AsArray )
		{
			RewardData r = new RewardData(child_node);
			rewardDataList.Add(r);
		}
	}



	public int ID {
		get {
			return id;
		}
	}
	public int Purchase_times {
		get {
			return purchase_times;
		}
	}
	public List<RewardData> CostDataList {
		get {
			return costDataList;
		}
	}
	public List<RewardData> RewardDataList {
		get {
			return rewardDataList;
		}
	}
	
}
