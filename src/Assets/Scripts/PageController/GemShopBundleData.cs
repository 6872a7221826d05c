/*
 * Read-only record for one shop bundle: id, name, price, message, bundle kind, hot-item flag and
 * reward list. The constructor fixes all values except the rewards, which can be changed through
 * the list that RewardList returns.
 */
using System.Collections.Generic;

public class GemShopBundleData
{
    public enum BundleType
    {
        Gem,
        LoginGem,
        Packge,
    }

    private BundleType type;
    private bool m_IsHotItem;
    private int m_ID;
    private string m_Name;
    private float m_Price;
    private string m_Message;
    private bool m_IsFirstBuy;
    /// <summary>
    /// Created together with the object, so RewardList is never null.
    /// </summary>
    private List<RewardData> m_RewardList = new List<RewardData>();

    /// <summary>
    /// The parameters share the fields' names, so the assignments need this. to reach the fields.
    /// </summary>
    public GemShopBundleData(int m_ID, string m_Name, float m_Price, string m_Message, BundleType type, bool m_IsHotItem)
    {
        this.m_ID = m_ID;
        this.m_Name = m_Name;
        this.m_Price = m_Price;
        this.m_Message = m_Message;
        this.type = type;
        this.m_IsHotItem = m_IsHotItem;
    }

    public int ID
    {
        get { return m_ID; }
    }

    public string Name
    {
        get { return m_Name; }
    }

    public float Price
    {
        get { return m_Price; }
    }

    public string Message
    {
        get { return m_Message; }
    }

    public BundleType Type
    {
        get { return type; }
    }

    public List<RewardData> RewardList
    {
        get { return m_RewardList; }
    }

    public bool IsHotItem
    {
        get { return m_IsHotItem; }
    }

    public bool IsFirstBuy
    {
        get { return m_IsFirstBuy; }
    }
}
