/*
 * Fills one god banner from a GodBaseInfo record and switches its containers to match a display
 * mode. importGodData first sets the shared widgets (name, icon, property, rarity, stars, level
 * cap, star-soul bar) from base data. It then overwrites stars, levels and skill icon with
 * summoned values only when the record is a GodSerializedData whose star id is not -1. setupMode
 * toggles the containers and stores the mode in displayMode, which Reimport and the prompt check
 * read back. Clicks and long presses go to the assigned delegates, and showDetailPage re-imports
 * whatever the detail page returns on close.
 */
using UnityEngine;
using System.Collections.Generic;

public class GodBannerController : MonoBehaviour
{
    // MARK: - Public Property

    // MARK: Component Reference
    public UISprite raritySprite;
    public ImageFromFile godLoader;
    public ImageFromFile skillIcon;


    // MARK: Delegate Method
    public delegate void ClickedDelegate(GodBannerController petIcon);
    /// <summary>
    /// Called by onClicked unless the banner is a friend's god on the coop page; any exception the
    /// handler throws is caught and logged.
    /// </summary>
    public ClickedDelegate iconClicked;

    public delegate void LongPressDelegate(GodBannerController petIcon);
    /// <summary>
    /// Called by onLongPressed with no filtering.
    /// </summary>
    public LongPressDelegate longPressed;

    // MARK: - Property
    protected GameEngine_Pet.GodBaseInfo godData = null;

    /// <summary>
    /// Holds the last record passed to importGodData, possibly null; Reimport and showDetailPage
    /// reuse it.
    /// </summary>
    public GameEngine_Pet.GodBaseInfo GodData {
        get{
            return this.godData;
        }
    }

    public enum DisplayMode {
        TeamArrange_Add,
        TeamArrange_Locked,
        TeamArrange_ShowInfo,
        Summoned,
        NonSummoned,
        Coop
    }

    /// <summary>
    /// Only setupMode writes this, so it holds the layout actually shown, which can differ from the
    /// mode passed in; for example, Coop becomes Summoned or NonSummoned whenever a record is
    /// given.
    /// </summary>
    public DisplayMode displayMode;

    [SerializeField] private PromptRoot promptRoot;

    [SerializeField] protected UILabel lb_name;
    [SerializeField] protected UILabel lb_starSoul;
    [SerializeField] protected UILabel lb_level;
    [SerializeField] protected UILabel lb_levelMax;

    [SerializeField] protected UITexture godBanner;
    [SerializeField] protected UISprite property; // property
    [SerializeField] protected UISprite canSommon;
    [SerializeField] protected UISprite levelIcon;
    [SerializeField] protected UISprite titleBase;
    [SerializeField] protected UISprite btn_detail;
	
    [SerializeField] protected List<UISprite> starList;
    [SerializeField] protected List<UISprite> qualityList;

    [SerializeField] protected UIProgressBar starSoulProgressBar;

    //	UIContainer
    [SerializeField] protected UIWidget nonSummonContainer;
    [SerializeField] protected UIWidget lockContainer;
    [SerializeField] protected UIWidget infoContainer;
    [SerializeField] protected UIWidget addContainer;

    // Use for Team Edit Page, Coop Setting, only for checking whehter the god is the user's or the friend's
    public bool inCoopPage = false;
    /// <summary>
    /// When inCoopPage is true and coopIsMyGod is false, onClicked returns without calling
    /// iconClicked.
    /// </summary>
    public bool coopIsMyGod = false;
    //	MARK: - Public Method
    

    public void CheckPrompt(bool isForceUpdate = false)
    {
        // Reads godData.pet_id, so godData must already be set; with no promptRoot nothing
        // happens. The property is set up before checkPrompt so the notice is generated for this
        // god.
        if (promptRoot != null)
        {
            // set property
            promptRoot.setupProperty(godData.pet_id, PromptInspector.PromptType.None);

            // generate notice
            promptRoot.checkPrompt(isForceUpdate);
        }
    }

