/*
 * A Unity component that shows one reward as an icon tile and shows a tooltip on a long press.
 * SetupRewardData picks a layout by reward type and switches the same set of child widgets on or
 * off in every branch. Pets and pet fragments use the nested pet icon, currencies use a shared
 * sprite and amount label, items use a sprite loaded from the item's icon path, and gods use the
 * god sprite and property badge. SetPetIcon and SetGodIcon draw straight from a definition,
 * without a RewardData. Start wires press and release on both this object and the pet icon to
 * onPressed and onReleased, which start a delayed tooltip check and hide the tooltip.
 */
using UnityEngine;
using System.Collections;
using GameEngine_Pet;
using System.Collections.Generic;

public class RewardIconController : MonoBehaviour
{
    /// <summary>
    /// Returns the same field as the public rewardData. SetPetIcon and SetGodIcon don't set it, so
    /// after them it still holds the earlier reward, or null, and no tooltip appears when it is
    /// null.
    /// </summary>
    public RewardData MyRewardData {
        get { return rewardData; }
    }

    public delegate void IconClickedDelegate(RewardIconController itemIcon);

    /// <summary>
    /// Invoked only from iconClicked, not from the press handlers, so a press alone never reaches
    /// it.
    /// </summary>
    public IconClickedDelegate _iconClicked;
    
    public RewardData rewardData;

    public UISprite BGSprite;
    public UISprite itemBound;
    public UISprite petGodBound;
    public UISprite petGodFrag;

    public UILabel lb_QTY;

    public PetIconController_v2 petIcon;
    public UISprite CommonIconSprite;
    public UILabel CommonAmountLabel;
    public UI2DSprite petGodSprite;
    public UISprite petGodProperty;

    public GameObject bgSprite;
    public GameObject extraIcon;

    public bool disablePopupTips = false;
    public bool closePopupFirst = false;

    /// <summary>
    /// Sprites are cached by icon path for this component's lifetime, and each controller keeps its
    /// own cache. A load that returns null is cached too, so the same path isn't loaded again.
    /// </summary>
    private Dictionary<string, Sprite> _itemIconBuffer = new Dictionary<string, Sprite>();

    private Sprite getIconSprite(string key) {
        if (!_itemIconBuffer.ContainsKey(key)) {
            _itemIconBuffer.Add(key, AssetsManager.CreateSpriteFromDocumentPath(key, true));
        }
        return _itemIconBuffer[key];
    }

    /// <summary>
    /// Makes sure this object and the pet icon each have an event trigger and a collider before
    /// subscribing, because the handlers attach to the triggers' lists. A newly added collider is
    /// sized through autoResizeBoxCollider, which needs a UIWidget on that object; a collider that
    /// is already there is left unchanged.
    /// </summary>
    void Start() {
        if (GetComponent<UIEventTrigger>() == null) {
            gameObject.AddComponent<UIEventTrigger>();
        }

        if (GetComponent<BoxCollider>() == null) {
            gameObject.AddComponent<BoxCollider>();

            GetComponent<UIWidget>().autoResizeBoxCollider = true;


        }

        if (petIcon.GetComponent<UIEventTrigger>() == null) {
            petIcon.gameObject.AddComponent<UIEventTrigger>();
        }

        if (petIcon.GetComponent<BoxCollider>() == null) {
            petIcon.gameObject.AddComponent<BoxCollider>();

            petIcon.GetComponent<UIWidget>().autoResizeBoxCollider = true;
        }

        // Both triggers feed the same handlers, so pressing either the tile or the pet icon on it
        // starts the tooltip check.
        EventDelegate.Add(GetComponent<UIEventTrigger>().onPress, onPressed);
        EventDelegate.Add(GetComponent<UIEventTrigger>().onRelease, onReleased);

        EventDelegate.Add(petIcon.GetComponent<UIEventTrigger>().onPress, onPressed);
        EventDelegate.Add(petIcon.GetComponent<UIEventTrigger>().onRelease, onReleased);
    }

    void Update()
    {
    
    }

