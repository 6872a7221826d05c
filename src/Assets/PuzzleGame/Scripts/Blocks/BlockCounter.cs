/*
 * Tallies blocks by color and special family into CountSet buckets. Record adds to the current
 * bucket, and Next starts a new one. records always ends with current, because Create and Next
 * both append it. SumLast and Add merge buckets, recomputing each total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockCounter : MonoBehaviour
{
	[Serializable]
	public class CountSet
	{
		public int total;
		public int r;
		public int b;
		public int g;
		public int y;

		public int line;
		public int line1;
		public int line2;
		public int line3;

		public int bomb;
		public int bomb1;
		public int bomb2;
		public int bomb3;

		public int thunder;
		public int thunder1;
		public int thunder2;
		public int thunder3;

		public int heal;
		public int heal1;
		public int heal2;
		public int heal3;

		/// <summary>
		/// Zeroes every counter, including total.
		/// </summary>
		internal void Clear ()
		{
			this.total = this.r = this.b = this.g = this.y = this.line = this.line1 = this.line2 = this.line3 = this.bomb = this.bomb1 = this.bomb2 = this.bomb3 = this.thunder = 
			this.heal2 = this.thunder2 = this.thunder3 = this.heal = this.heal1 = this.thunder1 = this.heal3 = 0;
		}

		/// <summary>
		/// total is recomputed from the four colors and four family counts. Types that Add(Block)
		/// counts only in total, such as COLOR_DARK or enemies, do not carry over.
		/// </summary>
		internal void Add (CountSet other)
		{
			this.r += other.r;
			this.b += other.b;
			this.g += other.g;
			this.y += other.y;
			this.line += other.line;
			this.line1 += other.line1;
			this.line2 += other.line2;
			this.line3 += other.line3;
			this.bomb += other.bomb;
			this.bomb1 += other.bomb1;
			this.bomb2 += other.bomb2;
			this.bomb3 += other.bomb3;
			this.thunder += other.thunder;
			this.thunder1 += other.thunder1;
			this.thunder2 += other.thunder2;
			this.thunder3 += other.thunder3;
			this.heal += other.heal;
			this.heal1 += other.heal1;
			this.heal2 += other.heal2;
			this.heal3 += other.heal3;
			this.total = this.r + this.b + this.g + this.y + this.line + this.bomb + this.thunder + this.heal;
		}

		/// <summary>
		/// Each special increments both its family counter and its level counter. total counts
		/// every block, even those of unlisted types.
		/// </summary>
		internal void Add (Block block)
		{
			switch ((BlockType)block._type) {
			case BlockType.COLOR_RED:
				r++;
				break;
			case BlockType.COLOR_BLUE:
				b++;
				break;
			case BlockType.COLOR_GREEN:
				g++;
				break;
			case BlockType.COLOR_YELLOW:
				y++;
				break;
			case BlockType.MATCHED_1LINE:
				this.line++;
				this.line1++;
				break;
			case BlockType.MATCHED_2LINES:
				this.line++;
				this.line2++;
				break;
			case BlockType.MATCHED_3LINES:
				this.line++;
				this.line3++;
				break;
			case BlockType.MATCHED_BOMB1:
				this.bomb++;
				this.bomb1++;
				break;
			case BlockType.MATCHED_BOMB2:
				this.bomb++;
				this.bomb2++;
				break;
			case BlockType.MATCHED_BOMB3:
				this.bomb++;
				this.bomb3++;
				break;
			case BlockType.MATCHED_HEAL1:
				this.heal++;
				this.heal1++;
				break;
			case BlockType.MATCHED_HEAL2:
				this.heal++;
				this.heal2++;
				break;
			case BlockType.MATCHED_HEAL3:
				this.heal++;
				this.heal3++;
				break;
			case BlockType.MATCHED_THUNDER1:
				this.thunder++;
				this.thunder1++;
				break;
			case BlockType.MATCHED_THUNDER2:
				this.thunder++;
				this.thunder2++;
				break;
			case BlockType.MATCHED_THUNDER3:
				this.thunder++;
				this.thunder3++;
				break;
			}
			total++;
		}

		/// <summary>
		/// Yields the counts in red, blue, green, yellow order, which matches BlockType codes 1–4.
		/// </summary>
		internal IEnumerable<int> YieldBasic ()
		{
			yield return r;
			yield return b;
			yield return g;
			yield return y;
		}

		internal IEnumerable<int> YieldSpecial ()
		{
			yield return line;
			yield return bomb;
			yield return thunder;
			yield return heal;
		}
	}

	public List<CountSet> records = new List<CountSet> ();
	public CountSet current = new CountSet ();

	/// <summary>
	/// Creates a child GameObject holding the counter and registers current as the first record.
	/// </summary>
	internal static BlockCounter Create (string name, Transform transform)
	{
		GameObject go = new GameObject (name);
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		BlockCounter c = go.AddComponent<BlockCounter> ();
		c.records.Add (c.current);
		return c;
	}

	internal void Record (Block block)
	{
		this.current.Add (block);
	}

	internal void Next ()
	{
		current = new CountSet ();
		records.Add (current);
	}

	/// <summary>
	/// Merges only the other counter's current bucket into this one's current bucket.
	/// </summary>
	internal void Add (BlockCounter other)
	{
		current.Add (other.current);
	}

	/// <summary>
	/// Sums the newest n records, counting back from current. For example, with 5 records and n 2,
	/// it adds indices 4 and 3. An n above Count takes all records, and n ≤ 0 returns an empty set.
	/// </summary>
	internal CountSet SumLast (int n)
	{
		CountSet cs = new CountSet ();
		for (int i = records.Count - 1; i >= 0 && n > 0; i--, n--) {
			cs.Add (records [i]);
		}
		return cs;
	}


	internal int SumLast (int n, Func<CountSet,int> fn)
	{
		int ret = 0;
		for (int i = records.Count - 1; i >= 0 && n > 0; i--, n--) {
			ret += fn.Invoke (records [i]);
		}
		return ret;
	}

}
