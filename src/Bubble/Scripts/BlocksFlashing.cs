/*
 * Flashes every block of one colour on the BlockSystem board once per period, stepping through
 * red, blue, green and yellow. StartCycle arms the timer, Update flashes each time Time.time
 * reaches next, and StopCycle only clears the flag, so a restart resumes from the stored colour.
 */
using UnityEngine;
using System;

public class BlocksFlashing : MonoBehaviour
{
	public BlockSystem sys;
	
	public bool isCycle;
	public float next;
	public float period = 5f;

	public BlockType color = BlockType.COLOR_RED;

	void Start()
	{
	}

	void Update()
	{
		if (this.isCycle)
		{
			if (Time.time.CompareTo(this.next) >= 0)
			{
				this.next = Time.time + this.period;

				this.Flash(this.color);
				switch (this.color) 
				{
					case BlockType.COLOR_RED:    this.color = BlockType.COLOR_BLUE; break;
					case BlockType.COLOR_BLUE:   this.color = BlockType.COLOR_GREEN; break;
					case BlockType.COLOR_GREEN:  this.color = BlockType.COLOR_YELLOW; break;
					case BlockType.COLOR_YELLOW: this.color = BlockType.COLOR_RED; break;
					default: this.color = BlockType.COLOR_RED; break;
				}
			}
		}
	}

	public void StartCycle()
	{
		if (!this.isCycle && this.sys != null) 
		{
			this.isCycle = true;
			// The first flash comes one period after starting, not at once.
			this.next = Time.time + this.period;
		}
	}

	public void StopCycle()
	{
		this.isCycle = false;
	}

	public void Flash(BlockType block)
	{
		foreach (var b in this.sys.blocks)
			if (b != null && b._type == (int)block) this.Flash(b);
	}

	public void Flash(Block block)
	{
		block.Flash();
	}
}
