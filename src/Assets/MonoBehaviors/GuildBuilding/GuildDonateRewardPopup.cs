/*
 * Popup for one guild donation reward tier. SetupPageDetail reads the tier's id, reward list and
 * received and available flags, builds a reward icon for each entry, sizes the board to fit and
 * sets the claim button's state. Claiming posts the id to the server. On success the button is
 * disabled, a level-up animation and sound play, and OnGuildDonateRewardClaimed is called with the
 * id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GuildDonateRewardPopup : PopupPageContainer {
    private enum RecordTab : int {
        Offence = 0,
        Defence,
    }

    public delegate void GuildDonateRewardClaim(int rewardID);

    public GuildDonateRewardClaim OnGuildDonateRewardClaimed;

    public UIGrid rewardGird;
    public UISprite board;

    [SerializeField]
    protected UILabel _LabelClose;

    [SerializeField]
    protected UILabel _LabelClaim;

    [SerializeField]
    protected UIButton m_BtnClaim;

    /// <summary>
    /// Zero means no tier was set up, and OnBtnClaimClicked then does nothing.
    /// </summary>
    int _rewardID;
    #region Initialization
    protected void Awake() {
        base.Awake();
    }

    protected void Start() {
        base.Start();
        this.TitleLabel.text = Localization.Get("claim")+Localization.Get("reward");
    }
    public void SetupPageDetail(JSONNode node) {
        _rewardID = node != null?node["id"].AsInt:0;
        if (node != null) {
            var rewardList = new List<RewardData>();
            foreach(JSONNode rNode in node["rewards"].AsArray) {
                rewardList.Add(new RewardData(rNode));
            }

            for (int i=0; i< rewardList.Count; i++) {
                // The icon prefab is loaded from Resources once per reward.
                GameObject rewardGO = GameObject.Instantiate(Resources.Load ("Prefabs/Common/RewardIconPrefab")) as GameObject;
                RewardIconController reward = rewardGO.GetComponent<RewardIconController> ();
                reward.SetupRewardData (rewardList[i]);
                reward.transform.parent = rewardGird.transform;
                reward.transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f);
                reward.name = "RewardIcon_" + i;                                  
            }

            // Reserves 100 units per row of three icons on a 160 base; for example, 4 rewards make
            // 2 rows and a height of 360, and 0 rewards give 160.
            board.SetDimensions (984, 160 + (rewardList.Count/3 + ((rewardList.Count%3 == 0)?0:1)) * 100);

            bool received = node["received"].AsInt > 0;
            bool available = node["available"].AsInt > 0;

            // Received takes priority: a tier that is both received and available shows as already
            // claimed.
            if (received) {
                m_BtnClaim.isEnabled = false;
                _LabelClaim.text = Localization.Get("claimedAlready");
            } else if (available) {
                m_BtnClaim.isEnabled = true;
                _LabelClaim.text = Localization.Get("claim");
            } else if (!received && !available) {
                m_BtnClaim.isEnabled = false;
                _LabelClaim.text = Localization.Get("claim");
            }
        }
    }
    #endregion
    
    public void OnBtnClaimClicked() {
        if (_rewardID != 0) {
            Utility.showLoadingIndicator();
            Hashtable postData = new Hashtable();
            postData.Add("id", _rewardID);
            // On failure only the loading indicator is hidden; the button stays enabled, so the
            // claim can be retried.
            APIRequest.APICall(APIPath.GuildDonateRewardClaim, NetworkHandler.HTTP_METHOD_POST, postData, OnSuccessClaim, Utility.hideHalfLoadingIndicator);
        }
    }

    public void OnSuccessClaim(JSONNode node) {
        Utility.hideHalfLoadingIndicator();
        m_BtnClaim.isEnabled = false;
        _LabelClaim.text = Localization.Get("claimedAlready");

        GameObject upgradePrefabGO  = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        string animationName = "play";
        
        SoundManger.PlaySound (SoundManger.SoundEffectType.func_guild_buildingEXP);
        
        upgradePrefabGO.transform.parent = this.transform;
        upgradePrefabGO.transform.localScale = new Vector3(3f, 3f, 1f);
        upgradePrefabGO.transform.localPosition = Vector3.zero;
        // Gives the effect render order 1000 through Utility.ResetRenderOrder.
        Utility.ResetRenderOrder(upgradePrefabGO, 1000);
        
        SkeletonAnimation ani = upgradePrefabGO.GetComponentInChildren<SkeletonAnimation>();
        if(ani != null) {
            ani.state.SetAnimation(0, animationName, false);
            // The effect is scheduled for removal after 4 seconds only when a SkeletonAnimation
            // child was found.
            GameObject.Destroy (upgradePrefabGO, 4f);
        }

        if (OnGuildDonateRewardClaimed != null) {
            // Passes the claimed tier's id so the opener can update its own state.
            OnGuildDonateRewardClaimed (_rewardID);
        }
    }

    public override void OnClose() {
        // The cancel sound plays before the base class closes the popup.
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }
}
