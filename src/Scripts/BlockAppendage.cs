/*
 * Tracks the lock overlays placed on blocks, keyed by each block's instance ID. LockByChain and
 * LockByRock create a prefab under place, let its BlockLock component attach itself to the block,
 * and store it in dict, replacing any earlier entry for that block. GetLocker removes entries
 * whose lock is destroyed or ended, so HasBlock reports only live locks. NextRound advances every
 * stored lock and drops those that report they are finished or were destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 為寶石添加附加物, 例如:
/// - 寶石鎖定狀態
/// </summary>
public class BlockAppendage : MonoBehaviour
{
	public BlockSystem blocks;

	public Transform place;

	[Header("- Prefabs -")]
	public GameObject prefabChain;
	public GameObject prefabRock;

	public Dictionary<int, BlockLock> dict = new Dictionary<int, BlockLock>();

	public bool HasBlock(Block b)
	{
		return GetLocker(b) != null;
	}

	public BlockLock GetLocker(Block b)
	{
		if (b != null)
		{
			var id = b.GetInstanceID();
			if (dict.ContainsKey(id))
			{
				var lk = dict[id];
				// Unity's overloaded == treats a destroyed component as null, so a lock whose
				// GameObject was destroyed is pruned here as well as one marked ended.
				if (lk == null || lk.ended)
				{
					dict.Remove(id);
					lk = null;
				}

				return lk;
			}
		}
		return null;
	}

	public LockChain LockByChain(Block blk, int hits)
	{
		if (blk != null && blk.gameObject.activeInHierarchy && hits > 0)
		{
			var chain = LockIt<LockChain>(blk, prefabChain);

			chain.times = hits;

			return chain;
		}
		return null;
	}

	public LockRock LockByRock(Block blk, int round)
	{
		if (blk != null && blk.gameObject.activeInHierarchy && round > 0)
		{
			var rock = LockIt<LockRock>(blk, prefabRock);

			rock.times = round;

			return rock;
		}
		return null;
	}

	T LockIt<T>(Block blk, GameObject prefab) where T : BlockLock
	{
		var effect = Instantiate(prefab) as GameObject;

		effect.transform.parent = this.place;
		effect.transform.Reset();

		var cmp = effect.GetComponent<T>();
		cmp.Lock(blk);

		dict[blk.GetInstanceID()] = cmp;

		return cmp;
	}

	/// <summary>
	/// 前進到下個回合
	/// 透過各物件的 NextRound() 回傳布林值判斷是否從物件群組裡面移除
	/// </summary>
	public void NextRound()
	{
		// Keys are collected first and removed afterwards because removing from a Dictionary while
		// enumerating it throws.
		var deletes = new List<int>();

		foreach (var kv in dict)
		{
			if (kv.Value == null || kv.Value.NextRound())
			{
				deletes.Add(kv.Key);
			}
		}

		foreach (var key in deletes)
		{
			dict.Remove(key);
		}
	}
}
