/*
 * One row of the top-players list. SetupTopListElement clears the row, then shows the rank icon
 * derived from ELO, the position number, a medal icon for positions 1–3, the name and the ELO
 * score.
 */
using UnityEngine;

public class TopPlayerListEle : MonoBehaviour
{	
	[SerializeField] protected RankIconModule m_RankIcon;
	[SerializeField] protected UILabel m_Position;
	[SerializeField] protected UILabel m_PlayerName;
	[SerializeField] protected UILabel m_EloPoint;

	public UISprite positionIcon;
	
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	public void SetupTopListElement(PlayerData player, int Position)
	{
		ClearList ();

		if (player != null) {
			m_RankIcon.Rank = Converter.EloScoreToRank(player.PvPInfo.ELOScore);
			m_Position.text = Position.ToString ();
			// Positions below 4 show the medal icon as well as the number; an unknown position
			// keeps the previous sprite name.
			positionIcon.gameObject.SetActive(Position<4);
			if(Position<4){
				switch(Position){
				case 1:
					positionIcon.spriteName ="UI_LeaderBoard_1st";
					break;
				case 2:
					positionIcon.spriteName ="UI_LeaderBoard_2nd";
					break;
				case 3:
					positionIcon.spriteName = "UI_LeaderBoard_3rd";
					break;
				}
			}										
			m_PlayerName.text = player.PlayerName;
			// The "#" format gives an empty string for a score of 0.
			m_EloPoint.text = player.PvPInfo.ELOScore.ToString("#");										
		}
	}
	
	public void ClearList()
	{
		m_RankIcon.Rank = PvPData.ERank.D;
		m_Position.text = string.Empty;
		m_PlayerName.text = string.Empty;
		m_EloPoint.text = string.Empty;
		positionIcon.gameObject.SetActive(false);
	}
	
	public int Position
	{
		get {
			// int.Parse throws a FormatException when the label is empty, as it is after ClearList
			// or for a null player.
			return int.Parse (m_Position.text);
		}
		set {
			// Appending string.Empty converts the int to text.
			m_Position.text = value + string.Empty;
		}
	}
	
	public string PlayerName
	{
		get {
			return m_PlayerName.text;
		}
		set {
			m_PlayerName.text = value;
		}
	}
}
