/*
 * Fills one gem shop row: name, price after Converter.GetCurrency() with two decimals (4.5 shows
 * as 4.50), message and hot mark.
 */
using UnityEngine;

public class GemShopElement : MonoBehaviour
{
	public UILabel m_Name;
	public UILabel m_Price;
	public UILabel m_Message;
	public GameObject m_HotMark;

	public void SetupEleData(GemShopBundleData data)
	{
		m_Name.text = data.Name;
		m_Price.text = Converter.GetCurrency() + data.Price.ToString("#0.00");
		m_Message.text = data.Message;
		m_HotMark.SetActive(data.IsHotItem);
	}
}
