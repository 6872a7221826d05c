using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sort filter on off button.
/// </summary>
public class SortFilterOnOffButton : MonoBehaviour
{
	[SerializeField] protected UISprite sprite;
	[SerializeField] protected UILabel lb_text;

	public bool On{
		get{
			return on;
		}
	}
	
	/// <summary>
	/// Value reported by SortingFilterController for this button; owners cast it back to their own
	/// enum, so it must match that enum's integer.
	/// </summary>
	public int EnumValue;
	protected bool on = true;

	protected virtual Color OnColor()
	{
		return Color.white;
	}

	protected virtual Color OffColor()
	{
		return new Color(0.3f,0.3f,0.3f,1);
	}

	// Use this for initialization
	void Start ()
	{
	
	}	
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Changes only this button's state and look; the selection lists live in
	/// SortingFilterController and are not touched here.
	/// </summary>
	public virtual void turnOnButton(bool isOn)
	{
		on = isOn;
		if (sprite != null) {
			sprite.spriteName = isOn ? "Common Button_Circle_B1" : "Common Button_Circle_B4";
		}
	}
}

/// <summary>
/// Sorting filter controller.
/// </summary>
public class SortingFilterController : MonoBehaviour
{
	[SerializeField] private List<SortFilterOnOffButton> sortButtonList;
	[SerializeField] private List<SortFilterOnOffButton> filterButtonList;

	/// <summary>
	/// Kept in selection order; index 0 is the oldest pick and the first one evicted when sortLimit
	/// is reached.
	/// </summary>
	protected List<SortFilterOnOffButton> selectedSortButtons = new List<SortFilterOnOffButton>();
	protected List<SortFilterOnOffButton> selectedFilterButtons = new List<SortFilterOnOffButton>();
	/// <summary>
	/// The sort limit.
	/// </summary>
	public int sortLimit = 1;

	void Awake()
	{
		resetAllButton();
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Returns the sorting option selected in the current page.
	/// </summary>
	public virtual List<int> SelectedSortingList()
	{
		List<int> sortList = new List<int>();
		foreach (var button in selectedSortButtons) {
			sortList.Add(button.EnumValue);
		}
		return sortList;
	}

	/// <summary>
	/// Returns the filter option selected in the current page.
	/// </summary>
	public virtual List<int> SelectedFilterList()
	{
		List<int> filterList = new List<int>();
		foreach (var button in selectedFilterButtons) {
			filterList.Add(button.EnumValue);
		}
		return filterList;
	}

	/// <summary>
	/// Deselect all the buttons and mark all the filters selected.
	/// </summary>
	protected void resetAllButton()
	{
		// Reset state: no sort selected, every filter selected.
		foreach (var button in sortButtonList) {
			button.turnOnButton(false);
		}
		selectedSortButtons.Clear();

		selectedFilterButtons.Clear();
		foreach (var button in filterButtonList) {
			button.turnOnButton(true);
			selectedFilterButtons.Add(button);
		}
	}

	#region Button delegate

	public void sortButtonClicked(SortFilterOnOffButton sender)
	{
		// Clicking an already selected sort button never deselects it; it only plays the blocked
		// sound, so a sort can be replaced but not cleared.
		if (!selectedSortButtons.Contains(sender)) {
			// Evicts the oldest pick first, e.g. sortLimit 2 with [A, B] selected, clicking C
			// leaves [B, C] and turns A off.
			if (selectedSortButtons.Count >= sortLimit) {
				SortFilterOnOffButton removedButton = selectedSortButtons [0];
				selectedSortButtons.RemoveAt(0);
				removedButton.turnOnButton(false);
			}
			selectedSortButtons.Add(sender);
			sender.turnOnButton(true);
		}else{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);	
		}
	}
	
	public void filterBtnClicked(SortFilterOnOffButton sender)
	{
		// Toggles first, then brings the list in line with the new On state; the Contains checks
		// keep it free of duplicates.
		sender.turnOnButton(!sender.On);	
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		if (sender.On) {
			if (!selectedFilterButtons.Contains(sender)) {
				selectedFilterButtons.Add(sender);
			}
		}else {
			if (selectedFilterButtons.Contains(sender)) {
				selectedFilterButtons.Remove(sender);
			}
		}
	}

	#endregion

	/// <summary>
	/// Imports the data and settings in the page.
	/// </summary>
	/// <param name="filterDataList">Filter data list.</param>
	/// <param name="sortingDataList">Sorting data list.</param>
	public virtual void importData(List<int> filterDataList, List<int> sortingDataList)
	{
		// The reset empties the sort selection, so sortButtonClicked below re-adds matches in
		// sortButtonList order with the limit applied. With sortLimit 1 and matches at buttons 0
		// and 2, only button 2 stays on.
		resetAllButton();
		for (int i=0; i<sortButtonList.Count; i++) {
			SortFilterOnOffButton sender = sortButtonList[i];
			if (sortingDataList.Contains(sender.EnumValue)) {
				sender.turnOnButton(true);
				sortButtonClicked(sender);
			}else {
				sender.turnOnButton(false);
			}
		}

		for (int i=0; i<filterButtonList.Count; i++) {
			SortFilterOnOffButton sender = filterButtonList[i];
			// The reset already selected every filter, so only buttons whose value is absent are
			// removed; values with no matching button are ignored.
			if (!filterDataList.Contains(sender.EnumValue)) {
				selectedFilterButtons.Remove(sender);
				sender.turnOnButton(false);
			}else {
				sender.turnOnButton(true);
			}
		}
	}
}
