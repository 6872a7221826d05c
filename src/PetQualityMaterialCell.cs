/*
 * One material slot of the quality-up page. setupItem fills the icon and stores the owned and
 * required counts. The isEnough property compares the two and repaints the slot.
 */
using UnityEngine;
using SimpleJSON;
using GameStruct;
using GameEngine_Pet;

public class PetQualityMaterialCell : MonoBehaviour
{
    [SerializeField] public ItemIconController itemController;
    [SerializeField] private UILabel lb_owmQty;

    public int displayQTY = 0;
    protected int requestQTY = 0;

    public int RequestQTY { get { return this.requestQTY; } }
    public ItemData MyItemData { get { return itemController.MyItemData; } }

    /// <summary>
    /// Reading this is not side-effect free: each access tints the icon and rewrites the label as
    /// owned/required with one of two colour tags. For example, 3 owned of 5 required tints the
    /// icon grey and returns false. With no item data it returns true and leaves the display alone.
    /// </summary>
    public bool isEnough
    {
        get
        {
            if (itemController.MyItemData != null)
            {
                if (displayQTY >= requestQTY)
                {
                    itemController.GetComponent<UI2DSprite>().color = Color.white;
                    lb_owmQty.text = "[AEFF00FF]" + displayQTY + "[-]/" + requestQTY;
                    return true;
                }
                else
                {
                    itemController.GetComponent<UI2DSprite>().color = Color.grey;
                    lb_owmQty.text = "[FF2B00FF]" + displayQTY + "[-]/" + requestQTY;
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
    }


    public void setupItem(ItemData item, string pet_id, int playerQTY = 0)
    {
        itemController.setupItemData(item, RestorePageId.Pet_QualityUp_RedirectPopup, pet_id);
        this.displayQTY = playerQTY;
        // The required count comes from the material's own ItemQTY, not from the player's stock.
        this.requestQTY = item.ItemQTY;
        // Read only for its display side effect.
        if(isEnough)
        {
        }
    }



    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
