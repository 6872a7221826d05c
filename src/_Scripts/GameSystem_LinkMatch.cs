/*
 * Runs the link-match puzzle board of a pet battle on a 7-column by 5-row grid of offset columns.
 * Each frame Update calls updateTouchBoard, which checks game state, coop turn and refill status,
 * then grows a chain of adjacent blocks in _stackBlock from touch input, or lets an
 * AutoBattleMachine choose one that blocksAutoConnect replays. Releasing a long enough chain calls
 * DestroySelectedBlocks, whose destroyBlock override arms special blocks into
 * _triggerredSpecialBlocks. After each drop, checkComboDestroyAfterDelay calls comboDestroy, which
 * collects each armed block's area back into _stackBlock, until no armed block remains and
 * healing, buffs and turn counting are settled. Skill alerts, the pet detail popup, the board mask
 * and coop bot turns share _gameState, the _skillAlert and _petBattleDetailPopup fields and the
 * coop flags, so their handlers check those before acting.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Pet.Skill;
using DigitalRuby.ThunderAndLightning;

/// <summary>
/// Builds on CoreGameSystem for the link variant. Members used but not declared here, such as
/// _tiles, _stackBlock, _gameState, poolBlocks and the coop flags, are inherited, and most methods
/// below read or change that shared state.
/// </summary>
public class GameSystem_LinkMatch : CoreGameSystem
{
	/// <summary>
	/// Seconds to wait after the board is idle in auto mode before the AutoBattleMachine starts
	/// computing a chain; turnOnAutoMachineAfterDelay consumes it.
	/// </summary>
	private const float AI_Delay = 1.5f;

	[Header("Auto Battle")]
	public ButtonAuto buttonAuto = null;
	/// <summary>
	/// Read by updateTouchBoard to choose between manual input and the auto path. AutoBattleSwitch
	/// sets it equal to hasAutoBattleFlag, and Start and battleClearCloseAutoBattle clear both.
	/// </summary>
	public bool isAutoBattleMode = false;
	/// <summary>
	/// The toggle state shown on the auto button; OnClick_AutoBattle flips it, and skill alerts and
	/// long presses are refused while it is set.
	/// </summary>
	public bool hasAutoBattleFlag = false;
	public UIButton btn_autoBattle = null;
	public UIWidget autoBattleBlocker = null;
	public UIWidget autoBattleLabel = null;

	public bool couldAutoBattle = false;
	public GameObject AutoBattleMachinePrefab = null;
	/// <summary>
	/// Created in Start only for battles that are neither guide nor PVP, so it stays null there;
	/// CheckAnyMove tests it before asking for a chain.
	/// </summary>
	protected AutoBattleMachine AIBattleMachine = null;
	/// <summary>
	/// True while blocksAutoConnect replays a chain; it keeps updateTouchBoard from starting
	/// another run and makes NeedDisablePause return true.
	/// </summary>
	protected bool isAutoPlaying = false;
	/// <summary>
	/// True from the moment the auto run is scheduled until autoBattleResult receives the machine's
	/// answer, so only one calculation is in flight.
	/// </summary>
	protected bool isAutoCalculating = false;
	/// <summary>
	/// Handle of the current auto coroutine (the delayed calculation or the replay) so
	/// AutoBattleHandBreak can stop it.
	/// </summary>
	protected Coroutine coAutoBattle = null;

	[Header("Block Prefab Links")]
	public GameObject _ColorSwitcher_BlockPrefab = null;
	public GameObject _1LineDestroy_BlockPrefab = null;
	public GameObject _2LineDestroy_BlockPrefab = null;
	public GameObject _3LineDestroy_BlockPrefab = null;
	public GameObject _Heal1_BlockPrefab = null;
	public GameObject _Bomb1_BlockPrefab = null;
	public GameObject _Thunder1_BlockPrefab = null;

	[Header("  ")]
	public UILabel lb_debug = null;

	/// <summary>
	/// Set while any mouse or touch press is held and cleared on release.
	/// </summary>
	protected bool _isTounching = false;
	/// <summary>
	/// Set when a held press reaches the board; on release it decides between resolving the chain
	/// and treating the press as an enemy tap, and it makes pet icon clicks and long presses return
	/// early.
	/// </summary>
	protected bool _isTounchingBoard = false;
	/// <summary>
	/// Last press point outside the board while no chain exists; Vector3.zero stands for none and
	/// the release path tests it with SqrMagnitude before looking for an enemy under it.
	/// </summary>
	private Vector3 _lastTouchPosOutsideBoard = Vector3.zero;
	/// <summary>
	/// Set by onPetLongpressed and cleared on release; ShowSkillAlert and onPetIconClicked read it
	/// to tell a long press from a tap.
	/// </summary>
	protected bool _isLongPressed = false;
	/// <summary>
	/// Keeps one held press in swap mode from replacing more than one block; cleared when the press
	/// ends.
	/// </summary>
	protected bool _isTouchTerminated = false;

	private GameObject _currentLine = null;
	private List<GameObject> _stackDot = new List<GameObject>();

	private List<GameObject> _stackLine = new List<GameObject>();

	/// <summary>
	/// Set when the pet detail popup opens so the press that opened it does not also close it;
	/// updateTouchBoard clears it once no touch is held.
	/// </summary>
	public bool infoPopupTouched = false;

	/// <summary>
	/// Reusable line effects: four are made in InitPool, lineDestroyEffect pops one or creates one
	/// when empty, and RecycleLineEffect pushes it back after its delay.
	/// </summary>
	public Stack<GameObject> poolLineEffs = new Stack<GameObject>();
	/// <summary>
	/// Parent of idle pooled effects; InitPool creates it inactive, so effects parented here are
	/// hidden.
	/// </summary>
	public Transform storageEffect;
	/// <summary>
	/// Delayed chain cancel started when the held press leaves the board with a chain; it is
	/// stopped if the press returns to the board within the delay.
	/// </summary>
	private IEnumerator _cancelConnectCoroutine = null;
	/// <summary>
	/// Keeps at most one BotSkill coroutine pending; BotSkill clears it when it finishes.
	/// </summary>
	private bool botSkillPending = false;

	public UIPanel thunderPanel = null;
	/// <summary>
	/// Holds a 7 x 5 map of dot objects built in InitPool; Show draws the chain on it and Reset
	/// clears it.
	/// </summary>
	public GroupDots groupDots = null;
	public GameObject prefabDot = null;
	/// <summary>
	/// Holds a 7 x 5 map of ConnectLines built in InitPool, each knowing its own cell, redrawn from
	/// _stackBlock like groupDots.
	/// </summary>
	public GroupConnects groupConnects = null;
	public GameObject prefabConnect = null;

	public GameSystem_LinkMatch()
	{

	}

	/// <summary>
	/// Waits for the base Start to complete before wiring the god ball callbacks, then resets both
	/// auto flags and, outside guide and PVP battles, creates the AutoBattleMachine as a child of
	/// this object and gives it this system as core.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return StartCoroutine(base.Start());
		if (godball != null)
		{
			godball.core = this;
			godball.OnTriggerPrimarySkill = OnTriggerPrimarySkill;
			godball.OnTap = OnTapStrategyBall;
			godball.OnCancelTrigger = OnCancelTriggerStrategyBall;
			godball.CanSelect = StragteyballCanSelect;
		}

		isAutoBattleMode = false;
		hasAutoBattleFlag = false;
		if (AIBattleMachine == null && !isGuide && !IsPVPBattle)
		{
			GameObject goABM = UnityEngine.Object.Instantiate(AutoBattleMachinePrefab) as GameObject;
			if (goABM != null)
			{
				goABM.transform.parent = this.transform;
				AIBattleMachine = goABM.GetComponent<AutoBattleMachine>();
				AIBattleMachine.core = this;
			}
		}
	}

	/// <summary>
	/// Creates two inactive holder objects under _panel for pooled blocks and effects; outside PVP
	/// it then fills the block pools, four line effects and the dot and connect maps for every
	/// cell.
	/// </summary>
	protected override IEnumerator InitPool()
	{
		GameObject goBlocks = NGUITools.AddChild(_panel.gameObject);
		goBlocks.name = "[Pool]Blocks";
		// Children of an inactive holder are inactive in the hierarchy, so pooled blocks parented
		// here stay hidden until taken out.
		goBlocks.SetActive(false);
		transBlocks = goBlocks.transform;

		GameObject goEffects = NGUITools.AddChild(_panel.gameObject);
		goEffects.name = "[Pool]Effects";
		goEffects.SetActive(false);
		storageEffect = goEffects.transform;

		if (!IsPVPBattle)
		{
			List<GameObject> pfBlocks = new List<GameObject>();
			pfBlocks.AddRange(_blocksPrefab);
			pfBlocks.Add(_ColorSwitcher_BlockPrefab);
			pfBlocks.Add(_1LineDestroy_BlockPrefab);
			pfBlocks.Add(_Bomb1_BlockPrefab);
			pfBlocks.Add(_Heal1_BlockPrefab);
			pfBlocks.Add(_Thunder1_BlockPrefab);

			// Every pool index gets a queue even when pooling is off or the prefab is missing, so
			// later lookups by index find an empty queue instead of nothing.
			for (int j = 0; j < pfBlocks.Count; j++)
			{
				poolBlocks[j] = new Queue<GameObject>();

				if (Config.poolBlocks)
				{
					if (pfBlocks[j] != null)
					{
						// Base colors get 20 copies and each special prefab 4; with four base
						// prefabs, indexes 0 to 3 hold 20 each and 4 to 8 hold 4 each.
						int cnt = j < _blocksPrefab.Length ? 20 : 4;
						for (int i = 0; i < cnt; i++)
						{
							GameObject go = UnityEngine.Object.Instantiate(pfBlocks[j]) as GameObject;
							go.name += j;
							go.transform.parent = transBlocks;
							Block blk = NGUITools.AddMissingComponent<Block>(go);
							// The pool index is stored on the block so it can be returned to the
							// right queue later.
							blk.pool = j;
							poolBlocks[j].Enqueue(go);
						}
					}
					// One yield per prefab spreads the instantiation over several frames; it runs
					// only when pooling is enabled.
					yield return new WaitForEndOfFrame();
				}
			}

			for (int i = 0; i < 4; i++)
			{
				poolLineEffs.Push(CreatelineDestroyEffect());
			}

			// One dot per cell, hidden until a chain passes through it, named by joining the
			// digits, so cell x 3, y 4 is named "34".
			for (int x = 0; x < 7; x++)
			{
				for (int y = 0; y < 5; y++)
				{
					GameObject go = UnityEngine.Object.Instantiate(prefabDot) as GameObject;
					go.name = x.ToString() + y.ToString();
					go.SetActive(false);
					go.transform.parent = groupDots.transform;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = blocks.GetPosition(x, y);
					groupDots.map[x, y] = go;
				}
			}

			for (int x = 0; x < 7; x++)
			{
				for (int y = 0; y < 5; y++)
				{
					GameObject go = UnityEngine.Object.Instantiate(prefabConnect) as GameObject;
					go.name = x.ToString() + y.ToString();
					go.transform.parent = groupConnects.transform;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = blocks.GetPosition(x, y);
					// Each connect line records its own cell so it can be matched to chain blocks
					// when drawing.
					ConnectLines link = go.GetComponent<ConnectLines>();
					link.x = x;
					link.y = y;
					groupConnects.map[x, y] = link;
				}
			}
		}
	}

	/// <summary>
	/// Maps a special group to its prefab and pool index, and for line, bomb, heal and thunder
	/// picks a level sprite from the exact type. Unknown groups load death or ice blocks fresh from
	/// Resources and skip the setup below, or return null for any other type; known groups take a
	/// block from the pool or instantiate one, then reset it.
	/// </summary>
	public override GameObject specialBlockObject(BlockType type, BlockItemGroup group, bool forceNew = false)
	{
		GameObject go = null;
		GameObject prefab = null;
		int pool = -1;
		// Stays empty for the color switcher and for types not listed in a group's inner switch,
		// in which case the prefab's own sprite is kept.
		string forceNewSprite = string.Empty;
		switch (group)
		{
			case BlockItemGroup.SBG_COLORSWITCHER:
				prefab = _ColorSwitcher_BlockPrefab;
				pool = 4;
				break;
			case BlockItemGroup.SBG_LINE:
				prefab = _1LineDestroy_BlockPrefab;
				pool = 5;
				switch (type)
				{
					case BlockType.MATCHED_1LINE:
						forceNewSprite = "scratch_1";
						break;
					case BlockType.MATCHED_2LINES:
						forceNewSprite = "scratch_2";
						break;
					case BlockType.MATCHED_3LINES:
						forceNewSprite = "scratch_3";
						break;
				}
				break;
			case BlockItemGroup.SBG_BOMB:
				prefab = _Bomb1_BlockPrefab;
				pool = 6;
				switch (type)
				{
					case BlockType.MATCHED_BOMB1:
						forceNewSprite = "bomb_1";
						break;
					case BlockType.MATCHED_BOMB2:
						forceNewSprite = "bomb_2";
						break;
					case BlockType.MATCHED_BOMB3:
						forceNewSprite = "bomb_3";
						break;
				}
				break;
			case BlockItemGroup.SBG_HEAL:
				prefab = _Heal1_BlockPrefab;
				pool = 7;
				switch (type)
				{
					case BlockType.MATCHED_HEAL1:
						forceNewSprite = "heal_1";
						break;
					case BlockType.MATCHED_HEAL2:
						forceNewSprite = "heal_2";
						break;
					case BlockType.MATCHED_HEAL3:
						forceNewSprite = "heal_3";
						break;
				}
				break;
			case BlockItemGroup.SBG_THUNDER:
				prefab = _Thunder1_BlockPrefab;
				pool = 8;
				switch (type)
				{
					case BlockType.MATCHED_THUNDER1:
						forceNewSprite = "bolt_1";
						break;
					case BlockType.MATCHED_THUNDER2:
						forceNewSprite = "bolt_2";
						break;
					case BlockType.MATCHED_THUNDER3:
						forceNewSprite = "bolt_3";
						break;
				}
				break;
			case BlockItemGroup.SBG_UNKNOWN:
			default:
				if (type == BlockType.DEATH_BLOCK)
				{
					return (GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/Blocks/Death")) as GameObject);
				}
				else if (type == BlockType.ICE_BLOCK)
				{
					return (GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/Blocks/IceBlockLv1")) as GameObject);
				}
				else
				{
					return null;
				}
		}
		
		// Uses the pool only when the index exists, the queue has a block and forceNew is false;
		// otherwise a new copy of the prefab is made.
		if (pool < poolBlocks.Count && poolBlocks[pool].Count > 0 && !forceNew)
		{
			go = poolBlocks[pool].Dequeue();
		}
		else if (prefab != null)
		{
			go = UnityEngine.Object.Instantiate(prefab) as GameObject;
		}
		if (go != null)
		{
			Block blk = go.GetComponent<Block>();
			// blockCreated is a running counter, so each block handed out here gets the next id.
			blk.id = this.blockCreated++;
			blk.pool = pool;
			blk._type = (int)type;
			blk._specialBlockGroup = group;

			blk._sprite = blk.GetComponent<UISprite>();
			if (!string.IsNullOrEmpty(forceNewSprite)){
				// The sprite name is written to the UISprite, to the block's own field and to its
				// grow sprite, so all three show the same level.
				go.GetComponent<UISprite>().spriteName = blk.spriteName = forceNewSprite;
				if (blk.grow != null){
					blk.grow.spriteName = forceNewSprite;
				}
			}
			// Resets selection, destroy, select and trigger flags and the stack state so a block
			// taken from the pool starts like a new one.
			blk.isSeleced = false;
			blk.CanDestroy = true;
			blk.CanSelect = true;
			blk.isTriggerred = false;
			blk._sprite.depth = 1;
			blk.StackReset();
		}
		return go;
	}

	/// <summary>
	/// Any successful state change also stops a running auto coroutine, so an auto run does not
	/// continue into a state it was not started in.
	/// </summary>
	internal override bool changeGameState(GameState state)
	{
		if (base.changeGameState(state))
		{
			AutoBattleHandBreak();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Pausing is refused while an auto chain is being replayed.
	/// </summary>
	protected override bool NeedDisablePause()
	{
		if (isAutoPlaying)
		{
			return true;
		}
		else
		{
			return base.NeedDisablePause();
		}
	}

	/// <summary>
	/// Outside PVP any chain is dropped and highlights refreshed before the base wave change;
	/// coNextWave is cleared only after the base coroutine finishes.
	/// </summary>
	protected override IEnumerator NextWave()
	{
		if (!IsPVPBattle)
		{
			PopAll();
			displayAvailableBlocks();
		}
		yield return StartCoroutine(base.NextWave());
		coNextWave = null;
		yield break;
	}

	/// <summary>
	/// Ignored while a message box is open. With Config.autoTagetBattleClear set, the switch works
	/// only after battle "1011" is complete; otherwise it shows an alert and disables play until
	/// the alert's callback sets _canPlay back to true.
	/// </summary>
	public void OnClick_AutoBattle()
	{
		if (showMsgBox != null)
		{
			return;
		}

		if (Config.autoTagetBattleClear)
		{
			if(MainGameController.RunningGame.playerInfo.IsCompleteBattle("1011"))
			{
				AutoBattleSwitch(!hasAutoBattleFlag);
			}
			else
			{
				_canPlay = false;
				showMsgBox = Utility.ShowAlertMessageBox(string.Empty, "通關《斯萊恩村落》第7-2話後開放自動戰鬥", string.Empty, delegate(){
					_canPlay = true;
				});
			}
		}
		else
		{
			AutoBattleSwitch(!hasAutoBattleFlag);
		}
	}

	/// <summary>
	/// The button sound plays only on a real change. Turning auto off clears both progress flags
	/// and stops the coroutine; during play it also drops any half-built chain and refreshes
	/// highlights before the button label is updated.
	/// </summary>
	protected void AutoBattleSwitch(bool shouldAuto)
	{
		if (hasAutoBattleFlag != shouldAuto)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		}

		hasAutoBattleFlag = shouldAuto;
		if (!shouldAuto)
		{
			isAutoCalculating = false;
			isAutoPlaying = false;
			isAutoBattleMode = false;
			AutoBattleHandBreak();
		}

		isAutoBattleMode = hasAutoBattleFlag;

		if (_gameState == GameState.GAME_PLAYING && !shouldAuto)
		{
			PopAll();
			displayAvailableBlocks();
		}

		// update label text
		buttonAuto.Set(hasAutoBattleFlag);
	}

	/// <summary>
	/// Does nothing when no auto coroutine handle is held; otherwise stops it and clears the
	/// progress flags so updateTouchBoard can start a new run.
	/// </summary>
	protected void AutoBattleHandBreak()
	{
		if (coAutoBattle != null)
		{
			StopCoroutine(coAutoBattle);
			coAutoBattle = null;
			isAutoCalculating = false;
			isAutoPlaying = false;
		}
	}

	/// <summary>
	/// Linear scan of the chain by reference, used to keep a block from entering the chain twice.
	/// </summary>
	private bool existsBlockInStack(Block _b)
	{
		foreach (Block b in _stackBlock)
		{
			if (_b == b)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds the block to the chain and calls touchDown for its selected look; null is ignored.
	/// </summary>
	private void Push(Block _b)
	{
		if (_b != null)
		{
			_stackBlock.Add(_b);
			_b.touchDown();
		}
	}

	/// <summary>
	/// Releases every chained block with touchUp and empties the chain, playing the roll-back sound
	/// only when one or two blocks are dropped. The dots and lines are reset, Coop_Linking sends
	/// the now empty chain, and FindLinkingType on an empty chain puts the selection back to
	/// DisplayAll.
	/// </summary>
	public void PopAll()
	{
		if (_stackBlock.Count > 0)
		{
			if (_stackBlock.Count < 3)
			{
				SoundManger.PlaySound(SoundManger.SoundEffectType.battle_roll_back_rune);
			}
			foreach (Block b in _stackBlock)
			{
				b.touchUp();
			}
			_stackBlock.Clear();
		}

		groupConnects.Reset();
		groupDots.Reset();

		Coop_Linking(_stackBlock);
		FindLinkingType();
	}

	/// <summary>
	/// Removes only the last chained block and redraws; it requires a non-empty chain, since an
	/// empty one makes the index Count - 1 invalid. FindLinkingType is left to the caller.
	/// </summary>
	private void Pop()
	{
		Block lastBlock = _stackBlock[_stackBlock.Count - 1];
		_stackBlock.Remove(lastBlock);
		SoundManger.PlaySound(SoundManger.SoundEffectType.battle_roll_back_rune);
		lastBlock.touchUp();

		groupDots.Show(_stackBlock);
		groupConnects.Show(_stackBlock);
		Coop_Linking(_stackBlock);
	}

	/// <summary>
	/// True when any one condition holds: entry or work states, wave number at or below zero, no
	/// moves remaining, or a boss entry. Input and block highlights are blocked while it is true.
	/// </summary>
	public bool IsWaveMoving()
	{
		bool gameWork = false;
		gameWork |= (Mode.GameState == GameState.GAME_ENTRY);
		gameWork |= (Mode.GameState == GameState.GAME_WORK);
		gameWork |= (Mode.GameState == GameState.GAME_WORKING);
		gameWork |= ((int)Mode.wave <= 0);
		gameWork |= (MoveGetRemain() <= 0);
		gameWork |= this.isBossEntry;
		return gameWork;
	}

	/// <summary>
	/// Drops the chain after the delay; updateTouchBoard stops this coroutine if the press returns
	/// to the board first.
	/// </summary>
	private IEnumerator cancelConnectAfterDelay(float delay = 0.3f)
	{
		yield return new WaitForSeconds(delay);
		PopAll();
		displayAvailableBlocks();
		yield break;
	}

	/// <summary>
	/// Called from Update each frame. It returns early for end of game, closed input, story, PVP,
	/// mode lock, refilling, moving blocks and non-input states, repairs a board whose block count
	/// is not 35, then runs coop turn and bot logic before handling manual press and release or
	/// starting the auto machine.
	/// </summary>
	protected void updateTouchBoard()
	{
		if (_gameEnd || isAllEnemyDead() || !_canPlay || showMsgBox != null)
		{
			return;
		}

		if (StoryPlayer.isShow)
		{
			return;
		}

		// 乱数対戦ではタッチ操作不要
		if (IsPVPBattle)
		{
			return;
		}

		if (modeLinkGame != null && modeLinkGame.ShouldDisableBoardTouch())
		{
			return;
		}

		if (refillingBlocks)
		{
			return;
		}

		// While blocks are moving or have not finished dropping, the hint flashing is stopped and
		// input waits.
		if (isBlocksMoveToAnim() || !_onFinishedBlocksDropDown)
		{
			if (blocks.flashing != null)
			{
				blocks.flashing.StopCycle();
			}

			return;
		}

		if (_gameState == GameState.GAME_ENTRY ||
			_gameState == GameState.GAME_PAUSED ||
			_gameState == GameState.GAME_DESTROYING_BLOCK ||
			_gameState == GameState.GAME_ENTRY ||
			_gameState == GameState.GAME_WORK ||
			_gameState == GameState.GAME_WORKING ||
			_gameState == GameState.GAME_END
		)
		{
			// no touch on board
			return;
		}
		else if (_gameState == GameState.GAME_ATTACKING)
		{
			// Entering the attack state throws away any chain still being built.
			PopAll();
			return;
		}

		if(IsCoopBattle || IsGuildBoss)
		{
			// For players other than the host during a bot turn, an open chat template or being
			// kicked blocks board input.
			if ( !isHost || !coopIsBotTurn)
			{
				// user operation 停止
				bool isChatActive = (chatMessager != null && chatMessager.IsOpenTemplate);
				if (isChatActive) {
					return;
				}

				if (isKickedMe) {
					return;
				}
			}
		}

		if (_gameState == GameState.GAME_SELECTING_SKILL)
		{
			// In skill selection a new touch closes the detail popup and returns to play, but only
			// when no skill alert is open and the touch is not the same press that opened the
			// popup.
			bool hasTouch = Input.touchCount > 0 || Input.GetMouseButton(0);
			if (infoPopupTouched) {
				infoPopupTouched = hasTouch;
			}
			else {
				if (hasTouch && _petBattleDetailPopup != null && _skillAlert == null) {
					GameObject.Destroy(_petBattleDetailPopup.gameObject);
					changeGameState(GameState.GAME_PLAYING);
					return;
				}
			}
		}

		// destroy individually if block counter is corrupted
		if (groupBlocks.transform.childCount != 35)
		{
			// The board must hold exactly 35 child blocks. remainBlocks starts with every block in
			// _tiles; children found there are struck off, children missing from _tiles are
			// destroyed, and what remains is a tile whose object is not a child, so its slot is
			// cleared and it is destroyed. Only when nothing remains and blocks are missing does a
			// refill start, and the frame ends either way.
			Dictionary<int, Block> remainBlocks = new Dictionary<int, Block>();
			foreach (var tileInfo in _tiles)
			{
				Block item = tileInfo;
				if (item != null)
				{
					remainBlocks[item.GetInstanceID()] = item;
				}
			}

			Block[] childBlocks = groupBlocks.GetComponentsInChildren<Block>();
			foreach (Block block in childBlocks)
			{
				if (remainBlocks.ContainsKey(block.GetInstanceID()))
				{
					remainBlocks.Remove(block.GetInstanceID());
				}
				else
				{
					block.gameObject.SetActive(false);
					block.transform.parent = null;
					UnityEngine.GameObject.Destroy(block.gameObject);
				}
			}

			if (remainBlocks.Count > 0)
			{
				foreach (KeyValuePair<int, Block> pair in remainBlocks)
				{
					Block block = pair.Value;
					int x = Mathf.Clamp((int)block._posInBoard.x, 0, 7);
					int y = Mathf.Clamp((int)block._posInBoard.y, 0, 5);
					_tiles[x, y] = null;

					block.gameObject.SetActive(false);
					block.transform.parent = null;
					UnityEngine.GameObject.Destroy(block.gameObject);
				}
			}
			else
			{
				// A refill starts only when none is already running.
				if (!refillingBlocks || coRefillBlocks == null)
				{
					if (groupBlocks.transform.childCount < 35)
					{
						refillingBlocks = true;
						coRefillBlocks = StartCoroutine(updateEmptyFill(false));
					}
				}
			}
			return;
		}

		// During a wave change any chain is dropped and the board refreshed.
		if (IsWaveMoving())
		{
			PopAll();
			displayAvailableBlocks();
			return;
		}

		if (IsCoopBattle)
		{
			// In swap mode only the player doing the swap may touch the board.
			if (_gameState == GameState.GAME_SWAP_BLOCK && !coopIsMySwap) {
				return;
			}
			else if(_gameState == GameState.GAME_PLAYING)
			{
				if (isHost)
				{
					bool forceSkill = false;
					if (Config.botWouldSkill)
					{
						// The host picks one bot-controlled pet that is alive, allowed to skill,
						// off cooldown and able to skill, choosing the smallest random delay.
						int botSkillTarget = 0;
						float botSkillDelay = 30f;
						for (int i = 0; i < 4; i++)
						{
							Pet pet = null;
							if(i < _playerPets.Count){
								pet = _playerPets[i];
							}

							if(pet != null && pet.IsAlive() && coopIsBot[i] && coopBotSkill[i] && pet.GetSkillCD() <= 0 && pet.CouldSkillByBot())
							{
								// Random.Range with int arguments excludes the maximum, so the
								// delay is 1 or 2 seconds. With pets 0 and 2 eligible and draws 2
								// then 1, pet 2 wins with a delay of 1; a tie keeps the earlier
								// pet because the test is strictly less.
								float delay = UnityEngine.Random.Range(1, 3);
								if(delay.CompareTo(botSkillDelay) < 0)
								{
									botSkillTarget = i;
									botSkillDelay = delay;
									forceSkill = true;
								}
							}

						}

						// Only one bot skill is scheduled at a time; botSkillPending is cleared
						// when BotSkill ends.
						if (forceSkill && !botSkillPending)
						{
							botSkillPending = true;
							StartCoroutine(BotSkill(botSkillTarget, botSkillDelay));
						}
					}

					// On a bot turn the host starts BotAuto with a 1 or 2 second think unless it
					// is already thinking, a bot skill was chosen this frame or a skill is
					// awaited; human input is ignored for the rest of the frame.
					if (coopIsBotTurn)
					{
						if (!coopBotIsThinking && !forceSkill && !coopWaitSkill)
						{
							coopBotIsThinking = true;

							float think = UnityEngine.Random.Range(1, 3);
							coopBotThink = StartCoroutine(BotAuto(think));
						}
						return;
					}
				}
				else if (!coopIsMyTurn)
				{
					return;
				}
			}
		}

		// The auto blocker and label follow the auto mode every frame.
		if (autoBattleBlocker != null)
		{
			autoBattleBlocker.gameObject.SetActive(isAutoBattleMode);
		}
		if (autoBattleLabel != null)
		{
			autoBattleLabel.gameObject.SetActive(isAutoBattleMode);
		}

		if (!isAutoBattleMode)
		{
			if (Input.GetMouseButton(0))
			{
				_isTounching = true;
				// The press is converted to board space once and used for both the board hit test
				// and the block lookup.
				Vector3 pos = this.screenTo2DPoint(Input.mousePosition);
				if (this.intersectNodeToPoint(_board, pos))
				{
					if (_gameState != GameState.GAME_PLAYING &&
						_gameState != GameState.GAME_SWAP_BLOCK)
					{
						return;
					}

					// A press back on the board cancels the pending delayed chain cancel.
					if (_cancelConnectCoroutine != null)
					{
						StopCoroutine(_cancelConnectCoroutine);
						_cancelConnectCoroutine = null;
					}
					_isTounchingBoard = true;

					if (_gameState == GameState.GAME_SWAP_BLOCK)
					{
						// One held press replaces at most one block; _isTouchTerminated is cleared
						// on release.
						if (_isTouchTerminated)
						{
							return;
						}
						_isTouchTerminated = true;
						Vector2 point = this.findIntersectBlock(pos);
						// findIntersectBlock gives a negative x when the point hits no block.
						if (point.x >= 0)
						{
							Block targetToReplace = _tiles[(int)point.x, (int)point.y];

							// Only blocks marked editable with a visible editing indicator are
							// replaced; each replacement uses one swap, updates the tip count and
							// informs coop peers.
							if (targetToReplace.CanEdit && targetToReplace.EditingIndicator.gameObject.activeInHierarchy)
							{
								if (this.swapToBlockType != BlockType.NONE)
								{
									this.replaceWithNewBlockType(this.swapToBlockType, targetToReplace, true);
									swapCount--;
									swapTips.GetComponent<SwapTip>().LimitCount = swapCount;
									Coop_SkillSwap(swapCount);
								}
							}

							// Swap mode ends once swaps run out, whether or not this touch
							// replaced anything.
							if (swapCount <= 0)
							{
								EndSwapBlock();
							}
						}
						else
						{
							return;
						}
					}
					else
					{
						Vector2 point = this.findIntersectBlock(pos);
						if (point.x >= 0)
						{
							Block currentBlock = _tiles[(int)point.x, (int)point.y];
							// Disabled, indestructible or unselectable blocks cannot join a chain.
							if (!currentBlock.IsEnabled || !currentBlock.CanDestroy || !currentBlock.CanSelect)
							{
								return;
							}

							// A block held by an appendage lock may refuse touch, depending on the
							// lock.
							BlockAppendage appendage = blocks.appendage;
							if (appendage.HasBlock(currentBlock))
							{
								BlockLock locker = appendage.GetLocker(currentBlock);
								if (locker != null && !locker.AbleTouch())
								{
									return;
								}
							}

							// The first block starts the chain without any type check.
							if (_stackBlock.Count == 0)
							{
								pushToStack(currentBlock);
							}
							else
							{
								// Stepping back onto the second-to-last block is allowed. A base
								// block must match the chain color unless the mode is still
								// DisplayAll; a special block must match the chain's group unless
								// none is set, and heal blocks join any chain when
								// Config.healBlockContinueLinks is on.
								bool flgCheck = false;
								if (_stackBlock.Count > 1 && _stackBlock[_stackBlock.Count - 2] == currentBlock)
								{
									flgCheck = true;
								}
								else
								{
									if (currentBlock.isBaseBlock())
									{
										flgCheck = selectedBlockMode == BlockAvailableMode.DisplayAll || selectedBlockType == (BlockType)currentBlock._type;
									}
									else
                                    {
                                        if (Config.healBlockContinueLinks && currentBlock.isHeal())
                                        {
                                            flgCheck = true;
                                        }
                                        else
                                        {
											flgCheck = _currentSpecialBlockGroup == BlockItemGroup.SBG_UNKNOWN || _currentSpecialBlockGroup == currentBlock._specialBlockGroup;									
										}
                                    }
								}

								// Read before any Pop so the distance is measured from the block
								// the press came from.
								Block lastBlock = _stackBlock[_stackBlock.Count - 1];
								if (flgCheck)
								{
									// Adjacency is tested by distance: a block joins only if its
									// centre is under 98 local units from the last block's centre.
									float distance = Vector2.Distance(lastBlock.transform.localPosition, currentBlock.transform.localPosition);
									if (_stackBlock.Count > 1)
									{
										// Backtracking: with chain A, B, C and the press back on
										// B, B equals the second-to-last entry, so Pop removes C;
										// B is already chained, so it is not pushed again and the
										// chain becomes A, B.
										if (_stackBlock[_stackBlock.Count - 2] == currentBlock)
										{
											Pop();
										}
										FindLinkingType();
										displayAvailableBlocks();
									}
									// Already chained blocks are not added again, so the chain
									// never revisits a cell.
									if (!existsBlockInStack(currentBlock) && distance < 98)
									{
										pushToStack(currentBlock);
									}
								}
							}
						}
					}
				} // if (this.intersectNodeToPoint(_board, pos))
				else
				{
					if (_stackBlock.Count > 0)
					{
						// With a chain held outside the board, the chain is dropped after 0.3
						// seconds unless the press returns.
						if (_cancelConnectCoroutine == null)
						{
							_cancelConnectCoroutine = cancelConnectAfterDelay(0.3f);
							StartCoroutine(_cancelConnectCoroutine);
						}
					}
					else
					{
						// Without a chain, an off-board point is remembered for enemy targeting
						// only if the press did not start on the board and play is active.
						if (_isTounchingBoard)
						{
							return;
						}

						if (_gameState != GameState.GAME_PLAYING)
						{
							return;
						}
						_lastTouchPosOutsideBoard = pos;
					}
				}
			}
			else
			{
				// Release: the swap lock is freed first, and the rest runs only in the playing
				// state.
				_isTouchTerminated = false;
				if (_gameState != GameState.GAME_PLAYING)
				{
					return;
				}

				if (_isTounchingBoard)
				{
					if (_stackBlock.Count > 0)
					{
						// A chain counts only if it reaches Config.blockMinimumConnectKill, passes
						// the guide mode's check, and holds at least one normal block. For
						// example, with a minimum of 3, a chain of three special blocks gives
						// specialCount 3, which is not below 3, so it is refused.
						int minKillCount = Config.blockMinimumConnectKill;
						int moveCountSum = MoveGetCount();
						bool isPetActivationPossible = _stackBlock.Count >= minKillCount;
						if (Mode is BattleMode_Guide)
						{
							isPetActivationPossible &= (Mode as BattleMode_Guide).BeforeBlocksDestroy(_stackBlock);
						}
						if (isPetActivationPossible)
						{
							int specialCount = 0;
							foreach (Block block in _stackBlock)
							{
								if (block.isSpecialBlock())
								{
									specialCount++;
								}
							}
							isPetActivationPossible &= specialCount < _stackBlock.Count;
						}
						if (isPetActivationPossible)
						{
							// Destroying uses a move; if that move starts a wave change, the coop
							// turn flag is cleared at once.
							DestroySelectedBlocks();

							// 即効性を上げるため
							if (IsWaveMoving())
							{
								coopIsMyTurn = false;
							}
						}
						else
						{
							// A refused chain only refreshes highlights; the PopAll below still
							// drops it.
							FindLinkingType();
							displayAvailableBlocks();
						}
					}

					// 破壊(タップ終了、スワイプ終了)時、即座にselectedBlockModeを戻し、ボードタップでバグらないようにする
					PopAll();
					displayAvailableBlocks();
				}
				else
				{
					if (_petBattleDetailPopup == null)
					{
						// The release counts as an enemy tap only when an off-board point was
						// recorded and no detail popup is open.
						if (Vector3.SqrMagnitude(_lastTouchPosOutsideBoard) > 0)
						{
							Pet focusPet = null;
							Pet firstPet = null;
							int petTag = 0;
							// Enemies are searched from last to first, and the first one under the
							// point is taken along with its index.
							for (int i = _enemyPets.Count - 1; i >= 0; i--)
							{
								Pet pet = _enemyPets[i];
								if (pet == null) {
									continue;
								}

								if (firstPet == null)
								{
									firstPet = pet;
								}
								if (intersectNodeToPoint(pet.gameObject, _lastTouchPosOutsideBoard))
								{
									focusPet = pet;
									petTag = i;
									break;
								}
							}

							// Without a hit, or in a PVP battle, the stored point is cleared and
							// nothing is targeted.
							if (focusPet == null || (_currentBattle != null && _currentBattle.IsPVPBattle) )
							{
								_lastTouchPosOutsideBoard = Vector3.zero;
								return;
							}

							// Outside coop targeting is always possible; in coop only on the
							// player's own turn.
							bool isTargetingPossible = !IsCoopBattle || coopIsMyTurn;
							if (isTargetingPossible)
							{
								// 単体攻撃の強化に伴い、一体ずつのみ
								if (!Config.battleMultiTargeting)
								{
									foreach (Pet pet in targetedPets)
									{
										pet.targetMarker.Off();
									}
									targetedPets.Clear();
								}

								// Toggle returns the marker's new state, so an enemy tapped twice
								// is targeted and then untargeted.
								if (focusPet.targetMarker.Toggle())
								{
									targetedPets.AddUnqiue(focusPet);
								}
								else
								{
									targetedPets.Remove(focusPet);
								}
								// Markers are numbered by list order, so the first targeted enemy
								// shows order 0.
								for (int i = 0; i < targetedPets.Count; i++)
								{
									TargetMarker tm = targetedPets[i].targetMarker;
									tm.SetOrder(i);
									tm.On();
								}

								if(IsCoopBattle)
								{
									Coop_SelectEnemy();
								}
							}
							_lastTouchPosOutsideBoard = Vector3.zero;
						}
					}

					// Highlights are refreshed after an off-board release only when a restricted
					// mode is still active.
					if (selectedBlockMode != BlockAvailableMode.DisplayAll)
					{
						FindLinkingType();
						displayAvailableBlocks();
					}

					// The hint flashing restarts after an off-board release.
					if (blocks.flashing != null)
					{
						blocks.flashing.StartCycle();
					}
				}

				// Every touch flag is cleared at the end of a release so the next press starts
				// fresh.
				_isTounching = false;
				_isLongPressed = false;
				_isTouchTerminated = false;
				_isTounchingBoard = false;
			}
		}
		else
		{
			// auto battle
			if (_gameState == GameState.GAME_PLAYING && !_gameEnd && !isAutoCalculating && !isAutoPlaying)
			{
				// The auto run starts only in play, when no calculation or replay is in progress;
				// it first waits AI_Delay seconds.
				isAutoCalculating = true;
				coAutoBattle = StartCoroutine(turnOnAutoMachineAfterDelay(AI_Delay));
			}
		}
	}

	/// <summary>
	/// Derives the chain's color and special group from _stackBlock. It starts from DisplayAll,
	/// SBG_UNKNOWN and ANY_COLOR, which is the result for an empty chain. Base blocks set the
	/// color; the first special that is not a skipped heal sets the group, and the loop stops once
	/// both are known. Only a chain with a base block switches to Connecting.
	/// </summary>
	private void FindLinkingType()
	{
		selectedBlockMode = BlockAvailableMode.DisplayAll;
		_currentSpecialBlockGroup = BlockItemGroup.SBG_UNKNOWN;
		selectedBlockType = BlockType.ANY_COLOR;

		bool _blockTypeChecked = false;
		bool _groupTypeChecked = false;
		foreach (Block block in _stackBlock)
		{
			if (block.isBaseBlock())
			{
				this.selectedBlockType = (BlockType)block._type;
				_blockTypeChecked = true;
			}
			else
			{
				if (!_groupTypeChecked)
				{
					// With Config.healBlockContinueLinks on, heal blocks are passed over here so
					// they never fix the chain's group.
					if (Config.healBlockContinueLinks && block.isHeal())
					{
						continue;
					}

					this._currentSpecialBlockGroup = block._specialBlockGroup;
					_groupTypeChecked = true;
				}
			}

			if (_blockTypeChecked && _groupTypeChecked)
			{
				break;
			}
		}

		// require base block container to show available situation
		if (_blockTypeChecked)
		{
			selectedBlockMode = BlockAvailableMode.Connecting;
		}
	}

	protected void EndSwapBlock()
	{
		swapToBlockType = BlockType.NONE; // delay reset of swappingto blocktype in this area

		// Returning to play also clears the board press flag so the release path does not treat
		// the swap press as a chain.
		changeGameState(GameState.GAME_PLAYING);
		_isTounchingBoard = false;

		Block block;
		// Hides every editing indicator and makes all blocks selectable again after swap mode.
		for (int x = 0; x < _tiles.GetLength(0); x++)
		{
			for (int y = 0; y < _tiles.GetLength(1); y++)
			{
				block = _tiles[x, y];
				if (block != null && block.EditingIndicator != null)
				{
					block.EditingIndicator.gameObject.SetActive(false);
				}
				if (block != null)
				{
					block.CanSelect = true;
				}
			}
		}

		selectedBlockMode = BlockAvailableMode.DisplayAll;
		displayAvailableBlocks();	// swap時に"Connecting"だった場合に備えて
		if (swapTips != null)
		{
			GameObject.Destroy(swapTips);
		}

		// Resets the coop turn timer after the swap ends.
		Coop_ResetTimer();
	}

	/// <summary>
	/// Turns the current chain into destruction. It closes any skill cut-in, hides the god ball
	/// parts and lights only the chained blocks. Team and board buffs see the chain first; then
	/// combo is reset to 1, coop peers are told, destroyBlocks runs, every enemy block's cooldown
	/// drops, one move is spent and the state becomes GAME_DESTROYING_BLOCK.
	/// </summary>
	public void DestroySelectedBlocks()
	{
		// カットイン表示中にブロック消したら、カットインをただちに消去して、メニュー操作を可能にする
		if (_skillAlert != null)
		{
			_skillAlert.OnClick_Cancel();
		}
		godball.hideComponents();

		// StackedOnly lights only the chain while it is destroyed.
		selectedBlockMode = BlockAvailableMode.StackedOnly;
		displayAvailableBlocks();

		Block specialBlock = null;
		BlockType type = BlockType.SPECIAL_BLOCK_INDEX;
		int normalCount = 0;
		foreach (Block stacked in _stackBlock)
		{
			if (!stacked.isSpecialBlock())
			{
				++normalCount;
			}
		}

		// Buffs are given the chain before it is destroyed so they can react to the blocks in it.
		foreach (Pet pet in GetTeam(true, true, true))
		{
			foreach (var buff in pet.GetAllBuffs<Status_Buff>(true, true))
			{
				buff.LetsDestroyBlocks(_stackBlock);
			}
		}

		foreach (var buff in this.GetAllBlockDestroyBuffs())
		{
			buff.LetsDestroyBlocks(_stackBlock);
		}

		// A player chain is combo 1; comboDestroy raises it for each cascade that follows.
		Mode.combo.Value = 1;
		_combo.Add(1);
		Coop_DestroyBlocks(_stackBlock);
		destroyBlocks(_stackBlock, null, specialBlock);

		Block block;
		// Every enemy block on the board counts down once per player move.
		for (int x = 0; x < _tiles.GetLength(0); x++)
		{
			for (int y = 0; y < _tiles.GetLength(1); y++)
			{
				block = _tiles[x, y];
				if (block != null && block is EnemyBlock)
				{
					EnemyBlock enemyBlock = block as EnemyBlock;
					enemyBlock.DecreaseCD();
				}
			}
		}

		MoveUsed(1);

		if (specialBlock != null)
		{
			this.replaceWithSpecialBlockType(type, specialBlock, true);
		}
		// This state blocks board input until the drop and combo checks finish.
		changeGameState(GameState.GAME_DESTROYING_BLOCK);
	}

	/// <summary>
	/// Callback from the AutoBattleMachine. A chain of three or more is replayed only if auto is
	/// still on and the game is in play; a shorter chain turns auto off. When the state has
	/// changed, both flags end up false, so updateTouchBoard schedules a new calculation later.
	/// </summary>
	private void autoBattleResult(List<Block> blockList)
	{
		isAutoCalculating = false;
		if (blockList.Count >= 3 && isAutoBattleMode)
		{
			if (_gameState == GameState.GAME_PLAYING)
			{
				isAutoPlaying = true;
				coAutoBattle = StartCoroutine(blocksAutoConnect(blockList));
			}
		}
		else
		{
			AutoBattleSwitch(false);
		}
	}

	/// <summary>
	/// Replays the machine's chain one block every 0.1 seconds so it is drawn like manual input,
	/// using the same backtrack and distance rules as updateTouchBoard and a simpler type check,
	/// then destroys the result.
	/// </summary>
	private IEnumerator blocksAutoConnect(List<Block> blockList)
	{
		float tempDelay = 0.1f;
		int count = 0;
		foreach (Block currentBlock in blockList)
		{
			// Turning auto off leaves the loop; AutoBattleSwitch also stops this coroutine through
			// AutoBattleHandBreak before it reaches DestroySelectedBlocks.
			if (!isAutoBattleMode || !isAutoPlaying)
			{
				break;
			}

			if (_stackBlock.Count == 0)
			{
				pushToStack(currentBlock);
			}
			else
			{
				Block lastBlock = _stackBlock[_stackBlock.Count - 1];
				bool flgCheck = false;
				if (_stackBlock.Count > 1 && _stackBlock[_stackBlock.Count - 2] == currentBlock)
				{
					flgCheck = true;
				}
				else
				{
					// Once a special group is set the next block must share it; otherwise it must
					// match the chain color or the color must still be ANY_COLOR.
					if (_currentSpecialBlockGroup != BlockItemGroup.SBG_UNKNOWN)
					{
						flgCheck = _currentSpecialBlockGroup == currentBlock._specialBlockGroup;
					}
					else
					{
						flgCheck = selectedBlockType == BlockType.ANY_COLOR || selectedBlockType == currentBlock.getType();
					}
				}
				if (flgCheck)
				{
					float distance = Vector2.Distance(lastBlock.transform.localPosition, currentBlock.transform.localPosition);
					if (_stackBlock.Count > 1 && _stackBlock[_stackBlock.Count - 2] == currentBlock)
					{
						Pop();
					}
					if (!existsBlockInStack(currentBlock) && distance < 98)
					{
						pushToStack(currentBlock);
					}
				}
			}
			// This pause between blocks is what makes the chain visibly draw itself.
			yield return new WaitForSeconds(tempDelay);
		}

		DestroySelectedBlocks();
		yield break;
	}

	private IEnumerator turnOnAutoMachineAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		// Waits for the machine to finish; it hands its chain to autoBattleResult.
		yield return StartCoroutine(AIBattleMachine.CalculateBlockList(this._tiles, autoBattleResult));
		yield break;
	}

	/// <summary>
	/// Turns auto fully off at battle end and hides the blocker and label so the result screens
	/// stay reachable.
	/// </summary>
	protected override void battleClearCloseAutoBattle()
	{
		base.battleClearCloseAutoBattle();
		isAutoBattleMode = false;
		hasAutoBattleFlag = false;
		if (autoBattleBlocker != null)
		{
			autoBattleBlocker.gameObject.SetActive(false);
		}
		if (autoBattleLabel != null)
		{
			autoBattleLabel.gameObject.SetActive(false);
		}
	}

	protected override void afterBattleWin(JSONNode responseObject)
	{
		// Auto is turned off before the base win handling runs.
		battleClearCloseAutoBattle();
		base.afterBattleWin(responseObject);
	}

	protected override void showResultPage(JSONNode responseObject, GameObject fromObj, bool isWin = true)
	{
		battleClearCloseAutoBattle();
		base.showResultPage(responseObject, fromObj, isWin);
	}

	/// <summary>
	/// Returns the first normal block in the chain, or null if the chain holds only specials or is
	/// empty.
	/// </summary>
	private Block findStackedNonSpecialBlock()
	{
		for (int i = 0; i < _stackBlock.Count; i++)
		{
			if (!_stackBlock[i].isSpecialBlock())
			{
				return _stackBlock[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Adds a block and refreshes everything that depends on the chain; FindLinkingType must run
	/// before displayAvailableBlocks because the display reads selectedBlockMode.
	/// </summary>
	private void pushToStack(Block b)
	{
		Push(b);
		groupDots.Show(_stackBlock);
		groupConnects.Show(_stackBlock);
		Coop_Linking(_stackBlock);
		FindLinkingType();
		displayAvailableBlocks();
	}

	/// <summary>
	/// Adds blocks to the chain without duplicates and without touchDown or redraw; used to gather
	/// areas for special block blasts.
	/// </summary>
	private void pushBlocksToStack(Block[] blocks)
	{
		foreach (Block clearBlock in blocks)
		{
			if (!_stackBlock.Contains(clearBlock))
			{
				_stackBlock.Add(clearBlock);
			}
		}
	}

	private void pushBlocksToStack(List<Block> blocks)
	{
		pushBlocksToStack(blocks.ToArray());
	}

	/// <summary>
	/// Returns the diagonal neighbour in the offset-column grid, or null off the board or on an
	/// empty tile. Directions 1 and 2 go to column x + 1, 3 and 4 to x - 1; 1 and 3 take the lower
	/// row, 2 and 4 the higher one. From even column (2, 3) direction 1 gives (3, 3) and 2 gives
	/// (3, 4); from odd column (3, 3) direction 1 gives (4, 2).
	/// </summary>
	private Block findCrossBlock(Block fromBlock, int direction)
	{
		int x = (int)fromBlock._posInBoard.x;
		int y = (int)fromBlock._posInBoard.y;
		if (direction == 1)
		{
			if (x + 1 < _tiles.GetLength(0))
			{
				if (x % 2 == 1)
				{
					if (y - 1 >= 0)
					{
						return _tiles[x + 1, y - 1];
					}
				}
				else
				{
					return _tiles[x + 1, y];
				}
			}
		}
		else if (direction == 2)
		{
			if (x + 1 < _tiles.GetLength(0))
			{
				if (x % 2 == 1)
				{
					return _tiles[x + 1, y];
				}
				else if (y + 1 < _tiles.GetLength(1))
				{
					return _tiles[x + 1, y + 1];
				}
			}
		}
		else if (direction == 3)
		{
			if (x - 1 >= 0)
			{
				if (x % 2 == 1)
				{
					if (y - 1 >= 0)
					{
						return _tiles[x - 1, y - 1];
					}
				}
				else
				{
					return _tiles[x - 1, y];
				}
			}
		}
		else if (direction == 4)
		{
			if (x - 1 >= 0)
			{
				if (x % 2 == 1)
				{
					return _tiles[x - 1, y];
				}
				else if (y + 1 < _tiles.GetLength(1))
				{
					return _tiles[x - 1, y + 1];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns early during a board press, a story or a guide lock. A tap on the pet whose skill
	/// alert is open, when no long press is active, closes that alert, or closes the detail popup
	/// and the alert together. Otherwise, in play or skill selection and not waiting for a coop
	/// skill, the tap opens the detail view or the skill alert.
	/// </summary>
	public override void onPetIconClicked(PetIconController_v2 petIcon)
	{
		if (_isTounchingBoard)
		{
			return;
		}

		if (StoryPlayer.isShow)
		{
			return;
		}

		if (isGuide && modeTutorialGuide.DisablePetIconClick)
		{
			return;
		}

		// _isLongPressedとskillAlert != nullの順序は大事
		if (!_isLongPressed && _skillAlert != null &&
			petIcon.PetData.SerialPetData.SerialId == _skillAlert._pet.PetData.SerialId)
		{
			// Without a detail popup, tapping the same pet just cancels its alert.
			if (_petBattleDetailPopup == null)
			{
				_skillAlert.OnClick_Cancel();
				return;
			}
			else if (_petBattleDetailPopup != null &&
				petIcon.PetData.SerialPetData.SerialId == _petBattleDetailPopup._pet.PetData.SerialId)
			{
				GameObject.Destroy(_petBattleDetailPopup.gameObject);
				if (_skillAlert != null &&
					petIcon.PetData.SerialPetData.SerialId == _skillAlert._pet.PetData.SerialId)
				{
					_skillAlert.OnClick_Cancel();
				}
				return;
			}
		}

		if (IsCoopBattle)
		{
			if (isKickedMe)
			{
				return;
			}
		}

		if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
		{
			return;
		}

		if (IsCoopBattle && coopWaitSkill)
		{
			return;
		}

		// The pet is found by serial id, so the icon's position in the list does not matter here.
		Pet pet = _playerPets.Find((p) => { return p.PetData.SerialId == petIcon.SerializedPetData.SerialId; });
		if (pet != null)
		{
			// With a detail popup open, or for an enemy pet, the tap is treated as a long press so
			// the popup shows that pet.
			if (_petBattleDetailPopup != null|| petIcon.PetData.is_enemy)
			{
				onPetIconLongpressed(petIcon);
			}
			else
			{
				ShowSkillAlert(pet);
			}
		}
	}

	public override void onPetIconLongpressed(PetIconController_v2 petIcon)
	{
		// petIcon.Tag is used as an index into _playerPets.
		onPetLongpressed(_playerPets[petIcon.Tag]);
	}

	/// <summary>
	/// Opens the skill alert and the detail popup for a pet. Besides the tap guards it also refuses
	/// during auto battle or while a coop skill is awaited.
	/// </summary>
	public override void onPetLongpressed(Pet pet)
	{
		if (_isTounchingBoard)
		{
			return;
		}

		if (StoryPlayer.isShow)
		{
			return;
		}

		if (isGuide && modeTutorialGuide.DisablePetIconClick)
		{
			return;
		}

		if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
		{
			return;
		}

		if (isAutoBattleMode || hasAutoBattleFlag)
		{
			return;
		}

		if (IsCoopBattle && coopWaitSkill)
		{
			return;
		}

		_isLongPressed = true;
		// Clearing the stored point keeps the release of this long press from also targeting an
		// enemy.
		_lastTouchPosOutsideBoard = Vector3.zero;

		GameObject go = GameObject.Find("SkillAlert");
		ShowSkillAlert(pet);
		if (_petBattleDetailPopup == null)
		{
			// The popup is created once and reused; later long presses only import another pet
			// into it.
			GameObject popup = (GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/PetBattleDetail/PetBattleDetailPopup")) as GameObject);
			popup.transform.parent = this._top_UI.transform;
			popup.transform.localPosition = new Vector3(0, 343, 0);
			popup.transform.localScale = Vector3.one;
			_petBattleDetailPopup = popup.GetComponent<PetBattleDetailPopup>();
			_petBattleDetailPopup.core = this;
			// Marks the popup as opened by the current press so updateTouchBoard does not close it
			// before release.
			infoPopupTouched = true;
		}
		_petBattleDetailPopup.ImportPet(pet, GetPetsSeat(pet._tag));
	}

	public void ShowBoardMask(bool show)
	{
		// Showing the mask also locks the buttons that could act during skill selection: in coop
		// the chat button is dimmed and its collider off; outside coop and guide the auto and pass
		// buttons are disabled. Hiding restores the same buttons.
		if (show)
		{
			_boardMask.gameObject.SetActive(true);
			if (IsCoopBattle)
			{
				if(ui.btnChat != null)
				{
					ui.btnChat.GetComponentInChildren<UISprite>().color = new Color32(30, 30, 30, 255);
					ui.btnChat.GetComponent<BoxCollider>().enabled = false;
				}
			}
			else if (!isGuide)
			{
				if (ui.btnAuto != null && ui.btnPass != null)
				{
					ui.btnAuto.Disable(true);
					ui.btnPass.Disable(true);
				}
			}
		}
		else
		{
			_boardMask.gameObject.SetActive(false);
			
			if(IsCoopBattle)
			{
				if(ui.btnChat != null)
				{
					ui.btnChat.GetComponentInChildren<UISprite>().color = Color.white;
					ui.btnChat.GetComponent<BoxCollider>().enabled = true;
				}
			}
			else if (!isGuide)
			{
				if (ui.btnAuto != null && ui.btnPass != null)
				{
					ui.btnAuto.Disable(false);
					ui.btnPass.Disable(false);
				}
			}
		}
	}

	/// <summary>
	/// Opens or refreshes the skill alert for a pet. It refuses outside play and skill selection,
	/// in auto, during a wave change or an open guild boss raid panel, and in wave 2 of the
	/// BattleMode_Guide991 guide for any pet other than the first one off cooldown. It enters
	/// GAME_SELECTING_SKILL, computes whether launching is allowed, creates the alert once with its
	/// callbacks, and then updates it and shows the board mask.
	/// </summary>
	public void ShowSkillAlert(Pet pet)
	{
		if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
		{
			return;
		}

		if (isAutoBattleMode || hasAutoBattleFlag)
		{
			return;
		}

		if (IsWaveMoving())
		{
			return;
		}

		if (IsGuildBoss)
		{
			if (modeGuildBoss.raidUi.isShow)
			{
				return;
			}
		}

		if (isGuide && Mode is BattleMode_Guide991 && (int)Mode.wave == 2)
		{
			Pet firstPet = null;
			foreach (Pet p in _playerPets)
			{
				if (p.GetSkillCD() <= 0)
				{
					firstPet = p;
					break;
				}
			}

			if (firstPet == null || firstPet != pet)
			{
				return;
			}
		}

		// 使用可能判定
		SkillInfo_v2 skill = pet.PetData.ActiveSkills.First(null);
		// A pet with no usable skill gets no alert; only a long press still switches to skill
		// selection so the detail popup can stay open.
		if (skill == null || skill.Properties == null || skill.Properties.Count <= 0)
		{
			if (_isLongPressed) changeGameState(GameState.GAME_SELECTING_SKILL);
			return;
		}

		changeGameState(GameState.GAME_SELECTING_SKILL);

		// Launch needs a player pet with a skill that has properties, no silence, paralysis or
		// sleep, and a finished cooldown; the alert still opens with launch disabled otherwise.
		bool isLaunch = true;
		isLaunch &= !pet.IsEnemy;
		isLaunch &= skill != null && skill.Properties != null && skill.Properties.Count > 0;
		isLaunch &= !pet.negative.Silenced;
		isLaunch &= !pet.negative.Paralysis;
		isLaunch &= !pet.negative.Sleep;
		isLaunch &= pet.PetData.ActiveSkills.Count > 0;
		isLaunch &= pet.GetSkillCD() <= 0;
		if (IsCoopBattle)
		{
			// In coop the player may launch only skills of pets they own.
			isLaunch &= coopOwnedPet.Contains(pet.PetData.SerialId);
		}
		bool[] checkList = new bool[skill.Properties.Count];
		for (int index = 0; index < skill.Properties.Count; index++)
		{
			SkillProperty_v2 prop = skill.Properties[index];

			checkList[index] = true;
			foreach (EffectProperty_v2 cond in prop.Conditions)
			{
			}
		}

		// Callbacks are attached only when the alert is created; later calls reuse it and change
		// only the pet, seat and launch flag below.
		if (_skillAlert == null)
		{
			GameObject popup = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SkillAlert"));
			popup.name = "SkillAlert";
			popup.transform.parent = _panel.transform.parent;
			popup.transform.localScale = Vector3.one;
			popup.transform.localPosition = Vector3.zero;
			_skillAlert = popup.GetComponent<SkillAlert>();
			_skillAlert._pet = pet;
			_skillAlert.disableLaunch = !isLaunch;
			// Launch: the alert object is destroyed here only when the detail popup exists, while
			// the field is cleared in both cases. The cast goes ahead only in play or skill
			// selection.
			_skillAlert.onLaunchConfirmed = delegate(Pet sender)
			{
				Pet aPet = _skillAlert._pet;
				if (_petBattleDetailPopup != null)
				{
					GameObject.Destroy(_skillAlert.gameObject);
				}
				_skillAlert = null;
				ShowBoardMask(false);
				if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
				{
					return;
				}

				// 乱数対戦
				if (IsCoopBattle)
				{
					// On the player's turn or a bot turn the skill is cast and announced, and the
					// host stops bot thinking first; otherwise peers are only told of the wish to
					// cast. coopWaitSkill then holds further input.
					if (coopIsMyTurn || coopIsBotTurn){
						if(isHost)
						{
							BotStopThink();
						}
						Coop_SkillCast(aPet.PetData.SerialId);
						PetSkillcast(aPet);
						coopWaitSkill = true;
					}
					else {
						Coop_SkillNotice(aPet.PetData.SerialId);
					}
				}
				else
				{
					PetSkillcast(aPet);
				}
				
				// 詳細ポップアップも閉じる
				if (_petBattleDetailPopup != null)
				{
					GameObject.Destroy(_petBattleDetailPopup.gameObject);
				}

				// ユーザーガイドでは詳細ポップアップも開かせない
				if (isGuide && Mode)
				{
					modeTutorialGuide.HideGuideSkill();
				}
			};
			_skillAlert.onLaunchCancelled = delegate(bool isCancelled)
			{
				if (_petBattleDetailPopup != null)
				{
					GameObject.Destroy(_petBattleDetailPopup.gameObject);
				}

				// Only a real cancel returns to play; otherwise the state is left to whoever
				// closed the alert.
				if (isCancelled) {
					changeGameState(GameState.GAME_PLAYING);
				}
				_skillAlert = null;
				if (isGuide)
				{
					showTapFingerForSkillUserGuide();
				}
				ShowBoardMask(false);
			};

			// In the BattleMode_Guide991 guide from wave 2 on, the guide points at the launch
			// button.
			if (isGuide && Mode is BattleMode_Guide991 && (int)Mode.wave >= 2)
			{
				modeTutorialGuide.GuideSkill(_skillAlert._launchBtn.gameObject.transform);
			}
		}

		if (_skillAlert != null)
		{
			_skillAlert._pet = pet;
			// Enemies have no seat and get -1; player pets map through GetPetsSeat.
			_skillAlert.seat = pet.IsEnemy ? -1 : GetPetsSeat(pet._tag);
			_skillAlert.disableLaunch = !isLaunch;
			_skillAlert.UpdateUI();
			ShowBoardMask(true);
		}
		else
		{
			ShowBoardMask(false);
		}
	}

	protected virtual int GetPetsSeat(int idx)
	{
		return idx;
	}

	protected override void petSkillPlay(Pet sender)
	{
		base.petSkillPlay(sender);
		if (!sender.IsEnemy && sender.PetData != null)
		{
			int cd = sender.GetSkillCD();
			var iconController = _petIconControllers[sender.PetData.SerialId];
			// After a skill the ready mask follows the new cooldown; a cooldown still at or below
			// zero also gets a PetIconBounce with hasSkill false, added on this object.
			iconController._petSkillReadyMask.gameObject.SetActive(cd <= 0);
			if (cd <= 0)
			{
				PetIconBounce pib = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
				pib.hasSkill = false;
			}
		}
	}

	/// <summary>
	/// God ball primary skill: play is re-enabled first. Without a god pet an alert is shown. In
	/// coop only the host acts, stopping bot thinking, casting on its own turn or sending a notice
	/// otherwise, then waiting; outside coop the skill plays at once.
	/// </summary>
	public virtual void OnTriggerPrimarySkill(StrategyBall _b) {
		_canPlay = true;
		if (_godPet == null)
		{
			PopupAlert.ShowAlertMessage("通關主線關卡第三節後開放",  2f, "ff0000", 10002, false);
			return;
		}
		if (godball.isPrimaryActive)
		{
			if (IsCoopBattle)
			{
				if(isHost)
				{
					BotStopThink();

					if(coopIsMyTurn){
						Coop_GodCast(true);
						godPetSkillPlay(_godPet);
					}else{
						Coop_GodNotice(true);
					}

					coopWaitSkill = true;
				}
			}
			else
			{
				godPetSkillPlay(_godPet);
			}
		}
	}

	public virtual void OnTapStrategyBall(StrategyBall _b) {
        if (!isGuide)
        {
			if (_godPet == null)
			{
				PopupAlert.ShowAlertMessage("通關主線關卡第三節後開放", 2f, "ff0000", 10002, false);
				return;
			}

            // Board play is disabled while the god ball is tapped; OnTriggerPrimarySkill or
            // OnCancelTriggerStrategyBall enable it again.
            _canPlay = false;
        }
        else
        {
            _canPlay = false;
        }
		
	}


	public virtual void OnCancelTriggerStrategyBall(StrategyBall _b) {
		_canPlay = true;
	}

	/// <summary>
	/// The god ball can be selected only in play. Outside coop, and for the host on its own turn,
	/// the chain must be empty; other players in coop cannot select it.
	/// </summary>
	public virtual bool StragteyballCanSelect(StrategyBall _b) {
		if (_gameState == GameState.GAME_PLAYING) {
			if (IsCoopBattle)
			{
				if(isHost){
					if(coopIsMyTurn){
						return (_stackBlock == null || _stackBlock.Count == 0);
					}else{
						// SPはホストに依存しない。
						return true;
					}
				}else{
					return false;
				}
			}
			else
			{
				return (_stackBlock == null || _stackBlock.Count == 0);
			}
		}
		return false;
	}

	/// <summary>
	/// Updates block highlights only under BattleMode_LinkGame, by the current selectedBlockMode;
	/// unknown modes fall to DisplayAll.
	/// </summary>
	internal protected override void displayAvailableBlocks()
	{
		if (Mode is BattleMode_LinkGame)
		{
			switch (selectedBlockMode)
			{
				default:
				case BlockAvailableMode.DisplayAll:
					DisplayAllBlocks();
					break;

				case BlockAvailableMode.Connecting:
					DisplayAllBlocks(true);
					break;

				case BlockAvailableMode.SwapOnly:
					DisplaySwapBlocks();
					break;

				case BlockAvailableMode.StackedOnly:
					DisplayStackedBlocks();
					DisplayTriggeredBlocks();
					break;

				// because called from targeted skill providers
				case BlockAvailableMode.TriggeredOnly:
					DisplayTriggeredBlocks();
					break;
			}
		}
	}

	/// <summary>
	/// Sets every tile's enabled look. All are off during a wave change or work states; otherwise
	/// the mode decides, and in coop only on the player's own non-bot turn. When connecting, enemy
	/// specials are off, specials of another group are off unless they are heal blocks allowed by
	/// config, and base blocks must match the chain color.
	/// </summary>
	private void DisplayAllBlocks(bool isConnecting = false)
	{
		var isWaveMoving = IsWaveMoving();
		Block block;
		for (int x = 0; x < _tiles.GetLength(0); x++)
		{
			for (int y = 0; y < _tiles.GetLength(1); y++)
			{
				block = _tiles[x, y];
				if (block != null)
				{
					bool isEnabled = true;
					isEnabled &= !isWaveMoving;

					if (_gameState == GameState.GAME_WORK || _gameState == GameState.GAME_WORKING)
					{
						isEnabled = false;
					}

					if (isEnabled)
					{
						isEnabled &= modeLinkGame.BlockAvailable(block);
						if (IsCoopBattle)
						{
							isEnabled &= coopIsMyTurn;
							isEnabled &= !coopIsBotTurn;
						}

						if (isConnecting)
						{
							if (block.isSpecialBlock())
							{
								isEnabled &= !block.isEnemyBlock();
								if (_currentSpecialBlockGroup != BlockItemGroup.SBG_UNKNOWN && 
								    _currentSpecialBlockGroup != block._specialBlockGroup) {
									if (block.isHeal()) {
										isEnabled &= Config.healBlockContinueLinks;
									}
									else {
										isEnabled = false;
									}
								}
							}
							else
							{
								if (selectedBlockMode != BlockAvailableMode.DisplayAll)
								{
									isEnabled &= block._type == (int)selectedBlockType;
								}
							}
						}
					}
					
					block.setEnabled(isEnabled);
				}
			}
		}
	}

	/// <summary>
	/// In swap mode only blocks with a visible editing indicator are lit; in coop, when another
	/// player is swapping, every block is dimmed.
	/// </summary>
	private void DisplaySwapBlocks()
	{
		Block block;
		for (int x = 0; x < _tiles.GetLength(0); x++)
		{
			for (int y = 0; y < _tiles.GetLength(1); y++)
			{
				block = _tiles[x, y];
				if (block != null)
				{
					bool isEnabled = true;

					if (IsCoopBattle)
					{
						if (coopIsMySwap)
						{
							isEnabled &= block.EditingIndicator.gameObject.activeInHierarchy;
						}
						else
						{
							isEnabled = false;
						}
					}
					else
					{
						isEnabled &= block.EditingIndicator.gameObject.activeInHierarchy;
					}

					block.setEnabled(isEnabled);
				}
			}
		}
	}

	/// <summary>
	/// Enables only the chained blocks and leaves the others as they were; in coop off the player's
	/// own turn nothing is changed.
	/// </summary>
	private void DisplayStackedBlocks()
	{
		if (IsCoopBattle && !coopIsMyTurn)
		{
			return;
		}

		foreach (Block block in _stackBlock)
		{
			if (block != null)
			{
				block.setEnabled(true);
			}
		}
	}

	/// <summary>
	/// Re-enables every armed special block waiting in _triggerredSpecialBlocks.
	/// </summary>
	private void DisplayTriggeredBlocks()
	{
		for (int i = 0; i < _triggerredSpecialBlocks.Count; i++)
		{
			Block block = _triggerredSpecialBlocks[i];
			if (block != null)
			{
				block.setEnabled(true);
			}
		}
	}

	/// <summary>
	/// Creates the block entering column x at the top row. Codes above 200 make that special type,
	/// and queued specials in _pushingNewSpeialBlocks are used next; anything else is a base color.
	/// With checkEmpty set and the top cell filled it returns null. The new block starts invisible,
	/// disabled, marked as first drop, with a reset stack state.
	/// </summary>
	protected override Block pushNewItem(int r, int x, bool checkEmpty = true)
	{
		// Codes below zero or past the base prefabs up to 200 fall back to color 0; with four base
		// prefabs, r = 7 and r = -1 both become 0, while r = 205 is made as special type 205.
		if (r < 0 || (r >= _blocksPrefab.Length && r <= 200))
		{
			r = 0;
		}

		if (checkEmpty && _tiles[x, 0] != null)
		{
			return null;
		}

		int useTurn = MoveGetCount();
		GameObject go = null;
		Block block = null;
		if (r > 200)
		{
			go = pushNewSpecialBlockObjectForType((BlockType)r, BlockItemGroup.SBG_UNKNOWN);
			go.transform.localPosition = blocks.GetStartPosition(x);
		}
		else if (_pushingNewSpeialBlocks.Count > 0)
		{
			BlockType type = _pushingNewSpeialBlocks[0];
			go = pushNewSpecialBlockObjectForType(type, BlockItemGroup.SBG_UNKNOWN);
			go.transform.localPosition = blocks.GetStartPosition(x);
			// The queue is consumed from the front, one special per new block.
			_pushingNewSpeialBlocks.RemoveAt(0);
		}

		if (go != null)
		{
			block = go.GetComponent<Block>();
			block.setEnabled(false);
			_tiles[x, 0] = block;
		}
		else if (block == null)
		{
			block = base.pushNewItem(r, x, checkEmpty);
		}

		block.firstDrop = true;
		block._sprite = block.GetComponent<UISprite>();
		// Alpha 0 keeps the new block hidden until its drop animation makes it visible.
		block._sprite.alpha = 0.0f;
		block._sprite.depth = 1;
		block.StackReset();

		return block;
	}

	/// <summary>
	/// Destroys one block with the link rules. Indestructible blocks are skipped, enemy blocks lose
	/// a destruction level and locked blocks hit their lock instead. Heal specials add healing and
	/// are removed; other specials except multicolor are armed for comboDestroy instead of removed;
	/// everything else goes to the base.
	/// </summary>
	protected override void destroyBlock(Block b)
	{
		if (!b.CanDestroy)
		{
			return;
		}

		if (b._type == ((int)BlockType.ENEMY))
		{
			(b as EnemyBlock).DecreaseDestructionLevel();
			// Clearing isStacked lets a surviving enemy block be gathered again by a later blast.
			b.isStacked = false;
			return;
		}

		BlockAppendage appendage = blocks.appendage;
		BlockLock locker = appendage.GetLocker(b);
		if (locker != null)
		{
			locker.Hit();
			return;
		}

		if (b.isSpecialBlock() && b._type != (int)BlockType.MATCHED_MULTI_COLOR)
		{
			if (b.isHeal())
			{
				float healPoint = 0f;
				// Healing is the sum of every player pet's GetRHP times the block's level
				// multiplier; pets giving 100 and 50 yield 150 times Config.blockHeal2Multiple for
				// a level 2 heal block. It is only stored here and applied after the combo ends.
				foreach (Pet pet in _playerPets)
				{
					healPoint += pet.GetRHP();
				}

				if (b.isHeal1())
				{
					healPoint *= Config.blockHeal1Multiple;
				}
				if (b.isHeal2())
				{
					healPoint *= Config.blockHeal2Multiple;
				}
				if (b.isHeal3())
				{
					healPoint *= Config.blockHeal3Multiple;
				}

				_healingPoint.Value = (float)_healingPoint + healPoint;
				base.destroyBlock(b);
			}
			else
			{
				// The armed block stays on the board with its ready look until comboDestroy
				// handles it.
				b.isTriggerred = true;
				b.BoomReady(true);
				_triggerredSpecialBlocks.Add(b);
			}
		}
		else
		{
			base.destroyBlock(b);
		}
	}

	/// <summary>
	/// Runs one cascade step. It empties the chain, then returns false when no armed special exists
	/// or the game ended. Otherwise each armed special gathers its area into _stackBlock, plays its
	/// effect and starts destroyComobBlocks, the list is emptied, combo rises, buffs are told with
	/// the second argument true, and normal-mode combo missions are marked. It returns true to
	/// signal that destruction is running.
	/// </summary>
	protected override bool comboDestroy()
	{
		_stackBlock.Clear();

		if (_triggerredSpecialBlocks.Count == 0 || _gameEnd)
		{
			FindLinkingType();
			return false;
		}

		// The combo counter fades itself out unless skill_114 is positive.
		_combo.selfFadeout = (skill_114 <= 0);

		int useTurn = MoveGetCount();

		for (int i = 0; i < _triggerredSpecialBlocks.Count; i++)
		{
			Block block = _triggerredSpecialBlocks[i];
			// Only the last armed block asks for a refill, so several blasts in one step lead to
			// one refill.
			bool callRefillAfterDelay = (i == (_triggerredSpecialBlocks.Count - 1));
			string id = block.id.ToString();
			List<Block> blockList = new List<Block>();
			// normal crush
			if (block._type == (int)BlockType.SPECIAL_BLOCK_1LINE ||
				block._type == (int)BlockType.SPECIAL_BLOCK_2LINES)
			{
				// One- and two-line blocks use the fixed diagonal tables in HardCodeDestroyLine.
				this.HardCodeDestroyLine(block, callRefillAfterDelay);
			}
			else if (block._type == (int)BlockType.SPECIAL_BLOCK_MOVE3LINES)
			{
				// Clears three whole columns centred on the block; a column outside the board
				// gives an empty list, and line effects are placed at row 2 of each column.
				pushBlocksToStack(findBlocksInLine((int)block._posInBoard.x, false));
				pushBlocksToStack(findBlocksInLine((int)block._posInBoard.x - 1, false));
				pushBlocksToStack(findBlocksInLine((int)block._posInBoard.x + 1, false));
				StartCoroutine(lineDestroyEffect(block._posInBoard, 0, 5));
				StartCoroutine(lineDestroyEffect(new Vector2(block._posInBoard.x - 1, 2), 0, 5));
				StartCoroutine(lineDestroyEffect(new Vector2(block._posInBoard.x + 1, 2), 0, 5));
				StartCoroutine(destroyComobBlocks(block, callRefillAfterDelay));
			}
			else if (block.isThunder())
			{
				BattleMode_LinkGame modeLinkGame = Mode as BattleMode_LinkGame;
				// The link mode chooses the thunder targets; they are added to the chain without
				// duplicates after the bolt effect starts.
				List<Block> thunderBlocks = modeLinkGame.DestroyThunder(block);
				StartCoroutine(thunderDestroyEffect(thunderBlocks, block));
				addNonDuplicatedBlockListToList(_stackBlock, thunderBlocks);
				StartCoroutine(destroyComobBlocks(block, callRefillAfterDelay));
			}
			// normal bomb
			else if (block._type == (int)BlockType.SPECIAL_BLOCK_BOMB1)
			{
				// A level 1 bomb clears one ring of six neighbours; the level 3 bomb below clears
				// two rings with the larger effect.
				findAndAddBlocksInExpostionSize(block, 1);
				StartCoroutine(bombDestroyEffect(1, block));
				StartCoroutine(destroyComobBlocks(block, callRefillAfterDelay));
			}
			else if (block._type == (int)BlockType.SPECIAL_BLOCK_BOMB1_X)
			{
				// BOMB1_X also clears the three columns around the block, with one explosion
				// effect per gathered block.
				List<Block> list = new List<Block>();
				list.AddRange(findBlocksInLine((int)block._posInBoard.x, false));
				list.AddRange(findBlocksInLine((int)block._posInBoard.x - 1, false));
				list.AddRange(findBlocksInLine((int)block._posInBoard.x + 1, false));
				pushBlocksToStack(list);
				StartCoroutine(xCrossDestroyEffect(list, block));
				StartCoroutine(destroyComobBlocks(block, callRefillAfterDelay));
			}
			else if (block._type == (int)BlockType.SPECIAL_BLOCK_BOMB3)
			{
				findAndAddBlocksInExpostionSize(block, 2);
				StartCoroutine(bombDestroyEffect(3, block));
				StartCoroutine(destroyComobBlocks(block, callRefillAfterDelay));
			}

			// Entries are nulled during the loop and removed afterwards so the indexes stay stable
			// while iterating.
			_triggerredSpecialBlocks[i] = null;
		}

		_triggerredSpecialBlocks.RemoveAll((Block x) => { return x == null; });

		Mode.combo++;
		_combo.Add(1);
		foreach (Pet pet in GetTeam(true, true, true))
		{
			foreach (var buff in pet.GetAllBuffs<Status_Buff>(true, true))
			{
				buff.LetsDestroyBlocks(this._stackBlock, true);
			}
		}

		foreach (var buff in this.GetAllBlockDestroyBuffs())
		{
			buff.LetsDestroyBlocks(this._stackBlock, true);
		}
		if (Mode is BattleMode_Normal)
		{
			int combo = (int)Mode.combo;
			MissionNormal marker = modeNormal.missionMarker;
			// Missions for combos of 3, 5 and 10 are set once reached and stay set.
			marker.mission7 |= (combo >= 3);
			marker.mission8 |= (combo >= 5);
			marker.mission9 |= (combo >= 10);
		}
		return true;
	}

	/// <summary>
	/// Fills the chain for line blocks from fixed per-cell tables. A one-line block clears one
	/// diagonal of its cell and a two-line block two crossing diagonals, each with an effect from
	/// start cell to end cell whose last number is the tile count. Cells that are empty or already
	/// armed are skipped; duplicates are removed by pushBlocksToStack.
	/// </summary>
	private void HardCodeDestroyLine(Block triggerredSpecialBlock, bool callRefill = true)
	{
		List<Block> hits = new List<Block>();
		Action<int, int> AddBlockAt = (x, y) =>
		{
			Block item = _tiles[x, y];
			if (item != null && !item.isTriggerred)
			{
				hits.Add(item);
			}
		};

		if (triggerredSpecialBlock._type == (int)BlockType.SPECIAL_BLOCK_1LINE)
		{
			int x = (int)triggerredSpecialBlock._posInBoard.x;
			int y = (int)triggerredSpecialBlock._posInBoard.y;
			// For example a one-line block at x 3, y 2 clears (0,0), (1,1), (2,1), (3,2), (4,2),
			// (5,3) and (6,3), one row every two columns, with a 7-tile claw from (0,0) to (6,3).
			switch (x)
			{
				case 0:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
					}
					break;
				case 1:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
					}
					break;
				case 2:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
							AddBlockAt(2, 4);
							AddBlockAt(3, 4);
							AddBlockAt(4, 3);
							AddBlockAt(5, 3);
							AddBlockAt(6, 2);
							break;
					}
					break;
				case 3:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
							AddBlockAt(3, 0);
							AddBlockAt(4, 0);
							AddBlockAt(5, 1);
							AddBlockAt(6, 1);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
							AddBlockAt(0, 2);
							AddBlockAt(1, 3);
							AddBlockAt(2, 3);
							AddBlockAt(3, 4);
							AddBlockAt(4, 4);
							break;
					}
					break;
				case 4:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
							AddBlockAt(0, 2);
							AddBlockAt(1, 3);
							AddBlockAt(2, 3);
							AddBlockAt(3, 4);
							AddBlockAt(4, 4);
							break;
					}
					break;
				case 5:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
					}
					break;
				case 6:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
					}
					break;
			}
		}
		else if (triggerredSpecialBlock._type == (int)BlockType.SPECIAL_BLOCK_2LINES)
		{
			// The two-line tables list two diagonals; where they share a cell it is listed twice,
			// which the duplicate check in pushBlocksToStack absorbs.
			int x = (int)triggerredSpecialBlock._posInBoard.x;
			int y = (int)triggerredSpecialBlock._posInBoard.y;
			switch (x)
			{
				case 0:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							StartCoroutine(lineDestroyEffect(0, 0, 1, 0, 2));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							AddBlockAt(0, 0);
							AddBlockAt(1, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							AddBlockAt(0, 1);
							AddBlockAt(1, 1);
							AddBlockAt(2, 0);
							AddBlockAt(3, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(0, 2);
							AddBlockAt(1, 3);
							AddBlockAt(2, 3);
							AddBlockAt(3, 4);
							AddBlockAt(4, 4);
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 3, 2, 4, 3));
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 3);
							AddBlockAt(1, 4);
							AddBlockAt(2, 4);
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
					}
					break;
				case 1:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							StartCoroutine(lineDestroyEffect(0, 0, 1, 0, 2));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							AddBlockAt(0, 0);
							AddBlockAt(1, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							AddBlockAt(0, 1);
							AddBlockAt(1, 1);
							AddBlockAt(2, 0);
							AddBlockAt(3, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 2);
							AddBlockAt(1, 3);
							AddBlockAt(2, 3);
							AddBlockAt(3, 4);
							AddBlockAt(4, 4);
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 3, 2, 4, 3));
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 3);
							AddBlockAt(1, 4);
							AddBlockAt(2, 4);
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
					}
					break;
				case 2:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							AddBlockAt(0, 1);
							AddBlockAt(1, 1);
							AddBlockAt(2, 0);
							AddBlockAt(3, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 2);
							AddBlockAt(1, 3);
							AddBlockAt(2, 3);
							AddBlockAt(3, 4);
							AddBlockAt(4, 4);
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 3, 2, 4, 3));
							StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
							AddBlockAt(0, 3);
							AddBlockAt(1, 4);
							AddBlockAt(2, 4);
							AddBlockAt(2, 4);
							AddBlockAt(3, 4);
							AddBlockAt(4, 3);
							AddBlockAt(5, 3);
							AddBlockAt(6, 2);
							break;
					}
					break;
				case 3:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
							StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
							AddBlockAt(3, 0);
							AddBlockAt(4, 0);
							AddBlockAt(5, 1);
							AddBlockAt(6, 1);
							AddBlockAt(0, 1);
							AddBlockAt(1, 1);
							AddBlockAt(2, 0);
							AddBlockAt(3, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
							StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
							AddBlockAt(0, 2);
							AddBlockAt(1, 3);
							AddBlockAt(2, 3);
							AddBlockAt(3, 4);
							AddBlockAt(4, 4);
							AddBlockAt(2, 4);
							AddBlockAt(3, 4);
							AddBlockAt(4, 3);
							AddBlockAt(5, 3);
							AddBlockAt(6, 2);
							break;
					}
					break;
				case 4:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(3, 0);
							AddBlockAt(4, 0);
							AddBlockAt(5, 1);
							AddBlockAt(6, 1);
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							AddBlockAt(2, 4);
							AddBlockAt(3, 4);
							AddBlockAt(4, 3);
							AddBlockAt(5, 3);
							AddBlockAt(6, 2);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
							StartCoroutine(lineDestroyEffect(4, 4, 6, 3, 3));
							AddBlockAt(0, 2);
							AddBlockAt(1, 3);
							AddBlockAt(2, 3);
							AddBlockAt(3, 4);
							AddBlockAt(4, 4);
							AddBlockAt(4, 4);
							AddBlockAt(5, 4);
							AddBlockAt(6, 3);
							break;
					}
					break;
				case 5:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(5, 0, 6, 0, 2));
							StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
							AddBlockAt(5, 0);
							AddBlockAt(6, 0);
							AddBlockAt(0, 2);
							AddBlockAt(1, 2);
							AddBlockAt(2, 1);
							AddBlockAt(3, 1);
							AddBlockAt(4, 0);
							AddBlockAt(5, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(3, 0);
							AddBlockAt(4, 0);
							AddBlockAt(5, 1);
							AddBlockAt(6, 1);
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							AddBlockAt(2, 4);
							AddBlockAt(3, 4);
							AddBlockAt(4, 3);
							AddBlockAt(5, 3);
							AddBlockAt(6, 2);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							StartCoroutine(lineDestroyEffect(4, 4, 6, 3, 3));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							AddBlockAt(4, 4);
							AddBlockAt(5, 4);
							AddBlockAt(6, 3);
							break;
					}
					break;
				case 6:
					switch (y)
					{
						case 0:
							StartCoroutine(lineDestroyEffect(5, 0, 6, 0, 2));
							StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
							AddBlockAt(5, 0);
							AddBlockAt(6, 0);
							AddBlockAt(0, 3);
							AddBlockAt(1, 3);
							AddBlockAt(2, 2);
							AddBlockAt(3, 2);
							AddBlockAt(4, 1);
							AddBlockAt(5, 1);
							AddBlockAt(6, 0);
							break;
						case 1:
							StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
							StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
							AddBlockAt(3, 0);
							AddBlockAt(4, 0);
							AddBlockAt(5, 1);
							AddBlockAt(6, 1);
							AddBlockAt(0, 4);
							AddBlockAt(1, 4);
							AddBlockAt(2, 3);
							AddBlockAt(3, 3);
							AddBlockAt(4, 2);
							AddBlockAt(5, 2);
							AddBlockAt(6, 1);
							break;
						case 2:
							StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
							StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
							AddBlockAt(1, 0);
							AddBlockAt(2, 0);
							AddBlockAt(3, 1);
							AddBlockAt(4, 1);
							AddBlockAt(5, 2);
							AddBlockAt(6, 2);
							AddBlockAt(2, 4);
							AddBlockAt(3, 4);
							AddBlockAt(4, 3);
							AddBlockAt(5, 3);
							AddBlockAt(6, 2);
							break;
						case 3:
							StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
							StartCoroutine(lineDestroyEffect(4, 4, 6, 3, 3));
							AddBlockAt(0, 0);
							AddBlockAt(1, 1);
							AddBlockAt(2, 1);
							AddBlockAt(3, 2);
							AddBlockAt(4, 2);
							AddBlockAt(5, 3);
							AddBlockAt(6, 3);
							AddBlockAt(4, 4);
							AddBlockAt(5, 4);
							AddBlockAt(6, 3);
							break;
						case 4:
							StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
							AddBlockAt(0, 1);
							AddBlockAt(1, 2);
							AddBlockAt(2, 2);
							AddBlockAt(3, 3);
							AddBlockAt(4, 3);
							AddBlockAt(5, 4);
							AddBlockAt(6, 4);
							break;
					}
					break;
			}
		}
		
		// The triggering block is destroyed by destroyComobBlocks along with the gathered hits.
		pushBlocksToStack(hits);
		StartCoroutine(destroyComobBlocks(triggerredSpecialBlock, callRefill));
	}

	/// <summary>
	/// With ori true it scans row line across 7 columns; otherwise column line across 5 rows.
	/// Out-of-range lines give an empty list. Armed or already stacked blocks are skipped, and
	/// gathered blocks are marked isStacked so overlapping scans, such as neighbouring columns, do
	/// not collect a block twice.
	/// </summary>
	private List<Block> findBlocksInLine(int line, bool ori)
	{
		List<Block> list = new List<Block>();
		if (ori)
		{
			if (line >= 0 && line < 5)
			{
				for (int i = 0; i < 7; i++)
				{
					Block item = _tiles[i, line];
					if (item != null && !item.isTriggerred && !item.isStacked)
					{
						item.isStacked = true;
						list.Add(item);
					}
				}
			}
		}
		else
		{
			if (line >= 0 && line < 7)
			{
				for (int i = 0; i < 5; i++)
				{
					Block item = _tiles[line, i];
					if (item && !item.isTriggerred && !item.isStacked)
					{
						item.isStacked = true;
						list.Add(item);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Walks each of the four diagonal directions from the block until findCrossBlock returns null
	/// at the edge or an empty tile, collecting blocks that are not armed.
	/// </summary>
	private List<Block> findBlocksInXCross(Block speicalBlock)
	{
		List<Block> list = new List<Block>();
		Block block = speicalBlock;
		while ((block = findCrossBlock(block, 1)) != null)
		{
			if (!block.isTriggerred)
			{
				list.Add(block);
			}
		}
		block = speicalBlock;
		while ((block = findCrossBlock(block, 2)) != null)
		{
			if (!block.isTriggerred)
			{
				list.Add(block);
			}
		}
		block = speicalBlock;
		while ((block = findCrossBlock(block, 3)) != null)
		{
			if (!block.isTriggerred)
			{
				list.Add(block);
			}
		}
		block = speicalBlock;
		while ((block = findCrossBlock(block, 4)) != null)
		{
			if (!block.isTriggerred)
			{
				list.Add(block);
			}
		}
		return list;
	}

	/// <summary>
	/// Chooses thunder targets. Specials within radius 2 for THUNDER1, or 3 otherwise, are found
	/// with heal blocks excluded from the nearest ring, and all but the first are dropped from the
	/// list and from the chain. The rest of count is filled from blocks.GetBasic: with count 5 and
	/// two specials found, one special is kept and four basics are added.
	/// </summary>
	public List<Block> findBlocksByThunderDestroy(Block triggerredBlock, int count)
	{
		List<Block> targetedBlocks = new List<Block>();

		if (triggerredBlock._type == (int)BlockType.SPECIAL_BLOCK_THUNDER1)
		{
			targetedBlocks.AddRange(findSpecialBlocksInExpostionSize(triggerredBlock, 2, BlockItemGroup.SBG_HEAL));
		}
		else
		{
			targetedBlocks.AddRange(findSpecialBlocksInExpostionSize(triggerredBlock, 3, BlockItemGroup.SBG_HEAL));
		}

		// findSpecialBlocksInExpostionSize already put every found special into _stackBlock, so
		// each extra is removed there too.
		if (targetedBlocks.Count > 1)
		{
			for (int i = targetedBlocks.Count; i > 1; i--)
			{
				Block lastBlock = targetedBlocks[i - 1];
				targetedBlocks.Remove(lastBlock);
				_stackBlock.Remove(lastBlock);
			}
		}

		targetedBlocks.AddRange(blocks.GetBasic(count - targetedBlocks.Count, true));

		return targetedBlocks;
	}

	/// <summary>
	/// Returns special blocks around centerBlock and adds each to _stackBlock. Neighbours are the
	/// six cells of the offset grid: left, right, above, below, and two diagonals on the row y + 1
	/// for even columns or y - 1 for odd ones. Centre (2,2) gives (3,2), (2,3), (1,2), (2,1), (3,3)
	/// and (1,3); centre (3,2) gives the diagonals (4,1) and (2,1).
	/// </summary>
	private List<Block> findSpecialBlocksInExpostionSize(Block centerBlock, int size, BlockItemGroup exclusiveGroup = BlockItemGroup.SBG_UNKNOWN)
	{
		Vector2 pos = centerBlock._posInBoard;
		List<Block> list1 = new List<Block>();
		List<Block> list2 = new List<Block>();
		if (size >= 1)
		{
			if (pos.x + 1 < 7)
			{
				Block block = _tiles[(int)pos.x + 1, (int)pos.y];
				if (block != null)
				{
					list1.Add(block);
					if (block.isSpecialBlock())
					{
						// exclusiveGroup leaves out blocks of that group; only the first ring uses
						// it, since the recursion below passes SBG_UNKNOWN.
						if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || block._specialBlockGroup != exclusiveGroup)
						{
							addNonDuplicatedBlockToList(ref list2, block);
							addNonDuplicatedBlockToList(ref _stackBlock, block);
						}
					}
				}
			}
			if (pos.y + 1 < 5)
			{
				Block block = _tiles[(int)pos.x, (int)pos.y + 1];
				if (block != null)
				{
					list1.Add(block);
					if (block.isSpecialBlock())
					{
						if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || block._specialBlockGroup != exclusiveGroup)
						{
							addNonDuplicatedBlockToList(ref list2, block);
							addNonDuplicatedBlockToList(ref _stackBlock, block);
						}
					}
				}
			}
			if (pos.x - 1 >= 0)
			{
				Block block = _tiles[(int)pos.x - 1, (int)pos.y];
				if (block != null)
				{
					list1.Add(block);
					if (block.isSpecialBlock())
					{
						if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || block._specialBlockGroup != exclusiveGroup)
						{
							addNonDuplicatedBlockToList(ref list2, block);
							addNonDuplicatedBlockToList(ref _stackBlock, block);
						}
					}
				}
			}
			if (pos.y - 1 >= 0)
			{
				Block block = _tiles[(int)pos.x, (int)pos.y - 1];
				if (block != null)
				{
					list1.Add(block);
					if (block.isSpecialBlock())
					{
						if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || block._specialBlockGroup != exclusiveGroup)
						{
							addNonDuplicatedBlockToList(ref list2, block);
							addNonDuplicatedBlockToList(ref _stackBlock, block);
						}
					}
				}
			}
			int y = 0;
			// pos.x is even
			if (pos.x % 2 == 0)
			{
				y = (int)pos.y + 1;
			}
			else
			{
				y = (int)pos.y - 1;
			}
			if (y >= 0 && y < 5)
			{
				if (pos.x + 1 < 7)
				{
					Block block = _tiles[(int)pos.x + 1, y];
					if (block != null)
					{
						list1.Add(block);
						if (block.isSpecialBlock())
						{
							if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || block._specialBlockGroup != exclusiveGroup)
							{
								addNonDuplicatedBlockToList(ref list2, block);
								addNonDuplicatedBlockToList(ref _stackBlock, block);
							}
						}
					}
				}
				if (pos.x - 1 >= 0)
				{
					Block block = _tiles[(int)pos.x - 1, y];
					if (block != null)
					{
						list1.Add(block);
						if (block.isSpecialBlock())
						{
							if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || block._specialBlockGroup != exclusiveGroup)
							{
								addNonDuplicatedBlockToList(ref list2, block);
								addNonDuplicatedBlockToList(ref _stackBlock, block);
							}
						}
					}
				}
			}

			// Every neighbour, special or not, is expanded with size - 1, so size 2 covers two
			// rings; blocks already in _stackBlock are not added again.
			foreach (Block block in list1)
			{
				list2.AddRange(findSpecialBlocksInExpostionSize(block, size - 1, BlockItemGroup.SBG_UNKNOWN));
			}
		}
		return list2;
	}

	/// <summary>
	/// Like findSpecialBlocksInExpostionSize, but adds every neighbour tile to _stackBlock instead
	/// of only specials, then recurses with size - 1. The centre block is not added;
	/// destroyComobBlocks destroys it on its own.
	/// </summary>
	private void findAndAddBlocksInExpostionSize(Block speicalBlock, int size)
	{
		Vector2 pos = speicalBlock._posInBoard;
		List<Block> list = new List<Block>();
		if (size >= 1)
		{
			if (pos.x + 1 < 7)
			{
				Block block = _tiles[(int)pos.x + 1, (int)pos.y];
				list.Add(block);
				addNonDuplicatedBlockToList(ref _stackBlock, block);
			}
			if (pos.y + 1 < 5)
			{
				Block block = _tiles[(int)pos.x, (int)pos.y + 1];
				list.Add(block);
				addNonDuplicatedBlockToList(ref _stackBlock, block);
			}
			if (pos.x - 1 >= 0)
			{
				Block block = _tiles[(int)pos.x - 1, (int)pos.y];
				list.Add(block);
				addNonDuplicatedBlockToList(ref _stackBlock, block);
			}
			if (pos.y - 1 >= 0)
			{
				Block block = _tiles[(int)pos.x, (int)pos.y - 1];
				list.Add(block);
				addNonDuplicatedBlockToList(ref _stackBlock, block);
			}
			int y = 0;
			if (pos.x % 2 == 0)
			{
				y = (int)pos.y + 1;
			}
			else
			{
				y = (int)pos.y - 1;
			}
			if (y >= 0 && y < 5)
			{
				if (pos.x + 1 < 7)
				{
					Block block = _tiles[(int)pos.x + 1, y];
					list.Add(block);
					addNonDuplicatedBlockToList(ref _stackBlock, block);
				}
				if (pos.x - 1 >= 0)
				{
					Block block = _tiles[(int)pos.x - 1, y];
					list.Add(block);
					addNonDuplicatedBlockToList(ref _stackBlock, block);
				}
			}
			foreach (Block value in list)
			{
				findAndAddBlocksInExpostionSize(value, size - 1);
			}
		}
	}

	/// <summary>
	/// Adds each item to list with the same duplicate rules as addNonDuplicatedBlockToList.
	/// </summary>
	private void addNonDuplicatedBlockListToList(List<Block> list, List<Block> itemlist)
	{
		foreach (Block item in itemlist)
		{
			addNonDuplicatedBlockToList(ref list, item);
		}
	}

	/// <summary>
	/// Returns false only when it added the item. It returns true without adding when the item is
	/// already in _stackBlock, even when list is another list, when it is armed, or when list
	/// already holds it.
	/// </summary>
	private bool addNonDuplicatedBlockToList(ref List<Block> list, Block item)
	{
		if (_stackBlock.Contains(item))
		{
			return true;
		}

		if (!item.isTriggerred && !list.Contains(item))
		{
			list.Add(item);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Destroys one armed block and the gathered chain. From combo 2 the counter is shown if
	/// hidden; after 0.1 seconds only the chain and this block are lit, and after 0.15 seconds more
	/// the block is removed and destroyBlocks runs on the chain before it is emptied.
	/// </summary>
	private IEnumerator destroyComobBlocks(Block triggerredSpecialBlock, bool callRefill = true)
	{
		int cc = (int)Mode.combo;
		if (cc >= 2 && !_combo.gameObject.activeSelf){
			_combo.Show(cc);
		}
		yield return new WaitForSeconds(0.1f);
		selectedBlockMode = BlockAvailableMode.StackedOnly;
		displayAvailableBlocks();
		triggerredSpecialBlock.setEnabled(true);
		yield return new WaitForSeconds(0.15f);
		// The base call is needed: the override would arm this special again instead of removing
		// it.
		base.destroyBlock(triggerredSpecialBlock);
		destroyBlocks(_stackBlock, triggerredSpecialBlock, null, callRefill);
		_stackBlock.Clear();
	}

	private GameObject CreatelineDestroyEffect()
	{
		GameObject go = UnityEngine.Object.Instantiate(_lineDestroyEffectPrefab) as GameObject;
		go.transform.parent = storageEffect;
		return go;
	}

	/// <summary>
	/// Plays a claw effect for a column or diagonal given by a board cell. It needs a column inside
	/// the board and tileCount of 0 or more, or it does nothing. Mode 0 stands upright at row 2,
	/// and modes 1 and 2 tilt by +62 and -62 degrees at the given cell.
	/// </summary>
	private IEnumerator lineDestroyEffect(Vector2 posOnBoard, int roationMode = 0, int tileCount = -1)
	{
		yield return new WaitForSeconds(0.01f);

		if (posOnBoard.x >= 0 && posOnBoard.x < _tiles.GetLength(0) && tileCount > -1)
		{
			_fShakeRange = 18.0f;
			GameObject go = null;
			if (poolLineEffs.Count > 0)
			{
				go = poolLineEffs.Pop();
			}
			else
			{
				go = CreatelineDestroyEffect();
			}

			go.transform.parent = _panel.transform;
			if (roationMode == 0)
			{
				go.transform.localPosition = blocks.GetPosition(Mathf.FloorToInt(posOnBoard.x), 2);
				go.transform.localEulerAngles = new Vector3(0, 0, 0);
			}
			else if (roationMode == 1)
			{
				go.transform.localPosition = blocks.GetPosition(Mathf.FloorToInt(posOnBoard.x), Mathf.FloorToInt(posOnBoard.y));
				go.transform.localEulerAngles = new Vector3(0, 0, 62);
			}
			else if (roationMode == 2)
			{
				go.transform.localPosition = blocks.GetPosition(Mathf.FloorToInt(posOnBoard.x), Mathf.FloorToInt(posOnBoard.y));
				go.transform.localEulerAngles = new Vector3(0, 0, -62);
			}
			go.transform.localScale = Vector3.one;

			var sa = go.GetComponentInChildren<SkeletonAnimation>();
			if (sa != null)
			{
				sa.state.TimeScale = 1.0f;
				// Animation names start at Claw2: tileCount 5 gives "Claw6" and tileCount 0 gives
				// "Claw2".
				sa.AnimationName = "Claw" + Math.Max(2, tileCount + 1).ToString();
				// Recycling runs only when a SkeletonAnimation is found, so an effect without one
				// is not returned to the pool.
				sa.StartCoroutine(RecycleLineEffect(go));
			}

			var audio = go.GetComponentInChildren<AudioSource>();
			if (audio != null)
			{
				audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
			}

			SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_line);


			go = null;
			yield break;
		}
	}

	/// <summary>
	/// Plays a claw effect between two cells, placed at their midpoint with z -10. The angle comes
	/// from the rows: -62 degrees when sy is above ey, +62 when below; on one row it is -62 when
	/// starting at column 0, +62 at column 5, and otherwise the object's current rotation is kept.
	/// A call with (0, 0, 6, 3, 7) tilts +62 and plays "Claw7".
	/// </summary>
	private IEnumerator lineDestroyEffect(int sx, int sy, int ex, int ey, int tileCount = -1)
	{
		yield return new WaitForSeconds(0.01f);
		_fShakeRange = 18.0f;
		GameObject go = null;
		if (poolLineEffs.Count > 0)
		{
			go = poolLineEffs.Pop();
		}
		else
		{
			go = CreatelineDestroyEffect();
		}

		go.transform.parent = _panel.transform;
		if (sy > ey)
		{
			go.transform.localEulerAngles = new Vector3(0f, 0f, -62f);
		}
		else if (sy == ey)
		{
			if (sx == 0)
			{
				go.transform.localEulerAngles = new Vector3(0f, 0f, -62f);
			}
			else if (sx == 5)
			{
				go.transform.localEulerAngles = new Vector3(0f, 0f, 62f);
			}
		}
		else
		{
			go.transform.localEulerAngles = new Vector3(0, 0, 62);
		}
		Vector2 vStart = blocks.GetPosition(sx, sy);
		Vector2 vEnd = blocks.GetPosition(ex, ey);
		Vector3 vCenter = Vector3.Lerp(vStart, vEnd, 0.5f);
		vCenter.z = -10f;
		go.transform.localPosition = vCenter;
		go.transform.localScale = Vector3.one;

		var sa = go.GetComponentInChildren<SkeletonAnimation>();
		if (sa != null)
		{
			sa.state.TimeScale = 1.0f;
			sa.AnimationName = "Claw" + tileCount.ToString();
			sa.StartCoroutine(RecycleLineEffect(go));
		}

		var audio = go.GetComponentInChildren<AudioSource>();
		if (audio != null && audio.clip != null)
		{
			audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
		}
		SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_line);

		go = go = null;
	}

	/// <summary>
	/// Returns a line effect to the hidden holder and the pool after delay seconds.
	/// </summary>
	private IEnumerator RecycleLineEffect(GameObject scratching, float delay = 1f)
	{
		yield return new WaitForSeconds(delay);
		scratching.transform.parent = storageEffect;
		poolLineEffs.Push(scratching);
	}

	/// <summary>
	/// After 0.15 seconds, places one level 2 bomb effect on each gathered block, each destroyed
	/// after 3 seconds and played on its own track from 2 upward, then one on the triggering block,
	/// destroyed when its animation ends.
	/// </summary>
	private IEnumerator xCrossDestroyEffect(List<Block> blocks, Block triggerredSpecialBlock = null)
	{
		yield return new WaitForSeconds(0.15f);
		_fShakeRange = 20.0f;

		int count = 2;
		foreach (Block b in blocks)
		{
			GameObject anim1_obj = UnityEngine.Object.Instantiate(_bombDestroyEffectPrefab_lv2) as GameObject;
			anim1_obj.transform.parent = _panel.transform;
			anim1_obj.transform.localScale = Vector3.one;
			anim1_obj.transform.localPosition = new Vector3(b.transform.localPosition.x, b.transform.localPosition.y, -1000);
			SkeletonAnimation playAnimation = anim1_obj.GetComponentInChildren<SkeletonAnimation>();
			if (playAnimation)
			{
				playAnimation.state.SetAnimation(count, "Play", false);
			}

			var audio = anim1_obj.GetComponentInChildren<AudioSource>();
			if (audio != null)
			{
				audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
			}

			UnityEngine.Object.Destroy(anim1_obj, 3f);
			count += 1;
		}

		GameObject anim_obj = UnityEngine.Object.Instantiate(_bombDestroyEffectPrefab_lv2) as GameObject;
		anim_obj.transform.parent = _panel.transform;
		anim_obj.transform.localScale = Vector3.one;
		anim_obj.transform.localPosition = new Vector3(triggerredSpecialBlock.transform.localPosition.x, triggerredSpecialBlock.transform.localPosition.y, -1000);
		SkeletonAnimation playAnimation2 = anim_obj.GetComponentInChildren<SkeletonAnimation>();
		if (playAnimation2)
		{
			playAnimation2.state.SetAnimation(2, "Play", false);
			playAnimation2.state.End += delegate(Spine.AnimationState state, int trackIndex)
			{
				UnityEngine.Object.Destroy(anim_obj);
			};
		}

		var audio2 = anim_obj.GetComponentInChildren<AudioSource>();
		if (audio2 != null)
		{
			audio2.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
		}

		SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_line);
	}

	/// <summary>
	/// Plays one bomb effect at the triggering block after 0.05 seconds; level 3 uses the larger
	/// prefab and any other level the base one.
	/// </summary>
	private IEnumerator bombDestroyEffect(int level, Block triggerredSpecialBlock = null)
	{
		yield return new WaitForSeconds(0.05f);
		_fShakeRange = 20.0f;

		GameObject go = UnityEngine.Object.Instantiate(level == 3 ? _bombDestroyEffectPrefab_lv3 : _bombDestroyEffectPrefab) as GameObject;
		go.transform.parent = _panel.transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = new Vector3(triggerredSpecialBlock.transform.localPosition.x, triggerredSpecialBlock.transform.localPosition.y, -20f);// Z depth must not exced 770

		var audio = go.GetComponentInChildren<AudioSource>();
		if (audio != null)
		{
			audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
		}

		SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_bomb);
	}

	/// <summary>
	/// Draws lightning from the thunder block to each target, one target per frame. Each target
	/// gets count bolts, 4 at 60 fps or 8 otherwise, each living singleDuration times 0.8 to 1.2
	/// and starting after an accumulated delay of 0.4 to 1.2 singleDuration each.
	/// </summary>
	private IEnumerator thunderDestroyEffect(List<Block> randomedBlocks, Block triggerredSpecialBlock = null)
	{
		yield return new WaitForSeconds(0.01f);
		SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_thunder);
		if (triggerredSpecialBlock != null && triggerredSpecialBlock._sprite != null)
		{
			triggerredSpecialBlock._sprite.depth = 1;
		}
		_fShakeRange = 16.0f;

		WaitForEndOfFrame EOF = new WaitForEndOfFrame();
		var script = thunderPanel.GetComponent<LightningBoltScript>();
		foreach (Block block in randomedBlocks)
		{
			if (block != null)
			{
				int count = Config.targetFPS60 ? 4 : 8;
				float duration = 0.7652859f;
				float delay = 0.0f;
				Vector3 start = new Vector3(triggerredSpecialBlock.transform.localPosition.x - 10,
					triggerredSpecialBlock.transform.localPosition.y * 1.06f,
					triggerredSpecialBlock.transform.localPosition.z);
				Vector3 end = block.transform.localPosition;
				start.z = -150.0f;
				end.z = -150.0f;
				int generations = 6;
				float chaosFactor = 0.15f;
				float trunkWidth = 15f;
				float glowIntensity = 0.1f;
				float glowWidthMultiplier = 4f;
				float forkedness = 0.5f;

				// With count 4, singleDuration is 0.7652859 / 4, about 0.191 seconds; with 8,
				// about 0.096; it never goes below 1/30 second.
				float singleDuration = Mathf.Max(1.0f / 30.0f, duration / count);
				float fadePercent = 0.15f;
				float growthMultiplier = 0.0f;

				LightningBoltParameters[] parameters = new LightningBoltParameters[count];
				for (int i = 0; i < count; i++)
				{
					parameters[i] = new LightningBoltParameters
					{
						Start = start,
						End = end,
						Generations = generations,
						LifeTime = singleDuration * (UnityEngine.Random.value * 0.4f + 0.8f),
						Delay = delay,
						ChaosFactor = chaosFactor,
						TrunkWidth = trunkWidth,
						GlowIntensity = glowIntensity,
						GlowWidthMultiplier = glowWidthMultiplier,
						Forkedness = forkedness,
						FadePercent = fadePercent,
						GrowthMultiplier = growthMultiplier
					};

					delay += (singleDuration * (UnityEngine.Random.value * 0.8f + 0.4f));
				}
				script.CreateLightningBolts(parameters);
				yield return EOF;
			}
		}
	}

	protected override void onBlockDropDownFinished()
	{
		base.onBlockDropDownFinished();
		// The bottom check runs at most once per 0.5 seconds: drops ending at 10.0 and 10.3
		// seconds run it only for the first.
		if ((Time.time - lastDropFinish).CompareTo(0.5f) > 0)
		{
			checkBottomLineBlocks();
			lastDropFinish = Time.time;
		}
	}

	/// <summary>
	/// Destroys enemy blocks in the last row, y = 4, whose destruction type is ReachBottom. If any
	/// went, the board refills, which leads to another drop; otherwise the combo check follows.
	/// </summary>
	private void checkBottomLineBlocks()
	{
		bool doDeleteFlag = false;
		for (int i = 0; i < 7; i++)
		{
			Block block = _tiles[i, 4];
			if (block != null && block is EnemyBlock)
			{
				EnemyBlock enemyblock = block as EnemyBlock;

				if (enemyblock.DestructionType == DestructionType.ReachBottom)
				{
					enemyblock.DestroyThisBlock();
					doDeleteFlag = true;
				}
			}
		}

		if (doDeleteFlag)
		{
			StartCoroutine(updateEmptyFill(true));
		}
		else
		{
			StartCoroutine(checkComboDestroyAfterDelay());
		}
	}

	/// <summary>
	/// Settles the board after a drop. In play it first checks for an available move; after 0.25
	/// seconds, and after any pause, it runs comboDestroy. When nothing more is armed it applies
	/// healing, ends buff tracking, adds the move's block counts, runs the mode's after-destroy
	/// step and the turn countdown, then checks enemy blocks; otherwise it waits for the attack
	/// particles.
	/// </summary>
	protected IEnumerator checkComboDestroyAfterDelay()
	{
		if (_gameState == GameState.GAME_PLAYING)
		{
			yield return StartCoroutine(CheckAnyMove());
		}

		yield return new WaitForSeconds(0.25f);
		while (_gameState == GameState.GAME_PAUSED)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (!comboDestroy() && _triggerredSpecialBlocks.Count <= 0)
		{
			// Marking the drop finished lets updateTouchBoard accept input again.
			_onFinishedBlocksDropDown = true;
			if (_gameState == GameState.GAME_PLAYING || _gameState == GameState.GAME_DESTROYING_BLOCK)
			{
				float heal = (float)_healingPoint;
				if (heal.CompareTo(0f) > 0)
				{
					int combo = (int)Mode.combo;
					if (combo > 1)
					{
						// Combo raises healing: 200 points at combo 3 with a multiple of 0.1
						// become 200 × (1 + 2 × 0.1) = 240.
						heal *= 1 + (combo - 1) * Config.comboHealMultiple;
					}

					this.healOnPlayer(heal, null);
					WillDeadThisRound();
				}
				// The stored healing is cleared after use so the next move starts from zero.
				_healingPoint.Value = 0f;

				foreach (Pet pet in GetTeam(true, true, true))
				{
					foreach (var buff in pet.GetAllBuffs<Status_Buff>(true, true))
					{
						buff.DestroyBlocksFinished();
					}
				}

				foreach (var buff in this.blockDestroyPassive)
				{
					buff.DestroyBlocksFinished();
				}

				foreach (var buff in this.blockDestroyActives)
				{
					buff.DestroyBlocksFinished();
				}

				if (_enemyPets.Count > 0)
				{
					yield return new WaitForSeconds(0.2f);
					int movedCount = MoveGetCount();
					BlockCounter blocksThisMove = (Mode as BattleMode_LinkGame).blocksThisMove;
					BlockCounter blocksThisRound = (Mode as BattleMode_LinkGame).blocksThisRound;
					BlockCounter blocksThisWave = (Mode as BattleMode_LinkGame).blocksThisWave;
					BlockCounter blocksThisBattle = (Mode as BattleMode_LinkGame).blocksThisBattle;
					// The move's counts are added into the round, wave and battle totals.
					blocksThisRound.Add(blocksThisMove);
					blocksThisWave.Add(blocksThisMove);
					blocksThisBattle.Add(blocksThisMove);

					Coop_ResetTimer();
					// When the mode's after-destroy step returns false, the method ends here
					// without the turn countdown or enemy block check.
					if (!Mode.AfterBlocksDestroy())
					{
						_lastDropDownBlock = null;
						yield break;
					}

					// Outside coop, or once moves run out, the countdown animation plays; turns
					// and enemy skill turns drop only when no moves remain.
					if (!IsCoopBattle || MoveGetRemain() <= 0)
					{
						showMoveCountDownAnimation(delegate()
						{
							if (MoveGetRemain() <= 0)
							{
								decreaseTurn();
								descreaseEnemyPetsSkillTurn();
								updateTurnUI();
							}
						});
					}
				}
				yield return new WaitForSeconds(0.1f);

				checkEnemyBlocks();
			}
		}
		else
		{
			// More blasts are running, so the drop stays unfinished and the attack particles are
			// awaited.
			_onFinishedBlocksDropDown = false;
			StartCoroutine(OnAttackParticleArrived());
		}

		_lastDropDownBlock = null;
		yield break;
	}

	protected override void CheckNoMoreMove()
	{
		StartCoroutine(CheckAnyMove());
	}

	/// <summary>
	/// Finds the largest connected group on the board. Only when it has fewer than 3 blocks and an
	/// AutoBattleMachine exists does it ask the machine for a chain; if that chain is also under 3,
	/// it shows a notice for 3 seconds and then reloads the board or adds bonus specials.
	/// </summary>
	public IEnumerator CheckAnyMove()
	{
		blocks.Grouping();
		int large = 0;
		int group = 0;
		for (int b = 0; b < 35; b++)
		{
			int count = 0;
			int[,] aGrouping = blocks.grouping;
			int cGrouping = aGrouping.GetLength(0);
			int eGrouping = aGrouping.GetLength(1);
			for (int i = 0; i < cGrouping; i++)
			{
				for (int j = 0; j < eGrouping; j++)
				{
					int groupId = aGrouping[i, j];
					if (groupId == b)
					{
						count++;
					}
				}
			}
			if (count > large)
			{
				large = count;
				group = b;
			}
		}

		if (large < 3 && AIBattleMachine != null)
		{
			bool noMoreMove = false;
			yield return StartCoroutine(AIBattleMachine.CalculateBlockList(this._tiles, delegate(List<Block> blockList)
			{
				noMoreMove = (blockList.Count < 3);
			}));
			if (noMoreMove)
			{
				string msg = string.Empty;
				// The reload message is used when reloading is configured or no bonus count is
				// set; otherwise the bonus message shows the count.
				if (Config.reloadBlocksIfNoMoreMove || Config.bonusBlocksIfNoMoreMove <= 0)
				{
					msg = Localization.Get("noMoveReload");
				}
				else
				{
					msg = string.Format(Localization.Get("noMoveBonus"), Config.bonusBlocksIfNoMoreMove);
				}
				
				// The box is destroyed after 3 seconds and the loop below waits while showMsgBox
				// is still set.
				showMsgBox = Utility.ShowAlertMessageBox(Localization.Get("notice"), msg, string.Empty, null);
				GameObject.Destroy(showMsgBox.panel.gameObject, 3f);
				while (showMsgBox != null)
				{
					yield return null;
				}

				if (Config.reloadBlocksIfNoMoreMove)
				{
					yield return StartCoroutine(ReloadBlocks());
				}
				else
				{
					generateBonusSpecialItems(Config.bonusBlocksIfNoMoreMove);
				}
			}
		}
	}

	protected IEnumerator ReloadBlocks()
	{
		// Every tile is recycled before the refill, which is stored in coRefillBlocks so
		// updateTouchBoard sees it running.
		foreach (Block b in _tiles)
		{
			RecycleBlock(b);
		}

		yield return coRefillBlocks = StartCoroutine(updateEmptyFill(false));
	}

	protected internal override void StepFirstRound()
	{
		base.StepFirstRound();
		if (Mode is BattleMode_LinkGame)
		{
			// Under the link mode the first round starts with the mode's bonus specials.
			generateBonusSpecialItems(modeLinkGame.StartBonusBlocks);
		}
	}

	/// <summary>
	/// Turns up to bonusCount basic blocks in the inner 5 by 3 area, columns 1 to 5 and rows 1 to
	/// 3, into specials whose types come from blockBalancer.
	/// </summary>
	protected virtual void generateBonusSpecialItems(int bonusCount = 2)
	{
		if (_tiles == null || _tiles.Length == 0)
		{
			return;
		}

		List<Block> inner = new List<Block>();
		foreach (Block block in blocks.GetBasic(35))
		{
			if (block.x > 0 && block.x < 6 && block.y > 0 && block.y < 4)
			{
				inner.Add(block);
			}
		}

		for (int i = 0; i < bonusCount; i++)
		{
			Block block = _arcR.Next(inner);
			if (block != null)
			{
				BlockType type = (BlockType)(blockBalancer.NextSpecial());
				replaceWithSpecialBlockType(type, block, true);
			}
		}
		// Clears _skillOnBoard after the bonus blocks are placed.
		_skillOnBoard = false;
	}

	/// <summary>
	/// Turns one basic block from blocks.GetBasic into the given special type; nothing happens when
	/// none is returned.
	/// </summary>
	internal virtual void generateBonusBlock(BlockType type)
	{
		var block = blocks.GetBasic();
		if (block != null)
		{
			this.replaceWithSpecialBlockType(type, block, true);
		}
	}

	/// <summary>
	/// Skipped during battle setup. When no skill alert is open, the auto and pass buttons stay
	/// clickable until the game ends; after the end nothing else runs. base.Update runs before
	/// updateTouchBoard.
	/// </summary>
	public override void Update()
	{
		if (isInitBattle) {
			return;
		}

		if (_skillAlert == null) {
			if (ui.btnAuto != null) {
				ui.btnAuto.box.enabled = !_gameEnd;
			}
			if (ui.btnPass != null) {
				ui.btnPass.box.enabled = !_gameEnd;
			}
		}

		if (_gameEnd) {
			return;
		}

		base.Update();

		// GameState系のチェック
		updateTouchBoard();
	}

	/// <summary>
	/// Host-side bot move: waits the think delay, then asks the machine for a chain unless the
	/// socket is disconnected.
	/// </summary>
	protected IEnumerator BotAuto(float delay)
	{
		coopBotIsThinking = true;
		yield return new WaitForSeconds(delay);

		if (!IsSocketDisconnected)
		{
			yield return StartCoroutine(AIBattleMachine.CalculateBlockList(this._tiles, BotAutoBlocks));
		}
	}

	/// <summary>
	/// Puts the bot's chain into _stackBlock directly, without touchDown or redraw, and resets the
	/// dots and lines; nothing changes when disconnected.
	/// </summary>
	protected virtual void BotAutoBlocks(List<Block> blockList)
	{
		if(!IsSocketDisconnected)
		{
			_stackBlock.Clear();
			_stackBlock.AddRange(blockList);
			groupDots.Reset();
			groupConnects.Reset();
		}
	}

	/// <summary>
	/// Stops the bot's think coroutine if one is held and clears the thinking flag so a new think
	/// can start.
	/// </summary>
	protected virtual void BotStopThink()
	{
		if (coopBotThink != null) {
			StopCoroutine(coopBotThink);
		}
		coopBotIsThinking = false;
	}

	/// <summary>
	/// Waits delay seconds and then lets the given bot pet decide its skill, only if the index is
	/// valid, the seat is a bot and the socket is connected; botSkillPending is cleared in every
	/// case.
	/// </summary>
	private IEnumerator BotSkill(int who, float delay)
	{
		Pet pet = null;

		if (who >= 0 && who < _playerPets.Count && coopIsBot[who])
		{
			pet = _playerPets[who];
		}

		if (pet != null)
		{
			yield return new WaitForSeconds(delay);

			if(!IsSocketDisconnected)
			{
				Coop_SkillDecide(pet);
			}
		}
		botSkillPending = false;
	}

	protected virtual bool Coop_SkillDecide(Pet pet)
	{
		// Returns false and does nothing; subclasses can override it.
		return false;
	}

	// ----------------------------------------------------------------------------
	#region debug adding block 2014-01-30
	private void OnClick_Win(bool win)
	{

		if (win == true)
		{
			// A win is forced by pushing the wave past the total, clearing waves and enemies and
			// starting the "GameClear" coroutine by name; a loss sets player HP to 0 and quits.
			this.Mode.wave.Value = this.Mode.waveTotal + 1;
			_waves.Clear();
			_enemyPets.Clear();
			StartCoroutine("GameClear");
		}
		else
		{
			currentMode.SetPlayerHP(0f);
			ManualQuit(currentMode.HasEaster);
		}
	}

	public void OnClick_KillEnemy()
	{
		foreach (Pet pet in this._enemyPets)
		{
			if (pet != null && pet.IsAlive())
			{
				// Sets every living enemy's HP to 0.
				pet.setHP(0f);
			}
		}
	}

	public void OnClick_EndRound()
	{
		if (_gameState == GameState.GAME_PLAYING)
		{
			// Only in play: the chain is dropped, moves set to zero and DestroySelectedBlocks run
			// on the empty chain, which spends a move and enters the destroy state so the round
			// can end.
			PopAll();

			// all block for next round
			MoveSetRemain(0);

			// drop all nomal blocks
			DestroySelectedBlocks();

			// reset ui styles
			displayAvailableBlocks();
		}
	}

	private void OnClick_HP(float percent)
	{
		// Sets player HP to the given percentage and rechecks whether the player dies this round.
		currentMode.SetPlayerHP(percent);
		WillDeadThisRound();
	}

	private void OnClick_SkillDec(int idx)
	{
		Pet pet = this._playerPets[idx];
		// Lowers one pet's cooldown by one, updates its icon and rechecks which skills are ready.
		if (pet != null && pet.GetSkillCD() > 0)
		{
			pet.IncSkillCD(-1); // adding for easy to debug
			_petIconControllers[pet.PetData.SerialId].SetSkillCDValue(pet.GetSkillCD());
			checkPlayerPetsSkillReady();
		}
	}

	private void OnClick_GodSkillDec()
	{
		if (_godPet != null)
		{
			// Makes the god ball primary skill ready when a god pet exists.
			godball.SetPrimarySkillActive(true);
		}
	}

	/// <summary>
	/// Same steps as the onLaunchConfirmed callback in ShowSkillAlert, as a named method.
	/// </summary>
	private void OnSkillLaunchConfirmed(Pet sender)
	{
		Pet aPet = _skillAlert._pet;
		if (_petBattleDetailPopup != null)
		{
			GameObject.Destroy(_skillAlert.gameObject);
		}
		_skillAlert = null;
		ShowBoardMask(false);
		if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
		{
			return;
		}

		// 乱数対戦
		if (IsCoopBattle)
		{
			if (coopIsMyTurn || coopIsBotTurn){
				if (isHost)
				{
					BotStopThink();
				}

				Coop_SkillCast(aPet.PetData.SerialId);
				PetSkillcast(aPet);
				coopWaitSkill = true;
			}
			else
			{
				Coop_SkillNotice(aPet.PetData.SerialId);
			}
		}
		else
		{
			PetSkillcast(aPet);
		}

		// 詳細ポップアップも閉じる
		if (_petBattleDetailPopup != null)
		{
			GameObject.Destroy(_petBattleDetailPopup.gameObject);
		}

		// ユーザーガイドでは詳細ポップアップも開かせない
		if (isGuide && Mode)
		{
			modeTutorialGuide.HideGuideSkill();
		}
	}

	/// <summary>
	/// Same steps as the onLaunchCancelled callback in ShowSkillAlert, as a named method.
	/// </summary>
	private void OnSkillLaunchCancelled(bool isCancelled)
	{
		if (_petBattleDetailPopup != null)
		{
			GameObject.Destroy(_petBattleDetailPopup.gameObject);
		}

		if (isCancelled)
		{
			changeGameState(GameState.GAME_PLAYING);
		}
		_skillAlert = null;
		if (isGuide)
		{
			showTapFingerForSkillUserGuide();
		}
		ShowBoardMask(false);
	}

	#endregion debug adding block 2014-01-30 ---------------------------------
}
