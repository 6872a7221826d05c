/*
 * Marks selected blocks with dots and sends pooled fly objects along them. Show hides the earlier
 * dots. With two or more blocks it enables the component, lights one dot per block, and takes the
 * fly colour from the first block's type. Update spawns flies one at a time up to HowManyFly. Each
 * extra target fly shortens the spawn period by 5% and raises the speed by 5%. Flies come back
 * through PoolFly, which decrements flyCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GroupDots : MonoBehaviour
{
	public TweenAlpha tween;

	[Header("- 烏蠅 -")]
	public GameObject flyPrefab;
	public int flyCount = 0;
	public float flyTime = 0f;

	[Header("Component")]
	public GameObject[,] map = new GameObject[7, 5];

	public List<GameObject> listOn = new List<GameObject>();

	public Stack<GameObject> flyPool = new Stack<GameObject>();

	public float flySpeedBase = 1f;
	public float flySpeed = 1f;
	public float flyPeriod = 0.1f;

	public Color flyColor = Color.white;

	public void Reset()
	{
		foreach (var obj in map)
		{
			obj.SetActive(false);
		}

		listOn.Clear();

		// AddMissingComponent reuses an existing TweenAlpha, so repeated resets reconfigure the
		// same tween instead of stacking new ones.
		tween = gameObject.AddMissingComponent<TweenAlpha>();
		tween.from = .7f;
		tween.to = 1f;
		tween.style = UITweener.Style.PingPong;
		tween.duration = .5f;
		tween.enabled = false;
	}

	internal void Show(List<Block> list)
	{
		foreach (var dot in listOn)
		{
			dot.SetActive(false);
		}
		listOn.Clear();

		// A disabled component gets no Update calls, so no new flies spawn while fewer than two
		// blocks are selected.
		enabled = (list.Count >= 2);

		if (enabled)
		{
			foreach (var blk in list)
			{
				int x = (int)(blk._posInBoard.x);
				int y = (int)(blk._posInBoard.y);

				map[x, y].SetActive(true);

				listOn.Add(map[x, y]);
			}

			switch ((BlockType)(list[0]._type))
			{
				case BlockType.COLOR_RED: flyColor = new Color32((byte)190, (byte)35, (byte)20, (byte)255); break;
				case BlockType.COLOR_BLUE: flyColor = new Color32((byte)25, (byte)105, (byte)195, (byte)255); break;
				case BlockType.COLOR_GREEN: flyColor = new Color32((byte)35, (byte)195, (byte)0, (byte)255); break;
				case BlockType.COLOR_YELLOW: flyColor = new Color32((byte)230, (byte)190, (byte)0, (byte)255); break;
				default: flyColor = Color.white; break;
			}
		}
	}

	void Update()
	{
		int fc = HowManyFly();
		// With fc 7, the period is 0.1 × 0.95^7 ≈ 0.0698 s and the speed is about 1.407 times the
		// base.
		float flyPeriod = this.flyPeriod * Mathf.Pow(0.95f, fc);
		this.flySpeed = this.flySpeedBase * Mathf.Pow(1.05f, fc);

		if (flyCount < fc)
		{
			if ((Time.time - flyTime).CompareTo(flyPeriod) >= 0)
			{
				var fly = GetFly();
				fly.group = this;
				fly.SetToBegin();
				fly.gameObject.SetActive(true);
				flyCount++;
				flyTime = Time.time;
			}
		}
	}

	int HowManyFly()
	{
		if (listOn.Count > 0)
		{
			int i = listOn.Count;
			// One extra fly is added for every two dots beyond the first. For example, 5 dots give
			// 5 + floor(4 / 2) = 7.
			int j = Mathf.FloorToInt((i - 1) / 2f);

			return i + j;
		}
		return 0;
	}

	PathFlyDot GetFly()
	{
		GameObject obj = null;

		if (flyPool.Count > 0)
		{
			obj = flyPool.Pop();
		}

		if (obj == null)
		{
			// New flies are parented under this group at unit scale. Pooled flies keep the parent
			// they already have.
			obj = GameObject.Instantiate(flyPrefab) as GameObject;
			obj.transform.parent = transform;
			obj.transform.localScale = Vector3.one;
		}
		
		return obj.GetComponent<PathFlyDot>();
	}

	internal void PoolFly(PathFlyDot fly)
	{
		fly.gameObject.SetActive(false);
		flyPool.Push(fly.gameObject);

		flyCount--;
	}
}
