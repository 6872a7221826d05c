/*
 * Picks the next base color and special type by weighted random choice, giving larger shares to
 * kinds that have dropped less. It also decides heal drops, with a chance that rises when heals
 * lag behind the expected rate. Its counters live on the component and grow with each drop.
 */
using UnityEngine;

public class BlockBalancer : MonoBehaviour
{
	public int[] weights = new int[4];
	public int[] special = new int[3];
	public RandomTable rand;
	public int dropBase;
	public int dropSpecial;
	public int dropHeal;
	public float healExtraChance;
	[HideInInspector]
	public float pcent;
	[Range (0, 20)]
	public float healChance = 0.7f;

	void Reset ()
	{
		weights = new int[4];
		special = new int[3];
	}

	/// <summary>
	/// Returns a color index from 0 to 3. With balancing off, the bounds {1,2,3,4} give each index
	/// an equal band.
	/// </summary>
	internal int NextBase ()
	{
		int[] agg = Config.balanceBlocks ? Aggregate (dropBase, weights) : new int[]{ 1, 2, 3, 4 };
		int r = rand.Next(agg [3],RandomTable.RT_KEY_PUSHBLOCK);
		for (int i = 0; i < 4; i++) {
			if (r < agg [i]) {
				weights [i]++;
				dropBase++;
				return i;
			}
		}
		return 0;
	}

	internal int NextSpecial ()
	{
		// The returned index is reused as r. If no band matches, r keeps the raw roll and the
		// default case returns MATCHED_1LINE.
		int[] agg = Config.balanceBlocks ? Aggregate (dropBase, special) : new int[]{ 1, 2, 3 };
		int r = rand.Next(agg [2],RandomTable.RT_KEY_PUSHBLOCK);
		for (int i = 0; i < 3; i++) {
			if (r < agg [i]) {
				special [i]++;
				dropSpecial++;
				r = i;
				break;
			}
		}
		switch (r) {
		default:
		case 0:
			return (int)BlockType.MATCHED_1LINE;
		case 1:
			return (int)BlockType.MATCHED_BOMB1;
		case 2:
			return (int)BlockType.MATCHED_THUNDER1;
		}
	}

	internal bool ShouldHeal ()
	{
		if (healChance.CompareTo (0) > 0) {
			int dropped = dropHeal + dropBase;
			this.pcent = healChance;
			this.pcent /= 100f;
			// With healChance 0.7: the base pcent is 0.007, the interval is floor(142.86) = 142,
			// and 284 drops give diff 2. With dropHeal 1, pcent rises by 0.007 to 0.014. Once
			// heals run ahead of the expected count, the added term is negative.
			int interval = Mathf.FloorToInt (100f / healChance);
			float diff = dropped / (float)interval;
			this.pcent += (diff - dropHeal) * (healChance / 100f);
			if (healExtraChance.CompareTo (1) > 0)
				this.pcent *= healExtraChance;
			bool heal = (rand.Next (0, 10000, string.Empty) / 10000f).CompareTo (pcent) < 0;
			if (heal) dropHeal++;
			return heal;
		}
		return false;
	}

	/// <summary>
	/// Builds cumulative upper bounds from dropped − weight + 1 for each kind. With dropped 10 and
	/// weights {4,3,2,1}, this gives 7, 15, 24, 34, so the least-dropped kind owns the widest band.
	/// </summary>
	int[] Aggregate (int dropped, int[] weights)
	{
		int prev = 0;
		int[] agg = new int[weights.Length];
		for (int i = 0; i < weights.Length; i++) {
			agg [i] = dropped - weights [i];
			prev += agg [i] + 1;
			agg [i] = prev;
		}
		return agg;
	}
}
