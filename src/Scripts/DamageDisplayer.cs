/*
 * Base for floating numbers drawn on a UILabel. Each Show method sets displayText and a deadline
 * of now plus destroyAfter, then restarts the subclass's Show coroutine. Update watches that
 * deadline. Once it passes, Update stops all coroutines and runs FadeOut. One second after the
 * deadline it destroys the object whether or not the fade has finished. Repeated calls accumulate
 * into displayDamage and push the deadline back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public abstract class DamageDisplayer : MonoBehaviour
{
    public UILabel label;

    public string displayText = string.Empty;

    public float destroyAfter = 1f;
	
	public bool isHeal;

	public int displayDamage;

	public bool justText;

	protected Coroutine last;

	public float timeForceDestroy;

	public bool destroying;

	protected readonly WaitForEndOfFrame eof = new WaitForEndOfFrame();
	
	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
		if (!destroying)
		{
			if (Time.time.CompareTo(timeForceDestroy) >= 0)
			{
				destroying = true;
				StopAllCoroutines();
				StartCoroutine(FadeOut());
			}
		}
		else
		{
			// This one-second check is a backstop in case FadeOut is slower or never reaches its
			// Destroy.
			if ((Time.time - timeForceDestroy).CompareTo(1f) >= 0)
			{
				Destroy(this.gameObject);
			}
		}
	}
	
	public virtual void ShowDamage(int damage)
	{
		isHeal = damage < 0;
		// Damage accumulates across calls: ShowDamage(30) then ShowDamage(20) shows "50". isHeal
		// follows only the sign of the latest call.
		displayDamage += damage;

		displayText = displayDamage.ToString();

		timeForceDestroy = Time.time + destroyAfter;

		// Stopping the previous Show ensures only one animation runs, and the new one starts from
		// its beginning.
		if(last != null) StopCoroutine(last);
		last = StartCoroutine(Show());
	}

	public virtual void ShowHeal(int heal)
	{
		isHeal = true;
		displayDamage += Mathf.Abs(heal);
		// Heals add absolute values and show a plus sign. For example, ShowHeal(-15) then
		// ShowHeal(10) shows "+25".
		displayText = "+" + Mathf.Abs(displayDamage).ToString();
		destroyAfter = 1.25f;

		timeForceDestroy = Time.time + destroyAfter;

		if (last != null) StopCoroutine(last);
		last = StartCoroutine(Show());
	}

	public virtual void ShowBuff(string desc)
	{
		label = GetComponent<UILabel>();
		label.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
		label.fontSize =28;
		justText = true;

		displayText = desc;
		destroyAfter = 2;

		timeForceDestroy = Time.time + destroyAfter;

		if (last != null) StopCoroutine(last);
		last = StartCoroutine(Show());

	}

	protected abstract IEnumerator Show();

	protected virtual void SetLabel()
	{
		label = GetComponent<UILabel>();
		label.alpha = 1f;
		// Heal text is green and everything else is white. Subclasses may recolour it after this
		// call.
		label.color = isHeal ? Color.green : Color.white;
		label.text = displayText;
	}

	protected virtual IEnumerator FadeOut()
	{
		var s = Time.time;
		var e = s + (0.3f);
		while (Time.time.CompareTo(e) < 0)
		{
			var t = Mathf.InverseLerp(s, e, Time.time);
			label.alpha = 1f - t;

			yield return eof;
		}

		Destroy(this.gameObject);
	}
}
