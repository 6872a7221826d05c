/*
 * Switches the co-op banner between "my turn" and "member's turn". ShowMyTurn replays the my-turn
 * tween. If the member banner is visible, it also slides that banner out by fading it and moving
 * it to x -300, then deactivates it. ShowMemberTurn hides the my-turn banner and shows the member
 * banner. On its first appearance the banner slides in with the count. Later calls with a smaller
 * count crossfade to the new number through the effect label. remain holds the last count passed
 * in.
 */
using UnityEngine;
using System.Collections;
using System;

public class CoopNotice : MonoBehaviour
{
	public UIWidget uiMyTurn;

	public UIWidget uiMemberTurn;

	public Transform uiMemberOffset;
	public UILabel turnRemainToMe;

	public UILabel effect;

	public int remain = 0;

	public AnimationCurve moveInCurve;
	public AnimationCurve moveOutCurve;

	public void ShowMyTurn()
	{
		uiMyTurn.gameObject.SetActive(true);

		var tween = uiMyTurn.GetComponent<TweenPosition>();
		if (tween != null)
		{
			tween.ResetToBeginning();
			tween.PlayForward();
		}

		if (uiMemberTurn.gameObject.activeInHierarchy)
		{
			StartCoroutine(BannerMoveOut());
		}
	}

	public void ShowMemberTurn(int turnToMe = 1)
	{
		var firstTime = !uiMemberTurn.gameObject.activeInHierarchy;
		// Only a decrease counts as different. With remain 3, a call with 2 runs TextEffect(2). A
		// call with 4 stores remain 4 but leaves the label text as it was.
		var different = turnToMe < remain;
		
		uiMyTurn.gameObject.SetActive(false);
		uiMemberTurn.gameObject.SetActive(true);
		remain = turnToMe;
		
		if (firstTime)
		{
			turnRemainToMe.text = turnToMe.ToString();

			StartCoroutine(BannerMoveIn());
		}
		else if (different)
		{
			StartCoroutine(TextEffect(turnToMe));
		}
	}

	IEnumerator BannerMoveIn()
	{
		var from = new Vector3(-300, 0, 0);
		var to = Vector3.zero;

		uiMemberOffset.localPosition = from;
		uiMemberTurn.alpha = 0f;

		var eof = new WaitForEndOfFrame();
		var s = Time.time;
		var e = s + (0.3f);

		// Each animation is driven by elapsed time rather than frame count. Because the last frame
		// may stop short of t = 1, the end values are assigned after the loop.
		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));
			uiMemberTurn.alpha = t;

			// Alpha rises linearly, while the position follows the inspector curve from x -300 to
			// 0.
			t = moveInCurve.Evaluate(t);
			uiMemberOffset.localPosition = Vector3.Lerp(from, to, t);

			yield return eof;
		}

		uiMemberTurn.alpha = 1f;
		uiMemberOffset.localPosition = to;
	}

	IEnumerator BannerMoveOut()
	{
		var from = Vector3.zero;
		var to = new Vector3(-300, 0, 0);

		uiMemberOffset.localPosition = from;
		uiMemberTurn.alpha = 1f;

		var eof = new WaitForEndOfFrame();
		var s = Time.time;
		var e = s + (0.3f);

		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));
			uiMemberTurn.alpha = 1f - t;

			t = moveOutCurve.Evaluate(t);
			uiMemberOffset.localPosition = Vector3.Lerp(from, to, t);

			yield return eof;
		}

		uiMemberTurn.alpha = 0f;
		uiMemberTurn.gameObject.SetActive(false);
	}

	IEnumerator TextEffect(int turn)
	{
		effect.text = turn.ToString();
		effect.alpha = 0f;
		effect.gameObject.SetActive(true);

		var eof = new WaitForEndOfFrame();
		var s = Time.time;
		var e = s + (0.5f);
		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.Clamp01(Mathf.InverseLerp(s, e, Time.time));

			effect.alpha = t;
			// The old number fades out as the effect label fades in and shrinks from 1.2 to 1 over
			// 0.5 s. Afterwards the real label takes the new number at full alpha and the effect
			// is hidden.
			turnRemainToMe.alpha = 1f - t;

			effect.transform.localScale = Vector3.Lerp(new Vector3(1.2f, 1.2f, 1f), Vector3.one, t);

			yield return eof;
		}

		effect.gameObject.SetActive(false);
		turnRemainToMe.text = turn.ToString();
		turnRemainToMe.alpha = 1f;
	}
}
