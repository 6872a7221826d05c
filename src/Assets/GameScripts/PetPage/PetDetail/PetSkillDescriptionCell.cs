/*
 * Shows a skill's name in a cell and keeps the skill for later lookup through mySkillInfo.
 */
using UnityEngine;

public class PetSkillDescriptionCell : MonoBehaviour {

    //UI reference
    [SerializeField]
    protected UILabel lb_skillName;
    [SerializeField]
    protected UI2DSprite skillIcon;

    protected GameEngine_Pet.Classes.SkillInfo skillInfo;
    public GameEngine_Pet.Classes.SkillInfo mySkillInfo
    {
        get {return skillInfo;    }
    }

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// A non-null skill sets only the name and leaves the icon as it is. A null skill shows a
    /// placeholder and clears the icon, but skillInfo keeps the earlier skill, so mySkillInfo can
    /// still return it.
    /// </summary>
    public void SetupSkill(GameEngine_Pet.Classes.SkillInfo skill)
    {
        if (skill != null)
        {
            skillInfo = skill;
            lb_skillName.text = skill.Name;
        }
        else
        {
            lb_skillName.text = "無";

            skillIcon.sprite2D = null;
        }

    }



}
