/*
 * A ranking row that writes a member's name, donation points and experience into its labels; the
 * other public labels and sprites are not set here.
 */
using UnityEngine;

public class GuildDonateRankingCell : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel donatePointLabel;
	public UILabel expLabel;
	public UILabel PVPRaningLabel;
	public UISprite PVPRankingIcon;
	public UISprite PositionBGSprite;

	public void importData(string memberName, int donatePointPoint, int exp)
	{
		nameLabel.text = memberName;
		donatePointLabel.text = donatePointPoint.ToString();
		expLabel.text = exp.ToString();
	}
}
