/*
 * Drives the game's tutorial flows end to end through the HostWorld base. Each test prepares files
 * under Data or Device, logs in or goes to the lobby, and plays a script of click, drag, type and
 * wait commands. It then asserts on the returned screen text, the recorded server requests and the
 * saved userdata.json. NewPlayer sets how many guide battles the device has already won, which
 * decides whether the session opens in the first battle or on the guide map. Seed reaches into the
 * running game by reflection so the board repeats, and the Wave1 and Wave2 links only win against
 * that seeded board.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Game.Tests
{
    public class GuideTests : HostWorld
    {
        /// <summary>
        /// Map and B are path prefixes of the map and battle screens, while Guide is a whole
        /// command that taps the guide dialog to advance it, so it is passed to Play as it stands.
        /// </summary>
        const string Map = "UI Root/Camera/Map/", B = "UI Root/Camera/GameSystem/", Guide = "click UI Root/GuideDialog";

        // The player who has not played logs in with an account; finished is the guide battles his device has seen him win.
        void NewPlayer(int finished = 0)
        {
            // With the default of zero nothing is written, so the device has no userdata.json, as
            // for a first-time player. A positive count writes TutorialStoryStage as a quoted
            // string, the same form the tests later assert on.
            if (finished > 0)
            {
                Directory.CreateDirectory(Path.Combine(Device, "persistent"));
                File.WriteAllText(Path.Combine(Device, "persistent", "userdata.json"), "{\"TutorialStoryStage\":\"" + finished + "\"}");
            }
            // The opening alert is confirmed before the login screen can be used, then the account
            // form is filled and submitted; the waits give each screen time to appear.
            Play("wait 2", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 3", "click UI Root/Camera/Login/Buttons/Account",
                 "type UI Root/Camera/Login/LoginAccount/Username newbie", "type UI Root/Camera/Login/LoginAccount/Password secret",
                 "click UI Root/Camera/Login/LoginAccount/OK", "wait 5");
        }

        [Fact]
        public void GuildOpensWithAGuideAndAnUnlockPopup()
        {
            // Patches init.json before the game starts. It marks entry 1013 completed ahead of
            // 1012 and removes the UnlockGuild and GuildIntro flags from the tutorial-step text.
            // The escaped quotes match JSON kept as a string inside the file, so that the lobby
            // meets the guild unlock as new.
            string init = Path.Combine(Data, "init.json");
            File.WriteAllText(init, File.ReadAllText(init).Replace("\"1012\":{", "\"1013\":{\"completed\":true},\"1012\":{")
                .Replace("\\\"UnlockGuild\\\": \\\"True\\\", ", "").Replace("\\\"GuildIntro\\\": \\\"True\\\", ", ""));
            ToLobby();
            string lobby = Screen();
            Assert.Contains("Main/Coop/LvUp(Clone): spine play", lobby);
            Assert.Contains("UI Root/GuideDialog/UILabel: Guilds are open", lobby);
            Assert.Contains("UI Root/SystemUnlockedPopup/UILabel: New: Guild", Play("click UI Root/GuideDialog", "screen"));
            // While the unlock popup is still up nothing is saved; only closing it sends
            // update_user_meta with UnlockGuild set, and a guide finger follows.
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/user/update_user_meta"));
            string after = Play("click UI Root/SystemUnlockedPopup", "wait 1", "screen");
            Assert.Contains(Requests(), r => r.StartsWith("api/user/update_user_meta key=tutorial_step") && r.Contains("\"UnlockGuild\":\"True\""));
            Assert.Contains("TutorialLayer/Finger: finger", after);
            Assert.DoesNotContain("SystemUnlockedPopup", after);
        }

        // Drags a finger across the board's cells ("xy": column, row), then waits for the move to end.
        string Link(string cells) { return Play("drag " + string.Join(" ", cells.Split(' ').Select(c => B + "Board/Connects/" + c)), "wait 3", "screen"); }

        [Fact]
        public void FirstGuideBattleLeadsThroughScriptedLinks()
        {
            NewPlayer();
            // With no saved stage the login goes straight into the first guide battle, and its
            // title card shows before the board does.
            Assert.Contains("BlackMask/BattleName: 序章1 不安的線索", Play("wait 1", "screen"));
            string battle = Play("wait 9", "screen");
            // This battle is fetched through pet_test with battle_id 990, not through the regular
            // battle requests.
            Assert.Contains(Requests(), r => r.StartsWith("api/system/pet_test") && r.Contains("battle_id=990"));
            Assert.Contains("UI Root/GuideDialog/UILabel: Your pets fight for you", battle);
            Assert.Contains("TipsPanel_Userguide(Clone)/Tips: Link three", Play(Guide, "screen"));
            // Three more taps through the dialogs come before the guide finger is drawn over the
            // board.
            Assert.Contains(B + "DrawAfter/Prefabs._guideFinger(Clone): finger", Play(Guide, Guide, Guide, "screen"));
            // After the first scripted link of three cells, the move counter reads 2 and the next
            // dialog explains charging.
            Assert.Contains(B + "UI/Moves: 2", Link("01 11 20"));
            Assert.Contains("UI Root/GuideDialog/UILabel: Linked blocks charge", Screen());
            // the script's blocks lie row by row: the four greens, then two yellows beside the bomb it dropped, then the second wave's links
            foreach (string move in new[] { "51 52 42 43", "41 32 33", "50 51 61", "34 43 54 64", "40 51 61 52" })
                Play("wait 1", Guide, "wait 1", Guide, "wait 1", Guide, "wait 1", Guide, "wait 7", Guide, "wait 1", "drag " + string.Join(" ", move.Split(' ').Select(c => B + "Board/Connects/" + c)), "wait 3");
            // Once the last scripted move plays out the battle ends by itself, the map opens on
            // its first story line, and the device records stage 1 as finished.
            string map = Play("wait 15", "screen");
            Assert.Contains(Map + "Story/Message/Text: The thousand-year army was seen near the village.", map);
            Assert.Contains("\"TutorialStoryStage\":\"1\"", File.ReadAllText(Path.Combine(Device, "persistent", "userdata.json")));
        }

        [Fact]
        public void GameExplanationPagesTurnFromThePauseButton()
        {
            // Two explanation pages are placed under the device's battle asset folder, copied from
            // an existing background image; the test only checks that a page image is drawn.
            string pages = Path.Combine(Device, "persistent", "Assets", "battle", "explain");
            Directory.CreateDirectory(pages);
            foreach (string page in new[] { "tutor_p1.png", "tutor_p2.png" }) File.Copy(Path.Combine(Data, "assets", "battle", "bg1", "bg_a.png"), Path.Combine(pages, page));
            NewPlayer();
            // Four guide taps bring the first battle to where Pause can be pressed, and Pause
            // opens the explanation pages.
            Play("wait 10", Guide, Guide, Guide, Guide, "click " + B + "UI/Pause", "wait 1");
            const string Page = B + "DrawAfter/GameExplain(Clone)/Board/";
            Assert.Contains(Page + "Page: image 1x1", Screen());
            // With two pages, Prev is refused on the first page and Next is refused once the
            // second is reached. From the last page Prev works again, and Play then returns an
            // empty string.
            Assert.Contains("cannot click", Play("click " + Page + "Prev"));
            Assert.Contains("cannot click", Play("click " + Page + "Next", "click " + Page + "Next"));
            Assert.Equal("", Play("click " + Page + "Prev"));
            Assert.DoesNotContain("GameExplain", Play("click " + Page + "Close", "wait 1", "screen"));
        }

        // A type of the running program's assemblies.
        Type Game(string name, string assembly)
        {
            // Reads the base class's private host field by reflection and loads the named assembly
            // through the load context of the host's own assembly. The returned Type is therefore
            // the one the running game uses, not one from the test's default context.
            object host = typeof(HostWorld).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            return AssemblyLoadContext.GetLoadContext(host.GetType().Assembly).LoadFromAssemblyName(new AssemblyName(assembly)).GetType(name);
        }

        // Waits for the guide battle's core and seeds its random table, for a board the test knows.
        void Seed()
        {
            // Polls up to 200 times with a 0.1 wait each until FindObjectOfType on the Stubs
            // UnityEngine.Object finds a CoreGameSystem. If none appears, core stays null and the
            // dynamic call below throws.
            MethodInfo find = Game("UnityEngine.Object", "Stubs").GetMethod("FindObjectOfType", new[] { typeof(Type) });
            dynamic core = null;
            for (int i = 0; i < 200 && core == null; i++) { Play("wait 0.1"); core = find.Invoke(null, new object[] { Game("CoreGameSystem", "Assembly-CSharp") }); }
            // RenewTable with a fixed key makes the battle's random table repeat, which is what
            // lets the Wave1 and Wave2 links land on known blocks.
            core._arcR.RenewTable("seed");
        }

        // The seeded board's links: the first wave's enemy falls to them, the boss wave's survives its first round.
        static readonly string[] Wave1 = { "00 11 20 30 31", "33 34 43 53", "14 24 23 34 43" }, Wave2 = { "31 40 51 61", "22 32 31 40 50 60", "21 31 41 51" };

        [Fact]
        public void WonGuideBattleIsCountedAndTheMapOpensTheNext()
        {
            // With two battles already won the map leads to 992; the story message is clicked
            // through twice before the stage is tapped.
            NewPlayer(2);
            Play("click " + Map + "Story", "click " + Map + "Story", "wait 1", "click " + Map + "Stages/992");
            Seed();
            Assert.Contains("UI Root/GuideDialog/UILabel: Defeat the enemy", Play("wait 8", "screen"));
            Play(Guide, "wait 1");
            foreach (string move in Wave1) Link(move);
            // The three Wave1 links clear the first wave, so the counter moves to the second of
            // two waves.
            Assert.Contains(B + "UI/battleWave/wave: 2/2", Play("wait 8", "screen"));
            Play(Guide, "wait 1");
            foreach (string move in Wave2) Link(move);
            Assert.Contains(B + "UI/God/Charged: god_charged", Play("wait 8", Guide, "wait 3", "screen"));
            string map = Play("click " + B + "UI/God", "wait 12", "screen");
            Assert.Contains(Map + "Story/Message/Text: Their leader waits at the old tower.", map);
            Assert.Contains(Map + "Stages/993/Finger: finger", map);
            // The guide win sends no battle end request; it is counted only in the local
            // TutorialStoryStage, which goes from 2 to 3, and the map points its finger at 993.
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/battle/992/end"));
            Assert.Contains("\"TutorialStoryStage\":\"3\"", File.ReadAllText(Path.Combine(Device, "persistent", "userdata.json")));
        }

        [Fact]
        public void LastGuideBattleIsLostAsScriptedAfterItsBossAndGodsTellTheirStories()
        {
            // Stage 3 is already recorded, so this replays 993. The stored stage stays at 3, and
            // the scripted loss sends the game to RegisterScene.
            NewPlayer(3);
            Play("click " + Map + "Story", "click " + Map + "Story", "wait 1", "click " + Map + "Stages/993");
            Seed();
            Assert.Contains("UI Root/GuideDialog/UILabel: The last trial", Play("wait 8", "screen"));
            // Entering this battle requests stories 53, 57 and 52 before the first dialog is
            // shown.
            foreach (string id in new[] { "53", "57", "52" }) Assert.Contains("api/story/" + id, Requests());
            Play(Guide, "wait 1");
            foreach (string move in Wave1) Link(move);
            // the boss's story names its effects: the message box rides the one meant for it
            Assert.Contains(B + "UI/Story/MessageSize(Clone)/Message/Text: So you are the one the village sent.", Play("wait 8", "screen"));
            Assert.Contains("UI Root/GuideDialog/UILabel: Their leader is here.", Play("click " + B + "UI/Story", "wait 1", "screen"));
            Play(Guide, "wait 1");
            foreach (string move in Wave2) Link(move);
            Assert.Contains(B + "UI/Story/Message/Text: Take my power, Newcomer!", Play("wait 8", "screen"));
            Assert.Contains(B + "UI/Story/StoryShake(Clone)/Message/Text: A god's power will not save you.", Play("click " + B + "UI/Story", "wait 3", "click " + B + "UI/God", "wait 5", "screen"));
            Play("click " + B + "UI/Story", "wait 12");
            // SceneName is read from the Stubs engine type by reflection because the test has no
            // compile-time reference to it.
            Assert.Equal("RegisterScene", Game("UnityEngine.Engine", "Stubs").GetProperty("SceneName").GetValue(null));
            Assert.Contains("\"TutorialStoryStage\":\"3\"", File.ReadAllText(Path.Combine(Device, "persistent", "userdata.json")));
        }

        [Fact]
        public void GuideMapTellsTheStoryThenOnlyTheNextBattleOpens()
        {
            // After one win the map first requests and shows story 54. Two clicks dismiss the
            // story, after which only 991 responds: tapping 992 opens no battle title.
            NewPlayer(1);
            Assert.Contains("api/story/54", Requests());
            Assert.Contains(Map + "Story/Message/Text: The thousand-year army was seen near the village.", Screen());
            Assert.Contains(Map + "Story/Name: Newcomer", Play("click " + Map + "Story", "screen"));
            string map = Play("click " + Map + "Story", "wait 1", "screen");
            Assert.DoesNotContain(Map + "Story/", map);
            Assert.Contains(Map + "Stages/991/Finger: finger", map);
            Assert.DoesNotContain("BattleName", Play("click " + Map + "Stages/992", "wait 1", "screen"));
            Assert.Contains("BlackMask/BattleName: 序章2 千年軍的突襲", Play("click " + Map + "Stages/991", "wait 1", "screen"));
        }
    }
}
