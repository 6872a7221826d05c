/*
 * Buffs that alter the board, either turning runes into another kind or locking random runes with
 * chains or rocks. Round triggers at each round end, and Attack triggers after the owner has taken
 * a set number of hits. Exchange does the work, and Attack converts accumulated hits into howMany
 * before calling it.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using GameEngine.Logic;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// 每回合或每被攻擊x次隨機n顆幻變n顆強化
	/// </summary>
	public class BuffBlockExchange : StatusLimit
	{
		public bool isSelf;
		public int howMany;
		public int blockFrom;
		public int blockTo;
		public bool isSpecial;
		public bool addChain;
		public bool addRock;
		public int lockTurn;

		public BuffBlockExchange()
		{
		}

		public void Exchange()
		{
			if (howMany > 0)
			{
				// In special mode, rune kind 99 is always read, and the value stays in blockFrom.
				if (isSpecial)
					blockFrom = 99;
				var blocks = core.SC_RunesInBoard(blockFrom);
				if (isSpecial)
				{
					var with = new List<Block>();
					var ss = 0;
					// Drains the list in random order, so the runes picked are a random sample
					// rather than board order.
					while (blocks.Count > 0)
					{
						ss = core._arcR.Next(blocks.Count);
						with.Add(blocks[ss]);
						blocks.RemoveAt(ss);
					}
					var ap = core.blocks.appendage;
					ss = 0;
					foreach (var b in with)
					{
						// Runes that already carry an appendage are skipped and not counted, so
						// fewer than howMany may be locked.
						if (!ap.HasBlock(b))
						{
							if (addChain)
								ap.LockByChain(b,lockTurn);
							else
							if (addRock)
								ap.LockByRock(b, lockTurn);
							if (++ss >= howMany)
								break;
						}
					}
				}
				else
				{
					var to = core.SC_RuneSR(blockTo);
					core.SC_RuneSwapAuto(pet, blocks, howMany, to);
				}
			}
		}

		public override string GetDescription()
		{
			var what = string.Empty;
			var ss = string.Empty;
			if (isSpecial)
			{
				what = "符文";
				if (addRock)
					ss = "石化符文";
				if (addChain)
					ss = "鎖鏈符文";
			}
			else
			{
				what = Block.GetRuneNameA(blockFrom);
				ss = Block.GetRuneNameB(blockTo);
			}
			return string.Format("{0}顆{1}轉變為{2}", howMany, what, ss);
		}
		public override string GetIcon()
		{
			return base.GetIcon() ?? "s3";
		}

		public class Attack : BuffBlockExchange
		{
			public int eachAttack;

			public int hitCount;

			public Attack()
			{
			}

			public override void AfterAttack(Pet attacker, Pet hitter, int damage)
			{
				base.AfterAttack(attacker, hitter, damage);
				if (hitter == pet)
					hitCount++;
			}
			public override void WhenMoveEnd()
			{
				base.WhenMoveEnd();
				// A non-positive interval turns the trigger off and keeps the division below from
				// running.
				if(eachAttack <= 0 ) return;
				// One rune for each full eachAttack hits. With 7 hits and eachAttack 3, howMany is
				// 2 and the leftover 1 carries to the next move.
				howMany = hitCount/eachAttack;
				Exchange();
				hitCount %= eachAttack;
			}

			public override string GetDescription()
			{
				var ss = string.Format("每被攻擊{0}次，", eachAttack);
				return ss + base.GetDescription();
			}
		}

		public class Round : BuffBlockExchange
		{
			public Round()
			{
			}

			public override void WhenRoundEnd()
			{
				base.WhenRoundEnd();
				Exchange();
			}

			public override string GetDescription()
			{
				return "每次行動開始，" + base.GetDescription();
			}
		}
	}
}
