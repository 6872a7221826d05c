/*
 * Builds a message box from code: create makes the panel, blocker, border, labels and button grid,
 * and leaves the object inactive. createConfirm and createUnlock compose a message and call create
 * at 550 by 400 with a horizontal row; CreateWithScrollView calls create and adds a clipped
 * vertical list. A caller then adds buttons with Add and calls Show, which activates the object
 * and lays the grid out.
 */
using System;
using UnityEngine;

// A message box built in code over the UI: a frame (border) of the given size with a title and a message, a row of buttons
// that Add makes from a template, and a touch blocker behind it that TouchBlocker turns on. Close destroys it.
public class UIAlert : MonoBehaviour
{
    public enum Layout { HORIZONTAL, VERTICAL }

    public const string ConfirmButtonTemplate = "Btn_Confirm";
    public const string CancelButtonTemplate = "Btn_Cancel";
    private const int ButtonWidth = 200, ButtonHeight = 80;

    public UIPanel panel;
    public UIWidget border;
    public UILabel titleLabel;
    public UILabel messageLabel;
    public UIButton buttonConfirm;
    public UIButton buttonCancel;
    public UIScrollModule scrollModule;

    private GameObject _blocker;
    private UIGrid _buttons;

    public static UIAlert create(string title, string message, Layout layout, int width, int height)
    {
        // Falls back to UI Root when no UIAlert-Panel object exists.
        GameObject parent = GameObject.Find("UIAlert-Panel");
        GameObject go = NGUITools.AddChild(parent != null ? parent : GameObject.Find("UI Root"));
        go.name = "UIAlert";
        // Inactive from the start, so Add can fill the alert before Show makes it visible.
        go.SetActive(false);
        UIAlert alert = go.AddComponent<UIAlert>();
        alert.panel = go.AddComponent<UIPanel>();
        alert.panel.sortingOrder = 10300;
        // Added before the other widgets, so AddWidget gives them higher depths and they draw over
        // it; its 4096 square collider catches touches around the box.
        UIWidget blocker = NGUITools.AddWidget<UIWidget>(go);
        blocker.SetDimensions(4096, 4096);
        blocker.gameObject.AddComponent<BoxCollider>().size = new Vector3(4096f, 4096f, 0f);
        alert._blocker = blocker.gameObject;
        alert._blocker.SetActive(false);
        alert.border = NGUITools.AddWidget<UISprite>(go);
        alert.border.SetDimensions(width, height);
        alert.titleLabel = NGUITools.AddWidget<UILabel>(go);
        alert.titleLabel.name = "Title";
        alert.titleLabel.text = title;
        // The title sits 50 below the top edge: height 400 gives y 150, and integer division makes
        // 401 give 150 too.
        alert.titleLabel.transform.localPosition = new Vector3(0f, height / 2 - 50, 0f);
        alert.messageLabel = NGUITools.AddWidget<UILabel>(go);
        alert.messageLabel.name = "Message";
        alert.messageLabel.text = message;
        // Leaves 30 on each side: width 550 gives 490.
        alert.messageLabel.width = width - 60;
        alert._buttons = NGUITools.AddChild<UIGrid>(go);
        alert._buttons.arrangement = layout == Layout.HORIZONTAL ? UIGrid.Arrangement.Horizontal : UIGrid.Arrangement.Vertical;
        alert._buttons.pivot = UIWidget.Pivot.Center;
        // Cells are 20 larger than a button, leaving a 20 gap between buttons.
        alert._buttons.cellWidth = ButtonWidth + 20;
        alert._buttons.cellHeight = ButtonHeight + 20;
        // The row's centre sits one button height above the bottom edge: height 400 gives y -120.
        alert._buttons.transform.localPosition = new Vector3(0f, -height / 2 + ButtonHeight, 0f);
        return alert;
    }

