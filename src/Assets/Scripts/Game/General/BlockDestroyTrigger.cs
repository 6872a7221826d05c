using GameEngine_Pet.Skill;
using System.Collections.Generic;

// a rule on the board (not on a pet) that reacts to the blocks a move destroys
public abstract class BlockDestroyTrigger : StatusLimit
{
	public bool once;

	// a trigger that may fire only once ends after firing
	protected void Fired()
	{
		if (once) SetRemain(0);
	}

	protected List<Block> RandomBlocks(List<Block> able, int count)
	{
		List<Block> pick = new List<Block>();
		while (pick.Count < count && able.Count > 0)
		{
			int i = core._arcR.Next(able.Count, string.Empty);
			pick.Add(able[i]);
			able.RemoveAt(i);
		}
		return pick;
	}

	protected void ChangeBlocks(List<Block> blocks, BlockType type)
	{
		foreach (Block b in blocks)
		{
			if ((int)type > 200) core.replaceWithSpecialBlockType(type, b, true);
			else core.replaceWithBlock(core.pushNewColorBlock((int)type, false), b, true);
		}
	}
}
