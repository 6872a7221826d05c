/// <summary>
/// Plain data for one catalog entry: a category id and the image name that CatalogMenu turns into a
/// /summon/ PNG path.
/// </summary>
public class CatalogData
{
    private int m_CatID;
    private string m_SpriteName;

    public int CatID
    {
        get
        {
            return m_CatID;
        }
        set
        {
            m_CatID = value;
        }
    }

    public string SpriteName
    {
        get
        {
            return m_SpriteName;
        }
        set
        {
            m_SpriteName = value;
        }
    }
}
