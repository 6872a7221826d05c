/*
 * Lists every guild raid skill setting as a cell in a scrolling grid. The list is built in Awake,
 * so the cells exist before Start resizes the drag collider. Calling SetupPopup again adds a
 * second set of cells.
 */
using SimpleJSON;
using System.Linq;
using UnityEngine;



public class GuildRaidSkillsPopup : PopupPageContainer {

    public GameObject skillCellPrefab;

    [SerializeField]
    UIScrollView scrollView;
    [SerializeField]
    UIGrid grid;

    [SerializeField]
    SymeniaDragScrollView dragView;

    protected new void Awake()
    {
        base.Awake();
        SetupPopup();
    }

    protected new void Start()
    {
        base.Start();

        dragView.resizeCollisionBox();
    }

    protected new void Update()
    {
        base.Update();
    }

    public void SetupPopup()
    {
        foreach ( var item in ServerSettingManager.SharedManager.dict_AllGuildRaidSkillSetting.Values.ToList() )
        {
            AddCell( item );
        }
        // Alphabetic sorting uses object names, and AddCell adds the buff id to each name, so ids
        // sort as text: "10" comes before "2".
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.Reposition();

        scrollView.ResetPosition();
        // After the reset, the scroll bar is set to 0 so the list opens at its start.
        scrollView.verticalScrollBar.value = 0f;
    }

    public void AddCell( GuildRaidSkillSetting skillsetting )
    {
        GameObject cell = Instantiate(skillCellPrefab) as GameObject;
        if (cell != null)
        {
            cell.name += skillsetting.buff_ID;
            cell.transform.parent = grid.transform;
            // This starting position is overwritten when the grid repositions.
            cell.transform.localPosition = new Vector3(0f, 105, 0f);
            cell.transform.localScale = Vector3.one;

            GuildRaidSkillCell _skillCell = cell.GetComponent<GuildRaidSkillCell>();
            _skillCell.SetData(skillsetting);
        }
    }
}
