using System;
using UnityEngine;
using SimpleJSON;

// the popup shown when the player's rank goes up: old and new level, AP and friend limit
public class RankUp : MonoBehaviour
{
	public UILabel levelLabel, apLabel, friendLabel;
	public UIButton closeBtn;
	public JSONNode UserAddExpNode;
	public Action rankupClosed;

	void Start()
	{
		EventDelegate.Set(closeBtn.onClick, Close);
		if (UserAddExpNode != null) levelLabel.text = UserAddExpNode["old"]["lv"].Value + " → " + UserAddExpNode["new"]["lv"].Value;
	}

	public void SetUp(int oldLevel, int oldAP, int oldCurrentAP, int oldFD)
	{
		PlayerData me = MainGameController.RunningGame.playerInfo;
		levelLabel.text = oldLevel + " → " + me.Level;
		apLabel.text = oldCurrentAP + "/" + oldAP + " → " + me.APAmount + "/" + me.APMaxLimit;
		friendLabel.text = oldFD + " → " + me.FriendLimit;
	}

	public void Close()
	{
		if (rankupClosed != null) rankupClosed();
		Destroy(gameObject);
	}
}
