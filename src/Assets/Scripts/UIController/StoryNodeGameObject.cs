/*
 * Shows one story message in a label and animates it between active and inactive states. The
 * message is set once, and later assignments to myStoryNode are ignored. Going active fades in and
 * stretches the label to a vertical scale of 1.1, then feedback settles it back to 1. Going
 * inactive fades it out and shrinks it to 0.9.
 */
using UnityEngine;

public class StoryNodeGameObject : MonoBehaviour
{
	public UILabel lb_message;
	protected TweenAlpha _tweenAlpha;
	protected TweenScale _tweenScale;
	
	protected StoryNode storyNode;
	protected bool isActive;
	
	public StoryNode myStoryNode
	{
		get{return storyNode;}
		set
		{
			if(storyNode == null){
				storyNode = value;
				// Each "$name" in the message is replaced with the running game's player name.
				lb_message.text = value.message.Replace("$name", MainGameController.RunningGame.playerInfo.PlayerName);
			}
		}
		
	}
	
	public bool IsActive
	{
		get{return isActive;}
		set
		{
			isActive = value;
			fadeInOut(this.gameObject, (!isActive ? 0f : 1f), 0.3f);
			Vector3 scale = (!isActive ? new Vector3(0.9f, 0.9f, 1f) : new Vector3(1f, 1.1f, 1f));
			scaleTo(this.gameObject, scale, 0.3f, feedback);
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Start puts the label into its inactive state, transparent and at 0.9 scale.
		IsActive = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	private void fadeInOut(GameObject gameObject, float alpha, float duration, EventDelegate.Callback endEvent = null)
	{
		_tweenAlpha = TweenAlpha.Begin(gameObject, duration, alpha);
		EventDelegate.Set(_tweenAlpha.onFinished, endEvent);
	}
	
	public void scaleTo(GameObject gameObject, Vector3 scale, float duration, EventDelegate.Callback endEvent = null)
	{
		_tweenScale = TweenScale.Begin(gameObject, duration, scale);
		EventDelegate.Set(_tweenScale.onFinished, endEvent);
	}
	
	private void feedback()
	{
		// This check matters if the label was deactivated before the active scale finished.
		if(!isActive)	return;
		Vector3 scale = new Vector3(1f, 1f, 1f);
		scaleTo(this.gameObject, scale, 0.1f);
	}
}
