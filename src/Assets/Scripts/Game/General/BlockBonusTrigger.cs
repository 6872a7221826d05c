using GameEngine_Pet.Skill;
using System.Collections.Generic;

// when a move reaches the combo count, bonus blocks of a rune drop onto the board
public class BlockBonusTrigger : BlockDestroyTrigger
{
	public int combo, bonus, r;

	public override void DestroyBlocksFinished()
	{
		if (isEffect && (int)core.Mode.combo >= combo)
		{
			List<Block> able = core.SC_RunesInBoard(5, false);
			able.RemoveAll(b => b == null || b.isTriggerred);
			ChangeBlocks(RandomBlocks(able, bonus), core.SC_RuneSR(r));
			Fired();
		}
	}
}
