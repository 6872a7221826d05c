/*
 * Holds one star row: its id, the star-spirit amounts for star-up and for summoning, an ability
 * addition and the IsSolidSkillOpen flag. Values come either from JSON or from explicit arguments,
 * and Clone rebuilds through the argument constructor.
 */
using SimpleJSON;

public class PetStarData
{
	public int ID
	{
		get;
		protected set;
	}

	public SecretInt StarSoul_needed = (SecretInt)10;

	public bool IsSolidSkillOpen
	{
		get;
		private set;
	}

	public SecretFloat AbilityAddition = (SecretFloat)0f;

	public SecretInt Summon_star_spirit_need = (SecretInt)10;

	public PetStarData(JSONNode node)
	{
		ID = node["id"].AsInt;
		StarSoul_needed.Value = node["star_spirit_need"].AsInt;
		Summon_star_spirit_need.Value = node["summon_star_spirit_need"].AsInt;
		AbilityAddition.Value = node["ability_addition"].AsFloat;
		// Any nonzero value sets the flag, not only 1.
		IsSolidSkillOpen = ((node["solid_passive_open"].AsInt == 0) ? false : true);
	}

	public PetStarData(int id, int starSoul_needed, int summon_star_spirit_need, float abilityAddition)
	{
		ID = id;
		StarSoul_needed.Value = starSoul_needed;
		Summon_star_spirit_need.Value = summon_star_spirit_need;
		AbilityAddition.Value = abilityAddition;
	}

	public PetStarData Clone()
	{
		// The argument constructor never sets IsSolidSkillOpen, so the initializer copies it;
		// without it the clone would always report false.
		return new PetStarData(ID, (int)StarSoul_needed, (int)Summon_star_spirit_need, (float)AbilityAddition)
		{
			IsSolidSkillOpen = IsSolidSkillOpen
		};
	}
}
