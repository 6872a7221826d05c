/*
 * Attack buff whose multiplier follows the owner's HP ratio. GetPercent reads HP from the player
 * pool, the enemy pool in PVP, or the pet itself. GetAttack then multiplies attack by v once for
 * each whole step of size each.
 */
using GameEngine.Logic;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// 攻擊力依自身HP變化，每幾%可*v%。
	/// </summary>
	public class Buff205 : BuffAbility
	{
		public Buff205()
		{
			whichAbility = Which.Attack;
			isPositive = true;
			affectId = 9;
		}
		public BuffAbility.Which baseAbility;

		public float each;

		protected float GetPercent(Which baseOn)
		{
			if (baseOn == Which.HP)
			{
				float cur = 0;
				float max = 1;

				if (pet.IsPlayer)
				{
					cur = core.Mode.GetPlayerHP();
					max = core.Mode.GetPlayerHPMax();
				}
				else
				if (core.IsPVPBattle)
				{
					cur = core.Mode.GetEnemyHP();
					max = core.Mode.GetEnemyHPMax();
				}
				else
				{
					cur = pet.GetHP();
					max = pet.GetMaxHP();
				}
				// Clamp01 keeps the ratio between 0 and 1. Any basis other than HP counts as full,
				// which is 1.
				return Mathf.Clamp01(cur/max);
			}
			return 1;
		}

		public override string GetDescription()
		{
			var what = string.Empty;
			var ud = string.Empty;
			switch (whichAbility)
			{
				case Which.Attack:
					what = "攻擊力";
					break;
				case Which.HP:
					what = "血量";
					break;
				case Which.Recovery:
					what = "回復力";
					break;
			}
			if (isPositive)
				ud = "增加";
			if (isNegative)
				ud = "減少";
			// The description uses the unfloored step count, so it can show a fraction.
			var ff = (GetPercent(baseAbility)*100)/each*v;
			return what + ud + DescVU(ff, u);
		}

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			// Steps are floored. At 57% HP with each 20, floor(57/20) is 2, so the result is
			// atk*v*2.
			var c = Mathf.Floor((GetPercent(baseAbility)*100)/each);
			return atk*v*c;
		}
	}
}
