using GameEngine_Pet.Skill;
using System.Collections.Generic;

// when a move destroys enough blocks of one rune, blocks of another rune on the board turn into a given rune
public class BlockSwapTrigger : BlockDestroyTrigger
{
	int needValue, needBlock, changeValue, changeBlock, givenBlock, destroyed;

	public void SetAccept(int value, int block) { needValue = value; needBlock = block; }

	public void SetChange(int value, int block, int given) { changeValue = value; changeBlock = block; givenBlock = given; }

	public override void LetsDestroyBlocks(List<Block> stack, bool isTrigger = false)
	{
		List<Block> runes = core.SC_RunesInBoard(needBlock, false);
		foreach (Block b in stack) if (runes.Contains(b)) destroyed++;
	}

	public override void DestroyBlocksFinished()
	{
		if (isEffect && destroyed >= needValue)
		{
			List<Block> able = core.SC_RunesInBoard(changeBlock, false);
			able.RemoveAll(b => b == null || b.isTriggerred);
			ChangeBlocks(RandomBlocks(able, changeValue), core.SC_RuneSR(givenBlock));
			Fired();
		}
		destroyed = 0;
	}
}
