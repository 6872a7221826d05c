/*
 * Popup that lists a pet's bond partners. SetMe looks up the pet's bond data, clears the list
 * container and adds one row per partner, placing each row 170 units below the previous one. A row
 * calls ShowDetail, which fills the detail panel and hides the page board until CloseDetail
 * reverses it. On close, the scroll panel and viewer box anchors are detached before the base
 * close runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;

public class KizunaPopup : PopupPageContainer
{
    // [Status + UnityEditor]
    [Header("- 羈絆 -")]
    public Kizuna Kizuna;
    public UIWidget viewerBox;
    public UIScrollView viewer;
    public UIScrollBar viewBar;
    public Transform groupPet;
    public KizunaPopupDetail detail;

    [Header("- Prefabs -")]
    public GameObject prefabRow;
    public GameObject prefabIcon;

    // [Status]
    private float y = 0;

    // [Method]
    protected override System.Collections.IEnumerator closePopup(bool destroy = true)
    {
        viewer.panel.SetAnchor(null);
        viewerBox.SetAnchor(null);

        return base.closePopup(destroy);
    }

    // [Method]
    public void SetMe(string petID)
    {
        Kizuna = KizunaManager.Get(petID);

        Utility.DestroyChildren(groupPet);
        {
            if (Kizuna != null)
            {
                // Restarting at zero puts the first row at the top; a pet with no bond data leaves
                // the list empty.
                y = 0;

                foreach (var pair in Kizuna.pairs)
                    Add(pair);
            }
        }

        // Returns the scroll position to the start after the list is rebuilt.
        viewBar.value = 0;
        viewBar.ForceUpdate();
    }

    public void Add(KeyValuePair<string, Kizuna.Pair> pair)
    {
        // 生成
        var friendID = pair.Key;
        var info = pair.Value;

        // The dictionary indexer throws if the partner ID is not in the server's pet table.
        var friend = ServerSettingManager.SharedManager.dict_AllPetBaseInfo[friendID];
        var slot = Instantiate(prefabRow) as GameObject;

        slot.name = friendID;
        slot.transform.parent = groupPet;
        slot.transform.Reset();
        slot.transform.localPosition = new Vector3(0, y, 0);
        
        // For example, the first row sits at y = 0, the second at -170 and the third at -340.
        y -= 170;
        
        var row = slot.GetComponent<KizunaPopupRow>();
        row.popup = this;

        row.icon = Instantiate(prefabIcon) as GameObject;
        row.icon.transform.parent = slot.transform;
        row.Set(friend, info);
    }

    public void ShowDetail(CharacterBaseInfo_v2 info, Kizuna.Pair dat)
    {
        detail.gameObject.SetActive(true);
        detail.panel.depth = 225;
        detail.panel.sortingOrder = 225;
        // A new icon is made each time the detail opens; KizunaPopupDetail.Set reparents it under
        // its icon point.
        detail.icon = Instantiate(prefabIcon) as GameObject;
        detail.Set(info, dat);
        pageBoard.gameObject.SetActive(false);
    }

    public void CloseDetail()
    {
        pageBoard.gameObject.SetActive(true);
        detail.gameObject.SetActive(false);
    }
    
    public void ShowInstruction()
    {
        Utility.ShowAlertMessageBox(Localization.Get("kizunaSystem"), Localization.Get("kizunaInstruction"));
    }
}
