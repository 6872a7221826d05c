/*
 * Shows one page of a horizontal strip, moved in steps of 640 units, either at once by SetPage or
 * animated by SlideTo, and keeps the page dots in step. The arrow handlers step the page value by
 * +1 or -1 and enable each arrow only if a further defined page exists. Update separately relights
 * the dots whenever the scroll view's x changes. Move adds a brief full-then-empty flash of two
 * bars after the base slide.
 */
using System;
using System.Collections;
using UnityEngine;

public class PetDetailBottomUI : DetailBottomUI
{
	public enum DetailBox
	{
		Info,
		PVE,
		/// <summary>
		/// The group x is the page value times 640, so PVP sits at -640, Info at 0 and PVE at 640.
		/// </summary>
		PVP = -1
	}

	public PetDetailPage_v2 detail;
	public UIPanel panel;
	public DetailBox showing;
	public UIScrollView viewer;
	public UIWidget group;
	public UISprite dotInfo;
	public UISprite dotPVE;
	public UISprite dotPVP;
	public UIButton arrowLeft;
	public UIButton arrowRight;
	public UIWrapContent wrap;
	private float lastX;
	private float viewX;
	private readonly Type typeBox = typeof(DetailBox);

	public void SetPage(DetailBox page)
	{
		float num = (int)page * 640f;
		showing = page;
		dotPVP.spriteName = (dotPVE.spriteName = (dotInfo.spriteName = "Dot_Off"));
		GetDot(showing).spriteName = "Dot_On";
		group.transform.localPosition = new Vector3(num, 285f, 0f);
		// Syncing lastX keeps Update from overriding the dots set just above on the next frame.
		lastX = viewer.transform.localPosition.x;
	}

	protected override IEnumerator Move(bool forward, float dur = 0.3f, 
		float delay = 0f)
	{
		yield return StartCoroutine(base.Move(forward, dur, delay));
		detail.pve.bar.value = 1f;
		detail.pvp.bar.value = 1f;
		yield return new WaitForSeconds(0.15f);
		detail.pve.bar.value = 0f;
		detail.pvp.bar.value = 0f;
	}

	public void OnClick_Left()
	{
		// From Info (0) this goes to PVE (1). The left arrow is then disabled because 2 is not
		// defined, and the right arrow is enabled because 0 is.
		int num = (int)showing + 1;
		if (Enum.IsDefined(typeBox, num))
		{
			StartCoroutine(SlideTo((DetailBox)num));
			arrowLeft.SetState((!Enum.IsDefined(typeBox, num + 1))
				? UIButtonColor.State.Disabled 
				: UIButtonColor.State.Normal, true);
			arrowRight.SetState((!Enum.IsDefined(typeBox, num - 1)) 
				? UIButtonColor.State.Disabled 
				: UIButtonColor.State.Normal, true);
		}
	}

	public void OnClick_Right()
	{
		int num = (int)showing - 1;
		if (Enum.IsDefined(typeBox, num))
		{
			StartCoroutine(SlideTo((DetailBox)num));
			arrowLeft.SetState((!Enum.IsDefined(typeBox, num + 1))
				? UIButtonColor.State.Disabled 
				: UIButtonColor.State.Normal, true);
			arrowRight.SetState((!Enum.IsDefined(typeBox, num - 1))
				? UIButtonColor.State.Disabled 
				: UIButtonColor.State.Normal, true);
		}
	}

	public IEnumerator SlideTo(DetailBox to)
	{
		if (showing != to)
		{
			float t0 = Time.time;
			float tf = t0 + 0.2f;
			WaitForEndOfFrame eof = new WaitForEndOfFrame();
			Vector3 vs = group.transform.localPosition;
			float xs = vs.x;
			float xt = (int)to * 640;
			// showing changes before the animation, so the dots switch at once and a quick second
			// click steps on from the target page.
			showing = to;
			dotPVP.spriteName = (dotPVE.spriteName = (dotInfo.spriteName = "Dot_Off"));
			GetDot(showing).spriteName = "Dot_On";
			viewer.panel.sortingOrder = 8;
			while (Time.time < tf)
			{
				float t = Mathf.InverseLerp(t0, tf, Time.time);
				t = curve.Evaluate(t);
				float num = Mathf.LerpUnclamped(xs, xt, t);
				group.transform.localPosition = new Vector3(num, 285f, 0f);
				yield return eof;
			}
			group.transform.localPosition = new Vector3(xt, 285f, 0f);
		}
	}

	private UISprite GetDot(DetailBox which)
	{
		switch (which)
		{
			default:
				return dotInfo;
			case DetailBox.PVE:
				return dotPVE;
			case DetailBox.PVP:
				return dotPVP;
		}
	}

	private void Update()
	{
		viewX = viewer.transform.localPosition.x;
		if (lastX != viewX)
		{
			dotPVP.spriteName = (dotPVE.spriteName = (dotInfo.spriteName = "Dot_Off"));
			// Maps the scroll x to a slot. For -640, the C# remainder is -1, its absolute value is
			// 1, and PVP lights. For 1280 the slot is 2, so PVE lights. A value such as 2.6 rounds
			// to 3 and falls through to Info.
			float value = Mathf.Abs(viewX / 640f % 3f);
			switch (Mathf.RoundToInt(value))
			{
				default:
					GetDot(DetailBox.Info).spriteName = "Dot_On";
					break;
				case 1:
					GetDot(DetailBox.PVP).spriteName = "Dot_On";
					break;
				case 2:
					GetDot(DetailBox.PVE).spriteName = "Dot_On";
					break;
			}
			lastX = viewX;
		}
	}
}
