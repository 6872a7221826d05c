/*
 * Scales an ability buff by how many whole intervals of moves, rounds or waves have passed, and
 * prefixes its description with the interval.
 */
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	public class Buff2 : BuffAbility
	{
		public Buff2()
		{
			affectId = 9;
			isPositive = true;
		}

		/// <summary>
		/// Interval length, counted in the unit chosen by everyU.
		/// </summary>
		public int everyV;
		public SkillConditionUnit everyU;


		protected override float CalcVU(float v, int u, float factor)
		{
			var total = 1;
			var c = 0;
			switch (everyU)
			{
				case SkillConditionUnit.Move:
					c = (int) core.Mode.moveTotal;
					break;
				case SkillConditionUnit.Round:
					c = (int) core.Mode.roundTotal;
					break;
				case SkillConditionUnit.Wave:
					c = (int) core.Mode.wave;
					break;
			}
			// Integer division counts only whole intervals. With everyV 3 and 7 moves, total is 2,
			// so the base value is doubled. If everyU matches no case, c stays 0.
			total = c/everyV;
			if ( total < 0)
				return 0;
			return base.CalcVU(v, u, factor)*total;
		}

		public override string GetDescription()
		{
			var unit = string.Empty;
			switch (everyU)
			{
				case SkillConditionUnit.Move:
					unit = "次行動";
					break;
				case SkillConditionUnit.Round:
					unit = "回合";
					break;
				case SkillConditionUnit.Wave:
					unit = "波戰鬥";
					break;
			}

			return string.Format("每經過{0}{1}，{2}", everyV, unit, base.GetDescription());
		}
	}
}
