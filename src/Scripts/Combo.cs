/*
 * Shows a combo counter that climbs toward a target one step every 0.2 seconds and pops the label
 * in on each step. addCombos raises the target and restarts the counting coroutine, which keeps
 * the current count; resetCombo zeroes both counts and hides the object.
 */
using UnityEngine;
using System.Collections;

public class Combo : MonoBehaviour
{
	public CoreGameSystem core;
	public UIWidget widget;
	public UILabel comboCount;

	private readonly WaitForSeconds w02 = new WaitForSeconds(0.2f);
	private Coroutine co;

	private int current;
	private int target;

	public bool selfFadeout;
	public float fadeTime = 2.8f;

	/************************************/
	#region Respons
	/************************************/
	public void resetCombo()
	{
		this.current = this.target = 0;
		this.widget.alpha = 0;
		this.gameObject.SetActive(false);
	}
	/************************************/
	#endregion
	/************************************/




	public void addCombos(int addCount)
	{
		this.target += addCount;
		// Counting starts only once the target reaches 2: after addCombos(1) twice, count 1
		// changes nothing on screen, then 2 is shown.
		if (this.target > 1) 
		{ 
			this.gameObject.SetActive(true);

			if (this.co != null) {
				this.StopCoroutine(this.co);
			}

			this.co = this.StartCoroutine(this.showComboOneByOne()); 
		}
	}

	IEnumerator showComboOneByOne()
	{
		while (this.current < this.target)
		{
			// Cancels a pending resetCombo so the counter does not fade out while still climbing.
			this.CancelInvoke();

			yield return this.w02;
			this.showCombo(++this.current);
		}
	}



	public void showCombo(int count)
	{
		this.current = count;

		if (count >= 2) 
		{ 
			this.widget.alpha = 1;
			this.comboCount.text = count.ToString(); 
			this.showAnimation();

			if (this.selfFadeout) 
			{
				this.Invoke("resetCombo", this.fadeTime);
			}
		}
	}

	private void showAnimation()
	{
		this.comboCount.alpha = 0;
		this.comboCount.transform.localScale = Vector3.zero;

		TweenAlpha alp = TweenAlpha.Begin(this.comboCount.gameObject, 0.1f, 1);
		alp.from = 0f;
		alp.style = UITweener.Style.Once;

		TweenScale sca = TweenScale.Begin(this.comboCount.gameObject, 0.1f, Vector3.one);
		sca.from = Vector3.zero;
		sca.style = UITweener.Style.Once;
	}
}
