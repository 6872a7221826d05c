/*
 * Lists every mall gem offer from the server settings in a shop grid and starts a store payment
 * when a cell's purchase button is pressed. After a payment response, if the player's
 * purchase_gem_count is exactly 1, the extra description of every listed item is cleared and the
 * grid is redrawn.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class GemShopPage : MonoBehaviour
{
    public ShopCellGroup shopCellGroup;

    public void Setup()
    {
        List<object> dataList = new List<object>();

        foreach (MallItemSetting setting in ServerSettingManager.SharedManager.dict_MallItemSetting.Values.ToList())
        {
            dataList.Add(new ShopItemData(setting));
        }

        shopCellGroup.Setup(dataList, OnBtnPurhcaseClicked);
    }

    public void OnBtnPurhcaseClicked(ShopItemCell cell, ShopItemData data)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // Cells without a payItem only play the click sound.
        if (cell.payItem != null)
        {
            PayKit.PayForIt(cell.payItem, (response) =>
            {
                int purchaseGemCount = 0;
                // A missing purchase_gem_count counts as 0, which leaves the descriptions
                // unchanged.
                if (MainGameController.RunningGame.playerInfo.MetaNode["purchase_gem_count"] != null)
                {
                    purchaseGemCount = MainGameController.RunningGame.playerInfo.MetaNode["purchase_gem_count"].AsInt;
                }

                if (purchaseGemCount == 1)
                {
                    foreach (object obj in shopCellGroup.dataList)
                    {
                        ShopItemData sid = obj as ShopItemData;
                        sid.extraDescription = string.Empty;
                    }

                    shopCellGroup.RefreshDisplay();
                }
            }, null, true);
        }
    }
}
