/*
 * Declares an ability buff that adds nothing beyond an empty constructor.
 */
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	public class Buff207 : BuffAbility
	{
		public Buff207()
		{
			
		}
	}
}
