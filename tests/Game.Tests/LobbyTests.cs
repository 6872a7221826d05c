/*
 * Drives the lobby through host command lines and checks the printed screen, the requests sent and
 * the values shown: page tabs, back navigation, red dots, team marks, locked systems,
 * announcements, renaming, the leader pet, items and AP refills. The constructor leads every test
 * into the lobby first. A test that needs other starting data edits the copied init.json or a
 * reply file and then calls Start and ToLobby again, because only a new start reads the edited
 * data.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests : HostWorld
    {
        const string Main = "UI Root/Camera/Controllers/Main/", Profile = "UI Root/Camera/Profile(Clone)/";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own copy of the data
        /// and a host led to the lobby afresh.
        /// </summary>
        public LobbyTests() { ToLobby(); }

        [Fact]
        public void BottomTabsSwitchPages()
        {
            string team = Play("click UI Root/Camera/NavBar/BottomBar/Team", "wait 2", "screen");
            Assert.Contains("UI Root/Camera/Controllers/Team/Title: Pets", team);
            // Opening the Team page removes the main page's Adventure label from the screen dump,
            // and the Main tab brings it back.
            Assert.DoesNotContain(Main + "Adventure/Label", team);
            Assert.Contains(Main + "Adventure/Label: Adventure", Play("click UI Root/Camera/NavBar/BottomBar/Main", "wait 2", "screen"));
        }

        [Fact]
        public void BackReturnsThroughThePagesOpened()
        {
            Play("click UI Root/Camera/NavBar/TopBar/Settings", "wait 2", "click " + Main + "Settings(Clone)/Items", "wait 2");
            // The first Back closes only the last page opened, Items, and leaves Settings on
            // screen.
            string settings = Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "screen");
            Assert.Contains(Main + "Settings(Clone)/Items/Label: Items", settings);
            Assert.DoesNotContain("Items(Clone)", settings);
            Assert.DoesNotContain("Settings(Clone)", Play("click UI Root/Camera/NavBar/BackButton", "wait 2", "screen"));
        }

        [Fact]
        public void BackKeyClosesThePageThenAsksToLeaveTheGame()
        {
            Play("click UI Root/Camera/NavBar/TopBar/Settings", "wait 2");
            Assert.DoesNotContain("Settings(Clone)", Play("back", "wait 1", "screen"));
            // With no page left open, the back key brings up the alert about leaving the game
            // instead of navigating.
            Assert.Contains("UI Root/UIAlert/Message: 是否要離開遊戲?", Play("back", "wait 1", "screen"));
        }

        [Fact]
        public void RedDotsMarkWhatCanBeClaimed()
        {
            string screen = Screen();
            Assert.Contains(Main + "Quests/RedDot: red_dot", screen);
            Assert.Contains(Main + "LevelReward/RedDot: red_dot", screen);
            // On this data Quests and LevelReward show red dots, while Mail shows none.
            Assert.DoesNotContain(Main + "Mail/RedDot", screen);
        }

        [Fact]
        public void TeamTabMarksPetsAndGodsThatCanGrow()
        {
            const string Team = "UI Root/Camera/Controllers/Team/";
            // Collects the mark name of each Prompt(Clone) under the given Team button, in screen
            // order, joined with commas; an empty string means no marks.
            string Marks(string button, string screen) => string.Join(",", Regex.Matches(screen, Team + button + "/Prompt/promptTable/Prompt\\(Clone\\): (\\w+)").Select(m => m.Groups[1].Value));
            string screen = Play("click UI Root/Camera/NavBar/BottomBar/Team", "wait 2", "screen");
            Assert.Equal("Alert_Red,Alert_Green,Alert_Yellow", Marks("Gods", screen));
            Assert.Equal("Alert_Red,Alert_Green", Marks("Summoned", screen));
            string init = System.IO.Path.Combine(Data, "init.json");
            // Changes these entries of init.json before a new start; with the new values the Gods
            // marks drop to Alert_Yellow alone and Summoned shows none.
            System.IO.File.WriteAllText(init, System.IO.File.ReadAllText(init).Replace("\"201\":5,\"301\":3", "\"201\":0,\"301\":1").Replace("\"star_spirit\":12", "\"star_spirit\":9").Replace("\"star_spirit\":15", "\"star_spirit\":9"));
            // Start loads a new host on the edited data, and the earlier host stays in the list
            // that Dispose goes through.
            Start();
            ToLobby();
            screen = Play("click UI Root/Camera/NavBar/BottomBar/Team", "wait 2", "screen");
            Assert.Equal("Alert_Yellow", Marks("Gods", screen));
            Assert.Equal("", Marks("Summoned", screen));
        }

        [Fact]
        public void LockedSystemTellsTheLevelThatOpensIt()
        {
            // Clicking Explore at this player's level opens no page, only a popup naming the level
            // that opens it.
            Assert.Contains("UI Root/Camera/PopupAlert(Clone)/Text: [eb3b1e]星靈使等級到達20級後開放[-]", Play("click " + Main + "Explore", "wait 1", "screen"));
        }

        [Fact]
        public void AnnouncementsOpenFromNotices()
        {
            Assert.DoesNotContain("Announcement(Clone)", Screen());
            // ToLobby has already closed the announcement, so it stays absent until Notices opens
            // it again.
            Assert.Contains(Main + "Announcement(Clone)/Board/Text: Welcome!", Play("click " + Main + "Notices", "wait 1", "screen"));
        }

        [Fact]
        public void ProfileRenamesWithARandomName()
        {
            Play("click UI Root/Camera/NavBar/TopBar/Name", "wait 2", "click " + Profile + "Info/Rename", "wait 2", "click " + Profile + "Rename/Form/Random", "wait 1");
            // Reads the random name from the form's Name line; it must not be empty, or the later
            // checks for it would mean nothing.
            string name = Regex.Match(Screen(), "Rename/Form/Name: (.+)").Groups[1].Value;
            Assert.NotEqual("", name);
            Play("click " + Profile + "Rename/Form/OK", "wait 1", "click " + Profile + "Rename/Confirm/Yes", "wait 2");
            // Requests gives each request as its path followed by its sorted fields, so matching
            // "=" plus the name finds the field that carries the new name.
            Assert.Contains(Requests(), r => r.StartsWith("api/user/change_name") && r.Contains("=" + name));
            string screen = Play("click " + Profile + "Info/Close", "wait 2", "click UI Root/Camera/NavBar/TopBar/Name", "wait 2", "screen");
            // The new name must show both in the top bar and on the reopened profile.
            Assert.Contains("TopBar/Name: " + name, screen);
            Assert.Contains(Profile + "Info/Name: " + name, screen);
        }

        [Fact]
        public void RenameIsRefusedWithFewerGemsThanItCosts()
        {
            string init = System.IO.Path.Combine(Data, "init.json");
            // Lowering gems from 300 to 99 and starting again leaves the player unable to pay for
            // the rename.
            System.IO.File.WriteAllText(init, System.IO.File.ReadAllText(init).Replace("\"gems\":300", "\"gems\":99"));
            Start();
            ToLobby();
            Play("click UI Root/Camera/NavBar/TopBar/Name", "wait 2", "click " + Profile + "Info/Rename", "wait 2", "click " + Profile + "Rename/Form/Random", "wait 1", "click " + Profile + "Rename/Form/OK", "wait 1");
            string screen = Screen();
            Assert.Contains("UI Root/UIAlert/Message: You need more gems. Buy some?", screen);
            // The confirm step never opens, and the alert offering to buy gems appears in its
            // place.
            Assert.DoesNotContain(Profile + "Rename/Confirm", screen);
        }

        [Fact]
        public void ProfileChangesTheLeaderPet()
        {
            Play("click UI Root/Camera/NavBar/TopBar/Name", "wait 2", "click " + Profile + "Info/ChangeLeader", "wait 3",
                 "click " + Main + "PetList(Clone)/List/View/Grid/Cell 1", "wait 3");
            // Cell 1 of the pet list is pet s2, so s2 becomes the value in the set_leader_pet
            // fields.
            Assert.Contains(Requests(), r => r.StartsWith("api/pet/set_leader_pet") && r.Contains("=s2"));
        }

        [Fact]
        public void ProgressionShowsTheRecordAgainstTheRankNeeds()
        {
            string screen = Play("click UI Root/Camera/NavBar/TopBar/Name", "wait 2", "click " + Profile + "Info/Progression", "wait 2", "screen");
            // Each line shows the record against the need, here 12 against 1 and 3 against 1.
            Assert.Contains("ProgressionDetailPopup(Clone)/Board/Details/Current/Rank: 12/1", screen);
            Assert.Contains("ProgressionDetailPopup(Clone)/Board/Details/Current/Pets: 3/1", screen);
        }

        [Fact]
        public void UsingAnItemSpendsOneAndAddsItsAP()
        {
            Play("click UI Root/Camera/NavBar/TopBar/Settings", "wait 2", "click " + Main + "Settings(Clone)/Items", "wait 2",
                 "click " + Main + "Items(Clone)/Usable/Grid/Cell 0", "wait 1", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            // Fields print in sorted order, so amount comes before itemID.
            Assert.Contains("api/user/use_item amount=1&itemID=9001001", Requests());
            string screen = Screen();
            // The item count falls by one to 2 and AP shows 70 against 60, while the Materials tab
            // keeps its own count of 5.
            Assert.Contains(Main + "Items(Clone)/Usable/Grid/Cell 0/Count: 2", screen);
            Assert.Contains("TopBar/AP: [00ff00]70[-]/60", screen);
            Assert.Contains(Main + "Items(Clone)/Materials/Grid/Cell 0/Count: 5", Play("click " + Main + "Items(Clone)/Tabs/Materials", "wait 1", "screen"));
        }

        [Fact]
        public void RefillingAPOffersAPotionFirstThenGemsUpToTheDailyLimit()
        {
            Assert.Contains("UI Root/UIAlert/Message: Confirm 使用?\\nAP Potion x1", Play("click UI Root/Camera/NavBar/TopBar/AP", "wait 1", "screen"));
            Play("click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            // While a potion is held, the first AP click offers it, and confirming sends use_item
            // rather than a purchase.
            Assert.Equal("api/user/use_item amount=1&itemID=9001001", Requests().Last());
            Assert.Contains("TopBar/AP: [00ff00]70[-]/60", Screen());
            Assert.Contains("UI Root/UIAlert/Message: Confirm Purchase?\\nGems x50\\nBuy 60 AP", Play("click UI Root/Camera/NavBar/TopBar/AP", "wait 1", "screen"));
            string answer = System.IO.Path.Combine(Data, "user/purchase_ap.json");
            // Rewrites the purchase_ap reply before confirming, so the host reads a purchase count
            // of 3 from it and the next AP click meets the daily limit.
            System.IO.File.WriteAllText(answer, System.IO.File.ReadAllText(answer).Replace("\"purchase_ap_count\":1", "\"purchase_ap_count\":3"));
            Play("click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 2");
            // purchase_ap carries no fields, so its entry is the bare path because Requests trims
            // the trailing space.
            Assert.Equal("api/user/purchase_ap", Requests().Last());
            // Gems go from 300 to 250 after paying 50.
            Assert.Contains("TopBar/Gems: 250", Screen());
            Assert.Contains("UI Root/UIAlert/Message: 每日次數用完不能購買", Play("click UI Root/Camera/NavBar/TopBar/AP", "wait 1", "screen"));
        }
    }
}
