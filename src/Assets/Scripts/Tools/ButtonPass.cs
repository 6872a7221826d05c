/*
 * Turns the pass button on or off by switching its collider for clicks and tinting its sprite dark
 * or white.
 */
using UnityEngine;

public class ButtonPass : MonoBehaviour
{
	public UISprite sprite;
	public UISprite light;
	public BoxCollider box;
	public UIButton btn;

	public Color colorWhenEnable = Color.white;
	public Color colorWhenDisable = new Color32 (30,30,30,255);

	public void Disable(bool disable = true)
	{
		box.enabled = !disable;
		sprite.color = disable? colorWhenDisable : colorWhenEnable;
	}
}
