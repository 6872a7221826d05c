/*
 * Shows a short toast message under the object named "Camera". ShowAlertMessage instantiates the
 * prefab, Awake starts a pop-in scale animation and a timer, and the timer fades the sprite out
 * and destroys the object. The static objList counts live popups, so by default only one shows at
 * a time; clicking dismisses it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupAlert : MonoBehaviour
{
	public UILabel TextLabel;

	public UIWidget MsgPopUpSprite;

	public BoxCollider collider;

	/// <summary>
	/// Shared by all instances. The timer, the click handler and OnDestroy each remove the object,
	/// so the one-popup limit frees up again.
	/// </summary>
	private static List<GameObject> objList = new List<GameObject>();

	private float _duration = 1f;

	private IEnumerator _coroutine;

	public float Duration
	{
		get
		{
			return _duration;
		}
		// Setting the duration restarts the timer, so time counts from the moment of setting
		// rather than from Awake.
		set
		{
			_duration = value;
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
			}
			_coroutine = destroyAfterDelay(value);
			StartCoroutine(_coroutine);
		}
	}

	public static PopupAlert ShowAlertMessage(string msg, float _duration = 2f, string colorCode = "ff0000", int renderOrder = 10002, bool byPassLimit = false)
	{
		GameObject gameObject = GameObject.Find("Camera");
		// Returns null and shows nothing when no "Camera" object exists, or when a popup is
		// already live and byPassLimit is false.
		if (gameObject != null && (objList.Count < 1 || byPassLimit))
		{
			GameObject gameObject2 = null;
			if (gameObject2 == null)
			{
				gameObject2 = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/PopupAlert")) as GameObject);
			}
			Utility.ResetRenderOrder(gameObject2, renderOrder);
			gameObject2.transform.parent = gameObject.transform;
			gameObject2.transform.localPosition = Vector3.zero;
			gameObject2.transform.localScale = Vector3.zero;
			objList.Add(gameObject2);
			PopupAlert component = gameObject2.GetComponent<PopupAlert>();
			// Instantiate has already run Awake with the default 1-second timer; this replaces
			// that timer with the requested duration.
			component.Duration = _duration;
			// Wraps the message in an NGUI color tag; for example, "[ff0000]Hello[-]" draws red
			// text.
			component.TextLabel.text = "[" + colorCode + "]" + msg + "[-]";
			return component;
		}
		return null;
	}

	private void Awake()
	{
		base.transform.localScale = Vector3.zero;
		StartCoroutine(showMessageAnimation());
		_coroutine = destroyAfterDelay(_duration);
		StartCoroutine(_coroutine);
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		objList.Remove(base.gameObject);
	}

	private IEnumerator showMessageAnimation()
	{
		base.transform.localScale = new Vector3(0f, 0f, 0f);
		collider.enabled = false;
		// Scales up to 1.2, down to 0.8 and settles at 1 for a short bounce.
		CommonMethod.scaleTo(base.gameObject, new Vector3(1.2f, 1.2f, 1f), 0.15f);
		yield return new WaitForSeconds(0.15f);
		CommonMethod.scaleTo(base.gameObject, new Vector3(0.8f, 0.8f, 1f), 0.05f);
		yield return new WaitForSeconds(0.05f);
		CommonMethod.scaleTo(base.gameObject, Vector3.one, 0.02f);
		yield return new WaitForSeconds(0.1f);
	}

	private IEnumerator destroyAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		// Fades the sprite to transparent over 0.3 seconds and waits that long before destroying
		// the object.
		TweenAlpha.Begin(MsgPopUpSprite.gameObject, 0.3f, 0f);
		yield return new WaitForSeconds(0.3f);
		objList.Remove(base.gameObject);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void clicked()
	{
		collider.enabled = false;
		// Stops the timer and animation so they do not act on the object after it is destroyed.
		StopAllCoroutines();
		objList.Remove(base.gameObject);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
