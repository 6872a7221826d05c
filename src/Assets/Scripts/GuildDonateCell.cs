/*
 * Shows one altar donation tier: its three reward previews, its cost, and whether it was already
 * donated. SetupEleData fills these from a JSON node and relies on m_PrizeList, which is built in
 * Start. The Donated setter switches the mask and both buttons between states. A purchase click
 * checks CheckDonateable and asks for confirmation. It then posts the donation type, and on
 * success reports analytics, plays a sound and passes the server response to OnDonateCallback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildDonateCell : ListEleBase {

	#region delegate
	public delegate void DonateCallbackDelegate(SimpleJSON.JSONNode node);
	public DonateCallbackDelegate OnDonateCallback;
	#endregion

	public const int MAX_DONATE_PRIZE = 3;

	#region unity connection
	[SerializeField] protected UILabel m_LabPrize;
	[SerializeField] protected DonatePrizeBlock m_Prize1;
	[SerializeField] protected DonatePrizeBlock m_Prize2;
	[SerializeField] protected DonatePrizeBlock m_Prize3;
	[SerializeField] protected PurchaseButtonModule m_BtnPurchase;

	public GameObject mask;
	#endregion

	#region private field
	private List<DonatePrizeBlock> m_PrizeList;
	private GuildAltar.DonationType _donateType;
	private SimpleJSON.JSONNode _nodeData;
	private bool _donated;
	#endregion

	private string GetPrizeTypeLabel(GuildAltar.DonationType type) {
		string label = string.Empty;
		switch(type) {
			case GuildAltar.DonationType.Basic:
				label = Localization.Get("basicDonateReward");
				break;
			case GuildAltar.DonationType.Normal:
				label = Localization.Get("normalDonateReward");
				break;
			case GuildAltar.DonationType.Advance:
				label = Localization.Get("advanceDonateReward");
				break;
		}
		return label;
	}

	private void Awake() {

	}

	private void Start() {
		m_PrizeList = new List<DonatePrizeBlock>() { m_Prize1, m_Prize2, m_Prize3 };

		m_BtnPurchase.LabelString = Localization.Get("donate");
	}

	private void Update() {

	}

	#region interface function
	/// <summary>
	/// When "rewards" is present, exactly MAX_DONATE_PRIZE entries are read, so at least three are
	/// expected. The cost comes from the first cost entry with its sign dropped, so a value of -500
	/// shows as 500. An "available" value of 0 marks the tier donated.
	/// </summary>
	public void SetupEleData(SimpleJSON.JSONNode node, GuildAltar.DonationType type=GuildAltar.DonationType.None) {
		//清掉原本物件的資訊，避免拿來判斷捐贈可否時出現混亂的情形
		m_LabPrize.text = string.Empty;

		_nodeData = node;
		this.DonateType = type;

		if(_nodeData != null) {
			//預覽獎勵物件
			if(_nodeData["rewards"] != null) {
				SimpleJSON.JSONArray rewards = _nodeData["rewards"].AsArray;
				for(int i=0; i<GuildDonateCell.MAX_DONATE_PRIZE; i++) {
					m_PrizeList[i].AssetType = (RewardType)rewards[i]["asset_type"].AsInt;
					m_PrizeList[i].Amount = rewards[i]["value"].AsInt;
				}
			}

			m_BtnPurchase.AssetType = (RewardType) _nodeData["cost"][0]["asset_type"].AsInt;
			m_BtnPurchase.Value = Mathf.Abs(_nodeData["cost"][0]["value"].AsInt);

			this.Donated = (_nodeData["available"].AsInt == 0);
			// Button status is refreshed only for an available tier; a donated tier keeps the
			// disabled state set by the Donated setter.
			if(!this.Donated)
				m_BtnPurchase.UpdateBtnStatus();
		}
	}
	#endregion

	#region properties
	public GuildAltar.DonationType DonateType {
		get { return this._donateType; }
		set { this._donateType = value;
			m_LabPrize.text = this.GetPrizeTypeLabel(this._donateType);
		}
	}

	public bool Donated {
		get { return this._donated; }
		// Besides showing the mask, toggles the purchase button and this cell's own UIButton
		// together, disabling and relabeling them when donated.
		set { this._donated = value;
			mask.SetActive(this._donated);

			//下面部分隱藏未捐贈提示  顯示已捐贈物件
			if(this._donated) {
				m_BtnPurchase.Btn.isEnabled = false;
				m_BtnPurchase.LabelString = Localization.Get("donateReady");
				base.GetComponent<UIButton>().enabled = false;
				base.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, false);
			}
			else {
				m_BtnPurchase.Btn.isEnabled = true;
				m_BtnPurchase.LabelString = Localization.Get("donate");
				base.GetComponent<UIButton>().enabled = true;
				base.GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, false);
			}
		}
	}
	#endregion

	#region action control
	/// <summary>
	/// Returns false when no data is loaded, when the tier is already donated, or when the player
	/// lacks the cost in the button's asset type and id.
	/// </summary>
	private bool CheckDonateable() {
		if(this._nodeData == null) {
			return false;
		}

		if(this._donated) {
			return false;
		}

		if(
			!MainGameController.RunningGame.playerInfo.HasEnoughAsset(
				m_BtnPurchase.AssetType,
				m_BtnPurchase.AssetID,
				m_BtnPurchase.Value
			)
		) {
			return false;
		}

		return true;
	}

	public void OnBtnPurchaseClicked() {
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if(CheckDonateable()) {
			Utility.ShowConfirmPurchaseDialog(Localization.Get("donate"),
			                                  Localization.Get("donate"),
			                                  m_BtnPurchase.AssetType,
			                                  m_BtnPurchase.Value,
			                                  this.OnConfirmDonateClicked);
		}
	}

	/// <summary>
	/// Raises the confirm donate clicked event.
	/// </summary>
	private void OnConfirmDonateClicked() {
		Utility.showLoadingIndicator(false, showIconDelay:0.5f);

		Hashtable ht = new Hashtable();
		// The server receives the DonationType's integer value as oblation_id.
		ht.Add("oblation_id", (int)this.DonateType);

		APIRequest.APICall(APIPath.GuildDonate, NetworkHandler.HTTP_METHOD_POST, ht, delegate(SimpleJSON.JSONNode node) {
			this.OnSuccessDonate(node);
		}, delegate {
			Utility.hideHalfLoadingIndicator();	
		});
	}

	/// <summary>
	/// Only gold or gem costs are reported to analytics; other asset types skip the report but
	/// still hide the indicator, play the sound and invoke the callback.
	/// </summary>
	private void OnSuccessDonate(SimpleJSON.JSONNode node) {
		int goldCost = 0;
		int gemCost = 0; 

		if(m_BtnPurchase.AssetType == RewardType.Gold) {
			goldCost += m_BtnPurchase.Value;
		}
		if(m_BtnPurchase.AssetType == RewardType.Gem) {
			gemCost += m_BtnPurchase.Value;
		}

		if(goldCost > 0 || gemCost > 0) {
			GA.GuildAltarDevote((int)this.DonateType, goldCost, gemCost);	
		}

		Utility.hideHalfLoadingIndicator();

		SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_worship);

		if(this.OnDonateCallback != null) {
			this.OnDonateCallback(node);
		}
	}
	#endregion
	}
