/*
 * Positive attack buff that grows each round until the owner is hit. roundPass counts round ends,
 * and CalcVU multiplies v by it with the unit fixed at 1. A hit sets getHit, after which GetRemain
 * reports 0 instead of 99.
 */
using GameEngine.Logic;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff14 : BuffAbility
	{
		public Buff14()
		{
			affectId = 9;
			isPositive = true;
			hitAndRemove = true;
			getHit = false;
			u = 1;
		}

		public int roundPass;

		public bool getHit;

		public override string GetTurnRemain()
		{
			return string.Empty;
		}

		public override int GetRemain()
		{
			return getHit ? 0 : 99;
		}

		public override void WhenRoundEnd()
		{
			base.WhenRoundEnd();
			roundPass++;
		}

		public override void AfterAttack(Pet attacker, Pet hitter, int damage)
		{
			base.AfterAttack(attacker, hitter, damage);
			if(hitter == pet)
				getHit = true;
		}

		protected override float CalcVU(float v, int u, float factor)
		{
			// With v 5 after 3 round ends, CalcVU receives 15.
			return base.CalcVU(v*roundPass, 1, factor);
		}

		public override string GetDescription()
		{
			if(roundPass <= 0)
				return "每回合自身" + base.GetDescription();
			return string.Format("攻擊力增加{0}%", v*roundPass);
		}
	}
}
