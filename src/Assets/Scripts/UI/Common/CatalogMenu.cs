/*
 * Builds a scrollable menu of category buttons, one per catalog data item, each loading its image
 * from a file and storing its category ID. Start hooks the scroll view and centering callbacks:
 * dragging hides the current-category marker, and when a child is centered the marker reappears
 * with its render order reset and that button's ID is sent to OnCatChanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class CatalogMenu : MonoBehaviour
{
    
    public delegate void OnCategoryChangedDelegate(int CatID);
    public OnCategoryChangedDelegate OnCatChanged;

    [SerializeField]
    protected UIScrollView m_ScrollView;
    [SerializeField]
    protected UIGrid m_Grid;
    [SerializeField]
    protected CatalogBtn m_MenuBtnPref;
    [SerializeField]
    protected GameObject m_CurrentCat;
    [SerializeField]
    protected UICenterOnChild m_CenterOnChild;
    
    private bool _firstInit = true;
    

    void Start()
    {
        m_CenterOnChild.onCenter = OnCenterUpdate;
        m_ScrollView.onDragStarted = OnDragStart;
    }

    /// <summary>
    /// Clears the grid first, so each call replaces the buttons; a null list leaves it empty and
    /// skips recentering, though the scroll view is still reset.
    /// </summary>
    public void SetCatagoryList(List<CatalogData> DataList)
    {
        m_Grid.RemoveAllChild();
        
        if (DataList != null)
        {
            foreach (var item in DataList)
            {
                CatalogBtn item_btn = Object.Instantiate(m_MenuBtnPref) as CatalogBtn;
                item_btn.gameObject.transform.parent = m_Grid.transform;
                item_btn.gameObject.transform.localScale = Vector3.one;
                item_btn.gameObject.transform.localPosition = Vector3.zero;
                
                ImageFromFile image_texture = item_btn.GetComponent<ImageFromFile>();
                // For sprite name "fire" this gives "/summon/fire.png".
                image_texture.filePath = "/summon/" + item.SpriteName + ".png";
                image_texture.LoadTex();


                //添加数据
                item_btn.GetComponent<CatalogBtn>().CatID = item.CatID;
                
            }

            m_Grid.GetComponent<UICenterOnChild>().Recenter();
        }

        m_ScrollView.ResetScrollView();
    }

    public void ResetSliderSize()
    {
        m_ScrollView.UpdateChildSize();
    }

    void OnDragStart()
    {
        m_CurrentCat.SetActive(false);
    }

    void OnCenterUpdate(GameObject centeredObject )
    {
        m_CurrentCat.SetActive(true);

        Utility.ResetRenderOrder(m_CurrentCat, (int)Single_Depth.CATALOG_MENU, true);

        // Listeners are optional; with none, centering only updates the marker.
        if (OnCatChanged != null)
            OnCatChanged(centeredObject.GetComponent<CatalogBtn>().CatID);
    }

}
