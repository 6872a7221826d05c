/*
 * Drives one row of the exchange list from a store item's JSON: SetupEleData fills the icon, name,
 * rank, remaining count, cost and expiry, and decides whether the exchange button is enabled. A
 * button click repeats the rank, quantity and expiry checks, opens the quantity dialog and posts
 * the purchase. On success the row updates its own JSON and the player's honor amount, redraws
 * itself and calls ExechangeClicked so the owning page can refresh.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class PvPRewardExchangeElement : ListEleBase
{	public delegate void ExchangeClickedDelegate();
	/// <summary>
	/// Set by the owning list and invoked after each successful purchase; it may be null.
	/// </summary>
	public ExchangeClickedDelegate 	ExechangeClicked;

	[SerializeField]
	protected RankIconModule	m_RankIcon;
	[SerializeField]
	protected RewardIconController	m_ItemIcon;
	[SerializeField]
	protected UILabel 				m_LabItemName;
	[SerializeField]
	protected BtnExchange			m_BtnExchange;
	[SerializeField]
	protected UILabel				m_LabExpiryTitle;
	[SerializeField]
	protected UILabel				m_LabExpiry;
	[SerializeField]
	protected UILabel				m_LabRemain;
	
	/// <summary>
	/// The item JSON last passed to SetupEleData; purchases change its current_count in place.
	/// </summary>
	private JSONNode 				_nodeData;

	/// <summary>
	/// Only this row's JSON is updated and the row redrawn, not the whole list.
	/// </summary>
	private void SuccessPurchase(JSONNode node)
	{
		Utility.hideHalfLoadingIndicator();		
		SoundManger.PlaySound(SoundManger.SoundEffectType.func_buy_success);

		if (_nodeData["qty_limit"].AsInt > 0) {
			// Example: count 1 and amount 2 store "3".
			_nodeData["current_count"] = _nodeData["current_count"].AsInt + node["amount"].AsInt + "";
		}

		int cost = _nodeData["exploits_cost"].AsInt * node["amount"].AsInt;
		MainGameController.RunningGame.playerInfo.HonorCrystalAmout -= cost;
		
		UpdateCellData();
		
		if (this.ExechangeClicked != null) {
			ExechangeClicked();
		}
		
		PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("exchange"), 2.0f);
	}

	/// <summary>
	/// Update currency and button status.
	/// </summary>
	private void UpdateCellData()
	{
		// Also used as the request's failure callback, so a failed purchase hides the indicator
		// and redraws the row from unchanged data.
		Utility.hideHalfLoadingIndicator();
		SetupEleData(_nodeData);
	}

	#region LifeCycle

	private void Awake()
	{
	}

	// Use this for initialization
	void Start()
	{
		m_BtnExchange.LabelString = Localization.Get("exchange");
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	/// <summary>
	/// Can be called again on the same row; a null node only clears the name and leaves the other
	/// widgets as they were.
	/// </summary>
	public void SetupEleData(JSONNode node)
	{
		m_LabItemName.text = string.Empty;

		_nodeData = node;

		if (node != null)
		{
			RewardData rewardData = new RewardData(node);

			// When no icon is assigned, one is created from the resource prefab on the first call
			// and reused afterwards.
			if (m_ItemIcon == null)
			{
				m_ItemIcon = (Object.Instantiate(Resources.Load ("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
				m_ItemIcon.transform.parent = this.transform;
				m_ItemIcon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
				m_ItemIcon.transform.localPosition = new Vector3(-235f, 0f, 0f);
			}

			m_ItemIcon.SetupRewardData(rewardData);
			Utility.AddRenderOrder(m_ItemIcon.gameObject, 40, true);

			m_LabItemName.text  = Converter.GetAssetName(rewardData.RewardType, rewardData.AssetId);

			if (node["store_id"] != null) {
				m_RankIcon.Rank = (PvPData.ERank)node["store_id"].AsInt;
			}

			int qty = node["qty_limit"].AsInt;
			// A negative limit hides the remaining label and enables the button.
			if (qty < 0)
			{
				m_LabRemain.gameObject.SetActive(false);
				m_BtnExchange.Btn.isEnabled = true;
			}
			else
			{
				m_LabRemain.gameObject.SetActive(true);
				// Example: limit 5 and count 2 show 3/5, each part in its own color; the button
				// stays enabled only while count is below the limit.
				m_LabRemain.text = "[089744]" + (qty - node["current_count"].AsInt) + "[-][4E3D33]/" + qty + "[-]";
				m_BtnExchange.Btn.isEnabled = node["current_count"].AsInt < qty;
			}

			if (node["exploits_cost"] != null)
			{
				m_BtnExchange.IconType = RewardType.Honor;
				m_BtnExchange.ExchangeCost = node["exploits_cost"].AsInt;
				// Only a button still enabled by the quantity check is tested again: this row's
				// UIButton must be enabled and the player's honor must be at least the cost, so
				// 100 honor against a cost of 120 disables it.
				if (m_BtnExchange.Btn.isEnabled)
				{
					m_BtnExchange.Btn.isEnabled = this.GetComponent<UIButton>().enabled
						&& !(MainGameController.RunningGame.playerInfo.HonorCrystalAmout < m_BtnExchange.ExchangeCost);
				}
			}

			int expiryTime = node["expiry_time"].AsInt;
			// The no-expiry value blanks both expiry labels.
			if (expiryTime == PVPRewardExchangePage.HARD_CODED_NO_EXPIRY_TIME)
			{
				m_LabExpiryTitle.text = string.Empty;
				m_LabExpiry.text = string.Empty;
			}
			else
			{
				m_LabExpiryTitle.text = Localization.Get("endTime") + " :";
				m_LabExpiry.text = Utility.TimeLeftStringByDateTime(Converter.UnixtimeToDate(expiryTime));
			}
		}
	}
	
	/// <summary>
	/// Same order as the page: missing data, rank, limit, expiry; here the rank is the item's store
	/// rank set in SetupEleData.
	/// </summary>
	private PvPExchangeError CheckItemPurchasable()
	{
		if (this._nodeData == null)
			return PvPExchangeError.PEE_MAX;
		
		if (this.m_RankIcon.Rank > Converter.EloScoreToRank(MainGameController.RunningGame.playerInfo.PvPInfo.ELOScore))
		{
			return PvPExchangeError.PEE_Rank;
		}
		
		int qty = this._nodeData["qty_limit"].AsInt;
		if (qty > 0 && this._nodeData["current_count"].AsInt >= qty)
		{
			return PvPExchangeError.PEE_Quantity;
		}
		
		int expiryTime = this._nodeData["expiry_time"].AsInt;
		if (expiryTime != PVPRewardExchangePage.HARD_CODED_NO_EXPIRY_TIME && expiryTime < Utility.CurrentUnixTime())
		{
			return PvPExchangeError.PEE_Expired;
		}
		
		return PvPExchangeError.PEE_None;
	}

	public void OnBtnExchangeClicked()
	{
		PvPExchangeError errorCode = CheckItemPurchasable();
		if (errorCode == PvPExchangeError.PEE_None)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			int exchangeMax = 0;
			// exchangeMax stays 0 for items without a positive limit.
			if (_nodeData["qty_limit"].AsInt > 0) {
				exchangeMax = _nodeData["qty_limit"].AsInt - _nodeData["current_count"].AsInt;
			}
			Utility.ShowMultiPurchaseDialog(RewardType.Honor, _nodeData["exploits_cost"].AsInt,
			                                m_ItemIcon.MyRewardData, exchangeMax,
			                                OnConfirmPurchaseClicked, 0, 0);
		}
		else
		{
			ShowErrorMsg(errorCode);
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
		}
	}
	
	/// <summary>
	/// Posts gift_id and amount; success goes to SuccessPurchase and failure goes to
	/// UpdateCellData.
	/// </summary>
	void OnConfirmPurchaseClicked(int amount)
	{
		Hashtable parameters = new Hashtable();
		parameters.Add("gift_id", _nodeData["gift_id"].AsInt);
		parameters.Add("amount", amount);
		Utility.showLoadingIndicator();
		
		APIRequest.APICall(APIPath.PVP_purchase_gift, NetworkHandler.HTTP_METHOD_POST, parameters, SuccessPurchase, UpdateCellData);
	}
	
	/// <summary>
	/// PEE_None, PEE_MAX and unlisted codes leave msg empty, so no box appears.
	/// </summary>
	private void ShowErrorMsg(PvPExchangeError ErrorCode)
	{
		string msg = string.Empty;
		
		switch (ErrorCode)
		{
		case PvPExchangeError.PEE_Rank:
			msg = Localization.Get("peeRank");
			break;
			
		case PvPExchangeError.PEE_Quantity:
			msg = Localization.Get("peeQuantity");
			break;
			
		case PvPExchangeError.PEE_Expired:
			msg = Localization.Get("peeExpired");
			break;
		}
		
		if(msg != string.Empty)
		{
			Utility.ShowAlertMessageBox(Localization.Get("notice"), msg,string.Empty, null, NGUIText.Alignment.Center);
		}

	}
	#endregion
}
