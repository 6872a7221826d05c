/*
 * Tests the gods tab of the team screen: summoning from fragments, list order, starring up, the
 * level-up board with its stat gain and battle point, and choosing a team's god. Setup edits
 * init.json under Data with regex replacements before ToLobby loads it. Each test then drives
 * clicks through Play and checks the screen dump and the logged requests.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class GodTests : HostWorld
    {
        const string Team = "UI Root/Camera/Controllers/Team/", Grid = Team + "PetList(Clone)/Gods/View/Grid/", Detail = Team + "GodDetail(Clone)/", Board = Team + "GodLevelUp(Clone)/";

        /// <summary>
        /// Opens the gods tab of the team screen from the lobby and returns its screen dump.
        /// </summary>
        string OpenGods()
        {
            ToLobby();
            return Play("click UI Root/Camera/NavBar/BottomBar/Team", "wait 2", "click " + Team + "Gods", "wait 2", "screen");
        }

        /// <summary>
        /// Applies one regex replacement to the served init.json, so a test can change a single
        /// field inside one god's entry.
        /// </summary>
        void EditInit(string pattern, string replacement)
        {
            string init = Path.Combine(Data, "init.json");
            File.WriteAllText(init, Regex.Replace(File.ReadAllText(init), pattern, replacement));
        }

        string OpenBoard(int level)
        {
            // Sets god 8001's level: the lazy [^}]*? keeps the match inside that god's object and
            // ${1} keeps the prefix. It only matches while the level reads 5.
            EditInit("(\"pet_god_id\":\\s*\"8001\"[^}]*?\"level\":\\s*)5", "${1}" + level);
            OpenGods();
            // Opens god 8001's detail from cell 0 and then its level-up board.
            return Play("click " + Grid + "Cell 0", "wait 2", "click " + Detail + "LevelUp", "wait 2", "screen");
        }

        [Fact]
        public void GodPackSummonsAGodFromFragments()
        {
            string screen = OpenGods();
            Assert.Contains(Grid + "Cell 0/lb_name: Sun God", screen);
            // Cell 1 shows its first star off; clicking it calls create_pet_god_serial for 8002,
            // and the star then shows lit.
            Assert.Contains(Grid + "Cell 1/starList 0: Star_Off", screen);
            screen = Play("click " + Grid + "Cell 1", "wait 2", "screen");
            Assert.Contains("api/pet_god/create_pet_god_serial pet_god_id=8002&user_id=10001", Requests());
            Assert.Contains(Grid + "Cell 1/starList 0: Star", screen);
        }

        [Fact]
        public void GodPackListsSummonedGodsBeforeUnsummonedOnes()
        {
            // Gives 8001 a star_id of -1 and 8002 a star_id of 0, which flips the list to Moon God
            // first.
            EditInit("(\"pet_god_id\":\\s*\"8001\"[^}]*?\"star_id\":\\s*)1", "${1}-1");
            EditInit("(\"pet_god_id\":\\s*\"8002\"[^}]*?\"star_id\":\\s*)-1", "${1}0");
            string screen = OpenGods();
            Assert.Contains(Grid + "Cell 0/lb_name: Moon God", screen);
            Assert.Contains(Grid + "Cell 1/lb_name: Sun God", screen);
        }

        [Fact]
        public void GodDetailStarsUpAndShowsTheSkillGain()
        {
            OpenGods();
            // At level 5 the detail reads Lv.5/20; StarUp calls star_up for 8001, shows the new
            // active skill text, and leaves a star soul count of 5.
            Assert.Contains(Detail + "Bottom/lb_level: Lv.5/20", Play("click " + Grid + "Cell 0", "wait 2", "screen"));
            string screen = Play("click " + Detail + "StarUp", "wait 3", "screen");
            Assert.Contains("api/pet_god/star_up pet_god_id=8001&user_id=10001", Requests());
            Assert.Contains(Detail + "StarUpDone(Clone)/Board/Content/Active/descriptionLabel: Burns every enemy for 300%.", screen);
            Assert.Contains(Detail + "Bottom/lb_starSoul: 5", screen);
        }

        [Fact]
        public void BoardLevelsUpTheNextPointByItsShownGain()
        {
            // At level 5 the board targets level 6 with +13 on point 5, and confirming evolute
            // takes ATK from 368 to 381, the same +13.
            string screen = OpenBoard(5);
            Assert.Contains(Board + "Board/Level: 6", screen);
            Assert.Contains(Board + "Board/Point5/lb_value: +13", screen);
            Assert.Contains(Board + "lb_atk: 368", screen);
            screen = Play("click " + Board + "Confirm", "wait 1", "screen");
            Assert.Contains("api/pet_god/evolute pet_god_id=8001&user_id=10001", Requests());
            Assert.Contains(Board + "lb_atk: 381", screen);
            Assert.Contains("PopupAlert(Clone)/Text: [08FC1C]ATK +13[-]", screen);
        }

        [Fact]
        public void BoardsLastPointOfAnAreaIsABattleEnteredWithAHelper()
        {
            // At level 9 the next point is a battle, so the board fetches battle 910 and shows its
            // mission.
            string screen = OpenBoard(9);
            Assert.Contains("api/battle/get_battle battle_id=910", Requests());
            Assert.Contains(Board + "Confirm/Label: 挑戰", screen);
            Assert.Contains(Board + "Battle/Mission0: Win within 5 turns.", screen);
            // Confirms, picks Friend_1 as helper and presses Battle in the team editor; the start
            // request and a wave readout of 1/1 show that the battle began.
            screen = Play("click " + Board + "Confirm", "wait 3", "click " + Team + "FriendSelection(Clone)/Box/List/Table/Friend_1", "wait 3", "click " + Team + "TeamEditor(Clone)/Frame/Battle", "wait 3", "screen");
            Assert.Contains(Requests(), r => r.StartsWith("api/battle/910/start e="));
            Assert.Contains("UI Root/Camera/GameSystem/UI/battleWave/wave: 1/1", screen);
        }
    

        [Fact]
        public void TeamTakesTheGodPickedFromTheGodList()
        {
            // Adds a completed entry keyed 1009 just before the 1006 one and gives 8002 a star_id
            // of 0 before the data loads.
            EditInit("\"1006\":\\s*\\{", "\"1009\":{\"completed\":true},\"1006\":{");
            EditInit("(\"pet_god_id\":\\s*\"8002\"[^}]*?\"star_id\":\\s*)-1", "${1}0");
            ToLobby();
            const string God = Team + "TeamEditor(Clone)/Team/Info/God";
            Play("click UI Root/Camera/NavBar/BottomBar/Team", "wait 2", "click " + Team + "Teams", "wait 3", "click " + God, "wait 3");
            Assert.Contains(Grid + "Cell 1/lb_name: Moon God", Screen());
            Play("click " + Grid + "Cell 1", "wait 3");
            // Picking cell 1 sends a pet-god-team update naming 8002, and the editor's god slot
            // then shows Moon God.
            Assert.Contains(Requests(), r => r.StartsWith("api/me/pet-god-team/update") && r.Contains("8002"));
            Assert.Contains("TeamEditor(Clone)/Team/Info/God/Name: Moon God", Screen());
        }
    }
}
