/*
 * Base for link-match battle modes that prepares the team, block counters, move limit and pooled
 * particle effects when the system starts. Counters reset in a nested way at move, round and wave
 * boundaries, and each round step clears combo state. Subclasses override the virtual flags and
 * settings, BlockAvailable, DestroyThunder and ShouldDisableBoardTouch to change the rules.
 */
using System.Collections;
using UnityEngine;

public abstract class BattleMode_LinkGame : BattleMode
{
    protected GameObject panelBlockDestroy;
    protected ObjectPool poolBlockDestroy;
    protected GameObject panelAttackParticle;
    protected ObjectPool poolAttackParticle;

    [HideInInspector] public BlockCounter blocksThisMove;
    [HideInInspector] public BlockCounter blocksThisRound;
    [HideInInspector] public BlockCounter blocksThisWave;
    [HideInInspector] public BlockCounter blocksThisBattle;
    internal BlockCounter.CountSet destroyCount;

    protected GameObject gameExplain;

    #region Basic
    public virtual bool EnableAutoBattle { get { return Config.autoEnable; } }
    public virtual bool EnablePassRound { get { return Config.passRoundEnable; } }
    public virtual int StartBonusBlocks { get { return Config.bonusBlocks; } }
    public virtual int SpecialPerBlocks { get { return Config.specialPerBlocks; } }
    public virtual int SpecialPerCombo { get { return Config.specialPerCombo; } }

    public override IEnumerator StartSystem()
    {
        yield return StartCoroutine(base.StartSystem());

        // A team already set by base.StartSystem is kept, and this branch runs only when none was
        // assigned.
        if (team == null)
        {
            // 取得 team。如果是一般書巻，要換成我們現在選中的隊伍才對!! 預設是這樣啦!!
            if (battle.IsExplore)
            {
                team = MainGameController.RunningGame.exploreTeam;
            }
            else
            {
                team = me.battleTeams[MainGameController.RunningGame.playerInfo.localSetting.NormalTeamID];
            }
        }
        // core receives the team whether it was chosen here or set earlier.
        core._myTeam = team;

        // counter for block(s)
        Transform transBlk = core.blockBalancer.transform;
        // Counters are created as children of the block balancer's transform; NextMove, NextRound
        // and NextWave reset them in a nested way.
        blocksThisMove = BlockCounter.Create("Blocks in move", transBlk);
        blocksThisRound = BlockCounter.Create("Blocks in round", transBlk);
        blocksThisWave = BlockCounter.Create("Blocks in wave", transBlk);
        blocksThisBattle = BlockCounter.Create("Blocks in battle", transBlk);
        destroyCount = new BlockCounter.CountSet();

        // Move limit and remaining moves both start at Config.moveDefault, and BlockAvailable
        // refuses blocks once moveRemain reaches 0.
        core.MoveSetLimit((int)Config.moveDefault);
        core.MoveSetRemain((int)Config.moveDefault);

        PrepareEffects();
    }

    public override IEnumerator LoadBattle()
    {
        PlayerData me = MainGameController.RunningGame.playerInfo;

        yield return StartCoroutine(base.LoadBattle());

        // A selected teammate takes one extra slot, so a four-pet team plus a teammate uses the
        // five-position layout.
        int teamCount = team.PetList.Count;
        if (me.selectedTeamateData != null)
        {
            teamCount++;
        }
        SetupPetsPosition(teamCount);
    }

    /// <summary>
    /// The parameter is a slot count and hides the team field. Counts 1 to 5 get fixed layouts,
    /// while 0 and any other count leave plyPos empty. enyPos always holds six positions, whatever
    /// the count.
    /// </summary>
    public void SetupPetsPosition(int team)
    {
        switch (team)
        {
            case 0:
            default:
                plyPos = new Vector3[0];
                break;
            case 1:
                plyPos = new Vector3[]
                {
					new Vector3(-190, 265, 100)
				};
                break;
            case 2:
                plyPos = new Vector3[]
                {
					new Vector3(-140, 297, 200),
					new Vector3(-170, 171, 100)
				};
                break;
            case 3:
                plyPos = new Vector3[]
                {
					new Vector3(-130, 250, 200),
					new Vector3(-210, 320, 300),
					new Vector3(-240, 180, 100)
				};
                break;
            case 4:
                plyPos = new Vector3[]
                {
					new Vector3(-100, 287, 300),
					new Vector3(-130, 181, 100),
					new Vector3(-200, 348, 400),
					new Vector3(-230, 250, 200)
				};
                break;
            case 5:
                plyPos = new Vector3[]
                {
					new Vector3(-90, 287, 400),
					new Vector3(-120, 181, 200),
					new Vector3(-200, 348, 500),
					new Vector3(-230, 250, 300),
					new Vector3(-260, 140, 100)
				};
                break;
        }

        enyPos = new Vector3[]
        {
			new Vector3( 90, 287, 400),
			new Vector3(120, 181, 200),
			new Vector3(200, 348, 500),
			new Vector3(230, 250, 300),
			new Vector3(260, 140, 100),
			new Vector3(190, 265, 100)
		};
    }

