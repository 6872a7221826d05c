/*
 * Shows the player's items in two scrollable pools, one for material items and one for everything
 * else, with a tab bar switching between them. The item dictionaries are filled only by
 * setupItemBackPack, so it has to run before loading for the pools to receive any data; loading
 * then selects the first tab and runs setupUI. The Mode setter fades the matching scroll view in
 * and the other out, sets the nav title, and shows the empty label when that list has no items.
 * Clicking an item in canUseList asks for confirmation, sends a use request, and lowers the stored
 * quantity on success.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ItemBackpackPage : PageControllerBase
{
    public enum ItemBackpackMode
    {
        AccItemBackPack,
        MaterialItemBackpack
    }

    public delegate void ConfirmSelectionDelegate(List<GameEngine_Pet.CharacterBaseInfo_v2> selectedPetDatalist = null);

    public ItemBackpackPage.ConfirmSelectionDelegate confirmSelection;
    /// <summary>
    /// Every item with a positive quantity; the two dictionaries below split it by item type.
    /// </summary>
    private Dictionary<string, ItemData> dict_originData = new Dictionary<string, ItemData>();
    private Dictionary<string, ItemData> dict_accItems = new Dictionary<string, ItemData>();
    private Dictionary<string, ItemData> dict_materialItems = new Dictionary<string, ItemData>();
    protected const int itemCellDisplatLimit = 60;
    public ItemBackpackPage.ItemBackpackMode mode;
    [SerializeField]
    protected SymeniaDragScrollView myDragScroll;

    public UIScrollView accItemScrollView;
    public UIScrollView materialItemScrollView;

    public UIGrid accItemGrid;
    public UIGrid materialItemGrid;

    [SerializeField]
    protected UIScrollModule _accItemScrollModule;
    [SerializeField]
    protected UIScrollModule _materialItemScrollModule;

    [SerializeField]
    private TabBar tabBar;

    [SerializeField]
    private UILabel lb_noItem;

    /// <summary>
    /// Only items whose Item_id is in this list react to a click.
    /// </summary>
    private List<string> canUseList = new List<string> { "9001001", "9001002" };

    public override void pageSignature()
    {
        signature = PageSignature.CharacterBackpackPage;
    }

    public ItemBackpackPage.ItemBackpackMode Mode
    {
        get
        {
            return this.mode;
        }
        // Setting the mode cross-fades the two scroll views over 0.2 s, updates the nav title and
        // toggles the empty-list label.
        protected set
        {
            this.mode = value;

            string title = string.Empty;
            Dictionary<string, ItemData> dict_ItemShow = null;

            switch (this.mode)
            {
                case ItemBackpackMode.AccItemBackPack:
                    {
                        CommonMethod.faldInOut(accItemScrollView.gameObject, 1, 0.2f);
                        CommonMethod.faldInOut(materialItemScrollView.gameObject, 0, 0.2f);

                        dict_ItemShow = dict_accItems;
                        title = "資源倉庫";
                    }
                    break;
                case ItemBackpackMode.MaterialItemBackpack:
                    {
                        CommonMethod.faldInOut(accItemScrollView.gameObject, 0, 0.2f);
                        CommonMethod.faldInOut(materialItemScrollView.gameObject, 1, 0.2f);

                        dict_ItemShow = dict_materialItems;
                        title = "素材倉庫";
                    }
                    break;
            }

            NavBar.shardedNavBar.TitleLabel.text = title;

            if (lb_noItem != null)
            {
                // Empty label fades in when the chosen dictionary has no items and fades out
                // otherwise.
                CommonMethod.faldInOut(lb_noItem.gameObject, dict_ItemShow.Count == 0 ? 1 : 0, 0.2f);
            }
        } //end set
    } //end property

    void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    }

    void Start()
    {
        base.Start();

        Title = "資源倉庫";

        // Tab index 0 and 1 select the two modes; any other index changes nothing.
        this.tabBar.OnTabBarSelected = new TabBar.OnTabBarSelectedDelegate(this.onTabBarSelected);

        if (pageManager != null)
        {
            pageManager.freezeLayer.SetActive(true);
        }
    }

    void Update()
    { //always make sure UIPanel.depth is not greater than its UserDataContentPanel.depth
        // Page manager depth 5 with content depth 3 lifts the content panel to 6.
        if (pageManager != null && ContentPanel != null && pageManager.GetComponent<UIPanel>().depth >= ContentPanel.depth)
        {
            ContentPanel.depth = pageManager.GetComponent<UIPanel>().depth + 1;
        }
    }

    protected override IEnumerator loading()
    {
        Utility.showLoadingIndicator(false, 0.5f);

        yield return new WaitForSeconds(0.05f);

        //上方物品欄
        List<object> dataList = new List<object>();

        int refreshCount = 0;
        foreach (KeyValuePair<string, ItemData> pair in dict_accItems)
        {
            ItemData itemData = pair.Value;
            dataList.Add(itemData);

            refreshCount++;
            // Yields a frame after every 50 items so a large inventory is copied over several
            // frames; 120 items yield twice.
            if (refreshCount % 50 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // The drag area targets the acc view here, then is retargeted to the material view below
        // and resized only there.
        myDragScroll.TargetScrollView = accItemScrollView;

        // initPool is awaited before the data list is handed over and the list is refreshed.
        yield return StartCoroutine(this._accItemScrollModule.initPool(Math.Min(dict_accItems.Count, dict_accItems.Count), new UIScrollModule.OnCellUpdate(this.scrollingUpdate_ItemCell), 1, 2));
        this._accItemScrollModule.SetDataList(dataList);
        this._accItemScrollModule.RefreshList();

        yield return new WaitForSeconds(0.05f);

        dataList = new List<object>();

        //下方物品欄
        refreshCount = 0;
        foreach (KeyValuePair<string, ItemData> pair in dict_materialItems)
        {
            ItemData itemData = pair.Value;
            dataList.Add(itemData);

            refreshCount++;
            if (refreshCount % 50 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        myDragScroll.TargetScrollView = materialItemScrollView;
        myDragScroll.resizeCollisionBox();

        yield return StartCoroutine(this._materialItemScrollModule.initPool(Math.Min(dict_materialItems.Count, dict_materialItems.Count), new UIScrollModule.OnCellUpdate(this.scrollingUpdate_ItemCell), 1, 2));
        this._materialItemScrollModule.SetDataList(dataList);
        this._materialItemScrollModule.RefreshList();

        yield return new WaitForSeconds(0.05f);
        // Forces the first tab, which sets the title and empty label before final layout.
        onTabBarSelected(0);
        yield return StartCoroutine(this.setupUI());
    }

    protected IEnumerator setupUI()
    {
        accItemScrollView.GetComponent<UIPanel>().alpha = 0f; //排版時避免scrollbar顯示問題
        materialItemScrollView.GetComponent<UIPanel>().alpha = 0f; //排版時避免scrollbar顯示問題

        // Same grid origin that resizeTableAndSelector applies.
        accItemGrid.transform.localPosition = new Vector3(-248f, 328f, 0f);
        materialItemGrid.transform.localPosition = new Vector3(-248f, 328f, 0f);

        Utility.hideHalfLoadingIndicator();

        yield return new WaitForSeconds(0.05f);
        accItemScrollView.ResetPosition();
        materialItemScrollView.ResetPosition();
    }

    protected void onTabBarSelected(int selectedIndex)
    {
        switch (selectedIndex)
        {
            case 0:
                Mode = ItemBackpackMode.AccItemBackPack;
                break;
            case 1:
                Mode = ItemBackpackMode.MaterialItemBackpack;
                break;
        }
    }

    public override void didAppear()
    {
        base.didAppear();
    }

    protected void scrollingUpdate_ItemCell(GameObject go, object data)
    {
        var item = (ItemData)data;
        var iiSc = go.GetComponent<ItemIconController>();

        // Each recycled cell is refilled from its data object and given a fresh click handler,
        // replacing any earlier one.
        iiSc.setupItemData((ItemData)data, RestorePageId.ItemBackpack);
        iiSc._iconClicked = new ItemIconController.IconClickedDelegate(itemClicked); //item被點擊時的delegate
        iiSc.lb_QTY.alignment = NGUIText.Alignment.Right; //數量排列對齊右側
    }

    protected override void resizeContentPanel(RectOffset offsetZone, PageControllerBase.contentFitType fitType = contentFitType.fitStretch)
    {
        // Runs after the base resize because the scroll views' rects are taken from ContentPanel.
        base.resizeContentPanel(offsetZone, fitType);

        this.resizeTableAndSelector(offsetZone);
    }

    private void resizeTableAndSelector(RectOffset offsetZone)
    {
        //把outgame_BG_details高度延長到包滿除了navigation bar 以外的範圍

        float contentPanelWidth = 0f;
        float contentPanelHeight = 0f;

        float scrollViewY = 0f;
        float scrollViewHeight = 0f;

        contentPanelWidth = this.ContentPanel.width;

        Vector3 accItemGridPosition = Vector3.zero;
        Vector3 materialItemGridPosition = this.accItemGrid.transform.localPosition;

        contentPanelHeight = this.ContentPanel.height;

        scrollViewHeight = this.ContentPanel.height;

        // Both panels get the full content height at a fixed width of 640; the y offset term is
        // zero because scrollViewHeight equals ContentPanel.height, leaving the clip region's y.
        this.accItemScrollView.GetComponent<UIPanel>().SetRect(0f, this.ContentPanel.finalClipRegion.y + (ContentPanel.height / 2f - scrollViewHeight / 2f), 640f, scrollViewHeight);
        this.accItemScrollView.ResetPosition();
        
        this.materialItemScrollView.GetComponent<UIPanel>().SetRect(0f, this.ContentPanel.finalClipRegion.y + (ContentPanel.height / 2f - scrollViewHeight / 2f), 640f, scrollViewHeight);
        this.materialItemScrollView.ResetPosition();

        materialItemGridPosition.y = materialItemScrollView.GetComponent<UIPanel>().height / 2 - materialItemScrollView.GetComponent<UIPanel>().clipSoftness.y + materialItemScrollView.GetComponent<UIPanel>().clipOffset.y - 50f;
        
        // Both grids end at (-248, 328), keeping the z of accItemGrid's current position.
        materialItemGridPosition.y = 328f;
        materialItemGridPosition.x = -248f;

        //因輸入實際W、H，實際回縮效果僅限於牽引出中心點的兩側，有別於原尺寸是上端壓縮及下端壓縮
        accItemGrid.transform.localPosition = materialItemGridPosition;
        materialItemGrid.transform.localPosition = materialItemGridPosition;
    } //end resizeTableAndSelector

    public void setupItemBackPack()
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;

        // Drops zero and negative quantities; the filters below split the rest into material types
        // (god_level_up_item, loot_merge) and everything else, each sorted by Item_id before
        // becoming a dictionary.
        dict_originData = player.itemDict.Where(item => item.Value.ItemQTY > 0).ToDictionary(t=>t.Key, t=>t.Value);
        //移除所有等於0數量的物品

        dict_materialItems = dict_originData.Where(item => item.Value.Item_Type == ItemData.ItemType.god_level_up_item || item.Value.Item_Type == ItemData.ItemType.loot_merge)
            .OrderBy(item => item.Value.Item_id).ToDictionary(item => item.Key, item => item.Value); //才可以令1001出現在2001前, 雖然原本就是應該這樣排序
        //篩選出素材道具 //做一個排序
        dict_accItems = dict_originData.Where(item => (item.Value.Item_Type != ItemData.ItemType.god_level_up_item && item.Value.Item_Type != ItemData.ItemType.loot_merge))
            .OrderBy(item => item.Value.Item_id).ToDictionary(item => item.Key, item => item.Value);
        //篩選出隨身道具 //做一個排序
    } //end setupItemBackPack

    protected virtual void itemClicked(ItemIconController sender)
    {
        // Items outside canUseList ignore the click.
        if(canUseList.Contains(sender.MyItemData.Item_id)) {
            sender.isUsing = true;
            Hashtable info = new Hashtable();
            info.Add("itemID", sender.MyItemData.Item_id);
            info.Add("amount", 1);

            if (sender.MyItemData.ItemQTY > 0) //存量足夠才可以使用
            {
                // The request is sent only when the dialog's confirm action runs; the item id and
                // an amount of 1 go in the POST body.
                Utility.ShowConfirmPurchaseDialog("使用物品", "使用", RewardType.Item, 1, () => 
                {
                    APIRequest request = new APIRequest(APIPath.UseItem, NetworkHandler.HTTP_METHOD_POST, info);

                    // On success the quantity in playerInfo.itemDict drops by one and the cell is
                    // refilled from its item data; on error only a trace is written and the
                    // quantity is left as it was.
                    APIRequester.Instance.SendAPIRequestWithResponse(request, (responseJSONNode) => 
                    {
                        //使用成功後拿掉 存量
                        MainGameController.RunningGame.playerInfo.itemDict[sender.MyItemData.Item_id].ItemQTY--;
                        sender.setupItemData(sender.MyItemData, RestorePageId.None); //使用物品調整下方文字

                    }, (www, apiError) =>
                    {
                        Utility.Trace("AP Purchase fail!!!!!");
                    }, 30, 15
                    );

                }, null, sender.MyItemData.Item_id, "物品\"" + sender.MyItemData.ItemName + "\"", false);
            } 
        } //end if
    }
}
