using UnityEngine;

public class PetFilterButton :  SortFilterOnOffButton
{
	[SerializeField] UISprite baseSprite;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Only the tint of baseSprite changes here; the inherited sprite name is never swapped.
	/// </summary>
	public override void turnOnButton(bool isOn)
	{
		on = isOn;
		if (baseSprite != null) {
			baseSprite.color = isOn ? OnColor() : OffColor();
		}
	}
}
