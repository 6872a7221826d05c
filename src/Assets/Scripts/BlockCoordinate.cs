/*
 * Maps cells of a 7-column by 5-row board between plain grid positions and a three-value hex form,
 * and finds each cell's six neighbours. Every lookup returns an entry from the static tables,
 * indexed [row, column], or null when it falls off the board. The Hex neighbour methods build a
 * shifted hex value with Get, then turn it back into a grid cell with HexToGrid.
 */
using UnityEngine;

public class BlockCoordinate
{
	public class Grid
	{
		public int x, y;
		public Grid(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public class Axial
	{
		public int x, y;
		public Axial(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public class Hex
	{
		/// <summary>
		/// Table entries keep z = x - y + 4, and each neighbour step below changes two of the three
		/// values so that rule still holds.
		/// </summary>
		public int x, y, z;
		public Hex(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public BlockCoordinate.Grid ToGrid()
		{
			return HexToGrid(this);
		}

		#region method (hex)
		// 上
		public Grid Up()
		{
			// Example: Hex(3,2,5) at grid (3,1) gives Get(3,1,6), row 1 - 3/2 = 0, so grid (3,0);
			// from grid (3,0) the row becomes -1 and the result is null.
			return BlockCoordinate.HexToGrid(BlockCoordinate.Get(x, y - 1, z + 1));
		}
		// 下
		public Grid Down()
		{
			return BlockCoordinate.HexToGrid(BlockCoordinate.Get(x, y + 1, z - 1));
		}

		// 左上
		public Grid LeftUp()
		{
			// In these tables odd columns are offset half a row up, so from an even column this
			// stays on the same row and from an odd column it goes one row up: Hex(2,1,5) at (2,0)
			// gives (1,0), while Hex(1,0,5) at (1,0) gives null.
			return BlockCoordinate.HexToGrid(BlockCoordinate.Get(x - 1, y - 1, z));
		}
		// 左下
		public Grid LeftDown()
		{
			return BlockCoordinate.HexToGrid(BlockCoordinate.Get(x - 1, y, z - 1));
		}

		// 右上
		public Grid RightUp()
		{
			return BlockCoordinate.HexToGrid(BlockCoordinate.Get(x + 1, y, z + 1));
		}
		// 右下
		public Grid RightDown()
		{
			return BlockCoordinate.HexToGrid(BlockCoordinate.Get(x + 1, y + 1, z));
		}
		#endregion
	}

	/// <summary>
	/// The lookups below return these shared instances, so writing the fields of a returned Grid
	/// changes the table itself.
	/// </summary>
	public static Grid[,] GridMap = new Grid[,]
	{
		{ new Grid(0,0), new Grid(1,0), new Grid(2,0), new Grid(3,0), new Grid(4,0), new Grid(5,0), new Grid(6,0) },
		{ new Grid(0,1), new Grid(1,1), new Grid(2,1), new Grid(3,1), new Grid(4,1), new Grid(5,1), new Grid(6,1) },
		{ new Grid(0,2), new Grid(1,2), new Grid(2,2), new Grid(3,2), new Grid(4,2), new Grid(5,2), new Grid(6,2) },
		{ new Grid(0,3), new Grid(1,3), new Grid(2,3), new Grid(3,3), new Grid(4,3), new Grid(5,3), new Grid(6,3) },
		{ new Grid(0,4), new Grid(1,4), new Grid(2,4), new Grid(3,4), new Grid(4,4), new Grid(5,4), new Grid(6,4) },
	};

	/// <summary>
	/// Same [row, column] layout as GridMap; each row down adds one to y.
	/// </summary>
	public static Axial[,] AxialMap = new Axial[,]
	{
		{ new Axial(0,2), new Axial(1,2), new Axial(2,1), new Axial(3,1), new Axial(4,1), new Axial(5,0), new Axial(6,0) },
		{ new Axial(0,3), new Axial(1,3), new Axial(2,2), new Axial(3,2), new Axial(4,2), new Axial(5,1), new Axial(6,1) },
		{ new Axial(0,4), new Axial(1,4), new Axial(2,3), new Axial(3,3), new Axial(4,3), new Axial(5,2), new Axial(6,2) },
		{ new Axial(0,5), new Axial(1,5), new Axial(2,4), new Axial(3,4), new Axial(4,4), new Axial(5,3), new Axial(6,3) },
		{ new Axial(0,6), new Axial(1,6), new Axial(2,5), new Axial(3,5), new Axial(4,5), new Axial(5,4), new Axial(6,4) },
	};

	/// <summary>
	/// Each entry holds column x, y = row + x/2 and z = x - y + 4, e.g. row 1, column 3 is
	/// Hex(3,2,5).
	/// </summary>
	public static Hex[,] HexMap = new Hex[,]
	{
		{ new Hex(0,0,4), new Hex(1,0,5), new Hex(2,1,5), new Hex(3,1,6), new Hex(4,2,6), new Hex(5,2,7), new Hex(6,3,7) },
		{ new Hex(0,1,3), new Hex(1,1,4), new Hex(2,2,4), new Hex(3,2,5), new Hex(4,3,5), new Hex(5,3,6), new Hex(6,4,6) },
		{ new Hex(0,2,2), new Hex(1,2,3), new Hex(2,3,3), new Hex(3,3,4), new Hex(4,4,4), new Hex(5,4,5), new Hex(6,5,5) },
		{ new Hex(0,3,1), new Hex(1,3,2), new Hex(2,4,2), new Hex(3,4,3), new Hex(4,5,3), new Hex(5,5,4), new Hex(6,6,4) },
		{ new Hex(0,4,0), new Hex(1,4,1), new Hex(2,5,1), new Hex(3,5,2), new Hex(4,6,2), new Hex(5,6,3), new Hex(6,7,3) },
	};

	/// <summary>
	/// Takes column then row but reads GridMap[y, x]; anything off the 7x5 board gives null.
	/// </summary>
	public static BlockCoordinate.Grid Get(int x, int y)
	{
		if (x < 0 || x > 6 || y < 0 || y > 4) return null;
		return BlockCoordinate.GridMap[y, x];
	}

	/// <summary>
	/// Only x and y choose the entry; z is never read, so a z that breaks the table rule still
	/// returns the entry for x and y.
	/// </summary>
	public static Hex Get(int x, int y, int z)
	{
		// fix hex coordinate
		y -= x / 2;

		// After subtracting x/2 with integer division, y is the board row, e.g. Get(5,3,z) reads
		// row 1.
		if (x < 0 || x > 6 || y < 0 || y > 4) return null;
		return BlockCoordinate.HexMap[y, x];
	}

	public static BlockCoordinate.Grid HexToGrid(BlockCoordinate.Hex coor)
	{
		// Null input, which an off-board Get produces, passes straight through as null, so the
		// neighbour methods chain without their own checks.
		if (coor == null) return null;

		int x = coor.x;
		// fix grid coordinate
		int y = coor.y - x / 2;

		if (x < 0 || x > 6 || y < 0 || y > 4) return null;
		return BlockCoordinate.GridMap[y, x];
	}

	/// <summary>
	/// Reads the same [row, column] slot in HexMap, so GridToHex and HexToGrid undo each other for
	/// on-board cells.
	/// </summary>
	public static BlockCoordinate.Hex GridToHex(BlockCoordinate.Grid coor)
	{
		if (coor == null) return null;

		int x = coor.x;
		int y = coor.y;

		if (x < 0 || x > 6 || y < 0 || y > 4) return null;
		return BlockCoordinate.HexMap[y, x];
	}
}
