namespace GameEngine_Pet.Skill
{
	// marks an enemy whose skill builds up over the round cycle before it is cast
	public class BuildUpSkill : StatusLimit
	{
	}
}
