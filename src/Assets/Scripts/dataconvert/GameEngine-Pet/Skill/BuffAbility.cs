/*
 * Stat buff family. Ability buffs return a v/u bonus for attack, max HP or recovery. Damage buffs
 * cover damage dealt and taken, optionally limited to one block type. Immunity and ailment markers
 * only supply text, and reflect, charging and ignore-reduction buffs round out the set. Each
 * getter returns just the extra amount, computed by CalcVU on the given base, or 0 when the buff
 * does not apply. Descriptions join a stat name, an increase or decrease word chosen from
 * isPositive and isNegative, and DescVU.
 */
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// whichAbility decides which of the three getters returns a nonzero bonus.
	/// </summary>
	public class BuffAbility : StatusLimit
	{
		public BuffAbility()
		{
			affectId = 9;
		}

		/// <summary>
		/// Value and unit handed to CalcVU and DescVU.
		/// </summary>
		public float v;
		public int u;

		public enum Which
		{
			Attack = 1,
			HP = 2,
			Recovery = 3,
		}
		/// <summary>
		/// Defaults to Attack, so GetHp and GetRecovery return 0 unless whichAbility is changed.
		/// </summary>
		public Which whichAbility = Which.Attack;

		/// <summary>
		/// Returns only the bonus, not the new stat. The block argument is ignored here and used by
		/// BuffAttack.
		/// </summary>
		public virtual float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			if (whichAbility == Which.Attack)
				return CalcVU(v, u, atk);
			return 0;
		}

		public virtual float GetHp( float hp)
		{
			if (whichAbility == Which.HP)
				return CalcVU(v, u, hp);
			return 0;
		}

		public virtual float GetRecovery(float heal)
		{
			if (whichAbility == Which.Recovery)
				return CalcVU(v, u, heal);
			return 0;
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
					what = "血量上限";
					break;
				case Which.Recovery:
					what = "回復力";
					break;
			}

			// If both flags are set, the decrease word wins because its check runs second. If
			// neither is set, no direction word appears.
			if (isPositive)
				ud = "增加";
			if (isNegative)
				ud = "減少";

			return what + ud + DescVU(v, u);
		}
	}

	/// <summary>
	/// Attack bonus limited to one block colour, where ANY_COLOR in block matches every colour.
	/// </summary>
	public class BuffAttack : BuffAbility
	{
		public BuffAttack()
		{
			whichAbility = Which.Attack;
		}

		public BlockType block = BlockType.ANY_COLOR;

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			var re = 0f;
			// Applies when the buff is unrestricted or the attack's block type equals block. A
			// restricted buff facing another colour returns 0.
			if (block == BlockType.ANY_COLOR || block == blk)
				re = CalcVU(v, u, atk);
			return re;
		}
	}

	/// <summary>
	/// Scales damage dealt, with typeOnly limiting it to one target block type. Up and Down only
	/// set the direction flags and the wording.
	/// </summary>
	public abstract class BuffAttackDamage : StatusLimit
	{
		protected BuffAttackDamage()
		{
			
		}

		public float v;
		public int u;

		public BlockType typeOnly = BlockType.ANY_COLOR;

		/// <summary>
		/// Returns the CalcVU amount for a matching type and 0 otherwise.
		/// </summary>
		public virtual float GetAttack(float damage, BlockType type = BlockType.ANY_COLOR)
		{
			if (typeOnly == BlockType.ANY_COLOR || typeOnly == type)
				return CalcVU(v, u, damage);
			return 0;
		}

		public override string GetDescription()
		{
			// When GetBlockName returns null or empty, the target prefix is left out.
			var about = Block.GetBlockName(typeOnly);
			if (!string.IsNullOrEmpty(about))
				about = "對" + about + "星靈";
			return about + "攻擊傷害";
		}
		public class Up : BuffAttackDamage
		{
			public Up()
			{
				isPositive = true;
				isNegative = false;
			}
			public override string GetDescription()
			{
				return base.GetDescription() + "增加" + DescVU(v, u);
			}
		}
		public class Down : BuffAttackDamage
		{
			public Down()
			{
				isPositive = false;
				isNegative = true;
			}
			public override string GetDescription()
			{
				return base.GetDescription() + "減少" + DescVU(v, u);
			}
		}
	}
	/// <summary>
	/// Mirrors BuffAttackDamage for damage the owner takes. Up is flagged negative and Down
	/// positive.
	/// </summary>
	public abstract class BuffSelfDamage : StatusLimit
	{
		protected BuffSelfDamage()
		{
			
		}

		public float v;
		public int u;

		public BlockType typeOnly = BlockType.ANY_COLOR;

		public virtual float GetAttack(float damage, BlockType type = BlockType.ANY_COLOR)
		{
			if (typeOnly == BlockType.ANY_COLOR || typeOnly == type)
				return CalcVU(v, u, damage);
			return 0;
		}

		public override string GetDescription()
		{
			// Unlike the dealt-damage variant, the block name is inserted without checking for
			// empty.
			var about = Block.GetBlockName(typeOnly);
			return "承受" + about + "傷害";
		}

		public class Up : BuffSelfDamage
		{
			public Up()
			{
				isPositive = false;
				isNegative = true;
			}
			public override string GetDescription()
			{
				return base.GetDescription() + "增加" + DescVU(v, u);
			}
		}
		public class Down : BuffSelfDamage
		{
			public Down()
			{
				isPositive = true;
				isNegative = false;
			}

			/// <summary>
			/// Adds the KizunaAffect DamageReduce boost to v before CalcVU when kizuna is open. The
			/// description still shows plain v.
			/// </summary>
			public override float GetAttack(float damage, BlockType type = BlockType.ANY_COLOR)
			{
				if (typeOnly == BlockType.ANY_COLOR || typeOnly == type)
				{
					float bonus = 0;
					if (pet.kizunaOpen || KizunaManager.Opened)
						bonus += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageReduce>(pet, v);
					return CalcVU(v + bonus, u, damage);
				}
				return 0;
			}
			public override string GetDescription()
			{
				return base.GetDescription() + "減少" + DescVU(v, u);
			}
		}
	}

	/// <summary>
	/// Immunity markers that set isPositive and return their text. Only Combo overrides a game
	/// hook.
	/// </summary>
	public abstract class BuffPositive : StatusLimit
	{
		public BuffPositive()
		{
			isPositive = true;
			
		}

		/// <summary>
		/// 不會中燒傷
		/// </summary>
		public class Burn : BuffPositive
		{
			public Burn()
			{
				
			}

			public override string GetDescription()
			{
				return "燒傷無效";
			}
		}

		/// <summary>
		/// 不會中毒
		/// </summary>
		public class Poison : BuffPositive
		{
			public Poison()
			{
				
			}

			public override string GetDescription()
			{
				return "中毒無效";
			}
		}

		public class Silence : BuffPositive
		{
			public Silence()
			{
				
			}
			public override string GetDescription()
			{
				return "技能封印無效";
			}
		}
		public class Corruption : BuffPositive
		{
			public Corruption()
			{
				
			}
			public override string GetDescription()
			{
				return "腐敗無效";
			}
		}
		/// <summary>
		/// 不會眩暈
		/// </summary>
		public class Sleep : BuffPositive
		{
			public Sleep()
			{
				
			}
			public override string GetDescription()
			{
				return "眩暈無效";
			}
		}
		/// <summary>
		/// 不會黑暗
		/// </summary>
		public class Darkness : BuffPositive
		{
			public Darkness()
			{
				
			}
			public override string GetDescription()
			{
				return "黑暗無效";
			}
		}
		public class Paralysis : BuffPositive
		{
			public Paralysis()
			{
				
			}
			public override string GetDescription()
			{
				return "麻痺無效";
			}
		}
		/// <summary>
		/// 免疫嘲諷
		/// </summary>
		public class Taunt : BuffPositive
		{
			public Taunt()
			{
			}

			public override string GetDescription()
			{
				return "嘲諷無效";
			}
		}
		/// <summary>
		/// 免疫重力
		/// </summary>
		public class Gravity : BuffPositive
		{
			public Gravity()
			{
			}

			public override string GetDescription()
			{
				return "重力無效";
			}
		}
		/// <summary>
		/// 死後依然不會死
		/// </summary>
		public class Death : BuffPositive
		{
			public Death()
			{
				
			}
			public override string GetDescription()
			{
				return "不死";
			}
		}
		public class Vampire : BuffPositive
		{
			/// <summary>
			/// Printed as-is before a percent sign in the description.
			/// </summary>
			public float percent = .1f;
			public Vampire()
			{
			}

			public override string GetDescription()
			{
				return string.Format("攻擊吸血{0}%", percent);
			}
		}
		public class Combo: BuffPositive
		{
			public int combo;
			public Combo()
			{
			}

			/// <summary>
			/// Cancels a hit on the owner when the round's highest combo is below combo. It zeroes
			/// damage through the ref parameter and shows the description as floating text.
			/// </summary>
			public override void BeforeAttack(Pet attacker, Pet hitter, ref int damage)
			{
				base.BeforeAttack(attacker, hitter, ref damage);
				if (hitter == pet)
				{
					var c = core.Mode.MaxComboInRound();
					// With combo 5, a round maximum of 4 zeroes the damage, while a maximum of 5
					// lets it through.
					if (c < combo)
					{
						damage = 0;
						core.displayBuffText(GetDescription(), pet, 0);
					}
				}
			}
			public override string GetDescription()
			{
				return string.Format("{0} Combo以下攻擊無效", combo);
			}
		}
	}

	/// <summary>
	/// Ailment markers that set isNegative and return the ailment name.
	/// </summary>
	public abstract class BuffNegative : StatusLimit
	{
		public BuffNegative()
		{
			isNegative = true;
		}

		/// <summary>
		/// 會受到燒傷
		/// </summary>
		public class Burn : BuffNegative
		{
			public Burn()
			{
				
			}
			public override string GetDescription()
			{
				return "燒傷";
			}
		}
		/// <summary>
		/// 會受到中毒
		/// </summary>
		public class Poison : BuffNegative
		{
			public Poison()
			{
				
			}

			public override string GetDescription()
			{
				return "中毒";
			}
		}
		public class Silence : BuffNegative
		{
			public Silence()
			{
				
			}
			public override string GetDescription()
			{
				return "技能封印";
			}
		}
		public class Corruption : BuffNegative
		{
			public Corruption()
			{
			}

			public override string GetDescription()
			{
				return "腐敗";
			}
		}
		public class Sleep : BuffNegative
		{
			public Sleep()
			{
			}
			public override string GetDescription()
			{
				return "眩暈";
			}
		}
		public class Darkness : BuffNegative
		{
			public Darkness()
			{
			}
			public override string GetDescription()
			{
				return "黑暗";
			}
		}
		public class Paralysis : BuffNegative
		{
			public Paralysis()
			{
			}

			public override string GetDescription()
			{
				return "麻痺";
			}
		}
		public class Taunt : BuffNegative
		{
			public Taunt()
			{
			}
			public override string GetDescription()
			{
				return "嘲諷";
			}

		}
		public class Gravity : BuffNegative
		{
			public Gravity()
			{
			}

			public override string GetDescription()
			{
				return "重力";
			}
		}
	}

	/// <summary>
	/// Marker buff that adds nothing beyond its description.
	/// </summary>
	public class BuffNoDebuff : StatusLimit
	{
		public BuffNoDebuff()
		{
		}
		public override string GetDescription()
		{
			return "無視減傷狀態";
		}
	}

	public class BuffDamageReflect : StatusLimit
	{
		public float v;
		public int u;

		public BuffDamageReflect()
		{
			
		}

		/// <summary>
		/// Reflected amount is CalcVU of the incoming damage, returned for the caller to apply.
		/// </summary>
		public float GetReflect(int damage)
		{
			return CalcVU(v, u, damage);
		}

		public override string GetDescription()
		{
			return "反射傷害" + DescVU(v,u);
		}
	}

	/// <summary>
	/// Sums damage taken and reports the total to the core after each move.
	/// </summary>
	public class BuffDamageCharger : StatusLimit
	{
		public int charger;
		public bool onlyMe = true;
		public BuffDamageCharger()
		{
		}

		public override void AfterAttack(Pet attacker, Pet victim, int damage)
		{
			base.AfterAttack(attacker, victim, damage);
			var get = false;
			// With onlyMe, only hits on the owner count. Otherwise hits on any player-side pet
			// count, but only when the owner is player-side too.
			get |= onlyMe && victim == pet;
			get |= !onlyMe && victim.IsPlayer && pet.IsPlayer;
			// Nothing in this class resets charger, so the running total is what gets reported.
			if (get)
				charger += damage;
		}

		public override void WhenMoveEnd()
		{
			base.WhenMoveEnd();
			if (charger > 0)
				core.SetPlayerAttackCharge(pet.PetData.SerialId, charger);
		}
	}

}
