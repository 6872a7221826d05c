/*
 * Shows either players matching a typed query or, when the input is empty, a suggested-player
 * list, with a tab label naming which one. Start loads the suggestions on first show, and the
 * search button clears the grid and refetches using whatever is in the input. Responses with a
 * user_list are registered in PlayerDataManager, filtered to players with leader pet data, and
 * handed to the scroll module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using SimpleJSON;

public class SearchFdPanel : FdListBase {
	[SerializeField]
	protected UIInput _input;
	[SerializeField]
	protected UILabel	_tabLabel;
	void Start()
	{
		base.Start ();
		_input.label.text = Localization.Get("searchFrdWatermark");

		loadFdList();
	}
	void Update ()
	{
		
	}
	public void OnSearchBtnTapped()
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
		if (_friendList == null) {
			_friendList = new List<FriendSelectionBase> ();
		}
		// Destroys the cells held in _friendList and repositions the grid before the new request
		// goes out.
		foreach (FriendSelectionBase fdSelect in _friendList) {
			Destroy (fdSelect.gameObject);
		}
		_friendList.Clear ();

		_fdListGrid.enabled = true;
		_fdListGrid.Reposition ();

		loadFdList ();
	}

	protected override void loadFdList()
	{
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequest request = null;
		// Any non-empty text, even spaces, goes to the search endpoint as q; an empty box requests
		// suggestions instead.
		if (_input.value.Length > 0) {
			_tabLabel.text = Localization.Get("searchFrd");
			Hashtable param = new Hashtable();
			param.Add("q", _input.value);
			request = new APIRequest(APIPath.SearchFriend, NetworkHandler.HTTP_METHOD_GET, param);

		} else {
			_tabLabel.text = Localization.Get("suggestedFrd");
			request = new APIRequest(APIPath.SuggestFdList, NetworkHandler.HTTP_METHOD_GET, null);
		}
		APIRequester.Instance.SendAPIRequestWithResponse(
			request,
			(responseJSONNode) => {
				Utility.hideHalfLoadingIndicator();

				if (responseJSONNode["user_list"] != null)
				{
					Utility.Trace("[Friend List] - " + responseJSONNode["user_list"].AsArray.Count);

					this.onUserListLoaded(responseJSONNode["user_list"]);
				}
			},
			(www, apiError) => {		
				Utility.hideHalfLoadingIndicator();
			}, 15f, 30);
	}

	private void onUserListLoaded(JSONNode userListNode)
	{
		List<object> dataList = new List<object>();

		foreach (JSONNode player in userListNode.AsArray) {
			TeamateData fdData = PlayerDataManager.Manager.AddPlayer(player);

			if(fdData.LeaderPetData != null)
				dataList.Add(fdData);
		}

		// Skipped while the panel is hidden, as coroutines cannot start on an inactive object.
		if(this.isActiveAndEnabled) {
			StartCoroutine(setupList(dataList));
		}
	}

	private IEnumerator setupList(List<object> dataList)
	{
		_scrollModule.SetDataList(dataList);
		yield return new WaitForEndOfFrame();
		_scrollModule.RefreshList();
	}
}
