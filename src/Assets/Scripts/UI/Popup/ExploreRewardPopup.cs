/*
 * Fills an explore-quest result popup from an ExploreQuestData. It shows the quest title and picks
 * one of three result sprites. It spawns one reward icon per reward and parents each under the
 * grid, then lays them out. Finally it wraps the caller's close callback into the container's
 * onCloseDelegate.
 */
using UnityEngine;
using System;

public class ExploreRewardPopup : PopupPageContainer
{
    public UILabel questNameLabel;
    public UISprite successSprite, successBigSprite, FailSprite;

    public UIScrollView rewardScrollView;
    public UIGrid rewardGrid;

    ExploreQuestData _questData;

    public void SetData(ExploreQuestData questData, Action onCloseCallBack)
    {
        _questData = questData;

        this.questNameLabel.text = _questData.questSetting.title;

        // Plain success shows unless bigSuccess is set with battle status 1. For example, success
        // with bigSuccess true and status 0 still shows this sprite rather than the big one.
        this.successSprite.gameObject.SetActive(_questData.success && (!_questData.bigSuccess || (_questData.bigSuccess && !_questData.bigSuccessBattleStatus.Equals(1))));
        this.successBigSprite.gameObject.SetActive(_questData.bigSuccess && _questData.bigSuccessBattleStatus.Equals(1));
        this.FailSprite.gameObject.SetActive(!_questData.success);

        for (int i = 0; i < _questData.rewardList.Count; i++)
        {
            RewardIconController rewardIcon = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
            rewardIcon.SetupRewardData(_questData.rewardList[i]);
            rewardIcon.transform.parent = this.rewardGrid.transform;
            rewardIcon.transform.localScale = Vector3.one;
            rewardIcon.name = "RewardIcon_" + i;
        }

        // Repositions only after all icons are parented, so the grid lays out every reward at
        // once.
        this.rewardGrid.Reposition();
        this.rewardScrollView.verticalScrollBar.value = 0;
        onCloseDelegate = () =>
            {
                if (onCloseCallBack != null) onCloseCallBack();
            };
    }
}
