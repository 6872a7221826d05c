/*
 * Shows PvP rankings in a pooled scroll list that switches between a global list and a friend
 * list, plus last season's top players in a separate panel. Start sets the labels, starts the
 * scroll pool with RankEleUpdate as the cell callback, and runs GetPlayerList. GetPlayerList posts
 * three requests in turn while the back button is disabled. Each response goes to GenerateList,
 * which builds TeamateData entries from whichever ranking sections the response holds.
 * SwitchDataList gives the list selected by _currentMode to the scroll module, and
 * OnBtnSwitchModeClicked flips that mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class PVPRankingPage : MonoBehaviour {

	public PagesManager NavigationPageController;

	#region Control
	private const int TOP_PLAYER_LIST_MAX = 3;

	/// <summary>
	/// Values for _currentMode; SwitchDataList treats any value other than RANK_LIST_FRIEND as the
	/// global list.
	/// </summary>
	private const int RANK_LIST_GLOBAL = 0;
	private const int RANK_LIST_FRIEND = 1;

	[SerializeField] protected UIButtonModule m_BtnSwitchMode;
	[SerializeField] protected UILabel m_IndicatorLabel;
	[SerializeField] protected UILabel m_TopPlayerTitle;
	public	 UILabel 		myRankingLabel;
	[SerializeField] protected GameObject	 _listCellPrefab;
	[SerializeField] protected PvPTopPlayers _TopPlayerPanel;

	protected UIScrollModule 			_scrollModule;

	/// <summary>
	/// Entries are TeamateData stored as object, passed to _scrollModule.SetDataList and cast back
	/// in RankEleUpdate; each entry's PvPInfo.Position holds its 1-based rank.
	/// </summary>
	protected List<object> _friendRankingDataList;
	protected List<object> _globalRankingDataList;

	private int _currentMode = RANK_LIST_GLOBAL;
	#endregion


	/// <summary>
	/// A response that arrives while this GameObject is inactive is dropped, since Unity cannot
	/// start a coroutine on an inactive object.
	/// </summary>
	private void onGetPlayerListCallback(JSONNode responseJSONNode) {
		if(this.gameObject.activeSelf){			
			StartCoroutine (GenerateList (responseJSONNode));
		}
	}
	
	/// <summary>
	/// Processes only the ranking sections present in the response, so a missing section leaves its
	/// list unchanged. It yields a frame after each entry to spread the parsing over several
	/// frames.
	/// </summary>
	IEnumerator GenerateList(JSONNode userListNode){
		WaitForEndOfFrame eof = new WaitForEndOfFrame ();		

		// Rewrites the player's own rank line on every response, replacing "@num" with the rank
		// inside an NGUI colour tag.
		myRankingLabel.text =Localization.Get("guildBossRaidRanking").Replace("@num","[B1FF00]"+MainGameController.RunningGame.playerInfo.PvPInfo.PVPRanking.ToString()+"[-]");
		
		if (userListNode["top_ranking"] != null) {
			_globalRankingDataList = new List<object>();//Clear before filling			
			// The counter advances only for entries that have a leader pet, so skipped entries
			// leave no gap: if the 2nd of 3 entries has none, the kept entries get ranks 1 and 2.
			int pos = 1;
			foreach (JSONNode n in userListNode["top_ranking"].AsArray) {
				TeamateData tData = new TeamateData(n);
				tData.SetPlayerInfo(n);
				tData.SetPetList(n["pets"].AsArray);	
				tData.SetGodPetList(n["pet_gods"].AsArray);	
				if(tData.LeaderPetData!=null){
					tData.PvPInfo.Position = pos++;
					object gData = tData;
					_globalRankingDataList.Add(gData);
				}
				yield return eof;
			}
			
			// Pushes the finished list to the scroll view and hides the loading indicator.
			SwitchDataList ();
			Utility.hideHalfLoadingIndicator();			
		}

		if (userListNode["previous_ranking"] != null) {
			_TopPlayerPanel.SetUpTopPlayers (userListNode ["previous_ranking"].AsArray);
			yield return eof;
		}
 
		if (userListNode["friends_ranking"] != null) {
			_friendRankingDataList = new List<object>();//Clear before filling
			int pos = 1;
			foreach (JSONNode n in userListNode["friends_ranking"].AsArray) {
				// Friend entries get a null node in the constructor and take their data only from
				// SetPlayerInfo, unlike global entries.
				TeamateData mateData = new TeamateData(null);
				mateData.SetPlayerInfo(n);
				mateData.SetPetList(n["pets"].AsArray);								
				mateData.SetGodPetList(n["pet_gods"].AsArray);
				if(mateData.LeaderPetData!=null){
					mateData.PvPInfo.Position = pos++;
					object gData = mateData;
					_friendRankingDataList.Add(gData);
				}
				yield return eof;
			}
		}
		yield return eof;
	}

	/// <summary>
	/// Builds the global, previous-season and friend data in one pass without yielding, using the
	/// same leader-pet filter and numbering as GenerateList. It builds nothing unless a cell prefab
	/// is assigned, and always returns true.
	/// </summary>
	private bool onUserListLoaded(JSONNode userListNode)
	{
		if (_listCellPrefab != null) {
			_globalRankingDataList = new List<object>();//Clear before filling
						
			int pos = 1;
			foreach (JSONNode n in userListNode["top_ranking"].AsArray) {
				TeamateData tData = new TeamateData(n);
				tData.SetPlayerInfo(n);
				tData.SetPetList(n["pets"].AsArray);	
				tData.SetGodPetList(n["pet_gods"].AsArray);	
				if(tData.LeaderPetData!=null){
					tData.PvPInfo.Position = pos++;
					object gData = tData;
					_globalRankingDataList.Add(gData);
				}
			}

			if (userListNode["previous_ranking"] != null) {
				_TopPlayerPanel.SetUpTopPlayers (userListNode ["previous_ranking"].AsArray);				
			}
			
			_friendRankingDataList = new List<object>();//Clear before filling
			pos = 1;
			foreach (JSONNode n in userListNode["friends_ranking"].AsArray) {
				TeamateData mateData = new TeamateData(null);
				mateData.SetPlayerInfo(n);
				mateData.SetPetList(n["pets"].AsArray);								
				mateData.SetGodPetList(n["pet_gods"].AsArray);
				if(mateData.LeaderPetData!=null){
					mateData.PvPInfo.Position = pos++;
					object gData = mateData;
					_friendRankingDataList.Add(gData);
				}
			}
			
			SwitchDataList ();

		}else{
			Utility.Trace("[Warnning] "+this.name+" -- Unity setup error {No fdSelecionBasePerfab}");
		}

		return true;
	}

	//Call Back of pool init
	private void RankEleUpdate(GameObject go, object data){		
		// The data must be a TeamateData, or the cast throws; the rank shown is the Position
		// stored when the list was built.
		PvPRankingElement listEle = go.GetComponent<PvPRankingElement>();
		TeamateData mateData = (TeamateData)data;
		listEle.SetupPlayerData(mateData,mateData.PvPInfo.Position);
		listEle.EleClicked = onListEleClicked;
	}

	void Awake(){
		// Fetched in Awake so Start can already use the scroll module.
		_scrollModule = GetComponent<UIScrollModule>();
	}

	// Use this for initialization
	void Start () {

		m_IndicatorLabel.text	= Localization.Get( "groupRanking" );
		m_TopPlayerTitle.text	= Localization.Get( "lastSeasonRanking" );

		StartCoroutine (_scrollModule.initPool (5,RankEleUpdate,1,2));

		StartCoroutine(GetPlayerList());
	}

	public IEnumerator GetPlayerList(){
		// Each request sets wait, and both its success and failure callbacks clear it. The loops
		// below poll wait every frame, so the "current", "previous" and "friend" requests run one
		// after another, sent as the "type" parameter.
		bool wait = false;
		Hashtable param = new Hashtable();

		PagesManager pman = MainGameController.RunningGame.pageManager;
		if (pman != null)
		{
			// Back navigation stays blocked until all three requests have finished or failed.
			pman.disableBackButton = true;
		}

		System.Action<string> api = delegate(string key) {
			wait = true;
			Utility.showLoadingIndicator(false, 0.5f);
			param["type"] = key;
			//Start Loading
			APIRequest.APICall(APIPath.PVP_rankingList,NetworkHandler.HTTP_METHOD_POST,param,delegate(JSONNode responseJSONNode) {
				//Deal with return data
				onGetPlayerListCallback(responseJSONNode);
				//End Loading
				wait = false;
			}, delegate() {
				// Clearing wait on failure lets the sequence move on to the next request instead
				// of polling forever.
				wait = false;
			});
		};
		api("current");
		while (wait) {
			yield return null;
		}
		api("previous");
		while (wait) {
			yield return null;
		}
		api("friend");
		while (wait) {
			yield return null;
		}
		Utility.hideHalfLoadingIndicator();

		if (pman != null)
		{
			pman.disableBackButton = false;
		}

	}

	private void onListEleClicked(ListEleBase sender){
		GameObject detailPanelInstance = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject,false);
		if(detailPanelInstance.GetComponent<FdDetailPage>() != null){
			TeamateData mData = 			((PvPRankingElement)sender).GetPlayerData;
			FdDetailPage detailPanel = detailPanelInstance.GetComponent<FdDetailPage>();
			detailPanel.importTeamateData(mData,FdDetailPage.DetailPageMode.Friend);
		}
	}

	public void OnBtnSwitchModeClicked () {
		SoundManger.PlaySound( SoundManger.SoundEffectType.btn_nonFooter );

		// Toggles between the two modes; any mode other than friend becomes friend.
		_currentMode = (_currentMode == RANK_LIST_FRIEND) ? RANK_LIST_GLOBAL : RANK_LIST_FRIEND;
		
		SwitchDataList ();
	}

	/// <summary>
	/// The button label always names the other list, the one a click would switch to.
	/// </summary>
	public void SwitchDataList() {
		if (_currentMode == RANK_LIST_FRIEND) {
			_scrollModule.SetDataList(_friendRankingDataList);
			m_IndicatorLabel.text	= Localization.Get( "frdRanking" );

			m_BtnSwitchMode.LabelString = Localization.Get( "groupRanking" );
		} else {
			_scrollModule.SetDataList(_globalRankingDataList);
			m_IndicatorLabel.text	= Localization.Get( "groupRanking" );

			m_BtnSwitchMode.LabelString = Localization.Get( "frdRanking" );
		}
	}
}
