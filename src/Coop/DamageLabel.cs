/*
 * Parents the label under a panel at a start point, then over one second raises it 60 units while
 * fading it out, and destroys it.
 */
using System.Collections;
using UnityEngine;

public class DamageLabel : MonoBehaviour
{
	public void Pop(string value, GameObject panel, Vector3 fromPos)
	{
		UILabel label = GetComponent<UILabel>();
		label.text = value;
		transform.parent = panel.transform;
		transform.localScale = Vector3.one;
		transform.localPosition = fromPos;
		StartCoroutine(Rise(label));
	}

	IEnumerator Rise(UILabel label)
	{
		Vector3 from = transform.localPosition;
		float start = Time.time;
		// t is recomputed after each frame from the elapsed time. At half a second t is 0.5, so
		// the label sits 30 up at alpha 0.5.
		for (float t = 0f; t < 1f; t = Mathf.Clamp01((Time.time - start) / 1f))
		{
			transform.localPosition = from + Vector3.up * 60f * t;
			label.alpha = 1f - t;
			yield return null;
		}
		Destroy(gameObject);
	}
}