    private void PrepareEffects()
    {
        panelBlockDestroy = NGUITools.AddChild(core._panel);
        panelBlockDestroy.name = "[Group]BlockDestroyEffects";
        panelBlockDestroy.transform.localPosition = new Vector3(0, 0, -100);
        // Both pools get 70 objects at a 60 FPS target and 32 otherwise; each call adds two more
        // ObjectPool components to the prefab holder.
        int count = Config.targetFPS60 ? 70 : 32;
        poolBlockDestroy = Prefabs.gameObject.AddComponent<ObjectPool>();
        poolBlockDestroy.Prepare(Prefabs.blockDestroy, count);

        panelAttackParticle = NGUITools.AddChild(core._top_UI);
        panelAttackParticle.name = "[Group]PlayerAttackParticles";
        poolAttackParticle = Prefabs.gameObject.AddComponent<ObjectPool>();
        poolAttackParticle.Prepare(Prefabs.attackParticle, count);
    }

    public ParticleDot GetAttackParticle()
    {
        // The null check covers Pop returning nothing, in which case the caller receives null. A
        // popped dot is reparented under the attack panel, reset and given core.
        ParticleDot dot = poolAttackParticle.Pop<ParticleDot>();
        if (dot != null)
        {
            dot.transform.SetParent(panelAttackParticle.transform);
            dot.transform.Reset();
            dot.core = core;
        }
        return dot;
    }

    public void RecycleAttackParticle(ParticleDot obj)
    {
        poolAttackParticle.Push(obj);
    }

    public GameObject GetBlockDestroyParticle()
    {
        Transform tran = poolBlockDestroy.Pop<Transform>();
        if (tran != null)
        {
            tran.SetParent(panelBlockDestroy.transform);
            tran.Reset();
        }
        // Returns null when the pool yields no transform.
        return tran != null ? tran.gameObject : null;
    }

    public void RecycleBlockDestroyParticle(GameObject obj)
    {
        // Pushes the transform, matching the Transform type that GetBlockDestroyParticle pops.
        poolBlockDestroy.Push(obj.transform);
    }

    public override int SetWave(int wave)
    {
        base.SetWave(wave);
        ui.battleWave.wave.text = WaveString;
        // Returns the mode's wave field, not the value base.SetWave returned.
        return (int)this.wave;
    }

    public override void StepRound()
    {
        base.StepRound();
        // Combo and the per-round combo records reset at every round step.
        combo.Value = 0;
        comboInRound.Clear();
    }

    public virtual bool BlockAvailable(Block blk)
    {
        GameState state = GameState;
        // True only while the game has not ended, the state is GAME_PLAYING and moves remain.
        bool ret = true;
        ret &= !core._gameEnd;
        ret &= state == GameState.GAME_PLAYING;
        ret &= moveRemain > 0;
        return ret;
    }

    public virtual System.Collections.Generic.List<Block> DestroyThunder(Block blk)
    {
        GameSystem_LinkMatch game = core as GameSystem_LinkMatch;
        // The flag is 4, 8 or 12 for the first, second or third thunder kind and stays 0 for other
        // blocks before it is passed to findBlocksByThunderDestroy.
        int flag = 0;
        if (blk.isThunder1())
        {
            flag = 4;
        }
        else if (blk.isThunder2())
        {
            flag = 8;
        }
        else if (blk.isThunder3())
        {
            flag = 12;
        }
        return game.findBlocksByThunderDestroy(blk, flag);
    }

    public override void NextMove()
    {
        base.NextMove();
        blocksThisMove.Next();
    }

    public override void NextRound()
    {
        base.NextRound();
        blocksThisRound.Next();
        blocksThisMove.Next();
    }

    public override void NextWave()
    {
        base.NextWave();
        // A new wave resets the move, round and wave counters, and a new round resets the round
        // and move counters; blocksThisBattle is never reset here.
        blocksThisMove.Next();
        blocksThisRound.Next();
        blocksThisWave.Next();
    }

    public void ShowGameExplain()
    {
        GameState state = core._gameState;
        // Opens only while playing or paused; otherwise nothing is created and _canPlay is left
        // untouched.
        if (state == GameState.GAME_PLAYING || state == GameState.GAME_PAUSED)
        {
            core._canPlay = false;
            gameExplain = Instantiate(Prefabs.gameExplain);
            // Parented under ui.drawAfter and placed at z -100, with the popup given this mode as
            // its core.
            gameExplain.transform.parent = ui.drawAfter;
            gameExplain.transform.Reset();
            gameExplain.transform.localPosition = new Vector3(0f, 0f, -100f);
            GuidePopup popup = gameExplain.GetComponent<GuidePopup>();
            popup.core = this;
        }
    }

    public void HideGameExplain()
    {
        // Play is re-enabled even when no explain popup exists.
        core._canPlay = true;
        if (gameExplain != null)
        {
            Destroy(gameExplain);
            gameExplain = null;
        }
    }
    #endregion Basic

    /// <summary>
    /// Allows board touch by default; BattleMode_GuildBoss adds its boost UI checks.
    /// </summary>
    public virtual bool ShouldDisableBoardTouch()
    {
        return false;
    }
}
