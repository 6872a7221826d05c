/*
 * Displays one reward tile in a multi-draw result grid. SetResultData fills the reward icon and
 * picks a rarity cover sprite from the pet's default star. It also shows a pulsing NEW badge for
 * Pet and GodPet rewards and turns off the tile's clicks and popup tips. RemoveCover later hides
 * the cover and starts the reveal animation. The result page calls SetResultData when results
 * arrive, then calls RemoveCover one tile at a time.
 */
using UnityEngine;

/// <summary>
/// 單一icon完整size(R,SR,SSR)的方形實體
/// </summary>
public class SummonMultiResultIcon : SummonResultIcon
{
    const string RARITY_COVER_SPRITENAME = "Summon_Card_";

    //rarity
    [SerializeField]
    protected UISprite m_NewIcon;
    [SerializeField]
    protected UISprite m_RarityCover;

    private RewardData _rewardData;
    private TweenScale tween;

    //-------------------------------------
    //NEW! 
    //rarity cover
    private void setRarityCover(int Rarity)
    {
        // The sprite name is the prefix plus the rarity name. Example: with no pet data the star
        // is 0, giving "Summon_Card_" followed by Converter.GetRarityName(0).
        m_RarityCover.spriteName = RARITY_COVER_SPRITENAME + Converter.GetRarityName(Rarity);
    }

    //-------------------------------------
    //Data And Sprite, text
    public void SetResultData(RewardData data)
    {
        _rewardData = data;
        m_RewardIcon.SetupRewardData(_rewardData);
        m_RewardIcon.disablePopupTips = true;
        // Colliders on the icon and the cover are turned off, so neither takes clicks while the
        // result is still covered.
        m_RewardIcon.GetComponent<BoxCollider>().enabled = false;
        m_RarityCover.gameObject.SetActive(true);
        m_RarityCover.GetComponent<BoxCollider>().enabled = false;
        this.setRarityCover(m_RewardIcon.petIcon.PetData != null ? m_RewardIcon.petIcon.PetData.defaultStar : 0);
        m_NewIcon.gameObject.SetActive(_rewardData.RewardType == RewardType.GodPet || _rewardData.RewardType == RewardType.Pet);

        // The tween is built once per tile and only re-enabled on later calls, so reusing the tile
        // for another result does not create a second tween.
        if (tween == null)
        {
            // NEW_TAG betting 縮放以及放大
            tween = CommonMethod.scaleTo(m_NewIcon.gameObject, EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE, EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE_TWEEN_DURATION
                    , 0.0f, UITweener.Style.PingPong, UITweener.Method.EaseOut);
        }
        tween.enabled = true;

        if (m_PetName != null)
        {
            string heroName = Converter.GetAssetName(_rewardData.RewardType, _rewardData.AssetId);
            if (_rewardData.RewardType == RewardType.PetFragment || _rewardData.RewardType == RewardType.GodFragment)
            {
                heroName += "(碎片)";
            }
            m_PetName.text = heroName;
        }
    }

    //-------------------------------------
    // Clear
    public void RemoveCover()
    {
        if (m_RarityCover != null)
        {
            m_RarityCover.gameObject.SetActive(false);
        }
        StartCoroutine(AnimationManager.PlayLevelUpAnimation(this.gameObject.transform, 0.0f, Vector3.zero, 2000));
    }

    public RewardData DataReward
    {
        get { return _rewardData; }
    }
}
