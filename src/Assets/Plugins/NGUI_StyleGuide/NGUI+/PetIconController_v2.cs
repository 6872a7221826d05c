/*
 * Drives one pet icon widget in NGUI. setupIcon takes a pet record and a Mode, fills in the
 * texture, property, rarity, border, level and stars, then calls setupMode to switch which child
 * widgets that mode shows. Taps and long presses come in through iconClicked and
 * iconStartLongPressed and are passed on to the delegates the owning screen assigns. Battle
 * screens push live values through SetAttackChargeValue and SetSkillCDValue, and result screens
 * call addExp. setupIcon must run before any of these, because they read petData and _mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameStruct;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public class PetIconController_v2 : MonoBehaviour 
{
	public delegate void LongPressDelegate(PetIconController_v2 petIcon);
	public LongPressDelegate longPressed;	
	/// <summary>
	/// Listeners receive the toggled state (the opposite of the current isSelected), not a value
	/// already applied; iconClicked does not set IsSelected itself, so the listener decides whether
	/// to assign it.
	/// </summary>
	public delegate void SelectedDelegate(PetIconController_v2 petIcon, bool isSelected, bool isTeamFirstSetting = false);
	public SelectedDelegate selected;
	public delegate void IconClickedDelegate(PetIconController_v2 petIcon);
	public IconClickedDelegate _iconClicked;	

	#region Public Variables
	public UIWidget PetIconWidget;
	[SerializeField] protected Mode _mode = Mode.Normal;
	public UITexture petIconSprite;	
	public UITexture _petSkillReadyMask;
	
	public UISprite bound;	
	public UISprite rarity;
	public UISprite property;
	public List<UISprite> starList;
	public UILabel lb_level;
	
	public UIWidget selectedLayer;
	
	public AnimatedProgressBar _expBar;
	public UILabel _addExpLabel;
	public UILabel _attackChargeLabel;
	public UILabel _skillCDLabel;
	
	public UISprite _btnSummon;
	public UILabel _isInUseLabel;
	
	public GameObject skillCdGroup;
	public AnimatedProgressBar SkillCDBar;

	public PromptRoot promptRoot;
	#endregion

	#region Pet Fragment Icon
	[Header("Pet Fragment Icon")] public UIWidget nonSummonModeContainer;
	[Header("Pet Fragment Icon")] public UIWidget PetFragmentRewardContainer;
	public UILabel lb_fragmentAmount;
	public UIProgressBar fragmentBar;
	#endregion

	#region Coop Battle Ranking Icon
	[Header("Coop Battle Ranking Icon")] public UIWidget _coopBattleRankingContainer;
	public UISprite _rankingIcon;
	public UILabel _playerNameLabel;
	public UILabel _rankingLabel;
	public UILabel _totalDamageLabel;
	public UISprite _damageHoldingSprite;
	/// <summary>
	/// Read-only accessors that let battle and ranking screens reach child widgets without owning
	/// the serialized fields.
	/// </summary>
	public GameObject BattleSkillCDObj { get { return skillCdGroup; } }
	public UISprite DamageHoldingSprite { get { return _damageHoldingSprite; } }
	public UILabel PlayerNameLabel { get { return _playerNameLabel; } }
	public UILabel TotalDamageLabel { get { return _totalDamageLabel; } }
	private int _coopBattleRanking = 1;
	/// <summary>
	/// Setting the rank updates both the label and the medal sprite: ranks 1 to 3 get their own
	/// sprite, and every other value, including 0 and negatives, gets the same fallback sprite
	/// name.
	/// </summary>
	public int CoopBattleRanking
	{ 
		get { return _coopBattleRanking; } 
		set { 
			_coopBattleRanking = value; _rankingLabel.text = value.ToString();
			if (value == 1)
				_rankingIcon.spriteName = "UI_LeaderBoard_1st";
			else if (value == 2)
				_rankingIcon.spriteName = "UI_LeaderBoard_2nd";
			else if (value == 3)
				_rankingIcon.spriteName = "UI_LeaderBoard_3rd";
			else
				_rankingIcon.spriteName = "   ";
		}
	}
	#endregion

	#region PVP Alert Icon (Character Backpack)
	[Header("PVP Alert Icon (Character Backpack)")] [SerializeField] protected UIWidget _PVP_Alert_Container; 
	[SerializeField] protected bool pvpAlertMode = false;
	public bool IsPVPAlertrMode { get { return pvpAlertMode; } }
	#endregion

	#region Battle Icon
	[Header("Battle Icon")]
	public GameObject _skillReadyIcon;
	public int Tag = 0;
	public bool IsUserGuideMode = false;
	public int defaultDepth = 0;
	#endregion

	#region Effect Prefabs
	[Header("Effect Prefabs")] [SerializeField] protected GameObject skillReadyEffectPrefab;
	#endregion

	/// <summary>
	/// Last charge value shown, kept so an animated update can count from it to the new value.
	/// </summary>
	private int _currentAttackChargeValue = 0;

	public Mode DisplayMode
	{
		get { return _mode; }
		set { _mode = value; }
	}

	// MARK: Pet Data
	private CharacterBaseInfo_v2 petData;
	public CharacterBaseInfo_v2 PetData { get { return petData; } }
	/// <summary>
	/// Needs setupIcon to have stored a record first, since GetType is called on petData. The check
	/// is an exact type match, so a subclass of PetSerializedData_v2 also yields null.
	/// </summary>
	public PetSerializedData_v2 SerializedPetData
	{
		get
		{
			if(petData.GetType () == typeof(PetSerializedData_v2))
				return petData as PetSerializedData_v2;
			else
				return null;	
		}
	}	
	
	/// <summary>
	/// Selects the layout setupMode applies and the extra steps setupIcon takes; the battle modes
	/// also make setupIcon destroy the summon button.
	/// </summary>
	public enum Mode{Normal=0, Selection, BattleResult, PetDetailIcon, BattleIcon, BattleIconPVP, CoopBattleRankingIcon, CanSummon, PetNonSummon, PetFragmentReward};
	public enum PetIconStatus{Normal = 0, Selected = 1};

	/// <summary>
	/// Per-instance texture cache keyed by the asset path, created lazily by GetPetIcon.
	/// </summary>
	Dictionary<string, Texture2D> _petIconBuffer;

	bool canSelect = false;

	/// <summary>
	/// Starts true so the first IsSelected = false in setupIcon counts as a change and runs the
	/// setter's hide logic.
	/// </summary>
	bool isSelected = true;
	bool isEnabled = true;

	int starLimit = 8;
	int qualityLimit = 9;
	
	int currentStar = -1;
	int currentQuality = -1;

	// MARK: Methods /////////////////////////////////////////////////////////////

	Texture2D GetPetIcon(string petID, int star = -1)
	{
		Texture2D sprite = null;
		// The cache key is built from the star argument, but a missed lookup creates the texture
		// from petData's own id and star data. A cached entry therefore stays tied to the pet that
		// was loaded when it was first created.
		string petIconPath = AssetsManager.GetPetIconSpritePath(petID, star);
		
		if(_petIconBuffer == null)
		{
			_petIconBuffer = new Dictionary<string, Texture2D>();
		}
		
		if(! _petIconBuffer.ContainsKey(petIconPath))
		{
			// Only a missing path creates a texture; every later call with the same path returns
			// the stored instance without loading again.
			sprite = AssetsManager.CreatePetIconSpriteWithPetId(petData.pet_id, (petData.SerialPetData != null && petData.SerialPetData.starData != null) ? petData.SerialPetData.starData.ID : -1, true);
			_petIconBuffer[petIconPath] = sprite;
		}
		
		sprite = _petIconBuffer[petIconPath];
		return sprite;
	}

	// MARK: Properties

	public bool IsSelected
	{
		get
		{ 
			return isSelected; 
		}
		set 
		{
			// Assigning the current value does nothing. When selection is locked (canSelect
			// false), any assignment leaves the flag false and hides the layer.
			if(isSelected != value)
			{
				isSelected = value;
				
				if(!canSelect)
				{
					selectedLayer.gameObject.SetActive(false);
					isSelected = false;
				}
				else if(isSelected)
				{
					selectedLayer.gameObject.SetActive(true);
				}
				else
				{
					selectedLayer.gameObject.SetActive(false);
				}
			}
		}
	}

	public bool IsEnabled
	{
		get
		{ 
			return isEnabled; 
		}
		set 
		{
			// Disabling tints the icon gray and blocks selection; enabling restores white and
			// allows it. setupMode later calls unlockSelectMode, which replaces canSelect whatever
			// IsEnabled was.
			if(isEnabled != value)
			{
				isEnabled = value;

				if(isEnabled)
				{
					canSelect = true;
					petIconSprite.color = Color.white;
				}
				else
				{
					canSelect = false;
					petIconSprite.color = Color.gray;
				}
			}
		}
	}

	public bool CanSelect{ 
		get { 
			return canSelect; 
		} 
	}

	public override int GetHashCode ()
	{
		// The hash depends only on defaultDepth, so icons that share a depth also share a hash
		// code in hashed collections.
		return defaultDepth.GetHashCode ();
	}

	public UIWidget widget
	{
		get
		{
			if (_widget == null) _widget = gameObject.GetComponent<UIWidget>();
			return _widget;
		}
	}
	private UIWidget _widget;

	private TweenScale tween;
	
	// MARK: Methods ///////////////////////////////////////////////////////////////

	// MARK: NGUI Setup functions
	void Awake()
	{
		// Negative defaultDepth skips the depth shift at startup.
		if(defaultDepth >= 0)
			setDepth (defaultDepth);
	}
	
	/// <summary>
	/// Needs petData to be set. Repositioning the UITable afterwards re-lays out prompt children
	/// whose visibility checkPrompt may have changed.
	/// </summary>
	public void CheckPrompt()
	{
		promptRoot.setupProperty(petData.pet_id, PromptInspector.PromptType.None);
		promptRoot.checkPrompt(true);
		
		UITable table = promptRoot.GetComponent<UITable>();
		if(table != null)
			table.Reposition();
	}

	/// <summary>
	/// Rarity values outside N to SSR leave the current sprite name untouched.
	/// </summary>
	public void SetRarity(Rarity rarityType)
	{
		if (rarity != null)
		{
			switch (rarityType)
			{
			case Rarity.N:
				rarity.spriteName = "CharacterIcon_N";
				break;
			case Rarity.R:
				rarity.spriteName = "CharacterIcon_R";
				break;
			case Rarity.SR:
				rarity.spriteName = "CharacterIcon_SR";
				break;
			case Rarity.SSR:
				rarity.spriteName = "CharacterIcon_SSR";
				break;
			}
		}
	}
	
    /// <summary>
    /// A null record clears the icon instead of filling it. When a record is given, the order
    /// matters: IsSelected is reset before setupMode runs, so the reset still follows the previous
    /// canSelect. The mode-specific border choices made here, such as the fragment puzzle border,
    /// come after the quality border and replace it.
    /// </summary>
    public virtual void setupIcon(CharacterBaseInfo_v2 petData, Mode mode = Mode.Normal, bool isPVPMode = false, bool isCheckPrompt = true)
	{
		if(petData != null)
		{
            _mode = mode;

			this.petData = petData;
			
			if(petIconSprite != null)
			{
                petIconSprite.mainTexture = GetPetIcon(petData.pet_id, (petData.SerialPetData != null && petData.SerialPetData.starData != null) ? petData.SerialPetData.starData.ID : -1);
			}
            // Pets with no property list fall back to property ID 1.
            property.spriteName = selectPetPropertySpriteName(petData.PropertyList.Count > 0 ? petData.PropertyList[0].ID : 1);
			
			lb_level.gameObject.SetActive(false);

			IsSelected = false;

            SetRarity(this.petData.rarity);

			if(this.petData.GetType() == typeof(PetSerializedData_v2))
			{
				PetSerializedData_v2 detailPetData = (PetSerializedData_v2)this.petData;

				// The level label stays hidden in detail, battle, non-summon and fragment reward
				// modes.
				if(mode !=Mode.PetDetailIcon && mode != Mode.BattleIcon && mode != Mode.PetNonSummon && mode != Mode.PetFragmentReward && mode != Mode.BattleIconPVP)
					lb_level.gameObject.SetActive(true);
                lb_level.text = SerializedPetData.LvDisplayString;

				if(mode != Mode.BattleIcon && mode != Mode.BattleIconPVP && SerializedPetData.starData != null && SerializedPetData.starData.ID != -1)
				{
	                // The star ID is zero-based, so ID 0 draws one star and ID 2 draws three; ID
	                // -1 draws none. Battle modes skip stars completely.
	                createStar(SerializedPetData.starData.ID + 1);
				}
				
				// The border follows the quality ID plus one, so quality Id 0 picks the Lv1 border
				// sprite.
				bound.spriteName = "CharacterIcon_Border_Lv" + (SerializedPetData.QualityData.Id + 1);

				if (mode == Mode.BattleIcon)
				{
					skillCdGroup.SetActive(false);
					SkillCDBar.gameObject.SetActive(false);
					// The CD group only appears for pets with at least one active skill, and it
					// starts at that skill's cd value. SetSkillCDValue later parses this label as
					// the previous value.
					if(detailPetData.ActiveSkills.Count > 0)
					{
						SkillInfo_v2 activeSkill = detailPetData.ActiveSkills[0];
						_skillCDLabel.text = activeSkill.cd.ToString();
						skillCdGroup.SetActive(true);
					}
				}
				else if (mode == Mode.BattleIconPVP)
				{
					skillCdGroup.SetActive(false);
					SkillCDBar.gameObject.SetActive(false);
					if(detailPetData.ActiveSkills.Count > 0)
					{
						SkillCDBar.gameObject.SetActive(true);
					}
				}
			}

			if (mode == Mode.CoopBattleRankingIcon)
			{
				
			}
			else if(mode == Mode.PetNonSummon)
			{
				float tranSoul = petData.starSoul;
				// Reads the spirit required for this rarity from server settings, using the entry
				// stored under key -1.
				int petSpiritNeeded = ServerSettingManager.SharedManager.dict_AllPetRaritySettings[petData.rarity][-1].PetSpiritNeeded;

				// Builds NGUI color-tagged text of the form owned/needed, with one color tag when
				// the owned amount reaches the requirement and another when it falls short. For
				// example, 30 owned and 50 needed gives "30/50" in the shortfall color, and the
				// bar gets 30/50 = 0.6.
				lb_fragmentAmount.text = "["+(tranSoul >= petSpiritNeeded ? "B6FF00FF" :  "FF0000FF" )+ "]" + (int)tranSoul + "[-]/" + petSpiritNeeded;
				fragmentBar.value = tranSoul/petSpiritNeeded;

				bound.spriteName = "CharacterIcon_Border_Lv" + (ServerSettingManager.SharedManager.pet_quality_limit+1);
			}
			else if(mode == Mode.PetDetailIcon)
			{
				// In detail mode the top-quality border (limit + 1) is used when the pet has no
				// serialized star data or its star ID is -1.
				if(SerializedPetData != null && SerializedPetData.starData != null)
				{
					if(SerializedPetData.starData.ID == -1)
						bound.spriteName = "CharacterIcon_Border_Lv" + (ServerSettingManager.SharedManager.pet_quality_limit+1);						
				}
				else
					bound.spriteName = "CharacterIcon_Border_Lv" + (ServerSettingManager.SharedManager.pet_quality_limit+1);		

				if(_attackChargeLabel != null)
					_attackChargeLabel.gameObject.SetActive(false);
			}

			if(PetFragmentRewardContainer != null)
			{
				if(mode == Mode.PetFragmentReward)
				{
					PetFragmentRewardContainer.gameObject.SetActive(true);
					bound.spriteName = "PuzzleBorder_Pet";
				}
				else
				{
					PetFragmentRewardContainer.gameObject.SetActive(false);	
				}

			}
				
			setupMode (mode);

			// Setup prompts.
			if(promptRoot != null)
			{
				promptRoot.gameObject.SetActive(true);

				// Prompts are only checked in summon, normal and selection layouts and only
				// outside PVP. Every other case hides the prompt root.
				if(mode == Mode.CanSummon || mode == Mode.Normal || mode == Mode.Selection)
				{
					if(!isPVPMode)
					{
						if(isCheckPrompt)
							CheckPrompt();	
					}
					else
					{
						promptRoot.gameObject.SetActive(false);		
					}
				}
				else
				{
					promptRoot.gameObject.SetActive(false);		
				}
			}

			pvpAlertMode = isPVPMode;

		}
		else
		{
            // Empty slot: visuals and stars are cleared, but the attack-charge label is switched
            // on.
            petIconSprite.mainTexture = null;
			property.gameObject.SetActive(false);
			bound.gameObject.SetActive(false);
			lb_level.gameObject.SetActive(false);
			selectedLayer.gameObject.SetActive(false);
			_addExpLabel.gameObject.SetActive(false);
			_expBar.gameObject.SetActive(false);
			_attackChargeLabel.gameObject.SetActive(true);

			activateInUseLabel(false);
			
			if(_btnSummon != null)
				_btnSummon.gameObject.SetActive(false);
			
			clearStarList();
		}

		// Runs whether or not a record was given. The button is destroyed immediately, so later
		// null checks on _btnSummon skip it; CanSummon mode does not check and expects it to
		// exist.
		if (mode == Mode.BattleIcon || mode == Mode.BattleIconPVP || mode == Mode.CoopBattleRankingIcon)
		{
			if(_btnSummon != null)
				DestroyImmediate(_btnSummon.gameObject);
		}
	}
	
	/// <summary>
	/// Destroys every star object and empties the list, so createStar can rebuild from scratch.
	/// </summary>
	protected void clearStarList ()
	{
		if(starList != null)
		{	
			foreach(UISprite star in starList)
			{
				Destroy(star.gameObject);
			}
			
			starList.Clear();
		}
	}
	
	/// <summary>
	/// Stars are only drawn when the border has an atlas to borrow the "Icon_1Star" sprite from;
	/// otherwise existing stars are left in place. Each star is sized to 18% of the widget and
	/// drawn three depth steps above it.
	/// </summary>
	public void createStar(int numOfStar)
	{
		UIAtlas atlas = bound.atlas;
		
		if(atlas != null)
		{
			clearStarList();
			
            if (numOfStar > 0)
            {
                float[] starOffsetPosX = calculateStarsPosX(numOfStar);

                for (int i = 0; i < numOfStar; ++i)
                {
                    UISprite sprite = NGUITools.AddSprite(gameObject, atlas, "Icon_1Star");

                    sprite.transform.localScale = Vector3.one;

                    sprite.width = (int)(widget.width / 100f * 18f);
                    sprite.height = (int)(widget.height / 100f * 18f);

                    Vector3 _localPosition = sprite.transform.localPosition;
                    _localPosition.x = starOffsetPosX[i];
                    // Puts stars 10% of the height above the bottom edge. With a height of 100, y
                    // = -50 + 10 = -40.
                    _localPosition.y = (-(widget.height / 2)) + (widget.height * 0.10f);
                    sprite.transform.localPosition = _localPosition;
                    sprite.depth = widget.depth + 3;
                    sprite.name = "star " + numOfStar;

                    starList.Add(sprite);

                    Utility.AddRenderOrder(sprite.gameObject, 1);
                }
            }
		}
	}

    /// <summary>
    /// Spaces star centers by 14% of the width (18% star minus 4% overlap), centered on zero. With
    /// width 100 and 3 stars, startOffset = -1.5 × 14 - 2 = -23, which gives -14, 0 and 14. With 2
    /// stars it gives -7 and 7.
    /// </summary>
    protected float[] calculateStarsPosX(int num)
    {
        float starSpace = ((widget.width / 100f) * 18f);
        float starMargin = starSpace / 2f;
        float margin = (widget.width / 100f) * 4f;
        float[] result = new float[num];

        float startOffset = (-(((float)num) / 2f)) * (starSpace - margin) - margin / 2;

        for (int i = 0; i < num; i++)
        {
            float pos = (startOffset) + (i * (starSpace - margin)) + starSpace / 2;
            result[i] = pos;
        }

        return result;
    }

	/// <summary>
	/// With activate true, the text shows "exploring" when the pet is in the battle team at index
	/// 7, and "inUse" otherwise. Fewer than 8 teams always gives "inUse".
	/// </summary>
	public void activateInUseLabel(bool activate)
	{
		if (_isInUseLabel != null)
		{
			if(activate)
			{
				PlayerBattleTeam team = null;
				
				if(MainGameController.RunningGame.playerInfo.battleTeams.Count > 7)
					team = MainGameController.RunningGame.playerInfo.battleTeams[7];
				
				if(team != null && team.PetList.Contains(petData.SerialPetData))
				{
					_isInUseLabel.text = "[FF7200FF]"+Localization.Get("exploring")+"[-]";
				}
				else
				{
					_isInUseLabel.text = "[AEFF00FF]"+Localization.Get("inUse")+"[-]";
				}
			}
			
			_isInUseLabel.gameObject.SetActive(activate);
			
			// The ping-pong scale tween is created once and then only enabled or disabled, so
			// repeated calls do not stack tweens.
			if(tween == null)
				tween = CommonMethod.scaleTo (_isInUseLabel.gameObject, Vector3.one * 0.7f, EAnimation.PET_IN_USE_LABEL_TWEEN_DURATION, 0, UITweener.Style.PingPong, UITweener.Method.EaseOut);
			
			tween.enabled = activate;
		}
	}
	
	/// <summary>
	/// Always turns the property and border sprites back on, then each case sets selectability and
	/// which labels, bars and buttons are visible. Most cases also reset selection through
	/// IsSelected.
	/// </summary>
	protected void setupMode(Mode mode)
	{
		DisplayMode = mode;
		
		property.gameObject.SetActive(true);
		bound.gameObject.SetActive(true);
		
	    switch(mode)
	    {
			case Mode.Normal:
				unlockSelectMode(false);
				IsSelected = false;				
				selectedLayer.gameObject.SetActive(false);
				_addExpLabel.gameObject.SetActive(false);
				_expBar.gameObject.SetActive(false);

				if(_btnSummon != null)
					_btnSummon.gameObject.SetActive(false);

                // Normal and selection layouts show the in-use label only for pets flagged as team
                // pets. Empty or unserialized records count as not in a team.
                bool IsTeamPet = false;
                if (PetData != null && PetData.SerialPetData != null)
                    IsTeamPet = PetData.SerialPetData.IsTeamPet;
                activateInUseLabel(IsTeamPet);
				break;
				
			case Mode.Selection:
				unlockSelectMode(true);
				IsSelected = false;
				selectedLayer.gameObject.SetActive(false);
				_addExpLabel.gameObject.SetActive(false);
				_expBar.gameObject.SetActive(false);

				if(_btnSummon != null)
					_btnSummon.gameObject.SetActive(false);
				
                bool IsTeamPetInSelection = false;
                if (PetData != null && PetData.SerialPetData != null)
                    IsTeamPetInSelection = PetData.SerialPetData.IsTeamPet;
                activateInUseLabel(IsTeamPetInSelection);
				break;
				
			case Mode.BattleResult:
				unlockSelectMode(false);
				IsSelected = false;
				selectedLayer.gameObject.SetActive(false);
				_addExpLabel.gameObject.SetActive(true);
				_expBar.gameObject.SetActive(true);
				// Needs serialized pet data; the bar jumps straight (duration 0) to the current
				// share of the level, such as 40 of 100 giving 0.4.
				_expBar.setProgress((float)SerializedPetData.levelEXP / (float)SerializedPetData.nextLevelEXPLimit, 0f);
				if(_btnSummon != null)
					_btnSummon.gameObject.SetActive(false);
				activateInUseLabel(false);
				break;
				
			case Mode.PetDetailIcon:
				unlockSelectMode(false);
				IsSelected = false;
				selectedLayer.gameObject.SetActive(false);
				_addExpLabel.gameObject.SetActive(false);
				_expBar.gameObject.SetActive(false);

				if(_btnSummon != null)
					_btnSummon.gameObject.SetActive(false);
				activateInUseLabel(false);
				break;

            case Mode.BattleIcon:
                unlockSelectMode(true);
                IsSelected = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                lb_level.gameObject.SetActive(false);
                _attackChargeLabel.gameObject.SetActive(true);
                activateInUseLabel(false);
				if(_btnSummon != null)
					_btnSummon.gameObject.SetActive(false);
				
				// Colors the attack-charge label by the first property ID; IDs outside 1 to 5 keep
				// the existing color.
				switch(petData.PropertyList[0].ID)
				{
					case 1:
						_attackChargeLabel.color = new Color32(0xFF, 0x4B, 0x00, 0x00);
						break;
					case 2:
						_attackChargeLabel.color = new Color32(0x00, 0xC4, 0xFF, 0x00);
						break;
					case 3:
						_attackChargeLabel.color = new Color32(0xAE, 0xFF, 0x00, 0x00);
						break;
					case 4:
						_attackChargeLabel.color = new Color32(0xFF, 0xCC, 0x00, 0x00);
						break;
					case 5:
						_attackChargeLabel.color = new Color32(0xFF, 0x72, 0xF0, 0x00);
						break;
				}
                break;

			case Mode.CoopBattleRankingIcon:
				lb_level.gameObject.SetActive(false);
				_coopBattleRankingContainer.gameObject.SetActive(true);
				activateInUseLabel(false);
				break;

			case Mode.CanSummon:
                unlockSelectMode(false);
				IsSelected = false;
				selectedLayer.gameObject.SetActive(false);
				_addExpLabel.gameObject.SetActive(false);
				_expBar.gameObject.SetActive(false);
				_btnSummon.gameObject.SetActive(true);
				lb_level.gameObject.SetActive(false);
				activateInUseLabel(false);
			    break;
				
			case Mode.PetNonSummon:
				unlockSelectMode(false);
				IsSelected = false;					
				selectedLayer.gameObject.SetActive(false);
				_addExpLabel.gameObject.SetActive(false);
				_expBar.gameObject.SetActive(false);
				nonSummonModeContainer.gameObject.SetActive(true);

				if(_btnSummon != null)
					_btnSummon.gameObject.SetActive(false);
				activateInUseLabel(false);
		        break;

			case Mode.BattleIconPVP:
				activateInUseLabel(false);
				break;

			case Mode.PetFragmentReward:
				activateInUseLabel(false);

				// Stars are hidden by disabling their sprites, not destroyed, so they remain in
				// starList.
				foreach(UISprite star in starList)
				{
					star.enabled = false;
				}
				break;
	    }
	}


    public void iconClicked()
	{
		// A slot without a texture only gives blocked feedback and never fires delegates.
		if(petIconSprite.mainTexture == null)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			
			if(_mode == Mode.Normal || _mode == Mode.PetNonSummon || _mode == Mode.BattleIcon)
				StartCoroutine(clickAnimation());
			
			return;
		}
		
		// When both selected and _iconClicked are assigned, both fire in turn, and the click sound
		// and press animation each play twice.
		if(selected != null)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			
			if(_mode == Mode.Normal || _mode == Mode.PetNonSummon || _mode == Mode.BattleIcon)
				StartCoroutine(clickAnimation());
			
			selected(this, !isSelected);
		}
		
		if(_iconClicked != null)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			
			if(_mode == Mode.Normal || _mode == Mode.PetNonSummon || _mode == Mode.BattleIcon)
				StartCoroutine(clickAnimation());
			
			_iconClicked(this);
		}
	}
	
	IEnumerator clickAnimation()
	{
		// Scales down to 80% over 0.08s, then resetIcon runs as the finish callback to scale back
		// up.
		CommonMethod.scaleTo (gameObject, new Vector3(0.8f, 0.8f, 1f),   0.08f, 0, UITweener.Style.Once, UITweener.Method.Linear, resetIcon);
		
		yield break;
	}
	
	void resetIcon()
	{
		CommonMethod.scaleTo (gameObject, Vector3.one,   0.05f, 0, UITweener.Style.Once, UITweener.Method.Linear, resetIcon);
	}
	
	public void iconStartLongPressed()
	{		
		if(petIconSprite.mainTexture == null)
			return;
		
		// Long presses are ignored while a story sequence is on screen.
		if (StoryPlayer.isShow)
		{
			return;
		}
		
		if(longPressed != null)
		{
			longPressed(this);
		}
	}

	public void addExp(int exp)
	{
		_addExpLabel.text = "EXP+" + exp;
		StartCoroutine (addExpAnimation (exp));
	}
	
	/// <summary>
	/// Fills the bar and levels up in steps. At max level it only refreshes the icon with the
	/// default Normal mode. Example: levelEXP 80, limit 100, gain 50 gives a target of 130, so the
	/// bar fills, EXP grows by 20, the level rises and the routine restarts with 30. A target
	/// exactly equal to the limit goes through the non-level-up branch.
	/// </summary>
	IEnumerator addExpAnimation(int exp)
	{
		if(SerializedPetData != null)
		{
			if (SerializedPetData.currentLv == SerializedPetData.maxLv)
			{
				setupIcon(PetData);
				yield break;
			}
			
			_addExpLabel.gameObject.SetActive(true);
			
			float duration = 0.50f;
			
			long targetExp = SerializedPetData.levelEXP + exp;
			
			if(targetExp > SerializedPetData.nextLevelEXPLimit)
			{
				int newExp = (int)(targetExp - SerializedPetData.nextLevelEXPLimit);
				
				// Fill time scales with the part of the bar still empty, so filling from 0.8 takes
				// 0.1s of the 0.5s.
				float actualDuration = (1f - _expBar.getProgress()) * duration;
				
				_expBar.setProgress(1f, actualDuration);
				SerializedPetData.EXP += (SerializedPetData.nextLevelEXPLimit - SerializedPetData.levelEXP);
				SerializedPetData.currentLv += 1;
				
				yield return new WaitForSeconds(duration);
				
				// Redrawing in the same mode resets the bar to the new level's progress and shows
				// the new level text before the label pulse.
				setupIcon(PetData, _mode);
				TweenScale.Begin(lb_level.gameObject, 0.1f, new Vector3(1.5f, 1.5f, 1.5f));
				yield return new WaitForSeconds(0.1f);
				TweenScale.Begin(lb_level.gameObject, 0.1f, Vector3.one);
				StartCoroutine(addExpAnimation(newExp));
			}
			else
			{
				SerializedPetData.EXP += exp;
				
				float toProgress = (float)SerializedPetData.levelEXP / (float)SerializedPetData.nextLevelEXPLimit;
				
				// Fill time scales with the target fraction, so 0.6 takes 0.3s.
				_expBar.setProgress(toProgress, duration * toProgress);
				
				yield return new WaitForSeconds(duration*2);
				
				// Fades out and moves the EXP label at the same time after the bar animation has
				// had twice its duration.
				TweenAlpha.Begin(_addExpLabel.gameObject, 0.4f, 0);
				TweenPosition.Begin(_addExpLabel.gameObject, 0.4f, new Vector3(0f, 60f, 0f));
			}
		}
	}
	
	public void unlockSelectMode(bool _canSelect)
	{
		canSelect = _canSelect;
	}

	/// <summary>
	/// Shifts every child by the difference between the target depth and the root widget depth,
	/// which keeps their relative order. Nothing changes when the pet sprite already sits at the
	/// target.
	/// </summary>
	public void setDepth(int targetDepth)
	{
		if(petIconSprite != null && targetDepth != petIconSprite.depth)
		{
			int renderDistance = targetDepth - widget.depth;
			
			CommonMethod.resetDepthOfAllChild(renderDistance, transform);
		}
	}
	
	/// <summary>
	/// Unknown property IDs return an empty sprite name.
	/// </summary>
	public string selectPetPropertySpriteName(int propertyID)
	{
		string propertyIcon = string.Empty;
		
		//屬性轉換成字串
		switch(propertyID)
		{
			case 1:
				propertyIcon = "Icon_Fire";
				break;
			case 2:
				propertyIcon = "Icon_Aqua";
				break;
			case 3:
				propertyIcon = "Icon_Earth";
				break;
			case 4:
				propertyIcon = "Icon_Electric";
				break;
			case 5:
				propertyIcon = "Icon_Dark";
				break;
		}
		
		return propertyIcon;
	}

	public void SetAttackChargeValue(int value, bool animation)
	{
		if(animation)
		{
			// Adds a new TextUpdater component on each animated call, counting from the previously
			// shown value to the new one over 0.3s.
			gameObject.AddComponent<TextUpdater>().Set(_attackChargeLabel, _currentAttackChargeValue, value, .3f, "N0");
		}
		else
		{
			_attackChargeLabel.text = value.ToString();
		}
		
		_currentAttackChargeValue = value;


		// At zero the label fades out after a 0.3s delay, so a running count-up can finish first.
		// A positive value shows a hidden label at once, and negative values change nothing here.
		if( _currentAttackChargeValue == 0 )
		{
				if( _attackChargeLabel.color.a != 0f )
				{
						var tween = TweenAlpha.Begin( _attackChargeLabel.gameObject, 0.1f, 0f );
						tween.delay = 0.3f;
				}
		}
		else if( _currentAttackChargeValue > 0 )
		{
				if( _attackChargeLabel.color.a == 0f )
				{
						_attackChargeLabel.alpha = 1f;
				}
		}
	}

	/// <summary>
	/// Ignored in user-guide mode. In BattleIcon mode a value of zero or less means the skill is
	/// ready, and a positive value is the turns remaining. In BattleIconPVP mode the value is
	/// turned into a bar fraction.
	/// </summary>
	public void SetSkillCDValue(int value)
	{
		if(IsUserGuideMode)
			return;

		if(_mode == Mode.BattleIcon)
		{
			// Reads the previous CD back from the label, so the label must hold an integer set by
			// setupIcon or an earlier call.
			int prevCD = int.Parse(_skillCDLabel.text);
			_skillCDLabel.text = value.ToString();
			if (value <= 0)
			{
				if (_skillReadyIcon == null)
				{
					// The ready effect and its sound are created only once while the effect object
					// exists; later ready calls reuse it.
					_skillReadyIcon = GameObject.Instantiate(skillReadyEffectPrefab) as GameObject;
					_skillReadyIcon.transform.parent = gameObject.transform;
					_skillReadyIcon.transform.localScale = new Vector3(0.88f, -0.83f, 1f);
					_skillReadyIcon.transform.localPosition = new Vector3(12.4f, -5.4f, 0f);
					Utility.ResetRenderOrder(_skillReadyIcon, 10, true);
					SoundManger.PlaySound(SoundManger.SoundEffectType.battle_skill_ready);
				}
				
				AudioSource audioSource = _skillReadyIcon.GetComponentInChildren<AudioSource>();
				if(audioSource != null)
				{
					audioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
				}

				// Hides the effect four seconds later without destroying it, so it is reused on
				// the next ready call.
				Invoke("hideEffect", 4);

				//Play bounce only first time.
				if(!_petSkillReadyMask.gameObject.activeSelf)
				{
					PetIconBounce bounce = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
					bounce.hasSkill = true;		
					bounce.Bounce();
				}
				
				_petSkillReadyMask.gameObject.SetActive(true);
				skillCdGroup.SetActive(false);
			}
			else
			{
				if (_skillReadyIcon != null)
				{
					// A destroyed effect compares equal to null in Unity afterwards, so the next
					// ready call builds a fresh one.
					GameObject.Destroy(_skillReadyIcon);
				}
				skillCdGroup.SetActive(true);

				_petSkillReadyMask.gameObject.SetActive(false);
				//Stop bounce
				PetIconBounce bounce = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
				bounce.hasSkill = false;
			}
		}
		else if(_mode == Mode.BattleIconPVP)
		{
			if(SkillCDBar.gameObject.activeSelf)
			{
				SkillInfo_v2 activeSkill = SerializedPetData.PvpSkills.First(null);
				if(activeSkill != null)
				{
					int maxSkillCdVal = (int)activeSkill.cdMax;
					float skillCDProgress = SkillCDBar.getProgress();
					// Turns remaining into bar progress: with cdMax 4 and value 1 the result is
					// 0.75, and value 0 gives exactly 1, which counts as ready.
					float newSkillCDProgress = (maxSkillCdVal - value) * 1.0f / maxSkillCdVal;
					if (newSkillCDProgress == 1f)
					{
						SkillCDBar.setProgress(newSkillCDProgress, 0.25f);
						if (_skillReadyIcon == null)
						{
							//Main Icon
							_skillReadyIcon = (GameObject)GameObject.Instantiate(skillReadyEffectPrefab);
							_skillReadyIcon.transform.parent = gameObject.transform;
							_skillReadyIcon.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
							_skillReadyIcon.transform.localPosition = new Vector3(0f, 0f, 0f);
							Utility.ResetRenderOrder(_skillReadyIcon, 10, true);
						}
						
						AudioSource audioSource = _skillReadyIcon.GetComponentInChildren<AudioSource>();
						if(audioSource != null)
						{
							audioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
						}
						
						SoundManger.PlaySound(SoundManger.SoundEffectType.battle_skill_ready);
						_petSkillReadyMask.gameObject.SetActive(true);
						if(_petSkillReadyMask.GetComponent<TweenAlpha>() != null)
						{
							_petSkillReadyMask.GetComponent<TweenAlpha>().enabled = true;
						}
					}
					else
					{
						if (_skillReadyIcon != null)
						{
							GameObject.Destroy(_skillReadyIcon);
						}
						_petSkillReadyMask.gameObject.SetActive(false);
						// A progress of 0 (full cooldown, just used) snaps the bar at once instead
						// of tweening.
						if(newSkillCDProgress == 0)
						{
							SkillCDBar.setProgress(newSkillCDProgress, 0);
						}
						else
						{
							SkillCDBar.setProgress(newSkillCDProgress, 0.25f);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Called by name through Invoke from SetSkillCDValue.
	/// </summary>
	void hideEffect()
	{
		if(_skillReadyIcon != null)
			_skillReadyIcon.SetActive(false);
	}

	/// <summary>
	/// Shows the skill-ready effect and mask for two seconds, then destroys the effect, hides the
	/// mask and clears the bounce flag. It loads its own prefab when no effect exists yet.
	/// </summary>
	public IEnumerator useSkillAnimation()
	{
		if (_skillReadyIcon == null)
		{
			//Main Icon
			_skillReadyIcon = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Other/SkillReadyIcon") as GameObject);
			_skillReadyIcon.transform.parent = gameObject.transform;
			_skillReadyIcon.transform.localScale = new Vector3(0.88f, -0.83f, 1f);
			_skillReadyIcon.transform.localPosition = new Vector3(12.4f, -5.4f, 0f);
			Utility.ResetRenderOrder(_skillReadyIcon, 1, true);
		}

		AudioSource audioSource = _skillReadyIcon.GetComponentInChildren<AudioSource>();
		if(audioSource != null)
		{
			audioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
		}

		//Play bounce only first time.
		if(!_petSkillReadyMask.gameObject.activeSelf)
		{
			PetIconBounce bounce = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
			bounce.hasSkill = true;		
			bounce.Bounce();
		}
		
		_petSkillReadyMask.gameObject.SetActive(true);

		yield return new WaitForSeconds(2);

		if (_skillReadyIcon != null)
		{
			GameObject.Destroy(_skillReadyIcon);
		}

		_petSkillReadyMask.gameObject.SetActive(false);
		//Stop bounce
		PetIconBounce bounce2 = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
		bounce2.hasSkill = false;
		yield return null;
	}
}
