/*
 * Shows a currency icon and a numeric cost on an exchange button, and the label text is the only
 * place the cost is kept.
 */
using UnityEngine;

public class BtnExchange : UIButtonModule
{
	[SerializeField]
	protected UISprite	m_IconCost;
	[SerializeField]
	protected UILabel	m_LabCost;
	[SerializeField]
	protected UISprite	m_CommonPrefb;
	[SerializeField]
	protected UISprite	m_GuildPrefb;

	private RewardType		m_RewardType;

	public RewardType IconType
	{
		get
		{
			return m_RewardType;
		}

		set
		{
			m_RewardType = value;
			// Coin, Gem and Honor switch to the common atlas when that sprite reference is set;
			// any other type is stored but leaves the icon unchanged.
			switch (m_RewardType)
			{
			case RewardType.Coin:
				if (m_CommonPrefb != null) m_IconCost.atlas = m_CommonPrefb.atlas;
				m_IconCost.spriteName = "UI_PVP_Coin";
				break;

			case RewardType.Gem:
				if (m_CommonPrefb != null) m_IconCost.atlas = m_CommonPrefb.atlas;
				m_IconCost.spriteName = "UI_PVP_Diamond";
				break;

			case RewardType.Honor:
				if (m_CommonPrefb != null) m_IconCost.atlas = m_CommonPrefb.atlas;
				m_IconCost.spriteName = "UI_PVP_HonorCrystal";
				break;
			}
		}
	}

	public int ExchangeCost
	{
		get
		{
			// Parses the label back, so it returns what the setter wrote; any other label text
			// makes int.Parse throw.
			return int.Parse(m_LabCost.text);
		}

		set
		{
			m_LabCost.text = value.ToString();
		}
	}
}
