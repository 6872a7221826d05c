/*
 * Wraps a sorting and filter selection screen for coop rooms. importSortFilterData feeds the
 * current choices into the SortingFilterController as integers. OnClose reads the selections back,
 * converts them to the two enums, fills defaults for empty lists and passes them to the
 * OnSortingFilterColsed callback before closing. StringBySortingEnum gives the display label for
 * each sort key.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoopRoomFilterPopup : PopupPageContainer
{
	/// <summary>
	/// These values are exchanged as plain integers with SortingFilterController, so they must stay
	/// stable; 8 to 19 are unused, and 20 onward form a second group.
	/// </summary>
	public enum SortingEnum
	{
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

	/// <summary>
	/// Chapter1 through End take the implicit values 2 to 7 after Event = 1.
	/// </summary>
	public enum FilterEnum
    {
        Story = 0,
		Event = 1,
        Chapter1,
        Chapter2,
        Chapter3,
        Chapter4,
        Chapter5,
        End
    }

    public delegate void OnClosedDelegate(List<CoopRoomFilterPopup.FilterEnum> filterList, List<CoopRoomFilterPopup.SortingEnum> sortingList);
    public OnClosedDelegate OnSortingFilterColsed;

    [SerializeField]
    SortingFilterController sortingFilterController;

    protected void Awake()
    {
        base.Awake();
    }

	// Use this for initialization
	protected void Start () 
    {
        base.Start();
        TitleLabel.text = Localization.Get("Filter");
	}
	
	// Update is called once per frame
    protected void Update()
    {
        base.Update();
	}


    public override void OnClose()
    {
        List<FilterEnum> _filterList = new List<FilterEnum>();
        List<SortingEnum> _sortingList = new List<SortingEnum>();

        foreach (int _filter in sortingFilterController.SelectedFilterList())
        {
            _filterList.Add((FilterEnum)_filter);
        }

        foreach (int _sort in sortingFilterController.SelectedSortingList())
        {
            _sortingList.Add((SortingEnum)_sort);
        }

        // An empty filter choice becomes Story plus Event, and an empty sort choice becomes
        // CreateTime, so the callback always receives non-empty lists.
        if (_filterList.Count <= 0)
        {
            _filterList.Add(FilterEnum.Story);
			_filterList.Add(FilterEnum.Event);
        }

        if (_sortingList.Count <= 0)
        {
            _sortingList.Add(SortingEnum.CreateTime);
        }
        
        // The callback runs before base.OnClose, while the popup is still open; with no
        // subscriber, the choices are dropped.
        if (OnSortingFilterColsed != null)
        {
            OnSortingFilterColsed(_filterList, _sortingList);
        }

        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

        base.OnClose();
    }


    /// <summary>
    /// The reverse of OnClose: each enum is cast to its integer value, e.g. Chapter1 to 2 and
    /// PVPRank to 23, before being handed to the controller.
    /// </summary>
    public void importSortFilterData(List<CoopRoomFilterPopup.FilterEnum> filterList, List<CoopRoomFilterPopup.SortingEnum> sortingList)
    {
        List<int> _filterList = new List<int>();
        List<int> _sortingList = new List<int>();

        foreach (CoopRoomFilterPopup.FilterEnum _filter in filterList)
        {
            _filterList.Add((int)_filter);
        }

        foreach (CoopRoomFilterPopup.SortingEnum _sort in sortingList)
        {
            _sortingList.Add((int)_sort);
        }

        sortingFilterController.importData(_filterList, _sortingList);
    }


    /// <summary>
    /// Most keys are looked up in Localization. Rank returns the fixed text RANK, and values with
    /// no case, such as PetID, return an empty string.
    /// </summary>
    public static string StringBySortingEnum(SortingEnum enumValue)
    {
        string _string = string.Empty;

        switch (enumValue)
        {
            case SortingEnum.CreateTime:
                _string = Localization.Get("createTime");
                break;

            case SortingEnum.Property:
                _string = Localization.Get("property");
                break;

            case SortingEnum.HP:
                _string = Localization.Get("hp");
                break;

            case SortingEnum.ATK:
                _string = Localization.Get("attack");
                break;

            case SortingEnum.RHP:
                _string = Localization.Get("recover");
                break;

            case SortingEnum.Star:
                _string = Localization.Get("starLvl");
                break;

	        case SortingEnum.Quality:
	            _string = Localization.Get("quality");
	            break;

	        case SortingEnum.CharacterRanking:
	            _string = Localization.Get("rarity");
	            break;

			case SortingEnum.JoinDate:
				_string = Localization.Get("joinDate");
				break;

			case SortingEnum.LoginTime:
				_string = Localization.Get("loginTime");
				break;

			case SortingEnum.Distribution:
				_string = Localization.Get("guildDonate");
				break;

			case SortingEnum.PVPRank:
				_string = Localization.Get("pvpRank");
				break;

			case SortingEnum.Rank:
				_string = "RANK";
				break;

			case SortingEnum.BossRaid:
				_string = Localization.Get("bossRaid");
				break;

	        default:
                break;
        }

        return _string;
    }
}
