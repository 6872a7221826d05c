using System;
using System.Collections.Generic;
using UnityEngine;

// The summon result over the summon page: what the machine gave; closing it hands back to the page.
public class SummonResultController : MonoBehaviour
{
	public UIGrid rewardGrid;
	public GameObject rewardIconPrefab;
	Action onFinished;

	public void SetResultDetail(int machineId, List<RewardData> rewards, Action onFinished)
	{
		this.onFinished = onFinished;
		foreach (RewardData reward in rewards)
			NGUITools.AddChild(rewardGrid.gameObject, rewardIconPrefab).GetComponent<RewardIconController>().SetupRewardData(reward);
		rewardGrid.Reposition();
	}

	public void OnClick_Close()
	{
		MainSceneController.Instance.blockBackButton = false;
		if (onFinished != null) onFinished();
		Destroy(gameObject);
	}
}
