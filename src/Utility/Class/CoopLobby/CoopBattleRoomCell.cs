/*
 * Fills one lobby cell from a battle node. It adds difficulty stars, the chapter label, up to four
 * reward icons and the AP cost. In the join mode it also shows the owner, message and member
 * slots, and in other modes the end time. The page sets PageMode before ImportBattleNode runs, and
 * the page calls SwapInfo to toggle between the reward view and the room info view.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class CoopBattleRoomCell : MonoBehaviour {

    public delegate void OnPlayDelegate(CoopBattleRoomCell sender);
    public OnPlayDelegate OnPlay;
    public JSONNode BattleNode = null;
	public GameEngine_Battle.BattleObject BattleObject = null;

    public UILabel lb_Chapter;
    public UILabel NameLabel;
    public UILabel RewardLabel;

    public UILabel roomOwner;
    public UILabel roomMessage;

    public UILabel CostLabel;
    public UILabel EndTimeLabel;
    public UILabel JoinLimitLabel;
    public UILabel JoinBtnLabel;
    public UIGrid  DifficultGrid;

    public UI2DSprite iconSprite;

    public string roomPass = string.Empty;

    public UIButton btnJoin;
    public UIButton btnFull;

    public UIWidget reward;
    public UIGrid rewardGrid;
    public UIWidget roomInfo;

	public List<RewardIconController> rewardObjects = new List<RewardIconController>();
    public CoopLobbyPageMode PageMode = CoopLobbyPageMode.CreateRoom;

    bool showInfo = false;
    [SerializeField] protected List<UISprite> memberSprite_list;
    [SerializeField] private UISprite _starSprite;

    int memberLimit = 4;
    int numOfMember = 0;

    /// <summary>
    /// Builds the battle object and the labels in one pass. Stars are cloned Difficulty - 1 times,
    /// so difficulty 3 adds 2 clones. A chapter id above 900 counts as an event and shows the
    /// chapter name. Otherwise the label reads "chapter-battle", such as "2-5".
    /// </summary>
    public void ImportBattleNode(JSONNode battleNode) {
        BattleNode = battleNode;
        BattleObject = new GameEngine_Battle.BattleObject(battleNode);
        if (BattleObject == null)
            return;
        
        for (int i = 1; i < BattleObject.Meta.Difficulty; i++) {
            GameObject star = GameObject.Instantiate(_starSprite.gameObject) as GameObject;
            star.transform.parent = DifficultGrid.transform;
            star.transform.localPosition = Vector3.zero;
            star.transform.localScale = Vector3.one;
        }
        int t_ChapterId = 0;
        int.TryParse(BattleObject.ChapterId,out t_ChapterId);
        bool isEvent = t_ChapterId > 900;
        lb_Chapter.text = isEvent ? BattleObject.ChapterName : string.Format ("{0}-{1}", BattleObject.ChapterId, BattleObject.BattleNumber);
        NameLabel.text = BattleObject.BattleName;

        int rewardObjectIndex = 0;
        var rewardObjectPrefab = (GameObject)Resources.Load("Prefabs/Common/RewardIconPrefab");
        foreach (var rewardItem in BattleObject.Meta.RewardsPool)
        {
            // The icon count is capped by rewardObjects, which persists on the cell, so at most
            // four icons exist. rewardObjectIndex still counts every pool entry.
            if (rewardObjects.Count < 4)
            {
                var newRewardObject = GameObject.Instantiate(rewardObjectPrefab).GetComponent<RewardIconController>();
                newRewardObject.SetupRewardData(rewardItem.Value);
                newRewardObject.transform.parent = rewardGrid.transform;
                newRewardObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
                newRewardObject.name = "RewardIcon_" + rewardObjectIndex;
                newRewardObject.setDepth(5);
                rewardObjects.Add(newRewardObject);
            }
            rewardObjectIndex++;
        }
        rewardGrid.Reposition();

        if (this.PageMode == CoopLobbyPageMode.JoinRoom) {
            this.roomOwner.text = string.Format ("{0}：{1}", Localization.Get("roomOwner"), battleNode["owner"].Value);
            this.roomMessage.text = battleNode["message"].Value;
        } else {
            var remain = Utility.GetTimeRemain(this.BattleObject.EndTime);

            // The end time is shown only when less than 365 days remain.
            if (remain.TotalDays.CompareTo(365) < 0) {
                EndTimeLabel.gameObject.SetActive(true);
                EndTimeLabel.text = Localization.Get("endTime") + ": " + Utility.TimeLeftStringByDateTime(this.BattleObject.EndTime);
            }
        }

        CostLabel.text = BattleObject.Meta.ApCost.ToString();

        // The member slots and the join or full buttons apply only to room cells. Battle cells for
        // creating a room stop here.
        if (this.PageMode != CoopLobbyPageMode.JoinRoom)
            return;

        numOfMember = battleNode["amount"] != null ? battleNode["amount"].AsInt : 0;
        // Slots beyond memberLimit are hidden. Filled slots are white, and the rest are black at
        // 0.75 alpha. For example, amount 2 gives two white slots and two dimmed ones. At 4 or
        // more the room is full, so the join button is swapped for the full button.
        for (int i = 0; i < this.memberSprite_list.Count; ++i) {
            var s = this.memberSprite_list[i];
            if (i < memberLimit) {
                s.gameObject.SetActive(true);
                if (i < numOfMember) {
                    s.color = Color.white;
                    s.alpha = 1f;
                } else {
                    s.color = Color.black;
                    s.alpha = 0.75f;
                }
            } else {
                s.gameObject.SetActive(false);
            }
        }

        var havef = this.numOfMember >= memberLimit;
        this.btnJoin.gameObject.SetActive(!havef);
        this.btnFull.gameObject.SetActive(havef);
    }

    public void OnPlayButtonClicked()
    {
        if (OnPlay != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            OnPlay(this);
        }
    }

    public void OnClick_RoomisFull()
    {
        Utility.ShowAlertMessageBox(Localization.Get("notice"),"房間已滿，請選擇其他房間。",string.Empty,null,NGUIText.Alignment.Center);
    }

    /// <summary>
    /// Cross-fades over 0.3 seconds. The view being shown starts 0.15 seconds after the hidden one
    /// begins fading, and showInfo tracks which view is visible.
    /// </summary>
    public void SwapInfo() {

        if (this.PageMode == CoopLobbyPageMode.JoinRoom) {
            if (this.showInfo) {
                TweenAlpha.Begin(this.roomInfo.gameObject, 0.3f, 0f);
                TweenAlpha.Begin(this.reward.gameObject,0.3f,1f).delay = 0.15f;
            } else {
                TweenAlpha.Begin(this.reward.gameObject, 0.3f, 0f);
                TweenAlpha.Begin(this.roomInfo.gameObject, 0.3f, 1f).delay = 0.15f;
            }
            this.showInfo = !this.showInfo;
        }
    }
}
