/*
 * Fills one season reward row: a medal or a rank range for the position, then a grid of reward
 * icons. SetupCellData sets the position visuals, detaches and hides the grid's old icons, and
 * takes icons from a pool that reuses any inactive instance before instantiating a new one from
 * the prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using NGUI.Brivatro;

public class PvPSeasonRewardEle : ListEleBase 
{
    #region Editor Fields
    [SerializeField]
    protected RewardIconController m_RewardIconPref;
    [SerializeField]
    protected UIGrid m_Grid;
    [SerializeField]
    protected UISprite m_PositionSprite;
    [SerializeField]
    protected UISprite m_PositionBGSprite;
    [SerializeField]
    protected UILabel m_PositionLabel;
    #endregion
    #region private fields

    private List<RewardIconController> _poolList;
    #endregion

    #region private methods
    private void setPosition(int Position)
    {
        // Positions above 3 get the plain flag and no medal; 1 to 3 get a medal sprite and an
        // empty label. Any other value reaching the switch leaves the sprite name empty.
        if(Position > 3)
        {
            m_PositionSprite.gameObject.SetActive(false);
            m_PositionBGSprite.spriteName = "Flag2";
        }
        else
        {
            m_PositionSprite.gameObject.SetActive(true);
            string spriteName = string.Empty;
            switch(Position)
            {
                case 1:
                    spriteName = "UI_LeaderBoard_1st";
                    break;
                case 2:
                    spriteName = "UI_LeaderBoard_2nd";
                    break;
                case 3:
                    spriteName = "UI_LeaderBoard_3rd";
                    break;
            }
            m_PositionSprite.spriteName = spriteName;
            m_PositionLabel.text = string.Empty;
            m_PositionBGSprite.spriteName = "Flag";
        }
    }

    private void clearGrid()
    {
        foreach (Transform trans in m_Grid.GetChildList())
        {
            trans.parent = null;
            trans.gameObject.SetActive(false);
        }
    }

    private RewardIconController getObject()
    {
        if (_poolList == null)
            _poolList = new List<RewardIconController>();
        foreach (RewardIconController each in _poolList)
        {
            // Icons hidden by clearGrid are inactive and so are reused here; the pool grows only
            // when every pooled icon is active.
            if (!each.isActiveAndEnabled) 
                return each;
        }
        RewardIconController newRC = GameObject.Instantiate(m_RewardIconPref) as RewardIconController;
        _poolList.Add(newRC);
        return newRC;
    }
    #endregion
    #region Unity Functions
    void Awake()
    {
       
    }
    void Start()
    {
      
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    #endregion

    #region public methods
    public void SetupCellData(DataSeasonReward seasonReward)
    {
        if(seasonReward != null)
        {
            setPosition(seasonReward.Position);
            if (seasonReward.Position > 3)
            {
                // Runs after setPosition, which clears the label only for the top three. From 4
                // and To 10 gives 4, ~ and 10 on three lines; a To of 0 or less gives an open
                // range such as 51+.
                m_PositionLabel.text = seasonReward.From + (seasonReward.To > 0 ? "\n~\n" + seasonReward.To : "+");
            }
            clearGrid();
            foreach(RewardData data in seasonReward.RewardDataList)
            {
                RewardIconController newObj = getObject();
                newObj.SetupRewardData(data);
                newObj.transform.parent = m_Grid.transform;
                newObj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                newObj.gameObject.SetActive(true);
                newObj.setDepth(40);
            }
            // Repositioned once after all icons are parented, so the grid lays them out together.
            m_Grid.Reposition();
        }
    }
    #endregion
}
