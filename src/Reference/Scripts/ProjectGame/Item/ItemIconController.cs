/*
 * Drives an item icon in a list. setupItemData fills its sprite, border and quantity, and press
 * and release events from a UIEventTrigger decide between a tooltip and a click. A press starts a
 * coroutine that shows the item's name and description after 0.4 seconds if the button is still
 * held near where the press began. A release counts as a click when it is short, close and not
 * part of a wide drag. On a click, the _iconClicked delegate runs first and can set isUsing to
 * claim it. Otherwise a redirect popup may open, with one popup at a time tracked through a static
 * reference.
 */
using System.Collections;
using UnityEngine;

public class ItemIconController : MonoBehaviour
{
    /// <summary>
    /// Callback run on click; setting isUsing to true inside it stops the redirect popup from
    /// opening.
    /// </summary>
    public IconClickedDelegate _iconClicked;
    public ItemData MyItemData
    {
        get
        {
            return itemData;
        }
    }

    [SerializeField]
    private RedirectNode redirectNode;

    protected ItemData itemData;
    public UISprite itemBound;
    public UILabel lb_QTY;
    public bool isUsing;
    /// <summary>
    /// Page handed to the redirect popup; NONE stops the popup from opening at all.
    /// </summary>
    protected RestorePageId itemIconRestorePageID = RestorePageId.NONE;
    protected string restoreAssetID = string.Empty;

    void Start()
    {
        if (GetComponent<UIEventTrigger>() != null)
        {
            EventDelegate.Add(GetComponent<UIEventTrigger>().onPress, onPressed);
            EventDelegate.Add(GetComponent<UIEventTrigger>().onRelease, onReleased);
        }

        scrollView = GetComponentInParent<UIScrollView>();

        // Disabled after the events are wired; the tooltip coroutine turns it back on.
        this.enabled = false;
    }

    void Update()
    {
    }

    public void setupItemData(ItemData itemdata, RestorePageId itemIconRestorePageID = RestorePageId.NONE, string restoreAssetID = "")
    {
        this.itemIconRestorePageID = itemIconRestorePageID;
        this.restoreAssetID = restoreAssetID;
        itemData = itemdata;
        // Sprite and border are only set when an icon path exists, while the quantity label is
        // updated in every case.
        if (itemdata.ItemIconPath != null)
        {
            UI2DSprite itemSprite = GetComponent<UI2DSprite>();
            Sprite tempSprite = AssetsManager.CreateSpriteFromDocumentPath(itemdata.ItemIconPath, true);
            if (tempSprite != null)
            {
                // If no sprite could be created, the previous sprite stays on the widget.
                itemSprite.sprite2D = tempSprite;
            }
            if (itemBound != null)
            {
                // Quality 3 selects "CharacterIcon_Border_Lv3"; zero or negative quality falls
                // back to the level 1 border.
                if (itemdata.ItemQuality > 0)
                {
                    itemBound.spriteName = "CharacterIcon_Border_Lv" + itemdata.ItemQuality.ToString();
                }
                else
                {
                    itemBound.spriteName = "CharacterIcon_Border_Lv1";
                }
            }
        }
        lb_QTY.text = itemdata.ItemQTY.ToString();
    }

    public void showQty()
    {
        lb_QTY.alpha = 1.0f;
    }

    public void hideQty()
    {
        lb_QTY.alpha = 0.0f;
    }

    public void iconClicked()
    {
        // Cleared before the delegate runs, so a value from an earlier click cannot suppress the
        // popup.
        isUsing = false;
        if (_iconClicked != null)
        {
            _iconClicked(this);
        }
        if (!isUsing)
        {
            showRedirectPopup();
        }
    }

    public void setDepth(int targetDepth)
    {
        // Shifts all children by the difference: a current depth of 5 and a target of 8 passes an
        // offset of 3 to resetDepthOfAllChild.
        if (targetDepth != GetComponent<UI2DSprite>().depth)
        {
            int offset = targetDepth - GetComponent<UI2DSprite>().depth;
            CommonMethod.resetDepthOfAllChild(offset, transform);
        }
    }

    public void onPressed()
    {
        // Press time is recorded even without item data, so the click test on release still works.
        pressTime = RealTime.time;
        if (itemData != null)
        {
            mousePosition = Input.mousePosition;
            StartCoroutine(showToolTip());
        }
    }

