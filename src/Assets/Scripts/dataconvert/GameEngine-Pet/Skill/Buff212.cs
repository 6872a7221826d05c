/*
 * Combo heal that heals the owner by CalcVU of the stored heal, first adding the KizunaAffect
 * ComboHeal boost when the pet's kizuna or KizunaManager is open.
 */
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// 依屬性。目標每一combo回復原回復力的v%。
	/// </summary>
	public class Buff212 : Buff_EndHeal
	{
		public float v;
		public int u;

		public override void BuffCombo(int combo)
		{
			base.BuffCombo( combo);
			var heal1 = heal;
			if (pet.kizunaOpen || KizunaManager.Opened)
				heal1 += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.ComboHeal>(pet, heal1);
			Heal(pet, CalcVU(v, u, heal1));
		}
	}
}
