/*
 * Fills one row of the guild raid leaderboard from values the caller has already formatted. Ranks
 * 1 to 3 get a medal icon on the "Flag" background. Higher ranks show the number as text on
 * "Flag2" with the icon hidden. The floor block is shown only for a positive floor.
 */
using UnityEngine;

public class GuildRaidRankingCell : MonoBehaviour {

    public UILabel guildLevelLabel;
    public UILabel guildNameLabel;
    public UILabel joinCountLabel;
    public UILabel scoreLabel;
    public UILabel floorLabel;

    public UILabel PVPRaningLabel;
    public UISprite PVPRankingIcon;
    public UISprite PositionBGSprite;

    public void Setup( int ranking, string name, string level, string joinCount, int score, int floor )
    {
        this.guildNameLabel.text = name;
        this.guildLevelLabel.text = level;
        this.joinCountLabel.text = joinCount;

        // "#,##0" groups thousands and drops decimals, so 1234567 shows as "1,234,567", using the
        // current culture's separator.
        scoreLabel.text = score.ToString("#,##0");

        // The label's parent is toggled, so the whole floor block hides when floor is 0 or below;
        // the text is still written either way.
        floorLabel.transform.parent.gameObject.SetActive( floor > 0 );
        floorLabel.text = floor.ToString();

        // A ranking of 0 or below also takes the else branch, where the switch sets no sprite, so
        // the icon keeps whatever it showed before.
        if ( ranking > 3 )
        {
            PVPRaningLabel.text = ranking.ToString("N0");
            PVPRankingIcon.gameObject.SetActive(false);
            PositionBGSprite.spriteName = "Flag2";
        }
        else
        {
            PositionBGSprite.spriteName = "Flag";
            PVPRankingIcon.gameObject.SetActive(true);

            switch( ranking ){
            case 1: PVPRankingIcon.spriteName = "UI_LeaderBoard_1st"; break;
            case 2: PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd"; break;
            case 3: PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd"; break;
            }
        }
    }
}
