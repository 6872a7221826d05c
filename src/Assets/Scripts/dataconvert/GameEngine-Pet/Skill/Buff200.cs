/*
 * Combo buff that, once the combo reaches eachCombo, computes a percentage from v and u and caps
 * it at upper.
 */
using System;
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// N combo以上攻擊力增加x%
	/// </summary>
	public class Buff202 : Status_Combo
	{
		public float v;
		public int u;
		/// <summary>
		/// 上限
		/// </summary>
		public int upper;

		public override void BuffCombo(int combo)
		{
			base.BuffCombo( combo);
			// Counts the full eachCombo groups in the combo.
			var times = combo/eachCombo;
			if (times > 0)
			{
				var attack = 0f;
				var percent = CalcVU(v, u, attack);
				if (percent.CompareTo(upper) > 0)
					percent = upper;
				attack *= percent;
			}
		}

		public override string GetDescription()
		{
			return base.GetDescription() + DescVU(v, u);
		}
	}
}
