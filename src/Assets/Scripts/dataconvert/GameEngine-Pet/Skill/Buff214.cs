/*
 * Damage-up buff with no effect display. It counts destroy passes whose combo reaches needCombo
 * and calls ActiveBuff once that count reaches needTimes.
 */
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// 次一combo檢查時到達upCombo以上時觸發攻擊力增加v%。
	/// </summary>
	public class Buff214 : BuffAttackDamage.Up
	{
		public Buff214()
		{
			affectId = 9;
			isEffect = false;
			showOnDetail = false;
		}

		public bool reach;
		public int reachCount;

		public int needTimes = 1;
		public int needCombo = 1;

		public override void DestroyBlocksFinished()
		{
			base.DestroyBlocksFinished();
			if ((int) core.Mode.combo >= needCombo)
				reachCount++;
			if (reachCount >= needTimes)
				ActiveBuff();
		}
	}
}
