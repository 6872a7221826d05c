/// <summary>
/// A guided tutorial battle built on the link game. StartSystem marks the core as a guide, fetches
/// the battle from the server and builds the player team and waves from it, then runs the base
/// start-up. After that it rewires the pause button and hides the chest, coin, auto and pass
/// widgets. Each NextMove asks the subclass for scripted drops (FakeBlocks) and guide prompts
/// (ShowGuides), keyed on wave, round and moveRound. Shared state is the drops queue, read by
/// NextDrop, the finger and tap pointers created in StartBattle, and the ShowGuideBlocks flag that
/// BlockAvailable reads while a guide dialog is open.
/// </summary>
public abstract class BattleMode_Guide : BattleMode_LinkGame
{
    protected UnityEngine.GameObject finger;

    protected UnityEngine.GameObject fingerTap;

    protected bool ShowGuideBlocks;

    /// <summary>
    /// Scripted blocks handed out in first-in, first-out order by NextDrop; subclasses fill it in
    /// FakeBlocks.
    /// </summary>
    protected System.Collections.Generic.Queue<BlockType> drops = new System.Collections.Generic.Queue<BlockType>();

    public override string BGM
    {
        get
        {
            return "bgm_guideboss.mp3";
        }
    }

    public override string Background
    {
        get
        {
            return "7";
        }
    }

    public override bool Incredible
    {
        get
        {
            return true;
        }
    }

    public override bool HasEaster
    {
        get
        {
            return false;
        }
    }

    public override bool EnableAutoBattle
    {
        get
        {
            return false;
        }
    }

    public override int SpecialPerBlocks
    {
        get
        {
            return 0;
        }
    }

    public override int SpecialPerCombo
    {
        get
        {
            return 0;
        }
    }

    public override bool HasGodAbiliy
    {
        get
        {
            return false;
        }
    }

    public virtual bool DisablePetIconClick
    {
        get
        {
            return true;
        }
    }

    public override System.Collections.IEnumerator StartSystem()
    {
        // Set before the request and base start-up, so both already run in guide mode.
        this.core.isGuide = true;
        // APIBattle runs first so that team and battle.Waves are filled before base.StartSystem
        // uses the battle.
        yield return StartCoroutine(this.APIBattle(this.battle.BattleId));
        yield return StartCoroutine(base.StartSystem());
        ((UnityEngine.Component)this.ui.btnPause).gameObject.SetActive(true);
        // EventDelegate.Set replaces the pause button's handlers, so pressing it opens the game
        // explanation.
        EventDelegate.Set(this.ui.btnPause.onClick, new EventDelegate.Callback(this.ShowGameExplain));
        ((UnityEngine.Component)this.ui.dropChest.widget).gameObject.SetActive(false);
        ((UnityEngine.Component)this.ui.dropCoins.widget).gameObject.SetActive(false);
        ((UnityEngine.Component)this.ui.btnAuto).gameObject.SetActive(false);
        ((UnityEngine.Component)this.ui.btnPass).gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Sends a GET to system/pet_test for this battle id and yields one frame at a time until
    /// either callback clears wait. On error the response stays null, AnaysisBattle is skipped, and
    /// team and waves keep their earlier values.
    /// </summary>
    public virtual System.Collections.IEnumerator APIBattle(string battleId)
    {
        SimpleJSON.JSONNode response = null;
        if (response == null)
        {
            var wait = true;
            var apiRequest = new APIRequest("system/pet_test?battle_id=" + battleId, NetworkHandler.HTTP_METHOD_GET);
            apiRequest.name = battleId;
            APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, delegate(SimpleJSON.JSONNode responseObject)
                {
                    response = responseObject;
                    wait = false;
                }, delegate(UnityEngine.WWW www, APIError apiError)
                {
                    wait = false;
                }, 15f, 30);
            while (wait)
            {
                yield return null;
            }
        }
        if (response != null)
        {
            yield return StartCoroutine(this.AnaysisBattle(response));
        }
        yield break;
    }

