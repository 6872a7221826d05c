/*
 * Popup for the first-purchase package: Awake sets its title, and closing saves a tutorial step
 * before the popup actually closes.
 */
using UnityEngine;


public class FirstPurchasePackagePopupPage : PopupPageContainer
{
    public delegate void OnPurchasePopupClosedDelegate();
    public OnPurchasePopupClosedDelegate OnPurchasePopupClosed;
    
    protected new void Awake()
    {
        base.Awake();
        TitleLabel.text = "首抽禮包";
    }

    public void OnClose()
    {
        Utility.showLoadingIndicator(false, 0.5f);

        // Records PurchasePackage1 as "True"; the callback closes the popup and notifies listeners
        // whatever value success has.
        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PurchasePackage1, true.ToString(), (success) =>
        {
            Utility.hideHalfLoadingIndicator();
            base.OnClose();

            if (OnPurchasePopupClosed != null)
            {
                OnPurchasePopupClosed();
            }
        });
    }
}
