/*
 * On/off toggle widget. A click calls OnSwitchStatus, which flips the state through SetOn and then
 * raises OnValueChanged; setting On from code changes the look without raising the event. A state
 * change swaps the On/Off labels at once and mirrors the thumb's x position. The mirror happens
 * either instantly or through a 0.2 s tween that keeps the button disabled until the fade
 * finishes.
 */
using UnityEngine;

public class SwitchButton : MonoBehaviour {
	
	[SerializeField]
	UISprite _thumb;
	[SerializeField]
	UISprite _onSprite;
	
	[SerializeField]
	UILabel _labelOn;
	[SerializeField]
	UILabel _labelOff;
	
	public delegate void OnValueChangedDelegate(SwitchButton sender);
	public OnValueChangedDelegate OnValueChanged;
	/// <summary>
	/// Starts on, so SetOn(true) on a fresh instance changes nothing.
	/// </summary>
	bool _on = true;
	
	
	
	public bool On
	{
		set
		{
			SetOn(value);
		}
		get
		{
			return _on;
		}
		
	}
	
	public string OnText
	{
		set
		{
			_labelOn.text = value;
		}
		get
		{
			return _labelOn.text;
		}
		
	}
	public string OffText
	{
		set
		{
			_labelOff.text = value;
		}
		get
		{
			return _labelOff.text;
		}
		
	}
	
	public void OnSwitchStatus()
	{
		On = !On;
		if(OnValueChanged != null)
		{
			OnValueChanged(this);
		}
	}
	
	public void SetOn(bool value, bool animation=true)
	{
		// Unchanged values return early, so the thumb is never mirrored twice for one state.
		if(_on != value)
		{
			_on = value;
			if(_on)
			{
				_labelOff.alpha = 0;
				_labelOn.alpha = 1;
				if(animation)
				{
					startOnAnimation();
				}
				else
				{
					_onSprite.alpha = 1;
					// Mirrors x around zero, for example -30 becomes 30, so each state's thumb
					// position is the negation of the other's.
					_thumb.transform.localPosition = new Vector3(-_thumb.transform.localPosition.x,_thumb.transform.localPosition.y,_thumb.transform.localPosition.z);
				}
			}
			else
			{
				_labelOff.alpha = 1;
				_labelOn.alpha = 0;
				if(animation)
				{
					startOffAnimation();
				}
				else
				{
					_onSprite.alpha = 0;
					_thumb.transform.localPosition = new Vector3(-_thumb.transform.localPosition.x,_thumb.transform.localPosition.y,_thumb.transform.localPosition.z);
				}
				
			}
		}
	}
	
	void startOnAnimation()
	{
		// Blocks clicks until animationEnd runs, because a second toggle would compute its
		// mirrored target from a thumb still in motion.
		GetComponent<UIButton>().isEnabled = false;
		//图片移动
		CommonMethod.moveTo(_thumb.gameObject,new Vector3(-_thumb.transform.localPosition.x,_thumb.transform.localPosition.y,_thumb.transform.localPosition.z),0.2f,0f,UITweener.Style.Once,UITweener.Method.Linear,null);
		
		//显示ON效果
		UITweener twan = CommonMethod.faldInOut(_onSprite.gameObject, 1f, 0.2f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
		twan.AddOnFinished(animationEnd);
	}
	
	void startOffAnimation()
	{
		GetComponent<UIButton>().isEnabled = false;
		//图片移动
		CommonMethod.moveTo(_thumb.gameObject,new Vector3(-_thumb.transform.localPosition.x,_thumb.transform.localPosition.y,_thumb.transform.localPosition.z),0.2f,0f,UITweener.Style.Once,UITweener.Method.Linear,null);
		
		//显示OFF效果
		UITweener twan = CommonMethod.faldInOut(_onSprite.gameObject, 0f, 0.2f, 0f, UITweener.Style.Once, UITweener.Method.Linear, null);
		twan.AddOnFinished(animationEnd);
	}
	
	void animationEnd()
	{
		GetComponent<UIButton>().isEnabled = true;
	}
}
