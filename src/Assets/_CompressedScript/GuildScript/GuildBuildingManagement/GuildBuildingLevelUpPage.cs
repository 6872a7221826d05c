/*
 * Popup for donating one material item toward the amount a guild building needs for its next
 * level. Setup computes the outstanding amount and binds a GuildBuildingMaterialCell, whose
 * quantity changes arrive in onItemQTYChanged. ButtonOnClick donates while any amount is
 * outstanding and requests the level-up once none is; a donation that clears the requirement sends
 * the level-up request by itself. Server errors close all popups and refresh GuildBuildingNavPage
 * if it is open.
 */
using UnityEngine;
using System.Collections;

public class GuildBuildingLevelUpPage : PopupPageContainer
{
	//refresh data delegate
	public delegate void ClosePetQualityPageDelegate(SimpleJSON.JSONNode responseObject);
	public ClosePetQualityPageDelegate onQualityUp;
	
	[SerializeField]
	UILabel lb_Title;
	public GuildBuildingMaterialCell need_material;
	[SerializeField]
	UILabel lb_qualityBtn;
	[SerializeField]
	UIButton btn_qualityUp;
	[SerializeField]
	UILabel lb_close;
	public UILabel lb_RequestAmount;
	public GameObject materialPrefab;
	int ticketAmount;
	int requestTicketAmount;
	GuildBuildingItem _buildingData;
	string itemID="7006005";
	
	void Awake()
	{
		base.Awake();
		lb_qualityBtn.text = Localization.Get("upgrade");
		lb_close.text = Localization.Get("close");
		lb_Title.text=Localization.Get("guildBuildingUpgrade");
		btn_qualityUp.isEnabled=false;
	}
	
	public void Setup(GuildBuildingItem data)
	{
		_buildingData=data;
		PlayerData player=MainGameController.RunningGame.playerInfo;
		// The material cell is created once and reused by later Setup calls.
		if(need_material==null){
			need_material = ((GameObject)Instantiate(materialPrefab)).GetComponent<GuildBuildingMaterialCell>();
			need_material.transform.parent = ContentContainer.transform;
			need_material.transform.localPosition = Vector3.zero;
			need_material.transform.localScale = Vector3.one;
			need_material.OnItemQTYChanged = new GuildBuildingMaterialCell.OnItemQTYChangedDelegate(onItemQTYChanged);
			Utility.AddRenderOrder(need_material.gameObject,300);
		}
		ItemData item=ServerSettingManager.SharedManager.dict_AllItemBaseInfo[itemID];
		
		need_material.setupItem(item,(player.itemDict.ContainsKey(item.Item_id)? player.itemDict[item.Item_id].ItemQTY:0));
		// Outstanding amount: the required total for the current level minus what has been donated
		// so far.
		requestTicketAmount=Converter.GetGuildBuildingBaseTickect( _buildingData.maxTicket, _buildingData.Level, _buildingData.MaxLevel)-_buildingData.ticket;
		lb_RequestAmount.text=Localization.Get("guildRequestAmount").Replace("@num",requestTicketAmount.ToString());
		// Must run after setupItem, whose change callback also sets the button state; this call
		// decides it last.
		ButtonUpdate();
	}
	
	/// <summary>
	/// Once ticketAmount already covers the outstanding amount, any step up is undone by
	/// ReduceItem(true), which skips the callback so it doesn't recurse. With 3 outstanding, going
	/// from 2 to 3 is accepted, but a further step to 4 is reduced back to 3. When nothing is
	/// outstanding, every change is undone.
	/// </summary>
	private void onItemQTYChanged(GuildBuildingMaterialCell cell, int qty, bool skipExpChangeChecking, bool fromResponse)
	{
		bool isAmountFull=ticketAmount>=requestTicketAmount;
		if(isAmountFull)
		{
			if(requestTicketAmount==0||ticketAmount<qty)
			{
				cell.ReduceItem(true);
				return;
			}
		}
		ticketAmount=qty;

		btn_qualityUp.isEnabled=(ticketAmount>0);
	}
	
	public void ButtonUpdate()
	{
		bool isFinish=(requestTicketAmount==0);
		btn_qualityUp.isEnabled=isFinish;
		lb_qualityBtn.text=(isFinish?Localization.Get("upgrade"):Localization.Get("donate"));
		
	}
	
	public void ButtonOnClick()
	{
		PlayerData player=MainGameController.RunningGame.playerInfo;
		if(requestTicketAmount==0)
		{
			//request level up
			Hashtable args = new Hashtable();
			args.Add("building_id", _buildingData.ID);
			Utility.showLoadingIndicator(false);
			APIRequest request = new APIRequest(APIPath.GuildBuildingLevelUp, NetworkHandler.HTTP_METHOD_POST, args);
			APIRequester.Instance.SendAPIRequestWithResponse(
				request, 
				(responseObject) =>
				{
					// The guild_meta node is passed on as is, and the popup closes without
					// updating local data.
					onQualityUp(responseObject["guild_meta"]);
					OnClose();
				},
				(www, apiError) =>
				{
					Utility.hideHalfLoadingIndicator();
					MainGameController.RunningGame.pageManager.removeAllPopupPage();
					if(GuildBuildingNavPage.instance!=null)
						GuildBuildingNavPage.instance.getDetail();
				},
				15f,30
			);
		}
		else{
			Hashtable args = new Hashtable();
			args.Add("building_id", _buildingData.ID);
			args.Add("amount", ticketAmount);
			args.Add("level", _buildingData.Level);
			Utility.showLoadingIndicator(false);
			APIRequest request = new APIRequest(APIPath.GuildBuildingDonateTicket, NetworkHandler.HTTP_METHOD_POST, args);
			APIRequester.Instance.SendAPIRequestWithResponse(
				request, 
				(responseObject) =>
				{
					Utility.hideHalfLoadingIndicator();
					// Entries are updated in place, and _buildingData is re-pointed to the
					// dictionary's entry for its ID.
					foreach(string key in responseObject["guild_meta"]["meta_value"].Keys)
					{
						if(ServerSettingManager.SharedManager.dict_GuildBuildingsInfo.ContainsKey(key))
						{
							ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[key].UpdateMeta(responseObject["guild_meta"]["meta_value"][key]);
							if(_buildingData.ID==ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[key].ID)
							_buildingData=ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[key];
						}
					}
					onQualityUp(responseObject["guild_meta"]);
	
					// The donated count is subtracted from the local inventory, and the cell is
					// reset with fromResponse set.
					int updatedQty=0;
					if (player.itemDict.ContainsKey (itemID)) {
						player.itemDict [itemID].ItemQTY -= ticketAmount;
						updatedQty=player.itemDict[itemID].ItemQTY;					
					}
					need_material.setupItem (need_material.ItemData, updatedQty,true);
					ticketAmount=0;
					// Setup recomputes the outstanding amount from the refreshed data; if it
					// reaches zero, the level-up request is sent at once.
					Setup(_buildingData);
					
					if(requestTicketAmount==0)
						ButtonOnClick();
					
				},
				(www, apiError) =>
				{
					Utility.hideHalfLoadingIndicator();
					MainGameController.RunningGame.pageManager.removeAllPopupPage();
					if(GuildBuildingNavPage.instance!=null)
						GuildBuildingNavPage.instance.getDetail();
				},
				15f,30
			);
		}
	}
}
