/*
 * Plays battle 101 inside the hosted game: it enters the battle by calling the game's own entry
 * methods through reflection, then drags across board cells and taps pet icons. It checks screen
 * labels, HP bars and the start, end and revive requests. StartAnswer writes a base64-wrapped
 * start answer, and ChangePlayer rewrites init.json; both happen before ToLobby, or are followed
 * by Start. Because Enter renews the board's table from a fixed seed, the scripted cell lists in
 * Round1 and Rounds and the asserted charge, damage and HP numbers hold run after run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
    public class BattleTests : HostWorld
    {
        /// <summary>
        /// B is the battle UI root, Page the result page and Alert the dialog's button row.
        /// </summary>
        const string B = "UI Root/Camera/GameSystem/", Page = B + "DrawAfter/CoreGameSystem.prefabResultPage(Clone)/", Alert = "UI Root/UIAlert/UIGrid/";
        const string Icons = B + "Board/PetIcons/", Settings = "UI Root/Camera/Controllers/Main/Settings(Clone)/";
        /// <summary>
        /// The three moves of the first round. Each string lists cells as column-row digits, and
        /// three moves use up the "Moves: 3" a round starts with.
        /// </summary>
        static readonly string[] Round1 = { "10 11 21 31 32", "20 21 32 33 42", "34 43 44" };

        // Annie's Flame Burst is ready after one round here (Tester's has the cooldowns of its levels).
        public BattleTests() { ChangePlayer(init => init["pet_list_v2"][0]["active_skills"][0]["cd"] = JsonNode.Parse("[1]")); }

        /// <summary>
        /// Resolves a type by name from an assembly in the host's load context, so reflection
        /// reaches the game's own statics. Assembly.GetType returns null for an unknown name.
        /// </summary>
        Type Game(string name, string assembly = "Assembly-CSharp")
        {
            object host = typeof(HostWorld).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            return AssemblyLoadContext.GetLoadContext(host.GetType().Assembly).LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name);
        }

        // From the lobby into battle 101 (2-1 Cinder Gate) as the stage pages do (BattleManager.PrepareBattle, MainGameController.initBattleScene);
        // the board is seeded through the battle's RandomTable before it fills.
        string Enter(string stage = "3")
        {
            // The stage id defaults to "3". The gold-stage test passes "1003".
            object node = Json("{\"battle_id\":\"101\",\"battle_name\":\"Cinder Gate\",\"battle_number\":\"2-1\",\"chapter_id\":\"2\",\"stage_id\":\"" + stage + "\"}");
            // PrepareBattle takes a BattleObject built from that node, RestorePageId.None and a
            // null third argument.
            Game("GameEngine_Battle.BattleManager").GetMethod("PrepareBattle").Invoke(null,
                new[] { Activator.CreateInstance(Game("GameEngine_Battle.BattleObject"), node), Enum.Parse(Game("RestorePageId"), "None"), null });
            Game("MainGameController").GetMethod("initBattleScene").Invoke(null, null);
            dynamic core = null;
            // Polls up to 100 times in 0.1 s steps until a CoreGameSystem exists. If none appears,
            // the RenewTable call below fails on null.
            for (int i = 0; i < 100 && core == null; i++) { Play("wait 0.1"); core = Core(); }
            core._arcR.RenewTable("seed");
            // The eight-second wait lets the first wave's intro finish before the screen is read.
            return Play("wait 8", "screen");
        }

        /// <summary>
        /// FindObjectOfType(Type) from the stub engine, called with the game's CoreGameSystem type.
        /// It gives null until the battle scene is built.
        /// </summary>
        dynamic Core() { return Game("UnityEngine.Object", "Stubs").GetMethod("FindObjectOfType", new[] { typeof(Type) }).Invoke(null, new object[] { Game("CoreGameSystem") }); }

        object Json(string text) { return Game("SimpleJSON.JSON", "Stubs").GetMethod("Parse").Invoke(null, new object[] { text }); }

        // Drags a finger across the board's cells ("xy": column, row), then waits for the move to end.
        string Link(string cells, float wait = 3) { return Play("drag " + string.Join(" ", cells.Split(' ').Select(c => B + "Board/Connects/" + c)), "wait " + wait, "screen"); }

        /// <summary>
        /// Plays Round1's three moves, then waits 12 seconds so the enemy's turn finishes.
        /// </summary>
        string PlayRound1() { foreach (string move in Round1) Link(move); return Play("wait 12", "screen"); }

        string Report()
        {
            // Takes the last end request for battle 101. Here "e" may be followed by other fields,
            // so the value is cut at '&' and URL-unescaped before base64-decoding.
            string fields = Requests().Last(r => r.StartsWith("api/battle/101/end "));
            return Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(fields.Split("e=")[1].Split('&')[0])));
        }

        void Answer(string path, string json) { File.WriteAllText(Path.Combine(Data, path), json); }

        /// <summary>
        /// The waves fragment is joined after battle_log_id 502, which the revive request later
        /// echoes.
        /// </summary>
        void StartAnswer(string waves) { Answer("battle/101/start.json", "{\"e\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"battle_log_id\":\"502\"," + waves + "}")) + "\"}"); }

        void ChangePlayer(Action<JsonNode> change)
        {
            // Loads init.json as a JsonNode, applies the change, and writes it back compact,
            // overwriting the file.
            JsonNode init = JsonNode.Parse(File.ReadAllText(Path.Combine(Data, "init.json")));
            change(init);
            Answer("init.json", init.ToJsonString());
        }

        // A lone enemy that takes no harm to speak of and strikes the whole team down when its turn comes (after the first round).
        void StrongEnemy()
        {
            // cd 1 sets when the enemy strikes, and 99999 HP keeps it alive through the scripted
            // moves.
            StartAnswer("\"waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"cd\":1,\"current_hp\":99999,\"current_atk\":9000}]}]");
            Answer("battle/101/end.json", "{\"exp\":0,\"coins\":0}");
        }

        [Fact]
        public void WinningBothWavesReportsTheBattleShowsTheResultsAndGoesBackToTheLobby()
        {
            ToLobby();
            // Sets the running game's chosen helper as the helper picker would. After the win,
            // this user is offered a friend request.
            dynamic game = Game("MainGameController").GetProperty("RunningGame").GetValue(null);
            game.playerInfo.selectedTeamateData = (dynamic)Activator.CreateInstance(Game("TeamateData"), Json("{\"user_id\":\"10003\",\"display_name\":\"Wanderer\",\"is_fd\":false,\"leader_pet\":{\"pet_serial_id\":\"w1\",\"pet_id\":\"1050\",\"level\":9,\"star_id\":1}}"));
            string start = Enter();
            Assert.Contains(Requests(), r => r.StartsWith("api/battle/101/start e="));
            Assert.Contains(B + "UI/battleWave/wave: 1/2", start);
            Assert.Contains(B + "UI/Moves: 3", start);
            Assert.Contains(B + "UI/battleWave/wave: 2/2", PlayRound1());
            // Round1 clears the first wave. These three moves, with five-second waits, finish the
            // second.
            foreach (string move in Rounds[0]) Link(move, 5);
            string result = Play("wait 16", "screen");
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", result);
            Assert.Contains(Page + "Exp: + 700", result);
            Assert.Contains(Page + "Rewards/ResultPage._itemIconPrefab(Clone)/Amount: 2", result);
            Assert.Contains(Page + "Rewards/Missions/2/Crown: Crown_On_B", result);
            Assert.Contains(Page + "Rewards/Missions/3/Crown: Crown_Off_B", result);
            Assert.Contains(B + "DrawAfter/RankUp(Clone)/levelLabel: 12 → 13", result);
            string report = Report();
            Assert.Contains("\"is_win\":\"1\"", report);
            // The missions reported match the crowns: 2 lit, 3 unlit.
            Assert.Contains("\"missions\":[\"m1\",\"m2\"]", report);
            Assert.Contains(B + "DrawAfter/AddFriend(Clone)/Board/Text: 是否對 \"Wanderer\" 發送交友申請?", Play("click " + B + "DrawAfter/RankUp(Clone)/Close", "wait 1", "screen"));
            Play("click " + B + "DrawAfter/AddFriend(Clone)/Board/Confirm", "wait 2", "click " + Page + "Confirm", "wait 6");
            Assert.Contains("api/user/send-fd-request user_id=10003", Requests());
            string lobby = Screen();
            Assert.Contains("UI Root/Camera/NavBar/TopBar/Rank: 13", lobby);
            // The lobby's top bar picks up the new rank and the battle's coins.
            Assert.Contains("UI Root/Camera/NavBar/TopBar/Coins: 5,300", lobby);
        }

        [Fact]
        public void TheBattlesStoriesAreToldBeforeItAfterTheWinAndOnTheMap()
        {
            // A one-HP enemy dies in round 1. The post story's "$name" is shown as the player's
            // name, and the post-settlement story waits for the map.
            StartAnswer("\"pre_story\":{\"messages\":[{\"character\":{\"name\":\"Elder\"},\"message\":\"The gate burns.\"}]},\"post_story\":{\"messages\":[{\"character\":{\"name\":\"$name\"},\"message\":\"It is out.\"}]},\"post_settlement_story\":{\"messages\":[{\"character\":{\"name\":\"Elder\"},\"message\":\"The road north is open.\"}]},\"waves\":[{\"pets\":[{\"pet_id\":\"1045\",\"cd\":3,\"current_hp\":1,\"current_atk\":10}]}]");
            ToLobby();
            Assert.Contains(B + "UI/Story/Message/Text: The gate burns.", Enter());
            Play("click " + B + "UI/Story", "wait 3");
            string after = PlayRound1();
            Assert.Contains(B + "UI/Story/Name: Tester", after);
            // The victory banner is held back until the post story is dismissed.
            Assert.DoesNotContain("prefabWin", after);
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", Play("click " + B + "UI/Story", "wait 6", "screen"));
            Play("wait 10", "click " + B + "DrawAfter/RankUp(Clone)/Close", "wait 2", "click " + Page + "Confirm", "wait 6");
            // The post-settlement story appears when the map is opened after the battle.
            Assert.Contains("UI Root/Camera/Story/Message/Text: The road north is open.", Play("click UI Root/Camera/Controllers/Main/Adventure", "wait 3", "screen"));
        }

        [Fact]
        public void AGoldStageEndsAtItsRoundLimitAsAWinWithTheCoinsTheEnemyDropped()
        {
            // A round limit of 1 and a 5000-HP enemy mean the battle ends after round 1 with the
            // enemy still standing.
            StartAnswer("\"roundLimit\":1,\"max_coin_reward\":500,\"waves\":[{\"pets\":[{\"pet_id\":\"1045\",\"cd\":3,\"current_hp\":5000,\"current_atk\":10}]}]");
            ToLobby();
            Assert.Contains(B + "UI/roundLimit/label: 1/1", Enter("1003"));
            string result = PlayRound1();
            Assert.Contains(B + "UI/dropCoins/label: 218", result);
            // Round 1 deals 5000 - 2815 = 2185 damage, and reaching the limit still counts as a
            // win with the 218 coins dropped.
            Assert.Contains(B + "UI/enemyHpBar/label: 2815/5000", result);
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", result);
            // No alert appears, so no revival is offered at a round-limit end.
            Assert.DoesNotContain("UI Root/UIAlert", result);
            Assert.Contains("\"coins\":\"218\"", Report());
        }

        // Gives a pet of Tester's team one active skill of the given affects.
        void Skill(int pet, string affects, string cd)
        {
            // Replaces the pet's whole active_skills list. The affects are written with single
            // quotes and turned into double quotes here. cd is a JSON array text such as "[1]".
            ChangePlayer(init => init["pet_list_v2"][pet]["active_skills"] = JsonNode.Parse("[{\"id\":105,\"skill_name\":\"S\",\"level_limit\":1,\"cd\":" + cd +
                ",\"property\":[{\"conditions\":[],\"affects\":[" + affects.Replace('\'', '"') + "]}],\"final_description\":[\"S\"],\"icon_id\":\"105\"}]"));
        }

        /// <summary>
        /// Taps the pet's icon, launches from the skill alert, and waits three seconds.
        /// </summary>
        string Cast(string pet) { return Play("click " + Icons + pet, "wait 1", "click " + B + "SkillAlert/Launch", "wait 3", "screen"); }

        [Fact]
        public void ABombSetsOffTheLineBesideItAndTheirBlastsTakeBlocksOfColoursNotLinked()
        {
            ToLobby();
            Enter();
            // The three-cell link sets off the blasts, which count as a combo of 3.
            Assert.Contains(B + "UI/Combo: 3", Link("02 03 13", 2));
            string after = Play("wait 4", "screen");
            Assert.Contains(Icons + "1028/Charge: 800", after);
            Assert.Contains(Icons + "1045/Charge: 504", after);
        }

        [Fact]
        public void DeathImmunityLeavesTheTeamOneHPAndAHealSkillRestoresIt()
        {
            // An enemy with cd 2 and 9000 attack knocks the team down in a later round.
            StartAnswer("\"waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"cd\":2,\"current_hp\":99999,\"current_atk\":9000}]}]");
            Skill(0, "{'skill_type_id':'9999','affect_factions':[1],'affect_characteristics':[2],'affect_values':[0,1],'affect_units':[0,2],'affect_buffs':[54]}", "[1]");
            Skill(1, "{'skill_type_id':'50','affect_factions':[1],'affect_characteristics':[2],'affect_ability_values':[1],'affect_values':[1000],'affect_units':[3]}", "[2]");
            ToLobby();
            Enter();
            PlayRound1();
            Cast("1028");
            // The same moves as Rounds[0], played after the first skill is cast.
            foreach (string move in new[] { "23 24 34", "10 20 21", "20 30 31" }) Link(move, 5);
            // The team survives on 1 HP instead of dying.
            Assert.Contains(B + "UI/playerHpBar/label: 1/4940", Play("wait 12", "screen"));
            // Casting the second pet's skill restores 3001 - 1 = 3000 HP.
            Assert.Contains(B + "UI/playerHpBar/label: 3001/4940", Cast("1045"));
        }

        [Fact]
        public void ABlockChangingSkillMakesAThunderAndHealBlocksAndALinkThroughThemHealsTheTeam()
        {
            // An enemy with cd 1 and 1000 attack hits once after round 1, so 4940 - 1000 = 3940.
            StartAnswer("\"waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"cd\":1,\"current_hp\":99999,\"current_atk\":1000}]}]");
            Skill(0, "{'skill_type_id':'30','affect_player_actions':[2],'affect_values':[1],'affect_units':[0],'affect_runes':[3,15]},{'skill_type_id':'2012','affect_runes':[4,9]}", "[1]");
            ToLobby();
            Enter();
            string round = PlayRound1(), cast = Cast("1028");
            Assert.Contains(B + "UI/playerHpBar/label: 3940/4940", round);
            // Split(b).Length - 1 counts how often a block sprite name occurs in the screen. The
            // board holds one bolt and no heal before the cast, and 2 bolts and 13 heals after it.
            Assert.Equal(new[] { 1, 0 }, new[] { "bolt_1", "heal_1" }.Select(b => round.Split(b).Length - 1));
            Assert.Equal(new[] { 2, 13 }, new[] { "bolt_1", "heal_1" }.Select(b => cast.Split(b).Length - 1));
            string link = Link("20 21 32", 5);
            // A link through the heal blocks brings the team back to full, and it charges the
            // first pet to 1,500.
            Assert.Contains(B + "UI/playerHpBar/label: 4940/4940", link);
            Assert.Contains(Icons + "1028/Charge: 1,500", link);
        }

        [Fact]
        public void ABoardWithNoMoveLeftGetsTwoBonusSpecialBlocks()
        {
            ToLobby();
            Enter();
            dynamic core = Core();
            // For example, column 0 gets colours 1,2,3,1,2 from top to bottom and column 1 gets
            // 2,3,1,2,3.
            for (int x = 0; x < 7; x++) for (int y = 0; y < 5; y++) core._tiles[x, y]._type = (y + x % 2) % 3 + 1; // no two neighbours of one colour
            // CheckNoMoreMove is a non-public instance method of GameSystem_LinkMatch, invoked
            // directly on the core.
            Game("GameSystem_LinkMatch").GetMethod("CheckNoMoreMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(core, null);
            Assert.Contains("UI Root/UIAlert/Message: No moves left: 2 bonus blocks", Play("wait 2", "screen"));
            Play("wait 4");
            int specials = 0;
            // Block types above 200 are counted as special blocks.
            foreach (dynamic b in core._tiles) if (b._type > 200) specials++;
            Assert.Equal(2, specials);
        }

        [Fact]
        public void DamageFollowsTheColourCycleAndDarkIsWeakAgainstAll()
        {
            // Called directly from the test, without the host. Red over green and blue over red
            // give the increase, the reverse gives the decrease, dark against yellow is decreased,
            // and yellow against dark stays at 1.
            Assert.Equal(Config.DamageFactorInc, BlockFactor.DamageFactor(BlockType.COLOR_RED, BlockType.COLOR_GREEN));
            Assert.Equal(Config.DamageFactorInc, BlockFactor.DamageFactor(BlockType.COLOR_BLUE, BlockType.COLOR_RED));
            Assert.Equal(Config.DamageFactorDec, BlockFactor.DamageFactor(BlockType.COLOR_GREEN, BlockType.COLOR_RED));
            Assert.Equal(Config.DamageFactorDec, BlockFactor.DamageFactor(BlockType.COLOR_DARK, BlockType.COLOR_YELLOW));
            Assert.Equal(1f, BlockFactor.DamageFactor(BlockType.COLOR_YELLOW, BlockType.COLOR_DARK));
        }

        [Fact]
        public void LosingTheTeamOffersARevivalThenShowsTheDefeat()
        {
            StrongEnemy();
            ToLobby();
            Enter();
            string dead = PlayRound1();
            Assert.Contains(B + "UI/playerHpBar/label: 0/4940", dead);
            // The revival offer costs 50 gems.
            Assert.Contains("UI Root/UIAlert/Message: 使用鑽石復活?\\nGems x50", dead);
            string result = Play("click " + Alert + "Btn_Cancel", "wait 6", "screen");
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabLose(Clone): Defeat", result);
            Assert.Contains(Page + "Suggestion/Summon/Label: Summon pets", result);
            Assert.Contains("\"is_win\":\"0\"", Report());
            // Cancelling reports a loss and sends no revive request.
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/battle/revive"));
            Play("click " + Page + "Confirm", "wait 6");
            Assert.Contains("UI Root/Camera/NavBar/BottomBar/Main/Label: Lobby", Screen());
        }

        [Fact]
        public void RevivingForGemsBringsTheTeamBackForTheNextRound()
        {
            StrongEnemy();
            ToLobby();
            Enter();
            PlayRound1();
            // Confirming sends revive with the start answer's battle_log_id 502. It restores full
            // HP and a fresh three-move round.
            string alive = Play("click " + Alert + "Btn_Confirm", "wait 5", "screen");
            Assert.Contains("api/battle/revive battle_log_id=502", Requests());
            Assert.Contains(B + "UI/playerHpBar/label: 4940/4940", alive);
            Assert.Contains(B + "UI/Moves: 3", alive);
            Assert.DoesNotContain("prefabLose", alive);
        }

        [Fact]
        public void LinksOfThreeOrMoreOfOneColourAreMovesThatChargeThePetsOfThatColour()
        {
            ToLobby();
            Enter();
            // Two cells are not a move: the count stays at 3 and no pet is charged.
            string two = Link("10 11"); 
            Assert.Contains(B + "UI/Moves: 3", two);
            Assert.DoesNotContain("/Charge:", two);
            // Six cells of one colour make a move that charges only the pet of that colour.
            string five = Link("10 11 21 31 32 00");
            Assert.Contains(B + "UI/Moves: 2", five);
            Assert.Contains(Icons + "1050/Charge: 906", five);
            Assert.DoesNotContain(Icons + "1028/Charge", five);
            Assert.Contains(Icons + "1045/Charge: 631", Link("20 21 32"));
        }

        [Fact]
        public void ALinkThroughASpecialBlockSetsItOffForACombo()
        {
            ToLobby();
            Enter();
            // Linking through a special block sets it off, raising the combo to 2 with a 10%
            // multiplier.
            string combo = Link("11 21 22 32", 0.5f);
            Assert.Contains(B + "UI/Combo: 2", combo);
            Assert.Contains(B + "UI/Combo/Multiple: +10%", combo);
        }

        [Fact]
        public void APetSkillLaunchedFromItsIconStrikesEveryEnemy()
        {
            ToLobby();
            Enter();
            // The constructor's cooldown of [1] shows as CD 1, and the skill is ready after one
            // round.
            Assert.Contains(Icons + "1028/Skill/CD: 1", Screen());
            Assert.Contains(Icons + "1028/Ready: skill_ready", PlayRound1());
            // A further link spends a move and leaves the skill ready.
            string link = Link("23 24 34 44 54");
            Assert.Contains(B + "UI/Moves: 2", link);
            Assert.Contains(Icons + "1028/Ready: skill_ready", link);
            string alert = Play("click " + Icons + "1028", "wait 1", "screen");
            Assert.Contains(B + "SkillAlert/Text: Flame Burst\\nDeals 120% fire damage to every enemy.", alert);
            Assert.Contains(B + "UI/CutScene: Annie", Play("click " + B + "SkillAlert/Launch", "wait 1", "screen"));
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", Play("wait 12", "screen"));
        }

        [Fact]
        public void TappingThePetWithNoSkillLeavesTheBoardToPlay()
        {
            ToLobby();
            Enter();
            // Tapping a pet without a skill opens nothing, so the next link still counts as a
            // move.
            Play("click " + Icons + "1045", "wait 1");
            Assert.Contains(B + "UI/Moves: 2", Link(Round1[0]));
        }

        [Fact]
        public void TheGodSkillChargesWithTheBlocksLinkedAndIsCastFromItsOrb()
        {
            ToLobby();
            Assert.DoesNotContain(B + "UI/God/Charged", Enter());
            Assert.Contains(B + "UI/God/Charged: god_charged", Link(Round1[0], 2));
            // Casting from the orb clears the first wave, turns the first pet's property to fire
            // and keeps the moves left.
            string cast = Play("click " + B + "UI/God", "wait 5", "screen");
            Assert.Contains(B + "UI/battleWave/wave: 2/2", cast);
            Assert.Contains(Icons + "1028/property: Icon_Fire", cast);
            Assert.Contains(B + "UI/Moves: 2", cast);
        }

        [Fact]
        public void BattleOptionsSetInTheSettingsSkipTheSkillCutIn()
        {
            ToLobby();
            // Toggling SkipPet in the battle options persists: reopening them shows it on, and the
            // cut-in no longer plays.
            Play("click UI Root/Camera/NavBar/TopBar/Settings", "wait 2", "click " + Settings + "Battle", "wait 2");
            Assert.Contains(Settings + "BattleOptions(Clone)/Board/SkipPet/Off: off", Screen());
            Play("click " + Settings + "BattleOptions(Clone)/Board/SkipPet", "wait 1", "click " + Settings + "BattleOptions(Clone)/Board/Close", "wait 2");
            Assert.Contains(Settings + "BattleOptions(Clone)/Board/SkipPet/On: on", Play("click " + Settings + "Battle", "wait 2", "screen"));
            // Enter calls the game's entry methods directly, so it works from the settings page.
            Enter();
            PlayRound1();
            string cast = Play("click " + Icons + "1028", "wait 1", "click " + B + "SkillAlert/Launch", "wait 1", "screen");
            Assert.DoesNotContain("UI/CutScene", cast);
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", Play("wait 12", "screen"));
        }

        [Fact]
        public void StoryOptionOffSkipsTheStoriesOfAClearedBattle()
        {
            // Marks battle 101 completed, so turning the Story option off can skip its stories.
            ChangePlayer(init => init["me"]["meta"]["completed_battle_id"]["101"] = JsonNode.Parse("{\"completed\":true}"));
            StartAnswer("\"pre_story\":{\"messages\":[{\"character\":{\"name\":\"Elder\"},\"message\":\"The gate burns.\"}]},\"waves\":[{\"pets\":[{\"pet_id\":\"1045\",\"cd\":3,\"current_hp\":1,\"current_atk\":10}]}]");
            ToLobby();
            Play("click UI Root/Camera/NavBar/TopBar/Settings", "wait 2", "click " + Settings + "Battle", "wait 2", "click " + Settings + "BattleOptions(Clone)/Board/Story", "wait 1", "click " + Settings + "BattleOptions(Clone)/Board/Close", "wait 2");
            string screen = Enter();
            Assert.DoesNotContain("The gate burns.", screen);
            // The one-wave start answer gives 1/1, and the pre-story text never appears.
            Assert.Contains(B + "UI/battleWave/wave: 1/1", screen);
        }

        [Fact]
        public void AutoBattleOpensOnceBattle1011IsClearedAndThenPlaysTheBattleToItsEnd()
        {
            ToLobby();
            Enter();
            // Auto stays locked until battle 1011 is cleared.
            Assert.Contains("UI Root/UIAlert/Message: 通關《斯萊恩村落》第7-2話後開放自動戰鬥", Play("click " + B + "UI/Auto", "wait 1", "screen"));
            // Marks 1011 completed and starts the game again so the changed init.json is used.
            ChangePlayer(init => init["me"]["meta"]["completed_battle_id"]["1011"] = JsonNode.Parse("{\"completed\":true}"));
            Start();
            ToLobby();
            Enter();
            Assert.Contains(B + "UI/Auto: Auto_On", Play("click " + B + "UI/Auto", "wait 1", "screen"));
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabWin(Clone): Victory", Play("wait 40", "screen"));
        }

        [Fact]
        public void PausingShowsTheMissionsKeepsTheSoundSetAndQuittingLosesTheBattle()
        {
            ToLobby();
            Enter();
            string pause = Play("click " + B + "UI/Pause", "wait 1", "screen");
            Assert.Contains(B + "Pause/stageName: 2-1. Cinder Gate", pause);
            Assert.Contains(B + "Pause/missionDesc 1: Clear without reviving", pause);
            // "type" sets the music slider to 0.25. The value is still shown when the sound panel
            // is reopened.
            Play("click " + B + "Pause/SoundButton", "wait 1", "type " + B + "Pause/Sound/Music 0.25", "click " + B + "Pause/Sound/OK", "wait 1",
                 "click " + B + "Pause/Resume", "wait 1");
            Assert.Contains(B + "UI/Moves: 2", Link(Round1[0]));
            Assert.Contains(B + "Pause/Sound/Music: slider 0.25", Play("click " + B + "UI/Pause", "wait 1", "click " + B + "Pause/SoundButton", "wait 1", "screen"));
            // Quitting from the pause menu counts as a defeat and reports is_win 0.
            string result = Play("click " + B + "Pause/Quit", "wait 6", "screen");
            Assert.Contains(B + "DrawAfter/CoreGameSystem.prefabLose(Clone): Defeat", result);
            Assert.Contains("\"is_win\":\"0\"", Report());
        }

        /// <summary>
        /// Three rounds of three moves each, played after Round1 on the seeded board.
        /// </summary>
        static readonly string[][] Rounds = { new[] { "23 24 34", "10 20 21", "20 30 31" }, new[] { "41 42 52", "20 30 40", "10 20 21" }, new[] { "43 42 52", "20 30 40", "33 43 42" } };

        float EnemyHP() { return (float)Core()._enemyPets[0].GetHP(); }

        // The round's damage to the enemy in rounds 3 and 4 when a skill cast before round 3 raises the team's attack by v% for one round.
        float[] AttackRaised(int v)
        {
            // An enemy with 99999 HP survives every round, and with cd 9 and attack 10 it hardly
            // touches the team. Start is called because AttackRaised runs twice in one test.
            StartAnswer("\"waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"cd\":9,\"current_hp\":99999,\"current_atk\":10}]}]");
            Skill(0, "{'skill_type_id':'10','affect_factions':[1],'affect_characteristics':[2],'affect_properties':[0],'affect_values':[0," + v + ",1],'affect_units':[0,1,2],'affect_buffs':[9]}", "[2]");
            Start();
            ToLobby();
            Enter();
            PlayRound1();
            float[] hp = new float[4];
            // Round 2 runs unbuffed, the skill is cast before round 3 (r == 1), and then round 4
            // follows. hp[r] is read before each round, and hp[3] after the last.
            for (int r = 0; r < 3; r++)
            {
                if (r == 1) Cast("1028");
                hp[r] = EnemyHP();
                foreach (string move in Rounds[r]) Link(move, 5);
                Play("wait 12");
            }
            hp[3] = EnemyHP();
            // The first value is round 3's damage and the second is round 4's.
            return new[] { hp[1] - hp[2], hp[2] - hp[3] };
        }

        [Fact]
        public void AnAttackBuffDoublesTheTeamsDamageForItsRoundAndThenRunsOut()
        {
            // With 0% the two rounds deal 1604 and 1631. With 100%, round 3 deals 3209, about
            // twice 1604, and round 4 is back at 1631.
            Assert.Equal(new[] { 1604f, 1631f }, AttackRaised(0));
            Assert.Equal(new[] { 3209f, 1631f }, AttackRaised(100));
        }

        [Fact]
        public void ASwapSkillWaitsForThePlayerToPickBlocksOfItsColourAndTurnsThemToThunder()
        {
            Skill(0, "{'skill_type_id':'30','affect_player_actions':[1],'affect_values':[2],'affect_units':[0],'affect_runes':[3,15]}", "[1]");
            ToLobby();
            Enter();
            PlayRound1();
            Assert.Contains(B + "DrawAfter/SwapTip(Clone)/Count: 2", Cast("1028"));
            // A one-cell drag counts as a tap.
            Func<string, string> tap = cell => Play("drag " + B + "Board/Connects/" + cell, "wait 2", "screen");
            // Tapping 00 leaves the count at 2. Tapping 03 lowers it to 1, and 10 finishes the
            // pick and closes the tip.
            Assert.Contains(B + "DrawAfter/SwapTip(Clone)/Count: 2", tap("00"));
            Assert.Contains(B + "DrawAfter/SwapTip(Clone)/Count: 1", tap("03"));
            string done = tap("10");
            Assert.DoesNotContain("SwapTip", done);
            Assert.Equal(3, done.Split("bolt_1").Length - 1);
            // The swap uses no move: the next link still leaves 2.
            Assert.Contains(B + "UI/Moves: 2", Link("23 24 34"));
        }

        [Fact]
        public void AnEnemyCastsItsSkillOnItsTurnOnceItsCooldownRunsOut()
        {
            // The enemy's own cd 9 keeps it quiet, while its skill's cd [2] sets the turn counter.
            StartAnswer("\"waves\":[{\"pets\":[{\"pet_id\":\"1050\",\"cd\":9,\"current_hp\":99999,\"current_atk\":100,\"active_skills\":[{\"id\":106,\"skill_name\":\"Quake\",\"level_limit\":1,\"cd\":[2]," +
                "\"property\":[{\"conditions\":[],\"affects\":[{\"skill_type_id\":\"1\",\"affect_factions\":[2,1],\"affect_characteristics\":[2],\"affect_ability_values\":[1],\"affect_values\":[300],\"affect_units\":[1]}]}]}]}]}]");
            ToLobby();
            const string Turn = B + "Pets/PetHoldEnemys/pet1050.prefab(Clone)/PetBody/PetHP(Clone)/SkillTurnSprite/SkillTurn: ";
            // The counter reads 2 on entry and 1 after round 1.
            Assert.Contains(Turn + "2", Enter());
            string round1 = PlayRound1();
            Assert.Contains(Turn + "1", round1);
            Assert.Contains(B + "UI/playerHpBar/label: 4940/4940", round1);
            foreach (string move in Rounds[0]) Link(move, 5);
            string round2 = Play("wait 12", "screen");
            Assert.Contains(Turn + "2", round2);
            // At the end of round 2 the skill fires for 4940 - 4190 = 750, and the counter resets
            // to 2.
            Assert.Contains(B + "UI/playerHpBar/label: 4190/4940", round2);
        }
    }
}
