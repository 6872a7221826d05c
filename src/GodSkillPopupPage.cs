/*
 * Shows a god's skills as a grid of skill elements in a popup. SetSkillData first destroys the
 * elements left by an earlier call. It then builds at most two new ones from the prefab: one for
 * the first active skill when that list is not empty, and one for the solid passive skill when it
 * is present. Each element is wired to ShowSkillAllDetail, which opens a detail popup filled from
 * the god data kept by the last SetSkillData call, so that call must come before any element is
 * clicked.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using GameStruct;
using GameEngine_Pet;
using MiniJSON;

public class GodSkillPopupPage : PopupPageContainer
{
	[SerializeField]
	protected UIGrid m_MainGrid;
    [SerializeField]
    protected GameObject m_SkillElePref;

    /// <summary>
    /// Created lazily on the first SetSkillData call and emptied on every later one.
    /// </summary>
    private List<SkillElement> _eleList;
    private GodSerializedData _godData;

    private SkillElement createElement()
    {
        GameObject eleObj = GameObject.Instantiate(m_SkillElePref) as GameObject;
        return eleObj.GetComponent<SkillElement>();
    }

    /// <summary>
    /// Parents the element under the grid with the grid's scale, zeroes its position and records it
    /// so the next SetSkillData can destroy it.
    /// </summary>
    private void addElement(ref SkillElement element)
    {
        element.showAllLevelSkillDetail = this.ShowSkillAllDetail;
        element.transform.parent = this.m_MainGrid.transform;
        element.transform.localScale = this.m_MainGrid.transform.localScale;
        element.transform.localPosition = Vector3.zero;
        _eleList.Add(element);
    }

    protected  void Start()
    {
        base.Start();

        TitleLabel.text =Localization.Get("skill");
    }

    // Update 
    protected void Update()
    {

    }


    #region Override
    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }

    #endregion

    #region SetData
    
    public void SetSkillData(GodSerializedData godData)
    {
        this._godData = godData;

        if (_eleList == null)
        {
            _eleList = new List<SkillElement>();
        }
        foreach (SkillElement element in _eleList)
        {
            Destroy(element.gameObject);
        }
        // Destroy takes effect only at the end of the frame, so Clear is what drops the references
        // right away.
        _eleList.Clear();
        
        if (godData.ActiveSkills.Count > 0)
        {
            SkillElement ele = createElement();
            // Only the first active skill gets an element, even when there are several.
            ele.SetupSkillElement(godData.ActiveSkills[0],null,false,false);
            addElement(ref ele);
        }

        if (godData.SolidPassiveSkills != null)
        {
            SkillElement ele = createElement();
            ele.SetupSkillElement(godData.SolidPassiveSkills,null,false,false);
            addElement(ref ele);
        }
        
        // Lays out the newly parented children, which addElement left stacked at the zero
        // position.
        m_MainGrid.Reposition();
    }

    #endregion

    #region Pop Control

    public void ShowSkillAllDetail()
    {
        GameObject detailPopup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject, false);
        detailPopup.GetComponent<SkillDetailPopupPage>().SetGodData(this._godData);
    }

    #endregion
}
