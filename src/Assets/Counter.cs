/*
 * Shows a running count once it reaches two, and can hide itself after fadeTime seconds. Hide
 * zeroes the count, so Add starts again from nothing.
 */
using UnityEngine;

public class Counter : MonoBehaviour
{
	public bool selfFadeout;
	public float fadeTime = 2.8f;
	protected int count;

	public void Add(int add)
	{
		count += add;
		if (count >= 2) Show(count);
	}

	public virtual void Show(int count)
	{
		this.count = count;
		gameObject.SetActive(true);
		CancelInvoke("Hide");
		if (selfFadeout) Invoke("Hide", fadeTime);
	}

	public void Hide()
	{
		count = 0;
		gameObject.SetActive(false);
	}
}
