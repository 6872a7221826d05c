/*
 * Radio-style tab group. Start points every TabButton's click at ButtonDidClick and selects
 * defaultClickIndex once, which must be below TabBtns.Count. Each selection turns the sender on
 * and all other tabs off, then reports the sender's list index.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabBar : MonoBehaviour
{
	public delegate void OnTabBarSelectedDelegate(int selectedIndex);
	public OnTabBarSelectedDelegate OnTabBarSelected;
	
	public List<TabButton> TabBtns = new List<TabButton>();
	
	[SerializeField]
	public int defaultClickIndex = 0;
	
	protected bool isDefaultClick = true;
	
	void Start()
	{	
		foreach(TabButton tabBtn in TabBtns)
		{
			tabBtn.OnTabButtonClick = ButtonDidClick;
		}
		if(TabBtns.Count > 0)
		{
			ButtonDidClick(TabBtns[defaultClickIndex]);
			isDefaultClick = false;
		}
		
	}
	
	public void ButtonDidClick(TabButton sender)
	{
		sender.On = true;
		foreach(TabButton tabBtn in TabBtns)
		{
			if(tabBtn != sender)
			{
				tabBtn.On = false;
			}
		}
		
		var selectedIndex = TabBtns.IndexOf(sender);
		if(OnTabBarSelected != null)
		{
			// The startup selection stays silent; later selections play the tab sound, but only
			// when a listener is attached.
			if(!isDefaultClick)
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			OnTabBarSelected(selectedIndex);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{}
}
