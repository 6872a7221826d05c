/*
 * Shows one skill's icon, name, type title, level, description and either a cooldown or a
 * requirement caption, and can pass a tap on to a callback set by its owner. SetupSkillElement
 * first blanks the fields with ClearList, then refills them from a SkillInfo_v2.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using Common;

public class SkillElement : MonoBehaviour
{
    [SerializeField]
    protected PetSkillIcon m_SkillIcon = null;
    [SerializeField]
    protected UILabel m_LabelSkillName = null;
    [SerializeField]
    protected UILabel m_LabelSkillType = null;
    [SerializeField]
    protected UILabel m_LabelSkillDescription = null;
    public UILabel skillLevelLabel = null;
    public UILabel skillCDReduceType;
    public UILabel skillCDReduceValueLabel;
    public UILabel skillCDLabel;

    public Action showAllLevelSkillDetail;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

    public void SetupSkillElement(Skill.SkillInfo_v2 skillInfo, string title = null, bool isSkillConsum = false, bool cdGreen = false)
    {
        ClearList();

        m_SkillIcon.SetupIcon(skillInfo.IconId, 1, -1);

        var isActiveSkill = skillInfo.PetSkillType == Skill.SkillType.Active;

        // A null title falls back to the name derived from the skill type; callers can pass their
        // own localized title instead.
        if (title == null)
        {
            m_LabelSkillType.text = Converter.GetSkillTypeName(skillInfo.PetSkillType);
        }
        else
        {
            m_LabelSkillType.text = title;
        }

        // isSkillConsum swaps the cooldown label for the requirement value label and changes the
        // caption text to match.
        skillCDReduceValueLabel.gameObject.SetActive(isSkillConsum);
        skillCDLabel.gameObject.SetActive(!isSkillConsum);
        if (isSkillConsum)
        {
            skillCDReduceType.text = Localization.Get("godRequire") + ":";
        }
        else
        {
            skillCDReduceType.text = Localization.Get("countDown") + ":";
        }

        skillLevelLabel.text = skillInfo.lv.ToString();
        // The caption shows only for active skills, and only active skills write a number into
        // skillCDLabel.
        skillCDReduceType.gameObject.SetActive(isActiveSkill);
        if(!isActiveSkill){
            m_LabelSkillName.text = skillInfo.Name;
            m_LabelSkillDescription.text = skillInfo.Description.Trim();
        }else{
            m_LabelSkillName.text = skillInfo.Name;
            m_LabelSkillDescription.text = skillInfo.Description.Trim();
            skillCDLabel.text = skillInfo.cd.ToString();
        }
        
        // The colour is set on every call, green when cdGreen is true and brown otherwise, so a
        // reused element never keeps an old colour.
        skillCDLabel.color = cdGreen ? new Color32(0x09, 0x7C, 0x25, 0xff) : new Color32(0x65, 0x30, 0x03, 0xff);
    }

    public void ClearList()
    {
        m_SkillIcon.SetupIcon(string.Empty, 1, -1);
        m_LabelSkillName.text = string.Empty;
        m_LabelSkillType.text = string.Empty;
        m_LabelSkillDescription.text = string.Empty;
    }

    public void ShowSkillAllLevelDetail()
    {
        // Nothing happens when no owner has assigned the callback.
        if (showAllLevelSkillDetail != null)
        {
            showAllLevelSkillDetail();
        }
    }
}