    // The alert with a list in place of the message's lower part; scrollModule fills it.
    public static UIAlert CreateWithScrollView(string title, string message, Layout layout, int width, int height)
    {
        UIAlert alert = create(title, message, layout, width, height);
        // Moves the message higher to leave room for the list: height 400 gives y 90.
        alert.messageLabel.transform.localPosition = new Vector3(0f, height / 2 - 110, 0f);
        GameObject view = NGUITools.AddChild(alert.gameObject);
        view.name = "ScrollView";
        UIPanel viewPanel = view.AddComponent<UIPanel>();
        viewPanel.clipping = UIDrawCall.Clipping.SoftClip;
        // The list's clip area is 40 narrower and 300 shorter than the box: 550 by 400 gives 510
        // by 100.
        viewPanel.SetRect(0f, 0f, width - 40, height - 300);
        UIScrollView scrollView = view.AddComponent<UIScrollView>();
        scrollView.movement = UIScrollView.Movement.Vertical;
        UIScrollModule module = alert.gameObject.AddComponent<UIScrollModule>();
        module._scrollView = scrollView;
        module.scrollViewPanel = viewPanel;
        module._listGrid = NGUITools.AddChild<UIWrapContent>(view);
        alert.scrollModule = module;
        return alert;
    }

    // Asks to pay cost of the asset for the action.
    public static UIAlert createConfirm(string title, RewardType assetType, int cost, string actionString, string assetID, string extraMsg, bool useActionNameOnly)
    {
        // With useActionNameOnly the action string alone heads the message; the cost line follows,
        // so cost 50 adds a line ending x50.
        string message = useActionNameOnly ? actionString : Converter.GetConfirmPurchaseString(assetType, assetID, actionString);
        message += "\n" + Converter.GetAssetName(assetType, assetID) + " x" + cost;
        if (!string.IsNullOrEmpty(extraMsg)) message += "\n" + extraMsg;
        return create(title, message, Layout.HORIZONTAL, 550, 400);
    }

    // Asks to spend the asset to unlock something: what the player has and what remains.
    public static UIAlert createUnlock(string confirmString, RewardData consumeAsset, string message, int itemValue, int remainValue)
    {
        // With itemValue 100 and remainValue 70 the added line ends 100 -> 70 after the asset's
        // name.
        string text = message + "\n" + Converter.GetAssetName(consumeAsset.RewardType, consumeAsset.AssetId) + " " + itemValue + " -> " + remainValue;
        return create(confirmString, text, Layout.HORIZONTAL, 550, 400);
    }

    public T Add<T>(string template) where T : Component
    {
        UISprite sprite = NGUITools.AddWidget<UISprite>(_buttons.gameObject);
        sprite.name = template;
        sprite.spriteName = template;
        sprite.SetDimensions(ButtonWidth, ButtonHeight);
        sprite.gameObject.AddComponent<BoxCollider>().size = new Vector3(ButtonWidth, ButtonHeight, 0f);
        sprite.gameObject.AddComponent<UIButton>();
        // Only CancelButtonTemplate gets the cancel text; any other template is labelled confirm.
        NGUITools.AddWidget<UILabel>(sprite.gameObject).text = Localization.Get(template == CancelButtonTemplate ? "cancel" : "confirm");
        _buttons.Reposition();
        // T must be on the sprite itself, such as UIButton or BoxCollider; the label is on a
        // child, so asking for UILabel returns null.
        return sprite.GetComponent<T>();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Lays the grid out again now that the alert is active, after any Add made while it was
        // hidden.
        _buttons.Reposition();
    }

    // Shown at the offset; onShown runs once it is up.
    public void Show(Vector2 offset, Action onShown)
    {
        transform.localPosition = new Vector3(offset.x, offset.y, transform.localPosition.z);
        Show();
        // onShown runs in the same call, right after activation.
        if (onShown != null) onShown();
    }

    public void ShowUnlock(Vector2 offset, Action onShown)
    {
        Show(offset, onShown);
    }

    public void TouchBlocker(bool block)
    {
        _blocker.SetActive(block);
    }

    public void Close()
    {
        // Hidden first because Destroy only removes the object at the end of the frame.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
