/*
 * Scrolls the attached mesh's main texture sideways between go() and stop(), moving the X offset
 * by _speed per sixtieth of a second and wrapping it once past 1.
 */
using UnityEngine;

public class BackgroundTransition : MonoBehaviour {
	public float offsetX = 0.0f;
	public float offsetY = 0.0f;

	private bool _go;

	public float _speed = 0.005f;

	// Update is called once per frame
	void Update () {
		if (_go) {
			offsetX += _speed * (60f * Time.deltaTime);
			
			if (offsetX > 1)
				offsetX--;
			
			gameObject.GetComponent<MeshRenderer> ().material.mainTextureOffset = new Vector2 (offsetX, offsetY);
		}
	}

	public void go()
	{
		_go = true;
	}

	public void stop()
	{
		_go = false;
	}
}
