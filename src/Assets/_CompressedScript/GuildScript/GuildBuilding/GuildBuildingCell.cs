/*
 * Draws one guild building as a list cell, with its icon, level, progress bar and bonus text, and
 * whether the lobby building's level has unlocked it. ImportData binds a GuildBuildingItem and
 * redraws through updateEXPUI. AddExpPreview and ResetCurrentEXP also use updateEXPUI, to show a
 * preview or the stored values. A click runs a coroutine that holds the shared Utility.IS_CLICKED
 * flag for 0.2 seconds and then invokes OnClicked, so only one cell's click is handled at a time.
 */
using UnityEngine;
using System.Collections;

public class GuildBuildingCell : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel DescriptionLabel;
	public UILabel LevelLabel;
	public UILabel ExpLabel;
	public UILabel LimiteLabel;
	public UISprite IconSprite;
	public UISprite EXPGuage;
	public UISprite ExpBarGroup;
	public UISprite board;
	public UIWidget DetailContainer;
	/// <summary>
	/// Set by ImportData; false only for a non-lobby building whose numeric ID is above the lobby's
	/// level.
	/// </summary>
	public bool IsEnabled;
	private long _nextLevelBaseExp;
	GuildBuildingItem _guildBuildingItem;
	public GuildBuildingItem GuildBuildingData{get{return _guildBuildingItem;}}
	
	public delegate void OnClickedDelegate(GuildBuildingCell sender);	
	public OnClickedDelegate OnClicked;     		

	// Use this for initialization
	void Start ()
	{	
	}
	
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void ImportData(GuildBuildingItem data)
	{
		_guildBuildingItem = data;
		NameLabel.text = data.Name;
		// IDs outside 1 to 11 leave the sprite the prefab already had.
		if (data.ID == "1") {
			IconSprite.spriteName = "Guild_Building_Mall";
		} else if (data.ID == "2") {
			IconSprite.spriteName = "Guild_Building_Trade";
		} else if (data.ID == "3") {
			IconSprite.spriteName = "Guild_Building_Gym";
		} else if (data.ID == "4") {
			IconSprite.spriteName = "Guild_Building_Hospital";
		} else if (data.ID == "5") {
			IconSprite.spriteName = "Guild_Building_CombatTrainning";
		} else if (data.ID == "6") {
			IconSprite.spriteName = "Guild_Building_Lucky";
		} else if (data.ID == "7") {
			IconSprite.spriteName = "Guild_Building_Fire";
		} else if (data.ID == "8") {
			IconSprite.spriteName = "Guild_Building_Water";
		} else if (data.ID == "9") {
			IconSprite.spriteName = "Guild_Building_Wood";
		} else if (data.ID == "10") {
			IconSprite.spriteName = "Guild_Building_electric";
		} else if (data.ID == "11") {
			IconSprite.spriteName = "Guild_Building_Dark";
		}

		updateEXPUI (data.EXP, data.Level);
		// A non-lobby building with ID n unlocks once the lobby (dictionary entry "1") reaches
		// level n. For example, ID "4" is enabled at lobby level 4 or more; at lobby level 3 it is
		// dimmed to half brightness and the lock text is shown.
		if(data.ID != "1")
		{
			GuildBuildingItem lobby = ServerSettingManager.SharedManager.dict_GuildBuildingsInfo["1"];
			int id=999999;
			int.TryParse(data.ID,out id);
			DetailContainer.gameObject.SetActive(true);
			if(lobby.Level>=id)
			{
				LimiteLabel.gameObject.SetActive(false);
				if(ExpBarGroup!=null)
					ExpBarGroup.gameObject.SetActive(true);
				board.color=IconSprite.color=new Color(1,1,1);
				IsEnabled=true;
			}
			else
			{
				LimiteLabel.gameObject.SetActive(true);
				if(ExpBarGroup!=null)
					ExpBarGroup.gameObject.SetActive(false);
				LimiteLabel.text=lobby.Name+" Lv. "+data.ID+" 開放";
				board.color=IconSprite.color=new Color(0.5f,0.5f,0.5f);
				IsEnabled=false;
			}
			
		}
		else IsEnabled=true;
	}
	
	/// <summary>
	/// Shows progress inside the given level. baseExp is the cumulative threshold for reaching that
	/// level, and _nextLevelBaseExp is the span to the next one. With thresholds 100 and 250, exp
	/// 160 shows 60 / 150 and a 0.4 fill. Values above the stored EXP or Level are tinted green to
	/// mark a preview.
	/// </summary>
	void updateEXPUI(long exp, int level)
	{
		long baseExp =  Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, level - 1,_guildBuildingItem.MaxLevel);
		_nextLevelBaseExp = Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, level,_guildBuildingItem.MaxLevel) - baseExp;
		
		if (exp > _guildBuildingItem.EXP) {
			ExpLabel.text = "[AEFF00FF]" + (exp - baseExp) + "[-] / " + _nextLevelBaseExp;
		} else {
			ExpLabel.text =  (exp - baseExp) + " / " + _nextLevelBaseExp;
		}
		if (level > _guildBuildingItem.Level) {
			LevelLabel.text = "Lv. [AEFF00FF]" + level + "[-]";
		} else {
			LevelLabel.text = "Lv. " + level;
		}
		EXPGuage.fillAmount = (float)((double)(exp - baseExp) / (double)_nextLevelBaseExp);
		
		// Passing level lets Description highlight the bonus of a previewed level.
		DescriptionLabel.text = _guildBuildingItem.Description (level);
	}
	
	public void ResetCurrentEXP()
	{
		updateEXPUI(_guildBuildingItem.EXP,_guildBuildingItem.Level);
	}
	
	/// <summary>
	/// Returns the cumulative threshold at the stored Level, which is the total EXP needed to reach
	/// the next level.
	/// </summary>
	public long NextLevelBaseExp()
    {
        return Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP, _guildBuildingItem.Level,_guildBuildingItem.MaxLevel);
    }
	
	/// <summary>
	/// Previews adding addedEXP without changing the item. The previewed EXP is clamped to the next
	/// threshold, so the level never advances here. It redraws and returns true when the building
	/// is below MaxLevel and is either the lobby or below the lobby's level; otherwise it shows an
	/// alert and returns false. A non-positive amount restores the stored display and returns true.
	/// </summary>
	public bool AddExpPreview(long addedEXP)
	{
		// add exp 
		if (addedEXP > 0) {
			int previewLevel = _guildBuildingItem.Level;
			long nextLevelBaseExp = Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP,previewLevel,_guildBuildingItem.MaxLevel);
            long previewExp = _guildBuildingItem.EXP + addedEXP;
			
			if (previewExp - nextLevelBaseExp >= 0) {
                previewExp = nextLevelBaseExp;
            }
			
			previewLevel=System.Math.Min(previewLevel,_guildBuildingItem.MaxLevel);
			if(previewLevel<_guildBuildingItem.MaxLevel)
			{
				if(_guildBuildingItem.ID=="1"||previewLevel < ServerSettingManager.SharedManager.dict_GuildBuildingsInfo["1"].Level) 
				{
					updateEXPUI(previewExp, previewLevel);
					return true;
				}

			}
			if(previewLevel == _guildBuildingItem.MaxLevel)
			{
				updateEXPUI(Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP,previewLevel-1,_guildBuildingItem.MaxLevel), previewLevel);
				PopupAlert.ShowAlertMessage("該建築已達到最高等級", 2, "ff0000",10002);
				return false;
			}
			else if(previewLevel == ServerSettingManager.SharedManager.dict_GuildBuildingsInfo["1"].Level)
			{
				updateEXPUI(Converter.GetGuildBuildingBaseExp(_guildBuildingItem.MaxEXP,previewLevel-1,_guildBuildingItem.MaxLevel), previewLevel);
				PopupAlert.ShowAlertMessage("該建築等級不能超過大廳等級", 2, "ff0000",10002);
				return false;
			}
			else
			{
				PopupAlert.ShowAlertMessage("該建築等級不能超過大廳等級", 2, "ff0000",10002);
				return false;
			}	
		}
		updateEXPUI(_guildBuildingItem.EXP, _guildBuildingItem.Level);
		return true;
	}
	
	public void OnCellClicked()
    {
        StartCoroutine(DelayOnCellClicked());
    }

    private bool _ownsClick;

    /// <summary>
    /// A coroutine stopped by disabling the object may never reach its finally block, so this
    /// releases the shared flag if this cell took it.
    /// </summary>
    void OnDisable()
    {
        if (_ownsClick)
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }

    public IEnumerator DelayOnCellClicked()
    {
		// The sound plays even when another click is in progress and this one is dropped.
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        if (Utility.IS_CLICKED == true)
            yield break;
        Utility.IS_CLICKED = true;
        _ownsClick = true;
        yield return new WaitForSeconds(0.2f);

        try
        {
            if (OnClicked != null)
                OnClicked(this);
        }
        finally
        {
            _ownsClick = false;
            Utility.IS_CLICKED = false;
        }
    }
	
}
