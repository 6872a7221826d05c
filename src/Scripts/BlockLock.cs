/*
 * A lock overlay that sits on one block, with two variants. Lock anchors the widget over the
 * block, plays Entry and then loops Idle. When Entry ends, the countdown label appears with the
 * value of times. When Destroy ends, the object removes itself. Countdown clamps to zero and marks
 * the lock ended at zero. LockChain counts down on Hit and allows touch and destroy. LockRock
 * counts down on NextRound. Both play Destroy through LockBreak when they reach zero and return
 * true, which tells BlockAppendage to drop them.
 */
using UnityEngine;
using Spine;

public abstract class BlockLock : MonoBehaviour
{
	public int id;

	public int times = 1;

	public UIWidget widget;

	public SkeletonAnimation spine;

	public UILabel countdown;

	public bool ended;

	public virtual void Lock(Block blk)
	{
		if (blk != null)
		{
			id = blk.GetInstanceID();
			widget.SetAnchor(blk.gameObject, -1, -1, 1, 1);

			spine.state.ClearTrack(0);
			spine.state.SetAnimation(0, "Entry", false);
			spine.state.AddAnimation(0, "Idle", true, 0);

			// The countdown stays hidden until the Entry animation finishes, when the End handler
			// calls Countdown.
			countdown.alpha = 0f;

			// The handler switches on the name of the animation that just finished on the track,
			// so the countdown start is tied to the end of Entry and self-removal to the end of
			// Destroy.
			spine.state.End += (state, track) =>
			{
				switch (state.GetCurrent(track).Animation.Name)
				{
					case "Entry":
						Countdown(times);
						break;

					case "Destroy":
						SelfDestroy();
						break;
				}
			};
		}
	}

	public virtual bool NextRound()
	{
		return false;
	}

	public virtual bool Hit()
	{
		return false;
	}

	/// <summary>
	/// Worked case for a chain with times 1: Hit calls Countdown(0), which sets ended and returns
	/// false, so Hit plays LockBreak and returns true. With times 3, Countdown(2) pops the label to
	/// "2" and returns true.
	/// </summary>
	public virtual bool Countdown(int v)
	{
		if (v < 0) v = 0;

		times = v;
		countdown.text = string.Format("{0}", v);

		if (v > 0)
		{
			countdown.transform.localScale = Vector3.one * 2.5f;
			countdown.alpha = 0f;

			TweenScale.Begin(countdown.gameObject, 0.3f, Vector3.one);
			TweenAlpha.Begin(countdown.gameObject, 0.3f, 1f);

			return true;
		}
		else
		{
			ended = true;
			return false;
		}
	}

	public virtual void LockBreak()
	{
		TweenAlpha.Begin(countdown.gameObject, 0.2f, 0f);
		spine.state.ClearTrack(0);
		spine.state.SetAnimation(0, "Destroy", false);
	}

	public virtual void SelfDestroy()
	{
		// Destroy is deferred to the end of the frame, so the object is first unparented and
		// deactivated to take it out of the hierarchy right away.
		this.transform.parent = null;
		this.gameObject.SetActive(false);
		GameObject.Destroy(this.gameObject);
	}

	public virtual bool AbleTouch()
	{
		return false;
	}

	public virtual bool AbleDestroy()
	{
		return false;
	}
}

public class LockChain : BlockLock
{
	public override void Lock(Block blk)
	{
		base.Lock(blk);
		if (blk != null)
		{
			SoundManger.PlaySound("block-lock-1.wav");
		}
	}

	public override void LockBreak()
	{
		base.LockBreak();
		SoundManger.PlaySound("sparklning-1.wav");
	}

	public override bool AbleTouch()
	{
		return true;
	}

	public override bool AbleDestroy()
	{
		return true;
	}

	public override bool Hit()
	{
		if (!Countdown(times - 1))
		{
			LockBreak();
			return true;
		}
		return false;
	}
}

public class LockRock : BlockLock
{
	public override void Lock(Block blk)
	{
		base.Lock(blk);
		if (blk != null)
		{
			SoundManger.PlaySound("shield-2.wav");
		}
	}

	public override void LockBreak()
	{
		base.LockBreak();
		SoundManger.PlaySound("hit-5.wav");
	}

	public override bool NextRound()
	{
		if (!Countdown(times - 1))
		{
			LockBreak();
			return true;
		}
		return false;
	}
}
