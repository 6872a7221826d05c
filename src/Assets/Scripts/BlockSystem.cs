/*
 * Keeps a 7-by-5 grid of blocks, maps grid cells to screen positions and hands out random sets of
 * basic or special blocks. Start must run before the position lookups, since it builds the
 * position table and takes the random source from the game core. Grouping labels cells that are
 * linked through same-type neighbours.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class BlockSystem : MonoBehaviour
{
	public GameSystem_LinkMatch core;
	public Block[,] blocks = new Block[7, 5];
	internal RandomTable rand;
	internal BlocksFlashing flashing;
	public BlockAppendage appendage;
	public Vector2[,] position; 
	public Vector2 upOffset = new Vector2(0, 96);
	[HideInInspector]
	public int[,] grouping = new int[7, 5];
	[HideInInspector]
	public int groupMax;

	public Block this[int x, int y]
	{
		get { return blocks[x, y]; }
		set { blocks[x, y] = value; }
	}

	void Start()
	{
		this.rand = this.core._arcR;

		// Odd columns take their row heights from h instead of y, which gives the staggered hex
		// layout.
		var x = new float[]{-253f,-167f,-82f,3f,88f,173f,258f};
		var y = new float[]{-154.5f, -242.5f, -330.5f, -419f, -507};
		var h = new float[]{-110f, -198f, -286.5f, -374.5f, -463f};
		position = new Vector2[7, 5];

		for (int py = 0; py < 5; py++) 
			for (int px = 0; px < 7; px++) 
		{
			this.position[px, py] = new Vector2(x[px], ( ( px & 1 ) == 0 ? y[py] : h[py] ) );
		}

		// Adds a BlocksFlashing component only if the object lacks one, then points it back at
		// this system.
		this.flashing = NGUITools.AddMissingComponent<BlocksFlashing>(this.gameObject);
		this.flashing.sys = this;
	}

	public Vector2 GetPosition(int x, int y)
	{
		// Cells outside the 7-by-5 grid yield Vector2.zero instead of throwing.
		if (x >= 7 || x < 0) return Vector2.zero;
		if (y >= 5 || y < 0) return Vector2.zero;
		return this.position[x, y];
	}

	public Vector2 GetStartPosition(int x)
	{
		if (x >= 7 || x < 0) return Vector2.zero;
		// The spawn point for a column is its top cell lifted by upOffset.
		return this.position[x, 0] + this.upOffset;
	}

	public Block GetBasic()
	{
		return GetBlock(false);
	}

	public Block GetSpecial()
	{
		return GetBlock(true);
	}


	public List<Block> GetBasic(int requestCount, bool shuffle = true)
	{
		return GetBlocks(false, requestCount, shuffle);
	}

	public List<Block> GetSpecial(int requestCount, bool shuffle = true)
	{
		return GetBlocks(true, requestCount, shuffle);
	}

	private Block GetBlock(bool isSpecial)
	{
		// A limit of 35 equals the grid's cell count, so every matching block is kept.
		var blocks = GetBlocks(isSpecial, 35, false);

		if (blocks.Count > 0) 
		{
			if (blocks.Count == 1) return blocks[0];
			return blocks[rand.Next(blocks.Count, string.Empty)];
		}
		// Returns null when no block of the requested kind is on the board.
		return null;
	}

	private List<Block> GetBlocks(bool isSpecial, int requestCount, bool shuffle)
	{
		var blocks = new List<Block>();
		foreach (var b in this.blocks)
			if (b != null && (isSpecial ? b.isSpecialBlock() : b.isBaseBlock())) blocks.Add(b);
		
		// shuffle
		if (shuffle)
		for (int i = blocks.Count - 1; i >= 1; i--)
		{
			// Walks from the last element down, swapping each with an index drawn from rand with i
			// as the bound.
			int j = rand.Next(i, string.Empty);
			Block temp = blocks[j];
			blocks[j] = blocks[i];
			blocks[i] = temp;
		}

		// check count
		if (blocks.Count > requestCount)
			blocks.RemoveRange(requestCount, blocks.Count - requestCount);

		return blocks;
	}



	

	public void Grouping()
	{
		// Each cell starts as its own group, labelled by row-major index, so cell (2,1) gets 9.
		for(int y=0;y<5;y++) for(int x=0;x<7;x++) this.grouping[x, y] = y*7 + x;

		this.groupMax = 0;

		Func<int, int, int, int, int> combineGroup = (x1, y1, x2, y2) =>
		{
			int g1 = grouping[x1, y1];
			int g2 = grouping[x2, y2];
			// Both cells take the smaller label, so linked cells share their lowest index.
			return grouping[x2, y2] = grouping[x1, y1] = Mathf.Min(g1, g2);
		};

		for (int y = 0; y < 5; y++)
		for (int x = 0; x < 7; x++)
		{
			var b = this.blocks[x, y];
			if(b != null && b.isBaseBlock()) 
			{
				int type = b._type;

				// Neighbour lookups return null past the board edge, which is checked before
				// indexing.
				var coor = b.posHex;

				var u = coor.Up();
				var d = coor.Down();
				var lu = coor.LeftUp();
				var ld = coor.LeftDown();
				var ru = coor.RightUp();
				var rd = coor.RightDown();

				
				if(u != null && blocks[u.x, u.y] != null && blocks[u.x, u.y]._type == type)
					combineGroup(x, y, u.x, u.y);
				
				if(d != null && blocks[d.x, d.y] != null && blocks[d.x, d.y]._type == type)
					combineGroup(x, y, d.x, d.y);

				if(lu != null && blocks[lu.x, lu.y] != null && blocks[lu.x, lu.y]._type == type)
					combineGroup(x, y, lu.x, lu.y);
				
				if(ld != null && blocks[ld.x, ld.y] != null && blocks[ld.x, ld.y]._type == type)
					combineGroup(x, y, ld.x, ld.y);

				if(ru != null && blocks[ru.x, ru.y] != null && blocks[ru.x, ru.y]._type == type)
					combineGroup(x, y, ru.x, ru.y);

				if(rd != null && blocks[rd.x, rd.y] != null && blocks[rd.x, rd.y]._type == type)
					combineGroup(x, y, rd.x, rd.y);

				
				// groupMax holds the highest label among basic blocks, not a count of groups.
				if(grouping[x, y] > this.groupMax)
					this.groupMax = grouping[x, y];
			}
		}
	}
}