    /// <summary>
    /// 匯入神祇資訊
    /// </summary>
    /// <param name="godData">神祇序列化值</param>
    public void importGodData(GameEngine_Pet.GodBaseInfo godData, DisplayMode mode = DisplayMode.NonSummoned) {
        // Stored before the null check, so a null import clears the record and a later Reimport
        // sees the empty slot.
        this.godData = godData;

        if(godData != null)
        {
            // Applies the requested layout first; the summoned or non-summoned branch below may
            // replace it.
            setupMode(mode);

            var godID = godData.pet_id;
            // Stays -1 when there is no star data, which the level switch maps to 40 and which is
            // also the key used in the rarity settings lookup.
            int starLevel = -1; // 強制固定依照pet god表呈現

            if (godData.SerialGodData != null && godData.SerialGodData.starData != null)
                starLevel = godData.SerialGodData.starData.Id;

            lb_name.text = godData.Name;
            godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/List_Icon.png", godID));
            // An empty property list falls back to ID 1; an ID outside 1 to 5 yields an empty
            // sprite name.
            property.spriteName = selectPetPropertySpriteName(godData.PropertyList.Count > 0 ? godData.PropertyList[0].ID : 1);

            // clear star
            for(int i = 0; i < starList.Count; i++)
            {
                var star = starList[i];

                // Indices 0 through god_star_limit are shown, so a limit of 4 shows five stars and
                // hides the rest.
                if (i > ServerSettingManager.SharedManager.god_star_limit) 
                    star.gameObject.SetActive(false);
                else
                {
                    star.gameObject.SetActive(true);
                    star.spriteName = "Star_Off";
                }
            }

            // quality
            switch(godData.rarity) 
            {
                // Any rarity other than R, SR, SSR or UR uses the rare_n sprite.
                case GameEngine_Pet.Rarity.R:
                    raritySprite.spriteName = "rare_r";
                    break; 

                case GameEngine_Pet.Rarity.SR:
                    raritySprite.spriteName = "rare_sr";
                    break; 

                case GameEngine_Pet.Rarity.SSR:
                    raritySprite.spriteName = "rare_ssr";
                    break; 

                case GameEngine_Pet.Rarity.UR:
                    raritySprite.spriteName = "rare_ur";
                    break;

                default:
                    raritySprite.spriteName = "rare_n";
                    break;
            }

            // 星數
            for(var i = 0; i < starList.Count; i++)
            {
                var star = starList[i];

                if (i > ServerSettingManager.SharedManager.god_star_limit) 
                    star.gameObject.SetActive(false);
                else
                {
                    star.gameObject.SetActive(true);
                    star.spriteName = "Star_Off";
                }
            }

            // Set Level
            int levelMax = 0;

            // Base cap per star level: levels 1 to 5 map to 40 through 120 in steps of 20, so star
            // level 3 gives 80, and -1 or any other value gives 40. The summoned branch later
            // replaces this with maxLv.
            switch (starLevel)
            {
                case 1:
                    levelMax = 40;
                    break;

                case 2:
                    levelMax = 60;
                    break;

                case 3:
                    levelMax = 80;
                    break;

                case 4:
                    levelMax = 100;
                    break;

                case 5:
                    levelMax = 120;
                    break;

                default:
                    levelMax = 40;
                    break;
            }

            // Shows 0 until the summoned branch writes the real current level.
            lb_level.text = "0";
            lb_levelMax.text = levelMax.ToString();

            var starSoul = godData.starSoul;
            var starSoulMax = 0;

            // Only the star-level key is checked; the rarity key is indexed directly. When the
            // star level is missing, starSoulMax stays 0.
            if (ServerSettingManager.SharedManager.dict_AllPetRaritySettings[godData.rarity].ContainsKey(starLevel))
            {
                starSoulMax = ServerSettingManager.SharedManager.dict_AllPetRaritySettings[godData.rarity][starLevel].PetGodSpiritNeeded;
            }

            // With a known requirement the label reads like 12/20; when none is found it shows
            // only the count.
            if (starSoulMax > 0)
                lb_starSoul.text = string.Format("{0}/{1}", starSoul, starSoulMax);
            else
                lb_starSoul.text = starSoul.ToString();
                

            // Fill fraction, for example 12 of 20 gives 0.6.
            starSoulProgressBar.value = 1.0f * starSoul / starSoulMax;

            // set star
            var serializeData = godData as GameEngine_Pet.GodSerializedData;
            // A record that is only base info casts to null and is handled like star id -1. The
            // summon badge shows once starSoul reaches starSoulMax, so with starSoulMax 0 it shows
            // for any count of 0 or more.
            if (serializeData == null || serializeData.starData.Id == -1) {   // 未召喚
                setupMode(DisplayMode.NonSummoned);
                canSommon.gameObject.SetActive(starSoul >= starSoulMax);
            } else {
                // Locked and ShowInfo keep the caller's layout; every other mode, Coop included,
                // becomes Summoned.
                if (mode != DisplayMode.TeamArrange_Locked && mode != DisplayMode.TeamArrange_ShowInfo) {
                    setupMode(DisplayMode.Summoned);
                }	
				
				// star
				for(var i = 0; i < starList.Count; i++)
				{
					var star = starList[i];
					
					if (i > ServerSettingManager.SharedManager.god_star_limit) 
						star.gameObject.SetActive(false);
					else
					{
						star.gameObject.SetActive(true);
						// Stars up to and including the star id are lit, so id 2 lights indices 0,
						// 1 and 2.
						star.spriteName = (i <= serializeData.starData.Id) ? "Star" : "Star_Off";
					}
				}

                // Set Level
                lb_level.text = serializeData.currentLv.ToString();
                lb_levelMax.text = serializeData.maxLv.ToString();

                // Set skill
                var skillBases = MainGameController.RunningGame.SkillSetting["skill_base_info"];

                if (skillBases != null && skillIcon != null)
                {
                    // The icon comes from the first active skill's entry in skill_base_info. If
                    // there is no active skill, the id is empty or the entry is missing, the icon
                    // keeps what it showed before.
                    var activeSkill = Extensions.First(serializeData.ActiveSkills, null);

                    var skillID = (activeSkill != null) ? activeSkill.SkillID.ToString() : string.Empty;

                    if (!string.IsNullOrEmpty(skillID) && skillBases[skillID] != null)
                    {
                        skillIcon.LoadTex(string.Format("/skill/icon/{0}.png", skillBases[skillID]["icon_id"].Value));
                    }
                }

                // This reads the field, not the parameter. In this branch it is Summoned unless
                // the caller asked for Locked or ShowInfo, so prompts are checked only in that
                // case.
                if (displayMode == DisplayMode.Summoned || displayMode == DisplayMode.NonSummoned) {
                    // Check placard
                    CheckPrompt();
                }
            }
        }
        else // godData == null
        {
			// An empty slot shows the lock layout when Locked was requested and the add layout
			// otherwise.
			if (mode == DisplayMode.TeamArrange_Locked)
				setupMode(mode);
			else
            	setupMode(DisplayMode.TeamArrange_Add);	
        }
    }

