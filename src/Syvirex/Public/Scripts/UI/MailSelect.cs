/*
 * Draws one row of the mail list from a MailData: a new mark, an expiry note, a type icon, the
 * title, the sender and read or claimed marks. Clicks are delayed by 0.2 seconds and guarded by
 * the shared Utility.IS_CLICKED flag, so only one row's click is handled at a time. The row that
 * set the flag clears it after the handler runs, or when the row is disabled while it still holds
 * the flag.
 */
using UnityEngine;
using System.Collections;


public class MailSelect : MonoBehaviour {

    public delegate void mailSelectClickedDelegate(MailSelect sender);
    public mailSelectClickedDelegate onMailClicked;

    [SerializeField]
    protected UILabel  m_LabelSender;
    [SerializeField]
    protected UILabel  m_LabelTitle;
    [SerializeField]
	protected UILabel  m_LabelExpriy;
    [SerializeField]
    protected UISprite m_MailIcon;
    [SerializeField]
    protected UISprite m_newIcon;

    [SerializeField]
    protected UISprite m_ReadIcon;
    [SerializeField]
    protected UISprite m_ClaimedIcon;

    private MailData     m_MailData;

    private void Start() { }

    private void Update() { }

    public MailData GetMailData
    {
        get
        {
            return m_MailData;
        }
    }

    public void setMailData(MailData mailData)
    {
        m_MailData = mailData;
        updateMaildata();
    }

    public void updateMaildata()
    {

        isNewMail = m_MailData != null ? m_MailData.NewMailCheck() : false;

        // An ExpiryTime of 0 shows no expiry note; otherwise the remaining time is turned into
        // days, and 0 days is written as "< 1" before the auto-delete text.
        if (m_MailData.ExpiryTime == 0)
        {
			setExpiryString(string.Empty);
        }
        else
        {
            int day = Converter.SecondsToDay(m_MailData.ExpiryTime - (int) Utility.CurrentUnixTime());
			setExpiryString(m_MailData != null ? (((day == 0)? "< 1 " : day + " ") + Localization.Get("mailAutoDelete")) : string.Empty);
        }

		setMailType = (MailData.MailType)m_MailData.Mailtype;
		setTitle (m_MailData != null ? m_MailData.Title :"No Title");
		
		setSender (Localization.Get ("mailSender")+": "+ Converter.GetGameSystemNameString (m_MailData != null ? m_MailData.SenderID : GameSystem.SYSTEM));

		// The read mark is only for mails without attachments and the claimed mark only for those
		// with one, so at most one of them shows.
		m_ReadIcon.gameObject.SetActive(!m_MailData.HasAttachment && m_MailData.Read);
        m_ClaimedIcon.gameObject.SetActive(m_MailData.HasAttachment && m_MailData.Claimed);

    }

    public bool isNewMail
    {
        get
        {
            return m_newIcon.isVisible;
        }
        set
        {
            m_newIcon.gameObject.SetActive(value);
        }
    }

    public MailData.MailType setMailType
    {
        set
        {
            // The sprite name is "Icon_" plus a suffix per type; a type not in the switch leaves
            // just "Icon_".
            string root = "Icon_";
            switch(value)
            {
                case MailData.MailType.System      : root += "Annoucement";
                    break;
                case MailData.MailType.Reward      : root += "Gift";
                    break;
                case MailData.MailType.Compensation: root += "Compensation";
                    break;
                case MailData.MailType.Shop        : root += "Shop";
                    break;                  
            }
            m_MailIcon.spriteName = root;
        }
    }

    public void setExpiryString(string expiryString)
    {
        m_LabelExpriy.text = expiryString;
    }

    public void setTitle(string title)
    {
        m_LabelTitle.text = title;
    }

    public void setSender(string sender)
    {
        m_LabelSender.text = sender;
    }

    /// <summary>
    /// Clicks reported for other rows are ignored.
    /// </summary>
    public void onMailClick(MailSelect sender)
    {
        if (sender == this)
        {
            StartCoroutine(DelayOnMailClicked(sender));
        }
    }


    /// <summary>
    /// True while this row holds the shared click flag, so OnDisable releases only a flag this row
    /// set.
    /// </summary>
    private bool _ownsClick;

    /// <summary>
    /// Deactivating the row's object stops its coroutines, so if that happens during the wait the
    /// flag is released here instead.
    /// </summary>
    void OnDisable()
    {
        if (_ownsClick)
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }

    private IEnumerator DelayOnMailClicked(MailSelect sender)
    {
        // Another row's click is pending or running, so this one is dropped.
        if (Utility.IS_CLICKED)
            yield break;

        Utility.IS_CLICKED = true;
        _ownsClick = true;

        yield return new WaitForSeconds(0.2f);

        // The finally clears the flag even if the handler throws, so later clicks are not blocked.
        try
        {
            if (onMailClicked != null)
            {
                onMailClicked(this);
            }
        }
        finally
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }
}
