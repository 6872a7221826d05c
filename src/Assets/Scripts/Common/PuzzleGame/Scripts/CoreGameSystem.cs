/*
 * Runs the per-round bookkeeping of a puzzle battle and turns numeric skill parameters into board
 * queries, target lists and buffs. nextRound advances the mode and resets moves and per-pet round
 * state. It then fires round-end hooks on pet buffs, block-destroy triggers and move statuses,
 * removes the ended ones and refreshes targeting; in PVP it also counts down turns and enemy skill
 * cooldowns. The SC_ helpers map rune codes to block types or matching tiles and start interactive
 * or random block swaps. Each SAC pair first picks targets and then builds the effect for one
 * target. The coop hooks have empty bodies here and do nothing unless overridden.
 */
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

using Debug=QuaveNor;

public partial class CoreGameSystem : MonoBehaviour 
{
	/// <summary>
	/// The order of steps matters. Moves are reset before the label reads MoveGetLimit, and per-pet
	/// round data is cleared before any buff's WhenRoundEnd runs. Ended buffs are removed only
	/// after their round-end hooks have fired, so a buff that expires this round still gets its
	/// hook.
	/// </summary>
	protected internal virtual void nextRound()
	{
		this.Mode.NextRound();

		MoveReset();

		_moveCountLabel.text = MoveGetLimit(true).ToString();
		moveEnd();

		nextRoundAllPetsReset();

		blocks.appendage.NextRound();

		// Each pet returned by GetTeam is handled in turn: its status buffs run their round-end
		// hook, then its ended buffs are removed and its buff status is rechecked.
		foreach(Pet pet in GetTeam(true, true, true))
        {
			foreach(GameEngine_Pet.Skill.Status_Buff statusBuff in pet.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true,true,false))
            {
				statusBuff.WhenRoundEnd();
			}
			pet.RemoveEndedBuffs();
			pet.CheckBuffStatus();
		}
		foreach(BlockDestroyTrigger blockDestroyTrigger in GetAllBlockDestroyBuffs())
        {
			blockDestroyTrigger.WhenRoundEnd();
		}
		foreach(GameEngine_Pet.Skill.Status_Move statusMove in moveStatus)
        {
			statusMove.WhenRoundEnd();
		}
		// Ended block-destroy triggers and move statuses are removed here, after both loops above
		// have finished iterating them, not inside the loops.
		BlockDestroyEndRemove();
		MoveBuffEndRemove();

		// Only PVP counts down the turn and the enemy skill cooldowns. Player skill cooldowns tick
		// below in every mode.
		if(IsPVPBattle){
			decreaseTurn();
			descreaseEnemyPetsSkillTurn();
			updateTurnUI();
		}
		
		descreasePlayerPetsSkillTurn();

		if(IsCoopBattle)
			Coop_NextMember();

		// The parameterless overload drops null and dead pets from the target list and renumbers
		// the markers of the pets that remain.
		SelectedTargets();
		_isSwitchingFromPlayerToEnemyAttack = true;
		_pushingNewSpeialBlocks.Clear();

