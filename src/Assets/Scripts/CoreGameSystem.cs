/*
 * Runs the battle flow of a block-matching game in this part of CoreGameSystem: handing out pooled
 * blocks, stepping rounds, choosing which pets cast skills, and applying damage and healing to
 * pets or to team HP pools. A round starts in StepPlayRound. After a move, moveEnd runs.
 * checkEnemyBlocks leads into chargePlayerPetsAttack and the OnFinishedChargingPlayerPetsAttack
 * coroutine. That path ends in a skill cast, normal attacks, or the enemy checks that call
 * roundEnd and afterRoundEnd, which loops back into StepPlayRound. Shared state includes Mode
 * (round, combo and move counters), the pet lists, the _tiles grid and the buff lists moveStatus
 * and blockDestroyActives. Many steps are coroutines that wait briefly or restart themselves until
 * animations finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CoreGameSystem : MonoBehaviour
{
    // Block
    public GameObject pushNewColorBlock(int blockTypeInt, bool forceNew = false)
    {
        // get prefab by pool
        if (blockTypeInt < 1 || blockTypeInt > _blocksPrefab.Length)
        {
            // An out-of-range type id falls back to type 1, so both 0 and _blocksPrefab.Length + 1
            // end up using pool 0.
            blockTypeInt = 1;
        }
        // Block types are 1-based, while poolBlocks and _blocksPrefab are 0-based, so type 3 uses
        // poolBlocks[2] and _blocksPrefab[2].
        int pool = blockTypeInt - 1;
        GameObject block = null;
        // forceNew skips the pool even when it holds blocks, so a fresh instance is made from the
        // prefab instead.
        if (poolBlocks[pool].Count > 0 && !forceNew)
        {
            block = poolBlocks[pool].Dequeue();
        }
        else
        {
            block = (GameObject)GameObject.Instantiate(_blocksPrefab[pool]);
        }
        // Pooled and new blocks get the same reset below (parent, scale, id, type, size, depth),
        // so a reused block carries no settings from its last use.
        block.transform.parent = groupBlocks.transform;
        block.transform.localScale = new Vector2(1, 1);
        Block blockScript = block.GetComponent<Block>();
        blockScript.setEnabled(false);
        // blockCreated is post-incremented, so each block handed out, pooled or new, gets the next
        // id in creation order.
        blockScript.id = blockCreated++;
        blockScript.pool = pool;
        blockScript._type = blockTypeInt;
        blockScript._sprite = blockScript.GetComponent<UISprite>();
        // A free aspect ratio lets SetSize apply 86 by 86 whatever the sprite's native proportions
        // are.
        blockScript._sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        blockScript.SetSize(86, 86);
        blockScript._sprite.depth = 1;
        // if the block has aura of compassing
        if (blockScript.grow != null)
        {
            // The grow child is hidden on every hand-out, so a block returning from the pool does
            // not keep showing it.
            blockScript.grow.gameObject.SetActive(false);
        }
        return block;
    }

    /// <summary>
    /// This base version returns null for every type and group; an override has to supply real
    /// special block objects.
    /// </summary>
    public virtual GameObject specialBlockObject(BlockType type, BlockItemGroup group, bool forceNew = false)
    {
        return null;
    }


    /// <summary>
    /// Each matched special kind has three level variants, and all three map to one shared group. A
    /// type not listed here, such as a plain color, gives SBG_UNKNOWN.
    /// </summary>
    private BlockItemGroup findItemGrounpWithBlockType(BlockType t)
    {
        if (t == BlockType.MATCHED_1LINE || t == BlockType.MATCHED_2LINES || t == BlockType.MATCHED_3LINES)
        {
            return BlockItemGroup.SBG_LINE;
        }
        if (t == BlockType.MATCHED_BOMB1 || t == BlockType.MATCHED_BOMB2 || t == BlockType.MATCHED_BOMB3)
        {
            return BlockItemGroup.SBG_BOMB;
        }
        if (t == BlockType.MATCHED_THUNDER1 || t == BlockType.MATCHED_THUNDER2 || t == BlockType.MATCHED_THUNDER3)
        {
            return BlockItemGroup.SBG_THUNDER;
        }
        if (t == BlockType.MATCHED_HEAL1 || t == BlockType.MATCHED_HEAL2 || t == BlockType.MATCHED_HEAL3)
        {
            return BlockItemGroup.SBG_HEAL;
        }
        if (t == BlockType.COLOR_SWITCHER)
        {
            return BlockItemGroup.SBG_COLORSWITCHER;
        }
        return BlockItemGroup.SBG_UNKNOWN;
    }


    // Battle Mode Startup
    // Player Attack Skill
    protected void attackedEffect()
    {
    }


    // Battle Mode Fight
    public virtual void OnFinishedWorking()
    {
        ActivatePetPanels(true);
        // On a boss wave, _canPlay is cleared, isBossEntry is set and StepPlayRound is not called
        // here, so this method does not start the round. On other waves the round starts right
        // after the pets move in.
        if (_isBossWave)
        {
            _canPlay = false;
            isBossEntry = true;
        }
        changeGameState(GameState.GAME_PLAYING);

        PrepareEnemyPetsOnFinishedWorking();
        MoveInPetsOnFinished();
        if (!_isBossWave)
        {
            StepPlayRound();
        }
    }

    internal List<int> ShuffleIndex(int count, string key = "")
    {
        List<int> result = new List<int>(Utility.Range(0, count));

        for (int i = result.Count - 1; i >= 1; --i)
        {
            // Walks from the last position down to 1, swapping each position with the index drawn
            // from _arcR.Next(i, key). The key lets callers pass a label through to that
            // generator.
            int k = _arcR.Next(i, key);
            int t = result[k];
            result[k] = result[i];
            result[i] = t;
        }
        return result;
    }

    // Player & Enemy Turn
    protected virtual void StepPlayRound()
    {
        // Play is reopened at the start of every round, before targets are assigned and before the
        // round limit is checked.
        _canPlay = true;
        _onFinishedBlocksDropDown = true;
        // Start of Battle Round

        Mode.StepRound();

        /*
         * Pre-targeting
         */
        List<Pet> playerTeam = new List<Pet>(GetPlayerTeam(true));
        // Indices stored in preTargetSelfs and preTargetEnemy are positions in these copied lists,
        // so null or dead slots keep their positions and are skipped by the checks below.
        List<Pet> enemyTeam = new List<Pet>(GetEnemyTeam(true));
        // Targeting count might be different with delay
        // and some preTargetSelfs cannot target anyone
        // so we shuffle target indices and 
        // filter out null or dead army when assignment
        foreach (var pet in playerTeam)
        {
            // Each player pet gets its own shuffle of its allies, so two pets may order the same
            // living allies differently.
            pet.preTargetSelfs.Clear();
            foreach (int i in ShuffleIndex(playerTeam.Count))
            {
                Pet t = playerTeam[i];
                if (t != null && t.IsAlive())
                {
                    pet.preTargetSelfs.Add(i);
                }
            }
            pet.preTargetEnemy.Clear();
            // Player pets list living enemies in plain index order, unlike the shuffled orders
            // used for every other list in this method.
            foreach (int i in Utility.Range(0, enemyTeam.Count)) // NO SHUFFLE
            {
                Pet t = enemyTeam[i];
                if (t != null && t.IsAlive())
                {
                    pet.preTargetEnemy.Add(i);
                }
            }
        }
        // Each enemy pet shuffles both its own team and the player team separately.
        foreach (var pet in enemyTeam)
        {
            pet.preTargetSelfs.Clear();
            foreach (int i in ShuffleIndex(enemyTeam.Count))
            {
                Pet t = enemyTeam[i];
                if (t != null && t.IsAlive())
                {
                    pet.preTargetSelfs.Add(i);
                }
            }
            pet.preTargetEnemy.Clear();
            foreach (int i in ShuffleIndex(playerTeam.Count))
            {
                Pet t = playerTeam[i];
                if (t != null && t.IsAlive())
                {
                    pet.preTargetEnemy.Add(i);
                }
            }
        }
        // preTargeting
        foreach (Pet pet in GetEnemyTeam(true))
        {
            // EnemyPreTargeting reads the preTargetEnemy lists filled just above, so it must run
            // after these loops.
            EnemyPreTargeting(pet);
        }

        /*
         * Overturn setting
         */
        if (Mode.IsOverRoundLimit())
        {
            // Past the round limit the battle ends: GameOver with reason "Over Round Limit" if the
            // mode loses on overrun, otherwise GameClear. The turn UI and WillDeadThisRound are
            // then skipped.
            if (Mode.LostIfOverRoundLimit())
            {
                StartCoroutine(GameOver("Over Round Limit", false));
            }
            else
            {
                StartCoroutine(GameClear());
            }
        }
        else
        {
            updateTurnUI(); // UI Management
            // Round Start
            // Ice block warning
            WillDeadThisRound(); // Buildup Skill
        }
    }

    protected internal virtual void StepFirstRound()
    {
        // After Battle Start CutScene

        // display blocks, regen rainbow & heart & dark
        if (!IsCoopBattle)
        {
            // Coop battles skip the block display and the skill-ready check here.
            displayAvailableBlocks(); // UI Management
            checkPlayerPetsSkillReady();
        }

        // Old Pet Attack pre-targeting for LinkGame & Normal
        if (IsPVPBattle)
        {
            // In PVP both sides' turns are ended first, then the charge coroutine runs after 0.5
            // seconds for the current round. Other modes instead renew targets with 8 for every
            // pet and for both god pets when present.
            modePVP.PlayerEndTurn();
            modePVP.EnemyEndTurn();
            StartCoroutine(OnFinishedChargingPlayerPetsAttack(0.5f, (int)Mode.round));
        }
        else
        {
            foreach (var pet in GetTeam(true, true, true))
            {
                pet.RenewTargets(8);
            }
            if (_godPet != null)
            {
                _godPet.RenewTargets(8);
            }
            if (_enemyGodPet != null)
            {
                _enemyGodPet.RenewTargets(8);
            }
        }

        // Passive skills are checked at the end of this method in every mode.
        CheckPassiveSkills();
    }


    protected void chargeAttackByType(int type)
    {
        // Adds one to roundDestroyRune for each player pet whose accepted list holds this type.
        // The int is cast to BlockType, so type ids and enum values must agree, and several pets
        // accepting the same type each gain one.
        foreach (var pet in _playerPets)
        {
            List<BlockType> myBlocks = pet.AcceptedBlocks();
            if (myBlocks.Contains((BlockType)type))
            {
                pet.roundDestroyRune.Value = pet.roundDestroyRune + 1;
            }
        }
    }

    protected void checkEnemyBlocks()
    {
        // Scans the tiles in order and triggers only the first enemy block whose AutoFireCD is 0,
        // then returns. A block still triggering also stops the scan. Player charging happens only
        // when no enemy block fires or is busy.
        foreach (Block b in _tiles)
        {
            if (b != null && b is EnemyBlock)
            {
                EnemyBlock eb = b as EnemyBlock;
                if (eb.AutoFireCD == 0)
                {
                    eb.TriggerThisBlock();
                    return;
                }
                else if (eb._isTriggerring)
                {
                    return;
                }
            }
        }
        // All enemy block effected, start charging player petss
        chargePlayerPetsAttack();
        // The coroutine gets Mode.round so later steps can tell which round they belong to.
        StartCoroutine(this.OnFinishedChargingPlayerPetsAttack(0.5f, Mode.round));
    }

    protected internal void chargePlayerPetsAttack()
    {
        int dval = 0;
        foreach (var pet in _playerPets)
        {
            // A pet with no destroyed runes this round keeps its previous CurrentNormalAttack.
            // Otherwise the damage is computed from the count (12 runes passes 12), the counter
            // goes back to 0, and the floored x component is registered as that pet's charge under
            // its serial id.
            dval = pet.roundDestroyRune;
            if (dval > 0)
            {
                pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet, dval);
                pet.roundDestroyRune.Value = 0;
                SetPlayerAttackCharge(pet.PetData.SerialId, Mathf.FloorToInt(pet.CurrentNormalAttack.x));
            }
        }
    }

    internal System.Collections.IEnumerator OnFinishedChargingPlayerPetsAttack(float delay, int roundNumber)
    {
        // Waits the given delay first; checkEnemyBlocks and StepFirstRound both pass 0.5 seconds.
        yield return new WaitForSeconds(delay);
        // pre check that have skill that need to cast?
        List<Pet> petsReady = new List<Pet>();
        foreach (Pet pet in GetPlayerTeam(true))
        {
            // Only in PVP do player pets with a skill at cooldown 0 that can cast join the queue
            // in this first pass.
            if (IsPVPBattle && pet.IsAlive() && pet.runtimeSkill.HasSkill &&
                pet.GetSkillCD() == 0 && pet.CanCastSkill())
            {
                petsReady.Add(pet);
            }
        }
        foreach (Pet pet in GetTeam(true, true, true))
        {
            // A living pet also qualifies with 30 or more runes destroyed this round. A pet whose
            // FirstAttackSpecial holds also qualifies when the first drop or swap was special.
            bool special = (pet.FirstAttackSpecial() && (_firstDropSpecial || _firstSwapSpecial));
            if (pet.IsAlive() && pet.roundDestroyRune.Value >= 30)
            {
                petsReady.Add(pet);
            }
            else if (special)
            {
                petsReady.Add(pet);
            }
        }
        // The special-drop and special-swap flags are cleared after this pass, so they count once.
        _firstDropSpecial = false;
        _firstSwapSpecial = false;
        bool hasFriendTurn = false; // GameplayNotes: 在敵軍攻擊後，若剛施放的技能有追加我軍轉珠功能，我軍智能延遲一下也會直接進入轉珠階段，確認是否會有我軍轉珠技能發動。
        if (petsReady.Count > 0)
        {
            // Lower PriorityAttack sorts first. On ties, a pet with a priority skill goes before
            // one without, then a pet with an occasional skill. Any remaining tie is settled by
            // two random draws from 0 to 99. Only petsReady[0] then casts, and this coroutine
            // stops.
            petsReady.Sort((x, y) =>
            {
                if (x.PriorityAttack == y.PriorityAttack)
                {
                    // Priority skill will cast first
                    bool xHasPriority = x.runtimeSkill.IsPrioritySkill();
                    bool yHasPriority = y.runtimeSkill.IsPrioritySkill();
                    if (xHasPriority != yHasPriority)
                    {
                        return yHasPriority.CompareTo(xHasPriority);
                    }
                    // Skill have chance will trigger first
                    bool xHaveChance = x.runtimeSkill.HasOccasionalSkill();
                    bool yHaveChance = y.runtimeSkill.HasOccasionalSkill();
                    if (xHaveChance != yHaveChance)
                    {
                        return yHaveChance.CompareTo(xHaveChance);
                    }
                    // Too complex, just shuffle it
                    return UnityEngine.Random.Range(0, 100).CompareTo(UnityEngine.Random.Range(0, 100));
                }
                return x.PriorityAttack.CompareTo(y.PriorityAttack);
            });
            StartCoroutine(playSkillAfterDelay(petsReady[0]));
            yield break;
        }

        if (!hasFriendTurn)
        {
            // allhasskill stays true only when no living player pet has a skill at cooldown 0. In
            // that case the player turn is handed over to the enemy.
            bool allhasskill = true;
            foreach (Pet pet in GetPlayerTeam(true))
            {
                if (pet.IsAlive() && pet.runtimeSkill.HasSkill &&
                    pet.GetSkillCD() == 0)
                {
                    allhasskill = false;
                    break;
                }
            }
            if (allhasskill)
            {
                swapTurnIdFromPlayerTurn();
            }
        }

        bool special2 = false;
        foreach (Pet pet in GetTeam(true, true, true))
        {
            special2 = (pet.FirstAttackSpecial() && (_firstDropSpecial || _firstSwapSpecial));
            if (special2)
            {
                petsReady.Add(pet);
            }
        }
        _firstDropSpecial = false;
        _firstSwapSpecial = false;
        if (petsReady.Count > 0)
        {
            StartCoroutine(playSkillAfterDelay(petsReady[0]));
            yield break;
        }

        // When nobody is queued to cast, the round's normal attacks run with the round number
        // passed in.
        petsAttack(roundNumber);
    }

    IEnumerator playSkillAfterDelay(Pet onAttackPet, float delay = 0.2f)
    {
        yield return new WaitForSeconds(delay);
        // While any player pet is still hit-animating, a fresh copy of this coroutine starts with
        // the same delay and this copy ends. The skill therefore plays only once a poll finds no
        // pet in a hit animation.
        foreach (Pet pet in _playerPets)
        {
            if (pet != null && pet.IsHitAnimating)
            {
                StartCoroutine(playSkillAfterDelay(onAttackPet, delay));
                yield break;
            }
        }
        petSkillPlay(onAttackPet);
    }

    private void swapTurnIdFromEnemyTurn()
    {
        // Does nothing outside PVP. In PVP it advances round and roundTotal, lowers skill
        // cooldowns and resets pets. It then runs the move-end and round-end hooks of each
        // StatusLimit buff and drops ended buffs. Finally it ends the enemy turn, increments the
        // PVP turn and checks passives for both sides.
        if (IsPVPBattle)
        {
            Utility.Log("swapTurnIdFromEnemyTurn");
            Mode.round++;
            Mode.roundTotal++;
            decreaseSkillCdTurn();
            nextRoundAllPetsReset();
            foreach (Pet pet in GetTeam(true, true, true))
            {
                foreach (var status in pet.GetAllBuffs<GameEngine_Pet.Skill.StatusLimit>(true, true, false))
                {
                    status.WhenMoveEnd();
                    status.WhenRoundEnd();
                }
                pet.RemoveEndedBuffs();
                pet.CheckBuffStatus();
            }
            modePVP.EnemyEndTurn();
            modePVP.turn++;
            CheckPassiveSkills(true);
            CheckPassiveSkills(false);
        }
    }

    private void swapTurnIdFromPlayerTurn()
    {
        if (IsPVPBattle) modePVP.PlayerEndTurn();
        // The switch flag is set in every mode; only the PVP turn end depends on the mode.
        _isSwitchingFromPlayerToEnemyAttack = true;
    }

    private IEnumerator checkEnemyAttack(int roundNumber)
    {
        Utility.LogMethodName();

        // checkAllEnemyDead makes the clear check fire once per move, and moveEnd resets it to
        // false. If all enemies are dead, GameClear starts after 0.3 seconds and nothing else here
        // runs.
        if (!checkAllEnemyDead)
        {
            if (isAllEnemyDead())
            {
                checkAllEnemyDead = true;
                yield return new WaitForSeconds(0.3f);
                Utility.LogWarning("Call Game Clear!!!");
                StartCoroutine(GameClear());
                yield break;
            }
        }

        // Post moveEnd Check
        int remain = 5 - ((int)Mode.round % 5);
        // remain counts the rounds left to the next multiple of 5: round 7 gives 5 - 2 = 3, and
        // round 10 gives 5. Once roundTurn reaches it, each Buff_EndHeal is given the roundTurn
        // value.
        if ((int)Mode.roundTurn >= remain)
        {
            foreach (Pet pet in GetTeam(true, true, true))
            {
                foreach (var recoverHp in pet.GetAllBuffs<GameEngine_Pet.Skill.Buff_EndHeal>())
                {
                    recoverHp.BuffRemainRound((int)Mode.roundTurn);
                }
            }
        }

        foreach (Pet pet in GetTeam(true, false))
        {
            // A build-up skill fires when remain is 3 or less and equals the pet's BuildUpSkillCD.
            // At round 8 remain is 2, so a pet with cooldown 2 and at least one BuildUpSkill buff
            // aims, waits 2 seconds and plays. The coroutine then ends without swapping the turn
            // or ending the round.
            if (remain <= 3f)
            {
                if (remain == pet.runtimeSkill.BuildUpSkillCD())
                {
                    List<GameEngine_Pet.Skill.BuildUpSkill> buffList = new List<GameEngine_Pet.Skill.BuildUpSkill>(pet.GetAllBuffs<GameEngine_Pet.Skill.BuildUpSkill>());
                    if (buffList.Count > 0)
                    {
                        EnemyAimingTarget(pet);
                        if (true)
                        {
                            yield return new WaitForSeconds(2f);
                        }
                        petSkillPlay(pet);
                        yield break;
                    }
                }
            }
        }
        // Only when no build-up skill fires does the turn swap and, 0.3 seconds later, the round
        // end.
        swapTurnIdFromEnemyTurn();

        yield return new WaitForSeconds(0.3f);

        roundEnd(roundNumber);
    }

    protected System.Collections.IEnumerator checkEnemySkillPlay(int roundNumber, Pet onAttackPet = null)
    {
        // Stops at once if the player is dead. Otherwise it waits 0.2 seconds (0.3 in PVP) and
        // enters GAME_ATTACKING.
        if (currentMode.IsPlayerDead)
            yield break;

        if (!IsPVPBattle)
        {
            yield return new WaitForSeconds(0.2f);
        }
        else
        {
            yield return new WaitForSeconds(0.3f);
        }

        changeGameState(GameState.GAME_ATTACKING);

        // When Enemy Attack in PVP mode
        if (onAttackPet != null)
        {
            if (_gameEnd)
                yield break;
            // With an attacker given, only that pet is checked. If it is alive with a skill at
            // cooldown 0 or below, the turn swaps first and then it casts; if not, control falls
            // through to the swap and round end below.
            if (onAttackPet.IsAlive() && onAttackPet.runtimeSkill.HasSkill && onAttackPet.GetSkillCD() <= 0)
            {
                swapTurnIdFromEnemyTurn();
                petSkillPlay(onAttackPet);
                yield break;
            }
        }
        else
        {
            // From Swap block (roundEnd) hasn't any attacker
            // Check skill cd
            foreach (Pet pet in _enemyPets)
            {
                // While any living enemy is hit-animating or playing a skill, the coroutine
                // restarts itself after 0.1 seconds and exits, so it keeps polling until every one
                // is idle.
                if (pet != null && pet.IsAlive())
                {
                    if (pet.IsHitAnimating || pet.IsSkillPlaying)
                    {
                        yield return new WaitForSeconds(0.1f);
                        StartCoroutine(checkEnemySkillPlay(roundNumber, null));
                        yield break;
                    }
                }
            }
            if (_gameEnd)
                yield break;
            // The first living enemy in list order with a ready skill casts and the coroutine
            // ends. When none is ready, the turn swaps and the round ends after 0.3 seconds.
            foreach (Pet pet in _enemyPets)
            {
                if (pet != null && pet.IsAlive() && pet.runtimeSkill.HasSkill &&
                   pet.GetSkillCD() <= 0)
                {
                    petSkillPlay(pet);
                    yield break;
                }
            }
        }
        swapTurnIdFromEnemyTurn();
        yield return new WaitForSeconds(0.3f);
        roundEnd(roundNumber);
    }

    protected void findNextSkillAvailableEnemy(Pet currentPet)
    {
        // Starts at the slot after currentPet and wraps around; if currentPet is absent, IndexOf
        // gives -1 and the search starts at slot 0. It moves past null, dead or skill-less pets
        // for at most Count steps (a single pet exits at once), then sets the found pet's cooldown
        // to 1. An empty _enemyPets makes the modulo throw DivideByZeroException.
        int index = (_enemyPets.IndexOf(currentPet) + 1) % _enemyPets.Count;

        Pet pet = _enemyPets[index];
        int loop = 0;

        while (pet == null || pet.IsDead() || !pet.runtimeSkill.HasSkill)
        {
            // find skill next enemy 
            int tIndex = (index + 1) % _enemyPets.Count;
            if (tIndex == index)
            {
                break;
            }
            index = tIndex;
            pet = _enemyPets[index];
            loop++;
            if (loop >= _enemyPets.Count)
            {
                break;
            }
        }

        // find skill in selected enemy 
        if (pet != null && pet.IsAlive() && pet.runtimeSkill.HasSkill)
        {
            pet.SetSkillCD(1);
        }
    }
    
    protected void moveEnd()
    {
        CheckPassiveSkills();
        if (Mode is BattleMode_LinkGame)
        {
            // comboExtraBlockRate
            int step = modeLinkGame.SpecialPerCombo;
            // In LinkGame with SpecialPerCombo above 0, one special block is placed for every
            // Config.specialPerCombo combos, counting combo minus one. With a divisor of 10 and
            // combo 21, 20 / 10 places 2 blocks. The step only gates this; the divisor comes from
            // Config.
            if (step > 0)
            {
                int combo = (int)modeLinkGame.combo - 1;
                int moveRemain = MoveGetRemain();
                int availableRemain = MoveGetLimit(true);
                // Extra for 10, 20, 30 combo
                int extraCounter = combo / Config.specialPerCombo;
                for (int i = 0; i < extraCounter; i++)
                {
                    replaceWithSpecialBlockType(m_DrawHelper.DrawLv2SpecialBlock(), blocks.GetBasic(), true);
                }
            }

            foreach (Pet pet in GetTeam(true, true, true))
            {
                foreach (var end in pet.GetAllBuffs<GameEngine_Pet.Skill.Buff_EndHeal>(true, true, true))
                {
                    end.BuffCombo((int)Mode.combo);
                }
            }
            
            // While skill_114 is positive, this move's combo is kept and the counter drops by one.
            // Otherwise the combo is recorded in comboInRound, comboHighest is raised if needed,
            // and the combo resets and hides.
            if (skill_114 > 0)
            {
                skill_114.Value = skill_114 - 1;
            }
            else
            {
                Mode.comboInRound.Add((int)Mode.combo);
                Mode.comboHighest = Mathf.Max(Mode.comboHighest, (int)Mode.combo);
                Mode.combo.Value = 0;
                _combo.Hide();
            }
        }
        // damageInMove resets after every move in every mode.
        Mode.damageInMove.Value = 0;

        // Reset status
        foreach (Pet pet in GetTeam(true, true, true))
        {
            // Move-end hooks for status buffs, block-destroy buffs and move statuses run before
            // expired entries are removed, so a buff's final WhenMoveEnd still fires.
            foreach (var status in pet.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, false))
            {
                status.WhenMoveEnd();
            }
        }
        foreach (var buff in GetAllBlockDestroyBuffs())
        {
            buff.WhenMoveEnd();
        }
        foreach (var s in moveStatus)
        {
            s.WhenMoveEnd();
        }
        // Additional
        BlockDestroyEndRemove();
        MoveBuffEndRemove();

        // Resetting this re-arms the one-time clear check in checkEnemyAttack for the next move.
        checkAllEnemyDead = false;
        // Coop hands control to the host or member waiting coroutines, and the move-start steps
        // below run only outside coop.
        if (IsCoopBattle)
        {
            // Coop
            if (isHost)
            {
                StartCoroutine(this.Coop_PlayTurn_WaitMembersDoneProcess());
            }
            else
            {
                StartCoroutine(this.WaitHostDoneAndNoticeImDone());
            }
        }
        else
        {
            // GAME_WORKING and GAME_SWAP_BLOCK are left as they are; any other state returns to
            // GAME_PLAYING before the next move begins.
            if (_gameState != GameState.GAME_WORKING && _gameState != GameState.GAME_SWAP_BLOCK)
            {
                changeGameState(GameState.GAME_PLAYING);
            }
            Mode.NextMove();

            // Reset status
            foreach (Pet pet in GetTeam(true, true, true))
            {
                if (!IsPVPBattle)
                {
                    // Outside PVP, targets are renewed each move. Move-start hooks then run for
                    // the same three buff groups that received move-end hooks above.
                    pet.RenewTargets(8);
                }
                foreach (var status in pet.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, false))
                {
                    status.WhenMoveStart();
                }
            }
            foreach (var buff in GetAllBlockDestroyBuffs())
            {
                buff.WhenMoveStart();
            }
            foreach (var s in moveStatus)
            {
                s.WhenMoveStart();
            }
            // Personal
            if (Mode is BattleMode_LinkGame && (!isGuide))
            {
                // New Pet Attack add available block
                displayAvailableBlocks(); // UI Management

                // In LinkGame outside a guide, CheckNoMoreMove runs after the block display
                // refresh; the base version does nothing.
                CheckNoMoreMove();
            }
        }
    }
    protected virtual void CheckNoMoreMove()
    {
        // NULL, implement this function on subclass
    }

    protected void roundEnd(int roundNumber)
    {
        // A roundNumber below Mode.round marks a call left over from an earlier round, which
        // returns with no effect.
        if (roundNumber < Mode.round)
        {
            return;
        }
        bool deadflag = isAllEnemyDead();
        coopIsMyTurn = false;

        // Round Trigger End Remove
        BlockDestroyEndRemove();
        MoveBuffEndRemove();

        #region Log data
        sendRoundEndLogData();
        #endregion

        afterRoundEnd();
    }

    private void BlockDestroyEndRemove()
    {
        // i advances only when nothing is removed, so RemoveAt never skips the entry that slides
        // into slot i. Passive entries stay. Others are removed once GetRemain is 0 or less, with
        // BeforeRemove called first.
        for (int i = 0; i < blockDestroyActives.Count;)
        {
            if (blockDestroyActives[i].isPassive == false && blockDestroyActives[i].GetRemain() <= 0)
            {
                blockDestroyActives[i].BeforeRemove();
                blockDestroyActives.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    private void MoveBuffEndRemove()
    {
        // Uses the same in-place removal as BlockDestroyEndRemove, applied to moveStatus.
        for (int i = 0; i < moveStatus.Count;)
        {
            GameEngine_Pet.Skill.Status_Move temp = moveStatus[i];
            if (temp.isPassive == false && temp.GetRemain() <= 0)
            {
                temp.BeforeRemove();
                moveStatus.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    protected void afterRoundEnd()
    {
        // The lose check comes first, so a board meeting it ends the game even if all enemies are
        // dead. Otherwise the next round starts only while enemies remain and the state is not
        // GAME_WORKING.
        if (reachLostConditions())
        {
            StartCoroutine(GameOver("Lose:Ice Block", currentMode.HasEaster));
            return;
        }
        if (!isAllEnemyDead())
        {
            if (_gameState != GameState.GAME_WORKING)
            {
                StepPlayRound();
            }
        }
    }

    protected virtual void EnemyPreTargeting(Pet pet)
    {
        // player pets are already pre-target selfs

        // Most enemy default target leader (boss targets all)
        List<Pet> players = new List<Pet>(GetPlayerTeam(true));
        // Bosses target every pet returned by GetPlayerTeam(true). Other enemies target the player
        // at the first entry of preTargetEnemy, which StepPlayRound filled with shuffled indices
        // of living players.
        pet.attackTargets.Clear();
        if (pet.PetData.IsBoss)
        {
            pet.attackTargets.AddRange(players);
        }
        else
        {
            pet.attackTargets.Add(players[pet.preTargetEnemy.First(0)]);
        }
    }

    protected virtual void sendRoundEndLogData()
    {
    }

    protected bool reachLostConditions()
    {
        // Counts tiles of type 411 and stops early at 6. Six or more means a loss, while five
        // returns false.
        int count = 0;
        foreach (Block block in _tiles)
        {
            if (block != null)
            {
                if (block._type == 411)
                {
                    ++count;
                    if (count >= 6)
                    {
                        break;
                    }
                }
            }
        }
        return (count >= 6);
    }

    protected void damageOnPlayer(float damage)
    {
        // Damage is rounded up before subtracting, so 10.2 removes 11 HP from the shared player
        // pool.
        damage = Mathf.CeilToInt(damage);
        int hpVal = currentMode.GetPlayerHP();
        int damageLeft = hpVal - (int)damage;

        // Guide: Player Death, reset HP to 1
        if (damageLeft <= 0 && isGuide && modeTutorialGuide.Incredible)
        {
            damageLeft = 1;
        }

        // Player Life Immunity
        if (damageLeft <= 0)
        {
            // Lethal damage is cut to 1 HP if any player pet has death immunity, and the first
            // such pet in list order shows the text. A hit that is not lethal never checks
            // immunity.
            Pet notDie = null;
            foreach (Pet pet in _playerPets)
            {
                if (pet.negativeImmune.Death)
                {
                    notDie = pet;
                    break;
                }
            }
            if (notDie != null)
            {
                damageLeft = 1;
                displayBuffText(Localization.Get("DeathImmunity"), notDie);
            }
        }

        currentMode.SetPlayerHP(damageLeft);

        attackedEffect();
        hpStatusCheck();
    }

    protected void damageOnEnemyTeam(float damage)
    {
        damage = Mathf.CeilToInt(damage);
        int hpVal = currentMode.GetEnemyHP();
        int damageLeft = hpVal - (int)damage;

        // Enemy Life Immunity
        if (damageLeft <= 0)
        {
            // Applies the same immunity rule as damageOnPlayer to the enemy pool, without the
            // guide exception or the attacked effect.
            Pet notDie = null;
            foreach (Pet pet in _enemyPets)
            {
                if (pet.negativeImmune.Death)
                {
                    notDie = pet;
                    break;
                }
            }
            if (notDie != null)
            {
                damageLeft = 1;
                displayBuffText(Localization.Get("DeathImmunity"), notDie);
            }
        }

        currentMode.SetEnemyHP(damageLeft);
        hpStatusCheck();
    }

    public void healOnEnemyTeam(float healf)
    {
        // The heal is floored first, so 0.9 heals nothing and no number or particles appear.
        int heal = Mathf.FloorToInt(healf);
        if (heal > 0)
        {
            if (_UI_EnemyHP != null)
            {
                displayHealingPoints(
                    Mathf.FloorToInt(heal),
                    _UI_EnemyHP.GuageSprite.transform.position,
                    Vector3.zero,
                    Vector3.one,
                    _UI_EnemyHP.gameObject
                );
            }
            if (healEnyPartSys != null && healEnyPartSys.activeInHierarchy)
            {
                ParticleSystem[] ps = healEnyPartSys.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem p in ps)
                {
                    p.Play();
                }
            }
            int hpVal = currentMode.GetEnemyHP() + heal;
            currentMode.SetEnemyHP(hpVal);
            hpStatusCheck();
        }
    }

    public void healOnPlayer(float healf, Pet pet)
    {
        int heal = Mathf.FloorToInt(healf);
        if (heal > 0)
        {
            // A living pet with Corruption turns the heal into the same amount of player damage
            // and returns before particles or any HP gain. A living pet otherwise also goes
            // through healOnPet. A dead or null pet shows the number on the player HP bar instead.
            bool alive = (pet != null && pet.IsAlive());
            if (alive && pet.negative.Corruption)
            {
                damageOnPlayer(heal);
                displayBuffText(Localization.Get("Corruption"), pet);
                return;
            }
            else if (alive)
            {
                healOnPet(heal, pet);
            }
            else
            {
                displayHealingPoints(
                    Mathf.FloorToInt(heal),
                    _UI_PlayerHP.GuageSprite.transform.position,
                    new Vector3(0f, 30f, 0f),
                    Vector3.one * 1.74f,
                    _UI_PlayerHP.gameObject
                );
            }
            if (healPlyPartSys != null && healPlyPartSys.activeInHierarchy)
            {
                ParticleSystem[] ps = healPlyPartSys.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem p in ps)
                {
                    p.Play();
                }
            }

            int hpVal = currentMode.GetPlayerHP() + heal;
            currentMode.SetPlayerHP(hpVal);
            hpStatusCheck();
        }
    }

    private void hpStatusCheck()
    {
        int hpVal = currentMode.GetPlayerHP();
        int hpMax = currentMode.GetPlayerHPMax(true);
        // The ratio is clamped to 0..1. At 300 of 1000 (0.3), Normal mode fails missions 1, 5 and
        // 6, and LinkGame doubles the heal chance since 0.3 is 0.4 or below. The &= means a
        // mission flag, once false, stays false.
        float ratio = Mathf.Clamp01((float)hpVal / (float)hpMax);

        // Mission Check
        if (Mode is BattleMode_Normal)
        {
            modeNormal.missionMarker.mission1 &= (ratio.CompareTo(0.5f) >= 0);
            modeNormal.missionMarker.mission5 &= (ratio.CompareTo(0.65f) >= 0);
            modeNormal.missionMarker.mission6 &= (ratio.CompareTo(0.7f) >= 0);
        }
        if (Mode is BattleMode_LinkGame)
        {
            if (ratio.CompareTo(0.4f) <= 0)
            {
                blockBalancer.healExtraChance = 2f;
            }
            else
            {
                blockBalancer.healExtraChance = 1f;
            }
        }
        // The red field warning plays at 25% or below while the player lives, and stops otherwise.
        if (currentMode.IsPlayerAlive && ratio.CompareTo(0.25f) <= 0)
        {
            _top_field.GetComponent<Field>().RedPlay();
        }
        else
        {
            _top_field.GetComponent<Field>().StopRedPlay();
        }
    }

    public void damageOnPet(Pet attacker, Pet victim, float damage, bool displayEffect = false, bool log = true)
    {
        // An enemy in PVP takes damage from the shared enemy pool. Otherwise the victim's own HP
        // drops and the enemy pool is rebuilt as the floored sum of the team's HP. Damage on any
        // non-enemy goes to the player pool.
        if (victim.IsEnemy)
        {
            if (IsPVPBattle)
            {
                damageOnEnemyTeam(damage);
            }
            else
            {
                float hp = victim.GetHP() - damage;
                // Unlike the pool checks, death immunity here works per victim and holds it at 1
                // HP.
                if (victim.negativeImmune.Death && hp.CompareTo(0f) <= 0)
                {
                    hp = 1f;
                    displayBuffText(Localization.Get("DeathImmunity"), victim);
                }
                victim.setHP(hp);
                currentMode.SetEnemyHP(Mathf.FloorToInt(GetEnemyTeam(true).Sum(p => p.GetHP())));
                if (log)
                {
                    // Only coop and guild-boss battles log damage, keyed by the victim's index in
                    // _enemyPets.
                    if (_isCoopMode || IsGuildBoss)
                    {
                        int id = _enemyPets.IndexOf(victim);
                        insertLog("damage", id, damage);
                    }
                }
                // Coin dropping effect
                if (IsNormalBattle && modeNormal.IsStageGold())
                {
                    var dropCoins = Mode.ui.dropCoins;
                    if (dropCoins != null)
                    {
                        // Coins drop in step with damage dealt. With maxCoinReward 100 and the
                        // victim at 40% HP, damRatio 0.6 gives toDrop 60; if 45 were already
                        // dropped, 15 drop now and coinDropped becomes 60. After healing, toDrop
                        // can fall below coinDropped, and then nothing drops.
                        float damRatio = 1f - Mathf.Clamp01(hp / victim.GetMaxHP(true));
                        int toDrop = Mathf.FloorToInt(_currentBattle.Meta.maxCoinReward * damRatio);
                        int dropNow = toDrop - modeNormal.coinDropped;
                        if (dropNow > 0)
                        {
                            dropCoins.Drop(victim._standbyPosition, dropNow);
                            modeNormal.coinDropped.Value = toDrop;
                        }
                    }
                }
            }
        }
        else
        {
            damageOnPlayer(damage);
        }
    }

    // when damage on pet, display shake and position effect
    protected void damageOnPetDisplay(int damageValue, Pet pet, bool isTotal = false, bool shouldDelay = false)
    {
        // Zero or negative damage shows 0 when Config.damageShowZeroInsteadMiss is on, and the
        // text Miss otherwise.
        if (damageValue > 0)
            displayDamage(pet, damageValue, isTotal, shouldDelay);
        else
            if (Config.damageShowZeroInsteadMiss)
            displayDamage(pet, 0, isTotal, shouldDelay);
        else
            displayBuffText("Miss", pet);
    }

    public void healOnPet(float heal, Pet pet, bool log = true)
    {
        // Corruption turns the heal into damage on the pet itself, passing the pet as both
        // attacker and victim, and no heal effect is shown.
        if (pet.negative.Corruption)
        {
            damageOnPet(pet, pet, heal, true);
            displayBuffText(Localization.Get("Corruption"), pet);
            return;
        }

        GameObject skillHealEff = AssetsManager.LoadLSkillEffectAssetWithName("SkillHeal");
        if (skillHealEff != null)
        {
            // The loaded asset is cloned, attached to the pet and destroyed after 3 seconds. Its
            // audio volume follows the SFX setting.
            skillHealEff = GameObject.Instantiate(skillHealEff);
            skillHealEff.transform.parent = pet.gameObject.transform;
            skillHealEff.transform.localPosition = new Vector3(0f, 0f, -10f);
            skillHealEff.transform.localScale = Vector3.one;
            skillHealEff.ResetSpineShader();
            skillHealEff.ResetPariticlesShader();
            var SkAni = skillHealEff.GetComponentInChildren<SkeletonAnimation>();
            if (SkAni)
            {
                SkAni.state.SetAnimation(2, "Play", false);
            }
            skillHealEff.ResetRenderOrder(10, true);
            var AS = skillHealEff.GetComponentInChildren<AudioSource>();
            if (AS != null)
            {
                AS.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
            }
            GameObject.Destroy(skillHealEff, 3f);
        }
        // The number starts a quarter of the pet's scaled sprite height above the pet.
        Vector3 fromPos = new Vector3(
            0f,
            pet.GetComponent<UISprite>().localSize.y * pet.transform.localScale.y * 0.25f,
            -1f
        );

        displayHealingPoints(Mathf.FloorToInt(heal),
            pet.transform.position,
            fromPos,
            Vector3.one);
        // Only enemies change HP here, through either the PVP pool or the pet's own HP. Player
        // pets get the visuals only, and healOnPlayer raises the player pool itself.
        if (pet.IsEnemy)
        {
            if (IsPVPBattle)
            {
                healOnEnemyTeam(heal);
            }
            else
            {
                pet.HealHP(heal);
            }
            if (log)
            {
                if (_isCoopMode || IsGuildBoss)
                {
                    int id = _enemyPets.IndexOf(pet);
                    insertLog("heal", id, heal);
                }
            }
        }
    }

    protected void insertLog(string name, int index, float val)
    {
        // Logs per wave: wave 2 uses entry 1, and the named value at index grows by val and is
        // floored. A wave of 0 or less skips logging, and any exception in the block, such as a
        // bad index, is swallowed.
        int wave = (int)Mode.wave;
        try
        {
            if (wave > 0)
            {
                SimpleJSON.JSONArray logs = _damageLogProtectionData[wave - 1].AsArray;
                if (logs != null)
                {
                    int temp = logs[index][name].AsInt;
                    logs[index][name] = new SimpleJSON.JSONData(Mathf.FloorToInt(temp + val));
                }
            }
        }
        catch { }
    }

    private GameObject getPrefabByBuffType(BuffType bType)
    {
        // A buff type outside the five cases returns null.
        GameObject pref = null;
        switch (bType)
        {
            case BuffType.BD_AttackBuff:
                pref = prefabBuffTextAttackup;
                break;

            case BuffType.BD_ReduceDmg:
                pref = prefabBuffTextDamagedown;
                break;

            case BuffType.BD_Burnt:
                pref = prefabBuffTextBurning;
                break;

            case BuffType.BD_Recover:
                pref = prefabBuffTextRecovering;
                break;

            case BuffType.BD_Poisoned:
                pref = prefabBuffTextPoisoning;
                break;
        }
        return pref;
    }

    public void displayBuffText(string text, Pet pet, float offset = 0f)
    {
        // Null or empty text shows nothing. Otherwise each call creates a new label under the
        // player or enemy display, placed at the pet's standby position.
        if (!string.IsNullOrEmpty(text))
        {
            GameObject newEffect = null;
            if (newEffect == null)
            {
                newEffect = (GameObject)GameObject.Instantiate(prefabDamageLabel);
                if (pet.IsPlayer)
                {
                    newEffect.transform.parent = playerDamageDisplay.transform;
                }
                else
                {
                    newEffect.transform.parent = enemyDamageDisplay.transform;
                }
                newEffect.transform.localPosition = pet._standbyPosition;
                newEffect.transform.localScale = Vector3.one;
            }
            FlyDamage fd = NGUITools.AddMissingComponent<FlyDamage>(newEffect);
            fd.ShowBuff(text);
        }
    }

    public void displayDamage(Pet pet, int damage, bool isTotal = false, bool shouldDelay = false)
    {
        GameObject newEffect = null;
        if (newEffect == null)
        {
            newEffect = (GameObject)GameObject.Instantiate(prefabDamageLabel);
            if (pet.IsPlayer)
            {
                newEffect.transform.parent = playerDamageDisplay.transform;
            }
            else
            {
                newEffect.transform.parent = enemyDamageDisplay.transform;
            }
            newEffect.transform.localPosition = pet._standbyPosition;
            newEffect.transform.localScale = Vector3.one;
        }
        // FlyDamage is added only if missing, and isTotal and shouldDelay are set before
        // ShowDamage reads them.
        FlyDamage fd = NGUITools.AddMissingComponent<FlyDamage>(newEffect);
        fd.isTotal = isTotal; // for skill's damage
        fd.shouldDelay = shouldDelay;
        fd.ShowDamage(damage);
    }

    public void displayHealingPoints(int hp, Vector3 fromPos, Vector3 offset, Vector3 scale, GameObject parent = null)
    {
        // Without a parent the label goes under _panel. The world position is set first and the
        // offset is then added in local space, so the offset uses the parent's units.
        if (parent == null) parent = _panel;

        GameObject newEffect = (GameObject)GameObject.Instantiate(prefabDamageLabel);
        newEffect.transform.parent = parent.transform;
        newEffect.transform.position = fromPos;
        newEffect.transform.localPosition += offset;
        newEffect.transform.localScale = scale;
        FlyDamage fd = NGUITools.AddMissingComponent<FlyDamage>(newEffect);
        fd.isTotal = true;
        fd.scaleBase = scale;
        fd.ShowHeal(hp);
    }

    protected void newBuffStatusFromPet(Pet sender)
    {
        // A property with exactly one condition whose timing is Move, Round, Wave or Battle is
        // queued on the pet as a DelayedSkill, with its turn count and removeAfterActive set to
        // "true", and is not applied now. Every other property applies its affects at once if its
        // conditions pass.
        GameEngine_Pet.Skill.SkillInfo_v2 info = sender.skillUsing;
        if (info != null)
        {
            Debug.Log("Skill: " + info.SkillID);
            foreach (var p in info.Properties)
            {
                bool now = true;
                bool delayed = (p.Conditions.Count == 1);
                if (delayed)
                {
                    SkillConditionUnit when = SkillDelayTiming(p.Conditions[0]);
                    if (when == SkillConditionUnit.Move ||
                        when == SkillConditionUnit.Round ||
                        when == SkillConditionUnit.Wave ||
                        when == SkillConditionUnit.Battle)
                    {
                        now = false; // skip this now
                        DelayedSkill delay = new DelayedSkill()
                        {
                            skill = info,
                            when = when,
                        };
                        delay.remain.Value = SkillDelayTurns(p.Conditions[0]);
                        delay.removeAfterActive.Value = "true";
                        sender.delaySkill.Add(delay);
                    }
                }
                if (now)
                {
                    // Condition
                    if (checkConditionProperties(sender, p.Conditions, 0))
                    {
                        // Affect
                        checkAffectProperties(sender, p.Affects, true, false);
                    }
                }
            }
        }
    }
}
