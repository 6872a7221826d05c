using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;

using Cell = UIScrollModule.Cell;

public class MailBoxPage : PageControllerBase {
	
	public ImageFromFile bgLoader;

	[SerializeField]
	protected UIGrid mainGrid;
	
	[SerializeField]
	protected UIScrollView scrollView;

	[SerializeField]
	protected GameObject mailElePref;

	[SerializeField]
	protected UISprite button;

	[SerializeField]
	protected GameObject mailPopup;

	[SerializeField]
	protected GameObject ClaimAllMailPopup;
	private GameObject m_PopupObj;

	private List<string> _newMailIDList;
	private int _popupMailID;

	private UIScrollModule _scrollModule;

	public override void pageSignature() {
		signature = PageSignature.MailBoxPage;
	}
	
	/// <summary>
	/// Runs only when the response holds "me"; it then clears the NewMail flag on every mail, not
	/// only the ids that were sent.
	/// </summary>
	private void ClearNewMail(JSONNode response) {
		
		if (response ["me"] != null) {
			
			var data = MainGameController.RunningGame.playerInfo;
			
			foreach (var mail in data.MailList) {
				
				if (mail.Value.NewMail) {
					
					mail.Value.NewMail = false;
				}
			}
			
			if (_newMailIDList != null){
				
				_newMailIDList.Clear ();
			}
		}
	}
	
	/// <summary>
	/// Every mail with an attachment is marked claimed and given the same expiry time from the
	/// response.
	/// </summary>
	void ClaimAllMails (JSONNode response)
	{
		SoundManger.PlaySound (SoundManger.SoundEffectType.reward_getAll);
		
		PlayerData data = MainGameController.RunningGame.playerInfo;
		
		foreach (var mail in data.MailList) {
			if (mail.Value.HasAttachment) {
				
				mail.Value.Claimed = true;
				mail.Value.ExpiryTime = response["expiry_time"].AsInt;
			}
		}
		setupMailData();
		GameObject claimAllPopup = CommonMethod.ShowPopUpPage(ClaimAllMailPopup);
		if (claimAllPopup.GetComponent<MailClaimAllPopup>() != null) {
			claimAllPopup.GetComponent<MailClaimAllPopup>().InitPage ();
			claimAllPopup.GetComponent<MailClaimAllPopup>().SetAllMailRewards(response, "rewards");
		}
		// Nothing is left to claim, so the claim-all button is hidden.
		button.gameObject.SetActive(false);
		RePositionMailList();
	}
	
	
	/// <summary>
	/// Uses _popupMailID as it stands when the response arrives; it is set just before the request.
	/// </summary>
	void OnMarkMailAsReadCallback(JSONNode response) {
		
		PlayerData data = MainGameController.RunningGame.playerInfo;
		
		if (data.MailList.ContainsKey(_popupMailID)) {
			data.MailList[_popupMailID].Read = true;
			data.MailList[_popupMailID].ExpiryTime = response ["expiry_time"].AsInt;
			
			setupMailData();
		}
		
		Utility.hideHalfLoadingIndicator();
	}

	/// <summary>
	/// Deleted or expired mails are left unbound.
	/// </summary>
	void MailCellUpdate(GameObject go, object data) {
		MailData md = (MailData) data;
		if(!md.Deleted && md.ExpiryTime > Utility.CurrentUnixTime(false)) {
			MailSelect item = go.GetComponent<MailSelect>();
			item.onMailClicked = mailClicked;
			if(item != null) {
				item.setMailData(md);
			}
			
			//GA - mail unread amount
			if (md.NewMail) {
				_newMailIDList.Add (md.MailID.ToString());
			}
		}
	}
	
	/// <summary>
	/// Mails already handled (claimed or read) sort after unhandled ones; otherwise newer
	/// CreateTime comes first, e.g. 200 before 100.
	/// </summary>
	int SortMailList(object a, object b) {
		MailData aData = (MailData)a;
		MailData bData = (MailData)b;
		
		if (aData.Claimed || aData.Read)
		{
			if ((bData.HasAttachment && !bData.Claimed) || (!bData.HasAttachment && !bData.Read))
			{
				return 1;
			}
		}
		
		if (bData.Claimed || bData.Read)
		{
			if ((aData.HasAttachment && !aData.Claimed) || (!aData.HasAttachment && !aData.Read))
			{
				return -1;
			}
		}
		
		if (aData.CreateTime > bData.CreateTime)
		{
			return -1;
		}
		else if (aData.CreateTime < bData.CreateTime)
		{
			return 1;
		}
		
		if (bData.CreateTime > aData.CreateTime)
		{
			return 1;
		}
		else if (bData.CreateTime < aData.CreateTime)
		{
			return -1;
		}
		
		return 0;
	}

