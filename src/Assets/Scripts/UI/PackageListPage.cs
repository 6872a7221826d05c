/*
 * Page listing the packages returned by MainGameController.GetCanBuyPackage as PackageBanner cells
 * in a pooled scroll list initialised with 5. Each banner gets SetupRewardData as its
 * purchase-success callback, so a completed purchase rebuilds the list from a fresh query.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class PackageListPage : PageControllerBase
{
    public OnQuestDataUpdateDelegate OnQuestDataUpdate;
    private UIScrollModule _scrollModule;
    List<object> m_PackageDataList = new List<object>();
    public UpdateNotifiationDelegate UpdateNotification;
    public override void pageSignature()
    {
        signature = PageSignature.PackageListPage;
    }

    private void UpdateQuestCellFunction(GameObject go, object data)
    {
        PackageBanner cell = go.GetComponent<PackageBanner>();
        cell.Setup((MallPackageSetting)data, SetupRewardData);
    }
    private void SetupRewardData()
    {
        _scrollModule.SetDataList(GetPackageData());
    }
    private List<object> GetPackageData()
    {
        // A new list is built on each call instead of clearing the one already handed to the
        // scroll module.
        m_PackageDataList = new List<object>();
        List<MallPackageSetting> packageList = MainGameController.GetCanBuyPackage();
        foreach (MallPackageSetting package in packageList)
        {
            m_PackageDataList.Add(package); 
        }
        return m_PackageDataList;
    }
    public override void  Start()
    {
        base.Start();
        title = Localization.Get("packageShop");
        _scrollModule = this.GetComponent<UIScrollModule>();
        // NGUI recomputes the scroll panel's anchors every frame.
        _scrollModule.scrollViewPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
        StartCoroutine(_scrollModule.initPool(5, UpdateQuestCellFunction));
        SetupRewardData();
    }
    public delegate void OnQuestDataUpdateDelegate();
    public delegate void UpdateNotifiationDelegate();
}
