/*
 * Holds one mail entry read from a SimpleJSON node and exposes it through properties, some of
 * which the client can change afterwards. NewMailCheck combines several of these flags to decide
 * whether the mail still counts as new.
 */
using SimpleJSON;
public class MailData
{
    /// <summary>
    /// Named mail kinds; the parsed mail_type is kept as a plain int, not converted to this enum.
    /// </summary>
    public enum MailType : int
    {
        System = 0,
        Reward = 1,
        Compensation = 2,
        Shop = 3
    }

	protected int m_MailID;

    protected int m_SettingID;
    protected GameSystem m_SystemID;
	protected string m_Title;
	protected string m_Content;
    protected bool m_IsNew;
    protected int m_MailType;

    protected int m_ExpiryTime;
    protected int m_CreateTime;

	protected bool m_Claimed;
	protected bool m_HasAttachment;
	protected bool m_Deleted;
	protected bool m_Read;

	/// <summary>
	/// A null node leaves every field at its default: zero, false and null strings.
	/// </summary>
	public MailData( JSONNode mailDataNode = null )
	{
		if( mailDataNode != null )
		{
			m_MailID = mailDataNode["mail_id"].AsInt;

            m_SettingID = mailDataNode["setting_id"].AsInt;
            // The number is cast straight to GameSystem, so a value outside the enum's named
            // members is kept as is.
            m_SystemID = (GameSystem)mailDataNode["system"].AsInt;

			m_Title = mailDataNode["title"].Value;
			m_Content = mailDataNode["content"].Value;

            m_MailType = mailDataNode["mail_type"].AsInt;
            // Flags arrive as numbers; any non-zero value reads as true.
            m_IsNew = mailDataNode["new_mail"].AsInt != 0;

			m_ExpiryTime = mailDataNode["expiry_time"].AsInt;
			m_CreateTime = mailDataNode["create_time"].AsInt;

			m_Claimed = mailDataNode["claimed"].AsInt != 0;
			m_Deleted = mailDataNode["deleted"].AsInt != 0;

			m_HasAttachment = mailDataNode["has_attachment"].AsInt != 0;
			m_Read = mailDataNode["is_read"].AsInt != 0;
		}
	}

    public int MailID
    {
        get
        {
            return m_MailID;
        }
    }

	public string Content 
	{
		get {
			return m_Content;
		}
	}

	public string Title
	{
		get{
			return m_Title;
		}
	}

	public int Mailtype 
	{
		get
		{
			return this.m_MailType;
		}
	}

    public GameSystem SenderID
    {
        get
        {
            return this.m_SystemID;
        }
    }

	public int ExpiryTime
	{
		get
		{
			return this.m_ExpiryTime;
		}
		set
		{
			this.m_ExpiryTime = value;
		}
	}

	public int CreateTime
	{
		get
		{
			return this.m_CreateTime;
		}
	}

    public bool NewMail
    {
        get
        {
            return this.m_IsNew;
        }
        set
        {
            this.m_IsNew = value;
        }
    }

	public bool Claimed
	{
		get {
			return this.m_Claimed;
		}
		set {
			this.m_Claimed = value;
		}
	}

	public bool Deleted
	{
		get
		{
			return this.m_Deleted;
		}
		set
		{
			this.m_Deleted = value;
		}
	}

	public bool HasAttachment
	{
		get
		{
			return this.m_HasAttachment;
		}
	}

	public bool Read
	{
		get
		{
			return this.m_Read;
		}
		set
		{
			this.m_Read = value;
		}
	}

    /// <summary>
    /// True only if the mail is marked new, is unread, and does not have an attachment that was
    /// already claimed; a new unread mail with an unclaimed attachment counts, and claiming the
    /// attachment stops it counting.
    /// </summary>
    public bool NewMailCheck()
    {
        if (!NewMail)   { return false; }

        if (this.m_HasAttachment && this.Claimed)    { return false; }
        if (this.Read)  { return false; }

        return true;
    }
}
