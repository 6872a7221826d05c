/*
 * Declares a Status_MaxCD subclass that has only an empty constructor.
 */
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	public class Buff208 : Status_MaxCD
	{
		public Buff208()
		{
		}
	}
}
