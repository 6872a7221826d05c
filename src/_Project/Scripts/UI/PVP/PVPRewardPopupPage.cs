/*
 * Sets this popup's title to a fixed, unlocalized label after the base container's Start runs.
 */
using UnityEngine;
using NGUI.Brivatro;

public class PVPRewardPopupPage : PopupPageContainer
{
    #region Unity Functions

    void Start()
    {
        base.Start();

        TitleLabel.text = "兌換獎勵";
    }

    void Update()
    {
        base.Update();
    }
    #endregion
}
