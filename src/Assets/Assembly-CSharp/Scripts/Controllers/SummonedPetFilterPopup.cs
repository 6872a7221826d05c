/*
 * Wraps a SortingFilterController in a popup and converts between its integer button values and
 * the FilterEnum and SortingEnum options. importSortFilterData loads the current choices into the
 * buttons. OnClose reads the selections back, fills in defaults and passes both lists to
 * OnSortingFilterColsed before closing. StringBySortingEnum gives the display label for a sort
 * option.
 */
using UnityEngine;
using GameEngine_Pet;
using System.Collections.Generic;

public class SummonedPetFilterPopup : PopupPageContainer {

	#region Data Structure

	/// <summary>
	/// Has no explicit values, so fire is 0 through unknown at 9. A filter button's EnumValue is
	/// cast straight to this enum, so an EnumValue of 3 means thunder.
	/// </summary>
	public enum FilterEnum{
		fire,
		water,
		wind,
		thunder,
		nihility,
		god,
		nature,
		human,
		machine,
		unknown
	}

	/// <summary>
	/// Values are cast directly to and from button EnumValue integers, so these numbers, including
	/// the gap after 7, must match the buttons.
	/// </summary>
	public enum SortingEnum{
		CreateTime = 0, //production time
		Property = 1, 	//property
		HP = 2,			//health
		ATK = 3,		//attack
		RHP = 4,		//recovery
		Star = 5,		//star level
		Quality = 6,
		CharacterRanking = 7, //rarity
		JoinDate = 20,
		LoginTime = 21,
		Distribution = 22,	//guild contribution
		PVPRank = 23,		// for sorting pvp rank
		Rank = 24,
		BossRaid = 25,		// boss raid contribution
		PetID = 26
	}
	#endregion

	public delegate void OnClosedDelegate(List<FilterEnum> filterList, List<SortingEnum> sortingList);
	public OnClosedDelegate OnSortingFilterColsed;

	[SerializeField] SortingFilterController sortingFilterController;

	#region MonoBehaviour

	// Use this for initialization
	protected new void Awake()
	{
		base.Awake();
	}

	// Use this for initialization
	protected new void Start ()
	{
		base.Start();
		// The title is a fixed literal rather than a localized key.
		TitleLabel.text = "篩選/排序";
	}
	
	// Update is called once per frame
	protected new void Update ()
	{
		base.Update();
	}

	#endregion

	public override void OnClose()
	{
		List<FilterEnum> filterEnumList = new List<FilterEnum>();
		List<SortingEnum> sortingEnumList = new List<SortingEnum>();

		foreach (int var in sortingFilterController.SelectedFilterList()) {
			filterEnumList.Add((FilterEnum)var);
		}

		foreach (int var in sortingFilterController.SelectedSortingList()) {
			sortingEnumList.Add((SortingEnum)var);
		}

		// Selecting no filter is treated as selecting all ten filters.
		if (filterEnumList.Count <= 0) {
			filterEnumList.Add(FilterEnum.fire);
			filterEnumList.Add(FilterEnum.water);
			filterEnumList.Add(FilterEnum.wind);
			filterEnumList.Add(FilterEnum.thunder);
			filterEnumList.Add(FilterEnum.nihility);
			filterEnumList.Add(FilterEnum.god);
			filterEnumList.Add(FilterEnum.nature);
			filterEnumList.Add(FilterEnum.human);
			filterEnumList.Add(FilterEnum.machine);
			filterEnumList.Add(FilterEnum.unknown);
		}

		// Selecting no sort falls back to creation time.
		if (sortingEnumList.Count <= 0) {
			sortingEnumList.Add(SortingEnum.CreateTime);
		}

		// The callback runs before the sound and the base close.
		if (OnSortingFilterColsed != null) {
			OnSortingFilterColsed(filterEnumList, sortingEnumList);
		}
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		base.OnClose();
	}

	/// <summary>
	/// The controller's importData first resets every button. It then switches on sort buttons
	/// whose values appear in sortingList and switches off filter buttons whose values are absent
	/// from filterList.
	/// </summary>
	public void importSortFilterData(List<FilterEnum> filterList, List<SortingEnum> sortingList)
	{
		List<int> filterDataList = new List<int>();
		List<int> sortingDataList = new List<int>();

		foreach (var var in filterList) {
			filterDataList.Add((int)var);
		}
			
		foreach (int var in sortingList) {
			sortingDataList.Add(var);
		}
		
		sortingFilterController.importData(filterDataList, sortingDataList);
	}

	/// <summary>
	/// Rank returns the literal RANK without localization, and PetID or any other unmatched value
	/// returns an empty string.
	/// </summary>
	public static string  StringBySortingEnum(SortingEnum enumValue)
	{
		string result = string.Empty;
		switch(enumValue)
		{
			case SortingEnum.CreateTime:
				result = Localization.Get("createTime");
				break;
			case SortingEnum.Property:
				result = Localization.Get("property");
				break;
			case SortingEnum.HP:
				result = Localization.Get("hp");
				break;
			case SortingEnum.ATK:
				result = Localization.Get("attack");
				break;
			case SortingEnum.RHP:
				result = Localization.Get("recover");
				break;
			case SortingEnum.Star:
				result = Localization.Get("starLvl");
				break;
			case SortingEnum.Quality:
				result = Localization.Get("quality");
				break;
			case SortingEnum.CharacterRanking:
				result = Localization.Get("rarity");
				break;
			case SortingEnum.JoinDate:
				result = Localization.Get("joinDate");
				break;
			case SortingEnum.LoginTime:
				result = Localization.Get("loginTime");
				break;
			case SortingEnum.Distribution:
				result = Localization.Get("guildDonate");
				break;
			case SortingEnum.PVPRank:
				result = Localization.Get("pvpRank");
				break;
			case SortingEnum.Rank:
				result = "RANK";
				break;
			case SortingEnum.BossRaid:
				result = Localization.Get("bossRaid");
				break;
			default:
				break;
		}

		return result;
	}
}
