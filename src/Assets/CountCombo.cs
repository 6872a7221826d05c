/*
 * Displays a combo: on Show it writes the count and the bonus percentage from
 * core.GetComboMultiple, then pops the count label in with a 0.1-second fade and scale.
 */
using UnityEngine;

public class CountCombo : Counter
{
	public CoreGameSystem core;
	public UILabel comboCount;
	public UILabel comboMultiple;

	public override void Show(int count)
	{
		base.Show(count);

		comboCount.text = count.ToString();
		// A multiple of 0.15 is shown as "+15%", floored.
		comboMultiple.text = string.Format("+{0}%", Mathf.FloorToInt(core.GetComboMultiple(count) * 100f));
		ShowAnimation();
	}

	private void ShowAnimation()
	{
		comboCount.alpha = 0;
		comboCount.transform.localScale = Vector3.zero;

		TweenAlpha tween_alpha = TweenAlpha.Begin(comboCount.gameObject, 0.1f, 1f);
		tween_alpha.from = 0f;
		tween_alpha.style = UITweener.Style.Once;

		TweenScale tween_scale = TweenScale.Begin(comboCount.gameObject, 0.1f, Vector3.one);
		tween_scale.from = Vector3.zero;
		tween_scale.style = UITweener.Style.Once;
	}
}