    public void onReleased()
    {
        StopCoroutine(showToolTip());
        // Hides any tooltip that appeared during the hold.
        ToolTip.hiddenToolTip();
        currentInputPos = Input.mousePosition;

        // Click rule: held 0.35 seconds or less and moved 30 pixels or less; a 0.2-second tap that
        // drifts 10 pixels qualifies.
        bool shouldCountAsClickEvent = (RealTime.time - pressTime).CompareTo(0.35f) <= 0;
        shouldCountAsClickEvent &= Vector2.Distance(mousePosition, currentInputPos).CompareTo(30.0f) <= 0;

        if (scrollView != null)
        {
            if (scrollView.isDragging)
            {
                // A drag whose maxDragRange exceeds 0.08 cancels the click, even if the time and
                // distance tests passed.
                if (scrollView.maxDragRange.CompareTo(0.08f) > 0)
                {
                    shouldCountAsClickEvent = false;
                }
            }
        }

        if (shouldCountAsClickEvent)
        {
            iconClicked();
        }
    }

    public bool canShowToolTip = false;
    public Vector2 mousePosition = Vector2.zero;
    public Vector2 currentInputPos = Vector2.zero;

    public UIScrollView scrollView;

    public float pressTime = 0.0f;

    System.Collections.IEnumerator showToolTip()
    {
        // Waits 0.4 seconds of scaled time before checking whether the press is still held.
        yield return new WaitForSeconds(0.4f);
        this.enabled = true;

        bool show = true;

        // If the button is no longer down, the position is set far away so the distance test below
        // fails.
        show = Input.GetMouseButton(0);
        currentInputPos = show ? (Vector2)Input.mousePosition : new Vector2(10000f, 10000f);

        show &= Vector2.Distance(mousePosition, currentInputPos).CompareTo(30.0f) <= 0;
        if (scrollView != null)
        {
            if (scrollView.isDragging)
            {
                if (scrollView.maxDragRange.CompareTo(0.08f) > 0)
                {
                    show = false;
                }
            }
        }

        if (show)
        {
            // Literal "\n" sequences in the description become real line breaks before being
            // shown.
            ToolTip.showToolTip(GetComponent<UIWidget>(), UICamera.currentTouch, itemData.ItemName, -1, itemData.Description.Replace("\\n", "\n"), 410);
        }
    }

    public delegate void IconClickedDelegate(ItemIconController itemIcon);

    /// <summary>
    /// Static, so only one redirect popup opens across all icons; the popup's close callback sets
    /// it back to null.
    /// </summary>
    private static GameObject redirectPopupObj = null;
    void showRedirectPopup()
    {
        if (itemIconRestorePageID != RestorePageId.NONE && redirectNode != null && redirectNode.gameObject.activeSelf)
        {
            RedirectData redirectData = RedirectSetting.SharedSetting.getRedirectDataBy(RewardType.Item, MyItemData.Item_id);
            if (redirectData != null && redirectPopupObj == null)
            {
                GameObject redirectPopupPrefab = Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject;
                redirectPopupObj = CommonMethod.ShowPopUpPage(redirectPopupPrefab, false);
                RedirectPopup redirectPopup = redirectPopupObj.GetComponent<RedirectPopup>();
                if (redirectPopup != null)
                {
                    redirectPopup.onCloseDelegate = () =>
                    {
                        redirectPopupObj = null;
                    };
                    string id = string.Empty;
                    // Pet pages key the asset ID as "pet_id" and god pages as "god_id"; any other
                    // page uses an empty key.
                    switch (itemIconRestorePageID)
                    {
                        case RestorePageId.PetDetail_Summoned:
                        case RestorePageId.PetDetail_nonSummoned:
                        case RestorePageId.Pet_QualityUp:
                        case RestorePageId.Pet_QualityUp_RedirectPopup:
                            id = "pet_id";
                            break;
                        case RestorePageId.GodLevelUp:
                        case RestorePageId.GodDetail:
                            id = "god_id";
                            break;
                    }
                    Hashtable ht = new Hashtable();
                    ht.Add(id, restoreAssetID);
                    ht.Add("page_id", itemIconRestorePageID);
                    ht.Add("item_data", itemData);
                    redirectPopup.setupPopup(redirectData, ht);
                }
            }
        }
    }
}
