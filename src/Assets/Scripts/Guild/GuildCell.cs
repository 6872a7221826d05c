/*
 * Shows one guild's summary in a list row and lets the player apply to join it. ImportGuildData
 * fills the labels and disables the join button when GuildDataManager already lists the guild as
 * pending. OnJoinGuildBtnClicked posts the application and, on success, adds the guild to that
 * shared pending list, so later imports into any row keep the button disabled.
 */
using UnityEngine;
using System.Collections;

public class GuildCell : MonoBehaviour {

	#region Unity connection
	public UILabel NameLabel;
	public UILabel BulletinLabel;
	public UILabel MemberCountLabel;
	public UILabel MemberLimiteLabel;
	public UILabel PresidentNameLabel;
	public UILabel RankLabel;
	public UIButton JoinGuildBtn;
	#endregion

	#region private variables
	GuildData _guildData = null;
	
	[SerializeField] protected UILabel _joinBtnLabel;
	[SerializeField] protected UILabel _presidentLabel;
	#endregion

	public GuildData GuildData {
		get { return this._guildData;}
	}

	// Use this for initialization
	void Start () {
		_joinBtnLabel.text = Localization.Get("joinApply");
		_presidentLabel.text = Localization.Get("president");
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Stores the reference even when null, in which case the labels and button keep whatever they
	/// showed before.
	/// </summary>
	public void ImportGuildData(GuildData guildData) {
		_guildData = guildData;

		if(guildData != null) {
			NameLabel.text = guildData.GuildName;
			BulletinLabel.text = guildData.GuildDesc;
			MemberCountLabel.text = guildData.MemberCount.ToString();
			MemberLimiteLabel.text = " / " + guildData.MemberLimit;
			PresidentNameLabel.text = guildData.PresidentName;
			RankLabel.text = guildData.GuildRank.ToString();

			JoinGuildBtn.isEnabled = !GuildDataManager.Manager.IsPending(_guildData.GuildId);
		}

	}

	#region Action handle

	public void OnJoinGuildBtnClicked() {
		// During the guide, clicks are ignored until the guild feature has been introduced.
		if(Config.isGuideMode && Config.GuildIntroduced == false)
			return;

		Utility.showLoadingIndicator(false, 0.5f);
		APIRequest request = new APIRequest(APIPath.JoinGuildRequest, NetworkHandler.HTTP_METHOD_POST, new Hashtable {
			{"guild_id", _guildData.GuildId}
		});
		
		APIRequester.Instance.SendAPIRequestWithResponse(request,
		                                                 delegate(SimpleJSON.JSONNode responseJSONNode) {
			Utility.hideHalfLoadingIndicator();

			PopupAlert.ShowAlertMessage(Localization.Get("joinGuildSent"), 2f, "ff0000", 10002, false);

			GuildDataManager.Manager.AddPendingGuild(_guildData.GuildId);
			JoinGuildBtn.isEnabled = false;//已送過申請
			_joinBtnLabel.color = Color.grey;
		}, delegate(WWW www, APIError apiError) {
			Utility.hideHalfLoadingIndicator();	
		}, 15, 30);
	}
	#endregion
}
