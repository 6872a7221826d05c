/*
 * Walks the adventure map of the hosted game by clicking through chapters, stages and battles, and
 * checks the screens and requests sent for locked stages, key unlocks, sweeps, helper choice, team
 * edits and AP refills. ToStage goes from the lobby to the battle list of chapter 2, stage 1.
 * BattleStart decodes the one start request for battle 101. SceneAskedFor reads
 * MainGameController.CurrentScene from the game assembly loaded in the host's context. Tests that
 * edit init.json do it before ToLobby, or call Start again before going back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Xunit;

namespace Game.Tests
{
    public class BattleChoiceTests : HostWorld
    {
        /// <summary>
        /// Path prefixes: the chapter 2 controller, its stage selection container and the team
        /// editor. Layer is where the battle list of an opened stage appears.
        /// </summary>
        const string Ch = "UI Root/Camera/Controllers/Chapter2(Clone)/", Layer = Ch + "StageSelectionLayer(Clone)/Container/", Team = "UI Root/Camera/Controllers/TeamEditor(Clone)/";

        /// <summary>
        /// Returns the screen with stage 1's battle list open.
        /// </summary>
        string ToStage()
        {
            ToLobby();
            return Play("click UI Root/Camera/Controllers/Main/Adventure", "wait 3", "click " + Ch + "Stages/Stage1", "wait 3", "screen");
        }

        string BattleStart()
        {
            // Exactly one start request for battle 101 must exist. Its "e=" payload, taken to the
            // end of the request, is base64-decoded as UTF-8 JSON.
            string start = Requests().Single(r => r.StartsWith("api/battle/101/start "));
            return Encoding.UTF8.GetString(Convert.FromBase64String(start.Substring(start.IndexOf("e=") + 2)));
        }

        string SceneAskedFor()
        {
            object host = typeof(HostWorld).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            // The game assembly is looked up in the host's load context, so the static
            // CurrentScene read is the game's own. First throws if it is absent.
            Assembly game = AssemblyLoadContext.GetLoadContext(host.GetType().Assembly).Assemblies.First(a => a.GetName().Name == "Assembly-CSharp");
            return game.GetType("MainGameController").GetField("CurrentScene").GetValue(null).ToString();
        }

        [Fact]
        public void ChaptersListStagesAndStagesListBattles()
        {
            string map = ToStage();
            Assert.Contains(Ch + "Stages/Stage2/Label: Stage 2", map);
            Assert.Contains(Layer + "Battles/battle0/Name: Cinder Gate", map);
            Assert.Contains(Layer + "Battles/battle1/AP: 10", map);
            // Stage 2 is still locked, so the click is refused and Play reports "cannot click".
            Assert.Contains("cannot click", Play("click " + Ch + "Stages/Stage2"));
            // Back to the world map and into chapter 1's first stage, which loads its own stage
            // list.
            Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "click " + Ch + "WorldMap", "wait 3", "click UI Root/Camera/Controllers/WorldMap(Clone)/World/1", "wait 3",
                 "click UI Root/Camera/Controllers/Chapter1(Clone)/Stages/Stage1", "wait 3");
            string first = Screen();
            Assert.Contains("Chapter1(Clone)/Stages/Stage1/Crowns/Count: [BFFF00]0[-]/3", first);
            Assert.Contains("Container/Battles/battle1/Count: 3/3", first);
            // Trim drops the trailing space of requests that carry no fields. Since && binds
            // tighter than ||, the '_' test applies only to stage requests, which filters out
            // calls such as unlock_stage. The order shows chapter 2, stage 3, chapter 1, stage 1.
            Assert.Equal(new[] { "api/chapter/2/stage", "api/stage/3", "api/chapter/1/stage", "api/stage/1" }, Requests().Select(r => r.Trim()).Where(r => r.StartsWith("api/chapter/") || r.StartsWith("api/stage/") && !r.Contains('_')));
            // Marks battles 101 and 102 completed by inserting them before the "1016" key. The
            // game is then started again so stage 2 opens.
            File.WriteAllText(Path.Combine(Data, "init.json"), File.ReadAllText(Path.Combine(Data, "init.json")).Replace("\"1016\":", "\"101\":{\"completed\":true},\"102\":{\"completed\":true},\"1016\":"));
            Start();
            ToLobby();
            Assert.Contains(Layer + "Battles/battle0/Name: Molten Span", Play("click UI Root/Camera/Controllers/Main/Adventure", "wait 3", "click " + Ch + "Stages/Stage2", "wait 3", "screen"));
            Assert.Contains(Layer + "Battles/battle0/Name: Cinder Gate", Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "click " + Ch + "Stages/Stage1", "wait 3", "screen"));
        }

        [Fact]
        public void AKeyUnlocksASealedBattleAndThenNoStage()
        {
            ToStage();
            // Confirming the lock's alert sends unlock_battle for battle 102 and removes the lock.
            Play("click " + Layer + "Battles/battle1/Lock", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            Assert.Contains("api/battle/unlock_battle battle_id=102", Requests());
            Assert.DoesNotContain("battle1/Lock", Screen());
            // With the key now used, the vault's lock alert shows the key count going from 0 to
            // -1, and its confirm button cannot be clicked.
            Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "click " + Ch + "ClockTower", "wait 3", "click " + Ch + "ClockTower(Clone)/List/Grid/0.Clockwork Vault/Lock", "wait 1");
            Assert.Contains("Bronze Key 0 -> -1", Screen());
            Assert.Contains("cannot click", Play("click UI Root/UIAlert/UIGrid/Btn_Confirm"));
        }

        [Fact]
        public void AKeyUnlocksAClockTowerStage()
        {
            ToLobby();
            Play("click UI Root/Camera/Controllers/Main/Adventure", "wait 3", "click " + Ch + "ClockTower", "wait 3", "click " + Ch + "ClockTower(Clone)/List/Grid/0.Clockwork Vault/Lock", "wait 1",
                 "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            // With a key in hand, the vault's stage 9801 is unlocked, and one of its three unlocks
            // is used.
            Assert.Contains("api/stage/unlock_stage stage_id=9801", Requests());
            Assert.Contains("0.Clockwork Vault/Remain: Unlocks left: [AEFF00]2/3[-]", Screen());
            Assert.Contains(Ch + "StageSelectionLayer(Clone)/Container/Battles/battle0/Name: Gear Keeper", Play("click " + Ch + "ClockTower(Clone)/List/Grid/0.Clockwork Vault/Board", "wait 3", "screen"));
            Assert.Contains(Ch + "ClockTower(Clone)/Keys/Key1/Count: 0", Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "screen"));
        }

        [Fact]
        public void SweepingAClearedBattleSpendsATicketOrTenAndTenNeedTen()
        {
            // AP is raised from 40 to 60, and item 9004004 from 5 to 11. The Tickets label then
            // reads 11 - 1 = 10 after one sweep, and 10 - 10 = 0 after Sweep10.
            File.WriteAllText(Path.Combine(Data, "init.json"), File.ReadAllText(Path.Combine(Data, "init.json")).Replace("\"ap\":40", "\"ap\":60").Replace("\"9004004\":5", "\"9004004\":11"));
            ToLobby();
            const string Layer1 = "UI Root/Camera/Controllers/Chapter1(Clone)/StageSelectionLayer(Clone)/";
            Play("click UI Root/Camera/Controllers/Main/Adventure", "wait 3", "click " + Ch + "WorldMap", "wait 3", "click UI Root/Camera/Controllers/WorldMap(Clone)/World/1", "wait 3",
                 "click UI Root/Camera/Controllers/Chapter1(Clone)/Stages/Stage1", "wait 3", "click " + Layer1 + "Container/Battles/battle0/Sweep", "wait 1",
                 "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            string result = Screen();
            // A single sweep sends multi=0; Sweep10 sends multi=1.
            Assert.Contains("api/battle/battle_sweep battle_id=1&multi=0", Requests());
            Assert.Contains(Layer1 + "RaidResult(Clone)/Board/Exp: +120", result);
            Assert.Contains(Layer1 + "RaidResult(Clone)/Board/Rewards/RewardIcon_0/Amount: 500", result);
            Assert.Contains(Layer1 + "Container/Tickets/Count: 10", result);
            Play("click " + Layer1 + "RaidResult(Clone)/Board/Close", "wait 1", "click " + Layer1 + "Container/Battles/battle0/Sweep10", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            Assert.Equal("api/battle/battle_sweep battle_id=1&multi=1", Requests().Last());
            Assert.Contains(Layer1 + "Container/Tickets/Count: 0", Screen());
            // A third sweep with no tickets left is refused with a popup, and the count below
            // stays at two sweep requests.
            Assert.Contains("PopupAlert(Clone)/Text: [eb3b1e]Clear every mission", Play("click " + Layer1 + "Container/Battles/battle0/Sweep10", "wait 1", "screen"));
            Assert.Equal(2, Requests().Count(r => r.StartsWith("api/battle/battle_sweep")));
        }

        [Fact]
        public void ThePickedHelperJoinsTheBattleStart()
        {
            ToStage();
            string friends = Play("click " + Layer + "Battles/battle0/Battle", "wait 3", "screen");
            Assert.Contains("FriendSelection(Clone)/Box/List/Table/Friend_1/Name: Mira", friends);
            Assert.Contains("FriendSelection(Clone)/Box/List/Table/Friend_2/Name: Wanderer", friends);
            // The first helper is listed only once.
            Assert.Equal(friends.IndexOf("Friend_1/Name"), friends.LastIndexOf("Friend_1/Name"));
            // Picking the second helper puts it into the team editor's Helper slot at level 9.
            Assert.Contains(Ch + "TeamEditor(Clone)/Team/Info/Pets/Helper/Level: 9", Play("click " + Ch + "FriendSelection(Clone)/Box/List/Table/Friend_2", "wait 3", "screen"));
            Play("click " + Ch + "TeamEditor(Clone)/Frame/Battle", "wait 3");
            // The start body lists the three team pets, the god pet, the chosen helper's user id
            // and the guild flag.
            Assert.Equal("{\"pet_serial_ids\":[\"s1\",\"s2\",\"s3\"],\"pet_god_id\":\"8001\",\"helper\":\"10003\",\"is_guild_battle\":\"0\"}", BattleStart());
            Assert.Equal("Game_LinkMatch", SceneAskedFor());
        }

        [Fact]
        public void AnEditedTeamIsSentBeforeTheBattle()
        {
            ToStage();
            // Takes the first helper, then replaces Pet2 with the pet list's second cell. The team
            // becomes s1 and s3, with the third slot empty.
            Play("click " + Layer + "Battles/battle0/Battle", "wait 3", "click " + Ch + "FriendSelection(Clone)/Box/List/Table/Friend_1", "wait 3",
                 "click " + Ch + "TeamEditor(Clone)/Team/Info/Pets/Pet2", "wait 3", "click " + Ch + "PetList(Clone)/List/View/Grid/Cell 1", "wait 1", "click " + Ch + "PetList(Clone)/Confirm", "wait 3");
            string team = Screen();
            Assert.Contains(Team + "Team/Info/Pets/Pet2/Level: 5", team);
            Assert.Contains(Team + "Team/Info/Pets/Pet3/Empty: empty_slot", team);
            Play("click " + Team + "Frame/Battle", "wait 3");
            // The team update must be the request sent just before the battle start.
            Assert.Equal("api/me/pet-team/update pet_team[0]=s1&pet_team[1]=s3&team_id=1", Requests()[Requests().FindIndex(r => r.StartsWith("api/battle/101/start")) - 1]);
            Assert.StartsWith("{\"pet_serial_ids\":[\"s1\",\"s3\"]", BattleStart());
        }

        [Fact]
        public void ShortAPOffersARefillAndTheBattleWaitsForIt()
        {
            // 3 AP is too little for battle0, so Battle asks for a refill first.
            File.WriteAllText(Path.Combine(Data, "init.json"), File.ReadAllText(Path.Combine(Data, "init.json")).Replace("\"ap\":40", "\"ap\":3"));
            ToStage();
            Assert.Contains("UI Root/UIAlert/UIGrid/Btn_Cancel", Play("click " + Layer + "Battles/battle0/Battle", "wait 2", "screen"));
            // Cancelling the refill does not open the helper list.
            Assert.DoesNotContain("FriendSelection(Clone)", Play("click UI Root/UIAlert/UIGrid/Btn_Cancel", "wait 2", "screen"));
            // Confirming the refill sends use_item, and only then does the helper list open.
            string helpers = Play("click " + Layer + "Battles/battle0/Battle", "wait 2", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 3", "screen");
            Assert.Contains(Requests(), r => r.StartsWith("api/user/use_item"));
            Assert.Contains("FriendSelection(Clone)/Box/List/Table/Friend_1/Name: Mira", helpers);
        }
    }
}
