/*
 * Fills the bond detail panel for one partner. The popup supplies an icon, which is placed at the
 * icon point. One line is built per bond level, marked tick or wait depending on whether the
 * player's copy of the partner passes that level's requirement. The shown current level is the
 * highest passing index plus one, and the maximum is the level count. Start refreshes the scroll
 * panel's anchors once and then detaches them.
 */
using UnityEngine;
using GameEngine_Pet;

public class KizunaPopupDetail : MonoBehaviour
{
    // [Status + UnityEditor]
    public KizunaPopup popup;
    public CharacterBaseInfo_v2 info;
    public Kizuna.Pair dat;

    [Header("Components")]
    public UIPanel panel;
    public Transform iconPoint;
    public GameObject icon;
    public UILabel title;
    public UILabel levelCur;
    public UILabel levelMax;
    public Transform group;
    public UIScrollView viewer;
    public UIScrollBar viewBar;

    [Header("Prefabs")]
    public GameObject prefabLine;

    // [Method]
    void Start()
    {
        viewer.panel.UpdateAnchors();
        viewer.panel.SetAnchor(null);
    }

    public void Set(CharacterBaseInfo_v2 info, Kizuna.Pair dat)
    {
        this.info = info;
        this.dat = dat;

        var player = MainGameController.RunningGame.playerInfo;
        var PetIdMap = player.PetIdMap;
        var npcID = info.pet_id;

        // The caller must assign icon before calling Set, as KizunaPopup.ShowDetail does.
        icon.transform.parent = iconPoint;
        icon.transform.localPosition = Vector3.zero;
        icon.transform.localScale = Vector3.one * 1.2f;
        icon.transform.localRotation = Quaternion.identity;
        
        var ic = icon.GetComponent<PetIconController_v2>();
        
        ic.setupIcon(info, PetIconController_v2.Mode.PetNonSummon, false, false);
        ic.nonSummonModeContainer.gameObject.SetActive(false);
        icon.AddRenderOrder(270);
       
        title.text = dat.name;

        Utility.DestroyChildren(group);
        {
            // If the player does not own the partner, no level passes and the current level shows
            // 0.
            var hasPet = PetIdMap.ContainsKey(npcID);
            var cur = dat.values.Count;
            var y = 0f;
            // -1 means no level has passed, which the display turns into 0.
            var curLevel = -1;

            for(int i = 0; i < cur; i++)
            {
                var clone = Instantiate(prefabLine) as GameObject;

                clone.transform.parent = group;
                clone.transform.Reset();
                clone.transform.localPosition = new Vector3(0, y, 0);
                clone.AddRenderOrder(100);

                var pass = false;

                if (hasPet)
                {
                    var pet = player.PetList[PetIdMap[npcID]];

                    pass = dat.require.IsPass(pet, dat.values[i].require);

                    // Each later passing index overwrites curLevel. For example, passes at 0 and 1
                    // but not 2 give curLevel 1, shown as 2 out of 3.
                    if (pass)
                        curLevel = i;
                }

                var uiBonus = clone.transform.FindHiddenComponent<UISprite>("Bonus");
                var uiDesc = clone.transform.FindHiddenComponent<UILabel>("Desc");

                uiBonus.spriteName = pass ? "tick" : "wait";
                uiDesc.text = dat.GetDesc(i);
                uiDesc.color = pass ? Color.black : Color.gray;

                // Lines are 40 units apart, so the fourth line sits at y = -120.
                y -= 40f;
            }

            levelCur.text = (curLevel + 1).ToString();
            levelMax.text = cur.ToString();
        }

        viewer.panel.depth = 230;
        viewer.panel.sortingOrder = 230;
        viewBar.value = 0;
        viewBar.ForceUpdate();
    }
}
