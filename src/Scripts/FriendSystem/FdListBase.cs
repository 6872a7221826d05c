/*
 * Shared base for the friend-screen list panels. Awake takes the UIScrollModule on the same
 * object, and Start has it build a pool of _displayCells cells bound through FdCellUpdate.
 * Subclasses override loadFdList to supply TeamateData items. Tapping a cell opens a detail popup
 * whose change callback routes back through reloadFdListUI.
 */
using System.Collections.Generic;

using UnityEngine;
using SimpleJSON;

public  class FdListBase : MonoBehaviour {
	[SerializeField]
	protected UIGrid _fdListGrid;
	[SerializeField]
	protected GameObject _fdSelecionBasePerfab;
	protected List<FriendSelectionBase>	_friendList;

	protected UIScrollModule _scrollModule;
	/// <summary>
	/// A subclass must change this in Awake, before Start passes it to initPool.
	/// </summary>
	protected int _displayCells = 5;
	protected virtual void loadFdList(){}

	public void Awake() {
		_scrollModule = this.GetComponent<UIScrollModule>();
	}

	public void Start() {
		this.StartCoroutine(_scrollModule.initPool(_displayCells, FdCellUpdate));
	}

	public void OnFdListCellTapped(FriendSelectionBase sender)
    {
        UnityEngine.GameObject _fdDetailPanelObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/PageControllers/FriendPage/FDDetailPanel") as GameObject);
		if (_fdDetailPanelObj.GetComponent<FdDetailPage>() != null) {
			FdDetailPage detailPage = _fdDetailPanelObj.GetComponent<FdDetailPage>();
			detailPage.importTeamateData(sender.teamateData, FdDetailPage.DetailPageMode.Friend);
			detailPage.OnTeamdateChanged = OnDetailPageDelegate;
		}
    }

	public void OnDetailPageDelegate (FdDetailPage sender)
	{
		reloadFdListUI ();	
	}

	protected virtual void reloadFdListUI () {}

	/// <summary>
	/// Every item in the scroll module's data list must be a TeamateData, or this cast fails.
	/// </summary>
	protected virtual void FdCellUpdate(GameObject go, object data) {
		TeamateData teamateData = (TeamateData)data;
		FriendSelectionBase fdSelection = go.GetComponent<FriendSelectionBase>();
		fdSelection.SelectionType = FriendSelectionBase.PlayerSelectionType.FriendManage;
		fdSelection._FDClicked 	= OnFdListCellTapped;
		fdSelection.importTeamateData(teamateData);
	}
}
