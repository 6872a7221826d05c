/*
 * Fills a popup with one ability's name, the same icon on two sprites, and its old and new values,
 * then calls Reposition on the table.
 */
using UnityEngine;

public class GodLevelUpResultPopup : PopupPageContainer
{
	[SerializeField]
	UISprite avalityIcon1, avalityIcon2;
	[SerializeField]
	UILabel lb_ability, lb_oldAbality, lb_newAbality;
	[SerializeField]
	UITable table;


	protected override void resetStandardFonts()
	{
	}

	public void setupData(string abilityName, string iconName, int oldAbility, int newAbility)
	{
		lb_ability.text = abilityName;
		avalityIcon1.spriteName = avalityIcon2.spriteName = iconName;
		lb_oldAbality.text = oldAbility.ToString();
		lb_newAbality.text = newAbility.ToString();

		table.Reposition();
	}
}
