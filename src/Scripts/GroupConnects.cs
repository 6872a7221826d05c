/*
 * Draws the path through a chain of selected blocks on a 7×5 grid of ConnectLines. Show first
 * resets the cells lit last time. Then, for each consecutive pair, it lights the segment on the
 * earlier block's cell that points toward the next block. listOn records the touched cells for the
 * next reset.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroupConnects : MonoBehaviour
{
	public ConnectLines[,] map = new ConnectLines[7, 5];

	public List<ConnectLines> listOn = new List<ConnectLines>();

	public void Reset()
	{
		// Reset visits every cell of map, so all 35 entries must be assigned before it runs.
		foreach (var conn in map)
		{
			conn.Reset();
		}

		listOn.Clear();
	}

	internal void Show(List<Block> list)
	{
		foreach (var conn in listOn)
		{
			conn.Reset();
		}
		listOn.Clear();

		if (list.Count >= 2)
		{
			for (int i = 0; i < list.Count - 1; i++)
			{
				var blk = list[i];
				var next = list[i + 1];

				int x = (int)(blk._posInBoard.x);
				int y = (int)(blk._posInBoard.y);

				var conn = map[x, y].GetComponent<ConnectLines>();

				x = (int)(next._posInBoard.x);
				y = (int)(next._posInBoard.y);

				conn.LinkTo(x, y);

				listOn.Add(conn);
			}
		}
	}
}
