/*
 * Shows a skill icon sprite loaded by icon id plus a level label; for example, level 3 shows "Lv
 * 3".
 */
using UnityEngine;

public class PetSkillIcon : MonoBehaviour
{
	[SerializeField]
	protected UI2DSprite m_SkillIconSprite;

	[SerializeField]
	protected UILabel m_SkillLvl;

	private void Awake()
	{
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetupIcon(string iconId, int level, int depth = -1)
	{
		// The default depth of -1 keeps the sprite's existing draw depth.
		if (depth >= 0)
		{
			m_SkillIconSprite.depth = depth;
		}
		m_SkillIconSprite.sprite2D = AssetsManager.CreateSkillIconSpriteWithIconId(iconId);
		m_SkillLvl.text = "Lv " + level;
	}
}
