/*
 * Declares a page controller for choosing a god, with a selection mode, a delegate that receives
 * the chosen serialized god, and scroll and table references; here it only registers its page
 * signature.
 */
using UnityEngine;
using GameEngine_Hero;
using GameEngine_Pet;

public class GodSelectionPage : PageControllerBase
{
    public enum GodSelectionMode
    {
        Backpack,
        OneShoot
    }

    public delegate void GodSelectedDelegate(GameEngine_Pet.GodSerializedData godData);

    public GodSelectedDelegate godSelected;

    [SerializeField] protected UIScrollView contentScrollView;
    public UITable contentTable;
    public GameObject godInfoCell;
    protected System.Collections.Generic.List<GodInfo_mid_cell> godCellList;
    GodSelectionMode mode;
    GameObject _fingerObj;

    public override void pageSignature() { signature = PageSignature.GodSelectionPage; }
}
