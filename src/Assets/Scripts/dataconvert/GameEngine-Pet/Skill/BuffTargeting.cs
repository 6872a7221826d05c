/*
 * Buffs that rewrite the owner's target list in place when targets are renewed. FirstTarget moves
 * its ids to the front, and ForceTarget replaces the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine.Logic;

namespace GameEngine_Pet.Skill
{
	public class BuffTargeting : StatusLimit
	{
		public bool enemySide = true;

		public BuffTargeting()
		{
		}

		protected List<int> GetList()
		{
			// Returns the pet's own list object, so overrides change it directly.
			if(enemySide)
				return pet.enSide;
			return pet.mySide;
		}

		public virtual void WhenRenewTargets()
		{

		}

		/// <summary>
		/// 修改目標及順序
		/// </summary>
		public class FirstTarget : BuffTargeting
		{
			public List<int> first = new List<int>();

			public FirstTarget()
			{
			}

			public override void WhenRenewTargets()
			{
				base.WhenRenewTargets();
				var list = GetList();
				// Removing before inserting keeps each id once. The list [3,1,2] with first [2]
				// becomes [2,3,1].
				list.RemoveAll(i => first.Contains(i));
				list.InsertRange(0, first);
			}
		}

		/// <summary>
		/// 強制修改目標
		/// </summary>
		public class ForceTarget : BuffTargeting
		{
			public List<int> targets = new List<int>();

			public ForceTarget()
			{
				
			}

			public override void WhenRenewTargets()
			{
				base.WhenRenewTargets();
				var list = GetList();
				list.Clear();
				list.AddRange(targets);
			}
		}
	}
}
