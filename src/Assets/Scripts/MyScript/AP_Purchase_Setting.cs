/*
 * getSettingFromServer builds a fresh setting and swaps it into SharedSetting only once the answer
 * arrives, so readers see either the old setting or the whole new one. getRefillMethod picks a way
 * to cover ap_needed: first the item, from smallest AP value up, that the player holds enough of;
 * otherwise the gem purchase at today's purchase count; otherwise None.
 */
using System.Collections.Generic;
using SimpleJSON;

// How AP is refilled: AP items the player holds first, then gem purchases (a daily number of them).
public class AP_Purchase_Setting
{
	public enum AP_Refill_Method { None, Gem, _30APItem, _FullAPItem }

	public static AP_Purchase_Setting SharedSetting = new AP_Purchase_Setting();
	public List<AP_Purchase_Data> purchaseList = new List<AP_Purchase_Data>();
	public Dictionary<string, int> APValue_dict = new Dictionary<string, int>();
	public int PurchaseLimit { get { return purchaseList.Count; } }

	public static void getSettingFromServer()
	{
		APIRequest.APICall(APIPath.GetPurchaseAP, NetworkHandler.HTTP_METHOD_GET, null, node => {
			var setting = new AP_Purchase_Setting();
			foreach (JSONNode n in node["purchase_ap_setting"].AsArray) setting.purchaseList.Add(new AP_Purchase_Data(n));
			foreach (var kp in node["ap_item_setting"].JSONDict) setting.APValue_dict[kp.Key] = kp.Value.AsInt;
			// Sorted by purchase count so a list index matches the number of purchases already
			// made today.
			setting.purchaseList.Sort((a, b) => a.Purchase_times.CompareTo(b.Purchase_times));
			SharedSetting = setting;
		});
	}

	public AP_Refill_Method_Data getRefillMethod(int ap_needed)
	{
		var result = new AP_Refill_Method_Data();
		PlayerData player = MainGameController.RunningGame.playerInfo;
		var items = new List<KeyValuePair<string, int>>(APValue_dict);
		items.Sort((a, b) => a.Value.CompareTo(b.Value));
		foreach (var kp in items)
		{
			// Items needed, rounded up: with 30 AP per item and 70 needed, (70 + 29) / 30 = 3.
			int qty = kp.Value > 0 ? (ap_needed + kp.Value - 1) / kp.Value : 0;
			if (qty > 0 && player.itemDict.ContainsKey(kp.Key) && player.itemDict[kp.Key].ItemQTY >= qty)
			{
				// An item worth at least the AP cap counts as a full refill.
				result.method = kp.Value >= player.APMaxLimit ? AP_Refill_Method._FullAPItem : AP_Refill_Method._30APItem;
				result.QTY = qty;
				result.item = new RewardData(RewardType.Item, kp.Key, qty);
				return result;
			}
		}
		if (player.dailyAPPurchaseTimes < PurchaseLimit)
		{
			result.method = AP_Refill_Method.Gem;
			// The nth purchase today uses the nth tier of the sorted list.
			result.apData = purchaseList[player.dailyAPPurchaseTimes];
		}
		return result;
	}
}