	public void Reimport()
	{
		// Uses the mode setupMode last applied, so a summoned banner first imported as Coop
		// re-imports as Summoned.
		importGodData(this.godData, this.displayMode);
	}

    /// <summary>
    /// Releases godLoader and skillIcon only when they are assigned.
    /// </summary>
    public void Unload() {
        if (godLoader != null) {
            godLoader.Unload();
        }
        if (skillIcon != null) {
            skillIcon.Unload();
        }
    }

    public void showDetailPage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        var mainScene = MainSceneController.Instance;

        var page = mainScene.GetGodDetail();

        var comp = page.GetComponent<GodDetailPage_v2>();
        comp.importData(this.godData);
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(comp, this.transform);

        // Whatever record the page hands back is imported as NonSummoned, which the import
        // promotes to Summoned when the record is summoned.
        comp.onGodDetailClose = (godData, hadUpdate) => {
            this.importGodData(godData, DisplayMode.NonSummoned);
        };
    }

    // MARK: - Private Method
    protected void setupMode(DisplayMode mode) {
        // Every mode sets the four containers and titleBase, and nonSummonContainer is hidden in
        // all of them. Add and Locked leave levelIcon and the banner tint as they were.
        // NonSummoned is the only gray-tinted mode.
        switch(mode){
		case DisplayMode.TeamArrange_Add:
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(false);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(true);
            titleBase.gameObject.SetActive(false);

			break;
		case DisplayMode.TeamArrange_Locked:
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(false);
			lockContainer.gameObject.SetActive(true);
			addContainer.gameObject.SetActive(false);
            titleBase.gameObject.SetActive(false);

			break;
        case DisplayMode.TeamArrange_ShowInfo:
            nonSummonContainer.gameObject.SetActive(false);
            infoContainer.gameObject.SetActive(true);
            lockContainer.gameObject.SetActive(false);
            addContainer.gameObject.SetActive(false);
            titleBase.gameObject.SetActive(false);
            levelIcon.gameObject.SetActive(true);
            godBanner.color = Color.white;
            break;
		case DisplayMode.Summoned:
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(true);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);
            titleBase.gameObject.SetActive(true);
            levelIcon.gameObject.SetActive(true);
			godBanner.color = Color.white;
			break;
		case DisplayMode.NonSummoned:
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(true);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);
            titleBase.gameObject.SetActive(true);
            levelIcon.gameObject.SetActive(true);
			godBanner.color = Color.gray;
            break;
        case DisplayMode.Coop:
            nonSummonContainer.gameObject.SetActive(false);
            infoContainer.gameObject.SetActive(true);
            lockContainer.gameObject.SetActive(false);
            addContainer.gameObject.SetActive(false);
            titleBase.gameObject.SetActive(true);
            levelIcon.gameObject.SetActive(true);
            godBanner.color = Color.white;
            break;
		}

		// Recorded after the widgets change; importGodData and Reimport read it back.
		this.displayMode = mode;
    }

    public void onClicked() {
        // division use
        if (inCoopPage && !coopIsMyGod) {
            // do nothing
            return;
        }

        // A handler that throws is logged by message only, so the exception does not leave the
        // click path.
        try {
                if (iconClicked != null)
                    iconClicked(this);
            } catch(System.Exception e) {
                Debug.Log(e.Message);
            }
    }

    public void onLongPressed() {
        if (longPressed != null)
            longPressed(this);
    }

    /// <summary>
    /// Maps property IDs 1 to 5 to fire, water, wood, thunder and dark icons; any other ID returns
    /// an empty string.
    /// </summary>
    public string selectPetPropertySpriteName(int propertyID) {
        string moodTypeString = string.Empty;

        // for V3
        switch(propertyID) 
        {
            case 1:
                moodTypeString = "PetDetail_FireIcon";
                break;
            case 2:
                moodTypeString = "PetDetail_WaterIcon";
                break;
            case 3:
                moodTypeString = "PetDetail_WoodIcon";
                break;
            case 4:
                moodTypeString = "PetDetail_ThunderIcon";
                break;
            case 5:
                moodTypeString = "PetDetail_DarkIcon";
                break;
        }

        return moodTypeString;
    }
}
