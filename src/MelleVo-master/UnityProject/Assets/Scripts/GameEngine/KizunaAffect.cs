/*
 * FromID turns a bond affect id from 1 to 11 into a new AffectSkill subclass and stamps the id on
 * it; any other id gives null. The subclasses differ only in their description format and in
 * whether their boost is flat. GetDesc fills a bond's first value into that format. GetBoost<T>
 * adds up a skill's bond boosts over the pet's battle bonds whose affect is a T.
 */
using System.Collections.Generic;

// what a pet's bond (kizuna) gives in battle; the skill boosts are read where the skill takes effect
[System.Serializable]
public abstract class KizunaAffect
{
	public int id;

	public virtual void AffectTo(Pet pet, List<float> value) { }

	public abstract string GetDesc(List<float> value);

	/// <summary>
	/// Each call builds a new object. FromID(8) gives a SwapBlockCount with id 8, while FromID(0)
	/// or FromID(12) gives null with no id set, so callers must check.
	/// </summary>
	public static KizunaAffect FromID(int id)
	{
		KizunaAffect affect = null;
		switch (id)
		{
			case 1: affect = new AffectSkill.AttackUp(); break;
			case 2: affect = new AffectSkill.DamageUp(); break;
			case 3: affect = new AffectSkill.DamageReduce(); break;
			case 4: affect = new AffectSkill.DefenceAttack(); break;
			case 5: affect = new AffectSkill.Heal(); break;
			case 6: affect = new AffectSkill.ComboHeal(); break;
			case 7: affect = new AffectSkill.DamageLimit(); break;
			case 8: affect = new AffectSkill.SwapBlockCount(); break;
			case 9: affect = new AffectSkill.ExtraMove(); break;
			case 10: affect = new AffectSkill.RemoveNegative(); break;
			case 11: affect = new AffectSkill.BuffTiming(); break;
		}
		if (affect != null) affect.id = id;
		return affect;
	}

	public abstract class AffectSkill : KizunaAffect
	{
		protected abstract string Format { get; }
		// a flat boost adds its value; the others add a percent of the skill's own value
		protected virtual bool Flat { get { return false; } }

		/// <summary>
		/// Only value[0] is shown, and an empty list shows 0: a DamageUp with [15] reads 15%, and
		/// one with [] reads 0%.
		/// </summary>
		public override string GetDesc(List<float> value) { return string.Format(Format, value.Count > 0 ? value[0] : 0f); }

		public static float GetBoost<T>(Pet pet, float value) where T : AffectSkill
		{
			float boost = 0f;
			if (pet == null) return boost;
			foreach (Kizuna.Battle k in pet.kizuna)
			{
				AffectSkill affect = k.affect as T;
				// With a skill value of 200 and DamageUp bonds of [10] and [5], the boost is 20 +
				// 10 = 30. An ExtraMove bond of [1] adds 1 whatever the value. Bonds with no
				// values are skipped.
				if (affect != null && k.value.Count > 0) boost += affect.Flat ? k.value[0] : value * k.value[0] / 100f;
			}
			return boost;
		}

		public class AttackUp : AffectSkill { protected override string Format { get { return "技能攻擊提升{0}%"; } } }
		public class DamageUp : AffectSkill { protected override string Format { get { return "技能傷害提升{0}%"; } } }
		public class DamageReduce : AffectSkill { protected override string Format { get { return "技能減傷提升{0}%"; } } }
		public class DefenceAttack : AffectSkill { protected override string Format { get { return "技能反擊提升{0}%"; } } }
		public class Heal : AffectSkill { protected override string Format { get { return "技能回復提升{0}%"; } } }
		public class ComboHeal : AffectSkill { protected override string Format { get { return "連擊回復提升{0}%"; } } }
		public class DamageLimit : AffectSkill { protected override string Format { get { return "傷害上限提升{0}%"; } } }
		public class SwapBlockCount : AffectSkill { protected override bool Flat { get { return true; } } protected override string Format { get { return "轉換符文數+{0}"; } } }
		public class ExtraMove : AffectSkill { protected override bool Flat { get { return true; } } protected override string Format { get { return "額外步數+{0}"; } } }
		public class RemoveNegative : AffectSkill { protected override bool Flat { get { return true; } } protected override string Format { get { return "解除負面狀態數+{0}"; } } }
		public class BuffTiming : AffectSkill { protected override bool Flat { get { return true; } } protected override string Format { get { return "狀態持續+{0}"; } } }
	}
}
