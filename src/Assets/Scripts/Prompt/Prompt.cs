/*
 * Drives one badge icon: setupPromptType shows or hides the object and picks the atlas and sprite
 * for the given prompt type, and only the general alert spins.
 */
using UnityEngine;

public class Prompt : MonoBehaviour
{
	[SerializeField]
	protected UIAtlas gernalAlertAtlas;

	[SerializeField]
	protected UIAtlas otherAlertAtlas;

	public PromptInspector.PromptType type;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void setupPromptType(PromptInspector.PromptType type)
	{
		// The object is reactivated and the rotation tween switched off first, so an icon does not
		// keep tween state from an earlier type.
		base.gameObject.SetActive(value: true);
		// Expects TweenRotation and UISprite components on the same object.
		TweenRotation component = GetComponent<TweenRotation>();
		component.enabled = false;
		this.type = type;
		switch (type)
		{
		case PromptInspector.PromptType.None:
			base.gameObject.SetActive(value: false);
			break;
		// Only the general alert uses the general atlas and the spinning tween. The other types
		// share otherAlertAtlas and differ by color: star-up is green, summon yellow, and
		// quality-up and level-up red.
		case PromptInspector.PromptType.GeneralAlert:
			GetComponent<UISprite>().atlas = gernalAlertAtlas;
			GetComponent<UISprite>().spriteName = "Alert";
			component.enabled = true;
			break;
		case PromptInspector.PromptType.Pet_CanStartUp:
		case PromptInspector.PromptType.God_CanStartUp:
			GetComponent<UISprite>().atlas = otherAlertAtlas;
			GetComponent<UISprite>().spriteName = "Alert_Green";
			break;
		case PromptInspector.PromptType.Pet_CanSummon:
		case PromptInspector.PromptType.God_CanSummon:
			GetComponent<UISprite>().atlas = otherAlertAtlas;
			GetComponent<UISprite>().spriteName = "Alert_Yellow";
			break;
		case PromptInspector.PromptType.Pet_CanQualityUp:
		case PromptInspector.PromptType.God_CanLevelUp:
			GetComponent<UISprite>().atlas = otherAlertAtlas;
			GetComponent<UISprite>().spriteName = "Alert_Red";
			break;
		}
	}
}
