using UnityEngine;

// A buy button showing its price: the asset's icon and CostTag + Value.
public class PurchaseButtonModule : UIButtonModule
{
    [SerializeField]
    protected AssetIconModule m_AssetIcon;
    [SerializeField]
    protected UILabel m_LabCost;

    public string AssetID = string.Empty;
    private int m_Value;
    private string m_CostTag = string.Empty;

    public RewardType AssetType
    {
        get { return m_AssetIcon.AssetType; }
        set { m_AssetIcon.SetAsset(value, AssetID); }
    }

    public int Value
    {
        get { return m_Value; }
        set { m_Value = value; m_LabCost.text = m_CostTag + m_Value; }
    }

    public string CostTag
    {
        get { return m_CostTag; }
        set { m_CostTag = value; m_LabCost.text = m_CostTag + m_Value; }
    }

    public bool HasEnoughAsset()
    {
        return MainGameController.RunningGame.playerInfo.HasEnoughAsset(AssetType, AssetID, m_Value);
    }

    // The price shows red when the player can't pay it; gems are compared here, as HasEnoughAsset asks to buy them.
    public void UpdateBtnStatus()
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        m_LabCost.color = (AssetType == RewardType.Gem ? player.GemsAmount >= m_Value : HasEnoughAsset()) ? Color.white : Color.red;
    }

    public void ActivateUIElements(bool active)
    {
        m_AssetIcon.gameObject.SetActive(active);
        m_LabCost.gameObject.SetActive(active);
    }
}
