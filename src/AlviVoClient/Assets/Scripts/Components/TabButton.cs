/*
 * Tab that relays clicks through OnTabButtonClick and shows its state by renaming the button's
 * normal sprite.
 */
using UnityEngine;

public class TabButton : MonoBehaviour {
	
	public delegate void OnTabButtonClickDelegate(TabButton sender);
	
	public OnTabButtonClickDelegate OnTabButtonClick;
	
	public UIButton Button;
	public UILabel TitleLabel;
	
	bool _isOn = false;
	
	public bool On
	{
		set
		{
			_isOn = value;
		    if(Button!= null)
			{
				// Cuts the name at its last "O" and appends On or Off, so "tabOff" becomes
				// "tabOn"; a name without "O" makes Substring throw.
				var index = Button.normalSprite.LastIndexOf("O");
				var newName = Button.normalSprite.Substring(0,index);
				if(_isOn)
				{
					Button.normalSprite = newName+"On";
				}
				else
				{
					Button.normalSprite = newName+"Off";
				}
				
			}
		}
		get
		{
			return _isOn;
		}
	}
	
	void Start () 
	{
		var eventTrigger = Button.gameObject.AddComponent<UIEventTrigger> ();
		eventTrigger.onClick.Add(new EventDelegate(ButtonDiClick));
	}
	
	public void ButtonDiClick()
	{
		if(OnTabButtonClick != null)
		{
			OnTabButtonClick(this);
		}
	}
}
