/*
 * Static helpers for NGUI tweens and UI upkeep. Each tween helper starts a tween on the target
 * through its Begin factory, then sets style, delay and easing, attaches the finish callback, and
 * returns the tween so the caller can adjust it further. The other helpers keep an FPS reading in
 * static counters, shift widget depths across a hierarchy, and instantiate popups under the right
 * UI layer.
 */
using UnityEngine;


public class CommonMethod
{

	/// <summary>
	/// Running state shared by every call of updateFPSString: seconds gathered, frames counted
	/// since the last reading, and the last computed rate.
	/// </summary>
	protected static float dt = 0.0f;
	protected static float fps = 0.0f;
	protected static int frameCount = 0;

	public static TweenAlpha faldInOut(GameObject target, float alpha, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method method = UITweener.Method.Linear, EventDelegate.Callback endEvent = null)
	{
		TweenAlpha fader = TweenAlpha.Begin(target, duration, alpha);
		fader.style = style;
		fader.delay = delay;
		fader.method = method;
		// Add appends endEvent to onFinished, whereas the other helpers use Set, which replaces
		// any handlers already there.
		EventDelegate.Add(fader.onFinished, endEvent);
		return fader;
	}

	public static TweenScale scaleTo(GameObject target, Vector3 scale, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method method = UITweener.Method.Linear, EventDelegate.Callback endEvent = null)
	{
		TweenScale scaler = TweenScale.Begin(target, duration, scale);
		scaler.style = style;
		scaler.delay = delay;
		scaler.method = method;
		EventDelegate.Set(scaler.onFinished, endEvent);
		return scaler;
	}

	public static TweenColor TintTo(GameObject target, Color color, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, EventDelegate.Callback endEvent = null)
	{
		TweenColor tnt = TweenColor.Begin(target, duration, color);
		tnt.style = style;
		tnt.delay = delay;
		EventDelegate.Set(tnt.onFinished, endEvent);
		return tnt;
	}

	public static TweenPosition moveTo(GameObject target, Vector3 pos, float duration, float delay = 0f, UITweener.Style style = UITweener.Style.Once, UITweener.Method method = UITweener.Method.Linear, EventDelegate.Callback endEvent = null)
	{
		TweenPosition tm = TweenPosition.Begin(target, duration, pos);
		tm.style = style;
		tm.delay = delay;
		tm.method = method;
		EventDelegate.Set(tm.onFinished, endEvent);
		return tm;
	}

	public static TweenPosition moveToWithWorldPos(GameObject target, Vector3 pos, float duration, float delay, UITweener.Style style, UITweener.Method method = UITweener.Method.Linear, EventDelegate.Callback endEvent = null)
	{
		// The trailing true makes Begin treat pos as a world position rather than a local one.
		TweenPosition tm = TweenPosition.Begin(target, duration, pos, true);
		tm.style = style;
		tm.delay = delay;
		tm.method = method;
		EventDelegate.Set(tm.onFinished, endEvent);
		return tm;
	}

	public static TweenRotation rotateTo(GameObject target, Quaternion rot, float duration, float delay, UITweener.Style style , UITweener.Method method = UITweener.Method.Linear, EventDelegate.Callback endEvent = null)
	{
		TweenRotation rm = TweenRotation.Begin(target, duration, rot);
		rm.style = style;
		rm.delay = delay;
		rm.method = method;
		EventDelegate.Set(rm.onFinished, endEvent);
		return rm;
	}

	public static TweenHeight expandTo(UIWidget target, int height, float duration, float delay, UITweener.Style style , UITweener.Method method = UITweener.Method.Linear, EventDelegate.Callback endEvent = null)
	{
		TweenHeight expander = TweenHeight.Begin(target, duration, height);
		expander.style = style;
		expander.delay = delay;		
		expander.method = method;	
		EventDelegate.Set(expander.onFinished, endEvent);
		return expander;
	}

	/// <summary>
	/// Each call counts one frame and adds its deltaTime. Once more than a second has gathered, it
	/// divides frames by the elapsed time, resets the count and subtracts one second so the
	/// remainder carries over. For example, 61 frames over 1.02 s gives about 59.8, with 0.02 s
	/// kept. Between readings it reports the previous rate.
	/// </summary>
	public static string updateFPSString()
	{
		++frameCount;
		dt += Time.deltaTime;
		if (dt > 1.0F)
		{
			fps = frameCount / dt;
			frameCount = 0;
			dt -= 1f;
		}
		return "Target FPS: " + Application.targetFrameRate.ToString ("N1") + "| Current FPS: " + fps.ToString("N1"); 
	}

	/// <summary>
	/// Adds depthOffset to the target's UIWidget, if it has one, then recurses into every child.
	/// Objects without a widget are still walked, so the whole subtree shifts by the same amount.
	/// </summary>
	public static void resetDepthOfAllChild(int depthOffset, Transform target)
	{
		UIWidget meshWidget = target.GetComponent<UIWidget>();
		if(meshWidget != null)
		{
			meshWidget.depth += depthOffset;
		}
		for (int i = 0; i < target.childCount; ++i )
		{
			Transform child = target.GetChild(i);
			resetDepthOfAllChild(depthOffset, child);
		}
	}

	public static GameObject ShowPopUpPage(GameObject targetPrefab, bool inBattle = false)
	{
        Transform ContentLayer = null;
		if (inBattle)
		{
            // In battle the popup goes under the object named UIAlert-Panel, or under UI Root when
            // that is not found. Otherwise it goes under the page manager's current content layer.
            GameObject tParent = GameObject.Find("UIAlert-Panel");
            if (tParent == null)
            {
                tParent = GameObject.Find("UI Root");
            }
            ContentLayer = tParent.transform;
        }
		else 
		{
			ContentLayer = MainGameController.RunningGame.pageManager._currentDisplayConetentLayer.transform;
		}

		if (ContentLayer != null)
		{
			GameObject requestPopup = GameObject.Instantiate(targetPrefab) as GameObject;
			requestPopup.transform.parent = ContentLayer;
			// Assigning transform.parent keeps the world transform, so scale and local position
			// are reset to place the popup at the parent's origin at unit size.
			requestPopup.transform.localScale = Vector3.one;
			requestPopup.transform.localPosition = Vector3.zero;
			PopupPageContainer popup = requestPopup.GetComponent<PopupPageContainer>();
			if (inBattle)
			{
				Utility.AddRenderOrder(popup.gameObject, 2000, true);
			}
			// The popup is registered with the page manager only outside battle, and only when the
			// prefab has a PopupPageContainer. In battle it instead gets a render order of 2000
			// through Utility.AddRenderOrder.
			if (!inBattle && popup != null)
			{
				MainGameController.RunningGame.pageManager.addPopUpPage(popup);
			}
			return requestPopup;
		}
		else 
		{
			Utility.Trace("Camera not find");
			return null;
		}
	}
}
