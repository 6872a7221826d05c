/*
 * Fills a popup with the asset being sought (icon and name) and one RedirectCell per way to obtain
 * it. setupPopup sorts the systems by enum value and adds one cell per battle and one each for
 * guild and PvP. It adds summon last, after the others. The grid is then sorted and the scroll
 * view reset. If the game is restoring the quality-up redirect popup with a stored battle, it can
 * enter that battle straight away through enterBattle, which checks AP before preparing the
 * battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NCmd;
using GameStruct;

public class RedirectPopup : PopupPageContainer {

	[SerializeField]UIScrollView scrollView;
    [SerializeField]UIGrid grid;
    [SerializeField]SymeniaDragScrollView dragView;
    [SerializeField]List<RedirectCell> cellList;

    [Header("Redirect Popup")]
    public GameObject redirectCellPrefab;
    public RewardIconController rewardIcon;
    public UILabel rewardName;
    public UILabel lb_noGetWay;

    RedirectData data;

    // Use this for initialization
    protected void Awake () {
        base.Awake();
	}

    protected void Start()
    {
        base.Start();
        // The drag collider is resized once in Start, after Unity has initialised the layout.
        dragView.resizeCollisionBox();
    }
	
	// Update is called once per frame
    protected void Update()
    {
        base.Update();
	}

    public void setupPopup(RedirectData data, Hashtable reDirectInfo = null)
    {
        RewardData rewardData = new RewardData(data.assetTypeKey, data.assetID, 0);
        rewardIcon.SetupRewardData(rewardData);
        // The icon serves only as a picture here, so its amount label is hidden.
        rewardIcon.CommonAmountLabel.gameObject.SetActive(false);

        bool isElseSystem = false;
        // Only item, pet and god types set the name. Any other reward type leaves rewardName as it
        // was.
        switch (data.assetTypeKey)
        { 
            case RewardType.Item:
                var _itemData = rewardData.Setting as ItemData;
                rewardName.text = _itemData.ItemName;
                break;
            case RewardType.PetFragment:
            case RewardType.Pet:
                var _petData = RewardData.FindPetDataByRewardData(rewardData);
                rewardName.text = _petData.Name;
                break;
            case RewardType.GodPet:
            case RewardType.GodFragment:
                var _godData = RewardData.FindGodDataByRewardData(rewardData);
                rewardName.text = _godData.Name;
                break;
        }

        this.data = data;
        // The sort runs on a copy, so data.systemIDList keeps its parsed order.
        List<GameSystem> list = new List<GameSystem>(data.systemIDList);
        list.Sort();
        bool isPrevSummon = false;

        foreach (GameSystem system in list)
        {
            switch (system)
            {
                case GameSystem.BATTLE:
                    List<RedirectBattleInfo> battleList = data.redirectedBattleList;
                    foreach (RedirectBattleInfo _node in battleList)
                    {
                        AddCell(GameSystem.BATTLE, reDirectInfo, _node);
                    }
                    break;
                case GameSystem.GUILD:
                case GameSystem.PvP:
                    AddCell(system, reDirectInfo,null);
                    break;
                // Summon is only noted here and added after the loop, so its cell always comes
                // after the battle, guild and PvP cells.
                case GameSystem.Summon:                  
                    isPrevSummon = true;
                    break;
            }
        }

        if (isPrevSummon)
        {
            AddCell(GameSystem.Summon);
        }
        else if (isElseSystem)
        {
            if(cellList.Count > 0 && Config.redirectHideSummonIfHasWay == false)
                AddCell(GameSystem.Summon);

            if (cellList.Count <= 0 && Config.redirectShowSummonIfNoWay == true)
                AddCell(GameSystem.Summon);
        }


        // Each cell's name starts with its index (see AddCell), and the grid sorts children by
        // name.
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.Reposition();

        scrollView.ResetPosition();

        //For Quality Up GoTo Battle
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup)
        {
            //using dictionary to specify battle
            if (MainGameController.RunningGame.RestorePageAction.Info != null && MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("battle"))
            {
                GameEngine_Battle.BattleObject battleInfo = MainGameController.RunningGame.RestorePageAction.Info["battle"] as GameEngine_Battle.BattleObject;
                //resolve freq redirect battle
                foreach (RedirectCell cell in cellList)
                {
                    if (cell.battleRedirectedData != null && cell.battleRedirectedData.battle_id.Equals(battleInfo.BattleId))
                    {
                        // "battle" is removed before entering, so only the remaining entries, such
                        // as "page_id", reach PrepareBattle. The restore action is ended only when
                        // a cell matches, or when no battle was stored at all.
                        MainGameController.RunningGame.RestorePageAction.Info.Remove("battle");
                        enterBattle(battleInfo, MainGameController.RunningGame.RestorePageAction.Info);
                        MainGameController.RunningGame.RestorePageActionEnd();
                    }
                }
            }
            else
            {
                MainGameController.RunningGame.RestorePageActionEnd();
            }
        }
    }

    /// <summary>
    /// Each new cell is named "&lt;index&gt;.&lt;SYSTEM&gt; &lt;battle name&gt;", for example
    /// "2.BATTLE Forest", and placed 105 units apart (index 2 gives y = 210) until the grid
    /// repositions. If the prefab has no RedirectCell, the object is still created but not counted.
    /// </summary>
    public void AddCell(GameSystem sys,Hashtable redirectInfo = null,RedirectBattleInfo battleInfo = null)
    {
        GameObject cell = GameObject.Instantiate(redirectCellPrefab) as GameObject;
        if (cell != null)
        {
            var idx = cellList.Count;
            cell.name = string.Format("{0}.{1} {2}", idx, System.Enum.GetName(typeof(GameSystem), sys),battleInfo == null?string.Empty:battleInfo.battle_name);
            cell.transform.parent = grid.transform;
            cell.transform.localPosition = new Vector3(0, 105 * idx, 0);
			cell.transform.localScale = Vector3.one;

            var cellScript = cell.GetComponent<RedirectCell>();

            if (cellScript != null)
            {
                //battle has own message
                if (sys == GameSystem.BATTLE && battleInfo != null)
                {
                    cellScript.setupCell(battleInfo, redirectInfo);
                }
                else
                {
                    // Battle cells need their record for labels and lock checks. Every other
                    // system uses the system overload.
                    cellScript.setupCell(sys, redirectInfo);
                }

                cellList.Add(cellScript);
            }
        }
        // The "no way to obtain" label is shown exactly when no cell has been counted.
        lb_noGetWay.gameObject.SetActive(cellList.Count<=0);
    }

    private void enterBattle(GameEngine_Battle.BattleObject battleObject, Hashtable info)
    {
        int needAP = battleObject.Meta.ApCost;
        var checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);

        // The continuation compares AP again, so the battle is prepared only when the player has
        // at least the cost.
        checkAP.CheckAP(needAP, delegate {

            var PlayerData = MainGameController.RunningGame.playerInfo;
            if (PlayerData.APAmount >= needAP)
            {
                RestorePageId id = RestorePageId.None;
                if (info.ContainsKey("page_id"))
                {
                    // The "page_id" entry must be a boxed int for this cast to succeed.
                    id = (RestorePageId)(int)info["page_id"];
                }

                GameEngine_Battle.BattleManager.PrepareBattle(battleObject, id, info);
                FriendSelectionPage.PushPage(battleObject);

            }
        });
    }
}
