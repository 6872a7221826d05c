/*
 * Lists incoming friend requests from the request-list endpoint and records the first request's
 * leader-pet create_time as the last request time. When the list is empty, it shows a lazily
 * created no-application label and clears the grid instead. It reloads through its own static
 * RELOAD_REQUEST_LIST flag on enable, and any change made in the detail popup also marks the
 * friends list for reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;

public class FdReuestPanel : FdListBase {
	public static bool RELOAD_REQUEST_LIST = false;

	UILabel lb_noRequest;

	public new void Awake() {
		base.Awake();
		// Runs after base.Awake and before base.Start, so the pool is built with 8 cells instead
		// of 5.
		_displayCells = 8;
	}
	public new void Start()
	{
		base.Start ();

		loadFdList();
		// Opening this panel clears the new-request badge on the nav bar.
		NavBar.shardedNavBar.NewFdRequestIcon.gameObject.SetActive (false);

	}
	public void RefreshList() {
		if (RELOAD_REQUEST_LIST) {
			loadFdList ();
			RELOAD_REQUEST_LIST = false;
		}
	}

	void OnEnable() {
		RefreshList ();
	}

	protected override void loadFdList()
	{
		Utility.showLoadingIndicator(false, 0.5f);
		APIRequest request = new APIRequest(APIPath.FdRequestList, NetworkHandler.HTTP_METHOD_GET, null);
		APIRequester.Instance.SendAPIRequestWithResponse(
			request,
			(responseJSONNode) => {
				Utility.hideHalfLoadingIndicator();

				if (responseJSONNode["request_fd_list"] != null)
				{
					List<object> dataList = new List<object>();
					if (responseJSONNode["request_fd_list"].AsArray.Count > 0) {
						bool firstElement = true;
						foreach (JSONNode player in responseJSONNode["request_fd_list"].AsArray) {
							

							TeamateData fdData = PlayerDataManager.Manager.AddPlayer(player);
							if(firstElement)
							{
								firstElement = false;

								DateTime c = new DateTime();
								c = new DateTime(1970,1,1,0,0,0);
								string pattern = "yyyy-MM-dd HH:mm:ss";
								// Parsed with the fixed pattern and marked as local time; without
								// a create_time, the stored time stays at 1970-01-01 00:00.
								if(player["leader_pet"]["create_time"] != null)
									c = DateTime.SpecifyKind( DateTime.ParseExact(player["leader_pet"]["create_time"].Value, pattern, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Local );

								MainGameController.RunningGame.playerInfo.lastFdRequestTime = c;

								// The raw string is also written to PlayerPrefs and saved at once.
								PlayerPrefs.SetString("lastFdRequestTime", player["leader_pet"]["create_time"].Value);
								PlayerPrefs.Save();
							}

							if(fdData.LeaderPetData != null)
								dataList.Add(fdData);
						}

						// Setup is skipped while the panel is hidden, since coroutines cannot
						// start on an inactive object.
						if(this.isActiveAndEnabled) {
							StartCoroutine(setupList(dataList));
						}

						if(lb_noRequest != null)
						{
							lb_noRequest.gameObject.SetActive(false);
						}
					}
					else
					{
						if(lb_noRequest == null)
						{
							lb_noRequest = NGUITools.AddWidget<UILabel>(this.gameObject);
						}
					
						lb_noRequest.gameObject.SetActive(true);
						lb_noRequest.applyGradient = false;
						lb_noRequest.effectStyle = UILabel.Effect.Outline;
						lb_noRequest.width = 450;
						lb_noRequest.height = 80;
						lb_noRequest.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
						lb_noRequest.fontSize = 30;
						lb_noRequest.text = Localization.Get("no_application");
						lb_noRequest.alpha = 0.8f;

						_scrollModule.ClearGrid();
					}

				}
			},
			(www, apiError) => {
				Utility.hideHalfLoadingIndicator();
			}, 15f, 30);;
	}
	protected override void reloadFdListUI ()
	{
		loadFdList ();	
		// Also flags the friends list, so it refetches on its next RefreshList.
		FdListPanel.RELOAD_FRIEND_LIST = true;
	}

	private IEnumerator setupList(List<object> dataList)
	{
		_scrollModule.SetDataList(dataList);
		yield return new WaitForEndOfFrame();
		_scrollModule.RefreshList();
	}
}
