/*
 * Runs an on/off auto button: Set swaps the icon and glow sprites together and stores the state
 * that Toggle flips; Disable blocks clicks through the collider and dims the icon.
 */
using UnityEngine;

public class ButtonAuto : MonoBehaviour
{
	public UISprite sprite;
	public UISprite light;
	public BoxCollider box;
	public UIButton btn;

	public bool isTurnOn;
	public Color colorWhenEnable = Color.white;
	public Color colorWhenDisable = new Color32 (30,30,30,255);

	public void Set(bool turnOn)
	{
		if (turnOn)
			sprite.spriteName = light.spriteName = "Auto_On";
		else
			sprite.spriteName = light.spriteName = "Auto";
		isTurnOn = turnOn;
	}

	public void Disable(bool disable = true)
	{
		box.enabled = !disable;
		sprite.color = disable? colorWhenDisable : colorWhenEnable;
	}

	public void Toggle()
	{
		Set(!isTurnOn);
	}
}
