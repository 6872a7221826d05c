using System.Collections;

// the coop battle's mode; the host hands its animation settings to the others with each turn
public class BattleMode_Coop : BattleMode_LinkGame
{
    public bool skipPetSkillAni;

    public override IEnumerator StartSystem()
    {
        yield return StartCoroutine(base.StartSystem());
        skipPetSkillAni = Config.Notification_SKIP_PET_SKILL_ANI;
    }
}
