/*
 * Shared heal routing for combo heal buffs, plus a buff that heals a share of max HP for every
 * eachCombo combos. Heal sends the amount to the player pool, to the enemy team in PVP, or to a
 * single pet.
 */
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	public abstract class Buff_EndHeal : Status_Combo
	{
		public float heal;

		protected Buff_EndHeal()
		{
		}

		// the heal held back until the round cycle ends
		public void BuffRemainRound(int round) { if (heal > 0f) Heal(pet, heal); }

		protected void Heal(Pet pet, float heal)
		{
			if (pet.IsPlayer)
				core.healOnPlayer(heal, pet);
			else
			if (core.IsPVPBattle)
				core.healOnEnemyTeam(heal);
			else
				core.healOnPet(heal, pet, true);
		}
	}

	/// <summary>
	/// 每N個combo回復目標v%血量
	/// </summary>
	public class Buff52 : Buff_EndHeal
	{
		public float v;
		public int u;

		public override void BuffCombo(int combo)
		{
			base.BuffCombo( combo);
			var times = combo/eachCombo;
			if (times > 0)
			{
				var player = pet.IsPlayer;
				var hpMax = player ? core.Mode.GetPlayerHPMax() : core.Mode.GetEnemyHPMax();
				heal = CalcVU(v, u, hpMax);
				if (pet.kizunaOpen || KizunaManager.Opened)
					heal += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.ComboHeal>(pet, heal);
				Heal(pet, heal);
				heal = 0f;
			}
		}

		public override string GetDescription()
		{
			return string.Format("每{0}combo，回復總血量{1}。", eachCombo, DescVU(v, u));
		}

		public override string GetIcon()
		{
			return base.GetIcon() ?? "s3";
		}
	}
}
