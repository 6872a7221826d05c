// The coop battle's mode: a link game whose pets' and gods' skill animations may be skipped, as the room agreed.
public class BattleMode_Coop : BattleMode_LinkGame
{
	public bool skipPetSkillAni;
}
