/*
 * Runs a puzzle battle scene. It keeps the UI references, the board tile array, the move counters
 * and the coop room state, and it drives startup: Start picks a battle mode from the current
 * battle, hands the mode this object, seeds the shared random table, links the tile array and
 * loads battle data. loadBattleData picks the team, the god pet and the waves, then starts
 * StartBattle through OnbattleDataFinishedLoading. StartBattle waits for coop members, creates
 * pets, runs the mode's StartBattle and any opening story, then StartBattle2 fills the board. Move
 * counters live on the active mode, and pause and resume swap the game state and freeze or
 * unfreeze the animations under three panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using LitJson;
using SocketIO;
using SimpleJSON;

using RO;

using Debug = UnityEngine.Debug;

using Holder = ClickableBlockHolder;

using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using RO;
using CoopMode = BattleMode_LinkGame;

public partial class CoreGameSystem : MonoBehaviour {

    #region API
    private const int PET_HOLDER_LAYER = 27;
    public BattleUI ui;
    public UILabel _stageLabel;
    public GameObject _panel;        //存放技能、暗黑技能和治疗效果
    public GameObject _drawAfter;    //存放畫面在最後面的效果物件
    public GameObject _top_UI;
    public GameObject _PetHoldPanel;
    public GameObject _PetHoldPlayers;
    public GameObject _PetHoldEnemys;
    public GameObject _board;
    public GameObject _boardSprite;
    public UITexture _boardMask;
    public GameObject[] _blocksPrefab;
    public CountHits _hitCombo_UI;
    public CountCombo _combo;
    public UIWidget groupBlocks;
    /// <summary>
    /// Set in StartBattle2 to the running updateEmptyFill(true) coroutine, which StartBattle2 also
    /// waits on before marking the battle started.
    /// </summary>
    public Coroutine coRefillBlocks;
    public int blockCreated;
    /// <summary>
    /// Keyed by prefab index. pushNewItem reads key r only when r is below the dictionary's Count,
    /// which assumes the keys run from 0 upward without gaps and match the _blocksPrefab indices.
    /// </summary>
    public Dictionary<int, Queue<GameObject>> poolBlocks = new Dictionary<int, Queue<GameObject>>();
    public Transform transBlocks;
    public GameObject prefabTargetMarker;
    public GameObject _bombDestroyEffectPrefab;
    public GameObject _bombDestroyEffectPrefab_lv2;
    public GameObject _bombDestroyEffectPrefab_lv3;
    public GameObject _lineDestroyEffectPrefab;
    public AnimatedProgressBar _UI_PlayerHP;
    public AnimatedProgressBar _UI_EnemyHP;
    protected readonly Vector3 petScale = Vector3.one * 0.85f;
    /// <summary>
    /// Passive and active triggers are kept apart but are read together through
    /// GetAllBlockDestroyBuffs.
    /// </summary>
    public List<BlockDestroyTrigger> blockDestroyPassive = new List<BlockDestroyTrigger>();
    public List<BlockDestroyTrigger> blockDestroyActives = new List<BlockDestroyTrigger>();
    public Animator _top_field;
    public Camera _camera;
    protected float _fShakeRange = 24.0f;
    protected float _pShakeRange = 24.0f;
    public GameState stateBeforeDead = GameState.GAME_PLAYING;

    protected static int EnemyBlock_Death_PlayAnimationTrackIndex = 10001;


    /// <summary>
    /// Start sets this to the chosen mode in every case except PVP, where it keeps whatever value
    /// it already had.
    /// </summary>
    public BattleMode_LinkGame modeLinkGame;
    public BattleMode_Normal modeNormal;
    public BattleMode_Guide modeTutorialGuide;
    public BattleMode_Coop modeCoop;
    public BattleMode_GuildBoss modeGuildBoss;
    public BattleMode_PVP modePVP;
    /// <summary>
    /// Assigned once in Start. Every Move API method reads through Mode, so those methods need
    /// Start to have chosen a mode first.
    /// </summary>
    public BattleMode currentMode;
    public BattleMode Mode {
        get { return currentMode; }
    }

    /// <summary>
    /// Yields lazily, passives first and then actives. Adding to or removing from either list while
    /// a caller is still iterating makes the List enumerator throw.
    /// </summary>
    protected IEnumerable<BlockDestroyTrigger> GetAllBlockDestroyBuffs() {
        foreach (BlockDestroyTrigger passiveItem in blockDestroyPassive) {
            yield return passiveItem;
        }
        foreach (BlockDestroyTrigger activeItem in blockDestroyActives) {
            yield return activeItem;
        }
    }

    /// <summary>
    /// Adds GetExtraMove from each non-null status whose isEffect is set to the mode's base limit.
    /// Example: a base of 20 with one active +3 status gives 23. Inactive statuses add nothing.
    /// </summary>
    public int MoveGetLimit(bool withBuff = true) {
        int limit = (int)Mode.moveLimit;
        foreach (Status_Move status in moveStatus) {
            if (status != null && status.isEffect) {
                limit += status.GetExtraMove();
            }
        }
        return limit;
    }

    /// <summary>
    /// Changes only the base limit. When couldOver is false and the new limit is below the moves
    /// remaining, the remainder is pulled down too. Example: 15 remaining and a new limit of 10
    /// leaves 10 remaining.
    /// </summary>
    public void MoveSetLimit(int step, bool couldOver = false) {
        Mode.moveLimit.Value = step;
        if (!couldOver && step < MoveGetRemain()) {
            MoveSetRemain(step, false);
        }
    }

    public int MoveGetRemain() {
        return (int)Mode.moveRemain;
    }

    /// <summary>
    /// Refills the remainder to the buffed limit and zeroes the per-round counter. The running
    /// total in moveTotal is kept.
    /// </summary>
    public void MoveReset() {
        Mode.moveRemain.Value = MoveGetLimit(true);
        Mode.moveRound.Value = 0;
    }

    /// <summary>
    /// Any positive step adds exactly one to the round and total counters, whatever its size. A
    /// zero or negative step leaves the counters alone and changes only the remainder; a negative
    /// step gives moves back, capped at the buffed limit. Example: 5 remaining and step 1 gives 4.
    /// </summary>
    public int MoveUsed(int step = 1) {
        if (step > 0) {
            Mode.moveRound++;
            Mode.moveTotal++;
        }
        return MoveSetRemain(MoveGetRemain() - step, false);
    }

    /// <summary>
    /// Negative values clamp to 0. A rise above the previous remainder is capped at MoveGetLimit
    /// unless couldOver is set; drops are never capped. Example: limit 20, remaining 18, request 25
    /// gives 20. Each changed non-zero value adds a new TextUpdater that counts the label from the
    /// old value to the new one over 0.2 seconds.
    /// </summary>
    public int MoveSetRemain(int step, bool couldOver = false) {
        int previousRemain = MoveGetRemain();
        if (step < 0) {
            step = 0;
        }
        if (!couldOver && step > previousRemain) {
            step = Mathf.Min(step, MoveGetLimit(true));
        }
        Mode.moveRemain.Value = step;
        _moveCountLabel.text = step.ToString();
        if (step <= 0) {
            _moveCountLabel.text = "0";
        }
        else if (step != previousRemain) {
            gameObject.AddComponent<TextUpdater>().Set(_moveCountLabel, previousRemain, step, 0.2f, "N0");
        }
        return step;
    }

    /// <summary>
    /// Returns the moves of the current round by default. getTotal returns the count across all
    /// rounds, which MoveReset does not clear.
    /// </summary>
    public int MoveGetCount(bool getTotal = false) {
        if (getTotal) {
            return (int)Mode.moveTotal;
        }
        return (int)Mode.moveRound;
    }

    /// <summary>
    /// Start checks this for the PVP seed key. When the key is present, the random table is rebuilt
    /// from that seed so the draws follow it.
    /// </summary>
    protected JSONNode _actionSheet;

    #region Move API
    public UIWidget deadWarning;
    public UIWidget playerDamageDisplay;
    public UIWidget enemyDamageDisplay;
    
    /// <summary>
    /// 方塊陣列，用來記錄當下的畫面上的方塊排列位置。
    /// x (column)為二維陣列的第一個參數，y (row) 為 二維陣列的第二個參數
    /// 任何時候改變方塊，都要確定這個陣列是否正確
    /// 若此陣列出問題，整個消除會出現問題。
    /// </summary>
    public Block[,] _tiles;
    /// <summary>
    /// 方塊的系統處理，外部要找方塊時，透過方法 FindTileOnScreenPos 來找到方塊，
    /// 不直接使用陣列在判斷
    /// </summary>
    public BlockSystem blocks;

    /// <summary>
    /// Written through changeGameState, which reports whether the value actually changed.
    /// </summary>
    public GameState _gameState;
    /// <summary>
    /// Holds the state from before the pause, saved by OnPauseTapped and restored by onPauseResume.
    /// </summary>
    protected GameState _beforePauseGameState;
    protected bool _beforePauseCanPlay;

    protected bool _skillOnBoard;
    protected bool _skillcastGod;
    public SkillAlert _skillAlert;
    public PetBattleDetailPopup _petBattleDetailPopup;

    protected float _fShakingScreen;    //敵方擊中倒數時間
    protected float _pShakingScreen;    //我方擊中倒數時間
    protected ShakeDirection _pShakeDirection;

    public bool _gameEnd;

    public Pet _godPet;
    public Pet _enemyGodPet;

    /// <summary>
    /// Cleared in Start before the field's Finish callback can run.
    /// </summary>
    protected bool _onFinishedBlocksDropDown;
    protected Block _lastDropDownBlock;
    /// <summary>
    /// Set in StartBattle only after InitPool has finished and one more frame has passed.
    /// </summary>
    protected bool shouldStart;

    protected BlockAvailableMode selectedBlockMode;
    protected BlockItemGroup _currentSpecialBlockGroup;
    #endregion API


    
    #region member
    public UILabel _moveCountLabel;   //剩下幾步
    public GameObject healPlyPartSys; // 恢復玩家血量的特效生產器
    public GameObject healEnyPartSys; // 恢復玩家敵人的特效生產器
    #endregion member







    protected internal BattleObject _currentBattle;
    public PlayerBattleTeam _myTeam;
    public List<BattleWave> _waves;
    public JSONNode preStoryNode;
    public JSONNode preBossStory;
    public JSONNode postStoryNode;
    public JSONNode postBattleStory;
    /// <summary>
    /// Cleared while paused and while the opening story shows. It is restored from
    /// _beforePauseCanPlay or by the story's close callback.
    /// </summary>
    public bool _canPlay;

    public UIAlert showMsgBox;

    public bool isGuide;
    public bool isBossEntry;

    #region Battle System variable

    public bool _isBossWave;

    #endregion //Battle System variable


    [SerializeField]
    protected UIGrid _playerPetsGrid;
    public GameObject _petIconPrefab;
    [SerializeField]
    protected GameObject _pausePageObj;

    /// <summary>
    /// Reset to zero in Awake.
    /// </summary>
    public SecretFloat _healingPoint = 0f;

    /// <summary>
    /// Enabled in loadBattleData only outside PVP and only when the god pet has a skill. In PVP it
    /// is left as it was.
    /// </summary>
    public StrategyBall godball;

    protected bool _isCoopMode;


    protected bool hasSocket;
    protected JSONNode _damageLogProtectionData;

    protected int swapCount;
    protected GameObject swapTips;

    public BlockBalancer blockBalancer;
    #endregion Internal methods

    #region New Layout Object
    public ZoomToPet petZoom;
    #endregion //New Layout Object

    public Pet godSkill;
    public bool godCutScene;

    #region Particle & Animation
    public GameObject prefabDamageLabel;
    public GameObject prefabBuffTextAttackup, prefabBuffTextDamagedown, prefabBuffTextBurning, prefabBuffTextRecovering, prefabBuffTextPoisoning;
    public GameObject prefabCoins;
    public GameObject prefabTreasureBox;
    public GameObject prefabWin, prefabLose;
    public GameObject prefabResultPage;
    public GameObject prefabBattleTransition;
    public GameObject prefabTapEffect;
    public GameObject prefabStoryPageRootPanel;
    public GameObject prefabGrimReaper;
    public GameObject prefabCutScene;
    #endregion //Particle & Animation

    #region Coop Variable
    public bool waitRoundEndPassToServer;
    public bool waitBattleEndPassToServer;
    public string hostId = string.Empty;
    public bool isHost;
    public int coopRandSeed;        // 棋盤上的亂數都由房主隨機後告訴其他人讓全房數字相同
    public bool isKickedMe;         // 我是否曾經被踢出房間
    public int coopRound = -1;
    // 設定夥伴 移動棋子的暫存資訊
    public Dictionary<string, long> coopNotAvail = new Dictionary<string, long>();
    public string coopNextUid = string.Empty;
    public int coopLastPly;         // cntCoopPlayer
    public int coopNextPly;         // cntCoopPlayer
    // 夥伴模式的房間成員
    public Dictionary<string, object> coopMembers = new Dictionary<string, object>();
    // 夥伴模式的席次
    public List<string> coopSeat = new List<string>();
    // 夥伴模式的出場順序
    public List<string> coopQueue = new List<string>();
    // 夥伴模式的寵物擁有者
    public List<string> coopOwnedPet = new List<string>();

    public bool coopIsMyTurn;
    public bool[] coopIsBot = new bool[4];
    public bool[] coopBotSkill = new bool[4];
    public bool coopIsBotTurn;
    public bool coopIsNoMove;
    public bool shouldShareGameBoard;
    public bool coopWaitSkill;
    public bool coopIsMySwap;
    public bool coopBotIsThinking;
    public Coroutine coopBotThink;
    /// <summary>
    /// Start sets this true when coopMembers holds one entry or none. In a shared-board coop
    /// battle, StartBattle waits on it for up to Config.coopStartWait seconds; the host then kicks
    /// members whose entry value is still null and sets it true.
    /// </summary>
    public bool coopAllEntered;
    public bool coopReceiveRandom;
    #endregion //Coop Variable

    protected bool switchToSingle;

    public bool alreadyEntry;

    public MessagerControllerPanel chatMessager;

    protected SecretString coopCipher = new SecretString();

    #region Methods
    #region Properties
    /// <summary>
    /// Always reads the global socket, so connection state is shared with the rest of the game.
    /// </summary>
    protected SocketIO.SocketIOComponent _socket {
        get {
            return GlobalSocket.Socket;
        }
    }

    protected bool IsSocketDisconnected {
        get {
            return _socket == null || !_socket.IsConnected;
        }
    }

    public bool IsNormalBattle {
        get {
            return _currentBattle != null && _currentBattle.IsNormalBattle;
        }
    }

    public bool IsCoopBattle {
        get {
            return _currentBattle != null && _currentBattle.IsCoopBattle;
        }
    }

    public bool IsPVPBattle {
        get {
            return _currentBattle != null && _currentBattle.IsPVPBattle;
        }
    }

    public bool IsPVPReplay {
        get {
            return IsPVPBattle && _currentBattle.Meta.IsReplay;
        }
    }
    /// <summary>
    /// True whenever IsPVPBattle is, replays included, since IsPVPReplay can only be true inside a
    /// PVP battle.
    /// </summary>
    public bool IsPVP {
        get {
            return IsPVPBattle || IsPVPReplay;
        }
    }
    public bool IsGuildBoss {
        get {
            return _currentBattle != null && _currentBattle.IsGuildBoss;
        }
    }
    /// <summary>
    /// Built in Start after any PVP seed renewal, so it draws from the same table as _arcR.
    /// </summary>
    protected CoreGameDrawHelper m_DrawHelper;
    public bool m_IsPvPSimulation;
    #endregion Properties

    #region Methods
    /// <summary>
    /// Frees the background textures, god and pet assets and unused resources when the scene object
    /// goes away.
    /// </summary>
    protected void OnDestroy() {
        unloadCaches();
    }

    /// <summary>
    /// Returns true only on a real change. OnPauseTapped uses this so that a second pause request
    /// while already paused does nothing.
    /// </summary>
    internal virtual bool changeGameState(GameState state) {
        if ( _gameState != state ) {
            _gameState = state;
            return true;
        }
        return false;
    }

    protected void unloadCaches() {
        UnloadBackground();

        AssetsManager.UnloadGods();
        AssetsManager.UnloadPets();
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Registered as the pause page's OnResume in Start. It reverses OnPauseTapped: the field
    /// transition comes back only if the pause began in GAME_WORKING, then the state and _canPlay
    /// are restored and the available blocks are redisplayed.
    /// </summary>
    protected virtual void onPauseResume() {
        if ( _beforePauseGameState == GameState.GAME_WORKING ) {
            _top_field.GetComponent<Field>().transitionOn(true);
        }

        pauseAllChildrenOnGameObject(_PetHoldPanel, false);
        pauseAllChildrenOnGameObject(_panel, false);
        pauseAllChildrenOnGameObject(_drawAfter, false);

        changeGameState(_beforePauseGameState);
        _canPlay = _beforePauseCanPlay;
        displayAvailableBlocks();
    }

    /// <summary>
    /// Hook for modes that must block pausing. The base version never blocks.
    /// </summary>
    protected virtual bool NeedDisablePause() {
        return false;
    }

    /// <summary>
    /// Ignored while a story is showing, when the current state cannot be paused (outside PVP), or
    /// when NeedDisablePause says no. The state is captured before it is switched to GAME_PAUSED,
    /// so the saved state is the one from before the pause.
    /// </summary>
    public void OnPauseTapped() {
        if ( StoryPlayer.isShow ) return;
        if ( !IsPVPBattle && !CoreGameHelper.CanPauseGame(_gameState) ) return;
        if (NeedDisablePause()) return;
        GameState previousGameState = _gameState;
        if ( _pausePageObj != null ) {
            if ( changeGameState(GameState.GAME_PAUSED) ) {
                PausePage page = _pausePageObj.GetComponent<PausePage>();
                page.Show(this, _currentBattle);

                _beforePauseGameState = previousGameState;
                _beforePauseCanPlay = _canPlay;
                _canPlay = false;

                pauseAllChildrenOnGameObject(_PetHoldPanel, true);
                pauseAllChildrenOnGameObject(_panel, true);
                pauseAllChildrenOnGameObject(_drawAfter, true);

                if ( _beforePauseGameState == GameState.GAME_WORKING ) {
                    _top_field.GetComponent<Field>().transitionOn(false);
                }
            }
        }
    }

    /// <summary>
    /// Registered as the pause page's OnQuit.
    /// </summary>
    protected void onPlayerQuit() {
        ManualQuit(false);
    }

    /// <summary>
    /// In a live battle this runs GameOver and records a PVP battle as a forfeit first. A PVP
    /// replay skips GameOver and goes straight to the result page. Panel animations are unfrozen
    /// first so the end sequence can play.
    /// </summary>
    protected void ManualQuit(bool couldReborn = false) {
        pauseAllChildrenOnGameObject(_panel, false);
        pauseAllChildrenOnGameObject(_drawAfter, false);

        if (!IsPVPReplay) {
            _forfeitPvP = IsPVPBattle;
            StartCoroutine(GameOver("Pause Quit", couldReborn));
        } else {
            StartCoroutine(showResultPageAfterDelay(null, null, false));
        }
    }

    /// <summary>
    /// Set only by ManualQuit, to whether the quit happened in a live PVP battle.
    /// </summary>
    bool _forfeitPvP;
    public bool allMissionDone;
    public JSONObject signalLogSent;
    public JSONObject signalEndSent;
    protected bool isBattleStarted;
    private bool checkAllEnemyDead;
    private bool allEnemyDead;
    public bool showAlertDisconnect;
    #region Start
    /// <summary>
    /// On tablets the UI root fits height instead of width. The balancer gets the _arcR object
    /// itself, and Start later renews that same object in place, so the balancer also follows a PVP
    /// seed.
    /// </summary>
    protected void Awake() {
        if ( Utility.isIpadOrTablet() ) {
            GameObject root = GameObject.Find("UI Root");
            UIRoot rootScript = root.GetComponent<UIRoot>();
            rootScript.fitWidth = false;
            rootScript.fitHeight = true;
        }
        
        _healingPoint.Value = 0.0f;

        if ( blockBalancer != null ) {
            blockBalancer.rand = _arcR;
        }
    }

    /// <summary>
    /// Startup order matters: the mode is chosen and started, the seed is applied, the pause page
    /// and tiles are wired, then battle data loads before the mode's LoadBattle runs.
    /// </summary>
    protected virtual System.Collections.IEnumerator Start() {
        PlayerData me = MainGameController.RunningGame.playerInfo;
        isInitBattle = true;

        _currentBattle = BattleManager.GetCurrentBattle();
        string id = _currentBattle.BattleId;

        if ( _currentBattle.IsCoopBattle) {
            currentMode = modeLinkGame = modeCoop;
        } else if (_currentBattle.IsPVPBattle) {
            currentMode = modePVP;
        } else if ( _currentBattle.IsGuildBoss ) {
            currentMode = modeLinkGame = modeGuildBoss;
        } else if ( id.Equals("990") || id.Equals("991") || id.Equals("992") || id.Equals("993") ) {
            currentMode = modeLinkGame = modeTutorialGuide = transform.FindHiddenComponent<BattleMode_Guide>("Mode", "Mode - Tutorial", id);
        } else {
            currentMode = modeLinkGame = modeNormal;
        }
        

        // The mode needs its core and battle references before StartSystem runs, and Start waits
        // for StartSystem to finish before going on.
        currentMode.core = this;
        currentMode.battle = _currentBattle;
        currentMode.gameObject.SetActive(true);
        yield return StartCoroutine(currentMode.StartSystem());

        //PvPLinkMatch and PvPReplay Random Table
        if (_actionSheet != null && _actionSheet[BattleMode_PVP.SeedKey] != null) {
            // Joins the app bundle identifier with the seed, so both sides of a match and any
            // replay of it renew the table from the same string.
            string seed = Application.bundleIdentifier + _actionSheet[BattleMode_PVP.SeedKey].Value;
            _arcR.RenewTable(seed);
        }
        m_DrawHelper = new CoreGameDrawHelper(_arcR);
        
        if ( _pausePageObj != null ) {
            _pausePageObj.SetActive(false);
            _pausePageObj.GetComponent<PausePage>().OnResume = onPauseResume;
            _pausePageObj.GetComponent<PausePage>().OnQuit = onPlayerQuit;
        }

		// Only link-game modes share BlockSystem's array. Other modes get a 0-by-0 array, so board
		// code that indexes _tiles has cells to reach only in link-game modes.
		if( Mode is BattleMode_LinkGame ) {
			// This is the same array object as blocks.blocks, so writes made through either name
			// are seen through both.
			_tiles = blocks.blocks;
		}
		else {
			_tiles = new Block[0,0];
		}

        changeGameState(GameState.GAME_ENTRY);

        // 準備進入夥伴對戰決定連線認證值
        byte[] cipherSeed = new byte[16];
        // Sixteen bytes from the cryptographic generator are passed to Utility.sha1Hashed. The
        // result fills coopCipher, giving each scene load a fresh value before coop entry.
        using ( System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider() ) {
            rng.GetBytes(cipherSeed);
        }
        coopCipher.Value = Utility.sha1Hashed(cipherSeed);
        coopAllEntered = coopMembers.Count <=1;

        // 先讓該方塊場可以開始掉落方塊?
        _top_field.GetComponent<Field>().Finish = OnFinishedWorking;
        _onFinishedBlocksDropDown = false;

        // This can start the StartBattle coroutine, which waits one second first, so that
        // coroutine and the mode's LoadBattle below can overlap.
        loadBattleData();
        yield return StartCoroutine(currentMode.LoadBattle());

        // For GA
        GA.BattleStart(_currentBattle);
    }

    /// <summary>
    /// Example: id "3" loads "/battle/bg3/bg_a.png" and "/battle/bg3/bg_d.png". The middle and back
    /// layers share one texture, and both textures switch to Repeat wrapping after loading.
    /// </summary>
    protected internal void LoadBackground(string id) {
        Field field = _top_field.GetComponent<Field>();
        NGUITools.SetChildLayer(field.transform, LayerMask.NameToLayer("Pets"));

        Texture2D topTexture = AssetsManager.CreateTextureFromDocumentPath(string.Format("/battle/bg{0}/bg_a.png",id), TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
        Texture2D middleTexture = AssetsManager.CreateTextureFromDocumentPath(string.Format("/battle/bg{0}/bg_d.png", id), TextureWrapMode.Clamp, FilterMode.Bilinear, 4);
        topTexture.wrapMode = TextureWrapMode.Repeat;
        middleTexture.wrapMode = TextureWrapMode.Repeat;

        field._frontRenderer.sharedMaterial.mainTexture = topTexture;
        field._middleRenderer.sharedMaterial.mainTexture = middleTexture;
        field._backRenderer.sharedMaterial.mainTexture = middleTexture;
    }

    /// <summary>
    /// Only the front and middle textures are destroyed, because the back layer holds the middle's
    /// texture. Any exception is swallowed, so unloadCaches still goes on to unload gods and pets.
    /// </summary>
    protected internal void UnloadBackground() {
        //reset game bg to default
        try {
            Field field = _top_field.GetComponent<Field>();
            if ( field._frontRenderer.sharedMaterial.mainTexture != null )
                GameObject.Destroy(field._frontRenderer.sharedMaterial.mainTexture);
            if ( field._middleRenderer.sharedMaterial.mainTexture != null )
                GameObject.Destroy(field._middleRenderer.sharedMaterial.mainTexture);
            field._frontRenderer.sharedMaterial.mainTexture = null;
            field._middleRenderer.sharedMaterial.mainTexture = null;
            field._backRenderer.sharedMaterial.mainTexture = null;
        } catch {
        }
    }

    /// <summary>
    /// Explore battles use the explore team. If no team is set by then, the player's normal team
    /// from local settings is used.
    /// </summary>
    protected virtual void loadBattleData() {
        BattleObject meta = _currentBattle;

        // test: force load player team
        if ( meta.IsExplore ) {            
            _myTeam = MainGameController.RunningGame.exploreTeam;
        }

        if ( _myTeam == null ) {
            _myTeam = MainGameController.RunningGame.playerInfo.battleTeams[MainGameController.RunningGame.playerInfo.localSetting.NormalTeamID];
        }

        if ( !isGuide ) {
            // Takes the first god in the team, or null when there is none. A coop battle replaces
            // it with the battle's coop god.
            GodSerializedData godData = Extensions.First<GodSerializedData>(_myTeam.GodList, null);
            if ( IsCoopBattle ) {
                godData = _currentBattle.coopGod;
            }

            if ( godData != null ) {
                createGodPanelObject(
                        godData,
                        true,
                        (value) => {
                            PetPanel player = value;
                            player.gameObject.SetActive(false);
                            player.setStandByPostion(new Vector3(0.0f, 0.0f, 50.0f));

                            _godPet = player._petObject.GetComponent<Pet>();
                            Utility.ResetRenderOrder(_godPet.gameObject, 10, true);
                        }
                );
            }
        }


        // Reads _godPet as set by the panel callback. If no god pet was assigned, the god ball is
        // turned off.
        if ( !IsPVP ) {
            if ( _godPet != null && _godPet.runtimeSkill.HasSkill ) {
                godball.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", _godPet.GodData.pet_id));
                godball.IsEnabled = true;
                godball.PrimarySkillBranch.SetupSkill((SkillInfo_v2)_godPet.runtimeSkill);
                godball.IsEnabled = true;
            }
            else {
                godball.IsEnabled = false;
            }
        }
        _isCoopMode = meta.IsCoopBattle;

        // Guild boss waves come from the boss socket rather than from the battle data. The wave
        // count and starting wave 0 are set on the mode from them.
        _waves = IsGuildBoss ? CoopBossSocket.Instance.waves : meta.Waves;
        Mode.waveTotal.Value = _waves.Count;
        Mode.SetWave(0);

        if ( IsNormalBattle || isGuide ) {
            // The ?? keeps any story already on these fields and fills only empty ones from the
            // battle data. Other battle types clear all four stories.
            preStoryNode = preStoryNode ?? meta.preStoryNode;
            preBossStory = preBossStory ?? meta.preBossStory;
            postStoryNode = postStoryNode ?? meta.postStoryNode;
            postBattleStory = postBattleStory ?? meta.postBattleStory;
        }
        else {
            preStoryNode = null;
            preBossStory = null;
            postStoryNode = null;
            postBattleStory = null;
        }

        OnbattleDataFinishedLoading();

        if ( _isCoopMode && chatMessager != null ) {
            ChatSocket.Instance.chatHandler.AddListener(chatMessager.ReceivceChat);
        }
    }

    /// <summary>
    /// Starts the BGM. In a coop battle only the host starts StartBattle from here.
    /// </summary>
    protected virtual void OnbattleDataFinishedLoading() {
        Mode.PlayBGM();

        if ( !IsCoopBattle || isHost) {
            StartCoroutine(StartBattle(1.0f));
        }
    }
#endregion Start

    /// <summary>
    /// Hook for block pooling. The base version waits a single frame.
    /// </summary>
    protected virtual IEnumerator InitPool() {
        yield return 0;
    }

    /// <summary>
    /// In a shared-board coop battle, the host always finishes setup and calls Coop_PlayTurn itself
    /// if the wait timed out. A guest that times out ends the battle and stops here.
    /// </summary>
    protected IEnumerator StartBattle(float delay = 0f) {

        WaitForEndOfFrame eof = new WaitForEndOfFrame();
        yield return new WaitForSeconds(delay);

        if ( IsCoopBattle && shouldShareGameBoard ) {
            float stamp = Time.time + Config.coopStartWait;
            bool timeover = false;
            while ( !coopAllEntered && !timeover) {
                timeover = Time.time.CompareTo(stamp) >= 0;
                yield return null;
            }

            if ( isHost ) {
                string me = MainGameController.RunningGame.playerInfo.UserID;
                foreach ( var pair in coopMembers ) {
                    if ( pair.Value == null ) {
                        Coop_Kick(pair.Key, me);
                    }
                }
                Coop_RandomTable();                
                coopAllEntered = true;

                // HOST may hang here, so on timeover let HOST run the code below.
                if (timeover) {
                    Coop_PlayTurn();
                }
            } 
            else if (!coopAllEntered) {
                StartCoroutine(GameOver("Coop Fail connect", false));
                SceneLoading.Close();
                yield break;
            }
        }

        yield return StartCoroutine(InitPool());

        yield return eof;
        shouldStart = true;
        
        createPlayerPets();
        yield return StartCoroutine(Mode.StartBattle());

        yield return eof;
        Resources.UnloadUnusedAssets();

        // 預留一段時間讓畫面有時間適度調整
        yield return new WaitForSeconds(0.15F);
        int frame = 0;
        // Waits while frames take 0.05 seconds or longer, for at most 99 frames. Example: at a
        // steady 30 frames per second (about 0.033 s each) it exits at once.
        while ( (Time.deltaTime >= 0.05f) && (++frame < 100) ) {
            yield return eof;
        }            
        SceneLoading.Close();
        Utility.hideHalfLoadingIndicator();

        ChapterMap_UserGuide.RemoveBlackTutorialMask();

        isInitBattle = false;

        // With an opening story, play stays locked until the story closes. Its callback restarts
        // the BGM and then runs StartBattle2.
        if ( preStoryNode != null ) {
            SceneLoading.Close();
            yield return new WaitForSeconds(0.5f);
            _canPlay = false;
            ui.Story.Show(preStoryNode, true, () => {
                _canPlay = true;
                Mode.PlayBGM();
                StartCoroutine(StartBattle2());
            });

            displayAvailableBlocks();
        } else {
            StartCoroutine(StartBattle2());
        }
    }

    /// <summary>
    /// Brings in the pet grid and the field, then waits for the first board fill to finish before
    /// isBattleStarted is set.
    /// </summary>
    protected IEnumerator StartBattle2() {
        yield return new WaitForEndOfFrame();

        PetGridMoveIn();
        _top_field.GetComponent<Field>().transitionOn(true);

        yield return coRefillBlocks = StartCoroutine(updateEmptyFill(true));

        isBattleStarted = true;
    }

    /// <summary>
    /// If the parent has no direct children the loop body never runs. Otherwise it sets every
    /// active descendant's Spine TimeScale to 0 or 1, turns tweeners off or on, and sets each pet's
    /// IsPaused. Resuming always uses 1 and enables every tweener found, whatever its earlier
    /// state.
    /// </summary>
    protected void pauseAllChildrenOnGameObject(GameObject parent, bool flag) {
        for ( int i = 0; i < parent.transform.childCount; i++ ) {            
            foreach ( SkeletonAnimation sa in parent.GetComponentsInChildren<SkeletonAnimation>() ) {
                if ( sa != null && sa.state != null) {
                    if ( flag ) {
                        sa.state.TimeScale = 0;
                    }
                    else {
                        sa.state.TimeScale = 1;
                    }
                }
            }
            foreach ( UITweener tw in parent.GetComponentsInChildren<UITweener>() ) {
                if ( tw != null ) {
                    if ( flag ) {
                        tw.enabled = false;
                    }
                    else {
                        tw.enabled = true;
                    }
                }               
            }
            foreach ( Pet pet in parent.GetComponentsInChildren<Pet>() ) {
                if ( pet != null ) {
                    pet.IsPaused = flag;
                }
            }
        }                
    }

    /// <summary>
    /// Loads and instantiates a new copy on each call; the caller owns and must destroy it.
    /// </summary>
    public GameObject MakeBlockDestroyParticle() {
        return Instantiate(Resources.Load("Prefabs/PuzzleGame/particle/NGUI Pro/BlockDestroyParticle")) as GameObject;
    }
    
    public GameObject MakePlayerAttackParticle() {
        return Instantiate(Resources.Load("Prefabs/PuzzleGame/particle/NGUI Pro/PlayerAttackParticle")) as GameObject;
    }

    /// <summary>
    /// An out-of-range prefab index falls back to 0. With checkEmpty set, an occupied top cell in
    /// column x returns null and creates nothing. Example: r = 2 reuses pool 2 if it has a block
    /// and gives _type 3. The block starts disabled at the column's start position.
    /// </summary>
    protected virtual Block pushNewItem(int r, int x, bool checkEmpty = true) {
        if ( r < 0 || r >= _blocksPrefab.Length ) {
            r = 0;
        }

        if ( checkEmpty && _tiles[x,0] != null ) {
            return null; // avoid push new item at top if there already has one
        }

        GameObject go = null;
        if ( r < poolBlocks.Count && poolBlocks[r].Count > 0 ) {
            //do pooling
            go = poolBlocks[r].Dequeue();
        }

        if ( go == null ) {
            go = Instantiate(_blocksPrefab[r]) as GameObject;
        }

        go.transform.parent = groupBlocks.transform;
        go.transform.localPosition = blocks.GetStartPosition(x);
        go.transform.localScale = new Vector2(1.0f, 1.0f);
        
        Block block = go.GetComponent<Block>();
        block.StackReset();
        block.setEnabled(false, false);
        block.pool = r;

        block._type = r + 1;
        block._sprite = block.GetComponent<UISprite>();
        block._sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        block.SetSize(86, 86);

        return _tiles[x,0] = block;
    }

    /// <summary>
    /// Scales the probability to parts per ten thousand. Example: prob 0.25 counts as a hit when
    /// the draw is under 2500.
    /// </summary>
    protected bool IsProbabilityHit(float prob) {
        return _arcR.Next(10000, "Hit") < prob * 10000f;
    }

    protected List<Block> _stackBlock = new List<Block>();  //記錄此回合的連動方塊
    protected List<Block> _triggerredSpecialBlocks = new List<Block>(); //記錄此回合已發動的特殊方塊

    #region Player's variable
    public List<Pet> _playerPets = new List<Pet>();
    public List<Pet> _enemyPets = new List<Pet>();
    public Dictionary<int, int> enemyMaxHP = new Dictionary<int, int>();
    #endregion Player's variable

    #region Move system internal variable
    protected BlockType selectedBlockType = BlockType.ANY_COLOR;

    protected List<Pet> targetedPets = new List<Pet>();
    #endregion Move system internal variable

    /// <summary>
    /// Each entry's extra moves are summed into MoveGetLimit while the entry is in effect.
    /// </summary>
    public List<Status_Move> moveStatus = new List<Status_Move>();

    protected Dictionary<string, int> _newCompletionMissions = new Dictionary<string, int>();
    
    protected string _lastAnimationName = string.Empty;

    protected List<BlockType> _pushingNewSpeialBlocks = new List<BlockType>();

    protected internal List<JSONNode> _userguidePoint4Stores = new List<JSONNode>();

    #region Compute Damage
    protected bool _isSwitchingFromPlayerToEnemyAttack = true;
    #endregion Compute Damage

    protected Dictionary<string, PetIconController_v2> _petIconControllers = new Dictionary<string, PetIconController_v2>();

    #region Skill - 114
    protected internal List<Block> _exclusiveDisableBlocks = new List<Block>();
    #endregion Skill - 114

    #region Swap - BlockType
    /// <summary>
    /// 更換圖塊的BlockType
    /// </summary>
    protected BlockType swapToBlockType = BlockType.NONE;
    #endregion //Change BlockType
    
    #region Random
    /// <summary>
    /// 隨機表
    /// </summary>
    public RandomTable _arcR = new RandomTable(Guid.NewGuid().ToString());
    #endregion Random
    
    #region Secret Values
    protected SecretInt skill_114 = 0;
    #endregion Secret Values

    protected float lastDropFinish;     // 方塊掉落後的時間 為了等方塊回歸 10006, 10007 才執行掉落流程

    protected bool refillingBlocks;


    #region Wave Info
    protected Coroutine coNextWave;
    #endregion // Wave Info

    private bool skipCutScene;
    private SkillConditionUnit currentSkillCondition;
    #endregion //Definition
    
    /// <summary>
    /// Set again in Start and cleared in StartBattle once the loading screen has closed.
    /// </summary>
    protected bool isInitBattle = true;
    #endregion Methods
}
