/*
 * Removes matched blocks from the board, sends attack particles toward player pets, builds both
 * pet teams for a battle and reapplies passive skills. A destroy request goes to destroyBlocks (at
 * once) or coDestroyBlock (staggered), which call destroyBlock for each block. destroyBlock plays
 * the effect, records the block, can activate the godball, charges attacks and then recycles the
 * block, clearing its _tiles cell. The refill coroutine updateEmptyFill then runs. createEnemyPets
 * and createPlayerPets fill _enemyPets and _playerPets through panel callbacks, add god bonuses
 * and PvP multipliers, run CheckPassiveSkills and then sum team HP into Mode and the HP bars.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using GameEngine_Pet.Skill;
using GameEngine_Pet;
using GameEngine_Battle;
using SymeniaAPI.NGUI_Editor.Interaction;
using UnityEngine.UI;

public partial class CoreGameSystem : MonoBehaviour
{
	/// <summary>
	/// Returns true while the board is not settled: a single null cell or a single tile still
	/// animating is enough, so the whole grid must be filled and still before this returns false.
	/// </summary>
	protected virtual bool isBlocksMoveToAnim() {
		Block tile;
		for (int i = 0, ilen = _tiles.GetLength(0); i < ilen; i++) {
			for (int j = 0, jlen = _tiles.GetLength(1); j < jlen; j++) {
				tile = _tiles [i, j];
				if (tile == null || tile.isAnimation())
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Scans a fixed 7 by 5 range and returns the first tile whose sprite rectangle holds pos, or
	/// (-1, -1) if none does; pos must be in the same local space as the tiles, for example the
	/// result of screenTo2DPoint.
	/// </summary>
	protected Vector2 findIntersectBlock(Vector3 pos)
	{
		for (int i = 0; i < 7; i++) {
			for (int j = 0; j < 5; j++) {
				if (_tiles [i, j] != null && intersectNodeToPoint (_tiles [i, j].gameObject, pos)) {
					return new Vector2 (i, j);
				}
			}
		}
		return new Vector2 (-1, -1);
	}

	/// <summary>
	/// Destroys every block in v except except, counts them in modeLinkGame.destroyCount and turns
	/// the counts into queued special blocks before starting the refill.
	/// </summary>
	protected virtual void destroyBlocks(List<Block> v, Block trigger = null, Block except = null, bool callRefill = true)
	{
		if (isGuide)
			modeTutorialGuide.HideFinger ();

		SoundManger.PlaySound (SoundManger.SoundEffectType.battle_remove_rune);
		// Cleared before counting, so only specials earned by this call are queued for the refill.
		_pushingNewSpeialBlocks.Clear ();

		//destroy blocks
		var count = modeLinkGame.destroyCount;
		count.Clear ();

		foreach (var b in v) {
			if (except == b)
				continue;
			destroyBlock (b);
			count.Add (b);
		}

		// Each value yielded by the count gives value / num specials, using integer division; with
		// num 4 and a yielded 9, two specials of type blockBalancer.NextSpecial() are queued. A
		// num of 0 or less turns this off and avoids dividing by zero.
		var num = modeLinkGame.SpecialPerBlocks;
		if (num > 0) {
			foreach (var i in count.YieldBasic()) {
				for (int j = i / num, k = 0; k < j; k++) {
					var teamType = blockBalancer.NextSpecial ();
					_pushingNewSpeialBlocks.Add ((BlockType)teamType);
				}
			}
		}

		// The drop-down flag is reset only when at least one block was really destroyed.
		if (count.total > 0)
			_onFinishedBlocksDropDown = false;

		// Callers that pass false must start the refill themselves, or the emptied cells stay
		// null.
		if (callRefill)
			StartCoroutine (updateEmptyFill (true));
	}

	/// <summary>
	/// Destroys blocks over time and then waits for the refill. Without a trigger, one block goes
	/// every 0.025 s in list order; with one, blocks go outward in rings by Manhattan distance from
	/// the trigger.
	/// </summary>
	private IEnumerator coDestroyBlock(List<Block> list, Block trigger)
	{
		var wait = new WaitForSeconds(0.025f);
		if (list != null && list.Count > 0) {
			if (trigger == null) {
				for (int i = 0; i < list.Count; i++) {
					destroyBlock (list [i]);
					yield return wait;
				}
			} else {
				int x = (int)trigger._posInBoard.x;
				int y = (int)trigger._posInBoard.y;
				Func<Block, int> fnDis = (Block blk) => {
					return Mathf.Abs ((int)blk._posInBoard.x - x) + Mathf.Abs ((int)blk._posInBoard.y - y);
				};

				// Sorted on a copy so the caller's list keeps its order.
				var copy = new List<Block> (list);
				copy.Sort (new Comparison<Block> (
					(Block b1, Block b2) => {
						return fnDis (b1).CompareTo (fnDis (b2));
					}
				));

				// bombDis starts at 0, so the trigger's own ring goes with no wait. With the
				// trigger at (2,2), (2,2) goes at once, (2,3) and (3,2) together after one wait,
				// and (4,2) after a second wait.
				int bombDis = 0;
				for (int i = 0; i < copy.Count; i++) {
					int dis = fnDis (copy [i]);
					if (dis != bombDis) {
						yield return wait;
						bombDis = dis;
					}
					destroyBlock (copy [i]);
				}
			}
		}

		// Runs even when list is null or empty. The handle is kept in coRefillBlocks, and this
		// coroutine ends only after the refill does.
		yield return coRefillBlocks = StartCoroutine(updateEmptyFill(true));
	}

	/// <summary>
	/// The order matters: the effect and particle read the block's position and type first, and
	/// RecycleBlock runs last because it nulls the grid cell and may pool or destroy the object.
	/// Mode must be a BattleMode_LinkGame, as the cast requires.
	/// </summary>
	protected virtual void destroyBlock(Block b)
	{
		destroyBlockEffect (b);

		var blocksThisMove = ((BattleMode_LinkGame)Mode).blocksThisMove;
		blocksThisMove.Record (b);

		//godball
		if (!godball.isPrimaryActive 
			&& godball.primaryBranch.Block (b)) {
			godball.SetPrimarySkillActive (true);
		}

		// Particles and attack charging happen only while enemies exist.
		if (_enemyPets.Count > 0) {
			destroyBlockAttackParticle (b, true);
			chargeAttackByType (b._type);
		}

		RecycleBlock (b);
	}

	/// <summary>
	/// Frees a block: its _tiles cell, found from _posInBoard, becomes null. The object is queued
	/// in its pool when pooling is on and b.pool names an existing pool; otherwise it is destroyed.
	/// </summary>
	protected virtual void RecycleBlock(Block b)
	{
		//recycle block object
		b.BoomReady (false);
		// Reparented to transBlocks so a pooled object no longer sits under its old parent.
		b.transform.parent = transBlocks;

		int i = (int)b._posInBoard.x;
		int j = (int)b._posInBoard.y;
		_tiles [i, j] = null;

		if (Config.poolBlocks == false || 
			(b.pool < 0 || poolBlocks.ContainsKey(b.pool) == false)) {
			Destroy (b.gameObject);
		} else {
			poolBlocks [b.pool].Enqueue (b.gameObject);
		}
	}

	// Only for particle attack
	protected virtual void destroyBlockAttackParticle(Block b, bool immediate = true, Pet only = null, bool includeItem = false)
	{
		// only narrows the targets to one pet; otherwise each player pet that accepts the block's
		// type gets its own particle. With includeItem set, special blocks also count.
		var pets = new List<Pet> ();
		if (only == null)
			pets.AddRange (_playerPets);
		else
			pets.Add (only);
		
		foreach (var p in pets) {
			var acceptedBlocks = p.AcceptedBlocks ();
			if (acceptedBlocks.Contains ((BlockType)b._type) || (includeItem && b.isSpecialBlock ())) {
				var p0 = ((BattleMode_LinkGame)Mode).GetAttackParticle ();
				// GetAttackParticle may return null, and that pet then gets no particle.
				if (p0 != null) {
					p0.Reset ();
					p0.transform.position = b.transform.position;
					p0.setColorByTypeInt (b._type);
					// The particle flies to the pet's standby position while fading to transparent
					// white and shrinking toward 0.005 scale.
					p0._moveTo = new Vector2 (p._standbyPosition.x, p._standbyPosition.y);
					p0._colorTo = new Color (1f, 1f, 1f, 0f);
					p0._scaleTo = Vector2.one * 0.005f;
					// With immediate false the particle is set up paused, so the caller decides
					// when it moves.
					p0.IsPaused = !immediate;
					p0.play ();
				}
			}
		}
	}

	/// <summary>
	/// Waits briefly, then polls every 0.1 s while the game is paused, so charges are not updated
	/// during a pause.
	/// </summary>
	protected IEnumerator OnAttackParticleArrived() {
		yield return new WaitForSeconds (0.01f);
		while (_gameState == GameState.GAME_PAUSED) {
			yield return new WaitForSeconds (0.1f);
		}

		foreach (var pet in _playerPets) {
			UpdateAttackCharger (pet);
		}
	}

	/// <summary>
	/// Turns the runes this pet destroyed this round into a displayed charge. Only the floor of the
	/// damage's x part is shown, so 12.7 shows as 12, and zero or less shows nothing.
	/// </summary>
	public void UpdateAttackCharger(Pet pet) {
		if (pet.roundDestroyRune > 0) {
			int blocks = (int)pet.roundDestroyRune;

			// calculate damage
			var dmg = calculateCurrentTurnNormalDamage (pet, blocks, true);
			int showDmg = Mathf.FloorToInt (dmg.x);

			if (showDmg > 0) {
				// The SerialId is the same key under which createPlayerPets registered the pet's
				// icon controller.
				SetPlayerAttackCharge (pet.PetData.SerialId, showDmg, true);
			}
		}
	}

	/// <summary>
	/// Plays the destroy particle at the block's local position. The spine animation runs once on
	/// track 2, and the particle is scheduled for recycling only in that branch.
	/// </summary>
	protected void destroyBlockEffect(Block b) {
		GameObject obj = ((BattleMode_LinkGame)Mode).GetBlockDestroyParticle ();
		obj.transform.localPosition = b.transform.localPosition;
		obj.transform.localScale = Vector3.one;

		var spineAni = obj.GetComponentInChildren<SkeletonAnimation> ();
		if (spineAni) {
			spineAni.state.TimeScale = 1;
			spineAni.state.SetAnimation (2, "Play", false);
			StartCoroutine (RecycleBlockDestroyEffect (obj));
		}

		var sound = obj.GetComponentInChildren<AudioSource> ();
		if (sound) {
			// The one-shot volume follows the SFX setting at the moment of play.
			sound.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
			sound.PlayOneShot (sound.clip);
		}

		TweenScale instance = obj.GetComponent<TweenScale>();
		if (instance != null)
		{
			instance.enabled = true;
			// Resets the tween first so a reused particle scales from its start again.
			instance.ResetToBeginning();
			instance.PlayForward();
		}
	}

	protected IEnumerator RecycleBlockDestroyEffect(GameObject obj, float delay = 2) {
		yield return new WaitForSeconds (delay);
		((BattleMode_LinkGame)Mode).RecycleBlockDestroyParticle (obj);
	}

	/// <summary>
	/// Converts a screen point into the panel's local space: first to world space through _camera,
	/// then through the panel's world-to-local matrix. Returns Vector3.zero after a trace when
	/// either is unset.
	/// </summary>
	protected Vector3 screenTo2DPoint(Vector3 pos)
	{
		if (_camera == null) {
			Utility.Trace ("You need set _camera value. recommand NGUI Camera");
			return Vector3.zero;
		}

		if (_panel == null) {
			Utility.Trace ("You need set _panel value. recommand NGUI Panel");
			return Vector3.zero;
		}

		Vector3 pos3D = _camera.ScreenToWorldPoint (pos);
		Matrix4x4 mat = _panel.transform.worldToLocalMatrix;
		return mat.MultiplyPoint3x4 (pos3D);
	}

	/// <summary>
	/// Hit-tests pos against the node's UISprite rectangle in its parent's local space. The margins
	/// are the fraction of width and height from the pivot back to the left and bottom edges. For a
	/// Center pivot, width 100, scale 1 and local x 50, the left edge is 0 and x must lie strictly
	/// between 0 and 100, so edges do not count.
	/// </summary>
	protected bool intersectNodeToPoint(GameObject node, Vector3 pos)
	{
		float marginLeft = 0, marginBottom = 0;
		UISprite widget = node.GetComponent<UISprite>();
		switch (widget.pivot)
		{
		case UISprite.Pivot.TopLeft:
			marginLeft = 0.0f;
			marginBottom = 1.0f;
			break;

		case UISprite.Pivot.Top:
			marginLeft = 0.5f;
			marginBottom = 1.0f;
			break;

		case UISprite.Pivot.TopRight:
			marginLeft = 1.0f;
			marginBottom = 1.0f;
			break;

		case UISprite.Pivot.Left:
			marginLeft = 0.0f;
			marginBottom = 0.5f;
			break;

		case UISprite.Pivot.Center:
			marginLeft = 0.5f;
			marginBottom = 0.5f;
			break;

		case UISprite.Pivot.Right:
			marginLeft = 1.0f;
			marginBottom = 0.5f;
			break;

		case UISprite.Pivot.BottomLeft:
			marginLeft = 0.0f;
			marginBottom = 0.0f;
			break;

		case UISprite.Pivot.Bottom:
			marginLeft = 0.5f;
			marginBottom = 0.0f;
			break;

		case UISprite.Pivot.BottomRight:
			marginLeft = 1.0f;
			marginBottom = 0.0f;
			break;
		}

		// Absolute scale keeps a mirrored sprite's size positive.
		float width = widget.width * Math.Abs(node.transform.localScale.x);
		float height = widget.height * Math.Abs(node.transform.localScale.y);
		Vector3 posLeftBottom = new Vector3(node.transform.localPosition.x - width*marginLeft, node.transform.localPosition.y - height*marginBottom, 0);

		if (pos.x > posLeftBottom.x && pos.y > posLeftBottom.y && pos.x < (posLeftBottom.x + width) && pos.y < (posLeftBottom.y + height)) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Creates the holder only when the reference is null, writing it back through ref. It goes on
	/// PET_HOLDER_LAYER under _PetHoldPanel with an identity local transform.
	/// </summary>
	protected void initPetHolder(ref GameObject PetHolder, string ObjectName)
	{
		if (PetHolder == null)
		{
			PetHolder = new GameObject(ObjectName, typeof(UIWidget));
			PetHolder.layer = PET_HOLDER_LAYER;
			PetHolder.transform.SetParent(_PetHoldPanel.transform);
			PetHolder.transform.localPosition = Vector3.zero;
			PetHolder.transform.localRotation = Quaternion.identity;
			PetHolder.transform.localScale = Vector3.one;
		}
	}

	private void initEnemyPetHolder()
	{
		initPetHolder(ref _PetHoldEnemys, ECoreGameComp.PET_ENEMY_HOLDER_NAME);
	}

	private void initPetHolder()
	{
		initPetHolder(ref _PetHoldPlayers, ECoreGameComp.PET_HOLDER_NAME);
	}

	/// <summary>
	/// Empties the enemy list and enemyMaxHP before a new wave is built.
	/// </summary>
	private void clearEnemyPets()
	{
		for (int i = 0; i < _enemyPets.Count; i++)
			Destroy (_enemyPets [i]);
		_enemyPets.Clear ();
		enemyMaxHP.Clear ();
	}

	/// <summary>
	/// create pets 4 every battle
	/// </summary>
	protected virtual void createEnemyPets()
	{
		// Rebuilds the enemy side for the current wave: clear, create the holder, pick the wave,
		// create pets and the god pet, run passives and then total HP.
		_isBossWave = false;
		clearEnemyPets();
		initEnemyPetHolder();

		// Mode.wave is one-based here, while PvP always uses the first wave.
		int wave = IsPVPBattle ? 0 : (int)Mode.wave - 1;
		var waveObj = _waves [wave];
		// For guild boss battles, fully dead waves are skipped. From Mode.wave 1 with wave 0 dead,
		// the index moves to 1 and Mode.wave to 2, so Mode.wave stays one ahead of the index.
		if (IsGuildBoss) {
			while (waveObj.IsAllDead ()) {
				wave = (int)Mode.wave;
				Mode.wave++;
				waveObj = _waves [wave];
			}
		}

		int count = waveObj.Enemies.Count;

		float addGodHp = 0f;
		float addGodAtk = 0f;
		float addGodRhp = 0f;
		// The bonus comes from the _enemyGodPet left over from before this call, since the new god
		// pet is assigned further down. Each stat is added only if its config flag is on, then
		// scaled: hpMax 1000 with a percent of 0.1 adds 100.
		if (_enemyGodPet != null && Mode.HasGodAbiliy) {
			var ability = _enemyGodPet.Ability;

			if (Config.godHPInTeam) addGodHp += ability.hpMax;
			if (Config.godATKInTeam) addGodAtk += ability.atk;
			if (Config.godRecoverInTeam) addGodRhp += ability.rhp;

			float percent = Config.godInTeamPercent;
			addGodHp *= percent; addGodAtk *= percent; addGodRhp *= percent;
		}

		var petTeam = new List<PetSerializedData_v2>(waveObj.Enemies.ExceptNull());
		petTeam.Sort((GameEngine_Pet.PetSerializedData_v2 x, GameEngine_Pet.PetSerializedData_v2 y) => { 
			return x.standPositionIndex.CompareTo(y.standPositionIndex); 
		});

		// Stored kizuna data is used only in PvP against an opponent at or above kizunaOpenRank,
		// and only read in a replay.
		string jsonKizuna = null;
		if (IsPVPBattle && _currentBattle.Meta.OpponentData.Level >= Config.kizunaOpenRank) {
			jsonKizuna = _currentBattle.Meta.pvpKizunaEnemy;
		}

		for (int i = 0; i < count; i++)
		{
			Pet pet = null;
			var petData = waveObj.Enemies[i];
			// A copy per iteration, so each callback sees its own slot index.
			int index = i;
			createPetPanelObject (petData, false, delegate(PetPanel obj) {
				var tmpObj = obj;
				tmpObj.transform.parent = _PetHoldEnemys.transform;
				// Stand positions follow the order of waveObj.Enemies.
				var standBy = Mode.info.standbyPositions[index];
				tmpObj.setStandByPostion(standBy);

				pet = tmpObj._petObject.GetComponent<Pet>();
				pet.core = this;
				pet.transform.localScale = petScale;
				pet.listIndex = index;
				pet._tag = index;
				pet.setIsEnemy(true, IsGuildBoss == false);
				pet.targetMarker = NGUITools.AddChild(_PetHoldEnemys, prefabTargetMarker).GetComponent<TargetMarker>();
				pet.targetMarker.core = this;
				pet.targetMarker.pet = pet;

				/**
				 * SepcialBlock PIThulu
				 */
				if(petData.common_id.Contains(PetUtilManager.PET_PITHULU_ID) 
					&& XmasEggPool.GetInstance().IsFull() == false)
				{
					// A special block kind chosen for this enemy. Random.Range with ints excludes
					// the upper bound, so rolls run 1 to 99; an egg chance of 5 wins on 1 to 5.
					var sb = BlockType.I_SHINING;
					var eggChance = ServerInstance.Instance.IsUseCustomEggConfig(Mode is BattleMode_LinkGame_v3) ? ServerInstance.Instance.CustomEggConfig.pithulu_drop_rate : Constant.PITHULU_EGG_CHANCE;
					if (UnityEngine.Random.Range(1,100) <= eggChance)
					{
						sb = BlockType.SPECIAL;
					}
					pet.enemySpecialBlock = (int)sb;
				}

				_enemyPets.Add (pet);

				var lable = tmpObj.transform.GetComponentInChildren<UILabel>();
				if (lable) Destroy(lable.gameObject);

				// Kizuna is cleared and rebuilt, then each entry with an affect is applied to the
				// pet.
				if (isGuide == false && KizunaManager.Opened)
				{
					pet.kizunaOpen = true;
					pet.kizuna.Clear();
					if (IsPVPReplay) {
						pet.kizuna.AddRange (KizunaManager.GetActive (petData.pet_id, jsonKizuna));
					}
					if (KizunaManager.Has(petData.pet_id)) {
						pet.kizuna.AddRange(KizunaManager.GetActive (petData.pet_id));
					}
					foreach (var k in pet.kizuna)
					{
						if (k == null || k.affect == null)
							continue;
						k.affect.AffectTo(pet, k.value);
					}
				}

				// ABI change
				BattleAbility abi = pet.GodAbility;
				// The god bonus raises max HP and refills hp to the new max. In PvP both Ability
				// and GodAbility are also scaled: hpMax 2000 times 1.5 gives 3000 with full hp.
				abi.hp = abi.hpMax = abi.hpMax + addGodHp;
				pet.GodAbility.atk += addGodAtk;
				pet.GodAbility.rhp += addGodRhp;
				if (IsPVPBattle) {
					BattleAbility abi0 = pet.Ability;
					abi0.hp = abi0.hpMax = abi0.hpMax * Config.pvpHpMultiple;
					pet.Ability.atk *= Config.pvpAtkMultiple;
					pet.Ability.rhp *= Config.pvpRhpMultiple;
					BattleAbility abi1 = pet.GodAbility;
					abi1.hp = abi1.hpMax = abi1.hpMax * Config.pvpHpMultiple;
					pet.GodAbility.atk *= Config.pvpAtkMultiple;
					pet.GodAbility.rhp *= Config.pvpRhpMultiple;
				}
				if (IsGuildBoss) {
					AdjustWorldBossStatus (pet);
				}
            });
		}

		// Only the first god pet of a wave is created, at the first enemy god position.
		if (waveObj.GodPets.Count > 0) {
			createGodPanelObject (waveObj.GodPets [0], true, delegate(PetPanel obj) {
				var tmpObj = obj;
				tmpObj.transform.parent = _PetHoldEnemys.transform;
				tmpObj.setStandByPostion(Mode.info.enemyGodPositions[0]);
				var pet = tmpObj._petObject.GetComponent<Pet>();
				pet.core = this;
				pet.transform.localScale = petScale;
				pet.setIsEnemy(true, IsGuildBoss == false);
				_enemyPets.Add(pet);
				_enemyGodPet = pet;
				// The additive shader is applied only if Shader.Find finds it.
				var shader = Shader.Find("Unlit/Transparent Colored Additive");
				if (shader != null)
					pet.uiSprite.material.shader = shader;
			});
		}
				
		// Passives run before the totals, so the HP read below includes what they set.
		CheckPassiveSkills(false);

		float totalHP = 0f;
		float totalMaxHP = 0f;
		foreach (var p in GetEnemyTeam(true))
		{
			// HP and max HP are floored at 1, so no enemy starts a wave at zero, and the bars are
			// filled from hpPercent.
			var maxHP = Mathf.Max (1, p.GetMaxHP ());
			var hp = Mathf.Max (1, p.GetHP ());
			p.setHP (hp);
			var uiSprite = p._hpBarGuage.MidSprite;
			var v = p.Ability.hpPercent;
			p._hpBarGuage.GuageSprite.fillAmount = v;
			p._hpBarGuage.MidSprite2.fillAmount = v;
			uiSprite.fillAmount = v;
			totalHP += hp;
			totalMaxHP += maxHP;
		}
		if (Mode != null) {
			Mode.EnemyHP = Mathf.FloorToInt (totalHP);
		}
		if (currentMode.ui.enemyHpBar != null)
			currentMode.ui.enemyHpBar.Set (Mathf.FloorToInt (totalHP), Mathf.FloorToInt (totalMaxHP), false);

		updateTurnUI();

		// The holder starts 400 units to the right of its resting place.
		if (Config.battlePetMoveIn) {
			_PetHoldEnemys.transform.localPosition = new Vector3(400f, 0f, 0f);
		}
	}

	/// <summary>
	/// Creates the pets.
	/// </summary>
	protected virtual void createPlayerPets()
	{
		// Builds the player side from the mode's team, skipping nulls, with the selected
		// teammate's leader added last.
		initPetHolder();

		if (_playerPetsGrid != null) {
			_playerPetsGrid.transform.localPosition = ECoreGameComp.PLAYER_PET_GRID_ORI_LOCATION;
		}

		var playerInfo = MainGameController.RunningGame.playerInfo;

		var petTeam = new List<PetSerializedData_v2> ();
		foreach (var i in Mode.team.PetList) {
			if (i != null) petTeam.Add (i);
		}
		if (playerInfo.selectedTeamateData != null)
		{
			var leaderPet = playerInfo.selectedTeamateData.LeaderPetData;
			petTeam.Add (leaderPet);
		}

		float addGodHp = 0f;
		float addGodAtk = 0f;
		float addGodRhp = 0f;
		if (_godPet != null && Mode.HasGodAbiliy) {
			var ability = _godPet.Ability;

			if (Config.godHPInTeam) addGodHp += ability.hpMax;
			if (Config.godATKInTeam) addGodAtk += ability.atk;
			if (Config.godRecoverInTeam) addGodRhp += ability.rhp;

			float percent = Config.godInTeamPercent;
			addGodHp *= percent; addGodAtk *= percent; addGodRhp *= percent;
		}

		var shader = Shader.Find("Unlit/Transparent Colored Additive");
		// index counts pets in team order and gives the stand position, the tags and the icon Tag.
		int index = 0;
		foreach (var petD in petTeam)
		{
			var petData = petD;
			Pet pet = null;

			createPetPanelObject (petData, true, delegate(PetPanel obj) {
				var tmpObj = obj;
				tmpObj.transform.parent = _PetHoldPlayers.transform;
				var localpos = Mode.GetPlayerPosition (index);

				tmpObj.setStandByPostion (localpos);
				pet = tmpObj._petObject.GetComponent<Pet>();
				pet.core = this;
				pet.transform.localScale = petScale;
				pet.listIndex = index;
				pet._tag = index;
				pet.setIsEnemy(false);
				_playerPets.Add (pet);

				// new kizuna feature
				if (isGuide == false && KizunaManager.Opened)
				{
					pet.kizunaOpen = true;
					pet.kizuna.Clear();
					if (IsPVPReplay) {
						pet.kizuna.AddRange (KizunaManager.GetActive (petData.pet_id, _currentBattle.Meta.pvpKizunaPlayer));
					}
					if (KizunaManager.Has(petData.pet_id))
					{
						pet.kizuna.AddRange(KizunaManager.GetActive (petData.pet_id));
					}
					foreach (var k in pet.kizuna)
					{
						if (k == null || k.affect == null)
							continue;
						k.affect.AffectTo(pet, k.value);
					}
				}

				// ABI Change
				BattleAbility abi = pet.GodAbility;
				abi.hp = abi.hpMax = (abi.hpMax + addGodHp);
				pet.GodAbility.atk += addGodAtk;
				pet.GodAbility.rhp += addGodRhp;

				if (IsPVPBattle) {
					BattleAbility abi0 = pet.Ability;
					abi0.hp = abi0.hpMax = abi0.hpMax * Config.pvpHpMultiple;
					pet.Ability.atk *= Config.pvpAtkMultiple;
					pet.Ability.rhp *= Config.pvpRhpMultiple;
					BattleAbility abi1 = pet.GodAbility;
					abi1.hp = abi1.hpMax = abi1.hpMax * Config.pvpHpMultiple;
					pet.GodAbility.atk *= Config.pvpAtkMultiple;
					pet.GodAbility.rhp *= Config.pvpRhpMultiple;
				}

				// The collider matches the sprite size so long presses reach onPetLongpressed with
				// this pet as its argument.
				var col = tmpObj._petObject.AddComponent<BoxCollider>();
				col.size = new Vector3(pet.GetComponent<UISprite>().width, pet.GetComponent<UISprite>().height, 0);

				// Add EventListener for PetLongPress
				var evt = tmpObj._petObject.AddComponent<SymeniaEventTrigger> ();
				var del = new EventDelegate (this, "onPetLongpressed");
				del.parameters [0] = new EventDelegate.Parameter (pet);
				evt.onLongPress.Add (del);

				// Each pet gets a battle icon under the grid, or under the board sprite when there
				// is no grid, with an 85 by 85 widget and collider.
				var newBag = UnityEngine.Object.Instantiate(_petIconPrefab);
				newBag.name = petData.pet_id;
				if(_playerPetsGrid != null)
					newBag.transform.parent = _playerPetsGrid.gameObject.transform;
				else
					newBag.transform.parent = _boardSprite.transform;
				newBag.transform.position = new Vector3(-10,0);
				newBag.transform.localScale = Vector3.one;
				newBag.GetComponent<UIWidget>().width = 85;
				newBag.GetComponent<BoxCollider>().size = new Vector3(85, 85, 0);

				var petIconContorller = newBag.GetComponent<PetIconController_v2>();
				petIconContorller._iconClicked = new PetIconController_v2.IconClickedDelegate (onPetIconClicked);
				petIconContorller.longPressed = new PetIconController_v2.LongPressDelegate (onPetIconLongpressed);
				SetPetIconMode (petIconContorller, petData);

				petIconContorller.rarity.gameObject.SetActive(false);
				petIconContorller.lb_level.gameObject.SetActive(false);
				petIconContorller.Tag = index;
				// Charge starts at zero and is raised later by UpdateAttackCharger.
				petIconContorller.SetAttackChargeValue (0, false);
				_petIconControllers.Add(petData.SerialId, petIconContorller);

				pet.battleIcon = petIconContorller;

				if (shader != null) petIconContorller._petSkillReadyMask.shader = shader;

				petIconContorller._petSkillReadyMask.GetComponent<UITweener>().enabled = false;
			});

			index++;
		}

		// Player passives run before HP is set, so setHP uses the maximum after passives; the bar
		// starts full.
		CheckPassiveSkills(true);

		float totalHP = 0f;
		foreach (var p in GetPlayerTeam())
		{
			var hp = p.GetMaxHP ();
			p.setHP (hp);
			totalHP += hp;
		}
		if (Mode != null) {
			Mode.PlayerHP = Mathf.FloorToInt (totalHP);
		}
		if (currentMode.ui.playerHpBar != null)
			currentMode.ui.playerHpBar.Set (Mathf.FloorToInt (totalHP), Mathf.FloorToInt (totalHP), false);
		if (Config.IsKenTest) {
			_playerPetsGrid.GetComponent<UIWidget>().alpha = ECoreGameComp.PLAYER_PET_GRID_ALPHA;
		}

		if (Config.battlePetMoveIn) {
			// The holder starts offset left by PET_HOLDER_ORI_LOCATION.
			_PetHoldPlayers.transform.localPosition = new Vector3((float)-ECoreGameComp.PET_HOLDER_ORI_LOCATION, 0f, 0f);
		}
	}

	/// <summary>
	/// Sets up the icon in battle mode and, when a grid exists, registers its skill-ready mask with
	/// a single SkillReadyLightControl added to the grid once.
	/// </summary>
	protected virtual void SetPetIconMode(PetIconController_v2 iconController, PetSerializedData_v2 petData)
	{
		if (iconController != null) {
			iconController.setupIcon (petData, PetIconController_v2.Mode.BattleIcon, false, true);
			// logic change between rom's NGUI version and new version
			if (_playerPetsGrid != null)
				NGUITools.AddMissingComponent<SkillReadyLightControl>(_playerPetsGrid.gameObject).Add(iconController._petSkillReadyMask);
		}
	}

	/// <summary>
	/// please reference onPetIconLongpressed
	/// </summary>
	protected virtual void PetGridMoveIn()
	{
		if (_playerPetsGrid != null) {
			_playerPetsGrid.enabled = false;

			for (int i = 0; i < _playerPetsGrid.transform.childCount; i++) {
				Transform pos = _playerPetsGrid.transform.GetChild (i);
				pos.localPosition = new Vector3((float)ECoreGameComp.PLAYER_PET_GRID_CHILD_X_POS * i, 0f, 0f);
			}
			TweenPosition.Begin(_playerPetsGrid.gameObject, 1f, ECoreGameComp.PLAYER_PET_GRID_TWEEN_START_POS);
		}
	}

	/// <summary>
	/// Check the team have guild upgrade affect in the first battle
	/// If got the affect, add the affect to the battle
	/// 3	HP up
	/// 4	HP recovery
	/// 5	Attack all
	/// 7	Attack red 
	/// 8	Attack blue
	/// 9	Attack green
	/// 10	Attack gold
	/// 11	Attack purple 
	/// </summary>
	protected void checkGuildAddtionEffect()
	{
		var buffs = new List<Status_Buff>();
		foreach (var kvp in ServerSettingManager.SharedManager.dict_GuildBuildingsInfo) {
			float addition = (float)kvp.Value.Addition;
			if (addition == 0f)
				continue;
			// Attack buffs use the floored value while the HP and recovery buffs keep the raw one,
			// so 2.7 gives attack 2 but HP 2.7; -1.5 floors to -2.
			int ai = Mathf.FloorToInt (addition);
			
			Status_Buff buf = null;
			switch (kvp.Key) {
			case "3":
				buf = new StatusHPMax () { extraPercent = addition, affectId = 20 };
				break;
			case "4":
				buf = new BuffAbility () { whichAbility = BuffAbility.Which.Recovery, v = addition, u = 1, affectId = 44 };
				break;
			case "5":
				buf = new BuffAttack () { u = 1, v = ai, affectId = 17 };
				break;
			case "7":
				buf = new BuffAttack () { u = 1, v = ai, block = BlockType.COLOR_RED, affectId = 49 };
				break;
			case "8":
				buf = new BuffAttack () { u = 1, v = ai, block = BlockType.COLOR_BLUE, affectId = 50 };
				break;
			case "9":
				buf = new BuffAttack () { u = 1, v = ai, block = BlockType.COLOR_GREEN, affectId = 51 };
				break;
			case "10":
				buf = new BuffAttack () { u = 1, v = ai, block = BlockType.COLOR_YELLOW, affectId = 52 };
				break;
			case "11":
				buf = new BuffAttack () { u = 1, v = ai, block = BlockType.COLOR_DARK, affectId = 53 };
				break;
			}

			if (buf != null) {
				buf.showOnDetail = false;
				buf.isEffect = true;
				buf.isPassive = true;
				// The sign of the addition decides whether the buff counts as positive or
				// negative.
				buf.isPositive = addition > 0;
				buf.isNegative = addition < 0;
				buffs.Add(buf);
			}
		}

        // add buff
        var playerPets = new List<Pet>(GetPlayerTeam());
		if (buffs.Count > 0 && playerPets.Count > 0) {
			List<SoundManger.SoundEffectType> sounds = new List<SoundManger.SoundEffectType>();
			foreach (var buf in buffs) {
				SkillAffectBuff_v2 aff = buf.GetBuffAffect ();
				// Sounds are collected once per icon kind and played only when this is not the
				// initial setup of the battle.
				switch (aff.IconId.ToLower()) {
				case "s1":
					sounds.AddUnqiue (SoundManger.SoundEffectType.battle_buff01);
					break;
				case "s2":
					sounds.AddUnqiue (SoundManger.SoundEffectType.battle_debuff01);
					break;
				case "s3":
					sounds.AddUnqiue (SoundManger.SoundEffectType.battle_buff02);
					break;
				case "s4":
					sounds.AddUnqiue (SoundManger.SoundEffectType.battle_debuff02);
					break;
				}

				foreach (var p in playerPets) {
					p.AddBuffPassive (buf);
				}
			}

			if (!isInitBattle) {
				foreach (var s in sounds) {
					SoundManger.PlaySound (s);
				}
			}
		}
    }

    /// <summary>
    /// Rebuilds passives for both sides, clearing blockDestroyPassive first so they do not pile up.
    /// </summary>
    protected void CheckPassiveSkills()
    {
        blockDestroyPassive.Clear();
		CheckPassiveSkills(true);
		CheckPassiveSkills(false);
    }

	/// <summary>
	/// The team list includes that side's god pet. The buffPassive lists are cleared before guild
	/// effects and passives are added back, so repeated calls replace rather than stack. Coop
	/// battles skip guild effects.
	/// </summary>
	protected void CheckPassiveSkills(bool isPlayer)
	{
		var petList = new List<Pet>(GetTeam(isPlayer, !isPlayer, true));
		if (isPlayer) {
			if (_godPet != null)
				petList.Add(_godPet);
		} else {
			if (_enemyGodPet != null) 
				petList.Add(_enemyGodPet);
		}

		foreach (var target in petList) {
			if (target != null)
				target.buffPassive.Clear();
		}

		if (isPlayer && !IsCoopBattle) {
			checkGuildAddtionEffect();
		}
		CheckPassiveSkills(petList);
		CheckDelayedSkills(petList);
	}

    /// <summary>
    /// Dead or null pets are skipped. A passive applies when it has no conditions or when
    /// checkConditionProperties accepts them.
    /// </summary>
    protected void CheckPassiveSkills(List<Pet> list)
    {
        foreach (var pet in list)
        {
			if (pet != null && pet.IsAlive()) {
				// check all skilltrees
				foreach (var skillPro in GetPassiveSkills(pet)) {
					if (skillPro.Conditions.Count <= 0 || checkConditionProperties(pet, skillPro.Conditions, 99)) {
						checkAffectProperties (pet, skillPro.Affects, false, true);
					}
				}
			}

        }
    }

	/// <summary>
	/// Yields lazily in a fixed order: the god's solid passives, the pet's solid passive, then
	/// every regular passive skill. Null sources are skipped.
	/// </summary>
	protected IEnumerable<SkillProperty_v2> GetPassiveSkills(Pet pet)
	{
		if (pet.GodData != null) {
			var data = pet.GodData;
			if (data.SolidPassiveSkills != null) {
				foreach (var skillPro in data.SolidPassiveSkills.Properties) {
					yield return skillPro;
				}
			}
		}
		if (pet.PetData != null) {
			var data = pet.PetData;
			if (data.SolidPassiveSkill != null) {
				foreach (var skillPro in data.SolidPassiveSkill.Properties) {
					yield return skillPro;
				}
			}
			if (data.PassiveSkills != null) {
				foreach (var passiveSkill in data.PassiveSkills) {
					foreach (var skillPro in passiveSkill.Properties) {
						yield return skillPro;
					}
				}
			}
		}
	}
}