	/// <summary>
	/// The pool must be initialised before setupMailData hands it data.
	/// </summary>
	public override void Start () {
		base.Start ();
		title = Localization.Get ("mail");
		
		resizeContentPanel (new RectOffset (0, 0, 182, 100), contentFitType.full);

		_scrollModule = this.GetComponent<UIScrollModule>();

		StartCoroutine(_scrollModule.initPool(6, MailCellUpdate, 1, 2));
		_scrollModule.AddScrollRect();
		
		setupMailData();
	}

	/// <summary>
	/// The popup is reused while it still exists; a destroyed one compares as null and is
	/// recreated.
	/// </summary>
	protected void mailClicked(MailSelect sender) {

		if (sender != null && !sender.GetMailData.Deleted && sender.GetMailData.ExpiryTime > Utility.CurrentUnixTime(false)) {
			
			if (!m_PopupObj){
				m_PopupObj = CommonMethod.ShowPopUpPage(mailPopup);
			}
			
			if (m_PopupObj.GetComponent<MailPopupPage>() != null){
				m_PopupObj.GetComponent<MailPopupPage>().SetupMailData(sender.GetMailData);
				m_PopupObj.GetComponent<MailPopupPage>().RefreshMailBox = setupMailData;
			}
			
			// Only mails without an attachment are marked read when they are opened.
			if (!sender.GetMailData.HasAttachment && !sender.GetMailData.Read) {
				
				Hashtable ht = new Hashtable();
				ht.Add("mail_id", sender.GetMailData.MailID);
				
				_popupMailID = sender.GetMailData.MailID;
				
				APIRequest.APICall (APIPath.MarkMailAsRead, NetworkHandler.HTTP_METHOD_POST, ht, OnMarkMailAsReadCallback, Utility.hideHalfLoadingIndicator);
			}
		}
	}

	/// <summary>
	/// Rebuilds the visible list, the claim-all button state and the new-mail ids from player data.
	/// </summary>
	public void setupMailData() {

		if (_newMailIDList == null) {
						_newMailIDList = new List<string>();
				}

		_newMailIDList.Clear ();
			
		PlayerData data = MainGameController.RunningGame.playerInfo;
		
		bool hasClaimableItem = false;

		var list = from key in data.MailList orderby key.Value.MailID descending select key;

		Dictionary<int, MailData> sortedData = list.ToDictionary(key => key.Key,
		                                   key => key.Value);
		
		List<object> mailDataList = new List<object> ();

		foreach (KeyValuePair<int, MailData> key in sortedData)
		{
			// The filter matches MailCellUpdate: deleted and expired mails are skipped.
			if (!key.Value.Deleted && key.Value.ExpiryTime > Utility.CurrentUnixTime(false)) {
				if (!hasClaimableItem && key.Value.HasAttachment && !key.Value.Claimed) {
					hasClaimableItem = true;
				}

				//GA - mail unread amount
				if (key.Value.NewMail) {
					_newMailIDList.Add (key.Value.MailID.ToString());
				}

				mailDataList.Add(key.Value);
			}
		}

		// The displayed order comes from SortMailList, whatever the earlier MailID ordering gave.
		mailDataList.Sort(SortMailList);

		_scrollModule.SetDataList(mailDataList);

		button.gameObject.SetActive(hasClaimableItem);
	}
	
	public override IEnumerator willAppear() {
		bgLoader.LoadTex ();
		
		return base.willAppear ();
	}
	
	public override void willDisappear (bool isPageIn = false, PageControllerBase nextPage = null)
	{
		base.willDisappear(nextPage, null);

		bgLoader.Unload ();
		
		// Sends the ids collected while the page was open, so the server clears their new flag; no
		// call is made when there are none.
		if (_newMailIDList.Count != 0)
		{
			Hashtable param = new Hashtable();
			param.Add("mail_id", _newMailIDList);
			
			APIRequest.APICall(APIPath.MarkMailUnNew, NetworkHandler.HTTP_METHOD_POST, param, ClearNewMail);
		}
	}
	
	public void RePositionMailList() {
		_scrollModule.RefreshList();
	}
	
	/// <summary>
	/// Claims at once, with no confirmation step.
	/// </summary>
	public void OnClaimAllMailsClick() {
		OnConfirmClaimAllClick();
	}
	
	public void OnConfirmClaimAllClick()
	{
		APIRequest.APICall(APIPath.ClaimAll, NetworkHandler.HTTP_METHOD_GET, null, ClaimAllMails);
	}	
}
