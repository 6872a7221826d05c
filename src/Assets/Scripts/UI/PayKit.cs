/*
 * Runs a purchase in two steps: the store billing, then, only if paid, a server call with the item
 * id and transaction id to the gem or package path. The loading indicator shown first is hidden on
 * every outcome, and onFail runs on a store refusal or a server error.
 */
using System;
using System.Collections;
using SimpleJSON;

public static class PayKit
{
	public static void PayForIt(Payable item, Action<JSONNode> onSuccess, Action onFail, bool isGems)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		StoreBilling.Purchase(item.id.ToString(), item.price, (paid, transactionId) =>
		{
			if (!paid)
			{
				Utility.hideHalfLoadingIndicator();
				Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("purchaseFail"));
				if (onFail != null)
					onFail();
				return;
			}
			Hashtable query = new Hashtable();
			query.Add("id", item.id);
			query.Add("transaction_id", transactionId);
			APIRequest request = new APIRequest(isGems ? APIPath.PurchaseGem : APIPath.PurchasePackage, NetworkHandler.HTTP_METHOD_POST, query);
			APIRequester.Instance.SendAPIRequestWithResponse(request, (JSONNode response) =>
			{
				Utility.hideHalfLoadingIndicator();
				if (onSuccess != null)
					onSuccess(response);
			}, (www, apiError) =>
			{
				Utility.hideHalfLoadingIndicator();
				if (onFail != null)
					onFail();
			}, 15f, 30);
		});
	}
}
