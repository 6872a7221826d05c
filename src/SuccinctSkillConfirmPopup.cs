/*
 * Confirmation popup for a pet skill action in a given ReplayerSkillMode. setupConfirmInfo stores
 * the skill and mode, shows the stone amount, type sprite and skill details, and sets the confirm
 * label by mode. confirmClicked hands the stored skill and mode to onConfirmed when it is set,
 * then closes.
 */
using UnityEngine;
using SimpleJSON;
using GameStruct;

public class SuccinctSkillConfirmPopup : PopupPageContainer
{
    /// <summary>
    /// Receives the same skill and mode that were passed to setupConfirmInfo.
    /// </summary>
    public delegate void ConfirmDelegate(GameEngine_Pet.Skill.SkillInfo_v2 skillData, PetPotentialPopup.ReplayerSkillMode mode);
    public ConfirmDelegate onConfirmed;

    [SerializeField] protected UILabel lb_question;
    [SerializeField] protected UILabel lb_stoneTitle;
    [SerializeField] protected UILabel lb_stoneAmount;
    [SerializeField] protected UILabel lb_close;
    [SerializeField] protected UILabel lb_confirm;

    [SerializeField] protected PetPotentialSkillContainer skillInfo;

    [SerializeField] protected UIButton btn_close;
    [SerializeField] protected UIButton btn_confirm;

    [SerializeField] protected UISprite skillTypeSprite;

    protected GameEngine_Pet.Skill.SkillInfo_v2 skillData;
    protected PetPotentialPopup.ReplayerSkillMode mode;

    // Use this for initialization
    void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();
    }

    public void setupConfirmInfo(GameEngine_Pet.Skill.SkillInfo_v2 skillData, int stoneAmount, PetPotentialPopup.ReplayerSkillMode mode, string skillTypeSpriteName)
    {
        this.skillData = skillData;
        this.mode = mode;
        lb_stoneAmount.text = stoneAmount.ToString();
        skillTypeSprite.spriteName = skillTypeSpriteName;
        
        this.skillInfo.importSkill(skillData);


        // Only ValueOnly and WholeSkill set the confirm label; any other mode leaves its previous
        // text.
        if(mode == PetPotentialPopup.ReplayerSkillMode.ValueOnly)
        {
            this.lb_confirm.text = "數值洗煉";
        }
        else if (mode == PetPotentialPopup.ReplayerSkillMode.WholeSkill)
        {
            this.lb_confirm.text = "完全洗煉";
        }

    }

    #region Button Control
    public void confirmClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
        // With no listener the popup just closes and nothing is applied.
        if(onConfirmed != null)
        {
            onConfirmed(skillData,mode);
        }
        this.OnClose();
    }


    #endregion
}
