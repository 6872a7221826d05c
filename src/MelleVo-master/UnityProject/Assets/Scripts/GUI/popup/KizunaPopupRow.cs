/*
 * Fills one row of the bond list with the partner icon, the bond name, up to two level
 * descriptions and the current and maximum level. When the player owns the partner, the first line
 * shows the highest level reached and the second shows the next level to reach. When the partner
 * is not owned, the first two levels are shown greyed with wait sprites and level 0.
 * OnClick_Question passes the row's info and data to the popup's detail view.
 */
using UnityEngine;
using GameEngine_Pet;

public class KizunaPopupRow : MonoBehaviour
{
    // [Status + UnityEditor]
    public KizunaPopup popup;
    public CharacterBaseInfo_v2 info;
    public Kizuna.Pair dat;

    [Header("Components")]
    public GameObject icon;
    public UISprite iconMask;
    public UILabel title;
    public UISprite bonus1;
    public UISprite bonus2;
    public UILabel desc1;
    public UILabel desc2;
    public UILabel lvCur;
    public UILabel lvMax;

    // [Method]
    public void Set(CharacterBaseInfo_v2 info, Kizuna.Pair dat)
    {
        this.info = info;
        this.dat = dat;

        var player = MainGameController.RunningGame.playerInfo;
        var PetIdMap = player.PetIdMap;
        var npcID = info.pet_id;
        
        icon.transform.localPosition = new Vector3(-190f, -80, 0);
        icon.transform.localScale = Vector3.one * 1.1f;
        icon.transform.localRotation = Quaternion.identity;
        
        var ic = icon.GetComponent<PetIconController_v2>();
        
        ic.setupIcon(info, PetIconController_v2.Mode.PetNonSummon, false, false);
        ic.nonSummonModeContainer.gameObject.SetActive(false);
        icon.AddRenderOrder(270);

        if (iconMask != null)
        {
            // The mask is shown over the icon for non-enemy entries that have no serial pet data.
            if (info.is_enemy == false && info.SerialPetData == null)
            {
                iconMask.gameObject.SetActive(true);
                iconMask.transform.localPosition = icon.transform.localPosition;
            }
        }

        title.text = dat.name;

        var cur = dat.values.Count;

        if (PetIdMap.ContainsKey(npcID))
        {
            var pet = player.PetList[PetIdMap[npcID]];
            var curLevel = -1;

            // Scanning from the top level down stops at the first pass. For example, a pet passing
            // levels 0 and 1 out of 3 gets curLevel 1.
            for (int i = cur - 1; i >= 0; i--)
            {
                if ((dat.require.IsPass(pet, dat.values[i].require)))
                {
                    curLevel = i;
                    break;
                }
            }

            var canPass1 = curLevel >= 0;
            // canPass2 is true only when the top level is reached. For example, with 3 levels it
            // needs curLevel 2, and with 1 level curLevel 0 is enough.
            var canPass2 = curLevel >= cur - 1;

            desc1.color = canPass1 ? Color.black : Color.gray;
            desc2.color = canPass2 ? Color.black : Color.gray;
            bonus1.spriteName = canPass1 ? "tick" : "wait";
            bonus2.spriteName = "wait";
            bonus1.gameObject.SetActive(true);
            // The second slot appears only while a next level remains and there is more than one
            // level.
            bonus2.gameObject.SetActive(!canPass2 && cur > 1);

            if (canPass1)
            {
                // For example, curLevel 1 out of 3 shows level 1 on the first line and level 2 on
                // the second.
                desc1.text = dat.GetDesc(curLevel + 0);

                if (canPass2 == false)
                    desc2.text = dat.GetDesc(curLevel + 1);
            }
            else
            {
                desc1.text = dat.GetDesc(0);

                // With a single level, the second description keeps its previous text.
                if (cur >= 2)
                    desc2.text = dat.GetDesc(1);
            }

            lvCur.text = (curLevel + 1).ToString();
            lvMax.text = cur.ToString();
        }
        else
        {
            bonus1.spriteName = "wait";
            bonus2.spriteName = "wait";
            bonus1.gameObject.SetActive(cur >= 1);
            bonus2.gameObject.SetActive(cur >= 2);

            if (bonus1.gameObject.activeSelf)
                desc1.text = dat.GetDesc(0);

            if (bonus1.gameObject.activeSelf)
                desc2.text = dat.GetDesc(1);

            desc1.color = desc2.color = Color.gray;

            // The partner is not owned, so no level counts as reached.
            lvCur.text = "0";
            lvMax.text = cur.ToString();
        }
    }

    public void OnClick_Question()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
        popup.ShowDetail(info, dat);
    }
}