    /// <summary>
    /// A fragment count below 1 is raised to 1, and the amount label shows only for counts above 1.
    /// For example, fragment 3 shows "3", while 0 or 1 shows no label. The rarity badge is hidden
    /// for fragments.
    /// </summary>
    public void SetPetIcon(CharacterBaseInfo_v2 pet, bool isFragment = false, int fragment = 1) {
        CommonIconSprite.gameObject.SetActive(false);

        petIcon.gameObject.SetActive(true);
        petGodBound.gameObject.SetActive(false);
        itemBound.gameObject.SetActive(false);

        if (bgSprite) {
            bgSprite.SetActive(false);
        }

        if (isFragment) {
            if (fragment < 1) {
                fragment = 1;
            }
            petIcon.setupIcon(pet, PetIconController_v2.Mode.PetFragmentReward, false, true);
            CommonAmountLabel.gameObject.SetActive(fragment > 1);
            CommonAmountLabel.text = fragment.ToString();
        }
        else {
            petIcon.setupIcon(pet, PetIconController_v2.Mode.Normal, false, true);
            CommonAmountLabel.gameObject.SetActive(false);
        }

        if (petIcon.rarity != null) {
            petIcon.rarity.gameObject.SetActive(!isFragment);
        }

        petIcon.activateInUseLabel(false);
    }

