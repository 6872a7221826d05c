using System.Collections.Generic;
using UnityEngine;

// pulses every skill-ready mask of the team together, in place of each mask's own tween
public class SkillReadyLightControl : MonoBehaviour
{
	public float period = 1f;
	List<UITexture> masks = new List<UITexture>();

	public void Add(UITexture mask)
	{
		if (mask != null && !masks.Contains(mask)) masks.Add(mask);
	}

	void Update()
	{
		float alpha = Mathf.PingPong(Time.time * 2f / period, 1f);
		foreach (UITexture mask in masks)
		{
			if (mask != null && mask.gameObject.activeInHierarchy) mask.alpha = alpha;
		}
	}
}
