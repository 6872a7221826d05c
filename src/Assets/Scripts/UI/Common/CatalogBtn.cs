/*
 * Holds the category id that one catalog menu button stands for.
 */
using UnityEngine;

public class CatalogBtn : MonoBehaviour {
    int m_CatID;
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
}
