/*
 * Connects a shop's data list to a pooled UIScrollModule. Only the first Setup starts the pool,
 * initialised with 30 and using UpdateCell as filler. Each Setup replaces the data and click
 * callback, and RefreshDisplay redraws only after a Setup has run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShopCellGroup : MonoBehaviour
{
    public UIScrollModule scrollModule;
    public Action onClickAction;

    public List<object> dataList;
    public ShopItemCell.OnClickCallBack onClickCallBack;

    private bool isFiretSetup = true;

    public void Setup(List<object> dataList, ShopItemCell.OnClickCallBack onClickCallBack = null)
    {
        if (isFiretSetup)
        {
            StartCoroutine(scrollModule.initPool(30, UpdateCell));
            isFiretSetup = false;
        }

        this.dataList = dataList;
        this.onClickCallBack = onClickCallBack;

        scrollModule.SetDataList(dataList);
    }

    public void RefreshDisplay()
    {
        if (dataList != null)
        {
            scrollModule.RefreshDisplayData();
        }
    }

    public void UpdateCell(GameObject go, object data)
    {
        ShopItemCell cell = go.GetComponent<ShopItemCell>();
        // Every entry must be a ShopItemData, or this cast throws.
        cell.SetData((ShopItemData)data);
        cell.onClickCallBack = onClickCallBack;
    }
}
