/*
 * Shows one PvP opponent or co-op member as a list row: name, level, ELO score with its rank icon,
 * the first god icon and up to four pet icons. SetupPvPData and SetupCoopMemberData each reset the
 * row before filling it from a PlayerData, and Awake starts it empty by passing a null player.
 * Clicks leave through delegates: _EleClicked for selecting the row and OnPVPBattleBtnClicked for
 * the challenge button, which OnChallengeClick gates on canChallenge.
 */
using UnityEngine;
using System.Collections.Generic;
using Json;
using NGUI.Brivatro;
using System;

public class PvPPlayerElement : MonoBehaviour 
{
    /// <summary>
    /// Also used by PvPRecordElement; m_PetIconList needs at least this many entries, since
    /// ClearPetIconList indexes up to it.
    /// </summary>
    public const int MAX_PET_PER_TEAM = 4;
    private readonly string titleFormat = "{0}";

    #region public fields
    public delegate void EleClickedDelegate(PvPPlayerElement sender);
    public EleClickedDelegate _EleClicked;
    private PlayerData _playerData;
    public PlayerData playerData
    {
        get
        {
            return _playerData;
        }
    }
    #region Ready
    public GameObject ReadyObject;
    #endregion
    #endregion

    #region Unity Editor Fields
    [SerializeField]
    protected UILabel m_LevelLabel;
    [SerializeField]
    protected UIButtonModule m_BtnChallenge;
    [SerializeField]
    protected UISprite m_NoGodSprite;
    public GodIcon godIcon;
    [SerializeField]
    protected RankIconModule m_RankIcon;
    [SerializeField]
    protected UILabel m_RankPoints;
    [SerializeField]
    protected List<PetIconController_v2> m_PetIconList;
    [SerializeField]
    protected UILabel m_LabPlayerName;

    public UILabel PlayerNameLabel
    {
        get
        {
            return m_LabPlayerName;
        }
    }
    public UIButton BtnChallenge
    {
        get
        {
            return m_BtnChallenge.Btn;
        }
    }
    #endregion

    #region private functions
    /// <summary>
    /// A click on any pet icon counts as selecting the whole row.
    /// </summary>
    private void iconClicked(PetIconController_v2 petIcon)
    {
        FriendSelected();
    }

    #region UI Operations
    private void ClearPetIconList()
    {
        for (int i = 0; i < MAX_PET_PER_TEAM; i++)
        {
            // Only icons still enabled are reset, so an icon already cleared is left untouched.
            if (m_PetIconList[i].IsEnabled)
            {
                m_PetIconList[i].IsEnabled = false;
                m_PetIconList[i].setupIcon(null, PetIconController_v2.Mode.Normal);
            }
        }
    }
    #endregion
    #endregion

    #region Unity functions
    void Awake()
    {
        SetupPvPData(null);
    }

    // Use this for initialization
    void Start()
    {
        m_BtnChallenge.LabelString = Localization.Get("challenge");
    }
    #endregion

    #region public methods
    // Update is called once per frame
    void Update()
    {

    }

    public void FriendSelected()
    {
        if (_EleClicked != null)
        {
            _EleClicked(this);
        }

    }

    public void SetupCoopMemberData(PlayerData playerData, GameEngine_Pet.PetSerializedData_v2 pet, GameEngine_Pet.GodSerializedData god = null)
    {
        // The row is first reset with a vacancy placeholder name, then overwritten only when a
        // player is given; only the first pet slot is ever filled here.
        this._playerData = playerData;
        ClearPetIconList();
        m_LabPlayerName.color = Color.white;
        m_LabPlayerName.text = "[A10000FF]空缺中[-]";
        m_LevelLabel.text = string.Empty;
        if (_playerData != null)
        {
            m_LabPlayerName.color = Color.white;
            m_LabPlayerName.text = "[000000]" + _playerData.PlayerName + "[-]";
            m_LevelLabel.text = playerData.Level.ToString();
            if (pet != null)
            {
                m_PetIconList[0].setupIcon(pet, PetIconController_v2.Mode.PetDetailIcon);
                m_PetIconList[0].IsEnabled = true;
                m_PetIconList[0].lb_level.gameObject.SetActive(true);
                m_PetIconList[0].gameObject.SetActive(true);
            }
        }
    }
    public void SetupPvPData(PlayerData playerData)
    {
        this._playerData = playerData;
        m_LabPlayerName.text = string.Empty;
        m_RankPoints.text = string.Empty;
        m_RankIcon.Rank = PvPData.ERank.D;
        ClearPetIconList();
        if (_playerData != null)
        {
            m_LabPlayerName.text = _playerData.PlayerName;
            // The custom format "#" drops decimals with rounding and gives an empty string for
            // zero, e.g. 1234.6 shows as 1235.
            m_RankPoints.text = _playerData.PvPInfo.ELOScore.ToString("#");
            m_RankIcon.Rank = Converter.EloScoreToRank(_playerData.PvPInfo.ELOScore);
            // The god icon and the no-god sprite are toggled opposite each other on whether the
            // god list has entries; the icon shows GodSolt1st.
            godIcon.gameObject.SetActive(playerData.GodPetList.Count > 0);
            m_NoGodSprite.gameObject.SetActive(playerData.GodPetList.Count == 0);
            if (playerData.GodPetList.Count > 0)
            {
                godIcon.SetGodIcon(playerData.GodSolt1st, false);
            }

            if (_playerData.PetList != null)
            {
                int i = 0;
                // Pets fill icons from slot 0 in the collection's enumeration order; with three
                // pets i ends at 3, and the loop below hides the charge label and rarity of slot 3
                // onward.
                foreach (KeyValuePair<string, GameEngine_Pet.PetSerializedData_v2> kvp in _playerData.PetList)
                {
                    m_PetIconList[i].setupIcon(kvp.Value, PetIconController_v2.Mode.PetDetailIcon);
                    m_PetIconList[i].IsEnabled = true;
                    m_PetIconList[i].lb_level.gameObject.SetActive(true);
                    m_PetIconList[i].lb_level.fontSize = 6;
                    m_PetIconList[i].gameObject.SetActive(true);
                    m_PetIconList[i].rarity.gameObject.SetActive(true);
                    i++;
                }
                for (int j = i; j < m_PetIconList.Count; j++)
                {
                    m_PetIconList[j]._attackChargeLabel.gameObject.SetActive(false);
                    m_PetIconList[j].rarity.gameObject.SetActive(false);
                }
            }
        }
    }

    #region Button
    public EleClickedDelegate OnPVPBattleBtnClicked;
    public bool canChallenge;

    public void OnChallengeClick(PvPPlayerElement sender)
    {
        // While canChallenge is false this shows the cooldown alert and returns without calling
        // the delegate.
        if (!canChallenge)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("challengeInCooldown"), 2f, "eb3b1e", 10002);
            return;
        }

        if (OnPVPBattleBtnClicked != null)
        {
            Utility.Trace("OnChallengeClick");
            OnPVPBattleBtnClicked(this);
        }
    }

    /// <summary>
    /// Calls the same delegate as OnChallengeClick but does not consult canChallenge.
    /// </summary>
    public void OnButtonClicked()
    {
        if (OnPVPBattleBtnClicked != null)
        {
            Utility.Trace("OnButtonClicked");
            OnPVPBattleBtnClicked(this);
        }
    }
    #endregion
    #endregion
}
