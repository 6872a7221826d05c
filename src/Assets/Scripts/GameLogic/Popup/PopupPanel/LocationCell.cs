/*
 * List cell holding serialized references to a location icon, a closed marker and an item-name
 * label.
 */
using UnityEngine;

public class LocationCell : ListEleBase
{
	[SerializeField]
	protected UISprite m_LocationIcon;
	[SerializeField]
	protected UISprite m_Closed;
	[SerializeField]
	protected UILabel m_ItemName;
	
	void Start ()
	{
		
	}
	
	void Update ()
	{
		
	}
}
