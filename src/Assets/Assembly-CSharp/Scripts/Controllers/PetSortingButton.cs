using UnityEngine;
/// <summary>
/// Adds nothing to SortFilterOnOffButton, so sort buttons keep the base sprite-name swap.
/// </summary>
public class PetSortingButton : SortFilterOnOffButton {

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
