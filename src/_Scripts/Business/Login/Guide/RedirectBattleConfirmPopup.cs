/*
 * Builds a confirmation popup around one battle and, on confirmation, checks stamina (AP) before
 * preparing the battle and opening friend selection. setupBattle must run first, because it stores
 * the battle and the restore info that onConfirmClicked and enterBattle read later. It picks one
 * of three cell prefabs: one for chapter "998", one for coop battles and one for all other
 * battles. It wires the cell's selection back to onConfirmClicked, so tapping the cell starts the
 * same path as the confirm button.
 */
using UnityEngine;
using System.Collections;
using GameStruct;

using NCmd;

public class RedirectBattleConfirmPopup : PopupPageContainer {

	[SerializeField] private BattleSelectionCell battleCell;
	[SerializeField] private StageBattleMode coopBattleMode;
	[SerializeField] private UIWidget btn_confirm;

    public UIButton cancelBtn;
    public UIButton confirmBtn;
    public UISprite board;

    public GameObject battleCellPrefab;
    public GameObject coopBattleCellPrefab;
    public GameObject eventBattleCellPrefab;

    public StageBattleMode stageBattleMode;

    private GameEngine_Battle.BattleObject battle;
    private Hashtable info;

    // Use this for initialization
    void Awake () {
        base.Awake();
	}

    public void setupBattle(GameEngine_Battle.BattleObject battleData, Hashtable info = null)
    {
        this.info = info;
        // The chapter "998" cell leaves the popup's own confirm button visible. Both other
        // branches hide that button and move cancel to x = 0, so the battle cell's own selection
        // is the only way to confirm.
        if (battleData.ChapterId == "998")
        {
            battleCell = GameObject.Instantiate(eventBattleCellPrefab).GetComponent<BattleSelectionCell>();
            battleCell.transform.parent = ContentContainer.transform;
            battleCell.transform.localPosition = new Vector3(0, 70f, 0);
        }
        else
        {
            if (battleData.IsCoopBattle)
            {
                battleCell = GameObject.Instantiate(coopBattleCellPrefab).GetComponent<BattleSelectionCell>();
                battleCell.transform.parent = ContentContainer.transform;
                battleCell.transform.localPosition = new Vector3(0f, 250f, 0f);

                // The coop cell's built-in battle button is hidden. If stageBattleMode is
                // assigned, it gets this cell as its select bar.
                battleCell.battleButton.gameObject.SetActive(false);

                if (stageBattleMode != null)
                {
                    stageBattleMode.SelectBar = battleCell.gameObject;
                }
            }
            else
            {
                battleCell = GameObject.Instantiate(battleCellPrefab).GetComponent<BattleSelectionCell>();
                board.SetDimensions(984,308);
                battleCell.transform.parent = ContentContainer.transform;
                battleCell.transform.localPosition = new Vector3(0, 90f, 0);
            }
            confirmBtn.gameObject.SetActive(false);
            cancelBtn.transform.localPosition = new Vector3(0, cancelBtn.transform.localPosition.y, 0);
        }

        // Rendering depth is taken from ContentContainer so the new cell draws inside the popup.
        Utility.AddRenderOrder(battleCell.gameObject, ContentContainer.depth, true);
        battleCell.transform.parent = ContentContainer.transform;
        battleCell.transform.localScale = Vector3.one * 0.95f;
        // The cell's selection callback is pointed at this popup, so selecting the cell enters the
        // battle stored in the next lines.
        battleCell.OnSelected = onConfirmClicked;
        battleCell.BattleObj = battleData;
        battleCell.BattleObj = battleData;
        battle = battleData;

        if (battle.IsCoopBattle && coopBattleMode != null)
        {
            coopBattleMode.SelectBattle = battle.JsonData;
            
        }
    }

    /// <summary>
    /// Does nothing if setupBattle never ran, because battle is still null then.
    /// </summary>
    public void onConfirmClicked(GameObject sender)
    {
        if (battle != null)
        {
            if (battle.IsCoopBattle)
            {
                // This clears the coop flag on the stored battle object itself, not on a copy,
                // before entering it.
                battle.IsCoopBattle = false;
            }

            enterBattle(battle);
        }
    }

    private void enterBattle(GameEngine_Battle.BattleObject battleObject)
    {
        int needAP = battle.Meta.ApCost;
        var checkAP = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);

        // CheckAP takes the required AP and a continuation. The continuation compares AP again, so
        // the battle is only prepared when the player's AP is at least the cost, for example 12 AP
        // against a cost of 10.
        checkAP.CheckAP(needAP, delegate {

            var PlayerData = MainGameController.RunningGame.playerInfo;
            if (PlayerData.APAmount >= needAP)
            {
                RestorePageId id = RestorePageId.None;
                if (info != null && info.ContainsKey("page_id"))
                {
                    // The "page_id" entry must hold a boxed int. Any other stored type makes this
                    // unboxing cast throw.
                    id = (RestorePageId)(int)info["page_id"];
                }

                GameEngine_Battle.BattleManager.PrepareBattle(battleObject, id, info);
                FriendSelectionPage.PushPage(battleObject);

            }
        });
    }

}
