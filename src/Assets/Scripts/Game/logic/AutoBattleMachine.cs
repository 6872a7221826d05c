/*
 * Picks an automatic move on a block grid whose columns are offset like hexagons.
 * CalculateBlockList turns each block not held by the core's appendage into a Vertex and links it
 * to compatible neighbors. It then flood-fills groups of three or more, ranks them by AreaScore
 * and searches each group for its heaviest chain, handing that chain's blocks to the callback.
 * Fields such as visitList, areaVisitList, checkingType, checkingSpecialBlock, maxPath and
 * flowingList carry state between DFS, findPath and pathSearch, so overlapping runs on one
 * instance would overwrite each other. VertexArea scores a list of vertices, and Vertex holds a
 * block, its weight and its neighbors.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


public class AutoBattleMachine : MonoBehaviour
{
	private const bool isDebug = false;

	/// <summary>
	/// Weight a special vertex adds to both PathWeight and AreaScore. A special type missing from
	/// this table gets 2 from Vertex.getWeight, and an ordinary block counts 1 toward PathWeight.
	/// </summary>
	public static Dictionary<BlockType,float> Special_Block_Weight = new Dictionary<BlockType,float>{
			{BlockType.MATCHED_1LINE, 5.543f},
			{BlockType.MATCHED_2LINES, 8.914f},
			{BlockType.MATCHED_3LINES, 12.571f},
			{BlockType.MATCHED_BOMB1, 4.686f},
			{BlockType.MATCHED_BOMB2, 12.000f},
			{BlockType.MATCHED_HEAL1, 5.000f},
			{BlockType.MATCHED_HEAL2, 5.000f},
			{BlockType.MATCHED_HEAL3, 5.000f},
			{BlockType.MATCHED_THUNDER1, 4.000f},
			{BlockType.MATCHED_THUNDER2, 8.000f},
	};

	public CoreGameSystem core;

	private Dictionary<Block, Vertex> adjacencyDict = new Dictionary<Block, Vertex> ();
	
	private List<Vertex> visitList = new List<Vertex>();
	private List<Vertex> areaVisitList = new List<Vertex>();
	private List<VertexArea> vertexAreaList = new List<VertexArea>();
	private List<Vertex> specialBlockVisitList = new List<Vertex>();
	
	private BlockType checkingType = BlockType.NONE;
	private BlockType checkingSpecialBlock = BlockType.NONE;
	private VertexArea maxPath = new VertexArea();
	private Stack<Vertex> flowingList = new Stack<Vertex> ();
	
	private int totalDFSTime;
	private int pathCount;
	private Color col;
	private int pathSearchingCount;
	
	public delegate void OnCalculateBlockListFinishedDelegate (List<Block> blobkList);

	public IEnumerator CalculateBlockList (Block[,] blockTable, OnCalculateBlockListFinishedDelegate callBack)
	{
		var	 EOF = new WaitForEndOfFrame ();

		// Every working collection is recreated so nothing from an earlier call leaks in. Because
		// maxPath starts empty, the callback receives an empty list when no group qualifies.
		adjacencyDict = new Dictionary<Block, Vertex>();
		areaVisitList = new List<Vertex> ();
		visitList = new List<Vertex> ();
		vertexAreaList = new List<VertexArea> ();
		maxPath = new VertexArea ();

		BlockAppendage ctrl = this.core.blocks.appendage;

		int EOFCount = 0;

		//初始化鄰接矩陣
		for (var y = 0; y < blockTable.GetLength(1); y ++) {
			for (var x = 0; x < blockTable.GetLength(0); x ++) {
				var rootBlock = blockTable [x, y];
				
				// Blocks reported by HasBlock get no vertex, so the ContainsKey checks in
				// createAdj never link to them.
				if (!ctrl.HasBlock (rootBlock)) {
					var coordinate = new Vector2 (x, y);
					var ver = new Vertex (rootBlock, coordinate);

					this.adjacencyDict.Add (rootBlock, ver);

					EOFCount ++;

					// Yields after every tenth vertex, e.g. 25 vertices pause after the 10th and
					// 20th, spreading large boards over several frames.
					if (EOFCount % 10 == 0) {
						yield return EOF;
					}
				}
			}
		}

		EOFCount = 0;

		//初始化區塊
		foreach (var pair in this.adjacencyDict) {		
			// Neighbors are linked only after every vertex exists, because createAdj looks them up
			// in adjacencyDict.
			pair.Value.createAdj (blockTable, this.adjacencyDict);

			EOFCount ++;

			if (EOFCount % 10 == 0) {
				yield return EOF;
			}
		}

		//開始尋找區塊
		totalDFSTime = 0;
		foreach (var adjacencyDicPair in this.adjacencyDict) {
			var rootAdj = adjacencyDicPair.Value;
			
			// Only unvisited, ordinary, non-enemy blocks start a group. DFS records every ordinary
			// block it reaches in visitList, so each ordinary block lies in at most one group.
			// Special blocks stay out of visitList and can join several groups.
			if (!this.visitList.Contains (rootAdj) && !rootAdj.block.isSpecialBlock () && !rootAdj.block.isEnemyBlock ()) {
				//因為是連鎖區塊，只能消除相連的寶石，所以屬性要一致
				checkingType = BlockType.NONE;
				//特殊塊只能消除相鄰的配套特殊塊
				checkingSpecialBlock = BlockType.NONE;
				
				if (!rootAdj.block.isEnemyBlock ()) {
					areaVisitList = new List<Vertex> ();
					areaVisitList.Add (rootAdj);
					visitList.Add (rootAdj);
					
					totalDFSTime++;
					
					if (rootAdj.block.isSpecialBlock ()) {
						checkingType = BlockType.NONE;
						checkingSpecialBlock = (BlockType)rootAdj.block._type;
						
						DFS (rootAdj);
					} else {
						checkingType = (BlockType)rootAdj.block._type;
						checkingSpecialBlock = BlockType.NONE;
						
						DFS (rootAdj);
					}
					
					VertexArea va = new VertexArea (areaVisitList);
					// Groups with fewer than three vertices are discarded, since no chain of three
					// could come from them.
					if (va.ADJ_list.Count >= 3) {
						vertexAreaList.Add (va);
					}

					yield return EOF;
				}
			}
		}
		
		// orderby is stable, so groups with equal AreaScore keep the order in which they were
		// found.
		vertexAreaList = (from key in vertexAreaList orderby key.AreaScore descending select key).ToList ();

		if (vertexAreaList.Count > 0) {
			VertexArea finalArea = vertexAreaList [0];
			var path = string.Empty;
			
			// findPath resets maxPath for each group, so if no group yields a chain of three, the
			// result is the best chain of the last group searched.
			foreach (VertexArea area in vertexAreaList) {
				//尋找這個團 最長可接到幾個個
				yield return StartCoroutine (findPath (area));

				//找到3個以上的路徑就結束
				if (maxPath != null && maxPath.ADJ_list != null && maxPath.ADJ_list.Count >= 3) {
					break;
				}
			}
		}

		if (callBack != null) {
			var resultList = new List<Block>();

			var i = 1;
			// Blocks are passed in chain order, from the vertex where the walk started to where it
			// ended.
			foreach (var v in maxPath.ADJ_list) {
				resultList.Add(v.block);
				
				i++;
			}

			callBack (resultList);
		}

		yield break;
	}
	
	/// <summary>
	/// Flood-fills from adj; membership in areaVisitList is what stops a vertex being entered twice
	/// within one group. checkingType holds the first ordinary type seen and checkingSpecialBlock
	/// the first special type, and both limit which neighbors may be entered.
	/// </summary>
	private void DFS (Vertex adj)
	{
		//尋找第一個非特殊寶石的同屬性寶石
		if (!adj.block.isSpecialBlock() && !adj.block.isEnemyBlock() && checkingType == BlockType.NONE) {
			checkingType = (BlockType)adj.block._type;
		}

		//記錄一個特殊塊，下個匹配到的特殊塊必須跟這個屬性一樣
		if (adj.block.isSpecialBlock() && checkingSpecialBlock == BlockType.NONE) {
			checkingSpecialBlock = (BlockType)adj.block._type;
		}
		
		//敵人區塊中斷此團
		if (adj.block.isEnemyBlock())
			return;
		
		foreach (var adjInList in adj.AdjList) {
			// From a special vertex, an ordinary neighbor is entered only when its type equals
			// checkingType. From an ordinary vertex, the neighbor list built by createAdj already
			// limits what is reachable.
			if (!areaVisitList.Contains (adjInList)
				|| (adjInList.block.isSpecialBlock () && !areaVisitList.Contains (adjInList))) {
				
				//如果目前區塊是特殊區塊，則只能連擊特殊區塊
				if (adj.block.isSpecialBlock ()) {
					//特殊寶石匹配時，不能匹配到其他顏色的特殊寶石，也不能匹配到一般寶石
					if (!adjInList.block.isSpecialBlock () && (checkingType == BlockType.NONE || adjInList.block._type != (int)checkingType)) {
						continue;
					}
				}
				
				//如果區塊中有特殊區塊時，該區塊必定會在 checkingSpecialBlock 記下對應的特殊區塊型態
				//因此只允許該特殊區塊能夠對應到同個屬性的進去
				if (checkingSpecialBlock != BlockType.NONE && adjInList.block.isSpecialBlock () && !checkSpecialBlockConnect(checkingSpecialBlock, (BlockType)adjInList.block._type)) {
					continue;
				}
				
				//尋找第一個特殊寶石
				if (adjInList.block.isSpecialBlock () && checkingSpecialBlock == BlockType.NONE) {
					checkingSpecialBlock = (BlockType)adjInList.block._type;
				}
				
				//尋找範圍的附近節點
				if (!areaVisitList.Contains (adjInList))
					areaVisitList.Add (adjInList);

				//尋找具有規則的團
				if (!adjInList.block.isSpecialBlock () && !adjInList.block.isEnemyBlock () && !visitList.Contains (adjInList))
					visitList.Add (adjInList);
				
				pathCount++;
				
				totalDFSTime++;
				
				DFS (adjInList);
			}
		}
	}
	
	/// <summary>
	/// Searches one group for its heaviest simple chain and leaves it in maxPath. Vertices are
	/// sorted by neighbor count, and only those with the smallest count are used as starting
	/// points. For example, counts 1,1,2,3 give two searches. A frame is yielded after each start.
	/// </summary>
	private IEnumerator findPath (VertexArea area)
	{
		//找到某個區塊的所有節點，並做個初始分數排序，鄰接最少的分數高
		List<Vertex> vertexList = (from key in area.ADJ_list orderby key.AdjList.Count select key).ToList ();
			
		int minScore = vertexList [0].AdjList.Count;
		pathSearchingCount = 0;
		maxPath = new VertexArea ();
		flowingList = new Stack<Vertex> ();

		//依照分數用DFS遞迴找出最長路徑，若路徑涵蓋整個區塊則直接結束
		foreach (Vertex rootVertex in vertexList) {
			if (rootVertex.AdjList.Count == minScore) {
				pathSearch (rootVertex, area);

				yield return new WaitForEndOfFrame();
			}
		}
		
		printPath (this.maxPath.ADJ_list, "------- Final Path ---------(" + maxPath.PathWeight + ")--[Search Count:" + this.pathSearchingCount + "]--\n");
		Utility.Trace ("範圍找尋次數: " + this.totalDFSTime 
			+ ", 路徑找尋次數:" + this.pathSearchingCount + "\n" 
			+ "總次數:" + (this.totalDFSTime + this.pathSearchingCount));
		
		yield return null;
	}
	
	/// <summary>
	/// Backtracking depth-first search in which flowingList is the current chain. Returning true
	/// unwinds the whole search. That happens at the loop limit, when the chain covers every vertex
	/// of the group, or when the stack empties after the starting vertex is popped.
	/// </summary>
	private bool pathSearch (Vertex targetPoint, VertexArea searchingArea)
	{
		if (!this.flowingList.Contains (targetPoint)) {
			flowingList.Push (targetPoint);

			pathSearchingCount++;
			
			// findPath resets pathSearchingCount for each group, so the limit counts pushes within
			// a single group.
			if(this.pathSearchingCount >= ConstValue.autoBattleMachineLoopLimit){
				Utility.Trace("Loop 次數上限完結 (" + ConstValue.autoBattleMachineLoopLimit + " 次)");
				return true;
			}
			
			printPath (flowingList, "------Flow Path: ");
			
			var checkArea = new VertexArea (flowingList);
			// Max keeps the old chain only if its PathWeight is strictly greater. Example: three
			// ordinary vertices plus a MATCHED_BOMB1 weigh 3 + 4.686 = 7.686, which loses to eight
			// ordinary vertices.
			this.maxPath = VertexArea.Max (this.maxPath, checkArea);
			
			if (checkArea.ADJ_list.Count == searchingArea.ADJ_list.Count) {
				Utility.Trace ("提早完結");
				return true;
			}
		} else {
			return false;
		}
		
		//深度優先搜尋
		foreach (Vertex nextPoint in targetPoint.AdjList) {
			//下個點必須是同一群
			if (searchingArea.contains (nextPoint) && !this.flowingList.Contains (nextPoint)) { 
				if (pathSearch (nextPoint, searchingArea))
					return true;
			}
		}
		
		// The vertex is popped on the way back so sibling branches can use it again.
		if (targetPoint == flowingList.Pop()) {
			printPath (flowingList, "------Flow Path: ");
			
			//找完所有路徑，結束
			if (flowingList.Count == 0)
				return true;
		}

		return false;
	}
	
	private void printPath (Stack<Vertex> pathStack, string header)
	{
	}
	
	private void printPath (List<Vertex> printList, string header)
	{
	}

	/// <summary>
	/// Treats each special family as an inclusive range of BlockType values, so it depends on each
	/// family's members being declared consecutively in the enum. Any two types inside the same
	/// range connect, while types from different families do not.
	/// </summary>
	private bool checkSpecialBlockConnect (BlockType areaSpecialBlock, BlockType targetBlock)
	{
		//火球(同色)
		if (areaSpecialBlock >= BlockType.MATCHED_BOMB1 && areaSpecialBlock <= BlockType.MATCHED_BOMB2
			&& targetBlock >= BlockType.MATCHED_BOMB1 && targetBlock <= BlockType.MATCHED_BOMB2) {
			return true;
		}

		//雷電(同色)
		if (areaSpecialBlock >= BlockType.MATCHED_THUNDER1 && areaSpecialBlock <= BlockType.MATCHED_THUNDER2
			&& targetBlock >= BlockType.MATCHED_THUNDER1 && targetBlock <= BlockType.MATCHED_THUNDER2) {
			return true;
		}

		//治療(同色)
		if (areaSpecialBlock >= BlockType.MATCHED_HEAL1 && areaSpecialBlock <= BlockType.MATCHED_HEAL3
			&& targetBlock >= BlockType.MATCHED_HEAL1 && targetBlock <= BlockType.MATCHED_HEAL3) {
			return true;
		}

		//行(同色)
		if (areaSpecialBlock >= BlockType.MATCHED_1LINE && areaSpecialBlock <= BlockType.MATCHED_3LINES 
			&& targetBlock >= BlockType.MATCHED_1LINE && targetBlock <= BlockType.MATCHED_3LINES) {
			return true;
		}

		return false;
	}

}

	
/// <summary>
/// Wraps a list of vertices with two scores. AreaScore ranks groups, and PathWeight compares chains
/// through the &gt; and &lt; operators.
/// </summary>
internal class VertexArea
{
	protected List<Vertex> adj_list;
	protected float areaScore;
	protected float pathWeight;
	
	public VertexArea ()
	{
		this.adj_list = new List<Vertex> ();
		this.areaScore = 0;
	}
	
	/// <summary>
	/// Keeps the given list itself rather than a copy, so later changes to it show in ADJ_list
	/// without the scores being recomputed.
	/// </summary>
	public VertexArea (List<Vertex> adj_list)
	{
		this.adj_list = adj_list;
		
		calculateScore ();
	}
	
	/// <summary>
	/// Enumerating a stack runs from top to bottom, so reversing puts the first pushed vertex first
	/// and gives the chain in walk order.
	/// </summary>
	public VertexArea (Stack<Vertex> adj_list)
	{
		this.adj_list = adj_list.ToList ();
		this.adj_list.Reverse ();
		
		calculateScore ();
	}

	public void importVertexs (List<Vertex> adj_list)
	{
		this.adj_list = adj_list;

		calculateScore ();
	}
	
	public void importVertexs (Stack<Vertex> adj_list)
	{
		this.adj_list = adj_list.ToList ();
		this.adj_list.Reverse ();
		
		calculateScore ();
	}
	
	/// <summary>
	/// Example: an ordinary vertex with 4 neighbors adds 4 to AreaScore but only 1 to PathWeight,
	/// while a MATCHED_2LINES vertex adds 8.914 to both.
	/// </summary>
	protected void calculateScore ()
	{
		this.areaScore = 0;
		this.pathWeight = 0;

		foreach (Vertex v in adj_list) {
			//只有特殊區塊會累加加成，其他區塊只會依照連接數給分數
			if (v.block.isSpecialBlock ()) { 
				this.areaScore += v.weight;
				this.pathWeight += v.weight;
			} else {
				this.areaScore += v.AdjList.Count;
				this.pathWeight += 1;
			}
		}
	}
	
	public List<Vertex> ADJ_list {
		get {
			return adj_list;
		}
	}
	
	public float AreaScore {
		get {
			return areaScore;
		}
	}
	
	public float PathWeight{
		get {
			return pathWeight;
		}
	}
	
	/// <summary>
	/// On equal PathWeight the second argument is returned.
	/// </summary>
	public static VertexArea Max (VertexArea a, VertexArea b)
	{
		return a > b ? a : b;
	}
	
	public bool contains (Vertex a)
	{
		return this.adj_list.Contains (a);
	}
	
	public override string ToString ()
	{
		return "[" + this.adj_list.Count + "] "
			+ (this.adj_list.Count > 0 ? this.adj_list [0].coordinate.ToString () : string.Empty)
			+ " - Weight:" + this.areaScore;
	}
	
	public static bool operator > (VertexArea a, VertexArea b)
	{
		return a.PathWeight > b.PathWeight;
	}
	
	public static bool operator < (VertexArea a, VertexArea b)
	{
		return a.PathWeight < b.PathWeight;
	}
}

/// <summary>
/// One block at its grid coordinate, with x as column and y as row, plus the weight from getWeight
/// and the neighbors filled in by createAdj.
/// </summary>
internal class Vertex
{
	public Block block;
	public float weight;	
	public Vector2 coordinate;
	public List<Vertex> AdjList;

	public Vertex (Block targetBlock, Vector2 coordinate)
	{
		this.block = targetBlock;
		this.weight = this.getWeight (targetBlock);
		this.coordinate = coordinate;
		
		AdjList = new List<Vertex> ();
	}
	
	/// <summary>
	/// Checks six neighbors in a column-offset layout: (x,y-1) and (x,y+1), plus side neighbors on
	/// rows y and y+1 for even x, or y-1 and y for odd x. For example, (2,3) looks at (1,3), (1,4),
	/// (3,3) and (3,4), and (3,3) looks at (2,2), (2,3), (4,2) and (4,3). A neighbor is added only
	/// if it is inside the table, canContected accepts it and it has a vertex in adjacencyDict.
	/// </summary>
	public void createAdj (Block[,] blockTable, Dictionary<Block, Vertex> adjacencyDict)
	{
		//創建此點的鄰居
		var tempPoint = Vector2.zero;
		//左上
		tempPoint.x = this.coordinate.x - 1;
		tempPoint.y = this.coordinate.x % 2 == 0 ? this.coordinate.y : this.coordinate.y - 1;
		
		if (tempPoint.x >= 0 && tempPoint.y >= 0) {
			var tb = blockTable [(int)tempPoint.x, (int)tempPoint.y];
			
			//如果兩個寶石是同屬性或其中一個是特殊的，則將此鄰居加入
			if (canContected (this.block, tb) && adjacencyDict.ContainsKey (tb)) {
				var v = adjacencyDict [tb];
				this.AdjList.Add (v);
			}
		}

		//左下
		tempPoint.x = this.coordinate.x - 1;
		tempPoint.y = this.coordinate.x % 2 == 0 ? this.coordinate.y + 1 : this.coordinate.y;

		if (tempPoint.x >= 0 && tempPoint.y < blockTable.GetLength(1)) {
			var tb = blockTable [(int)tempPoint.x, (int)tempPoint.y];
			if (canContected (this.block, tb) && adjacencyDict.ContainsKey (tb)) {
				var v = adjacencyDict [tb];
				this.AdjList.Add (v);
			}
		}
		
		//上方
		tempPoint.x = this.coordinate.x;
		tempPoint.y = this.coordinate.y - 1;

		if (tempPoint.y >= 0) {
			var tb = blockTable [(int)tempPoint.x, (int)tempPoint.y];
			if (canContected (this.block, tb) && adjacencyDict.ContainsKey (tb)) {
				var v = adjacencyDict [tb];
				this.AdjList.Add (v);
			}
		}
		
		//下方
		tempPoint.x = this.coordinate.x;
		tempPoint.y = this.coordinate.y + 1;

		if (tempPoint.y < blockTable.GetLength(1)) {
			var tb = blockTable [(int)tempPoint.x, (int)tempPoint.y];
			if (canContected (this.block, tb) && adjacencyDict.ContainsKey (tb)) {
				var v = adjacencyDict [tb];
				this.AdjList.Add (v);
			}
		}
		
		//右上
		tempPoint.x = this.coordinate.x + 1;
		tempPoint.y = this.coordinate.x % 2 == 0 ? this.coordinate.y : this.coordinate.y - 1;

		if (tempPoint.x < blockTable.GetLength(0) && tempPoint.y >= 0) {
			var tb = blockTable [(int)tempPoint.x, (int)tempPoint.y];
			if (canContected (this.block, tb) && adjacencyDict.ContainsKey (tb)) {
				var v = adjacencyDict [tb];
				this.AdjList.Add (v);
			}
		}
		
		//右下
		tempPoint.x = this.coordinate.x + 1;
		tempPoint.y = this.coordinate.x % 2 == 0 ? this.coordinate.y + 1 : this.coordinate.y;

		if (tempPoint.x < blockTable.GetLength(0) && tempPoint.y < blockTable.GetLength(1)) {
			var tb = blockTable [(int)tempPoint.x, (int)tempPoint.y];
			if (canContected (this.block, tb) && adjacencyDict.ContainsKey (tb)) {
				var v = adjacencyDict [tb];
				this.AdjList.Add (v);
			}
		}
	}
	
	protected float getWeight (Block newBlock)
	{
		var result = 1.0f;

		if (newBlock.isSpecialBlock ()) {
			var mapObject = (BlockType)newBlock._type;
			result = AutoBattleMachine.Special_Block_Weight.ContainsKey (mapObject) ? AutoBattleMachine.Special_Block_Weight [mapObject] : 2;
		}

		return result;
	}
	
	/// <summary>
	/// Links blocks of the same type, or any pair where exactly one block is special. Two ordinary
	/// blocks of different types, or two specials of different types, are not linked.
	/// </summary>
	protected bool canContected (Block targetBlock, Block tempBlobk)
	{
		//相同屬性的寶石=可接 （包含特殊寶石）
		if (tempBlobk._type == targetBlock._type)
			return true;
		
		//若targetBlock 是特殊寶石 而 tempBlobk 不是 則可接 
		if (tempBlobk.isSpecialBlock () && !targetBlock.isSpecialBlock ())
			return true;
		
		//若targetBlock 不是特殊寶石 而 tempBlobk 是 則可接 
		if (targetBlock.isSpecialBlock () && !tempBlobk.isSpecialBlock ())
			return true;
		
		//若兩個都是特殊寶石 且兩個屬性一樣=可接
		if (targetBlock.isSpecialBlock () && tempBlobk.isSpecialBlock () && tempBlobk._type == targetBlock._type)
			return true;
		
		return false;
	}
	
	public override string ToString ()
	{
		return "[" + this.coordinate.x.ToString ("N0") + ", " + this.coordinate.y.ToString ("N0") + "]";
	}
}
