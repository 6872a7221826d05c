/*
 * Shows one mail in a popup with its title, body, sender, creation date and any attachments the
 * player data holds for its id, along with a claim or a delete button. Claim and delete each send
 * one POST carrying the mail id. A pending flag blocks further requests until a reply arrives.
 * Each reply updates the shared MailData, calls RefreshMailBox so the list can redraw, and then
 * closes the popup. SetupMailData must run before the buttons act, since both handlers need
 * m_MailData.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using LitJson;
using SimpleJSON;

public class MailPopupPage : PopupPageContainer
{
    public delegate void RefreshMailBoxDelegate();
    public RefreshMailBoxDelegate RefreshMailBox;
	
    [SerializeField] protected UILabel				m_Title;
    [SerializeField] protected UILabel				m_Content;
    [SerializeField] protected UILabel				m_Sender;
    [SerializeField] protected UILabel				m_CreateTime;
    [SerializeField] protected GameObject			m_AttachmentPref;
    [SerializeField] protected UIGrid				m_MainGrid;
    [SerializeField] protected UIButton				m_BtnClaim;
    [SerializeField] protected UIButton				m_BtnDelete;

    public UIScrollView rewardScrollView;

    private MailData                                m_MailData;
    /// <summary>
    /// Set before each request and cleared only in the two reply handlers here.
    /// </summary>
    private bool                                    _waitingResponse;

    private void ClaimMailCallback(JSONNode response)
    {
        _waitingResponse = false;

        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getOnce);

        if (m_MailData != null)
        {
            m_MailData.Claimed = true;
            m_MailData.NewMail = false;
            // The reply supplies the new expiry, which replaces the stored one.
            m_MailData.ExpiryTime = response["expiry_time"].AsInt;
        }

        RefreshBtnStates();

        if (RefreshMailBox != null)
        {
            RefreshMailBox();
        }

        PopupAlert.ShowAlertMessage(Localization.Get("success") + Localization.Get("collect"), 2, "FFFFFFFF", 10002);
		StartCoroutine(closePopup(true));
    }

    private void DeleteMailCallback(JSONNode response)
    {
        _waitingResponse = false;

        if (m_MailData != null)
        {
            m_MailData.Deleted = true;
            m_MailData.NewMail = false;
        }

        if (RefreshMailBox != null)
        {
            RefreshMailBox();
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        OnClose();
    }

    /// <summary>
    /// Exactly one button shows: claim while an attachment is unclaimed, delete otherwise (no
    /// attachment, or already claimed).
    /// </summary>
    private void RefreshBtnStates()
    {
        if (m_MailData != null)
        {
            m_BtnClaim.gameObject.SetActive(m_MailData.HasAttachment && !m_MailData.Claimed);
            m_BtnDelete.gameObject.SetActive(!m_MailData.HasAttachment || m_MailData.Claimed);
        }
    }

	protected void Start ()
	{
		base.Start();
	}

    protected void Update()
    {
        
    }

	public override void OnClose()
	{
		base.OnClose();
	}

    /* Event Listener */
    public void OnClaim()
    {
        // Claim is refused with the blocked sound when a request is pending, or when the mail is
        // missing, deleted, has an expiry no later than the current Unix time, has no attachment
        // or is already claimed.
        if (!_waitingResponse && m_MailData != null 
            && !m_MailData.Deleted
            && m_MailData.ExpiryTime > Utility.CurrentUnixTime()
            && m_MailData.HasAttachment 
            && !m_MailData.Claimed)
        {

            _waitingResponse = true;

            Hashtable argv = new Hashtable();
            argv.Add("mail_id",m_MailData.MailID);
            APIRequest.APICall(APIPath.ClaimMailReward, NetworkHandler.HTTP_METHOD_POST, argv,
                ClaimMailCallback, null
            );
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);

        }
    }

    public void OnDeleteClick()
    {
        // Delete follows the same rule as the delete button: only a mail without an attachment or
        // one already claimed.
        if (!_waitingResponse && m_MailData != null && (!m_MailData.HasAttachment || m_MailData.Claimed))
        {
            _waitingResponse = true;

            Hashtable argv = new Hashtable();
            argv.Add("mail_id",m_MailData.MailID);
            APIRequest.APICall(APIPath.DeleteMail, NetworkHandler.HTTP_METHOD_POST, argv, 
                DeleteMailCallback, null
            );
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
        }
    }

    /* Function */
    public void SetupMailData(MailData mailData)
    {
        TitleLabel.text = Localization.Get("mail");
        m_MailData = mailData;
        if (m_MailData != null)
        {
            m_Title.text = m_MailData.Title;
            m_Content.text = m_MailData.Content;
			m_Sender.text = Converter.GetGameSystemNameString(m_MailData.SenderID);
			m_CreateTime.text = Converter.UnixtimeToDate(m_MailData.CreateTime).Date.ToString("dd/MM/yyyy");

            RefreshBtnStates();

            PlayerData player = MainGameController.RunningGame.playerInfo;
            List<RewardData> rewards = null;

            // Attachments come from the player data keyed by mail id, not from the mail itself;
            // with no entry the grid is not touched before repositioning.
            if (player.MailAttachments.ContainsKey(m_MailData.MailID))
            {
                rewards = player.MailAttachments[m_MailData.MailID];

                foreach (Transform child in m_MainGrid.GetChildList())
                {
                    m_MainGrid.RemoveChild(child);
                }

                foreach (RewardData reward in rewards)
                {
                    GameObject attachment = (GameObject)Instantiate(m_AttachmentPref);
                    attachment.transform.parent = m_MainGrid.transform;
                    attachment.transform.localScale = new Vector3(0.7f,0.7f,0.7f);
                    RewardIconController reCon = attachment.GetComponent<RewardIconController>();
                    if (reCon != null)
                    {
                        reCon.petIcon.setDepth(10);
                        reCon.SetupRewardData(reward);
                    }
                }
            }

            m_MainGrid.Reposition();
            // Scrolls back to the start so the first attachment is in view.
            rewardScrollView.horizontalScrollBar.value = 0;
        }
    }
}
