/*
 * A single reward is shown as icons in the grid. Several rewards are converted to summon pet data
 * and pushed to the multi-result page instead, and the controller is marked as handed on. A
 * handed-on controller confirms in Start, so it destroys itself and the finish callback still
 * runs. SetResultDetail must run before Start, or that check has already passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The draw's results: one result shows here until confirmed; several go on to the multi-result page (reveal, redraw).
public class SummonResultController : MonoBehaviour
{
	public UILabel m_Title;
	public UIGrid m_Grid;
	public GameObject m_ResultIconPrefab;

	private Action _onFinished;
	private bool _handedOn;

	public void SetResultDetail(int machineID, List<RewardData> rewards, Action onFinished)
	{
		_onFinished = onFinished;
		if (rewards.Count > 1)
		{
			SummonMultiResultPage page = MainSceneController.Instance.GetMultiSummonPage().GetComponent<SummonMultiResultPage>();
			page.SetMultiResult(machineID, rewards.ConvertAll(r => new SummonPetData(r.RewardType, r.AssetId, r.Value)));
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, null, true);
			_handedOn = true;
			return;
		}
		m_Title.text = Localization.Get("summon");
		foreach (RewardData reward in rewards)
		{
			NGUITools.AddChild(m_Grid.gameObject, m_ResultIconPrefab).GetComponent<SummonResultIcon>().SetResultData(reward);
		}
		m_Grid.Reposition();
	}

	void Start()
	{
		if (_handedOn)
			OnConfirmClicked();
	}

	public void OnConfirmClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		Destroy(gameObject);
		if (_onFinished != null)
			_onFinished();
	}
}
