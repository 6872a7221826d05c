/*
 * Shows the player's friends from the added-friend list endpoint, with a count/limit label, a gem
 * purchase that raises the limit, and a button that gifts AP to every eligible friend. Reloads go
 * through the static RELOAD_FRIEND_LIST flag, which other panels or a hidden instance set.
 * RefreshList, run on enable and by the page controller, fetches only when the flag is set and
 * then clears it. Each fetch ends in setupList, which fills the scroll module and decides whether
 * the give-all button is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using SimpleJSON;

public class FdListPanel : FdListBase {
	public const int ADD_FRIEND_LIMIT_GEM_COST = 50;
	public const int ADD_FRIEND_INCREASE_LIMIT = 5;
	[SerializeField]
	private UILabel _fdLimitLabel;
	public UIButton giveAPAllBtn;

	public static bool RELOAD_FRIEND_LIST = false;

	private void FrdListAPICallback(JSONNode responseJSONNode)
	{
		// Coroutines cannot start on an inactive object, so a response that arrives after the
		// panel was hidden is dropped.
		if (this.isActiveAndEnabled) {
			StartCoroutine (setupList(responseJSONNode));
		}
	}

	private void UpdateFriendLimit (int fdCount, int fdLimit)
	{
		_fdLimitLabel.text = fdCount + "/" + fdLimit;
		// Green while there is room, e.g. 12/15; red at or over the limit, e.g. 15/15.
		if (fdCount < fdLimit) {
			_fdLimitLabel.color = Color.green;
		} else {
			_fdLimitLabel.color = Color.red;
		}
	}

	protected IEnumerator setupList(JSONNode responseJSONNode)
	{
		Utility.hideHalfLoadingIndicator();

		// The limit label and list are touched only when the response carries fd_list; the give-AP
		// check below runs either way.
		if (responseJSONNode["fd_list"] != null) {
			UpdateFriendLimit (MainGameController.RunningGame.playerInfo.CurrentFriendCount, MainGameController.RunningGame.playerInfo.FriendLimit);
			if(_fdSelecionBasePerfab != null)
			{
				List<object> dataList	= new List<object>();
				foreach (JSONNode player in responseJSONNode["fd_list"].AsArray) {
					// Each player is registered in the shared PlayerDataManager; players without
					// leader pet data are kept out of the displayed list.
					TeamateData fdData = PlayerDataManager.Manager.AddPlayer(player);

					if(fdData.LeaderPetData != null)
						dataList.Add(fdData);
				}

				_scrollModule.SetDataList(dataList);
				yield return new WaitForEndOfFrame();
				_scrollModule.RefreshList();
			}
			else
			{
				Utility.Trace("[Warnning] " + this.name + " -- Unity setup error {No fdSelecionBasePerfab}");
			}
		}

		bool canGiveAP = false;
		// Scans every cached player, not only this response, for a friend whose CanGiveAP and
		// isCreateOver24Hr flags are both set.
		foreach (TeamateData friend in PlayerDataManager.Manager.dataPlayerList.Values.ToList()) {
			if (friend.playerType == PlayerData.PlayerDataType.Friend && friend.CanGiveAP && friend.isCreateOver24Hr) {
				canGiveAP = true;
				break;
			}
		}

		giveAPAllBtn.isEnabled = canGiveAP;

		if (giveAPAllBtn.isEnabled) {
			giveAPAllBtn.SetState (UIButtonColor.State.Normal, false);
		} else {
			giveAPAllBtn.SetState (UIButtonColor.State.Disabled, false);
		}
	}

	public new void Start()
	{
		base.Start ();
		loadFdList();
	}
	void Update ()
	{
		
	}
	public void RefreshList() {
		if (RELOAD_FRIEND_LIST) {
			loadFdList ();
			RELOAD_FRIEND_LIST = false;
		}
	}
	void OnEnable() {
		RefreshList ();
		UpdateFriendLimit (MainGameController.RunningGame.playerInfo.CurrentFriendCount, MainGameController.RunningGame.playerInfo.FriendLimit);
	}

	protected override void loadFdList()
	{
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequest.APICall(APIPath.AddedFdList, NetworkHandler.HTTP_METHOD_GET, null,
			FrdListAPICallback,
			() => {
				Utility.hideHalfLoadingIndicator();
			});
	}

	public void OnIncreaseFrdLimitClick ()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		Utility.ShowConfirmPurchaseDialog(
			Localization.Get("purchase"),
			Localization.Get("purchase"),
			RewardType.Gem,
			ADD_FRIEND_LIMIT_GEM_COST,
			OnConfirmFrdLimitPurchase,
			null,
			string.Empty,
			ADD_FRIEND_INCREASE_LIMIT +Localization.Get("friendLimit"));
	}

	public void OnConfirmFrdLimitPurchase ()
	{
		// The gem balance is checked locally first. Only when it covers the 50-gem cost is the
		// server asked to raise the limit; otherwise an insufficient-gems notice shows after 0.2
		// s.
		if (MainGameController.RunningGame.playerInfo.HasEnoughAsset (RewardType.Gem, string.Empty, ADD_FRIEND_LIMIT_GEM_COST)) {
			Utility.showLoadingIndicator(false, 0.5f);
			APIRequest.APICall(APIPath.AddFriendLimit, NetworkHandler.HTTP_METHOD_GET, null,
				AddFrdLimitCallback,
				() => {
					Utility.hideHalfLoadingIndicator();
				});
		} else {
			StartCoroutine( Utility.ShowAlertMessageBoxAfterDelay(
				Localization.Get("notice"),
				Converter.GetAssetName(RewardType.Gem, string.Empty) + Localization.Get("insufficient"),
				null, 0.2f));
		}
	}
		
	public void AddFrdLimitCallback(JSONNode responseNode)
	{
		// The new limit is taken from the server's fd_limit rather than added locally.
		MainGameController.RunningGame.playerInfo.FriendLimit = responseNode["fd_limit"].AsInt;
		UpdateFriendLimit (MainGameController.RunningGame.playerInfo.CurrentFriendCount, MainGameController.RunningGame.playerInfo.FriendLimit);
		Utility.hideHalfLoadingIndicator ();
	}

	protected override void reloadFdListUI ()
	{
		// While hidden, the reload is deferred through the flag until the next OnEnable.
		if (this.isActiveAndEnabled) {
			loadFdList ();
		} else {
			RELOAD_FRIEND_LIST = true;
		}
	}

	public void GiveAPAll() {
		StartCoroutine( StartGiveAPAll());
	}

	/// <summary>
	/// Sends one give-AP request per eligible friend, strictly one at a time. isWait is set before
	/// each call, and the loop yields frames until that call's success or failure callback clears
	/// it. Only successes raise count, and the message reports 100 per success, so 3 successes out
	/// of 4 requests show 300.
	/// </summary>
	public IEnumerator StartGiveAPAll() {
		WaitForEndOfFrame weof = new WaitForEndOfFrame ();
		int count = 0;

		Utility.showLoadingIndicator(false, 0.5f);
		bool isWait = false;
		foreach (TeamateData friend in PlayerDataManager.Manager.dataPlayerList.Values.ToList()) {
			if (friend.playerType == PlayerData.PlayerDataType.Friend && friend.CanGiveAP && friend.isCreateOver24Hr) {
				isWait = true;

				Hashtable param = new Hashtable();
				param.Add("fd_user_id", friend.UserID);
				APIRequest.APICall(APIPath.GiveFriendAP, NetworkHandler.HTTP_METHOD_POST, param,
					(node) => {
						isWait = false;
						count++;
					},
					() => {
						isWait = false;
					});
			}

			while (isWait) {
				yield return weof;
			}
		}

		yield return weof;
		// Forcing the flag makes RefreshList refetch, so the friends' give-AP state and the button
		// are recomputed.
		RELOAD_FRIEND_LIST = true;
		RefreshList ();
		Utility.hideHalfLoadingIndicator();
		PopupAlert.ShowAlertMessage (Localization.Get("giftAP").Replace("@amount", (100 * count).ToString()), 2, "08FC1C", 10002);
	}
}
