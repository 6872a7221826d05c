/*
 * A popup for choosing item filters and sort keys, backed by a SortingFilterController that works
 * in plain ints. importSortFilterData turns the caller's enum lists into ints before showing them.
 * OnClose casts the selections back, fills in defaults, passes both lists to
 * OnSortingFilterColsed, plays the confirm sound and closes. StringBySortingEnum gives the display
 * label for a sort key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ItemFilterPopup : PopupPageContainer {

	public enum FilterEnum {
		Fragment = 0,
		Item = 1,	
		Material = 2,
		End,
	}
	

	
	/// <summary>
	/// The values are explicit and fall in two ranges, 0 to 7 and 20 to 26. Selections pass through
	/// int, so the controller's ints must match these numbers.
	/// </summary>
	public enum SortingEnum {
		CreateTime = 0,
		Property = 1,
		HP = 2,
		ATK = 3,
		RHP = 4,
		Star = 5,
		Quality = 6,
		CharacterRanking = 7,

		JoinDate = 20,
		LoginTime = 21,
		Distribution = 22,
		PVPRank = 23,
		Rank = 24,
		BossRaid = 25,
		PetID = 26,

	}
	
	public delegate void OnClosedDelegate(List<FilterEnum> filterList, List<SortingEnum> sortingList);

	public OnClosedDelegate OnSortingFilterColsed = null;

	[SerializeField]
	private SortingFilterController sortingFilterController;

	protected void Awake() {
		base.Awake();
	}

	protected void Start () {
		base.Start();
		TitleLabel.text = Localization.Get("Filter");
	}

	protected void Update () {
		base.Update ();
	}
	
	public override void OnClose() {
		
		List<FilterEnum> filterList = new List<FilterEnum>();
		List<SortingEnum> sortingList = new List<SortingEnum>();

		foreach(int filterEnum in sortingFilterController.SelectedFilterList()) {
			filterList.Add((FilterEnum)filterEnum);
		}

		foreach(int sortingEnum in sortingFilterController.SelectedSortingList()) {
			sortingList.Add((SortingEnum)sortingEnum);
		}

		// An empty selection means no restriction: with no filters, all three filter types are
		// returned, and with no sort key, CreateTime is used. The callback therefore never
		// receives an empty list.
		if (filterList.Count <= 0) {
			filterList.Add(ItemFilterPopup.FilterEnum.Fragment);
			filterList.Add(ItemFilterPopup.FilterEnum.Item);
			filterList.Add(ItemFilterPopup.FilterEnum.Material);
		}

		if (sortingList.Count <= 0) {
			sortingList.Add(ItemFilterPopup.SortingEnum.CreateTime);
		}

		// The callback runs before base.OnClose, so the listener receives the lists before the
		// popup's own close logic runs.
		if (OnSortingFilterColsed != null) {
			OnSortingFilterColsed(filterList, sortingList);
		}
	
		SoundManger.PlaySound (SoundManger.SoundEffectType.btn_confirm);
		base.OnClose ();
	}

	public void importSortFilterData(List<FilterEnum> filterList, List<SortingEnum> sortingList) {
		List<int> filterEnumList = new List<int> ();

		foreach (FilterEnum filter in filterList) {
			filterEnumList.Add((int)filter);
		}

		List<int> sortingEnumList = new List<int> ();
		foreach (SortingEnum sorting in sortingList) {
			sortingEnumList.Add((int)sorting);
		}

		sortingFilterController.importData(filterEnumList, sortingEnumList);
	}

	/// <summary>
	/// Each key maps to a localization key, with two exceptions. Rank returns literal text, and
	/// PetID or any unlisted value falls to the default case and returns an empty string.
	/// </summary>
	public static string StringBySortingEnum(SortingEnum enumValue) {
		string returnString = string.Empty;
		switch(enumValue) {
		case ItemFilterPopup.SortingEnum.CreateTime:
			returnString = Localization.Get("createTime");
			break;
		case ItemFilterPopup.SortingEnum.Property:
			returnString = Localization.Get("property");
			break;
		case ItemFilterPopup.SortingEnum.HP:
			returnString = Localization.Get("hp");
			break;
		case ItemFilterPopup.SortingEnum.ATK:
			returnString = Localization.Get("attack");
			break;
		case ItemFilterPopup.SortingEnum.RHP:
			returnString = Localization.Get("recover");
			break;
		case ItemFilterPopup.SortingEnum.Star:
			returnString = Localization.Get("starLvl");
			break;
		case ItemFilterPopup.SortingEnum.Quality:
			returnString = Localization.Get("quality");
			break;
		case ItemFilterPopup.SortingEnum.CharacterRanking:
			returnString = Localization.Get("rarity");
			break;
		case ItemFilterPopup.SortingEnum.JoinDate:
			returnString = Localization.Get("joinDate");
			break;
		case ItemFilterPopup.SortingEnum.LoginTime:
			returnString = Localization.Get("loginTime");
			break;
		case ItemFilterPopup.SortingEnum.Distribution:
			returnString = Localization.Get("guildDonate");
			break;
		case ItemFilterPopup.SortingEnum.PVPRank:
			returnString = Localization.Get("pvpRank");
			break;
		case ItemFilterPopup.SortingEnum.BossRaid:
			returnString = Localization.Get("bossRaid");
			break;
		case ItemFilterPopup.SortingEnum.Rank:
			returnString = "RANK";
			break;
		default :
			break;
		}

		return returnString;
	}
}
