using UnityEngine;

// One bundle of the gem shop: its name, price and message, and a mark when it is a hot item.
public class GemShopElement : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel priceLabel;
	public UILabel messageLabel;
	public GameObject hotMark;

	public void SetupEleData(GemShopBundleData data)
	{
		nameLabel.text = data.Name;
		priceLabel.text = Converter.GetCurrency() + data.Price.ToString("#0.00");
		messageLabel.text = data.Message;
		hotMark.SetActive(data.IsHotItem);
	}
}
