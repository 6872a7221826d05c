/*
 * End-to-end tests that drive the game through the host world's scripted `Play` commands (wait,
 * click, type, away, screen) and check the returned screen dump and the logged `Requests`. They
 * cover the asset download prompt, account register and login, settings fetches, the lobby top
 * bar, loading and intro screens, and returning to login after a new server day, a long absence or
 * an ended session. `Start()` is called to run the app again, so a test can check what the
 * previous run kept.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class StartTests : HostWorld
    {
        /// <summary>
        /// Clicks the alert's confirm button; the tests use it both to accept the download prompt
        /// and to dismiss messages.
        /// </summary>
        const string Confirm = "click UI Root/UIAlert/UIGrid/Btn_Confirm";

        [Fact]
        public void AssetsAreDownloadedAfterTheWarning()
        {
            Assert.Contains("UI Root/UIAlert/Message: 將開始下載遊戲資源包", Play("wait 2", "screen"));
            // The asset file must not exist until the prompt has been confirmed.
            Assert.False(File.Exists(Path.Combine(Device, "persistent", "Assets", "randnameA.conf")));
            Assert.Contains("Login/Buttons/Start/Label: Start", Play(Confirm, "wait 3", "screen"));
            Assert.Contains("assets/intro.unity3d", Requests());
            Assert.True(File.Exists(Path.Combine(Device, "persistent", "Assets", "randnameA.conf")));
        }

        [Fact]
        public void StartRegistersAnAccountThatTheNextStartLogsIn()
        {
            Play("wait 2", Confirm, "wait 3", "click UI Root/Camera/Login/Buttons/Start", "wait 1");
            Assert.Contains("api/auth/register/game-account", Requests());
            Start();
            Play("wait 2", "click UI Root/Camera/Login/Buttons/Start", "wait 1");
            // After the restart, the Start button must log in with the game account instead of
            // registering again.
            Assert.Contains("api/auth/login/game-account game_account=ga-10001&password=pw-10001", Requests());
        }

        [Fact]
        public void SettingsAreAskedFromTheVersionTheLastStartKept()
        {
            ToLobby();
            // Each `Requests()` check matches a whole entry, not a substring, so the versions
            // `1.0` and `1` are told apart.
            Assert.Contains("api/system/get_pet_settings pet_ver=1.0", Requests());
            Start();
            ToLobby();
            // After the restart, the fetch must carry the version the earlier run stored.
            Assert.Contains("api/system/get_pet_settings pet_ver=1", Requests());
        }

        [Fact]
        public void AccountLoginAsksForBothFieldsThenLogsIn()
        {
            const string ok = "click UI Root/Camera/Login/LoginAccount/OK";
            Play("wait 2", Confirm, "wait 3", "click UI Root/Camera/Login/Buttons/Account", "type UI Root/Camera/Login/LoginAccount/Username newbie");
            // Only a username has been typed, so OK must show this alert and send no auth request.
            Assert.Contains("UI Root/UIAlert/Message: Enter a name and a password.", Play(ok, "screen"));
            Assert.DoesNotContain(Requests(), r => r.StartsWith("api/auth"));
            // The confirm closes the alert before the password is typed.
            Play(Confirm, "type UI Root/Camera/Login/LoginAccount/Password secret", ok, "wait 3");
            Assert.Contains("api/auth/login/user password=secret&username=newbie", Requests());
            Assert.Contains("api/init sver=1.0", Requests());
        }

        [Fact]
        public void LobbyShowsThePlayerFromInit()
        {
            ToLobby();
            foreach (string table in new[] { "pet", "pet_god", "item", "gachapon", "skill" })
                Assert.Contains(Requests(), r => r.StartsWith("api/system/get_" + table + "_settings"));
            string screen = Screen();
            Assert.Contains("TopBar/Name: Tester", screen);
            Assert.Contains("TopBar/Rank: 12", screen);
            // AP is shown with an NGUI colour tag around the current value, followed by the
            // maximum.
            Assert.Contains("TopBar/AP: [00ff00]40[-]/60", screen);
            Assert.Contains("TopBar/Gems: 300", screen);
            Assert.Contains("TopBar/Coins: 5,000", screen);
        }

        [Fact]
        public void LoadingScreenShowsAPetAndATipUntilTheLobby()
        {
            // The screen is captured 0.1 seconds after Start, while the loading scene is still up.
            string loading = Play("wait 2", Confirm, "wait 3", "click UI Root/Camera/Login/Buttons/Start", "wait 0.1", "screen");
            Assert.Matches("Scene Loading/petName: (Annie|Balin|Volva)", loading);
            Assert.Contains("Scene Loading/tips: Link blocks of one colour to attack.", loading);
            // Five seconds later, nothing under the loading scene may remain.
            Assert.DoesNotContain("Scene Loading/", Play("wait 5", "screen"));
        }

        [Fact]
        public void NewPlayerSeesTheIntroAndCanSkipIt()
        {
            Play("wait 2", Confirm, "wait 3", "click UI Root/Camera/Login/Buttons/Account", "type UI Root/Camera/Login/LoginAccount/Username newbie",
                 "type UI Root/Camera/Login/LoginAccount/Password secret", "click UI Root/Camera/Login/LoginAccount/OK", "wait 1.3");
            Assert.Contains("UI Root/Camera/Intro/Intro(Clone)/Story: spine intro", Screen());
            string skipped = Play("click UI Root/Camera/Intro/Skip", "wait 0.5", "screen");
            Assert.DoesNotContain("Story: spine intro", skipped);
            // Skipping must remove the intro story and show the map with stage 990.
            Assert.Contains("UI Root/Camera/Map/Stages/990", skipped);
        }

        [Fact]
        public void ANewDayOnTheServersClockLogsInAgainByItself()
        {
            ToLobby();
            ((dynamic)typeof(HostWorld).GetField("host", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(this)).Server.Clock = 86400;
            string screen = Play("wait 12", "screen");
            // Within 12 seconds, the game must log in again by itself and stay in the lobby
            // instead of showing the login buttons.
            Assert.Contains("api/auth/login/game-account game_account=ga-10001&password=pw-10001", Requests());
            Assert.Contains("UI Root/Camera/NavBar/TopBar/Name: Tester", screen);
            Assert.DoesNotContain("Login/Buttons", screen);
        }

        [Fact]
        public void ElevenMinutesAwayGoBackToTheLoginScene()
        {
            ToLobby();
            // 300 seconds away still returns to the lobby; 660 seconds away must end at the login
            // scene.
            Assert.Contains("TopBar/Name: Tester", Play("away 300", "wait 1", "screen"));
            string screen = Play("away 660", "wait 2", "screen");
            Assert.Contains("Login/Buttons/Start/Label: Start", screen);
            Assert.DoesNotContain("TopBar/Name", screen);
        }

        [Fact]
        public void EndedSessionLogsInAgain()
        {
            // Writes a canned error reply for the item-use call before the lobby is reached.
            File.WriteAllText(Path.Combine(Data, "user", "use_item.json"), "{\"error_code\":11020,\"error_message\":\"RESTART_APP\"}");
            ToLobby();
            // Clicking AP and confirming must bring up the ended-session alert; the next confirm
            // returns to the login scene.
            Assert.Contains("UIAlert/Message: Your session has ended: log in again.", Play("click UI Root/Camera/NavBar/TopBar/AP", "wait 1", Confirm, "wait 1", "screen"));
            Assert.Contains("Login/Buttons/Start/Label: Start", Play(Confirm, "wait 3", "screen"));
            Play("click UI Root/Camera/Login/Buttons/Start", "wait 5");
            // Logging in again after the ended session uses the stored game account and reaches
            // the lobby.
            Assert.Contains("api/auth/login/game-account game_account=ga-10001&password=pw-10001", Requests());
            Assert.Contains("UI Root/Camera/NavBar/TopBar/Name: Tester", Screen());
        }
    }
}
