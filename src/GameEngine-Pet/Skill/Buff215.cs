/*
 * Damage-up buff whose value grows with the needBlock blocks destroyed. Each need blocks add
 * extra, capped at extraLimit, and ActiveBuff runs again whenever the step count rises while still
 * below the cap.
 */
using System;
using System.Collections.Generic;
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	public class Buff215 : BuffAttackDamage.Up
	{
		public Buff215()
		{
			affectId = 9;
			v = 0;
			isEffect = false;
			showOnDetail = false;
		}

		public BlockType needBlock;

		public int destoyed;
		public float extra;
		public float extraLimit;
		public int boost;

		public int need = 1;

		public override void LetsDestroyBlocks(List<Block> _stackBlock, bool isTrigger = false)
		{
			base.LetsDestroyBlocks( _stackBlock, isTrigger);
			foreach (var b in _stackBlock)
			{
				if (b._type == (int)needBlock)
					destoyed++;
			}
		}

		public override void DestroyBlocksFinished()
		{
			base.DestroyBlocksFinished();
			var times = 0;
			if (need > 0)
				times = destoyed/need;
			showOnDetail = times > 0;
			v = times * extra;
			if (v.CompareTo(extraLimit) > 0)
				v = extraLimit;
			if (times > boost)
			{
				if (boost * extra < extraLimit)
				{
					readyDisplayed = false;
					ActiveBuff();
				}
			}
			boost = times;
		}
	}
}