    /// <summary>
    /// Reads the server battle JSON. Wave 0 holds the player's pets and waves 1 onward become enemy
    /// waves. Story fields sent directly take priority; a story id is looked up only when its field
    /// is still null.
    /// </summary>
    protected virtual System.Collections.IEnumerator AnaysisBattle(SimpleJSON.JSONNode response)
    {
        var bo = new GameEngine_Battle.BattleObject();
        GameEngine_Battle.BattleManager.PrepareBattle(bo, RestorePageId.None, null);
        // The team starts from empty JSON arrays and is filled only from the response pets below.
        this.team = new PlayerBattleTeam(SimpleJSON.JSON.Parse("[]"), SimpleJSON.JSON.Parse("[]"), null, null);
        foreach (SimpleJSON.JSONNode petNode in response["waves"][0]["pets"].AsArray)
        {
            var pet_data = new GameEngine_Pet.PetSerializedData_v2(petNode);
            // The same value feeds CurrentHP and FullHP, so each pet starts at full health:
            // current_hp 1200 gives 1200/1200.
            var hp = petNode["current_hp"].AsInt;
            pet_data.CurrentHP.Value = hp;
            pet_data.FullHP.Value = hp;
            pet_data.Attack.Value = petNode["current_atk"].AsInt;
            pet_data.RecoveryHP.Value = petNode["current_rhp"].AsInt;
            this.team.PetList.Add(pet_data);
        }
        var waves = new System.Collections.Generic.List<GameEngine_Battle.BattleWave>();
        // Starts at 1 because wave 0 was used above for the player team.
        for (int i = 1; i < response["waves"].Count; i++)
        {
            SimpleJSON.JSONNode waveNode = response["waves"][i];
            var wave = new GameEngine_Battle.BattleWave(waveNode);
            waves.Add(wave);
        }
        this.battle.Waves = waves;
        
        if (response != null)
        {
            if (response["pre_story"] != null)
            {
                this.core.preStoryNode = response["pre_story"];
            }
            if (response["pre_boss_story"] != null)
            {
                this.core.preBossStory = response["pre_boss_story"];
            }
            if (response["post_story"] != null)
            {
                this.core.postStoryNode = response["post_story"];
            }
            if (response["post_settlement_story"] != null)
            {
                this.core.postBattleStory = response["post_settlement_story"];
            }
            // Fallback by id: with no pre_story but pre_story_id 5, the node comes from
            // FindStory(5).
            if (this.core.preStoryNode == null && response["pre_story_id"] != null)
            {
                this.core.preStoryNode = GameEngine_Battle.BattleManager.FindStory(response["pre_story_id"].AsInt);
            }
            if (this.core.preBossStory == null && response["pre_boss_story_id"] != null)
            {
                this.core.preBossStory = GameEngine_Battle.BattleManager.FindStory(response["pre_boss_story_id"].AsInt);
            }
            if (this.core.postStoryNode == null && response["post_story_id"] != null)
            {
                this.core.postStoryNode = GameEngine_Battle.BattleManager.FindStory(response["post_story_id"].AsInt);
            }
            if (this.core.postBattleStory == null && response["post_settlement_story_id"] != null)
            {
                this.core.postBattleStory = GameEngine_Battle.BattleManager.FindStory(response["post_settlement_story_id"].AsInt);
            }
        }
        yield return null;
    }

    public override System.Collections.IEnumerator StartBattle()
    {
        yield return StartCoroutine(base.StartBattle());
        // Both counters restart at 0, so the first StepRound makes round 1, which the guide cases
        // in ShowGuides check for.
        this.round.Value = 0;
        this.roundTotal.Value = 0;
        // The finger and tap pointers go under core._drawAfter and start hidden; ShowFinger and
        // GuideSkill reveal them later.
        this.finger = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(Prefabs.guideFinger);
        this.finger.transform.parent = this.core._drawAfter.transform;
        this.finger.transform.Reset();
        this.finger.SetActive(false);
        this.fingerTap = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(Prefabs.guideTap);
        this.fingerTap.transform.parent = this.core._drawAfter.transform;
        this.fingerTap.transform.Reset();
        this.fingerTap.SetActive(false);
        yield break;
    }

    public override System.Collections.IEnumerator LoadBattle()
    {
        yield return StartCoroutine(base.LoadBattle());
        // Wave 0, round 0 and move 0 is the call that queues the opening drops before play starts.
        this.FakeBlocks(0, 0, 0);
        yield break;
    }

