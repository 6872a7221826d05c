/*
 * Holds a user's event shop state parsed from JSON: purchase counts keyed by shop setting ID, and
 * currency amounts keyed by currency name. If either section is missing from the JSON, its
 * dictionary stays empty.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class UserEventShopData
{
	//<商品設定id, 購入数(int)>
	public Dictionary<int, int> purchaseRecord = new Dictionary<int, int>();
	//<"通貨種類", 所持通貨数(int)>
	public Dictionary<string, int> eventPoints = new Dictionary<string, int>();
	
	public UserEventShopData() {}

	public UserEventShopData(SimpleJSON.JSONNode nodeData)
	{
		if(nodeData["user_event_shop_record"] != null)
		{
			foreach(KeyValuePair<string, SimpleJSON.JSONNode> pair in nodeData["user_event_shop_record"].JSONDict)
			{
				// The key comes from each record's setting_id, not from the JSON key;
				// Dictionary.Add throws if two records share a setting_id.
				purchaseRecord.Add(pair.Value["setting_id"].AsInt, pair.Value["purchase_count"].AsInt);
			}
		}

		if(nodeData["user_event_shop_currency"] != null)
		{
			eventPoints = new Dictionary<string, int>();

			foreach(KeyValuePair<string, SimpleJSON.JSONNode> pair in nodeData["user_event_shop_currency"].JSONDict)
			{
				// Here the JSON key itself is used as the currency name.
				eventPoints.Add(pair.Key, pair.Value["amount"].AsInt);
			}
		}
	}
}
