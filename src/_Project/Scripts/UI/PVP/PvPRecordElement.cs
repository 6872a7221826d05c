/*
 * Shows one PvP battle record row: opponent name and level, points gained or lost, WIN or LOSE,
 * the opponent's god and pet icons, and a replay button. SetupRecordData resets the row and
 * refills it from a PvPRecord; Awake calls it with null to start empty. A replay click hands the
 * stored record to OnPVPRecordClicked, which PvPRecordPopup points at its replay starter.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using Json;
using NGUI.Brivatro;
using System;

public class PvPRecordElement : MonoBehaviour 
{
    #region public fields
    public delegate void EleClickedDelegate(PvPRecord pvpData);
    public EleClickedDelegate OnPVPRecordClicked;
    public EleClickedDelegate _EleClicked;
    private PvPRecord _record;
    #endregion
    #region Unity Editor Fields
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
    [SerializeField]
    protected UILabel m_PlayerLvl;
    [SerializeField]
    protected UIButtonModule m_BtnReplay;
    [SerializeField]
    protected UILabel m_ResultLabel;
    #endregion

    #region private functions
    private void iconClicked(PetIconController_v2 petIcon)
    {
        FriendSelected();
    }

    #region UI Operations
    /// <summary>
    /// Hides enabled pet icons without clearing their pet data, unlike the version in
    /// PvPPlayerElement; icons already disabled are skipped.
    /// </summary>
    private void ClearPetIconList()
    {
        for (int i = 0; i < PvPPlayerElement.MAX_PET_PER_TEAM; i++)
        {
            if (m_PetIconList[i].IsEnabled)
            {
                m_PetIconList[i].IsEnabled = false;
                m_PetIconList[i].gameObject.SetActive(false);
            }
        }
    }
    #endregion
    #endregion

    #region Unity functions
    void Awake()
    {
        SetupRecordData(null);
    }

    // Use this for initialization
    void Start()
    {
        m_BtnReplay.LabelString = Localization.Get("replay");
    }
    #endregion

    void Update()
    {

    }

    #region public methods

    public void FriendSelected()
    {
        if (_EleClicked != null)
        {
        }
        
    }

    public void SetupRecordData(PvPRecord record)
    {
        this._record = record;
        m_LabPlayerName.text = string.Empty;
        m_RankPoints.text = string.Empty;
        m_PlayerLvl.text = string.Empty;
        ClearPetIconList();
        if (_record != null)
        {
            m_LabPlayerName.text = _record.PData.PlayerName;
            // Wins get a plus sign and green, losses red; the value is rounded to a whole number,
            // e.g. 12.4 on a win shows +12 and -7.8 on a loss shows -8.
            m_RankPoints.text = Converter.ColorString((_record.IsWin ? "+":string.Empty) + Mathf.Round(_record.PointsEarned), _record.IsWin ? EColor.LIGHT_GREEN : EColor.LIGHT_RED);
            m_PlayerLvl.text = _record.PData.Level.ToString();
            m_ResultLabel.text = Converter.ColorString(_record.IsWin ? "WIN" : "LOSE", _record.IsWin ? EColor.LIGHT_GREEN : EColor.LIGHT_RED);
            godIcon.gameObject.SetActive(_record.PData.GodPetList.Count>0);
            m_NoGodSprite.gameObject.SetActive(_record.PData.GodPetList.Count == 0);
            // Only the first god slot is shown, and only when the god list has entries.
            if (_record.PData.GodPetList.Count > 0)
            {
                godIcon.SetGodIcon(_record.PData.GodSolt1st, false);
            }
            m_NoGodSprite.gameObject.SetActive(_record.PData.GodPetList.Count == 0);
            // Pets fill icons from slot 0 in the collection's enumeration order; slots past the
            // pet count stay as ClearPetIconList left them.
            if (_record.PData.PetList != null && _record.PData.PetList.Count>0)
            {
                int i = 0;

                foreach (KeyValuePair<string, GameEngine_Pet.PetSerializedData_v2> kvp in _record.PData.PetList)
                {
                    m_PetIconList[i].setupIcon(kvp.Value, PetIconController_v2.Mode.Normal);
                    m_PetIconList[i].IsEnabled = true;
                    m_PetIconList[i].gameObject.SetActive(true);
                    i++;
                }
            }
            
            // The replay button is shown only when the record carries a non-empty pvp key.
            m_BtnReplay.Btn.gameObject.SetActive(_record.PvPKey != null && _record.PvPKey != string.Empty);
        }
    }
    #region Button
    public void OnReplayClick()
    {
        // No sound plays and nothing is called when no handler is assigned.
        if(OnPVPRecordClicked != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            OnPVPRecordClicked(_record);
        }
    }
    #endregion
    #endregion
}