    /// <summary>
    /// Builds god data from node and overrides HP, attack and recovery only for the fields present,
    /// keeping the serialized values otherwise.
    /// </summary>
    protected GameEngine_Pet.GodSerializedData ReadGodData(SimpleJSON.JSONNode node)
    {
        var godMonster = new GameEngine_Pet.GodSerializedData(node);
        if (node["current_hp"] != null)
        {
            godMonster.CurrentHP.Value = node["current_hp"].AsInt;
        }
        if (node["current_atk"] != null)
        {
            godMonster.Attack.Value = node["current_atk"].AsInt;
        }
        if (node["current_rhp"] != null)
        {
            godMonster.RecoveryHP.Value = node["current_rhp"].AsInt;
        }
        return godMonster;
    }

    public override void StepRound()
    {
        // With no moves made and wave at most 1, this starts the first round: remove the tutorial
        // mask, enable play, advance round and roundTotal, then NextMove. With no moves in a later
        // wave it only removes the mask and calls NextMove. Otherwise the core advances the round.
        if (this.moveTotal <= 0 && this.wave <= 1)
        {
            ChapterMap_UserGuide.RemoveBlackTutorialMask();
            this.core._canPlay = true;
            this.core.StepFirstRound();
            round++;
            roundTotal++;
            NextMove();
        }
        else if (this.moveTotal <= 0)
        {
            ChapterMap_UserGuide.RemoveBlackTutorialMask();
            NextMove();
        }
        else
        {
            this.core.nextRound();
        }
    }

    public override void NextMove()
    {
        base.NextMove();
        // Runs after base.NextMove, so the subclass sees the current counters when it queues drops
        // and shows prompts.
        this.FakeBlocks(this.wave, this.round, this.moveRound);
        this.ShowGuides(this.wave, this.round, this.moveRound);
    }

    public override void NextWave()
    {
        // Round is reset before SetWave so the new wave counts its rounds from 0.
        this.round.Value = 0;
        this.SetWave(this.wave + 1);
    }

    internal abstract void FakeBlocks(int wave, int round, int moveRound);

    internal abstract void ShowGuides(int wave, int round, int moveRound);

    public void ShowFinger(string animation)
    {
        // Outside GAME_PLAYING the call does nothing and the finger stays in its current state.
        if (this.core._gameState == global::GameState.GAME_PLAYING)
        {
            this.finger.SetActive(true);
            this.finger.GetComponent<UnityEngine.Animator>().Play(animation);
        }
    }

    public void HideFinger()
    {
        this.finger.SetActive(false);
    }

    public void GuideSkill(Pet pet)
    {
        this.GuideSkill(pet.battleIcon.transform);
    }

    public void GuideSkill(UnityEngine.Transform trans)
    {
        this.fingerTap.SetActive(true);
        // The tap pointer is reparented onto the target and its local transform reset, so it sits
        // on that transform.
        this.fingerTap.transform.parent = trans;
        this.fingerTap.transform.Reset();
    }

    public void HideGuideSkill()
    {
        // Moved back under _drawAfter before hiding, so it no longer hangs off the icon it pointed
        // at.
        this.fingerTap.transform.parent = this.core._drawAfter.transform;
        this.fingerTap.SetActive(false);
    }

    public override bool BlockAvailable(Block blk)
    {
        // No block can be used while a story page is showing.
        if (StoryPageController.IsShowing)
        {
            return false;
        }
        // While a guide dialog is open, blocks stay blocked until a subclass sets ShowGuideBlocks.
        if (GuideDialog.IsShowing && !this.ShowGuideBlocks)
        {
            return false;
        }
        return base.BlockAvailable(blk);
    }

    internal virtual BlockType NextDrop()
    {
        if (this.drops.Count > 0)
        {
            return this.drops.Dequeue();
        }
        // An empty queue gives BlockType.NONE.
        return BlockType.NONE;
    }

    public override bool AfterBlocksDestroy()
    {
        // Any completed link hides the finger prompt before the base handling runs.
        this.HideFinger();
        return base.AfterBlocksDestroy();
    }

    public override void SkillCast(Pet pet)
    {
        base.SkillCast(pet);
        this.HideFinger();
    }
}