    /// <summary>
    /// Uses Utility.getPropertySpriteName for the badge, whereas SetupRewardData uses
    /// selectPetPropertySpriteName.
    /// </summary>
    public void SetGodIcon(GodBaseInfo god, bool isFragment = true, int fragment = 1, bool forceShowFrag = false) {
        CommonIconSprite.gameObject.SetActive(false);
        CommonAmountLabel.gameObject.SetActive(isFragment);
        petIcon.gameObject.SetActive(false);
        petGodBound.gameObject.SetActive(true);
        itemBound.gameObject.SetActive(false);

        if (bgSprite) {
            bgSprite.SetActive(false);
        }

        // ANY_COLOR is used when the god has no properties; otherwise the badge comes from the
        // first property's ID, cast to BlockType.
        BlockType type = BlockType.ANY_COLOR;
        if(god.PropertyList != null && god.PropertyList.Count > 0) {
            type = (BlockType)god.PropertyList[0].ID;
        }

        petGodSprite.sprite2D = AssetsManager.CreateGodIconSpriteWithPetId(god.pet_id);

        petGodProperty.spriteName =  Utility.getPropertySpriteName(type);

        if (BGSprite != null) {
            BGSprite.gameObject.SetActive(false);
        }

        // In this branch, fragment > 1 replaces the earlier isFragment visibility of the amount
        // label, so a single fragment shows no count. The fragment marker appears for counts above
        // 1, or whenever forceShowFrag is set.
        if (isFragment) {
            petGodFrag.gameObject.SetActive(forceShowFrag || fragment > 1);
            CommonAmountLabel.gameObject.SetActive(fragment > 1);
            CommonAmountLabel.text = fragment.ToString();
        }
        else {
            petGodFrag.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each branch turns its own widgets on and the others off, so a reused tile switches layout
    /// cleanly when given a reward of another type. A type outside every branch changes only the
    /// border, background and extra marker set before the branches.
    /// </summary>
    public void SetupRewardData(RewardData rewardData) {

        this.rewardData = rewardData;
        // Resets to the level-1 border first; the Item branch may replace it based on quality.
        itemBound.spriteName = "CharacterIcon_Border_Lv1";

        if (bgSprite) {
            bgSprite.SetActive(true);
        }


		// 特别奖励的标志
        if (extraIcon != null)
        {
            extraIcon.SetActive(rewardData.isExtra);
        }

        if (rewardData.RewardType == RewardType.Pet || rewardData.RewardType == RewardType.PetFragment) {
            // 重置底圖設置
            if (bgSprite) {
                bgSprite.SetActive(false);
            }

            CommonIconSprite.gameObject.SetActive(false);
            CommonAmountLabel.gameObject.SetActive(false);
            petIcon.gameObject.SetActive(true);

            itemBound.gameObject.SetActive(false);

            // The tile's own UI2DSprite holds item art, so it is cleared to keep an earlier item's
            // image from showing behind the pet icon.
            GetComponent<UI2DSprite>().sprite2D = null;

            if (rewardData.RewardType == RewardType.Pet) {
                petIcon.setupIcon(RewardData.FindPetDataByRewardData(rewardData), PetIconController_v2.Mode.Normal, false, true);
                petIcon.activateInUseLabel(false);
            }
            else {
                petIcon.setupIcon(RewardData.FindPetDataByRewardData(rewardData), PetIconController_v2.Mode.PetFragmentReward, false, true);
                CommonAmountLabel.gameObject.SetActive(true);
                CommonAmountLabel.text = rewardData.Value.ToString();

                if (petIcon.rarity != null) {
                    petIcon.rarity.gameObject.SetActive(false);
                }

                // Raises the amount label 100 above the pet icon's depth so it draws on top; for
                // example, an icon at depth 10 puts the label at 110.
                int depth = petIcon.GetComponent<UIWidget>().depth;
                CommonAmountLabel.depth = depth + 100;
            }

            if (petGodBound != null) {
                petGodBound.gameObject.SetActive(false);
            }

            if (petGodSprite != null) {
                petGodSprite.gameObject.SetActive(false);
            }
        }
        else if (rewardData.RewardType == RewardType.Coin || rewardData.RewardType == RewardType.Gem || rewardData.RewardType == RewardType.AP || rewardData.RewardType == RewardType.BP || rewardData.RewardType == RewardType.AccExp || rewardData.RewardType == RewardType.SuccinctStone
            || rewardData.RewardType == RewardType.GuildCoin || rewardData.RewardType == RewardType.Honor) {
            // Currency-like rewards share one sprite and show their amount. The sprite name is
            // picked from the chain below, and a type with no matching case keeps the sprite name
            // it already had.
            petIcon.gameObject.SetActive(false);

            CommonIconSprite.gameObject.SetActive(true);
            itemBound.gameObject.SetActive(true);
            if (rewardData.RewardType == RewardType.Gem) {
                CommonIconSprite.spriteName = "UI_PVP_Diamond";
            }
            else if (rewardData.RewardType == RewardType.Coin) {
                CommonIconSprite.spriteName = "UI_PVP_Coin";
            }
            else if (rewardData.RewardType == RewardType.SuccinctStone) {
                CommonIconSprite.spriteName = "Icon_WakeStone";
            }
            else if (rewardData.RewardType == RewardType.Honor) {
                CommonIconSprite.spriteName = "UI_PVP_HonorCrystal";
            }
            else if (rewardData.RewardType == RewardType.AccExp) {
                CommonIconSprite.spriteName = "XP";
            }
            else if (rewardData.RewardType == RewardType.AP) {
                CommonIconSprite.spriteName = "AP_Big";
            }
            else if(rewardData.RewardType == RewardType.GuildCoin) {
                CommonIconSprite.spriteName = "Icon_Guild_coin";
            }

            CommonAmountLabel.gameObject.SetActive(true);
            CommonAmountLabel.text = rewardData.Value.ToString();
            GetComponent<UI2DSprite>().sprite2D = null;

            if (petGodBound != null) {
                petGodBound.gameObject.SetActive(false);
            }

            if (petGodSprite != null) {
                petGodSprite.gameObject.SetActive(false);
            }
        }
        else if (rewardData.RewardType == RewardType.Item) {
            petIcon.gameObject.SetActive(false);
            itemBound.gameObject.SetActive(true);

            ItemData item = RewardData.FindItemDataByRewardData(rewardData);
            if (item != null) {
                // Loads through the per-component cache; the tile sprite is replaced only when a
                // sprite is actually found.
                Sprite itemSp = getIconSprite(item.ItemIconPath);

                if (itemSp != null) {
                    GetComponent<UI2DSprite>().sprite2D = itemSp;
                }

                 // The quality picks the border; for example, quality 3 gives
                 // CharacterIcon_Border_Lv3, while 0 or below keeps Lv1.
                 if (item.ItemQuality > 0) {
                        itemBound.spriteName = "CharacterIcon_Border_Lv" + item.ItemQuality;
                }
                else {
                    itemBound.spriteName = "CharacterIcon_Border_Lv1";
                }
            }

            CommonIconSprite.gameObject.SetActive(false);
            CommonAmountLabel.gameObject.SetActive(true);
            CommonAmountLabel.text = rewardData.Value.ToString();

            if (petGodBound != null) {
                petGodBound.gameObject.SetActive(false);
            }

            if (petGodSprite != null) {
                petGodSprite.gameObject.SetActive(false);
            }
        }
        else if (rewardData.RewardType == RewardType.GodPet || rewardData.RewardType == RewardType.GodFragment) {
            if (BGSprite != null) {
                BGSprite.gameObject.SetActive(false);
            }

            if (bgSprite) {
                bgSprite.SetActive(false);
            }

            petGodBound.gameObject.SetActive(true);

            petGodSprite.gameObject.SetActive(true);
            // The god icon is loaded straight from AssetId, without going through the god
            // definition.
            petGodSprite.sprite2D = AssetsManager.CreateGodIconSpriteWithPetId(rewardData.AssetId);

            if (petGodProperty != null) {
                GodBaseInfo god = RewardData.FindGodDataByRewardData(rewardData);
                // Takes the badge from the first property id; ids outside 1 to 5 give an empty
                // sprite name.
                petGodProperty.spriteName = selectPetPropertySpriteName(god.PropertyList[0].ID);
            }
            petGodFrag.gameObject.SetActive(rewardData.RewardType == RewardType.GodFragment);

            itemBound.gameObject.SetActive(false);
            petIcon.gameObject.SetActive(false);
            CommonIconSprite.gameObject.SetActive(false);

            // A whole god shows no count, while a fragment shows Value.
            if (rewardData.RewardType == RewardType.GodPet) {
                CommonAmountLabel.gameObject.SetActive(false);
            }
            else if (rewardData.RewardType == RewardType.GodFragment) {
                CommonAmountLabel.gameObject.SetActive(true);
                CommonAmountLabel.text = rewardData.Value.ToString();
            }

            GetComponent<UI2DSprite>().sprite2D = null;

        }
    }

    /// <summary>
    /// Maps property ids 1 to 5 to icon sprite names; any other id returns string.Empty.
    /// </summary>
    public string selectPetPropertySpriteName(int propertyID)
    {
        string spriteName = string.Empty;

        switch (propertyID)
        {
            case 1:
                spriteName = "Icon_Fire";
                break;
            case 2:
                spriteName = "Icon_Aqua";
                break;
            case 3:
                spriteName = "Icon_Earth";
                break;
            case 4:
                spriteName = "Icon_Electric";
                break;
            case 5:
                spriteName = "Icon_Dark";
                break;

        }

        return spriteName;
    }

    public void showQty()
    {
        // Shows or hides the label through alpha rather than SetActive, so the label object stays
        // active while invisible.
        lb_QTY.alpha = 1;
    }

    public void hideQty()
    {
        lb_QTY.alpha = 0;
    }

    public void iconClicked()
    {
        if (_iconClicked != null)
        {
            _iconClicked(this);
        }
    }

    /// <summary>
    /// Passes the difference between the target and this object's current UI2DSprite depth to
    /// resetDepthOfAllChild. For example, a current depth of 5 and a target of 20 passes 15; equal
    /// depths do nothing.
    /// </summary>
    public void setDepth(int targetDepth)
    {
        if (targetDepth != GetComponent<UI2DSprite>().depth)
        {
            int depthOffSet;
            depthOffSet = targetDepth - GetComponent<UI2DSprite>().depth;

            CommonMethod.resetDepthOfAllChild(depthOffSet, transform);
        }
    }

    public Vector2 mousePosition = Vector2.zero;
    public Vector2 currentInputPos = Vector2.zero;
    public float pressTime = 0;
    public bool canShowToolTip = false;
    UICamera.MouseOrTouch touch;
    /// <summary>
    /// Records where the press began and which touch it was, then starts the delayed check. When
    /// disablePopupTips is set, it returns before recording anything.
    /// </summary>
    public void onPressed()
    {
        if (disablePopupTips)
            return;

        mousePosition = Input.mousePosition;
        touch = UICamera.currentTouch;
        StartCoroutine(showToolTip());
    }

    /// <summary>
    /// Waits 0.4 seconds, then shows the tooltip only if the left button is still held and the
    /// pointer has moved at most 30 units from the press point. For example, a press at (200, 300)
    /// held at (210, 320) is about 22.4 away and shows the tooltip, while (240, 300) is 40 away and
    /// does not. If the button was released before the delay ended, this check alone keeps the
    /// tooltip hidden.
    /// </summary>
    IEnumerator showToolTip()
    {
        yield return new WaitForSeconds(0.4f);
        //check if the input position was movement too much ( user is doing another operation .eg: scrolling, dragging)
        this.enabled = true;
        bool show = true;

        if (Input.GetMouseButton(0))
        {
            show = true;
            currentInputPos = Input.mousePosition;

        }
        else
        {
            show = false;
            // A released button gets a sample position far enough away that the distance test
            // below fails.
            currentInputPos = new Vector2(10000f, 10000f);
        }

        // CompareTo(30f) <= 0 means distance <= 30, and &= combines this with the button check.
        show &= Vector2.Distance(mousePosition, currentInputPos).CompareTo(30f) <= 0;

        if (show && rewardData != null)
        {
            string title = string.Empty;
            string message = string.Empty;
            int qty = -1;

            // A type not handled here still shows the tooltip, with an empty title and message but
            // with the amount.
            switch (rewardData.RewardType)
            {
                case RewardType.Coin:
                case RewardType.Gem:
                case RewardType.AP:
                case RewardType.BP:
                case RewardType.SuccinctStone:
                case RewardType.Honor:
                case RewardType.OblationPoint:
                case RewardType.GuildExp:
                case RewardType.GuildCoin:
                    // Keys are built from the enum name; for example, Gem reads Gem_title and
                    // Gem_description.
                    title = Localization.Get(rewardData.RewardType.ToString() + "_title");
                    message = Localization.Get(rewardData.RewardType.ToString() + "_description");
                    break;
                case RewardType.PetFragment:
                case RewardType.Pet:
                    CharacterBaseInfo_v2 petBasicData = RewardData.FindPetDataByRewardData(rewardData);
                    if (rewardData.RewardType == RewardType.Pet)
                    {
                        title = petBasicData.Name;
                        message = string.Empty;
                    }
                    else
                    {
                        // Fragment titles are format strings that take the pet's name, while whole
                        // pets use the name itself with no description.
                        title = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_title"), petBasicData.Name);
                        message = Localization.Get(rewardData.RewardType.ToString() + "_description");
                    }
                    break;

                case RewardType.GodPet:
                    GodBaseInfo godData = RewardData.FindGodDataByRewardData(rewardData);
                    title = string.Format(godData.Name);
                    message = Localization.Get(rewardData.RewardType.ToString() + "_description");
                    break;
                case RewardType.GodFragment:
                    GodBaseInfo godFragData = RewardData.FindGodDataByRewardData(rewardData);
                    title = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_title"), godFragData.Name);
                    message = Localization.Get(rewardData.RewardType.ToString() + "_description");
                    break;
                case RewardType.AccExp:
                    title = Localization.Get(rewardData.RewardType.ToString() + "_title");
                    // The description is filled in with the player's current and next level base
                    // experience.
                    message = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_description"),
                    MainGameController.RunningGame.playerInfo.CurrentLevelBaseExp,
                    MainGameController.RunningGame.playerInfo.NextLevelBaseExp);
                    break;
                case RewardType.Item:
                    ItemData itemData = RewardData.FindItemDataByRewardData(rewardData);
                    title = itemData.ItemName;
                    // Item descriptions store line breaks as a backslash followed by n, and these
                    // are turned into real newlines for display.
                    message = itemData.Description.Replace("\\n", "\n");
                    break;
            }
            qty = rewardData.Value;
            // The tooltip is anchored to the widget under the touch recorded at press time, not
            // where the pointer is now.
            ToolTip.showToolTip(touch.current.GetComponent<UIWidget>(), touch, title, qty, message, 410);
        }
    }

    /// <summary>
    /// Hides the shared tooltip when one exists, so releasing after it has appeared closes it.
    /// </summary>
    public void onReleased() {
        StopCoroutine(showToolTip());
        if (ToolTip.sharedToolTip != null) {
            ToolTip.hiddenToolTip();
        }
    }
}
