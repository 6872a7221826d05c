/*
 * Drives one battle combatant on screen: it holds the pet or god data and the battle stats built
 * from it, plays its Spine animations and position tweens, and tracks its buffs and status flags.
 * Assigning PetData or GodData rebuilds Ability and resets GodAbility; GodData also sets up
 * runtimeSkill, while a pet needs SetupSkill called afterwards. Spine events from the body, hit
 * flashes, skill effects and cut scenes, plus events made up in code, all go through Event, which
 * moves the pet, ends attacks and forwards to the Finish callback. Update polls every frame to
 * settle hit reactions once no attacker in whoAttackMe is still attacking, and to run the death
 * fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GameEngine_Pet.Skill;
using GameEngine_Battle;

public class Pet : MonoBehaviour {
	public CoreGameSystem core;
	public BattleAbility Ability;
	public BattleAbility GodAbility;
	public BattleSkill runtimeSkill;
	/// <summary>
	/// Both lists are refilled by RenewTargets with shuffled indices from core.
	/// </summary>
	public List<int> mySide = new List<int>();
	public List<int> enSide = new List<int>();
	public List<int> preTargetSelfs = new List<int>();
	public List<int> preTargetEnemy = new List<int>();
    public Dictionary<int,int> AttackOnTarget = new Dictionary<int, int>();
	public Dictionary<int,int> DamageOnTarget = new Dictionary<int, int>();
	public Dictionary<int,float> DamagePercent = new Dictionary<int, float>();
	public int showingBuff;
	
	/// <summary>
	/// Backing fields for PetData and GodData. PetBasicData prefers the pet data when both are set.
	/// </summary>
	GameEngine_Pet.PetSerializedData_v2 _petData;
	GameEngine_Pet.GodSerializedData _godData;

	/// <summary>
	/// Pass-throughs to runtimeSkill, which stays null until SetupSkill runs or GodData is
	/// assigned.
	/// </summary>
	public int GetSkillMaxCD(bool checkStatus = true) {
		return runtimeSkill.GetSkillMaxCD(checkStatus);
	}

	public int GetSkillCD() {
		return runtimeSkill.GetSkillCD();
	}

	public void SetSkillCD(int cd) {
		runtimeSkill.SetSkillCD(cd);
	}

	/// <summary>
	/// The label shows the value returned by the skill, so it matches the stored cooldown after any
	/// clamping inside IncSkillCD.
	/// </summary>
	public int IncSkillCD(int inc, bool couldOver = false) {
		var result = runtimeSkill.IncSkillCD(inc, couldOver);
		if (_skillTurnLabel != null)
		{
			_skillTurnLabel.text = result.ToString();
		}
		return result;
	}

	/// <summary>
	/// Under Gravity, one turn is added on top of whatever RestoreSkillCD set, with couldOver true
	/// so the extra turn is not capped. This also refreshes the turn label through IncSkillCD.
	/// </summary>
	public void RestoreSkillCD() {
		runtimeSkill.RestoreSkillCD();
		if (negative.Gravity) {
			IncSkillCD(1, true);
		}
	}

	/// <summary>
	/// The two lists come from separate ShuffleIndex calls, so their orders are independent. Each
	/// active BuffTargeting buff is notified only after both lists are refilled.
	/// </summary>
	public void RenewTargets(int prepare = 8) {
		mySide.Clear();
		enSide.Clear();
		mySide.AddRange(core.ShuffleIndex(prepare, "Target"));
		enSide.AddRange(core.ShuffleIndex(prepare, "Target"));

		foreach (var buff in GetAllBuffs<BuffTargeting>()) {
			buff.WhenRenewTargets();
		}
	}

	/// <summary>
	/// Returns the pet data when set, otherwise the god data cast to the shared base type, and null
	/// when neither is set.
	/// </summary>
	public GameEngine_Pet.CharacterBaseInfo_v2 PetBasicData {
		get {
			return PetData ?? (GameEngine_Pet.CharacterBaseInfo_v2)GodData;
		}
	}

	public GameEngine_Pet.PetSerializedData_v2 PetData {
		get {
			return _petData;
		}
		// _petData is stored first because GetProperty reads it. Current HP and max HP come from
		// separate fields here, unlike the GodData setter, and GodAbility is replaced by a fresh
		// BattleAbility.
		set {
			_petData = value;
			if (_petData != null) {
				BlockType property = GetProperty();
				// GetProperty already refreshes the icon when the property changed; this call
				// refreshes it every time.
				setupProperty(property);
				Ability = new BattleAbility();
				Ability.hp = (int)value.CurrentHP;
				Ability.hpMax = (int)value.FullHP;
				Ability.atk = (int)value.Attack;
				Ability.rhp = (int)value.RecoveryHP;
				GodAbility = new BattleAbility();
			}
		}
	}

	/// <summary>
	/// Needs PetData and core set. PVP battles take the first PVP skill, others the first active
	/// skill, then the cooldown is restored.
	/// </summary>
	public void SetupSkill() {
		runtimeSkill = new BattleSkill();
		runtimeSkill.pet = this;
		if (core.IsPVPBattle) {
			runtimeSkill.skill = PetData.PvpSkills.First();
		} else {
			runtimeSkill.skill = PetData.ActiveSkills.First();
		}
		runtimeSkill.RestoreSkillCD();
	}

	/// <summary>
	/// Same as SetupSkill() except the PVP choice comes from the argument, so core is not read.
	/// </summary>
	public void SetupSkill(bool IsPVPBattle) {
		runtimeSkill = new BattleSkill();
		runtimeSkill.pet = this;
		if (IsPVPBattle) {
			runtimeSkill.skill = PetData.PvpSkills.First();
		} else {
			runtimeSkill.skill = PetData.ActiveSkills.First();
		}
		runtimeSkill.RestoreSkillCD();
	}

	/// <summary>
	/// True whenever GodData is set, even if PetData is set as well.
	/// </summary>
	public bool IsGod {
		get {
			return GodData != null;
		}
	}

	/// <summary>
	/// Reads the first clan of the god data if this is a god, else of the pet data, and falls back
	/// to clan 1 when that is null.
	/// </summary>
	public GameEngine_Pet.PetClan GetClan(bool withBuff = true) {
		GameEngine_Pet.PetClan clan = null;
		if (IsGod) {
			clan = _godData.ClanList.First();
		} else {
			clan = _petData.ClanList.First();
		}

		if (clan == null) {
			clan = GameEngine_Pet.PetClan.Get(1);
		}

		if (withBuff) {
		}
		return clan;
	}

	/// <summary>
	/// Starts from COLOR_DARK, then takes the god's first property and then the pet's, so the pet
	/// wins when both exist. Each StatusPetProperty buff gets the result of the one before it. When
	/// the final value differs from displayRune, the HP bar icon is updated as a side effect.
	/// </summary>
	public BlockType GetProperty(bool withBuff = true) {
		BlockType result = BlockType.COLOR_DARK;

		if ((_godData != null)
		    && (_godData.PropertyList.Count > 0)) {
			result = (BlockType)_godData.PropertyList[0].ID;
		}
		if ((_petData != null)
		    && (_petData.PropertyList.Count > 0)) {
			result = (BlockType)_petData.PropertyList[0].ID;
		}

		if (withBuff) {
            foreach (var buff in GetAllBuffs<StatusPetProperty>())
            {
                result = buff.GetProperty(this, result);
            }
		}

		if (result != displayRune) {
			setupProperty(result);
		}
		return result;
	}

	/// <summary>
	/// Finds the HP bar's child named "Property" on first use and caches its UISprite. displayRune
	/// is updated even when no sprite is found, so GetProperty will not retry for the same rune.
	/// </summary>
	public void setupProperty(BlockType rune) {
		if (hpBarProperty == null && HPBarObject != null) {
			GameObject propertyObject = HPBarObject.transform.FindChild("Property").gameObject;
			if (propertyObject != null) {
				hpBarProperty = propertyObject.GetComponent<UISprite>();
			}
		}
		if (hpBarProperty != null) {
			hpBarProperty.spriteName = selectPetPropertySpriteName(rune);
		}
		displayRune = rune;
	}

	/// <summary>
	/// Any other property gets an empty sprite name.
	/// </summary>
	public string selectPetPropertySpriteName(BlockType property) {
		string spriteName = string.Empty;
		switch (property) {
		case BlockType.COLOR_RED:
			spriteName = "Icon_Fire";
			break;
		case BlockType.COLOR_BLUE:
			spriteName = "Icon_Aqua";
			break;
		case BlockType.COLOR_GREEN:
			spriteName = "Icon_Earth";
			break;
		case BlockType.COLOR_YELLOW:
			spriteName = "Icon_Electric";
			break;
		case BlockType.COLOR_DARK:
			spriteName = "Icon_Dark";
			break;
		}
		return spriteName;
	}

	public GameEngine_Pet.GodBaseInfo GodBasicData {
		get {
			return GodData;
		}
	}

	public GameEngine_Pet.GodSerializedData GodData {
		get {
			return _godData;
		}
		// Unlike the PetData setter, both hp and hpMax come from CurrentHP. The god's skill is
		// built here from its first active skill, so SetupSkill is not needed for gods.
		set {
			_godData = value;
			if (_godData != null) {
				Ability = new BattleAbility();
				Ability.hp = Ability.hpMax = (int)value.CurrentHP;
				Ability.atk = (int)value.Attack;
				Ability.rhp = (int)value.RecoveryHP;
				GodAbility = new BattleAbility();
				runtimeSkill = new BattleSkill();
				runtimeSkill.pet = this;
				runtimeSkill.skill = GodData.ActiveSkills.First();
				runtimeSkill.RestoreSkillCD();
			}
		}
	}

    /// <summary>
    /// Hidden for enemies while they attack or die, and shown again when an attack ends outside
    /// PVP.
    /// </summary>
    public UnityEngine.GameObject HPBarObject;
    public UISprite hpBarProperty;
    public BlockType displayRune;
    /// <summary>
    /// Its children are created, reused and destroyed by rebuildBuffIcons, one for each distinct
    /// icon.
    /// </summary>
    public UIGrid BuffIconConainer;
    public GameObject damageDisplay;

	public GameObject _SuperAttackEffectPrefab;
    public GameObject _superAttackReadyPrefab;
	public GameObject _superAttackBlinkPrefab;
	public GameObject _hitEffectPrefab;
	private PetAnimationCallBack _petAnimationCallBack;
    public int listIndex;
    public float HitTotalFactor = 0f;
    public float damageMod = 0f;
    public bool AttackFinished = false;
    public HP_Animation_bar _hpBarGuage;
    private EventDelegate _moveEndEventDelegate;
    public UILabel _turnLabel;
    public UILabel _skillTurnLabel;

	public string _superSkillSpriteName = string.Empty;
	public string _superSkillName = string.Empty;
	public string _superSkillDescription = string.Empty;
	public SecretInt roundDestroyRune = 0;
	public SecretInt PreviousFinalDamage = 0;
	public SecretInt ReflectionDamage = 0;

	private GameObject _superAttackReadyObj;

	public List<Pet> attackTargets = new List<Pet>();

	private Dictionary<PetSkillStatusEffectType_v2, int> statusCount = 
		new Dictionary<PetSkillStatusEffectType_v2, int>();

	/// <summary>
	/// Passive and active buffs are kept apart. Only active StatusLimit buffs expire through
	/// RemoveEndedBuffs, and only active buffs get icons.
	/// </summary>
	public List<Status_Buff> buffPassive = new List<Status_Buff>();

	public List<Status_Buff> buffActives = new List<Status_Buff>();

	public List<string> buffIcons = new List<string>();

	/// <summary>
	/// Recomputed from scratch by CheckBuffStatus: negative holds the effective debuffs after
	/// immunities are applied, and negativeImmune holds the immunities.
	/// </summary>
	public StatusBoolean negative = new StatusBoolean();
	public StatusBoolean negativeImmune = new StatusBoolean();

	private UITweener _tweener;

	private bool _didMoved;

	/// <summary>
	/// Home position the pet tweens back to after moving to attack and after being knocked back.
	/// </summary>
	public Vector3 _standbyPosition;
    public PetIconController_v2 battleIcon;
    public SkeletonAnimation SkeletonAnim;
	private SkeletonAnimation _skillEffectSkeleltonAnim;
    private GameObject _skillEffectObj;

    public int _tag;
	public bool IsPlayer = false;
    public bool IsEnemy = false;
	public bool isAttacking;
    public bool IsHitAnimating;
    public bool isDyingAnimating;
	public bool IsSkillPlaying;
	public bool IsPaused;
    bool overridePlaying = true;
    public TargetMarker targetMarker = null;

    private bool _hasNetgativeBuff;
    /// <summary>
    /// Attack, hit and skill-cast animations use their own Spine tracks above the idle track 0, so
    /// they play over the idle loop instead of replacing it.
    /// </summary>
    internal int _criticalAttackedAnimationTrackIndex = 6;
    internal int _attackedAnimationTrackIndex = 7;
    internal int _attackAnimationTrackIndex = 8;
    internal int _skillCastAnimatinTrackIndex = 9;
    bool _isTransforming = false;
    public bool _isTackling = false;
    /// <summary>
    /// Current tint. Update changes it for the debuff pulse and the death fade.
    /// </summary>
    private Color _skeletonColor = new Color(0f, 0f, 0f);
    /// <summary>
    /// Holds the pulse direction. Update switches it between 0 and 128 whenever the tint reaches
    /// either end.
    /// </summary>
    private Color _netgativeBuffColor = new Color(128f, 128f, 128f);
    /// <summary>
    /// -1 means no fade is running. A value of 0 or more is the alpha that Update fades toward
    /// while the pet is dead.
    /// </summary>
    private float _tintToAlpha = -1f;
    /// <summary>
    /// Vector3.zero means no knockback is pending. Once the pet reaches this point, Update starts
    /// fallingDownPlay and clears it.
    /// </summary>
    private Vector3 _tackleToPos = Vector3.zero;
    /// <summary>
    /// The running fall or return coroutine, kept so TacklePlay can stop it when a new knockback
    /// starts.
    /// </summary>
    private IEnumerator _coroutine;
    private BattleObject _currentBattle;
    private IEnumerator _stunCorountine;
	private float _fallDownPlayDelay = .3f;
    /// <summary>
    /// At most one looping effect object for each status type, so loadAndPlayBuffObject skips types
    /// that already have one.
    /// </summary>
    private Dictionary<GameEngine_Pet.Skill.PetSkillStatusEffectType_v2, GameObject> _statusEffectGameObjects = new Dictionary<GameEngine_Pet.Skill.PetSkillStatusEffectType_v2, GameObject>();
	public List<DelayedSkill> delaySkill = new List<DelayedSkill>();
    //attacking me
    public List<Pet> whoAttackMe = new List<Pet>();
    public List<Kizuna.Battle> kizuna = new List<Kizuna.Battle>();
    public GameEngine_Pet.Skill.SkillInfo_v2 skillUsing;
    public bool isSkillHit;
    public bool skipCutScene;
    public bool kizunaOpen ;
    public int PriorityAttack;
    public int enemySpecialBlock;
    public UISprite uiSprite { get { return GetComponent<UISprite>(); } }
    public bool FirstAttackSpecial() { return PriorityAttack > 0; }
    /// <summary>
    /// Silence or Sleep, after immunities, blocks casting.
    /// </summary>
    public bool CanCastSkill() { return !negative.Silenced && !negative.Sleep; }
    public bool IsPreviewMode = false;
	public CurrentRoundAttack CurrentNormalAttack;
	public CurrentRoundAttack CurrentSkillAttack;

    /// <summary>
    /// Receives every Spine event that Event forwards, plus made-up ones such as EntryEnd, DieEnd
    /// and the skip events.
    /// </summary>
    public delegate void OnFinished(Pet sender, Spine.Event e);
    public OnFinished Finish;

    public delegate bool OnPetShouldResumeIdlePlay(Pet sender);
    public OnPetShouldResumeIdlePlay ShouldResumeIdlePlay;

    public delegate void WillDieDelegate(Pet sender);
    public WillDieDelegate WillDie;

    public delegate void OnSkillCDChangedDelegate(Pet sender);
    public OnSkillCDChangedDelegate OnPetSkillCDChanged;
	
	public Action<Pet> onSkillEnd;

    /// <summary>
    /// Set once the death callback or Die animation has started, so neither runs twice.
    /// </summary>
    private bool isPlayedDie = false;
	
	/// <summary>
	/// Hooks the Spine callbacks and caches the battle. It runs after Awake, so SkeletonAnim must
	/// already be assigned.
	/// </summary>
	void Start() {
	
		initialize();
        
	}
    /// <summary>
    /// Loads the default cast-blink prefab when none is assigned on the component.
    /// </summary>
    void Awake()
    {
        if (_superAttackBlinkPrefab == null)
        {
			_superAttackBlinkPrefab = Resources.Load("Prefabs/Other/SkillCast") as GameObject;
        }
    }

    /// <summary>
    /// Nothing runs until core is assigned, or while paused.
    /// </summary>
    void Update()
    {
		if (core == null) {
			return;
		}

        if (IsPaused)
        {
            return;
        }

		// Debuff pulse: each frame every channel steps by 2 toward the current direction value,
		// floored at 1. From 1 it climbs 1, 3, 5, and so on; once red reaches 128 or more the
		// direction becomes 0, and once it falls back to 1 the direction becomes 128 again.
		if (_hasNetgativeBuff) {
			float c = _netgativeBuffColor.r - _skeletonColor.r > 0? 2 : -2;
			_skeletonColor = new Color(Math.Max(1f, _skeletonColor.r + c),
			                                   Math.Max(1f, _skeletonColor.g + c),
			                                   Math.Max(1f, _skeletonColor.b + c));
			SkeletonAnim.skeleton.SetColor(_skeletonColor);
			if (_skeletonColor.r >= 128f) {
				_netgativeBuffColor = new Color(0f, 0f, 0f);
			} else if (_skeletonColor.r <= 1f) {
				_netgativeBuffColor = new Color(128f, 128f, 128f);
			}
		}

        // A knockback is pending and the pet is within about 0.03 units (square root of 0.001) of
        // its target. The fall starts after _fallDownPlayDelay and the target is cleared so this
        // fires only once.
        if ((Vector3.SqrMagnitude(_tackleToPos - Vector3.zero) > 0.0001f)
            && (Vector3.SqrMagnitude(_tackleToPos - this.gameObject.transform.localPosition) < 0.001f))
        {
			_coroutine = fallingDownPlay(_fallDownPlayDelay);
            StartCoroutine(_coroutine);
			_tackleToPos = Vector3.zero;
        }


        // Death fade runs only while the pet is dead and a target alpha is set.
        if (IsDead()
            && (_tintToAlpha >= 0f))
        {
            if (Mathf.Abs(_skeletonColor.a - _tintToAlpha) > 0.0001f)
            {
                // Inside this branch the difference is above 0.0001, so c is -0.02 and alpha drops
                // by 0.02 each frame. From 1 down to 0 takes about 50 frames.
                float c = Mathf.Abs(_skeletonColor.a - _tintToAlpha) > 0f ? -.02f : .02f;
                _skeletonColor = new Color(1f, 1f, 1f, _skeletonColor.a + c);
                SkeletonAnim.skeleton.SetColor(_skeletonColor);

                // When fading to 0, WillDie fires on the first faded frame and isPlayedDie keeps
                // it from firing again.
                if ((_tintToAlpha <= 0f)
                    && (!isPlayedDie)) {
                    isPlayedDie = true;
                    if (WillDie != null) {
                        WillDie(this);
                    }
                }
            }
            else
            {
                // The target is reached: the fade stops and a DieEnd event is sent to the Finish
                // listener.
                _tintToAlpha = -1f;
                OnDieFadeOutFinish();
            }
        }

        // During a knockback, hit settling waits until the tackle sequence clears _isTackling.
        if (_isTackling)
        {
            // Waiting for Animation.
        }
        else if (whoAttackMe.Count > 0)
        {
            // canIdle stays true only if every attacker has finished its attack.
            bool canIdle = true;
            foreach (Pet p in whoAttackMe)
            {
                canIdle &= (!p.isAttacking);
            }

            if (canIdle)
            {
                IsHitAnimating = false;
                // HP is pinned to 0. A non-boss killed by a skill hit fades out through
                // _tintToAlpha instead of playing Die; any other death plays Die at once. The
                // target marker is then removed and core reselects targets.
                if (IsDead()) {
                    Ability.SetHP(0f);
                    if (isSkillHit && !PetData.IsBoss) {
                        isDyingAnimating = true;
                        if (IsEnemy) {
                            HPBarObject.SetActive(false);
                        }
                        _tintToAlpha = 0f;
                    }
                    else {
                        DiePlay(true);
                    }

                    targetMarker.Off();
                    core.SelectedTargets();
                }
                else if (ShouldResumeIdlePlay(this))
                {
                    IdlePlay();
                }
                // Clears the state for this round of hits so the next round starts fresh.
                isSkillHit = false;
                whoAttackMe.Clear();
            }
        }
        else if (IsDead())
        {
            if (!isDyingAnimating && !isPlayedDie)
            {
                DiePlay(true);
            }

            if ((!IsInvoking("DieDieDie"))
                && (PetData != null))
            {
                Invoke("DieDieDie", PetData.IsBoss ? 8f : 2f);
            }
        }
    }

	/// <summary>
	/// Sends DieEnd to the listener, then destroys the parent object 3 seconds later.
	/// </summary>
	private void DieDieDie() {
		OnDieFadeOutFinish();
		GameObject.Destroy(this.transform.parent.gameObject, 3f);
	}
	
	/// <summary>
	/// In preview mode no Spine callbacks are attached, so Event and End never run for the body.
	/// </summary>
	private void initialize() {
		
		Utility.ResetSpineShader(SkeletonAnim.gameObject);
        
        if (!IsPreviewMode)
        {
            SkeletonAnim.state.Event += new Spine.AnimationState.EventDelegate(Event);
            SkeletonAnim.state.End += new Spine.AnimationState.StartEndDelegate(End);
        }

        _currentBattle = BattleManager.GetCurrentBattle();
	}

    /// <summary>
    /// Central Spine event handler. The skeleton, hit flashes, skill effects and cut scenes feed
    /// it, and so do events built in code with a null state, so state must not be used here.
    /// overridePlaying is set back to true on every event.
    /// </summary>
    private void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        string name = e.Data.Name;
        overridePlaying = true;
        if (name.Equals("TransformEnd"))
        {
            _isTransforming = false;
        }
        // Hit flags from a knockback are cleared by the tackle sequence itself, not by this event.
        if (name.Equals("AttackedEnd") || name.Equals("CriticalAttackedEnd"))
        {
            if (!_isTackling)
            {
                IsHitAnimating = false;
            }
        }
        
        // Default move target, non-PVP: a player gets -40. An enemy is first flipped to +40, then
        // a non-boss is negated back to -40 and a boss gets 130. PVP uses 50 instead of 40. The
        // point is (x, 260, -800).
        if (name.Equals("Move"))
        {
            _didMoved = true;
            float moveXDelta = core.IsPVPBattle ? -50f : -40f;

            if (IsEnemy)
            {
                moveXDelta *= -1f;
            }

            if (IsEnemy) {
                moveXDelta = PetData.IsBoss ? 130f : -moveXDelta;
            }
            Vector3 moveToPos = new Vector3(moveXDelta, 260f, -800);

                // Puts the attacker beside the target, half the sum of both sprite widths away.
                // With widths 200 and 160 the shift is 180, so a player stands at target.x - 180
                // and an enemy at target.x + 180, at the target's standby height and 50 units
                // nearer in z.
                Func<Pet, Vector3> moveToTargetRight = (target) => {
                    float shiftValue = (target.gameObject.GetComponent<UISprite>().width + this.gameObject.GetComponent<UISprite>().width) * 0.5f;
                    if (this.IsPlayer)
                    {
                        shiftValue *= -1f;
                    }
                    return new Vector3(target.transform.localPosition.x + shiftValue, target._standbyPosition.y, target._standbyPosition.z - 50);
                };

            // On the skill-cast track the pet moves next to its first target only when the first
            // affect characteristic ID of its first active skill is 1. If any list in that chain,
            // or attackTargets, is empty, the catch keeps the default point.
            if (IsSkillPlaying && trackIndex == _skillCastAnimatinTrackIndex)
            {
                var skill = PetData.ActiveSkills.First();
                if (skill != null)
                {
                    bool isSingleTarget = false;
                    Pet firstTarget = null;
                    try
                    {
                        isSingleTarget = (skill.Properties[0].Affects[0].AffectCharacteristics[0].ID == 1);
                        firstTarget = attackTargets.First();
                    }
                    catch
                    {
                        isSingleTarget = false;
                        firstTarget = null;
                    }
                    
                    if (isSingleTarget && (firstTarget != null))
                    {
                        moveToPos = moveToTargetRight(firstTarget);
                    }
                }
            }
            else if (trackIndex == _attackAnimationTrackIndex)
            {
                if (PetData.IsBoss) {
                    moveToPos = new Vector3(0f, 260f, _standbyPosition.z - 1000f);
                }
                else if (attackTargets.Count > 0)
                {
                    moveToPos = moveToTargetRight(attackTargets.First());
                }
            }

            // The skeleton is frozen for the 0.15 s tween and resumes when it ends. Returning here
            // means Move is not forwarded to Finish.
            moveTo(moveToPos, null, .15f, true);
            return;
        }
        
        else if (name.Equals("AttackedEnd") && _isTackling)
        {
            return;
        }
        else if (name.Equals("AttackEnd") || name.Equals("SkillCastEnd"))
        {            
            isAttacking = false;
            IsSkillPlaying = false;
			core.godCutScene = false;

			if (Finish != null) {
                Finish(this, e);
            }
			if (_didMoved)
            {
                _didMoved = false;
                moveTo( 
                    _standbyPosition,
                    new EventDelegate(() => {
                        IdlePlay();
                        attackTargets.Clear();
                        if (IsEnemy)
                        {
                            if (_currentBattle == null || !_currentBattle.IsPVPBattle)
                            {
                                HPBarObject.SetActive(true);
                            }
                        }
                    }));
            }
            else
            {
                IdlePlay();
				if(!IsGod)
					attackTargets.Clear();
                if ((IsEnemy) && (HPBarObject != null))
                {
                    if (_currentBattle == null || !_currentBattle.IsPVPBattle)
                    {
                        HPBarObject.SetActive(true);
                    }
                }
            }
            return;
        }else if(name.Equals("SkipAniAttack")){
			isAttacking = false;
			IsSkillPlaying = false;
			core.godCutScene = false;
			if (Finish != null) {
				Finish(this, e);
			}
			attackTargets.Clear();
			return;
		}
        else if (name.Equals("zoom") && core != null && core.petZoom != null)
        {
            float scale = Mathf.Clamp(1 / e.Float, 0.333f, 1.0f);
            core.petZoom.ZoomTo(this, scale);
            
        }

        // Every event not handled by a return above reaches the Finish listener, including zoom,
        // hit and sound events.
        if (Finish != null) {
            Finish(this, e);
        }

        // EffectShowEnd destroys the current skill effect object. Sounds are muted for a god whose
        // cut scene is skipped.
        if (name.Equals("EffectShowEnd"))
        {
            Destroy(_skillEffectObj);
        }
        else if (name.Equals("PlaySound")) {
            if (IsGod && skipCutScene) {
                return;
            }
            SoundManger.PlaySound(e.String);
        }
    }

    /// <summary>
    /// Runs when an animation ends on any track of a hooked skeleton. The name is read from the
    /// track's current entry at that moment.
    /// </summary>
    public void End(Spine.AnimationState state, int trackIndex)
    {
        string name = state.GetCurrent(trackIndex).Animation.Name;
        // Entry has no event of its own at its end, so an EntryEnd event is made up for the
        // listener.
        if (name.Equals("Entry")
            && (Finish != null))
        {
            var e = new Spine.EventData("EntryEnd");
            var evt = new Spine.Event(e);
            Finish(this, evt);
        }
        if ((trackIndex == _attackedAnimationTrackIndex)
            && (ShouldResumeIdlePlay != null)
            && (ShouldResumeIdlePlay(this)))
        {
            IdlePlay();
        }
        // A finished SkillCast clears AttackFinished, and god pets also unload unused assets.
        if ((trackIndex == _skillCastAnimatinTrackIndex) &&
           (name.Equals("SkillCast")))
        {
			AttackFinished = false;
			if(PetData != null && PetData.IsGodPet){
				Resources.UnloadUnusedAssets();
			}
		}
		if (name.Equals("Die"))
		{
			isDyingAnimating = false;
		}
    }

    //Ability
    public float GetMaxHP(bool withBuff = true)
    {
        float baseValue = Ability.hpMax;
        float result = baseValue;

        if (withBuff)
        {
            foreach (var buff in GetAllBuffs<BuffAbility>())
            {
                result += buff.GetHp(baseValue);
            }
        }
        result += GodAbility.hpMax;

        return result;
    }

	public float GetHP() {
		return Ability.hp;
	}

    /// <summary>
    /// Same pattern as GetMaxHP, for recovery.
    /// </summary>
    public float GetRHP(bool withBuff = true)
    {
        float baseValue = Ability.rhp;
        float result = baseValue;

        if (withBuff)
        {
            foreach (var buff in GetAllBuffs<BuffAbility>())
            {
                result += buff.GetRecovery(baseValue);
            }
        }
        result += GodAbility.rhp;

        return result;
    }

    /// <summary>
    /// The target colour is passed to each buff so colour-specific bonuses can apply. ANY_COLOR is
    /// used when no target is given.
    /// </summary>
    public float GetAttack(bool withBuff = true, BlockType targetType = BlockType.ANY_COLOR)
    {
        float baseValue = Ability.atk;
        float result = baseValue;

        if (withBuff)
        {
            foreach (var buff in GetAllBuffs<BuffAbility>())
            {
                result += buff.GetAttack(baseValue, targetType);
            }
        }
        result += GodAbility.atk;

        return result;
    }
    

    public bool IsAlive()
    {
        return Ability.IsAlive();
    }

    public bool IsDead()
    {
        return Ability.IsDead();
    }
    
    /// <summary>
    /// The HP bar tweens to the new percentage over 0.3 s when a gauge is assigned.
    /// </summary>
    public void setHP(float hp) {
        Ability.SetHP(hp);
        if (_hpBarGuage != null) {
            float newHpPercentage = Ability.hpPercent;
            _hpBarGuage.setProgress(newHpPercentage, 0.3f);
        }
    }

	/// <summary>
	/// A negative heal is damage. The result never goes below 0 and is capped at the buffed max
	/// unless couldOver is set. For example, with hp 900 and max 1000, a heal of 300 gives 1000, or
	/// 1200 with couldOver; a heal of -1500 gives 0.
	/// </summary>
	public void HealHP(float heal, bool couldOver = false) {
		float a = 0f;
		if (couldOver) {
			a = Mathf.Max(GetHP() + heal, 0f);
		} else {
			a = Mathf.Clamp(GetHP() + heal, 0f, GetMaxHP());
		}
		setHP(a);
        
	}

	/// <summary>
	/// A boss plays its staged entry only when nothing has locked the animation, and other pets go
	/// straight to idle.
	/// </summary>
	public void EntryPlay() {
		if (PetData.IsBoss) {
			if (!overridePlaying) { return; }
			StartCoroutine(BossEntryPlay());
			return;
		}
		IdlePlay();
	}

	/// <summary>
	/// Boss entry: the HP bar, buff icons and skeleton are hidden for 3 s, Entry plays on track 1
	/// above other UI at render order 202, and the bars fade in afterwards. If the skeleton has no
	/// Entry animation the error is logged and the routine stops with the skeleton still hidden.
	/// </summary>
	public IEnumerator BossEntryPlay() {
		var eof = new WaitForEndOfFrame();
		
		UIPanel hpbar = this.HPBarObject.GetComponent<UIPanel>();
		hpbar.alpha = 0f;
        UIWidget buffWidget = this.BuffIconConainer.GetComponent<UIWidget>();
        buffWidget.alpha = 0f;
		this.SkeletonAnim.gameObject.SetActive(false);
		yield return new WaitForSeconds(3f);

		Spine.TrackEntry track = null;
		try {
		  track = this.SkeletonAnim.state.SetAnimation(1, "Entry", false);
        } catch (ArgumentException e) {
            Utility.Trace("---------------ArgumentException------------------\n" + e.ToString());
            Utility.Trace("Pet ID:" + this.PetData.pet_id + ". " + this.PetData.Name + "| Animation [Entry]");
            yield break;
        }
		Utility.ResetRenderOrder(this.SkeletonAnim.gameObject, 202, true);
		
		// The game system object is looked up by name at the moment the entry track ends.
		track.End += delegate {
			GameObject gameSystem = GameObject.Find("GameSystem");
			if (gameSystem != null) {
				CoreGameSystem coreGame = gameSystem.GetComponent<CoreGameSystem>();
				if (coreGame != null) {
					coreGame.BossEntryFinished();
				}
			}
		};
		
		yield return eof;
		this.SkeletonAnim.gameObject.SetActive(true);
		yield return new WaitForSeconds(1f);
		
		
		// Polls every frame until the entry track reaches its end time.
		while (track.Time.CompareTo(track.EndTime) < 0) {
			yield return eof;
		}
		Utility.ResetRenderOrder(this.SkeletonAnim.gameObject, 0, true);
        IdlePlay();

		this.HPBarObject.SetActive(true);

		yield return new WaitForSeconds(0.3f);
		TweenAlpha.Begin(this.HPBarObject, 0.5f, 1f);
        TweenAlpha.Begin(buffWidget.gameObject, 0.5f, 1f);
	}

	/// <summary>
	/// No-op when dead, during a transform, or when Idle is already looping on track 0, so the loop
	/// is not restarted.
	/// </summary>
	public void IdlePlay() {
		if (IsDead()) {
			return;
		}
		if (_isTransforming) {
			return;
		}
        var state = SkeletonAnim.state;
        var track = state.GetCurrent(0);
        if (track != null && track.Animation.name == "Idle") { return; }
		state.SetAnimation(0, "Idle", true);
		overridePlaying = true;
	}

	/// <summary>
	/// Walking plays once on track 0 with Idle queued after it. For an entry walk the animation
	/// starts partway in: with a move-in time of 1.5 and an idle of 0.5 it starts at 3 - 1.5 - 0.5
	/// = 1.0 s.
	/// </summary>
	public void WalkingPlay(bool isEntry = false) {
        var state = SkeletonAnim.state;
        var track = state.GetCurrent(0);
        if (track != null && track.Animation.name == "Walking") { return; }

        state.ClearTrack(0);
        var main = state.SetAnimation(0, "Walking", false);
        state.AddAnimation(0, "Idle", true, 0f);
		overridePlaying = true;

        if (isEntry) {
            float entryWalkingTime = Config.battlePetMoveInTime;
            float iceIdleTime = Config.battlePetMoveInIdle;
            float duration = 3f - entryWalkingTime - iceIdleTime;
            main.LastTime = main.Time = duration;
        }
	}

	/// <summary>
	/// isAttacking makes the targets wait in Update, and overridePlaying stays false until the next
	/// Spine event arrives.
	/// </summary>
	public void AttackPlay() {
		isAttacking = true;
		overridePlaying = false;

        SkeletonAnim.state.TimeScale = 1.0f;
        SkeletonAnim.state.SetAnimation(_attackAnimationTrackIndex, "Attack", false);
		overridePlaying = false;
		isAttacking = true;

		if ((IsEnemy))
		{
            HPBarObject.SetActive(false);
		}
	}

	/// <summary>
	/// Ends an attack without animation by sending a made-up end event through Event. If the pet
	/// moved, it still tweens back.
	/// </summary>
	public void SkipAttackPlay(bool isSkill) {
		Spine.EventData e = new Spine.EventData(isSkill?"SkillCastEnd":"AttackEnd");
		Spine.Event evt = new Spine.Event(e);
		Event(null, 0, evt);
	}
	
	/// <summary>
	/// No branch in Event matches SkipAniHit, so it only reaches the Finish listener.
	/// </summary>
	public void SkipAttackHit() {
		Spine.EventData e = new Spine.EventData("SkipAniHit");
		Spine.Event evt = new Spine.Event(e);
		Event(null, 0, evt);
	}
	/// <summary>
	/// A hit event with Int 0 spawns a critical or colour impact flash 5000 units nearer in z, and
	/// Int 1 spawns the named skill effect 50 units nearer. Flashes are mirrored for player pets,
	/// send their events to this pet's Event, and destroy themselves when their animation ends.
	/// </summary>
	public void AttackedPlay(Spine.Event hitEvent = null, BlockType type = BlockType.COLOR_DARK, bool isCritical = false) {
        if (hitEvent != null)
        {
            GameObject hitFlash = null;
            if (hitEvent.Int == 0)
            {
                Vector3 flashToPos = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y, this.gameObject.transform.localPosition.z - 5000);

                GameObject effectPrefab = null;
                if (isCritical) {
                    effectPrefab = Resources.Load("Prefabs/Effects/CriticalHitEffect") as GameObject;
                }
                else {
                    string path = string.Empty;
                    switch (type)
                    {
                    case BlockType.COLOR_RED:
                        path = "Prefabs/Effects/Impact_Fire";
                        break;
                    case BlockType.COLOR_BLUE:
                        path = "Prefabs/Effects/Impact_Water";
                        break;
                    case BlockType.COLOR_GREEN:
                        path = "Prefabs/Effects/Impact_Grass";
                        break;
                    case BlockType.COLOR_YELLOW:
                        path = "Prefabs/Effects/Impact_Electric";
                        break;
                    case BlockType.COLOR_DARK:
                        path = "Prefabs/Effects/Impact_Dark";
                        break;
                    }
                    if (!string.IsNullOrEmpty(path))
                    {
                        effectPrefab = Resources.Load(path) as GameObject;
                    }
                }
                if (effectPrefab != null) {
                    hitFlash = GameObject.Instantiate(effectPrefab) as GameObject;
                    hitFlash.transform.parent = this.gameObject.transform.parent;
                    hitFlash.transform.localPosition = flashToPos;
                    if (IsEnemy)
                    {
                        hitFlash.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        hitFlash.transform.localScale = new Vector3(-1f, 1f, 1f);
                    }
                    var anim = hitFlash.GetComponentInChildren<SkeletonAnimation>();
                    if (anim)
                    {
                        anim.state.SetAnimation(2, "Play", false);
                        anim.state.Event += new Spine.AnimationState.EventDelegate(Event);
                        anim.state.End += delegate(Spine.AnimationState state1, int trackIndex1) {
                            Destroy(hitFlash);
                        };
                    }
                }
            }
            else if (hitEvent.Int == 1)
            {
                Vector3 flashToPos = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y, this.gameObject.transform.localPosition.z - 50);
                if (hitFlash == null)
                {
                    hitFlash = GameObject.Instantiate(
                        AssetsManager.LoadLSkillEffectAssetWithName(hitEvent.String)) as GameObject;

                    Utility.ResetSpineShader(hitFlash);
                }
                if (hitFlash != null)
                {
                    hitFlash.transform.parent = this.gameObject.transform.parent;
                    hitFlash.transform.localPosition = flashToPos;
                    if (IsEnemy)
                    {
                        hitFlash.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        hitFlash.transform.localScale = new Vector3(-1f, 1f, 1f);
                    }
                    var anim = hitFlash.GetComponentInChildren<SkeletonAnimation>();
                    if (anim)
                    {
                        anim.state.SetAnimation(2, "Play", false);
                        anim.state.Event += new Spine.AnimationState.EventDelegate(Event);
                        anim.state.End += delegate(Spine.AnimationState state1, int trackIndex1) {
                            Destroy(hitFlash);
                        };
                    }
                }
            }
        }
        
        // Critical hits and knockbacks use CriticalAttacked, on the hit track for bosses and on
        // track 0 for others, which replaces idle. A non-critical knockback also starts TacklePlay
        // with default offsets.
        if (isCritical || _isTackling)
        {
            if (PetData.IsBoss)
            {
                SkeletonAnim.state.SetAnimation(_attackedAnimationTrackIndex, "CriticalAttacked", false);
            }
            else
            {
                SkeletonAnim.state.SetAnimation(0, "CriticalAttacked", false);
            }

            if (isCritical)
            {
            }
            else if (_isTackling)
            {
                TacklePlay();
            }
        }
        else
        {
            SkeletonAnim.state.SetAnimation(_attackedAnimationTrackIndex, "Attacked", false);
        }

		overridePlaying = true;
		IsHitAnimating = true;
        
	}

    /// <summary>
    /// Non-boss knockback: any pending fall and the current tween are stopped, then the pet tweens
    /// to an offset chosen by the event's Int. Update notices when it arrives and starts the fall.
    /// For example, Int 1 on an enemy at (100, 0) goes to (125, 60), and on a player to (75, 60).
    /// With no event the offsets are 2 up and 0 across.
    /// </summary>
    public void TacklePlay(Spine.Event tackleEvent = null)
    {
        overridePlaying = true;
        
		if (!PetData.IsBoss)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }
            
            if (_tweener)
            {
				_tweener.enabled = false;
			}
            
			_isTackling = true;
            float offsetHeight = 2f;
            float offsetWidth = 0f;
            float fallDownDelay = .3f;
			_fallDownPlayDelay = fallDownDelay;
            if (tackleEvent != null)
            {
                switch (tackleEvent.Int)
                {
                    case 0: // Weak
                        offsetHeight = 45f;
                        offsetWidth = 20f;
                        break;
                    case 1: // Normal
                        offsetHeight = 60f;
                        offsetWidth = 25f;
                        break;
                    case 2: // Strong
                        offsetHeight = 75f;
                        offsetWidth = 30f;
                        break;
                    case 3:
                        offsetHeight = 25f;
                        offsetWidth = 60f;
                        break;
					// The knockback tween still takes 0.3 s, but the fall waits 1.0 s after
					// arrival.
					case 4: // By Skill
						offsetHeight = 600f;
						offsetWidth = 20f;
						fallDownDelay = 0.3f;
						_fallDownPlayDelay = 1.0f;
						break;
                }
            }
            if (!IsEnemy)
            {
                offsetWidth = -1f * offsetWidth;
            }
            Vector3 currentPos = this.gameObject.transform.localPosition;
            _tackleToPos = new Vector3(currentPos.x + offsetWidth, currentPos.y + offsetHeight, currentPos.z);

            moveTo(_tackleToPos, new EventDelegate(() => {
            }), fallDownDelay, false);
            
        }
        else
        {
            // Bosses are not displaced. Only a tackle with Int 4 starts a stun, and it replaces
            // any stun already running.
            if (_stunCorountine != null)
            {
                StopCoroutine(_stunCorountine);
            }
			if (tackleEvent.Int == 4) {
				_stunCorountine = impactedStunPlay(0.3f);
				StartCoroutine(_stunCorountine);
			}
        }
    }

    /// <summary>
    /// After the delay, the skeleton is almost frozen at 1% speed for one second, then set back to
    /// normal speed.
    /// </summary>
    private IEnumerator impactedStunPlay(float afterDelay = 0.01f)
    {
        yield return new WaitForSeconds(afterDelay);
        
        SkeletonAnim.timeScale = 0.01f;

        yield return new WaitForSeconds(1f);

        SkeletonAnim.timeScale = 1.0f;
    }

    /// <summary>
    /// Fall time scales with height and is capped at 0.15 s: a 45-unit drop takes 45 / 90 × 0.15 =
    /// 0.075 s, and a 600-unit drop takes 0.15 s. Afterwards the pet either returns home after 0.15
    /// s or, if idling is not allowed, stays where it landed with its hit flags cleared.
    /// </summary>
    private IEnumerator fallingDownPlay(float delay = 0.3f)
    {        
        yield return new WaitForSeconds(delay);
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }
        
        var current = this.gameObject.transform.localPosition;
        var deltaHeight = _standbyPosition.y - current.y;
        float maxDuration = .15f;
        
        float fallingDuration = Mathf.Min(maxDuration, (Mathf.Abs(deltaHeight) / 90f * maxDuration));
        moveTo(new Vector3(current.x, _standbyPosition.y, current.z), new EventDelegate(() => {
            //Next Action
            if (ShouldResumeIdlePlay != null && ShouldResumeIdlePlay.Invoke(this))
            {
                _coroutine = resetPostionAfterDelay(.15f);
                StartCoroutine(_coroutine);
            }
            else
            {
                _isTackling = false;
                IsHitAnimating = false;
            }
        }), fallingDuration, false);
    }

    /// <summary>
    /// Idle starts before the return tween. Every action flag is cleared only when the pet is back
    /// at its standby position.
    /// </summary>
    private IEnumerator resetPostionAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        IdlePlay();
        moveTo(_standbyPosition, new EventDelegate(() => {            
            IsHitAnimating = false;
            isAttacking = false;
            IsSkillPlaying = false;
			isDyingAnimating = false;;
			_isTackling = false;
        }));
    }

    /// <summary>
    /// While transforming, IdlePlay does nothing until the TransformEnd event arrives.
    /// </summary>
    public void TransformPlay() {
        if (!overridePlaying) { return; }
        _isTransforming = true;
        overridePlaying = false;
		
        SkeletonAnim.state.SetAnimation(0, "Transform", false);
    }

	/// <summary>
	/// Without forceAnimation the call is ignored while another animation holds overridePlaying
	/// false. The debuff pulse stops, the tint goes back to white, Die plays on track 0, and
	/// WillDie fires 1 s later.
	/// </summary>
	public void DiePlay(bool forceAnimation = false){
        if (!forceAnimation)
        {
            Utility.Log(string.Format("Die Play:{0}({1})({2})", this.PetData.Name, this.overridePlaying, this.IsDead()));
            if (!overridePlaying)
            { return; }
        }
        IsHitAnimating = false;
		isDyingAnimating = true;
        isPlayedDie = true;
        SkeletonAnim.state.TimeScale = 1.0f;
        
        if (IsEnemy)
        {
            HPBarObject.SetActive(false);
        }
        

        _hasNetgativeBuff = false;
        _skeletonColor = new Color(1f, 1f, 1f);
        SkeletonAnim.skeleton.SetColor(_skeletonColor);

        SkeletonAnim.state.SetAnimation(0, "Die", false);
		
        StartCoroutine(callWillPlay());
        
        overridePlaying = false;
	}

    /// <summary>
    /// Ignored when locked or already dead. It plays CriticalAttacked and starts a fade to alpha 0,
    /// which Update runs only once IsDead becomes true.
    /// </summary>
    public void criticalDiePlay()
    {
        if ((!overridePlaying)
            || (IsDead()))
        { return; }

        overridePlaying = false;

        if (SkeletonAnim.AnimationName != "CriticalAttacked")
        {
            SkeletonAnim.AnimationName = "CriticalAttacked";
        }
        
		isDyingAnimating = true;
        IsHitAnimating = false;
        
        if (IsEnemy)
        {
            HPBarObject.SetActive(false);
        }

        _tintToAlpha = 0f;
    }

    public IEnumerator callWillPlay()
    {
        yield return new WaitForSeconds(1f);
        if (WillDie != null)
        {
            WillDie(this);
        }
    }

    /// <summary>
    /// Sends a DieEnd event through Event so the Finish listener sees the death end.
    /// </summary>
    private void OnDieFadeOutFinish()
    {
        Spine.EventData e = new Spine.EventData("DieEnd");
        Spine.Event evt = new Spine.Event(e);
        Event(SkeletonAnim.state, 0, evt);
    }

    /// <summary>
    /// The ready effect is created once as a child placed at 40% and 30% of the sprite size, 10
    /// units nearer in z. After that it is only shown with a looping Play, or hidden.
    /// </summary>
    public void superAttackReadyPlay(bool flag) {
        if (this._superAttackReadyPrefab == null) { return; }

        if (!this._superAttackReadyObj) {
            this._superAttackReadyObj = GameObject.Instantiate(this._superAttackReadyPrefab) as GameObject;
            this._superAttackReadyObj.transform.parent = this.gameObject.transform;
            this._superAttackReadyObj.transform.localScale = Vector3.one;
            this._superAttackReadyObj.transform.localPosition = new Vector3(
												            this.gameObject.GetComponent<UISprite>().localSize.x * 0.4f,
												            this.gameObject.GetComponent<UISprite>().localSize.y * 0.3f, 
												            -10f
												          );
        }

        if (flag) {
            this._superAttackReadyObj.SetActive(true);
            var anim = this._superAttackReadyObj.GetComponentInChildren<SkeletonAnimation>();
            if (anim)
            {
                anim.state.SetAnimation(2, "Play", true);
            }
        }
        else {
            this._superAttackReadyObj.SetActive(false);
        }
    }

	private void playSkillState() {
		isAttacking = true;
		IsSkillPlaying = true;

	}

	public void SkipSkillCastPlay() {
		playSkillState();
		SkipAttackHit();
	}

	/// <summary>
	/// PVP battles or the skip setting run the callback and cast at once. Enemies blink for 1 s
	/// before casting. Player pets run the cut scene, and the callback and cast happen when it
	/// ends.
	/// </summary>
	public void SkillCastPlay(CutScene cutScene, GameObject panelObj, EventDelegate.Callback callBack) {
		this.playSkillState();

		bool skipAnimation = Config.Notification_SKIP_PET_SKILL_ANI;

        if (core.IsPVPBattle || skipAnimation)
        {
            if (callBack != null)
            {
                callBack();
            }
            SkillCastAnimationPlay();
        }
		else if (IsEnemy) {
            StartCoroutine(skillCastBlinkEffect());
        }
        else
        {
            SkillCastCutScene(cutScene, callBack);
        }
	}

    /// <summary>
    /// The blink effect is parented to the pet and its audio follows the SFX volume setting. The
    /// cast animation starts after 1 s.
    /// </summary>
    private IEnumerator skillCastBlinkEffect()
    {
        var go = GameObject.Instantiate(_superAttackBlinkPrefab) as GameObject;
        go.transform.parent = this.gameObject.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        Utility.ResetRenderOrder(go, 1);

        var audio = go.GetComponentInChildren<AudioSource>();
        if (audio != null)
        {
            audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        }
        yield return new WaitForSeconds(1f);

        SkillCastAnimationPlay();
        if (IsEnemy)
        {
            HPBarObject.SetActive(false);
        }
    }

	private void SkillCastCutScene(CutScene cut, EventDelegate.Callback callBack) {		
        cut.Play(PetData, new Spine.AnimationState.EventDelegate(this.Event), delegate(Spine.AnimationState state, int trackIndex) {
			if (callBack != null) {
				callBack();
			}
			this.SkillCastAnimationPlay();
		});
	}
	
	/// <summary>
	/// A casting god registers itself with core and shows the skip button except in coop and PVP
	/// battles.
	/// </summary>
	public void SkillCastAnimationPlay() {
		IsSkillPlaying = true;
        if (GodData != null)
        {
            this.core.godSkill = this;
			this.core.godCutScene = true;
			core.ui.btnSkipAni.gameObject.SetActive(!core.IsCoopBattle && !core.IsPVPBattle);
        }
        SkeletonAnim.state.SetAnimation(_skillCastAnimatinTrackIndex, "SkillCast", false);
        Debug.Log("SkillCastAnimationPlay");
	}

	/// <summary>
	/// The previous effect's handlers are detached before a new effect replaces it, so old effects
	/// stop feeding Event and End.
	/// </summary>
	public void SkillEffectPlay(string prefabName, GameObject panelObj, bool showOnSender = false) {
		if (_skillEffectSkeleltonAnim != null) {
			_skillEffectSkeleltonAnim.state.Event -= new Spine.AnimationState.EventDelegate(this.Event);
			_skillEffectSkeleltonAnim.state.End -= new Spine.AnimationState.StartEndDelegate(this.End);
			_skillEffectSkeleltonAnim = null;
		}

		try {
			GameObject skillEffectPrefab = null;
			skillEffectPrefab = AssetsManager.LoadLSkillEffectAssetWithName(prefabName);
            if (skillEffectPrefab != null)
            {
                _skillEffectObj = GameObject.Instantiate(skillEffectPrefab) as GameObject;
                Utility.ResetSpineShader(_skillEffectObj);
                if (showOnSender)
                {
                    _skillEffectObj.transform.parent = this.gameObject.transform;
                }
                else 
				{
                    _skillEffectObj.transform.parent = panelObj.transform;
					GameEngine_Pet.Skill.SkillInfo_v2 skilldata = runtimeSkill.skill;
					if (skilldata != null && skilldata.Properties.Count > 0 && skilldata.Properties[0].Affects.Count > 0 && skilldata.Properties[0].Affects[0].AffectCharacteristics.Count > 0) {
						if(skilldata.Properties[0].Affects[0].AffectCharacteristics[0].ID == 5){
							_skillEffectObj.transform.parent = this.gameObject.transform;
						}else if(skilldata.Properties[0].Affects[0].AffectCharacteristics[0].ID == 1){
							_skillEffectObj.transform.parent = this.attackTargets[0].gameObject.transform;
						}else {
							_skillEffectObj.transform.parent = panelObj.transform;
						}
					}else{
						_skillEffectObj.transform.parent = panelObj.transform;
					}
                }
                NGUITools.SetChildLayer(_skillEffectObj.transform, LayerMask.NameToLayer("Pets"));
				Utility.ResetRenderOrder(_skillEffectObj, 50);
                // Mirrored for enemies and placed 999 units nearer in z.
                _skillEffectObj.transform.localScale = new Vector3 (this.IsEnemy ? -1 : 1, 1, 1);
                _skillEffectObj.transform.localPosition = new Vector3 (0, 0, -999f);
                _skillEffectSkeleltonAnim = _skillEffectObj.GetComponentInChildren<SkeletonAnimation>();
                if (_skillEffectSkeleltonAnim)
                {
                    _skillEffectSkeleltonAnim.state.SetAnimation(2, "Play", false);
                    _skillEffectSkeleltonAnim.state.Event += new Spine.AnimationState.EventDelegate(this.Event);
                    _skillEffectSkeleltonAnim.state.End += new Spine.AnimationState.StartEndDelegate(this.End);
                }

                Utility.ResetPariticlesShader(_skillEffectObj);
            }
		}
		catch (ArgumentException e)
		{
			Utility.Log("[" + e + "] Cannot find prefab: " + prefabName);
		}
	}
    
    /// <summary>
    /// Returns on the first matching buff, checking passive buffs before active ones. With
    /// effectingOnly, buffs whose isEffect is false are ignored.
    /// </summary>
    public bool AnyBuff<T>(bool withPassive = true, bool withActive = true, bool effectingOnly = true)
    {
        if (withPassive)
        {
            foreach (var buff in buffPassive)
            {
                if (buff is T)
                {
                    if (!effectingOnly || buff.isEffect)
                    {
                        return true;
                    }
                }
            }
        }

        if (withActive)
        {
            foreach (var buff in buffActives)
            {
                if (buff is T)
                {
                    if (!effectingOnly || buff.isEffect)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Lazy iterator over passive then active buffs. Callers must not add or remove buffs while
    /// iterating it, since List enumerators throw on changes.
    /// </summary>
    public IEnumerable<T> GetAllBuffs<T>(bool withPassive = true, bool withActive = true, bool effectingOnly = true) where T : Status_Buff
    {
        if (withPassive)
        {
            foreach (var buff in buffPassive)
            {
                if (!effectingOnly || buff.isEffect)
                {
                    if (buff is T)
                    {
                        yield return buff as T;
                    }
                }
            }
        }

        if (withActive)
        {
            foreach (var buff in buffActives)
            {
                if (!effectingOnly || buff.isEffect)
                {
                    if (buff is T)
                    {
						yield return buff as T;
                    }
                }
            }
        }
    }

    /// <summary>
    /// i advances only when nothing was removed, so the next buff slides into the same index and is
    /// checked too. Only active StatusLimit buffs with no remaining duration are removed, each
    /// after its BeforeRemove call.
    /// </summary>
    public int RemoveEndedBuffs()
    {
        bool needUpdateProperty = false;
        int removeCount = 0;
        for (int i = 0; i < buffActives.Count; )
        {
            if (buffActives[i] is StatusLimit)
            {
                StatusLimit buff = buffActives[i] as StatusLimit;
                if (buff.GetRemain() <= 0)
                {
                    needUpdateProperty |= (buff is StatusPetProperty);
                    buff.BeforeRemove();
                    buffActives.RemoveAt(i);
                    removeCount += 1;
                    continue;
                }
            }
            i++;
        }

        // Removing a property buff recomputes the property so the HP bar icon follows.
        if (needUpdateProperty)
        {
            GetProperty(true);
        }

        if (removeCount > 0)
        {
            rebuildBuffIcons();
			CheckBuffStatus();
        }

        return removeCount;
    }

    /// <summary>
    /// Status types not listed here get no effect object.
    /// </summary>
    public void ShowBuffEffect(GameEngine_Pet.Skill.PetSkillStatusEffectType_v2 buffType)
    {
        string prefabName = string.Empty;
        switch(buffType)
        {
            case GameEngine_Pet.Skill.PetSkillStatusEffectType_v2.Poisoned:
                prefabName = "Buff1";
                break;
            case GameEngine_Pet.Skill.PetSkillStatusEffectType_v2.AttackBuff:
            case GameEngine_Pet.Skill.PetSkillStatusEffectType_v2.AttackBuff2:
                prefabName = "Buff2";
                break;
            case GameEngine_Pet.Skill.PetSkillStatusEffectType_v2.DefenseBuff:
            case GameEngine_Pet.Skill.PetSkillStatusEffectType_v2.DefenseBuff2:
                prefabName = "Buff4";
                break;
            case GameEngine_Pet.Skill.PetSkillStatusEffectType_v2.Burning:
                prefabName = "Buff5";
                break;
            case GameEngine_Pet.Skill.PetSkillStatusEffectType_v2.HealingBuff:
                prefabName = "Buff6";
                break;
        }
        if (!string.IsNullOrEmpty(prefabName))
        {
            loadAndPlayBuffObject(prefabName, buffType);
        }
    }

    /// <summary>
    /// A non-empty icon ID triggers a full rebuild from the current buffs, and the ID itself is not
    /// used.
    /// </summary>
    public void ShowBuffIcon(string iconId)
    {
        if (!string.IsNullOrEmpty(iconId))
        {
            rebuildBuffIcons();
        }
    }

    /// <summary>
    /// JustAdd is set after the buff is stored and the status flags are recomputed.
    /// </summary>
    public void AddBuff(Status_Buff buff, bool showBuff = true)
	{
        if (buff.isPassive)
        {
            AddBuffPassive(buff);
        }
        else
        {
            AddBuffActives(buff, showBuff);
        }
		buff.JustAdd = true;
    }

    public void AddBuffPassive(Status_Buff buff)
    {
        buffPassive.Add(buff);
        CheckBuffStatus();
    }
    
    public void AddBuffActives(Status_Buff buff, bool showBuff)
    {
        buffActives.Add(buff);
        CheckBuffStatus();
    }

    /// <summary>
    /// Rebuilds the flags from scratch: debuffs and immunities are collected from active-effect
    /// buffs, then each debuff is cleared where a matching immunity exists. For example, Poison
    /// together with a Poison immunity leaves Poisoned false. Death is never set from buffs here,
    /// only masked.
    /// </summary>
    public void CheckBuffStatus()
    {
        bool serialTrue = true;
        negative.Reset();
        negativeImmune.Reset();

        foreach (var buff in GetAllBuffs<BuffNegative>())
        {
            if (buff is BuffNegative.Silence) {
                negative.Silenced |= serialTrue;
            }
            else if (buff is BuffNegative.Poison) {
                negative.Poisoned |= serialTrue;
            }
            else if (buff is BuffNegative.Corruption) {
                negative.Corruption |= serialTrue;
            }
            else if (buff is BuffNegative.Burn) {
                negative.Burning |= serialTrue;
            }
            else if (buff is BuffNegative.Sleep) {
                negative.Sleep |= serialTrue;
            }
            else if (buff is BuffNegative.Darkness) {
                negative.Darkening |= serialTrue;
            }
            else if (buff is BuffNegative.Paralysis) {
                negative.Paralysis |= serialTrue;
            }
            else if (buff is BuffNegative.Taunt) {
                negative.Taunt |= serialTrue;
            }
            else if (buff is BuffNegative.Gravity) {
                negative.Gravity |= serialTrue;
            }
        }

        foreach (var buff in GetAllBuffs<BuffPositive>())
        {
            if (buff is BuffPositive.Silence) {
                negativeImmune.Silenced |= serialTrue;
            }
            else if (buff is BuffPositive.Poison) {
                negativeImmune.Poisoned |= serialTrue;
            }
            else if (buff is BuffPositive.Corruption) {
                negativeImmune.Corruption |= serialTrue;
            }
            else if (buff is BuffPositive.Burn) {
                negativeImmune.Burning |= serialTrue;
            }
            else if (buff is BuffPositive.Sleep) {
                negativeImmune.Sleep |= serialTrue;
            }
            else if (buff is BuffPositive.Darkness) {
                negativeImmune.Darkening |= serialTrue;
            }
            else if (buff is BuffPositive.Paralysis) {
                negativeImmune.Paralysis |= serialTrue;
            }
            else if (buff is BuffPositive.Taunt) {
                negativeImmune.Taunt |= serialTrue;
            }
            else if (buff is BuffPositive.Gravity) {
                negativeImmune.Gravity |= serialTrue;
            }
            else if (buff is BuffPositive.Death) {
                negativeImmune.Death |= serialTrue;
            }
        }

        negative.Silenced &= (!negativeImmune.Silenced);
        negative.Poisoned &= (!negativeImmune.Poisoned);
        negative.Corruption &= (!negativeImmune.Corruption);
        negative.Burning &= (!negativeImmune.Burning);
        negative.Sleep &= (!negativeImmune.Sleep);
        negative.Darkening &= (!negativeImmune.Darkening);
        negative.Paralysis &= (!negativeImmune.Paralysis);
        negative.Taunt &= (!negativeImmune.Taunt);
        negative.Gravity &= (!negativeImmune.Gravity);
        negative.Death &= (!negativeImmune.Death);
    }
    
    /// <summary>
    /// One icon per distinct icon ID of active buffs.
    /// </summary>
    public void rebuildBuffIcons()
    {
        if (BuffIconConainer == null)
        {
            return;
        }

        UIGrid grid = BuffIconConainer;
        Transform parent = grid.transform;

        buffIcons.Clear();
        // Gather Buff IDs.
        foreach (var buff in GetAllBuffs<Status_Buff>(false, true))
        {
            buffIcons.AddUnqiue(buff.GetIcon());
        }


        List<string> buffs = new List<string>();
        buffs.AddUnqiue(buffIcons);

        // Shrink Buff UITextures.
        while (parent.childCount > buffs.Count)
        {
            var goutRemove = parent.GetChild(0);
            goutRemove.gameObject.SetActive(false);
            goutRemove.transform.parent = null;
            UITexture u = goutRemove.FindHiddenComponent<UITexture>();
            if (u != null && u.mainTexture != null) {
                GameObject.DestroyImmediate(u.mainTexture);
            }
            GameObject.DestroyImmediate(goutRemove.gameObject);
        }

        // Expand Buff UITextures.
        while (parent.childCount < buffs.Count)
        {
            GameObject go = new GameObject("Buff Icon");
            go.transform.SetParent(parent);
            go.transform.Reset();
            NGUITools.SetChildLayer(go.transform, LayerMask.NameToLayer("Pets"));
        }

        // Change Buff UITextures.
        for (int i = 0; i < buffs.Count; ++i)
        {
            var transform = parent.GetChild(i);

            UITexture ut = transform.gameObject.AddMissingComponent<UITexture>();
            ut.width = 30;
            ut.height = 30;
            ut.mainTexture = AssetsManager.CreateBuffIconTexture(buffs[i]);

        }
        BuffIconConainer.Reposition();
    }
    
    /// <summary>
    /// Creates at most one effect per status type. The object is recorded only when the prefab
    /// loads, so a failed load is retried on the next call.
    /// </summary>
    private void loadAndPlayBuffObject(string name, GameEngine_Pet.Skill.PetSkillStatusEffectType_v2 effectType)
    {
        if (_statusEffectGameObjects.ContainsKey(effectType))        {
            return;
        }

		GameObject prefab = null;

		if (prefab == null) {
			prefab = AssetsManager.LoadLBuffEffectAssetWithName(name);
		}
        if (prefab != null)
        {
			GameObject buffObject = GameObject.Instantiate(prefab) as GameObject;
            buffObject.transform.parent = this.gameObject.transform;
            buffObject.transform.localPosition = new Vector3(0f, 0f, -10f);
            buffObject.transform.localScale = Vector3.one;
			Utility.ResetRenderOrder(buffObject, 0);
			Utility.ResetSpineShader(buffObject);
			Utility.ResetPariticlesShader(buffObject);
            if (buffObject)
            {
                NGUITools.SetChildLayer(buffObject.transform, LayerMask.NameToLayer("Pets"));
                var anim = buffObject.GetComponentInChildren<SkeletonAnimation>();
                if (anim)
                {
				    anim.state.SetAnimation(2, "Play", true);
                }
                var audio = buffObject.GetComponentInChildren<AudioSource>();
                if (audio != null)
                {
                    audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
                }
                this._statusEffectGameObjects[effectType] = buffObject;
            }
        }
    }
    
    /// <summary>
    /// Flipping negates the current x scale, so calling this twice with true mirrors the pet back.
    /// </summary>
    public void setIsEnemy(bool flag, bool flip = true) {
        IsPlayer = !(flag);
        IsEnemy = flag;
        
        if (flag && flip) {
            Vector3 current = this.gameObject.transform.localScale;
            this.gameObject.transform.localScale = new Vector3(-current.x, current.y, current.z);
        }
    }
    
    /// <summary>
    /// Any running tween is cancelled with its end callback and the animation speed restored, so
    /// only the latest move's callback runs. With pauseAnimation the skeleton stays frozen until
    /// the new tween finishes.
    /// </summary>
    private void moveTo(Vector3 toPos, EventDelegate endEvent = null, float duration = .15f, bool pauseAnimation = false)
    {
        if (_tweener)
        {
			_tweener.RemoveOnFinished(_moveEndEventDelegate);
            _tweener.enabled = false;
            _tweener = null;

            _moveEndEventDelegate = null;
            SkeletonAnim.state.TimeScale = 1f;
        }
        
        if (pauseAnimation)
        {
            SkeletonAnim.state.TimeScale = 0f;
        }

        _tweener = TweenPosition.Begin(gameObject, duration, toPos);
        _tweener.style = UITweener.Style.Once;
        _tweener.AddOnFinished(() => {
            SkeletonAnim.state.TimeScale = 1f;
        });

        if (endEvent != null)
        {
            _moveEndEventDelegate = endEvent;
            _tweener.AddOnFinished(endEvent);
        }
    }

    /// <summary>
    /// Recursively gives every SpriteRenderer in the hierarchy the fade-out animator controller,
    /// adding an Animator where there is none.
    /// </summary>
    private void fadeOutObject(GameObject obj) {
        var sprite = obj.GetComponent<SpriteRenderer>();
        if (sprite) {
            var animator = obj.GetComponent<Animator>();
            if (animator == null) {
                animator = obj.AddComponent<Animator>();
            }
            animator.runtimeAnimatorController = Resources.Load("Animation/Pets/PetFadeOut") as RuntimeAnimatorController;
        }
        for (int i = 0; i < obj.transform.childCount; ++i) {
            GameObject child = obj.transform.GetChild(i).gameObject;
            fadeOutObject(child);
        }
    }

	/// <summary>
	/// A dark pet accepts the four colours and any other pet only its own. Buff extras are
	/// appended, so duplicates can occur.
	/// </summary>
	public List<BlockType> AcceptedBlocks() {
		var acceptBlocks = new List<BlockType>();
		BlockType pType = GetProperty(true);
		if (pType == BlockType.COLOR_DARK) {
			acceptBlocks.Add(BlockType.COLOR_RED);
			acceptBlocks.Add(BlockType.COLOR_BLUE);
			acceptBlocks.Add(BlockType.COLOR_GREEN);
			acceptBlocks.Add(BlockType.COLOR_YELLOW);
		}
		else {
			acceptBlocks.Add(pType);
		}
		foreach (var buff in GetAllBuffs<BuffExtraAccept>()) {
			acceptBlocks.AddRange(buff.accept);
		}
		return acceptBlocks;
	}

	/// <summary>
	/// Gods never qualify. A skill qualifies only with at least one property, affects on every
	/// property, and no affect type ID from the listed set. For example, a property with affect
	/// types "5" and "30" gives false.
	/// </summary>
	public bool CouldSkillByBot() {
		// if pet info null or pet Activeskill is null, then return false
		if(GodData != null || PetData == null || PetData.ActiveSkills == null)
		{
			return false;
		}
		SkillInfo_v2 skill = runtimeSkill.skill;
		if(skill != null && skill.Properties != null){
			List<string> banedType = new List<string>{"30","31","2010","2012"};
			bool couldCast = true;
			couldCast &= skill.Properties.Count > 0;
			foreach(var prop in skill.Properties){
				couldCast &= prop.Affects != null && prop.Affects.Count > 0;
				if(couldCast){
					foreach (var eff in prop.Affects) {
						string effType = eff.Type.ID;
						couldCast &= !banedType.Contains(effType);
					}
				}
			}
			return couldCast;
		}
		
		return false;
	}
}
