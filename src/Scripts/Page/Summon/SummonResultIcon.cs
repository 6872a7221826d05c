/*
 * A base result tile that fills a reward icon and a name label, adding "(碎片)" after fragment
 * reward names; SummonMultiResultIcon extends it with a rarity cover and a NEW badge.
 */
using UnityEngine;

public class SummonResultIcon : MonoBehaviour
{

	[SerializeField]
	public RewardIconController m_RewardIcon;

	[SerializeField]
	protected UILabel m_PetName;
	
	public void SetResultData(RewardData data){
		m_RewardIcon.SetupRewardData(data);
        string heroName = Converter.GetAssetName(data.RewardType, data.AssetId);
        if (data.RewardType == RewardType.PetFragment || data.RewardType == RewardType.GodFragment){
            heroName += "(碎片)";
        }
        m_PetName.text = heroName;
	}

    public string RewardName
    {
        get { return m_PetName.text; }
        set { m_PetName.text = value; }
    }
}
