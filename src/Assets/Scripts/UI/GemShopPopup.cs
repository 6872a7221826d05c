/*
 * Popup that sets a localised gem shop title and fills its GemShopPage on Start; on close it plays
 * a cancel sound, closes, then runs onCloseCallBack if one is set.
 */
using UnityEngine;
using System;

public class GemShopPopup : PopupPageContainer
{
    public GemShopPage gemShop;
    public Action onCloseCallBack;

    protected void Awake()
    {
        base.Awake();
    }

    protected void Start() 
    {
        base.Start();

        TitleLabel.text = Localization.Get("gemShop");
        gemShop.Setup();
    }

    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
        if (onCloseCallBack != null) { onCloseCallBack(); }
    }
}
