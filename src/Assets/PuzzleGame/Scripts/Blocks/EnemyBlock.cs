using System.Collections.Generic;

// a block the enemy puts on the board: it fires when its countdown ends, breaks after enough hits
public class EnemyBlock : Block
{
	public delegate void EnemyBlockDelegate(EnemyBlock b);

	public EnemyBlockDelegate OnTriggerBlock, OnDestroyBlock, OnDestructBlock;
	public Dictionary<string, object> CustomInfo = new Dictionary<string, object>();
	public int AutoFireCD = -1;
	public int DestructiontLevel = 1;
	public DestructionType DestructionType;

	public void DecreaseCD()
	{
		if (AutoFireCD > 0) AutoFireCD--;
	}

	public void TriggerThisBlock()
	{
		_isTriggerring = true;
		AutoFireCD = -1;
		if (OnTriggerBlock != null) OnTriggerBlock(this);
	}

	public void DecreaseDestructionLevel()
	{
		DestructiontLevel--;
		if (OnDestructBlock != null) OnDestructBlock(this);
		if (DestructiontLevel <= 0) DestroyThisBlock();
	}

	public void DestroyThisBlock()
	{
		if (OnDestroyBlock != null) OnDestroyBlock(this);
	}
}
