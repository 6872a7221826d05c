/*
 * Shows one point of a star chain and moves it between locked, can-activate and activated stages.
 * changeStage is the entry for every change: from the untouched defaultStage (and, for Activated,
 * also from Locked) it swaps sprites at once, otherwise it starts a coroutine. Activating a node
 * that has a successor shrinks it, swaps in the lit sprite and calls activePoint on nextNode, so
 * lighting passes down the chain one node at a time. A null nextNode marks the last node, which
 * uses its own sprite pair and a white tint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SimpleJSON;

public class StarNode : MonoBehaviour
{
	/// <summary>
	/// defaultStage is the value every new node starts with; changeStage ignores it as a target and
	/// treats it as the starting stage that skips animation.
	/// </summary>
	public enum PointStage
	{
		defaultStage,
		Locked,
		CanActive,
		Activated,
	}

	protected PointStage stage;

	public UISprite point;
	public UISprite pointLight;

	public UISprite linkOff;
	public UISprite linkOn;
	/// <summary>
	/// Link drawn into this node from the previous one; when it is null, playCanActiveAnimate skips
	/// the link fill and resets the point to its off sprite instead.
	/// </summary>
	public AnimatedProgressBar linkAni;

	public UISprite value_base;
	public StarNode nextNode;
	public UISprite icon;
	public UILabel lb_value;
	/// <summary>
	/// Stat gains for reaching this node's level, written by the page, which shows only the first
	/// positive one.
	/// </summary>
	public int atkValue;
	public int hpValue;
	public int rhpValue;

	public string battleID;

	public List<ItemData> materialList;
	/// <summary>
	/// Level this node stands for; the page compares it with the god's next level to choose the
	/// node's stage.
	/// </summary>
	public int pointLevel;

	#region point Anim
	/// <summary>
	/// Playing the light animation.
	/// </summary>
	/// <returns>The play can active animate.</returns>
	protected IEnumerator playCanActiveAnimate()
	{
		// The link fills from 0 to 1 and the light is shown only after the 0.5 s wait.
		if (linkAni != null)
		{
			linkAni.setProgress(0f, 0);
			linkAni.setProgress(1, 0.5f);
			yield return new WaitForSeconds(0.5f);
			pointLight.gameObject.SetActive(true);
		}
		else
		{
			if (nextNode != null)
			{
				point.spriteName = "StarDot_Off";
			}
			else
			{
				point.spriteName = "Evo_Off";
			}
			pointLight.gameObject.SetActive(true);
		}

		pointLight.alpha = 0f;
		CommonMethod.faldInOut(pointLight.gameObject, 1f, 0.2f);

		// Scale up
		float animationDuration = 0.12f;
		// Pulse 1.2, then 0.8, then 1 over 0.12 + 0.08 + 0.05 = 0.25 s; each wait matches its
		// scaleTo duration, so the steps run one after another.
		CommonMethod.scaleTo(point.gameObject, new Vector3(1.2f, 1.2f, 1.2f), animationDuration);
		yield return new WaitForSeconds(animationDuration);
		if (nextNode == null)
			CommonMethod.TintTo(point.gameObject, Color.white, animationDuration, 0f);

		// Scale down
		animationDuration = 0.08f;
		CommonMethod.scaleTo(point.gameObject, new Vector3(0.8f, 0.8f, 0.8f), animationDuration);
		yield return new WaitForSeconds(animationDuration);

		// Scale to normal
		animationDuration = 0.05f;
		CommonMethod.scaleTo(point.gameObject, Vector3.one, animationDuration);
		yield return new WaitForSeconds(animationDuration);
		// stage becomes CanActive only here, so until the pulse ends changeStage still compares
		// against the old stage.
		onCanActiveAnuimateEnd();
	}

	/// <summary>
	/// Playing the light animation.
	/// </summary>
	/// <returns>The play activated animate.</returns>
	protected IEnumerator playActivatedAnimate()
	{
		// Touch input is blocked for 1 s, which covers this coroutine's waits: 0.37 s with a next
		// node, 0.25 s without.
		Utility.ShowTouchBlockAndDismissAfterDelay(1.0f);
		pointLight.alpha = 0f;

		CommonMethod.faldInOut(pointLight.gameObject, 0, 0.2f);

		float animationDuration = 0.12f;

		// A node with a successor shrinks to nothing, swaps to its lit sprite while invisible,
		// then starts the next node's can-activate change before its own pulse.
		if (nextNode != null)
		{
			CommonMethod.scaleTo(point.gameObject, Vector3.zero, animationDuration);
			yield return new WaitForSeconds(animationDuration);
			point.spriteName = "StarDot_On";

			// Lighten next
			nextNode.activePoint();
		}
		else
		{
			point.spriteName = "Evo_On";
			CommonMethod.TintTo(point.gameObject, Color.white, animationDuration, 0f);
		}

		// Scale up
		animationDuration = 0.12f;
		CommonMethod.scaleTo(point.gameObject, new Vector3(1.2f, 1.2f, 1.2f), animationDuration);
		yield return new WaitForSeconds(animationDuration);

		// Scale down
		animationDuration = 0.08f;
		CommonMethod.scaleTo(point.gameObject, new Vector3(0.8f, 0.8f, 0.8f), animationDuration);
		yield return new WaitForSeconds(animationDuration);

		// Scale to normal 
		animationDuration = 0.05f;
		CommonMethod.scaleTo(point.gameObject, Vector3.one, animationDuration);
		yield return new WaitForSeconds(animationDuration);
	}

	protected void onCanActiveAnuimateEnd()
	{
		stage = PointStage.CanActive;
	}
	#endregion

	#region Button Action

	public void pointClicked()
	{
		
	}

	#endregion


	#region Helper Function

	public void activePoint()
	{
		changeStage(PointStage.CanActive);
	}

	public void changeStage(PointStage targetStage)
	{
		// Returns early for defaultStage or for the stage already stored.
		if(targetStage == PointStage.defaultStage || stage == targetStage)
		{
			return;
		}

		switch(targetStage)
		{
			case PointStage.Locked:
				stage = targetStage;
				// Locking restores the light's scale, hides it, puts the off sprite back and
				// empties the link with no animation.
				pointLight.transform.localScale = Vector3.one;
				pointLight.gameObject.SetActive(false);

				if (nextNode == null)
				{
					point.spriteName = "Evo_Off";
				}
				else
				{
					point.spriteName = "StarDot_Off";
				}

				if (linkAni != null)
				{
					linkAni.setProgress(0f, 0);
				}

				break;
			
			case PointStage.CanActive:

				// Only a fresh node snaps to CanActive; from Locked or Activated the animation
				// runs and stores the stage when it ends.
				if(stage == PointStage.defaultStage)
				{
					stage = targetStage;
					pointLight.gameObject.SetActive(true);
					if (linkAni != null)
					{
						linkAni.setProgress(1f, 0);
					}

					if (nextNode == null)
					{
						// Last one
						point.spriteName = "Evo_Off";
						point.color = Color.white;
					}
					else
					{
						point.spriteName = "StarDot_Off";
					}
				}else
				{
					// Play effect
					StartCoroutine(playCanActiveAnimate());
				}
				break;

			case PointStage.Activated:
				// Snaps with no animation from defaultStage or Locked; otherwise the stage is
				// stored at once and the animation, which also lights nextNode, is started.
				if(stage == PointStage.defaultStage || stage == PointStage.Locked)
				{
					stage = targetStage;
					pointLight.gameObject.SetActive(false);
					if (nextNode == null)
					{
						// Last one
						point.spriteName = "Evo_On";
						point.color = Color.white;
					}
					else
					{
						point.spriteName = "StarDot_On";
					}
				}
				else
				{
					// Play effect
					stage = targetStage;
					StartCoroutine(playActivatedAnimate());
				}
				break;
		}	
	}
	#endregion
}
