/*
 * Sets m_Icon's sprite for an asset type; a type outside the seven cases leaves the old sprite
 * shown while the stored type still changes.
 */
using UnityEngine;

// The icon of an asset (coin, gem, honor, guild coin...).
public class AssetIconModule : MonoBehaviour
{
    [SerializeField]
    protected UISprite m_Icon;

    /// <summary>
    /// The AssetType getter returns this field, not anything read back from m_Icon.
    /// </summary>
    private RewardType m_AssetType;

    public RewardType AssetType
    {
        get { return m_AssetType; }
        set { SetAsset(value, string.Empty); }
    }

    public void SetAsset(RewardType assetType, string assetID)
    {
        m_AssetType = assetType;
        switch (assetType)
        {
            case RewardType.Gem: m_Icon.spriteName = "UI_PVP_Diamond"; break;
            case RewardType.Coin: m_Icon.spriteName = "UI_PVP_Coin"; break;
            case RewardType.Honor: m_Icon.spriteName = "UI_PVP_HonorCrystal"; break;
            case RewardType.GuildCoin: m_Icon.spriteName = "Icon_Guild_coin"; break;
            case RewardType.SuccinctStone: m_Icon.spriteName = "Icon_WakeStone"; break;
            case RewardType.AccExp: m_Icon.spriteName = "XP"; break;
            case RewardType.AP: m_Icon.spriteName = "AP_Big"; break;
        }
    }
}
