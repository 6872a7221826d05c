/*
 * Guild building list page. On Start it fetches building state from the server, copies it into the
 * shared settings dictionary, and rebuilds one GuildBuildingCell per dictionary entry. Selecting
 * an unlocked cell opens the upgrade popup, whose completion callback reimports every cell from
 * the same dictionary. The static instance lets other pages request a refresh through getDetail
 * while this page is shown; willDisappear clears it.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildBuildingNavPage : GuildSubPage
{
    [SerializeField]
    UIScrollView mainScrollView;
    [SerializeField]
    UIGrid _listGrid;
    [SerializeField]
	GameObject _buildingCellPrefab;
    [SerializeField]
	GameObject _upgradePopupPrefab;
    [SerializeField]
    List<GuildBuildingCell> _buildingCells = new List<GuildBuildingCell>();

    public static GuildBuildingNavPage instance;
	
	public override void pageSignature(){
		signature = PageSignature.FriendSelectionPage;
	}
	
	void Start ()
	{
        instance = this;
		resizeContentPanel(new RectOffset(0, 0, 111, 115), PageControllerBase.contentFitType.full);		
		title = Localization.Get("guildBuilding");
		startupTitleUIMode = NavBar.TtileBarUIMode.HiddenAllFunBtn;
		startupUIMode = NavBar.NavBarMode.Normal;
        getDetail();
	}
    /// <summary>
    /// Sets this panel to depth 50 and adds 50 to the depth of every UIWidget and UIPanel under the
    /// object, inactive ones included, so the page draws above content at lower depths.
    /// </summary>
    void Reorder()
    {
        int depth = 50;
        this.GetComponent<UIPanel>().depth = depth;
        foreach (var item in gameObject.GetComponentsInChildren<UIWidget>(true))
        {
            item.depth = depth + item.depth;
        }
        foreach (var item in gameObject.GetComponentsInChildren<UIPanel>(true))
        {
            item.depth = depth + item.depth;
        }
    }
    
	public void getDetail()
	{
		Utility.showLoadingIndicator(false,0.5f);
		APIRequest request = new APIRequest(APIPath.GuildBuildingDetail, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse(
					request,
					(responseJSONNode) =>
					{
						Utility.hideHalfLoadingIndicator();
						
						// A response without meta_value leaves the existing cells untouched.
						if (responseJSONNode["meta_value"] != null)
						{
							foreach(GuildBuildingCell cell in _buildingCells)
								Destroy(cell.gameObject);
							_buildingCells.Clear();
							_listGrid.RemoveAllChild();
							if(_buildingCellPrefab!=null)
							{
								// Keys not present in dict_GuildBuildingsInfo are ignored.
								foreach(string key in responseJSONNode["meta_value"].Keys)
								{
									if(ServerSettingManager.SharedManager.dict_GuildBuildingsInfo.ContainsKey(key))
									{
										ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[key].UpdateMeta(responseJSONNode["meta_value"][key]);
									}
								}
								// Cells are built for every known building, not only those in the
								// response, in the dictionary's enumeration order. Reposition then
								// lays them out in the grid.
								foreach(KeyValuePair<string,GuildBuildingItem> data in ServerSettingManager.SharedManager.dict_GuildBuildingsInfo)
								{
									GameObject cellObj=(GameObject)Instantiate(_buildingCellPrefab);
									GuildBuildingCell cell=cellObj.GetComponent<GuildBuildingCell>();
									cell.ImportData(data.Value);
									cell.OnClicked=ItemSelected;
									cell.transform.parent = _listGrid.transform;	
									cell.transform.localScale = _listGrid.transform.localScale;
									cell.transform.localPosition = Vector3.zero;
									_buildingCells.Add(cell);
								}
								
								_listGrid.Reposition();
								mainScrollView.ResetPosition();
							}
							else Utility.Trace("[Warnning] "+ name +" -- Unity setup error {No fdSelecionBasePerfab}"); 
						}
						// Runs after any successful response, whether or not cells were rebuilt.
						Reorder();
					},
					(www, apiError) =>
					{
						Utility.hideHalfLoadingIndicator();
					},15f,30
			);
	}
	public void ItemSelected(GuildBuildingCell sender)
    {
		// Tapping a locked cell does nothing.
		if(sender.IsEnabled)
		{
	        GameObject popup = CommonMethod.ShowPopUpPage(_upgradePopupPrefab, false);
	        if(popup.GetComponent<GuildBuildingUpgradePage>()!=null)
	        {
	        // Have to wait 1 frame so UI3D grid will know it's position already
	        StartCoroutine(popup.GetComponent<GuildBuildingUpgradePage>().SetupData(sender.GuildBuildingData));
	        popup.GetComponent<GuildBuildingUpgradePage>().onQualityUp = OnUpgradePopupFinished;
	        }
		}
    }
    /// <summary>
    /// Reads the shared dictionary by each cell's ID rather than using newData, so entries
    /// refreshed elsewhere are picked up.
    /// </summary>
    public void OnUpgradePopupFinished(GuildBuildingItem newData)
    {
        foreach(GuildBuildingCell cell in _buildingCells)
        {
            cell.ImportData(ServerSettingManager.SharedManager.dict_GuildBuildingsInfo[cell.GuildBuildingData.ID]);
        }
    }

	public override void willDisappear(bool isPageIn=false,PageControllerBase nextPage=null)
	{
		base.willDisappear(isPageIn,nextPage);
		// Cleared so callers that check instance for null stop refreshing this page once it
		// leaves.
		instance=null;
	}

    public override void TitleBarAfterIn()
    {
        base.TitleBarAfterIn();
        NavTitleBar navTitleBar=NavBar.shardedNavBar.navTitleBar;
        // The title bar is shared between pages, so earlier listeners are removed before this
        // page's handler is attached.
        navTitleBar.rightBtn.onClick.RemoveAllListeners();
        navTitleBar.rightBtn.onClick.AddListener(ShowSystemInstruction);
        navTitleBar.rightBtn.btnLabel.text = Localization.Get("systemInstruction");
        navTitleBar.rightBtn.button.gameObject.SetActive(true);
    }
    private void ShowSystemInstruction()
    {
        Utility.ShowAlertMessageBox(Localization.Get("guildBuilding"), Localization.Get("guildBuildingInstruction"), string.Empty, null, NGUIText.Alignment.Left);
    }
}