		// In coop the next member takes over above, so board hints and skill readiness are not
		// refreshed here.
		if(!IsCoopBattle)
		{
			displayAvailableBlocks();
			checkPlayerPetsSkillReady();

			// A normal battle with no moves left destroys the currently selected blocks at once,
			// without waiting for input; this is done through a cast to GameSystem_LinkMatch.
			if(IsNormalBattle && MoveGetRemain() <= 0)
			{
				var gs = this as GameSystem_LinkMatch;
				gs.DestroySelectedBlocks();	//強制消し
			}
		}
    }

    /// <summary>
    /// Shows the warning only when the predicted enemy damage for this round is at least the
    /// player's HP. For example, 120 damage against 100 HP shows it and 90 damage hides it. The
    /// animation is rewound and set looping on every call, whether the warning ends up shown or
    /// hidden.
    /// </summary>
    public virtual void WillDeadThisRound()
	{
	    if (Config.showWarningIfWillDead && deadWarning != null)
	    {
	        var damage = WillDamageInThisRound();
	        var hp = currentMode.GetPlayerHP();

	        this.deadWarning.gameObject.SetActive(damage >= hp);
	        var anim = this.deadWarning.GetComponent<Animation>();
	        anim.Rewind();
	        anim.wrapMode = WrapMode.Loop;
	        anim.Play(PlayMode.StopAll);
	    }
	}

	/// <summary>
	/// For each enemy pet, adds the final damage of its predicted attack against each of its attack
	/// targets. An enemy with no targets or no predicted attack adds nothing. An enemy that hits
	/// two targets for 30 and 40 adds 70.
	/// </summary>
	protected virtual int WillDamageInThisRound()
	{
		int damage = 0;

		foreach (var pet in GetEnemyTeam (true))
		{
		    var wdt = WillDamageInThisRound(pet);
		    if (wdt != null && pet.attackTargets.Count > 0)
            {
                foreach (var p in pet.attackTargets)
                {
                    damage += calculateFinalDamage(wdt, p, pet);
                }
            }
		}

		return damage;
	}

	/// <summary>
	/// A skill counts as due when its cooldown is at most 1, or at most 0 while the state is
	/// already GAME_ATTACKING. So a cooldown of 1 counts outside the attack phase but not during
	/// it. If no skill attack results, this falls back to a normal attack computed with the fixed
	/// argument 3.
	/// </summary>
	protected virtual CurrentRoundAttack WillDamageInThisRound(Pet pet)
	{
		CurrentRoundAttack atk = null;
		int cd = 1;
		if (this._gameState == GameState.GAME_ATTACKING) cd = 0;
		if (pet.GetSkillCD() <= cd)
			atk = calculateCurrentSkillDamage(pet, (GameEngine_Pet.Skill.SkillInfo_v2)pet.runtimeSkill, false);

		return atk ?? calculateCurrentTurnNormalDamage(pet, 3, false);
	}

    /// <summary>
    /// The action holds everything that follows the boss entry: it clears isBossEntry, resumes
    /// round play, notifies the mode and shows each enemy's skill-turn badge only if that enemy has
    /// a skill. When there is a pre-boss story, an open detail popup is destroyed and a skill alert
    /// is cancelled first, and the action runs as the story's callback. Otherwise it runs at once.
    /// </summary>
    public virtual void BossEntryFinished()
	{
	    System.Action action = (() =>
	    {
	        isBossEntry = false;
	        StepPlayRound();
            Mode.BossEntry();
            
            foreach (Pet pet in this.GetEnemyTeam(true))
            {
                pet._skillTurnLabel.transform.parent.gameObject.SetActive(pet.runtimeSkill.HasSkill);
            }
	    });
	    if (preBossStory != null)
	    {
	        if(_petBattleDetailPopup != null)
	        {
	            UnityEngine.GameObject.Destroy(_petBattleDetailPopup.gameObject);
	        }
	        if(_skillAlert != null)
	        {
	            _skillAlert.OnClick_Cancel();
	        }
            ui.Story.Show(preBossStory, true, action);
	    }
	    else
	    {
	        action();
	    }
	}

    /// <summary>
    /// Clears the on-board skill flag before the skill plays. In coop this resets the turn timer;
    /// in a normal-mode battle, a cast by a player pet is recorded on the mission marker.
    /// </summary>
    protected virtual void PetSkillcast(Pet pet)
    {
        _skillOnBoard = false;
        petSkillPlay(pet);
		if(IsCoopBattle){
			Coop_ResetTimer();
		}
		else if(Mode is BattleMode_Normal && !pet.IsEnemy)
		{
			modeNormal.missionMarker.hasUsePetSkill = true;
		}
		
		// The icon cooldown comes from the first active skill's cd converted to int, so 3.0 shows
		// 3.
		_petIconControllers[pet.PetData.SerialId].SetSkillCDValue((int)pet.PetData.ActiveSkills[0].cd);
		checkPlayerPetsSkillReady();
    }

    /// <summary>
    /// These input handlers have empty bodies and do nothing unless overridden.
    /// </summary>
    public virtual void onPetClicked(Pet pet)
    {}
    public virtual void onPetLongpressed(Pet pet)
    {}
    public virtual void onPetIconClicked(PetIconController_v2 petIcon)
    {}
    public virtual void onPetIconLongpressed(PetIconController_v2 petIcon)
    {}

	/// <summary>
	/// Because these bodies are empty, calls such as Coop_NextMember from nextRound and
	/// Coop_ResetTimer from PetSkillcast have no effect unless overridden.
	/// </summary>
	protected virtual void Coop_Alive()
	{}
	protected virtual void Coop_RandomTable()
	{}
	protected virtual void Coop_Timer(int remain)
	{}
	protected virtual void Coop_RenewGameBoard()
	{}
	protected virtual void Coop_ReplaceBlock(int x, int y, int type, bool effect, float delay)
	{}
	protected virtual void Coop_DestroyBlocks(List<Block> dBlocks)
	{}
	protected virtual void Coop_HostDone()
	{}
	protected virtual void Coop_RoundLogSent()
	{}
	protected virtual void Coop_BattleEndSent()
	{}
	protected virtual void Coop_ClientDone()
	{}
	protected virtual void Coop_PlayTurn()
	{}
	protected virtual void Coop_Linking(List<Block> list)
	{}
	protected virtual void Coop_SelectEnemy()
	{}
	protected virtual void Coop_SkillNotice(string pet)
	{}
	protected virtual void Coop_SkillCancel(string who)
	{}
    protected virtual void Coop_SkillCast(string pet)
	{}
	protected virtual void Coop_SkillSwap(int remain)
	{}
	protected virtual void Coop_GodNotice(bool firstSkill)
	{}
	protected virtual void Coop_GodCancel(){}
	protected virtual void Coop_GodCast(bool firstSkill)
	{}
	protected virtual void Coop_Kick(string who, string takeover)
	{}
    protected virtual void Coop_TouchWait(List<Block> tBlock){}
	public virtual void Coop_ResetTimer(){}
	public virtual void Coop_NextMember(){}
	/// <summary>
	/// These coroutine hooks yield once and then end, so a caller that waits on one resumes after a
	/// single frame.
	/// </summary>
	protected virtual IEnumerator Coop_PlayTurn_WaitMembersDoneProcess()
	{
		yield return null;
	}
	protected virtual IEnumerator WaitHostDoneAndNoticeImDone()
	{  
        yield return null;
	}

    /// <summary>
    /// The per-frame driver does nothing during battle setup or in states that
    /// CoreGameHelper.CanUpdate rejects. Screen shaking and updateWorking run only once the team
    /// and waves exist, start is allowed and the game is not paused.
    /// </summary>
    public virtual void Update()
	{
		if(isInitBattle){
			return;
		}

		if(!CoreGameHelper.CanUpdate(_gameState))
			return;

		if(_myTeam != null && _waves != null && shouldStart && _gameState != GameState.GAME_PAUSED)
		{
		    updateShakingScreen();
			updateWorking();
		}
	}

	/// <summary>
	/// Each parent is toggled only when its active state differs from the requested one.
	/// </summary>
	protected virtual void ActivatePetPanels(bool activate)
	{
		foreach (Pet p in _playerPets)
		{
			if(p.transform.parent.gameObject.activeSelf != activate)
				p.transform.parent.gameObject.SetActive(activate);
		}
	}

	/// <summary>
	/// Clears a pet's pending skill and normal attacks and its last final damage; a null pet is
	/// ignored.
	/// </summary>
	protected void resetPetDmgContainer(Pet pet)
	{
		if (pet != null)
		{
			pet.CurrentSkillAttack = null;
			pet.CurrentNormalAttack = null;
			pet.PreviousFinalDamage.Value = 0;
		}
	}
	private void nextRoundAllPetsReset()
	{
		resetPetListRound (_playerPets);
		resetPetListRound (_enemyPets);
	}

	/// <summary>
	/// A null list and null entries are skipped. Every non-null pet is marked as not yet attacked
	/// for the new round.
	/// </summary>
	private void resetPetListRound(List<Pet> petList)
	{
		if (petList != null)
		{
			foreach (Pet pet in petList)
			{
				resetPetRound (pet);
				if (pet != null)
				{
					pet.AttackFinished = false;
				}
			}
		}
	}
	
	/// <summary>
	/// resetAttackCharge stays true outside normal, coop and guild-boss battles, so charge is
	/// cleared every round there. In those three modes it is cleared only when MoveGetRemain() is 0
	/// or less; with 2 moves left, the normal attack and the charge icon carry into the next move.
	/// Both branches clear the rune count, skill attack, target maps, hit factor, final damage and
	/// reflection damage.
	/// </summary>
	private void resetPetRound(Pet pet)
	{
		if (pet != null)
		{
			bool resetAttackCharge = true;

			if (IsPVPBattle)
			{
				resetAttackCharge = true;
			}

			if(IsNormalBattle || IsCoopBattle || IsGuildBoss) {
				resetAttackCharge = MoveGetRemain() <= 0;
			}

			if (resetAttackCharge)
			{
				pet.roundDestroyRune.Value = 0;
				pet.CurrentNormalAttack = null;
				pet.CurrentSkillAttack = null;

				pet.AttackOnTarget.Clear();
				pet.DamagePercent.Clear();
				pet.DamageOnTarget.Clear();
	
				pet.HitTotalFactor = 0.0f;
				pet.PreviousFinalDamage.Value = 0;


				pet.ReflectionDamage.Value = 0;


				// Only a living player pet with data has its charge icon set back to 0, with
				// animation.
				if (!pet.IsEnemy && pet.PetData != null && pet.IsAlive())
				{
					SetPlayerAttackCharge(pet.PetData.SerialId, 0, true);
				}
			}
			else
			{
				pet.roundDestroyRune.Value = 0;
				
				pet.CurrentSkillAttack = null;


				pet.AttackOnTarget.Clear();
				pet.DamagePercent.Clear();
				pet.DamageOnTarget.Clear();
	
				pet.HitTotalFactor = 0.0f;
				pet.PreviousFinalDamage.Value = 0;


				pet.ReflectionDamage.Value = 0;
			}
		}
	}

	
	
	/// <summary>
	/// Does nothing when the icon map is null or has no entry for the serial id.
	/// </summary>
	public void SetPlayerAttackCharge(string SerialID, int Value = 0, bool animation = true)
	{
		if (_petIconControllers != null && _petIconControllers.ContainsKey (SerialID) == true)
		{
			_petIconControllers[SerialID].SetAttackChargeValue(Value, animation);
		}
	}

	private void activatePlayerHPBar(bool Activate)
	{
		foreach (Pet pet in _playerPets)
		{
			if (pet.HPBarObject != null)
			{
				pet.HPBarObject.SetActive(Activate);
			}
			if (pet.BuffIconConainer != null)
			{
				pet.BuffIconConainer.gameObject.SetActive(Activate);
			}
		}
	}
	/// <summary>
	/// Enemy HP bars stay hidden in PVP even when Activate is true. Buff icons follow Activate in
	/// every mode.
	/// </summary>
	private void activateEnemyHPBar(bool Activate)
	{
		foreach (Pet pet in _enemyPets)
		{
			if (pet != null && pet.HPBarObject != null)
			{
				pet.HPBarObject.SetActive(Activate ? !IsPVPBattle : false);
			}

			if (pet != null && pet.BuffIconConainer != null)
			{
				pet.BuffIconConainer.gameObject.SetActive(Activate);
			}
		}
	}
	/// <summary>
	/// Replaces the selection. Every enemy marker is turned off, and only living enemy pets from
	/// whichs are kept, without duplicates, via AddUnqiue. Markers are then numbered by list
	/// position, so the first pet gets order 0.
	/// </summary>
	public void SelectedTargets(List<Pet> whichs)
	{
		foreach (Pet p in this.GetEnemyTeam(true))
		{
			p.targetMarker.Off();
		}
		
		targetedPets.Clear();
		foreach (Pet p in whichs)
		{
			if (p != null && p.IsAlive() && p.IsEnemy)
				targetedPets.AddUnqiue(p);
		}

		for (int i = 0; i < targetedPets.Count; ++i)
		{
			TargetMarker marker = targetedPets[i].targetMarker;
			marker.SetOrder(i);
			marker.On();
		}
	}
	/// <summary>
	/// Walks the list with a manual index so that RemoveAt does not skip entries; i advances only
	/// when the current pet is kept. For [A, dead B, C], B is removed at index 1 and C is then
	/// checked at that same index. Markers of dead pets are turned off, while null entries are
	/// simply dropped.
	/// </summary>
	public void SelectedTargets()
	{
		int i = 0;
		while (i < targetedPets.Count)
		{
			Pet p = targetedPets[i];
			if (p == null)
			{
				targetedPets.RemoveAt(i);
			}
			else if (p.IsDead())
			{
				p.targetMarker.Off();
				targetedPets.RemoveAt(i);
			}
			else
			{
				++i;
			}
		}
		
		for (int j = 0; j < targetedPets.Count; ++j)
		{
			TargetMarker marker = targetedPets[j].targetMarker;
			marker.SetOrder(j);
			marker.On();
		}
	}

	/// <summary>
	/// 略過神回合的技能演出
	/// </summary>
	public void OnClick_SkipAni()
	{
		// Acts only during a god cut scene with godSkill set. It sets the skip flag on both this
		// system and the skill, and hides the skip button.
		if (godCutScene && godSkill != null)
		{
			skipCutScene = true;
			godSkill.skipCutScene = true;
			Spine.Event eventData = new Spine.Event(new Spine.EventData("Hit")) { Float = 1f };
			Spine.TrackEntry target = godSkill.SkeletonAnim.state.GetCurrent (godSkill._skillCastAnimatinTrackIndex);
			// Moving the cast track's time to its end finishes that animation immediately.
			target.Time = target.EndTime;
			godSkill.SkeletonAnim.gameObject.SetActive(true);
			ui.btnSkipAni.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// These context-menu entries show each story node with the same display flag as in play, but
	/// with no completion callback.
	/// </summary>
	[ContextMenu("ShowPreStory")]
	public void ShowPreStory()
	{
		ui.Story.Show(preStoryNode, true, null);
	}

	[ContextMenu("ShowPostStory")]
	public void ShowPostStory()
	{
		ui.Story.Show(postStoryNode, true, null);
	}

	[ContextMenu("ShowBossStory")]
	public void ShowBossStory()
	{
		ui.Story.Show(preBossStory, true, null);
	}

	/// <summary>
	/// Codes 55 and 29 are first replaced by SC_RandomBaseRune's result and then mapped like any
	/// other code. Each base colour has two codes, so 1 and 51 both give COLOR_RED. Any code
	/// without a case returns BlockType.NONE.
	/// </summary>
	internal BlockType SC_RuneSR(int r)
	{
		if( r == 55 || r == 29 ){
			r = SC_RandomBaseRune();
		}
		switch(r){
			case 1: case 51: return BlockType.COLOR_RED;
			case 2: case 52: return BlockType.COLOR_BLUE;
			case 3: case 53: return BlockType.COLOR_GREEN;
			case 4: case 54: return BlockType.COLOR_YELLOW;

			case 9: return BlockType.MATCHED_HEAL1;
			case 10:return BlockType.MATCHED_HEAL2;
			case 11:return BlockType.MATCHED_HEAL3;
			case 12:return BlockType.MATCHED_1LINE;
			case 13:return BlockType.MATCHED_2LINES;
			case 14:return BlockType.MATCHED_3LINES;
			case 15:return BlockType.MATCHED_THUNDER1;
			case 16:return BlockType.MATCHED_THUNDER2;
			case 17:return BlockType.MATCHED_THUNDER3;
			
			//案列新的技能livelink
			case 21:return BlockType.MATCHED_BOMB1;
			// Bomb levels do not follow code order: 21 gives BOMB1, 32 gives BOMB2 and 22 gives
			// BOMB3.
			case 32:return BlockType.MATCHED_BOMB2;
			case 22:return BlockType.MATCHED_BOMB3;
				
			case 34: return BlockType.DEATH_BLOCK; // For PET ONLY
		}
		
		return BlockType.NONE;
	}
	/// <summary>
	/// Scans every non-null tile of _tiles and collects the blocks that match rune code r. Unlike
	/// SC_RuneSR, only 55 is randomised here. When withLevel is false, the heal, line, thunder and
	/// bomb codes match any level of their kind; for example, 13 then matches every line block, not
	/// just level-2 lines. Code 99 adds every block, and any other code without a case adds
	/// nothing.
	/// </summary>
	internal List<Block> SC_RunesInBoard(int r, bool withLevel = true)
	{
		if( r == 55 ){
			r = SC_RandomBaseRune();
		}
		
		List<Block> ss = new List<Block>();
		Block b;
		
		Block[,] m = _tiles;
		int rs = m.GetLength(0);
		int cs = m.GetLength(1);
		for(int x = 0; x < rs; x++)
		{
			for(int y = 0; y < cs; y++)
			{
				b = m[x,y];
				if(b != null)
				{
					bool h = false;
					switch(r){
					case 1: case 51: h = b.isRed(); break;
					case 2: case 52: h = b.isBlue(); break;
					case 3: case 53: h = b.isGreen(); break;
					case 4: case 54: h = b.isYellow(); break;
					// Code 5 matches any of the four base colours and code 7 matches every block.
					// Codes 37 to 40 match non-special blocks that are not the named colour, and
					// code 41 matches any level-1 special block.
					case 5: h = (b.isRed () || b.isBlue () || b.isGreen () || b.isYellow ()); break;
					case 7: h = true; break;
					case 9: h = withLevel ? b.isHeal1 () : b.isHeal (); break;
					case 10: h = withLevel ? b.isHeal2 () : b.isHeal(); break;
					case 11: h = withLevel ? b.isHeal3 () : b.isHeal (); break;
					case 12: h = withLevel ? b.isLine1 () : b.isLine (); break;
					case 13: h = withLevel ? b.isLine2 () : b.isLine (); break;
					case 14: h = withLevel ? b.isLine3 () : b.isLine (); break;
					case 15: h = withLevel ? b.isThunder1 () : b.isThunder (); break;
					case 16: h = withLevel ? b.isThunder2 () : b.isThunder (); break;
					case 17: h = withLevel ? b.isThunder3 () : b.isThunder (); break;

						//案列新的技能livelink
					case 21: h = withLevel ? b.isBomb1 () : b.isBomb (); break;
					case 32: h = withLevel ? b.isBomb2 () : b.isBomb (); break;
					case 22: h = withLevel ? b.isBomb3 () : b.isBomb (); break;
						
					case 37: h = !b.isSpecialBlock() && !b.isBlue (); break;
					case 38: h = !b.isSpecialBlock() && !b.isRed (); break;
					case 39: h = !b.isSpecialBlock() && !b.isGreen (); break;
					case 40: h = !b.isSpecialBlock() && !b.isYellow (); break;
					case 41: h = b.isLine1() || b.isBomb1() || b.isThunder1() || b.isHeal1 (); break;
					}
					if(h || r == 99){
						ss.Add (b);
					}
				}
			}
		}
		

		return ss;
	}

	/// <summary>
	/// Returns one stat chosen by b: 2 gives HP, 3 gives recovery, 4 gives the sum of all three,
	/// and 1 or any other value gives attack. With getCurrent the values are read live from the
	/// pet. Otherwise they come from GodData if present, else from PetData, converted through int,
	/// and stay 0 when neither exists.
	/// </summary>
	private float SC_PetAbility(Pet pet, int b, bool getCurrent = true)
	{
		float value = 0;
		
		float a = 0;
		float h = 0;
		float r = 0;
		if (getCurrent)
		{
			a = pet.GetAttack (true, BlockType.ANY_COLOR);
			h = pet.GetHP ();
			r = pet.GetRHP (true);
		}
		else
		{
			if (pet.GodData != null)
			{
				a = (int)pet.GodData.Attack;
				h = (int)pet.GodData.CurrentHP;
				r = (int)pet.GodData.RecoveryHP;
			}
			else if(pet.PetData != null)
			{
				a = (int)pet.PetData.Attack;
				h = (int)pet.PetData.CurrentHP;
				r = (int)pet.PetData.RecoveryHP;
			}
		}

		float guideRaidAttack = 0.0f;
		float guideRaidRhp = 0.0f;
		// Raid buffs in a guild-boss battle add to attack and recovery but never to HP. With
		// attack 100 plus an addon of 20, HP 500 and recovery 30, b = 4 gives 650.
		if (IsGuildBoss)
		{

			var mode = this.modeGuildBoss;
			foreach (var raidAbility in mode.GetRaidBuffs<RaidAbility>())
			{
				if (raidAbility is RaidAbility.Attack)
				{
					guideRaidAttack += raidAbility.GetAddon(a, pet.GetClan(true).ID, 0);
				}
				if (raidAbility is RaidAbility.RHP)
				{
					guideRaidRhp += raidAbility.GetAddon(r, pet.GetClan(true).ID, 0);
				}
			}
		}

		switch (b)
		{
			case 1:
			default:
				value = a + guideRaidAttack;
				break;
			case 2:
				value = h;
				break;
			case 3:
				value = r + guideRaidRhp;
				break;
			case 4:
				value = a + h + r + guideRaidAttack + guideRaidRhp;
				break;
		}

		return value;
	}
	
	// @return - true: 执行滑动方块并继续出发技能 / false: 中断技能释放
	public bool SC_RuneSwap(Pet pet, List<Block> able, int count, BlockType type)
	{
		if(IsCoopBattle)
		{
			coopIsMySwap = coopOwnedPet.Contains(pet.PetData.SerialId);
		}
		
		if (pet.kizunaOpen)
		{
			count += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.SwapBlockCount>(pet, count);
		}
                
		if(able.Count >= count){
			changeGameState(GameState.GAME_SWAP_BLOCK);
			foreach(Block b in able){
				b.CanSelect = true;
				b.EditingIndicator.gameObject.SetActive(true);
			}
			selectedBlockMode = BlockAvailableMode.SwapOnly;
			displayAvailableBlocks();
			
			swapCount = count;
			
			swapToBlockType = type;
			swapTips = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SwapTip") as GameObject);
			
			swapTips.transform.parent = _drawAfter.transform;
			swapTips.transform.localScale = Vector3.one;
			swapTips.transform.localPosition = new Vector3(0.0f, 165.0f, 0.0f);
			
			swapTips.GetComponent<SwapTip>().LimitCount = swapCount;
			
		
			GameObject go;
			// Type values below 200 are built through pushNewColorBlock; all others are built as
			// special block objects.
			if ((int)swapToBlockType < 200)
				go = pushNewColorBlock((int)swapToBlockType, true);
			else
				go = this.pushNewSpecialBlockObjectForType(swapToBlockType, BlockItemGroup.SBG_UNKNOWN, true);	
			go.transform.parent = swapTips.transform;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = new Vector3(-40.0f, 35.0f, 0.0f);
			go.GetComponent<UISprite>().depth = 100;
			go.GetComponent<UISprite>().color = Color.white;

			_skillOnBoard = true;

		
			return true;
		} else {
			_skillOnBoard = false;
			return SC_RuneSwapAuto(pet, able, count, type);
		}
	}

	// @return - true: 执行滑动方块并继续出发技能 / false: 中断技能释放
	public bool SC_RuneSwapAuto(Pet pet, List<Block> able, int count, BlockType type)
	{
		if(able.Count > 0 && type != BlockType.NONE)
		{
			if (pet.kizunaOpen)
			{
				count += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.SwapBlockCount>(pet, count);
			}

			List<Block> swapBlocks = new List<Block>();
			
			for(int i = 0; i < count && able.Count > 0; i++){
				int idx = _arcR.Next(able.Count, string.Empty);
				
				swapBlocks.Add(able[idx]);
				
				able.RemoveAt(idx);
			}
            
           swapToBlockType = type;
		
			if(swapBlocks.Count > 0){
				foreach(Block b in swapBlocks){
					StartCoroutine(this.replaceBlockBySkill(0.5f, swapToBlockType, b, true, 0.0f, GameState.GAME_PLAYING));
				}
			}
			
			return swapBlocks.Count > 0 ? true : false;
		}
        return false;
	}
	
    /// <summary>
    /// Targets are filtered by the first faction ID and the first characteristic ID only.
    /// </summary>
    protected List<Pet> SAC2(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
	{
		int f = pp.AffectFactions[0].ID;
		int c = pp.AffectCharacteristics[0].ID;
		return SC_FindTargets(pet, f, c);
	}
	/// <summary>
	/// Index 0 gives the every-condition value (floored) and its unit; index 1 gives the buff
	/// amount and its unit.
	/// </summary>
	protected GameEngine_Pet.Skill.Buff2 SAC2(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target, bool isPassive)
	{
		return new GameEngine_Pet.Skill.Buff2()
		{
			whichAbility = (GameEngine_Pet.Skill.BuffAbility.Which)pp.AffectAbilityValues[0].ID,
			v = (float)pp.AffectValues[1].Value,
			u = pp.AffectUnits[1].ID,
			everyV = Mathf.FloorToInt((float)pp.AffectValues[0].Value),
			everyU = (SkillConditionUnit)pp.AffectUnits[0].ID,
			isEffect = true
		};
	}

	protected List<Pet> SAC6(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
	{
		int f = pp.AffectFactions[0].ID;
		int c = pp.AffectCharacteristics[0].ID;
		return SC_FindTargets(pet, f, c);
	}
	/// <summary>
	/// Raises the target's skill cooldown by the first affect value floored, so 2.7 adds 2.
	/// </summary>
	protected void SAC6(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
	{
		int i = Mathf.FloorToInt((float)pp.AffectValues[0].Value);
		target.IncSkillCD(i);
	}
    
	/// <summary>
	/// Filters by the first faction, characteristic, property and clan IDs.
	/// </summary>
	protected List<Pet> SAC9(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
	{
		int f = pp.AffectFactions[0].ID;
		int c = pp.AffectCharacteristics[0].ID;
		int pr = pp.AffectPropertys[0].ID;
		int cl = pp.AffectClans[0].ID;
		return SC_FindTargets(pet, f, c, pr, cl);
	}
    
	protected List<Pet> SAC10(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
	{
		int f = pp.AffectFactions[0].ID;
		int c = pp.AffectCharacteristics[0].ID;
		int pr = pp.AffectPropertys[0].ID;
		return SC_FindTargets(pet, f, c, pr);
	}

	/// <summary>
	/// The buff id comes from AffectBuffs[0], the amount and unit from index 1, and the duration
	/// count (floored) and unit from index 2. Timing, affect id and the effect flag are set only
	/// when BuffFromID yields a buff; a null is returned as it is.
	/// </summary>
	protected GameEngine_Pet.Skill.StatusLimit SAC10(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target)
	{
		int i = Mathf.FloorToInt((float)pp.AffectValues[2].Value);
		int u = pp.AffectUnits[2].ID;
		int b = pp.AffectBuffs[0].ID;
		float v = (float)pp.AffectValues[1].Value;
		int u2 = pp.AffectUnits[1].ID;
		GameEngine_Pet.Skill.StatusLimit sl = BuffFromID(pet, target, b, v, u2);
		if (sl != null)
		{
			sl.SetTiming(i, u);
			sl.affectId = b;
			sl.isEffect = true;
		}
		return sl;
	}
	
	/// <summary>
	/// Builds a buff that carries the amount for the attack-up, attack-down, defence-up,
	/// defence-down and heal-up id groups below. Colour-specific ids limit typeOnly to one colour,
	/// and the other ids leave it unset. Attack-up and defence-up amounts first get a kizuna boost
	/// added when the caster's kizuna is open. Any other id falls to the two-argument BuffFromID
	/// built from the target alone.
	/// </summary>
	private static GameEngine_Pet.Skill.StatusLimit BuffFromID (Pet pet, Pet target, int b, float v, int u)
	{
		GameEngine_Pet.Skill.StatusLimit sl = null;
		switch (b)
		{
			case 9: //ATTACK_UP1
			case 11:
			case 33:
			case 34:
			case 35:
			case 36:
			case 45:
			case 46:
			case 47:
			case 48:
			case 70:
			case 73:
				if (pet.kizunaOpen)
				{
					v += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.AttackUp>(pet, v);
				}
				GameEngine_Pet.Skill.BuffAttackDamage.Up aup = new GameEngine_Pet.Skill.BuffAttackDamage.Up()
				{
					v = v,
					u = u
				};
				if (b == 33 || b == 45)
				{
					aup.typeOnly = BlockType.COLOR_RED;
				}
				else if (b == 34 || b == 46)
				{
					aup.typeOnly = BlockType.COLOR_BLUE;
				}
				else if (b == 35 || b == 47)
				{
					aup.typeOnly = BlockType.COLOR_GREEN;
				}
				else if (b == 36 || b == 48)
				{
					aup.typeOnly = BlockType.COLOR_YELLOW;
				}
				else if (b == 70 || b == 73)
				{
					aup.typeOnly = BlockType.COLOR_DARK;
				}
				sl = aup;
				break;
			case 42: //ATTACK_DOWN1
			case 43:
			case 59:
			case 60:
			case 61:
			case 62:
			case 63:
				GameEngine_Pet.Skill.BuffAttackDamage.Down adn = new GameEngine_Pet.Skill.BuffAttackDamage.Down()
				{
					v = v,
					u = u
				};
				if (b == 59)
				{
					adn.typeOnly = BlockType.COLOR_RED;
				}
				else if (b == 60)
				{
					adn.typeOnly = BlockType.COLOR_BLUE;
				}
				else if (b == 61)
				{
					adn.typeOnly = BlockType.COLOR_GREEN;
				}
				else if (b == 62)
				{
					adn.typeOnly = BlockType.COLOR_YELLOW;
				}
				else if (b == 63)
				{
					adn.typeOnly = BlockType.COLOR_DARK;
				}
				sl = adn;
				break;
			// Defence up is built as BuffSelfDamage.Down and defence down as BuffSelfDamage.Up.
			case 12: //DEFENSE_UP1
			case 13:
			case 23:
			case 24:
			case 25:
			case 26:
			case 27:
			case 28:
			case 29:
			case 30:
			case 57:
			case 72:
				if(pet.kizunaOpen)
				{
					v += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DefenceAttack>(pet, v);
				}
				GameEngine_Pet.Skill.BuffSelfDamage.Down def = new GameEngine_Pet.Skill.BuffSelfDamage.Down()
				{
					v = v,
					u = u
				};
				if (b == 24 || b == 28)
				{
					def.typeOnly = BlockType.COLOR_RED;
				}
				else if (b == 25 || b == 29)
				{
					def.typeOnly = BlockType.COLOR_BLUE;
				}
				else if (b == 23 || b == 27)
				{
					def.typeOnly = BlockType.COLOR_GREEN;
				}
				else if (b == 26 || b == 30)
				{
					def.typeOnly = BlockType.COLOR_YELLOW;
				}
				else if (b == 57 || b == 72)
				{
					def.typeOnly = BlockType.COLOR_DARK;
				}
				sl = def;
				break;
			case 15: //DEFENSE_DOWN
			case 37:
			case 38:
			case 39:
			case 40:
			case 41:
			case 58:
				GameEngine_Pet.Skill.BuffSelfDamage.Up ddn = new GameEngine_Pet.Skill.BuffSelfDamage.Up()
				{
					v = v,
					u = u
				};
				if (b == 38)
				{
					ddn.typeOnly = BlockType.COLOR_RED;
				}
				else if (b == 39)
				{
					ddn.typeOnly = BlockType.COLOR_BLUE;
				}
				else if (b == 40)
				{
					ddn.typeOnly = BlockType.COLOR_GREEN;
				}
				else if (b == 41)
				{
					ddn.typeOnly = BlockType.COLOR_YELLOW;
				}
				else if (b == 58)
				{
					ddn.typeOnly = BlockType.COLOR_DARK;
				}
				sl = ddn;
				break;
			case 14: //HEAL_UP
				// Heal up keeps the amount v but not the unit u.
				sl = new GameEngine_Pet.Skill.Buff14()
				{
					v = v
				};
				break;
		}
		if (sl == null)
		{
			sl = BuffFromID(target, b);
		}
		return sl;
	}

	/// <summary>
	/// Filters by the first faction, characteristic and property IDs.
	/// </summary>
	protected List<Pet> SAC11(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp)
	{
		int f = pp.AffectFactions[0].ID;
		int c = pp.AffectCharacteristics[0].ID;
		int pr = pp.AffectPropertys[0].ID;
		return SC_FindTargets(pet, f, c, pr);
	}

	/// <summary>
	/// Unlike SAC10, the buff comes from the two-argument BuffFromID on the target, so neither an
	/// amount from the data nor a kizuna boost is applied. The duration count (floored) and its
	/// unit come from index 1.
	/// </summary>
	protected GameEngine_Pet.Skill.Status_Buff SAC11(Pet pet, GameEngine_Pet.Skill.EffectProperty_v2 pp, Pet target, bool isPassive)
	{
		int i = Mathf.FloorToInt((float)pp.AffectValues[1].Value);
		int u = pp.AffectUnits[1].ID;
		int b = pp.AffectBuffs[0].ID;
		GameEngine_Pet.Skill.StatusLimit sl = BuffFromID(target, b);
		if (sl != null)
		{
			sl.SetTiming(i, u);
			sl.affectId = b;
			sl.isEffect = true;
		}
		return sl;
	}
}
