/*
 * A MonoBehaviour for one board piece. It holds an integer type code from BlockType and the
 * piece's board coordinates, and it animates the piece in four ways: drops, touch pops, dimming
 * and highlights. A drop begins with moveTo, which records the endpoints, start time and duration
 * and clears dropFin. Update then interpolates the position each frame until the drop ends and
 * fires OnDropDown once. touchDown and touchUp share coPopUp, so only one pop coroutine runs at a
 * time. StackReset stops every coroutine and restores the drop flags. Start must run before
 * CanEdit is set, because Start creates the indicator that CanEdit writes to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

#region Table Type
/// <summary>
/// Codes are stored as plain ints in Block._type. The base colors are 1–5, the runes are 11–20, the
/// in-game specials are in the 200s, and the enemy codes start at 400.
/// </summary>
public enum BlockType
{
	NONE = 0,
	ANY_COLOR = 998,
	EMPTY_BLOCK = 100,
	Chest = 300,

	//Base

	COLOR_RED = 1,
	COLOR_BLUE = 2,
	COLOR_GREEN = 3,
	COLOR_YELLOW = 4,
	COLOR_DARK = 5,

	// RuneFlags in Special Mission
	BT_RUNE_ICE = 11,
	BT_RUNE_BOMB = 12,
	BT_RUNE_THUNDER1 = 13, // 閃電 : 消除目標色的符文
	BT_RUNE_THUNDER2 = 14, // 大閃電 : 消除目標色的以外所有符文 
	BT_RUNE_LIFE = 15, // 復活心
	BT_RUNE_DAMAGE = 16, // 傷害減半符文
	BT_RUNE_BLOCK1 = 17, // 空格
	BT_RUNE_BLOCK2 = 18, // 空格2 
	BT_RUNE_LOCK = 19, // 符文掉落保護
	BT_RUNE_EXCHANGE = 20, // 符文交換


	// In game

	SPECIAL = 200,

	// LINE : 直線
	SPECIAL_LINE = 201,
	MATCHED_1LINE = 211,
	MATCHED_2LINES = 212,
	MATCHED_3LINES = 213,
	MATCHED_XCROSS = 214,
	/// <summary>
	/// These aliases share numeric values with the MATCHED_* members, so a switch can list only one
	/// name for each value.
	/// </summary>
	SPECIAL_BLOCK_1LINE = MATCHED_1LINE,
	SPECIAL_BLOCK_2LINES = MATCHED_2LINES,
	SPECIAL_BLOCK_MOVE3LINES = MATCHED_3LINES,

	// HEAL : 治癒心
	MATCHED_HEAL1 = 231,
	MATCHED_HEAL2 = 232,
	MATCHED_HEAL3 = 233,

	// THUNDER : 閃電
	MATCHED_THUNDER1 = 241,
	MATCHED_THUNDER2 = 242,
	MATCHED_THUNDER3 = 243,
	SPECIAL_BLOCK_THUNDER1 = MATCHED_THUNDER1,

	// BOMB : 炸彈
	SPECIAL_BOMB = 220,
	MATCHED_BOMB1 = 221,
	MATCHED_BOMB2 = 222,
	MATCHED_BOMB3 = 223,
	SPECIAL_BLOCK_BOMB1 = MATCHED_BOMB1,
	SPECIAL_BLOCK_BOMB1_X = MATCHED_BOMB2,
	SPECIAL_BLOCK_BOMB3 = MATCHED_BOMB3,
	SPECIAL_BLOCK_INDEX = SPECIAL,
	MATCHED_MULTI_COLOR = 260,
	COLOR_SWITCHER = 270,
	I_SHINING = 280,

	// DROP BLOCK : 掉落阻礙
	SPECIAL_DROP = 250,
	MATCHED_DROP = 251,

	// ENEMY : 敵方block
	ENEMY = 400,
	DEATH_BLOCK = 401,
	ICE_BLOCK = 411,
}
#endregion

public class Block : MonoBehaviour
{
	public int id;
	public int _type;
	public int x;
	public int y;
	public BlockCoordinate.Grid posGrid;
	public BlockCoordinate.Hex posHex;
	public Vector2 _posInBoard;
	public bool _dieAfterAnim = false;
	public Color _particleColor = new Color();
	public bool isSeleced;
	public bool isStacked;

	public int pool = -1;
	public bool IsPaused = false;

	public delegate void OnDropDownFinished ();
	/// <summary>
	/// Update invokes this once when a drop finishes and then sets it to null, so it must be
	/// assigned again for each drop.
	/// </summary>
	public OnDropDownFinished OnDropDown;
	public bool CanDestroy = true;
	public bool CanSelect = true;
	public bool IsEnabled = true;
    public delegate float DropDownSpeedDelegate(Block b);
    public DropDownSpeedDelegate DropDownSpeed;

	bool _isHihglightedForUserGuide;
	UITweener _highlightAnimationTweener;

	bool _canEdit = true;
	protected UISprite _editingIndicator;
	public bool isTriggerred = false;
	public BlockItemGroup _specialBlockGroup;
	/// <summary>
	/// touchDown saves the scale here before snapping to popScale without animation. touchUp
	/// restores it, or uses the current scale if this was never set (x == 0).
	/// </summary>
	Vector2 _scale;
	bool _isAnimation;
	public UISprite _sprite;
	/// <summary>
	/// The z of 10 is kept on both endpoints, so drops only change x and y.
	/// </summary>
	public Vector3 _moveFrom = new Vector3(0, 0, 10f);
	public Vector3 _moveTo = new Vector3(0, 0, 10f);
	public string spriteName = string.Empty;
	/// <summary>
	/// These fields are the drop state. dropStart is a Time.time stamp, dropDur is in seconds,
	/// dropPcent is progress from 0 to 1, and dropFin stops Update from doing any work.
	/// </summary>
	public float dropStart;
	public float dropDur = 0.25f;
	[Range (0, 1)] public float dropPcent;
	public bool dropFin = true;
	public bool firstDrop = true;
	/// <summary>
	/// This is the resting scale while selected. PopUp briefly overshoots it by 0.05.
	/// </summary>
	public float popScale = 1.1f;
	public bool animatePopUp = true;
	public bool _isTriggerring = false;

	public Coroutine coPopUp;
	public UISprite grow;
	public float growValue = 0.5f;
	private GameObject _growForHighlight;

	public UITexture flashTex;
	public BlockFlash flash;

	public Color colorDisable = new Color(0.3f, 0.3f, 0.3f, 1f);
	public Coroutine coFade;

	public GameObject boomReady;

	bool canCheckBlockFlip = true;	// 判定block需不需要flip


	UILabel lb_order; // 掉落順序Label

	/// <summary>
	/// These list the level-1 and level-2 special types that can be spawned, by their BlockType
	/// values.
	/// </summary>
	public static readonly BlockType[] Lv1SpecialBlocks = new BlockType[] {
		BlockType.MATCHED_BOMB1,
		BlockType.MATCHED_THUNDER1,
		BlockType.MATCHED_1LINE
	};

	public static readonly BlockType[] Lv2SpecialBlocks = new BlockType[] {
		BlockType.MATCHED_2LINES,
		BlockType.MATCHED_THUNDER2
	};

	/// <summary>
	/// This maps only the five color types to display names. Every other type returns an empty
	/// string.
	/// </summary>
	public static string GetBlockName (BlockType type)
	{
		switch (type) {
		case BlockType.COLOR_RED:
			return "火";
		case BlockType.COLOR_BLUE:
			return "水";
		case BlockType.COLOR_GREEN:
			return "風";
		case BlockType.COLOR_YELLOW:
			return "雷";
		case BlockType.COLOR_DARK:
			return "虛無";
		}
		return string.Empty;
	}

	/// <summary>
	/// This maps rune ids to display names. Ids 1–4 and 51–54 pair up to the same name, and unknown
	/// ids return an empty string.
	/// </summary>
	public static string GetRuneNameA (int id)
	{
		switch (id) {
			case 1:
			case 51 : return "火屬性符文";
			case 2:
			case 52 : return "水屬性符文";
			case 3:
			case 53 : return "木屬性符文";
			case 4:
			case 54 : return "雷屬性符文";
			case 55 : return "其中一種屬性符文";
			case 5  : return "所有屬性符文";
			case 7  : return "所有符文";
			case 9  : return "回復符文";
			case 10 : return "中回復符文";
			case 11 : return "大回復符文";
			case 12 : return "爪痕符文";
			case 13 : return "雙爪痕符文";
			case 14 : return "三爪痕符文";
			case 15 : return "魔導符文";
			case 16 : return "雙魔導符文";
			case 17 : return "廣域魔導符文";
			case 21 : return "爆炸符文";
			case 32 : return "大爆炸符文";
			case 22 : return "超大爆炸符文";
			case 37 : return "水屬性以外屬性符文";
			case 38 : return "火屬性以外屬性符文";
			case 39 : return "風屬性以外屬性符文";
			case 40 : return "雷屬性以外屬性符文";
			case 41 : return "1級道具符文";
		}
		return string.Empty;
	}

	/// <summary>
	/// This table differs from GetRuneNameA. It lacks ids 5, 7 and 37–41, has id 34, and uses
	/// different names for 17 and 22.
	/// </summary>
	public static string GetRuneNameB (int id)
	{
		switch (id) {
			case 1:
			case 51 : return "火屬性符文";
			case 2:
			case 52 : return "水屬性符文";
			case 3:
			case 53 : return "木屬性符文";
			case 4:
			case 54 : return "雷屬性符文";
			case 55 : return "其中一種屬性符文";
			case 9  : return "回復符文";
			case 10 : return "中回復符文";
			case 11 : return "大回復符文";
			case 12 : return "爪痕符文";
			case 13 : return "雙爪痕符文";
			case 14 : return "三爪痕符文";
			case 15 : return "魔導符文";
			case 16 : return "雙魔導符文";
			case 17 : return "超魔導符文";
			case 21 : return "爆炸符文";
			case 32 : return "大爆炸符文";
			case 22 : return "超爆炸符文";
			case 34 : return "死神符文";
		}
		return string.Empty;
	}

	public bool IsHihglightedForUserGuide {
		get { return _isHihglightedForUserGuide; }
	}

	/// <summary>
	/// The setter swaps the indicator sprite and its size between the on state (120×108) and the
	/// off state (103×92).
	/// </summary>
	public bool CanEdit {
		get { return _canEdit; }
		set {
			_canEdit = value;
			if (_canEdit) {
				_editingIndicator.spriteName = "block_exchange_on";
				_editingIndicator.width = 120;
				_editingIndicator.height = 108;
			} else {
				_editingIndicator.spriteName = "block_exchange_off";
				_editingIndicator.width = 103;
				_editingIndicator.height = 92;
			}
		}
	}

	public UISprite EditingIndicator {
		get { return _editingIndicator; }
	}

	/// <summary>
	/// Caches the sprite and its initial sprite name. touchDown, touchUp and Start later reapply
	/// this name.
	/// </summary>
	void Awake ()
	{
		this._sprite = GetComponent<UISprite> ();
		this.spriteName = _sprite.spriteName;
	}

	// Use this for initialization
	protected void Start ()
	{
		// The glow overlay reuses the block's own sprite, so it matches the block's shape.
		if (null != this.grow)
			this.grow.spriteName = this.spriteName;

		// Editing indicator Init.
		GameObject editingIndicator = UnityEngine.Object.Instantiate (Resources.Load ("Prefabs/PuzzleGame/Blocks/BlockEditingIndicator") as GameObject) as GameObject;
		// The instantiated indicator is parented to this block and reset to unit scale at the
		// local origin, so it sits centered over the sprite.
		editingIndicator.transform.parent = gameObject.transform;
		editingIndicator.transform.localScale = UnityEngine.Vector3.one;
		editingIndicator.transform.localPosition = UnityEngine.Vector3.zero;
		this._editingIndicator = editingIndicator.GetComponent<UISprite> ();
	}

	/// <summary>
	/// The coordinate maps are indexed [y, x], so y is the row and x is the column.
	/// </summary>
	public void SetPosition (int x, int y)
	{
		_posInBoard.x = x;
		_posInBoard.y = y;
		this.x = x;
		this.y = y;
		posGrid = BlockCoordinate.GridMap [y, x];
		posHex = BlockCoordinate.HexMap [y, x];
	}

	public bool isAnimation ()
	{
		return _isAnimation;
	}

	/// <summary>
	/// The animated path runs only when the object is active in the hierarchy, because Unity cannot
	/// start coroutines on an inactive GameObject. Any running pop is stopped first so the two
	/// animations do not fight.
	/// </summary>
	public void touchDown ()
	{
		gameObject.GetComponent<UISprite> ().spriteName = this.spriteName;
		if (this.animatePopUp && gameObject.activeInHierarchy) {
			if (coPopUp != null)
				StopCoroutine (coPopUp);
			SoundManger.PlaySound (SoundManger.SoundEffectType.battle_connet_new_rune);
			this.coPopUp = StartCoroutine (this.PopUp ());
		} else {
			// Without animation, the scale jumps to popScale. The previous scale is kept in _scale
			// for touchUp.
			this._scale = this.transform.localScale;
			this.transform.localScale = new Vector2 (popScale, popScale);
		}
		isSeleced = true;
	}

	/// <summary>
	/// Mirrors touchDown, either running PopDown or restoring the saved scale.
	/// </summary>
	public void touchUp ()
	{
		this._sprite.spriteName = this.spriteName;
		if (this.animatePopUp && gameObject.activeInHierarchy) {
			if (coPopUp != null)
				StopCoroutine (coPopUp);
			this.coPopUp = StartCoroutine (this.PopDown ());
		} else {
			if (this._scale.x == 0)
				this._scale = this.transform.localScale;
			this.transform.localScale = new Vector2 (_scale.x, _scale.y);
		}
		isSeleced = false;
	}

	/// <summary>
	/// Does nothing unless a drop is in progress and the block is not paused.
	/// </summary>
	void Update ()
	{
		if (IsPaused || dropFin)
			return;
		// Progress is elapsed time over duration. For example, with dropStart 2.0 and dropDur
		// 0.25, at time 2.1 the value is 0.4 and the block sits 40% of the way along.
		dropPcent = Mathf.Clamp01 ((Time.time - dropStart) / dropDur);
		dropFin = dropPcent.CompareTo (1f) >= 0;
		base.transform.localPosition = Vector3.Lerp (_moveFrom, _moveTo, dropPcent);

		// On a block's first drop it fades in and is fully opaque after 20% of the drop.
		if (firstDrop)
			_sprite.alpha = Mathf.Clamp01 (dropPcent * 5f);
		
		checkLine1Flip ();

		// Snaps exactly to the target to remove any interpolation error, then clears the animation
		// flags.
		if (dropFin) {
			base.transform.localPosition = _moveTo;
			_isAnimation = false;
			this.firstDrop = false;
			if (this.OnDropDown != null) {
				this.OnDropDown ();
				this.OnDropDown = null;
			}
		}
	}

	public void checkLine1Flip () {
	}

	protected int[,] _lineFlipArray = new int[,] { //		先Row 再Column
		{ 1, 1, -1, -1, -1 },
		{ 1, 1, 1, -1, -1 },
		{ 1, 1, 1, -1, -1 },
		{ 1, 1, 1, 1, 1 },
		{ -1, -1, 1, 1, 1 },
		{ -1, -1, -1, 1, 1 },
		{ -1, -1, 1, 1, 1 },
	};

	/// <summary>
	/// Scales the block up to 1.2, swaps the horizontal flip at the midpoint, then scales it back
	/// to 1. canCheckBlockFlip becomes true again only after both 0.15 s waits.
	/// </summary>
	IEnumerator flipSpriteAnimation(bool isFlip) {
		CommonMethod.scaleTo (this.gameObject, new Vector3 (1.2f, 1.2f, 1), 0.5f, 0.1f, UITweener.Style.Once, UITweener.Method.EaseIn);
		yield return new WaitForSeconds (0.15f);
		this._sprite.flip = isFlip ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
		CommonMethod.scaleTo (this.gameObject, new Vector3 (1f, 1f, 1), 0.5f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
		yield return new WaitForSeconds (0.15f);
		canCheckBlockFlip = true;
	}

	public void moveToX (float x, float dropMulti = 1)
	{
		moveTo (new Vector2 (x, base.transform.localPosition.y), dropMulti);
	}

	public void moveToY (float y, float dropMulti = 1)
	{
		moveTo (new Vector2 (base.transform.localPosition.x, y), dropMulti);
	}

	/// <summary>
	/// Starts a drop that Update drives. The duration depends only on the vertical distance.
	/// </summary>
	public void moveTo (Vector2 vec, float dropMulti)
	{
		_moveFrom = base.transform.localPosition;
		_moveTo = new Vector3 (vec.x, vec.y, 10f);
		_isAnimation = true;

		float baseDropTime = 0.4f;
		this.dropStart = Time.time;
		// With dropMulti 1, a 445-unit fall gives 445/89/5 × 0.4 = 0.4 s. A dropMulti of 2 halves
		// that to 0.2 s.
		this.dropDur = Mathf.Abs (vec.y - base.transform.localPosition.y) / 89f / 5f * baseDropTime / dropMulti;
		this.dropPcent = 0f;
		this.dropFin = false;
	}

	/// <summary>
	/// IsEnabled stores the argument as passed, even when a triggering block keeps full color
	/// below.
	/// </summary>
	public void setEnabled (bool enabled, bool withFade = false)
	{
		// A block that is triggering or triggered stays bright even when disabled. Otherwise the
		// sprite dims to colorDisable and any Spine skeleton dims to 0.5 grey.
		if (enabled || _isTriggerring || isTriggerred) {
			if (withFade) {
				if (coFade != null)
					StopCoroutine (coFade);
				coFade = StartCoroutine (FadeTo (colorDisable, Color.white));
			} else {
				this._sprite.color = Color.white;
			}

			SkeletonAnimation skeleton = gameObject.GetComponentInChildren<SkeletonAnimation> ();
			if (skeleton != null)
				SkeletonExtensions.SetColor (skeleton.skeleton, Color.white);
			
		} else {
			if (withFade) {
				if (coFade != null)
					StopCoroutine (coFade);
				coFade = StartCoroutine (FadeTo (Color.white, colorDisable));
			} else {
				this._sprite.color = new Color (0.3f, 0.3f, 0.3f, 1f);
			}

			SkeletonAnimation skeleton = gameObject.GetComponentInChildren<SkeletonAnimation> ();
			if (skeleton != null)
				SkeletonExtensions.SetColor (skeleton.skeleton, new Color (0.5f, 0.5f, 0.5f, 1f));
		}

		IsEnabled = enabled;
	}

	IEnumerator FadeTo (Color to)
	{
		Color from = _sprite.color;
		yield return StartCoroutine (FadeTo (from, to));
	}

	/// <summary>
	/// Interpolates the sprite color over 0.2 s, stepping once per frame at end of frame.
	/// </summary>
	IEnumerator FadeTo (Color from, Color to)
	{
		float start = Time.time;
		float t = 0;
		WaitForEndOfFrame eof = new WaitForEndOfFrame ();
		while (t.CompareTo (1f) < 0) {
			t = Mathf.Clamp01 ((Time.time - start) / 0.2f);
			_sprite.color = Color.Lerp (from, to, t);
			yield return eof;
		}
	}

	public BlockType getType () { return (BlockType)_type; }

	/// <summary>
	/// COLOR_DARK is not counted as a base block.
	/// </summary>
	public bool isBaseBlock ()
	{
		return isRed () || isBlue () || isGreen () || isYellow ();
	}

	public bool isRed ()
	{
		return _type == (int)BlockType.COLOR_RED;
	}

	public bool isBlue ()
	{
		return _type == (int)BlockType.COLOR_BLUE;
	}

	public bool isGreen ()
	{
		return _type == (int)BlockType.COLOR_GREEN;
	}

	public bool isYellow ()
	{
		return _type == (int)BlockType.COLOR_YELLOW;
	}

	/// <summary>
	/// True only for the line, bomb, thunder and heal families at levels 1–3.
	/// </summary>
	public bool isSpecialBlock ()
	{
		return isLine () || isBomb () || isThunder () || isHeal ();
	}

	public bool isLine ()
	{
		return isLine1 () || isLine2 () || isLine3 ();
	}

	public bool isLine1 ()
	{
		return _type == (int)BlockType.MATCHED_1LINE;
	}

	public bool isLine2 ()
	{
		return _type == (int)BlockType.MATCHED_2LINES;
	}

	public bool isLine3 ()
	{
		return _type == (int)BlockType.MATCHED_3LINES;
	}

	public bool isBomb ()
	{
		return isBomb1 () || isBomb2 () || isBomb3 ();
	}

	public bool isBomb1 ()
	{
		return _type == (int)BlockType.MATCHED_BOMB1;
	}

	public bool isBomb2 ()
	{
		return _type == (int)BlockType.MATCHED_BOMB2;
	}

	public bool isBomb3 ()
	{
		return _type == (int)BlockType.MATCHED_BOMB3;
	}

	public bool isThunder ()
	{
		return isThunder1 () || isThunder2 () || isThunder3 ();
	}

	public bool isThunder1 ()
	{
		return _type == (int)BlockType.MATCHED_THUNDER1;
	}

	public bool isThunder2 ()
	{
		return _type == (int)BlockType.MATCHED_THUNDER2;
	}

	public bool isThunder3 ()
	{
		return _type == (int)BlockType.MATCHED_THUNDER3;
	}

	public bool isHeal ()
	{
		return isHeal1 () || isHeal2 () || isHeal3 ();
	}

	public bool isHeal1 ()
	{
		return _type == (int)BlockType.MATCHED_HEAL1;
	}

	public bool isHeal2 ()
	{
		return _type == (int)BlockType.MATCHED_HEAL2;
	}

	public bool isHeal3 ()
	{
		return _type == (int)BlockType.MATCHED_HEAL3;
	}

	/// <summary>
	/// The strict &gt; means ENEMY (400) itself is not matched, while DEATH_BLOCK (401) and
	/// ICE_BLOCK (411) are.
	/// </summary>
	public bool isEnemyBlock ()
	{
        if (_type > (int)BlockType.ENEMY)
			return true;
		return false;
	}

	/// <summary>
	/// Returns the tier listed for the type. For example, MATCHED_THUNDER2 (242) returns 2. Any
	/// type not listed returns 0.
	/// </summary>
	public int SpecialBlockLevel ()
	{
		if (isSpecialBlock ()) {
			if (_type == (int)BlockType.SPECIAL_LINE ||
                _type == (int)BlockType.MATCHED_1LINE ||
                _type == (int)BlockType.MATCHED_BOMB1 ||
                _type == (int)BlockType.MATCHED_THUNDER1 ||
                _type == (int)BlockType.MATCHED_HEAL1) {
				return 1;
			}
			if (_type == (int)BlockType.MATCHED_2LINES ||
                _type == (int)BlockType.MATCHED_THUNDER2 ||
                _type == (int)BlockType.MATCHED_HEAL2) {
				return 2;
			}
			if (_type == (int)BlockType.MATCHED_3LINES ||
                _type == (int)BlockType.MATCHED_BOMB3 ||
                _type == (int)BlockType.MATCHED_THUNDER3 ||
                _type == (int)BlockType.MATCHED_HEAL3) {
				return 3;
			}
			return 0;

		} else {
			return 0;
		}


	}

	/// <summary>
	/// Grows from scale 1 over 0.1 s while the glow fades in to growValue, then settles over 0.05
	/// s.
	/// </summary>
	public IEnumerator PopUp ()
	{
		WaitForEndOfFrame eof = new WaitForEndOfFrame ();
		float start = Time.time;
		float dur = 0.1f;
		float t = 0;
		Vector3 v1 = Vector3.one;
		// With the default popScale of 1.1, this peak is 1.15 before settling to 1.1.
		Vector3 v2 = Vector3.one * (popScale + 0.05f);
		Vector3 v3 = Vector3.one * (popScale);
		if (grow != null) {
			grow.gameObject.SetActive (true);
		}
		while (t.CompareTo (1f) < 0) {
			t = Mathf.Clamp01 ((Time.time - start) / dur);
			base.transform.localScale = Vector3.Lerp (v1, v2, t);
			if (grow != null) {
				grow.alpha = Mathf.Lerp (0, growValue, t);
			}
			yield return eof;
		}
		start = Time.time;
		dur = 0.05f;
		t = 0f;
		while (t.CompareTo (1f) < 0) {
			t = Mathf.Clamp01 ((Time.time - start) / dur);
			base.transform.localScale = Vector3.Lerp (v2, v3, t);
			yield return eof;
		}
	}

	/// <summary>
	/// Shrinks from popScale back to 1 over 0.1 s while the glow fades out, then hides the glow.
	/// </summary>
	public IEnumerator PopDown ()
	{
		WaitForEndOfFrame eof = new WaitForEndOfFrame ();
		Vector3 v2 = Vector3.one * (popScale);
		Vector3 v1 = Vector3.one;
		float dur = 0.1f;
		// Places the current z scale between popScale (0) and 1 (1). If the block is already at
		// scale 1, t is 1, the loop is skipped and only the final reset runs.
		float t = Mathf.Clamp01 (Mathf.InverseLerp (v2.z, v1.z, base.transform.localScale.z));
		float start = Time.time + dur * t;
		while (t.CompareTo (1f) < 0) {
			t = Mathf.Clamp01 ((Time.time - start) / dur);
			base.transform.localScale = Vector3.Lerp (v2, v1, t);
			if (grow != null) {
				grow.alpha = Mathf.Lerp (growValue, 0, t);
			}
			yield return eof;
		}
		base.transform.localScale = v1;
		if (grow != null) {
			grow.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Stops pops, fades and flips in progress. With firstDrop set, the next drop fades in again,
	/// and with dropFin set, Update stays idle until moveTo is called.
	/// </summary>
	public void StackReset() {
		this.StopAllCoroutines ();
		isTriggerred = false;
		firstDrop = true;
		dropFin = true;
		coPopUp = null;
		transform.localScale = Vector3.one;
		if (grow != null)
			grow.gameObject.SetActive (false);
	}

	internal void SetSize (int w, int h)
	{
		_sprite.width = w;
		_sprite.height = h;
		if (grow != null) {
			grow.width = w;
			grow.height = h;
		}
		if (flash != null) {
			flashTex.width = w;
			flashTex.height = h;
		}
	}

	/// <summary>
	/// Requires flash to be assigned whenever flashTex is set.
	/// </summary>
	public void Flash ()
	{
		if (flashTex != null) {
			flashTex.gameObject.SetActive (true);
			flash.Flash ();
		}
	}

	/// <summary>
	/// Toggles the indicator and plays or stops each particle system under it. Does nothing when
	/// boomReady is unassigned.
	/// </summary>
	public void BoomReady (bool ready)
	{
		if (boomReady != null) {
			boomReady.SetActive (ready);
			var ps = boomReady.GetComponentsInChildren<ParticleSystem> ();
			foreach (var p in ps) {
				if (ready)
					p.Play ();
				else p.Stop ();
			}
		}
	}

	/// <summary>
	/// Forces full alpha. When flag is true it clones grow as a separate pulsing overlay, and when
	/// false it destroys that clone. grow must be assigned when flag is true.
	/// </summary>
	public void SetHighlightForUserGuide (bool flag)
	{
		_isHihglightedForUserGuide = flag;
		UISprite sprite = GetComponent<UISprite> ();
		Color color = sprite.color;
		color.a = 1f;
		sprite.color = color;

		if (flag) {
			_growForHighlight = Instantiate(grow.gameObject) as GameObject;
			_growForHighlight.transform.parent = gameObject.transform;
			_growForHighlight.transform.localScale = Vector3.one;
			_growForHighlight.transform.localPosition = Vector3.zero;
			_growForHighlight.SetActive (true);
			// The clone's alpha ping-pongs toward 0 on a 0.5 s cycle.
			_highlightAnimationTweener = TweenAlpha.Begin(_growForHighlight, 0.5f, 0f);
			_highlightAnimationTweener.style = UITweener.Style.PingPong;
			_highlightAnimationTweener.method = UITweener.Method.EaseIn;

		} else {
			_highlightAnimationTweener = null;
			Destroy(_growForHighlight);
		}
	}

	/// <summary>
	/// Exposes BoomReady(true) as a command in the component's Inspector context menu.
	/// </summary>
	[ContextMenu ("BoomReady")]
	public void PlayBoomReady ()
	{
		BoomReady (true);
	}

	/// <summary>
	/// The label is created once, on the first call. Later calls only change its text and color.
	/// </summary>
	public void setupLabel (string text, Color textColor)
	{
		if (lb_order == null) {
			lb_order = NGUITools.AddWidget<UILabel> (gameObject);
			lb_order.fontSize = 40;
			lb_order.applyGradient = false;
			lb_order.effectStyle = UILabel.Effect.Outline;
		}
		lb_order.color = textColor;
		lb_order.text = text;
	}
}
