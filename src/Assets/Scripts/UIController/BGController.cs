/*
 * Cross-fades story backgrounds between two NGUI textures that swap roles. changeBG loads the new
 * texture into tempBG, sizes it to cover the panel and starts a slow zoom. It then fades currentBG
 * out while tempBG fades in. When currentBG's fade ends, bgChanged swaps the two references and
 * resets their depths, so the next change works the same way. resetController puts the scale back
 * to one and disables and rewinds the tweens on both textures.
 */
using UnityEngine;

public class BGController : MonoBehaviour
{
	public UITexture currentBG;
	public UITexture tempBG;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void resetController()
	{
		currentBG.transform.localScale = new Vector3(1,1,1);
		tempBG.transform.localScale = new Vector3(1,1,1);
		PauseAllTweens(currentBG.gameObject);
		PauseAllTweens(tempBG.gameObject);
	}
	
	protected void PauseAllTweens(GameObject targetGameOBJ){
		if(targetGameOBJ != null){
			UITweener[] tweens = targetGameOBJ.GetComponents<UITweener>();
			foreach (UITweener t in tweens)
			{
				t.enabled = false;
				t.ResetToBeginning();
			}
		}
	}
	
	public void storyStartAnimation()
	{
		currentBG.transform.localScale = new Vector3(1,1,1);
		scaleTo(currentBG.gameObject, new Vector3(1.1f, 1.1f, 1f), 7.0f, UITweener.Method.EaseOut);
	}
	
	public void changeBG(Texture2D tex)
	{
		if(tex != null){
			// Placing tempBG one depth below currentBG keeps the new image behind the old one
			// until the old one has faded away.
			tempBG.depth = currentBG.depth - 1;
			
			tempBG.alpha = 0;
			tempBG.mainTexture = tex;
			float originWidth = tex.width;
			float originHeight = tex.height;
			float maxWidth = GetComponent<UIPanel>().width;
			float maxHeight = GetComponent<UIPanel>().height;
			float targetWidth = maxWidth;
			float targetHeight = maxHeight;
			// Scale to cover the panel: an image wider than the panel matches the height and
			// overflows the width, otherwise it matches the width. Example: a 1024x768 panel
			// (ratio 1.33) and a 2048x1024 image (ratio 2.0) give 1536x768.
			if(maxWidth/maxHeight < originWidth/originHeight)
			{
				targetWidth = targetHeight * originWidth / originHeight;
			}
			else
			{
				targetHeight = targetWidth * originHeight / originWidth;
			}
			Utility.Trace("[BGController.changeBG()] originWidth:" + originWidth + ", originHeight:" + originHeight + ", targetWidth:" + targetWidth + ", targetHeight:" + targetHeight);
			
			tempBG.transform.localScale = new Vector3(1,1,1);
			tempBG.height = (int)targetHeight;
			tempBG.width = (int)targetWidth;
		
		
			scaleTo(tempBG.gameObject, new Vector3(1.1f, 1.1f, 1f), 7.0f, UITweener.Method.EaseOut);
			
			// Only currentBG's fade carries the callback, so the swap runs after 1 s, when the old
			// image is fully transparent and the 0.95 s fade-in has already finished.
			fadeInOut(currentBG.gameObject, 0f, 1.0f, this.bgChanged);
			fadeInOut(tempBG.gameObject, 1f, 0.95f);
		}
	}
	protected void bgChanged()
	{
		UITexture _temp = currentBG;
		currentBG = tempBG;
		tempBG = _temp;
		
		// Fixed depths 2 and 1 restore the front and back order after the references are swapped.
		currentBG.depth = 2;
		tempBG.depth = 1;
	}
	
	protected void fadeInOut(GameObject gameObject, float alpha, float duration, EventDelegate.Callback endEvent = null)
	{
		TweenAlpha _TweenAlpha = TweenAlpha.Begin(gameObject, duration, alpha);
		EventDelegate.Set(_TweenAlpha.onFinished, endEvent);
	}
	
	protected void scaleTo(GameObject gameObject, Vector3 scale, float duration, UITweener.Method tweenerMethod, EventDelegate.Callback endEvent = null)
	{
		TweenScale _TweenScale = TweenScale.Begin(gameObject, duration, scale);
		_TweenScale.method = tweenerMethod;
		EventDelegate.Set(_TweenScale.onFinished, endEvent);
	}
}
