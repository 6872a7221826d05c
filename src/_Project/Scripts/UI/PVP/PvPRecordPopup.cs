/*
 * Runs the PvP record popup, with an offence tab and a defence tab sharing one pooled scroll list.
 * initPage sets labels, starts the cell pool and hooks the tab bar once; SetupRecordData then
 * parses a server response into two record lists and shows the current tab's list. Each pooled
 * cell is rebound through RecordCellUpdate, and its replay click builds a replay battle and
 * switches to the battle scene.
 */
using UnityEngine;
using GameEngine_Battle;
using Json;
using SimpleJSON;
using System.Collections.Generic;
using NGUI.Brivatro;

public class PvPRecordPopup : PopupPageContainer
{
    #region Editor Fields
    [SerializeField]
    protected UILabel _LabelClose;
    [SerializeField]
    protected TabBar _tabBar;
    [SerializeField]
    protected UILabel _tabLabel1;
    [SerializeField]
    protected UILabel _tabLabel2;
    #endregion

    private enum RecordTab
    {
        Offence = 0,
        Defence
    }
    /// <summary>
    /// Defaults to Offence, so the offence list is shown first.
    /// </summary>
    private RecordTab _currentTab;
    protected UIScrollModule _scrollModule;
    private List<object> _offenceRecordList;
    private List<object> _defenceRecordList;
    public UITable table;
    public UIProgressBar scrollbar;
    private bool _inited = false;


    /// <summary>
    /// Called for each pooled cell it fills; the handler and data are reassigned every time because
    /// cells are reused for different records. The data must be a PvPRecord.
    /// </summary>
    private void RecordCellUpdate(GameObject go, object data)
    {
        PvPRecordElement record = go.GetComponent<PvPRecordElement>();
        record.OnPVPRecordClicked = OnWatchReplayClick;
        record.SetupRecordData((PvPRecord)data);
    }

    #region Unity functions
    protected void Awake()
    {
        base.Awake();
        _scrollModule = GetComponent<UIScrollModule>();
    }
    protected void Start()
    {
        base.Start();
    }
    #endregion

    #region public methods
    public void initPage()
    {
        // Guarded so repeated calls neither restart the pool nor reassign the tab handler.
        if(!_inited)
        {
            _inited = true;
            this.TitleLabel.text = Localization.Get("pvpRecord");
            _LabelClose.text = Localization.Get("close");
            StartCoroutine(_scrollModule.initPool(5, RecordCellUpdate, 1, 2));
            _tabBar.OnTabBarSelected = this.OnTabClicked;
            _tabLabel1.text = Localization.Get("offence") + Localization.Get("record");
            _tabLabel2.text = Localization.Get("defence") + Localization.Get("record");
        }

    }

    public void OnWatchReplayClick(PvPRecord record)
    {
        // Builds a replay battle from the record's battle log id and opponent with PVP as the
        // restore target, then starts it and loads the battle scene, in that order.
        BattleManager.PrepareBattle(new BattleObject()
        {
            Meta = { 
                BattleLogId = record.BattleLogId,
                OpponentReplay = record.PData,
                IsReplay = true
            },
            IsPVPBattle = true
        }, RestorePageId.PVP, null);
        BattleManager.StartBattle();

        GA.View("PVP_ReplayBattle");
        MainGameController.initBattleScene();
    }
    #region response
    public void SetupRecordData(JSONNode node)
    {
        _offenceRecordList = new List<object>();
        // Records without pvp_data are dropped from both lists.
        foreach (JSONNode record in node["attack_records"].AsArray)
        {
            if (record["pvp_data"] != null)
            {
                PvPRecord e = new PvPRecord(record);
                object e2 = e;
                _offenceRecordList.Add(e2);
            }
        }

        _defenceRecordList = new List<object>();
        bool isDefended = true;
        foreach (JSONNode record in node["defend_records"].AsArray)
        {
            if (record["pvp_data"] != null)
            {
                PvPRecord e = new PvPRecord(record);
                object e2 = e;
                _defenceRecordList.Add(e2);
                // Only the first kept defence record updates the session time and the saved
                // preference; the flag stops later records from overwriting them. The preference
                // stores the raw battle_time string, the session the parsed DateTime.
                if (isDefended)
                {
                    isDefended = false;
                    // 先將最近一次的紀錄時間作為 Session 上的時間
                    MainGameController.RunningGame.playerInfo.PvPInfo.lastDefBattleTime = e.BattleTime;
                    // 先更新快取資料
                    PlayerPrefs.SetString("lastDefBattleTime", record["battle_time"].Value);
                    PlayerPrefs.Save();
                }
            }
        }
        UpdateRecordList();

    }
    #endregion
    private void OnTabClicked(int index)
    {
        // Clicking the tab already shown does nothing.
        if (index != (int)_currentTab)
        {
            _currentTab = (RecordTab)index;
            UpdateRecordList();
        }
    }

    #endregion
    #region private mehtods
    private void UpdateRecordList()
    {
        switch(_currentTab)
        {
            case RecordTab.Offence:
                _scrollModule.SetDataList(_offenceRecordList);
                break;
            case RecordTab.Defence:
                _scrollModule.SetDataList(_defenceRecordList);
                break;
        }
    }
    #endregion
}
