using System;
using System.Collections.Generic;
using UnityEngine;

public class SummonResultController : MonoBehaviour
{
	public UILabel m_Title;
	public UIGrid m_Grid;
	public GameObject m_ResultIconPrefab;

	private Action _onFinished;

	public void SetResultDetail(int machineID, List<RewardData> rewards, Action onFinished)
	{
		_onFinished = onFinished;
		m_Title.text = rewards.Count > 1 ? rewards.Count + Localization.Get("multiDraw") : Localization.Get("summon");
		foreach (RewardData reward in rewards)
		{
			NGUITools.AddChild(m_Grid.gameObject, m_ResultIconPrefab).GetComponent<SummonResultIcon>().SetResultData(reward);
		}
		m_Grid.Reposition();
	}

	public void OnConfirmClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		Destroy(gameObject);
		if (_onFinished != null)
			_onFinished();
	}
}
