/*
 * Scroll-list cell for one ranked player, showing name, ELO score and rank icon, a position badge,
 * a god icon and pet icons. SetupPlayerData first resets the fields and hides the pet icons, then
 * fills them from the given TeamateData when it is not null. GetPlayerData returns that data to
 * click handlers.
 */
using UnityEngine;

public class PvPRankingElement : ListEleBase
{
	private TeamateData	_playerData = null;
	
	public TeamateData GetPlayerData{
		get {
			return _playerData;
		}
	}
	
	[SerializeField] protected RankIconModule m_RankIcon;

	[SerializeField] protected UILabel m_RankPoints;
	[SerializeField] protected UILabel m_LabPlayerName;
	[SerializeField] protected UILabel m_Position;

	[SerializeField] protected UISprite m_PositionSprite;
	[SerializeField] protected UISprite m_PositionBGSprite;
	[SerializeField] protected UISprite m_NoGodSprite;
	public GodIcon godicon;

	[SerializeField] protected System.Collections.Generic.List<PetIconController_v2> m_PetIconList;
	
	/// <summary>
	/// Positions 1–3 show a medal sprite on the "Flag" background with no number; positions above 3
	/// show the number on "Flag2". Zero or a negative value takes the medal branch with an empty
	/// sprite name.
	/// </summary>
	private void setPosition(int Position){
		if (Position > 3) {
			m_PositionSprite.gameObject.SetActive(false);
			m_Position.text = Position.ToString();
			m_PositionBGSprite.spriteName = "Flag2";
		}else{
			m_PositionSprite.gameObject.SetActive(true);
			string spriteName = string.Empty;
			switch (Position) {
			case 1:
				spriteName = "UI_LeaderBoard_1st";
				break;
			case 2:
				spriteName = "UI_LeaderBoard_2nd";
				break;
			case 3:
				spriteName = "UI_LeaderBoard_3rd";
				break;
			}
			m_PositionSprite.spriteName = spriteName;
			m_Position.text = string.Empty;
			m_PositionBGSprite.spriteName = "Flag";
		}
	}
	
	private void ClearPetIconList(){
		// Handles only the first four icons, so m_PetIconList needs at least four entries.
		for (int i = 0; i < 4; i++) {
			if(m_PetIconList[i].IsEnabled){
				m_PetIconList[i].IsEnabled = false;
				m_PetIconList[i].gameObject.SetActive(false);
			}			
		}		
	}
	
	// Use this for initialization
	void Awake () {

	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void SetupPlayerData(TeamateData playerData,int Position){
		_playerData = playerData;
		m_LabPlayerName.text = string.Empty;
		m_RankPoints.text = string.Empty;
		// Resets the cell before filling it because cells are reused for different players; with
		// null data the position badge is left as it was.
		m_RankIcon.Rank = PvPData.ERank.D;
		ClearPetIconList ();
		if (_playerData != null) {
			 m_LabPlayerName.text = _playerData.PlayerName;
			 // The "#" format turns a score of 0 into an empty string.
			 m_RankPoints.text = _playerData.PvPInfo.ELOScore.ToString("#");
			 m_RankIcon.Rank = Converter.EloScoreToRank (_playerData.PvPInfo.ELOScore);
			setPosition (Position);
			
			godicon.gameObject.SetActive(playerData.GodPetList.Count>0);
			if(playerData.GodPetList.Count >0){
				godicon.SetGodIcon (Extensions.FirstValue(playerData.GodPetList),true,1,false);
			}
			
			m_NoGodSprite.gameObject.SetActive(playerData.GodPetList.Count == 0);
			
			if(_playerData.PetList!=null){
				int n = 0;
				// Sets up one icon per pet in dictionary order, so PetList must not hold more pets
				// than m_PetIconList has entries.
				foreach(System.Collections.Generic.KeyValuePair<string,GameEngine_Pet.PetSerializedData_v2> kvp in _playerData.PetList){
					m_PetIconList[n].setupIcon (kvp.Value,PetIconController_v2.Mode.Normal,false,true);
					m_PetIconList[n].IsEnabled = true;
					m_PetIconList[n].gameObject.SetActive(true);
					n ++;
				}
			}
		}
	}	
}
