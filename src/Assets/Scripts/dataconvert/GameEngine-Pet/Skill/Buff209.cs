/*
 * Attack buff that scales the base bonus by the count of distinct clans plus distinct properties
 * in the owner's team, recounted at each round end.
 */
using System.Collections.Generic;
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// 增加攻擊力每個族群或種類
	/// </summary>
	public class Buff209 : BuffAbility
	{
		public Buff209()
		{
			
		}

		public int clans;
		public int types;

		public override float GetAttack(float atk, BlockType blk = BlockType.ANY_COLOR)
		{
			return base.GetAttack( atk, blk)*(clans + types);
		}

		public override void WhenRoundEnd()
		{
			base.WhenRoundEnd();
			var teams = new List<Pet>(core.GetTeam(pet.IsPlayer, pet.IsEnemy, true));
			// These dictionaries act as sets, so a clan or property shared by several pets counts
			// once.
			var cc = new Dictionary<int, bool>();
			var tt = new Dictionary<int, bool>();
			foreach (var p in teams)
			{
				foreach (var clan in p.PetData.ClanList)
					cc[clan.ID] = true;
				tt[(int) p.GetProperty()] = true;
			}
			clans = cc.Count;
			types = tt.Count;
		}
	}
}
